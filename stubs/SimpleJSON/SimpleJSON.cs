// Stand-in for SimpleJSON (namespace SimpleJSON): JSONNode, JSONArray, JSONObject, JSON.Parse. System.Text.Json parses and writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        static readonly JsonDocumentOptions Options = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
        };

        public static JSONNode Parse(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json, Options))
                return JSONNode.FromElement(doc.RootElement);
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[int index]
        {
            // Gives a missing node, where SimpleJSON's base node gives null; both compare equal to
            // null with ==, but not with a plain reference check. The string indexer below does
            // the same.
            get { return new JSONMissing(); }
            set { }
        }

        public virtual JSONNode this[string key]
        {
            get { return new JSONMissing(); }
            // A missing node inherits these empty setters, so a write through it is dropped.
            // SimpleJSON's lazy node for an absent key or index instead creates the value in its
            // parent.
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count { get { return 0; } }

        public virtual bool IsArray { get { return false; } }
        public virtual bool IsObject { get { return false; } }
        public virtual bool IsString { get { return false; } }
        public virtual bool IsNumber { get { return false; } }

        public virtual double AsDouble
        {
            get
            {
                double d;
                return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0.0;
            }
        }

        public virtual int AsInt { get { return (int)AsDouble; } }
        public virtual float AsFloat { get { return (float)AsDouble; } }

        public virtual JSONArray AsArray { get { return this as JSONArray; } }

        internal bool IsNullLike { get { return this is JSONNull || this is JSONMissing; } }

        public static implicit operator string(JSONNode node)
        {
            return (object)node == null || node.IsNullLike ? null : node.Value;
        }

        public static implicit operator int(JSONNode node)
        {
            return (object)node == null || node.IsNullLike ? 0 : node.AsInt;
        }


        public static bool operator ==(JSONNode a, object b)
        {
            if (ReferenceEquals(a, b)) return true;
            bool aNull = (object)a == null || a.IsNullLike;
            bool bNull = b == null || (b is JSONNode bn && bn.IsNullLike);
            if (aNull || bNull) return aNull && bNull;
            return a.Equals(b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal abstract void Write(Utf8JsonWriter writer);

        /// <summary>The node as compact JSON text.</summary>
        public override string ToString()
        {
            using (var stream = new MemoryStream())
            {
                var options = new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
                using (var writer = new Utf8JsonWriter(stream, options))
                    Write(writer);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static JSONNode FromElement(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JSONObject();
                    foreach (JsonProperty p in e.EnumerateObject())
                        obj[p.Name] = FromElement(p.Value);
                    return obj;
                case JsonValueKind.Array:
                    var arr = new JSONArray();
                    foreach (JsonElement item in e.EnumerateArray())
                        arr.Add(FromElement(item));
                    return arr;
                case JsonValueKind.String:
                    return new JSONString(e.GetString());
                case JsonValueKind.Number:
                    return new JSONNumber(e.GetDouble());
                case JsonValueKind.True:
                    return new JSONBool(true);
                case JsonValueKind.False:
                    return new JSONBool(false);
                default:
                    return new JSONNull();
            }
        }
    }

    public class JSONArray : JSONNode
    {
        readonly List<JSONNode> list = new List<JSONNode>();

        public override bool IsArray { get { return true; } }
        public override int Count { get { return list.Count; } }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < list.Count ? list[index] : new JSONMissing(); }
            set
            {
                if (value == null) value = new JSONNull();
                if (index >= 0 && index < list.Count) list[index] = value;
                else list.Add(value);
            }
        }

        public override JSONNode this[string key]
        {
            get { return new JSONMissing(); }
            set { Add(value); }
        }

        public void Add(JSONNode item)
        {
            list.Add((object)item == null ? new JSONNull() : item);
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode n in list) n.Write(writer);
            writer.WriteEndArray();
        }
    }

    public class JSONObject : JSONNode
    {
        readonly List<KeyValuePair<string, JSONNode>> items = new List<KeyValuePair<string, JSONNode>>();

        public override bool IsObject { get { return true; } }
        public override int Count { get { return items.Count; } }

        int IndexOf(string key)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].Key == key) return i;
            return -1;
        }

        public override JSONNode this[string key]
        {
            get
            {
                int i = IndexOf(key);
                return i >= 0 ? items[i].Value : new JSONMissing();
            }
            set
            {
                if ((object)value == null) value = new JSONNull();
                int i = IndexOf(key);
                if (i >= 0) items[i] = new KeyValuePair<string, JSONNode>(key, value);
                else items.Add(new KeyValuePair<string, JSONNode>(key, value));
            }
        }

        public override JSONNode this[int index]
        {
            get { return index >= 0 && index < items.Count ? items[index].Value : new JSONMissing(); }
            set
            {
                // A C# null is stored as given here, where SimpleJSON stores a JSON null. An index
                // out of range is ignored, as in SimpleJSON.
                if (index >= 0 && index < items.Count)
                    items[index] = new KeyValuePair<string, JSONNode>(items[index].Key, value);
            }
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (var kv in items)
            {
                writer.WritePropertyName(kv.Key);
                kv.Value.Write(writer);
            }
            writer.WriteEndObject();
        }
    }

    public class JSONString : JSONNode
    {
        string data;

        public JSONString(string data)
        {
            this.data = data ?? "";
        }

        public override bool IsString { get { return true; } }

        public override string Value
        {
            get { return data; }
            set { data = value ?? ""; }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is string s) return data == s;
            if (obj is JSONString js) return data == js.data;
            return false;
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStringValue(data);
        }
    }

    public class JSONNumber : JSONNode
    {
        double data;

        public JSONNumber(double data)
        {
            this.data = data;
        }

        public override bool IsNumber { get { return true; } }

        public override string Value
        {
            get { return data.ToString("R", CultureInfo.InvariantCulture); }
            set
            {
                double d;
                if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) data = d;
            }
        }

        public override double AsDouble { get { return data; } }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj)) return true;
            if (obj is JSONNumber n) return data == n.data;
            if (obj is IConvertible c && !(obj is string) && !(obj is bool))
            {
                try { return data == c.ToDouble(CultureInfo.InvariantCulture); }
                catch (Exception) { return false; }
            }
            return false;
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteNumberValue(data);
        }
    }

    public class JSONBool : JSONNode
    {
        bool data;

        public JSONBool(bool data)
        {
            this.data = data;
        }

        public override string Value
        {
            get { return data ? "true" : "false"; }
            set
            {
                bool b;
                if (bool.TryParse(value, out b)) data = b;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is bool b) return data == b;
            if (obj is JSONBool jb) return data == jb.data;
            return false;
        }

        public override int GetHashCode()
        {
            return data.GetHashCode();
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteBooleanValue(data);
        }
    }

    public class JSONNull : JSONNode
    {
        public override string Value
        {
            get { return "null"; }
            set { }
        }

        public override bool Equals(object obj)
        {
            return obj == null || obj is JSONNull;
        }

        public override int GetHashCode()
        {
            return 0;
        }

        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteNullValue();
        }
    }

    // What an indexer gives for a key or index that isn't there: equal to null, and an empty array as AsArray.
    internal class JSONMissing : JSONNode
    {
        /// <summary>
        /// A fresh array not linked to any parent, so items added to it are lost. SimpleJSON's lazy
        /// node stores the new array under the missing key.
        /// </summary>
        public override JSONArray AsArray { get { return new JSONArray(); } }

        public override bool Equals(object obj)
        {
            return obj == null || ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return 0;
        }

        /// <summary>
        /// Writes an empty string, where SimpleJSON writes null for a missing node.
        /// </summary>
        internal override void Write(Utf8JsonWriter writer)
        {
            writer.WriteStringValue("");
        }
    }
}
