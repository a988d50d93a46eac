// Stand-in for the Unity engine (UnityEngine): JsonUtility, through Newtonsoft.Json with Unity's rules
// (public fields and [SerializeField] private fields of serializable types; no properties; [NonSerialized] left out).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                var seen = new HashSet<string>();
                for (Type t = objectType; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.Name.Contains("<") || !Cloner.IsSerializable(f.FieldType)) continue;
                        if (seen.Add(f.Name)) members.Add(f);
                    }
                return members;
            }

            internal List<MemberInfo> Members(Type t) => GetSerializableMembers(t);

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract c = base.CreateObjectContract(objectType);
                if (c.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    c.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return c;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                if (typeof(Object).IsAssignableFrom(objectType))
                {
                    JsonObjectContract c = CreateObjectContract(objectType);
                    c.Converter = s_ObjectRef;
                    return c;
                }
                return base.CreateContract(objectType);
            }
        }

        // Engine objects inside a JSON document are written as Unity writes them: their instance id.
        sealed class ObjectRefConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o != null ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                Newtonsoft.Json.Linq.JToken.Load(reader);
                return existingValue;
            }
        }

        static readonly ObjectRefConverter s_ObjectRef = new ObjectRefConverter();
        /// <summary>
        /// Null fields are left out of the output here; Unity writes no nulls, but emits a null
        /// string as an empty string and a null serializable-class field as an object of default
        /// values.
        /// </summary>
        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            FloatParseHandling = FloatParseHandling.Double,
            DateParseHandling = DateParseHandling.None,
            NullValueHandling = NullValueHandling.Ignore,
            Culture = System.Globalization.CultureInfo.InvariantCulture,
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(sw) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                JsonSerializer s = JsonSerializer.Create(s_Settings);
                if (obj is Object uo)
                {
                    w.WriteStartObject();
                    foreach (MemberInfo m in ((UnityContractResolver)s_Settings.ContractResolver).Members(uo.GetType()))
                    {
                        w.WritePropertyName(m.Name);
                        s.Serialize(w, ((FieldInfo)m).GetValue(uo));
                    }
                    w.WriteEndObject();
                }
                else s.Serialize(w, obj);
            }
            return sw.ToString();
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (json.TrimStart().StartsWith("[")) throw new ArgumentException("JSON must represent an object type.");
            // Unity's serializer has no dictionaries: they come back empty.
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(type)) return Activator.CreateInstance(type);
            return JsonConvert.DeserializeObject(json, type, s_Settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            if (objectToOverwrite is Object uo)
            {
                var j = Newtonsoft.Json.Linq.JObject.Parse(json);
                JsonSerializer s = JsonSerializer.Create(s_Settings);
                foreach (MemberInfo m in ((UnityContractResolver)s_Settings.ContractResolver).Members(uo.GetType()))
                    if (j.TryGetValue(m.Name, out var tok))
                    {
                        var f = (FieldInfo)m;
                        if (!typeof(Object).IsAssignableFrom(f.FieldType)) f.SetValue(uo, tok.ToObject(f.FieldType, s));
                    }
                return;
            }
            JsonConvert.PopulateObject(json, objectToOverwrite, s_Settings);
        }
    }
}
