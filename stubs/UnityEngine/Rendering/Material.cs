// Stand-in for the Unity engine (UnityEngine): Shader, Material and MaterialPropertyBlock (hold their properties).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        internal Shader(string name) { m_Name = name; }

        // Nothing is drawn, so every shader the code names is there; the same name gives the same shader.
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out Shader s) || s == null) s_Shaders[name] = s = new Shader(name);
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
        internal static string IdToName(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key ?? id.ToString(); }

        public bool isSupported => true;
        public int renderQueue => 2000;
        public int maximumLOD { get; set; } = 600;
        public static int globalMaximumLOD { get; set; } = 600;

        public static void SetGlobalColor(string name, Color value) => s_Globals[name] = value;
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalTexture(string name, Texture value) => s_Globals[name] = value;
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object
    {
        internal readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        Shader m_Shader;

        internal static Material DefaultMaterial => s_Default ?? (s_Default = new Material(Shader.Find("Standard")) { name = "Default-Material" });
        static Material s_Default;

        internal Material() { m_Shader = Shader.Find("Standard"); }
        public Material(Shader shader)
        {
            m_Shader = shader;
            m_Name = "";
        }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            m_Name = source.m_Name;
            CopyPropertiesFromMaterial(source);
            renderQueue = source.renderQueue;
        }
        [Obsolete] public Material(string contents) { m_Shader = Shader.Find("Standard"); }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get; set; } = -1;
        public string[] shaderKeywords { get => m_Keywords.ToArray(); set { m_Keywords.Clear(); if (value != null) m_Keywords.UnionWith(value); } }
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }
        public int passCount => 1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string name, T def) => m_Props.TryGetValue(name, out object v) && v is T t ? t : def;

        // A property the code sets is "there"; the Standard shader's usual ones are always there.
        static readonly HashSet<string> s_Standard = new HashSet<string> { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_BumpScale", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_OcclusionMap", "_DetailAlbedoMap" };
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || s_Standard.Contains(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));

        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.black);
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out object v) ? (v is float f ? f : v is int i ? i : 0f) : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.IdToName(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.IdToName(nameID), value);
        public Vector4 GetVector(string name) => Get(name, Vector4.zero);
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public void SetFloatArray(string name, float[] values) => m_Props[name] = values;
        public void SetColorArray(string name, Color[] values) => m_Props[name] = values;
        public void SetVectorArray(string name, Vector4[] values) => m_Props[name] = values;
        public void SetOverrideTag(string tag, string val) => m_Props["tag:" + tag] = val;
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => Get("tag:" + tag, defaultValue);
        public void SetPass(int pass) { }
        public string[] GetTexturePropertyNames() => m_Props.Where(p => p.Value is Texture).Select(p => p.Key).ToArray();

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (var kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
            m_Keywords.Clear();
            m_Keywords.UnionWith(mat.m_Keywords);
        }
        public void Lerp(Material start, Material end, float t) => color = Color.Lerp(start.color, end.color, t);
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public bool isEmpty => m_Props.Count == 0;
        public void Clear() => m_Props.Clear();
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID), value);
        public Color GetColor(string name) => m_Props.TryGetValue(name, out object v) && v is Color c ? c : Color.clear;
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
    }
}
