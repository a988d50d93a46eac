// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, kept as one JSON file in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static readonly object s_Lock = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Reload() { lock (s_Lock) s_Values = null; }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        foreach (var p in JObject.Parse(File.ReadAllText(FilePath)).Properties())
                        {
                            JToken v = p.Value;
                            s_Values[p.Name] = v.Type == JTokenType.Integer ? (object)(int)v
                                : v.Type == JTokenType.Float ? (object)(float)v
                                : (string)v;
                        }
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message); }
                return s_Values;
            }
        }

        static void Set(string key, object value)
        {
            lock (s_Lock)
            {
                Values[key] = value;
                // Every set rewrites the whole file at once. Unity keeps changes in memory and
                // writes them on Save or when the application quits.
                Write();
            }
        }

        static void Write()
        {
            var o = new JObject();
            foreach (var kv in Values)
                o[kv.Key] = kv.Value is int i ? new JValue(i) : kv.Value is float f ? new JValue((double)f) : new JValue((string)kv.Value);
            string tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToString(Formatting.Indented));
            File.Move(tmp, FilePath, true);
        }

        static T Get<T>(string key, T defaultValue)
        {
            lock (s_Lock)
                return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key) => Get(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public static void Save() { lock (s_Lock) { if (s_Values != null) Write(); } }
    }
}
