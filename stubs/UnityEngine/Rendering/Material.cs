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

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        /// <summary>
        /// Without a set value the getter gives -1 here, unlike Unity, which reports the shader's
        /// own render queue when none was set on the material.
        /// </summary>
        public int renderQueue { get; set; } = -1;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string name, T def) => m_Props.TryGetValue(name, out object v) && v is T t ? t : def;

        // A property the code sets is "there"; the Standard shader's usual ones are always there.
        static readonly HashSet<string> s_Standard = new HashSet<string> { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_Metallic", "_BumpMap", "_BumpScale", "_EmissionColor", "_EmissionMap", "_Mode", "_SrcBlend", "_DstBlend", "_ZWrite", "_OcclusionMap", "_DetailAlbedoMap" };
        public bool HasProperty(string name) => m_Props.ContainsKey(name) || s_Standard.Contains(name);

        public void SetColor(string name, Color value) => m_Props[name] = value;
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.black);
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID), value);
        public float GetFloat(string name) => m_Props.TryGetValue(name, out object v) ? (v is float f ? f : v is int i ? i : 0f) : 0f;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) => m_Props[name + "_ST_Offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_Offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props[name + "_ST_Scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_Scale", Vector2.one);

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
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { }
}
