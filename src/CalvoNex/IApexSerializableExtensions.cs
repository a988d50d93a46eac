/*
 * Fills an object's typed public fields from paired string fields whose names contain "gdocs".
 * Deserialize clears the stored asset paths, then walks every public instance string field
 * carrying that marker and holding a real value. ParseField finds the target field and sends the
 * string down one of three paths: Texture2D arrays loaded through Resources, other arrays split on
 * '|', and single values through ParseObject. Each loaded texture's resource path is recorded in
 * objectAssetPathMap, and OnDeserializeFinished runs once after all fields are written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using SimpleJSON;

using UnityEngine;

namespace CalvoNex
{
    public static class IApexSerializableExtensions
    {
        /// <summary>
        /// Flags used to find the source fields, so only public instance fields are read as
        /// sources.
        /// </summary>
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// A source field's name must contain this marker, and the marker's length is cut from the
        /// front of the name to get the target field name.
        /// </summary>
        const string GDocs_To_Parse_Prefix = "gdocs";

        /// <summary>
        /// Separates array elements, so "1|2|3" becomes three elements.
        /// </summary>
        const char Array_Delimeter = '|';
        /// <summary>
        /// Separates vector components, so "1.5_2_0" becomes (1.5, 2, 0).
        /// </summary>
        const char Vector_Delimeter = '_';

        public static void Deserialize(this IApexSerializable apexSerializable)
        {
            // Clears the path map first so entries from an earlier run are not mixed with this
            // one.
            apexSerializable.ClearObjectAssetPathMap();

            var fields = apexSerializable.GetType().GetFields(flags);
            var fieldCount = fields.Length;
            for (var i = 0; i < fieldCount; i++)
            {
                var field = fields[i];
                var name = field.Name;

                // Only string fields whose name contains the marker act as sources; every other
                // field is a possible target.
                if (field.FieldType != typeof(string) || !name.Contains(GDocs_To_Parse_Prefix))
                    continue;

                var value = (string)field.GetValue(apexSerializable);
                if (string.IsNullOrEmpty(value)) continue;
                // "N/A" is treated like an empty cell, so the target field keeps its current
                // value.
                if (value == "N/A") continue;

                ParseField(apexSerializable, field);
            }

            apexSerializable.OnDeserializeFinished();
        }

        static void ParseField(IApexSerializable apexSerializable, FieldInfo fieldInfoToParse)
        {
            var type = apexSerializable.GetType();
            // Example: "gdocsSpeed" loses five characters to become "Speed", and its first letter
            // is lowered to give "speed".
            var name = fieldInfoToParse.Name.Remove(0, GDocs_To_Parse_Prefix.Length);
            name = char.ToLowerInvariant(name[0]) + name.Substring(1);

            var targetFieldInfo = type.GetField(name);
            // A source with no public field of the derived name is skipped without any error.
            if (targetFieldInfo == null) return;

            var serializeValue = (string)fieldInfoToParse.GetValue(apexSerializable);
            var targetType = targetFieldInfo.FieldType;

            // Texture2D arrays are resolved by loading assets, while all other arrays parse each
            // '|' segment as text.
            if (targetType.IsArray)
            {
                var elementType = targetType.GetElementType();
                if (elementType == typeof(Texture2D))
                {
                    DeserializeTexture2DArray(apexSerializable, serializeValue, targetFieldInfo);
                }
                else
                {
                    DeserializeArrayObject(apexSerializable, serializeValue, targetFieldInfo);
                }
            }
            else
            {
                ParseObjectField(apexSerializable, serializeValue, targetFieldInfo);
            }
        }

        static void ParseObjectField(IApexSerializable apexSerializable, string fValue, FieldInfo fieldInfoToWrite)
        {
            var value = ParseObject(fieldInfoToWrite.FieldType, fValue);
            fieldInfoToWrite.SetValue(apexSerializable, value);
        }

        static void DeserializeTexture2DArray(IApexSerializable apexSerializable, string fValue, FieldInfo fieldInfoToWrite)
        {
            if (string.IsNullOrEmpty(fValue)) return;

            string[] p = fValue.Split(Array_Delimeter);

            var valueLength = p.Length;
            var textureList = new List<Texture2D>();

            for (var i = 0; i < valueLength; i++)
            {
                var assetsName = p[i];

                // One path segment can yield several textures when it names a folder, or none when
                // nothing loads, so the array length can differ from the segment count.
                foreach (var map in ParseTexture2DMap(assetsName))
                {
                    var n = map.Key;
                    var t = map.Value;

                    var assetsEntirePath = assetsName;
                    // Appends the texture name unless the segment already contains it, e.g.
                    // segment "UI/Icons" with texture "star" is recorded as "UI/Icons/star".
                    if (!assetsName.Contains(n))
                    {
                        assetsEntirePath += $"/{n}";
                    }

                    apexSerializable.AddObjectAssetPath(t, assetsEntirePath);

                    textureList.Add(t);
                }
            }

            fieldInfoToWrite.SetValue(apexSerializable, textureList.ToArray());
        }

        static void DeserializeArrayObject(IApexSerializable apexSerializable, string fValue, FieldInfo fieldInfoToWrite)
        {
            string[] p = fValue.Split(Array_Delimeter);

            var length = p.Length;

            var arrayType = fieldInfoToWrite.FieldType.GetElementType();
            // The array has one slot per segment, e.g. "3|4" gives two elements, each parsed on
            // its own through ParseObject.
            var array = Array.CreateInstance(arrayType, length);

            for (var i = 0; i < length; i++)
            {
                array.SetValue(ParseObject(arrayType, p[i]), i);
            }

            fieldInfoToWrite.SetValue(apexSerializable, array);
        }

        static Color ParseColor(string valueToParse)
        {
            // Accepts HTML-style strings such as "#FF0000" or named colors; the success flag is
            // not checked.
            ColorUtility.TryParseHtmlString(valueToParse, out Color color);
            return color;
        }

        static Vector2 ParseVector2(string valueToParse)
        {
            // Reuses the Vector4 parser, and the implicit conversion drops z and w.
            return ParseVector4(valueToParse);
        }

        static Vector3 ParseVector3(string valueToParse)
        {
            return ParseVector4(valueToParse);
        }

        static Vector4 ParseVector4(string valueToParse)
        {
            string[] p = valueToParse.Split(Vector_Delimeter);
            var length = p.Length;

            // With no '_' the whole string is cast to a float for x, so "5" gives (5, 0, 0, 0).
            if (length < 2)
            {
                return new Vector4() { x = (float)CastValue(typeof(float), valueToParse) };
            }

            // More than four components returns the zero vector.
            if (length > 4) return new Vector4();

            // float.Parse follows the current culture; "1_2_3" gives x=1, y=2, z=3 and leaves w at
            // 0.
            var vector = new Vector4()
            {
                x = float.Parse(p[0]),
                y = float.Parse(p[1]),
            };

            if (length >= 3)
            {
                vector.z = float.Parse(p[2]);
            }

            if (length == 4)
            {
                vector.w = float.Parse(p[3]);
            }

            return vector;
        }

        /// <summary>
        /// Builds a name-to-texture map from Resources at one path: every Texture2D in it, a single
        /// texture at it, then every material and a single material, each turned into a texture.
        /// The LoadAll results go in with Add, which throws on a repeated name; the single loads
        /// use the indexer and overwrite.
        /// </summary>
        static Dictionary<string, Texture2D> ParseTexture2DMap(string path)
        {
            var map = new Dictionary<string, Texture2D>();

            var assets = Resources.LoadAll<Texture2D>(path);
            if (assets != null && assets.Length > 0)
            {
                var assetCount = assets.Length;
                for (var i = 0; i < assetCount; i++)
                {
                    var asset = assets[i];
                    map.Add(asset.name, asset);
                }
            }

            var singleAsset = Resources.Load<Texture2D>(path);
            if (singleAsset != null)
            {
                map[singleAsset.name] = singleAsset;
            }

            // Uses a material's main texture; without one, a material with "_Color" becomes a 2x2
            // texture filled with that color, otherwise the entry's value is null.
            Func<Material, KeyValuePair<string, Texture2D>> MaterialToPairConvertFunc = mat =>
            {
                var tex = mat.mainTexture as Texture2D;

                if (tex == null && mat.HasProperty("_Color"))
                {
                    var color = mat.color;
                    const int SIZE = 2;
                    tex = new Texture2D(SIZE, SIZE);
                    var texArray = new Color[SIZE * SIZE];
                    var len = texArray.Length;
                    for (var ni = 0; ni < texArray.Length; ni++)
                    {
                        texArray[ni] = color;
                    }
                    tex.SetPixels(texArray);
                    // Apply uploads the pixels set above so the texture shows the color.
                    tex.Apply();
                }

                return new KeyValuePair<string, Texture2D>(mat.name, tex);
            };

            var mats = Resources.LoadAll<Material>(path);

            if (mats != null)
            {
                var matCount = mats.Length;
                for (var i = 0; i < matCount; i++)
                {
                    var keyValue = MaterialToPairConvertFunc(mats[i]);
                    map.Add(keyValue.Key, keyValue.Value);
                }
            }

            var singleMat = Resources.Load<Material>(path);

            if (singleMat != null)
            {
                var keyValue = MaterialToPairConvertFunc(singleMat);
                map[keyValue.Key] = keyValue.Value;
            }

            return map;
        }

        static Texture2D[] ParseTexture2Ds(string path)
        {
            Dictionary<string, Texture2D> map = ParseTexture2DMap(path);

            var count = map.Count;

            // An empty map returns null rather than an empty array.
            if (map == null || count == 0) return null;

            Texture2D[] texArray = new Texture2D[count];

            var index = 0;
            foreach (var tex in map.Values)
            {
                texArray[index] = tex;
                index++;
            }

            return texArray;
        }

        public static object ParseObject(Type type, string valueToParse)
        {
            if (type == typeof(Vector4))
            {
                return ParseVector4(valueToParse);
            }

            if (type == typeof(Vector3))
            {
                return ParseVector3(valueToParse);
            }

            if (type == typeof(Vector2))
            {
                return ParseVector2(valueToParse);
            }

            if (type == typeof(Texture2D))
            {
                // path
                Texture2D[] array = ParseTexture2Ds(valueToParse);
                // Only the first texture found in the map is used; none gives null.
                return array != null && array.Length > 0 ? array[0] : null;
            }

            if (type == typeof(Color))
            {
                return ParseColor(valueToParse);
            }

            // Types without a case above fall through to the general string conversion.
            return CastValue(type, valueToParse);
        }

        static object CastValue(Type type, string value)
        {
            // An empty or null string gives null.
            if (string.IsNullOrEmpty(value))
                return null;

            // Enums are parsed by member name, and only when that name is defined.
            if (type.IsEnum && Enum.IsDefined(type, value))
                return Enum.Parse(type, value);

            // Only these five spellings count as true; anything else, e.g. "yes" or "True", is
            // false.
            if (type == typeof(bool))
                return value == "1" || value == "true" || value == "TRUE" || value == "on" || value == "checked";

            if (type == typeof(Uri))
                return new Uri(Convert.ToString(value));

            // Other types use Convert.ChangeType, e.g. "42" to int, with the current culture.
            return Convert.ChangeType(value, type);
        }

        static void AddObjectAssetPath(this IApexSerializable apexSerializable, object key, string value)
        {
            // Creates the map on first use and stores it back on the object.
            var dictionary = apexSerializable.objectAssetPathMap ?? (apexSerializable.objectAssetPathMap = new Dictionary<object, string>());

            // Keyed by the texture object, so a texture loaded twice keeps only its latest path.
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
                return;
            }

            dictionary.Add(key, value);
        }

        static void ClearObjectAssetPathMap(this IApexSerializable apexSerializable)
        {
            apexSerializable.objectAssetPathMap?.Clear();
        }
    }
}
