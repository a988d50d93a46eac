// Stand-in for the Unity engine (UnityEngine): reads the assets under Resources/ (one loader, by reflection over the types).
//
// Files under Resources/ (the path given to Resources.Load is the file path without its extension):
//   X.prefab  a prefab, as JSON: one GameObject object (below). Loaded as an inactive template; Instantiate makes live copies.
//   X.asset   a ScriptableObject or other engine object, as JSON: {"type": "FontFamily", ...members...}
//   X.mat     a Material, as JSON: {"shader": "Standard", "color": [1,1,1,1], "_Glossiness": 0.5, ...members or shader properties...}
//   X.png / X.jpg   an image: Texture2D or Sprite (whole image, pivot at the centre)
//   X.txt / .json / .bytes / .csv / .xml / any other extension   a TextAsset (text and bytes of the file)
// A Sprite, Texture2D, Material, Font, Shader, ... that isn't there loads as a blank object of the asked type.
//
// GameObject object:
//   {"name": "Panel", "active": true, "tag": "Untagged", "layer": 5 (or a layer name),
//    "rect": true,                                        (a RectTransform; implied by any of the anchor keys)
//    "position": [x,y,z], "rotation": [x,y,z] (Euler), "scale": [x,y,z],          (local)
//    "anchorMin": [x,y], "anchorMax": [x,y], "pivot": [x,y], "anchoredPosition": [x,y], "sizeDelta": [x,y] ([0,0] if left out),
//    "components": [{"type": "UnityEngine.UI.Text", "enabled": true, "text": "Hello", ...}],
//    "children": [ ...GameObject objects... ]}
// Component (and asset) members: every other key names a field (any access) or a settable property of the type.
// Values: numbers, strings, booleans; enums by name or number; [x,y], [x,y,z], [x,y,z,w] for vectors, [r,g,b,a]
// for colours, [x,y,w,h] for rects; JSON arrays for arrays and lists; a JSON object for a serializable class or struct
// (its fields); and references:
//   {"ref": "Child/Grandchild"}                    an object of this prefab by path from the root ("" = the root); the
//                                                  member's type picks the GameObject, Transform or component;
//   {"ref": "Child", "component": "TypeName"}      a given component there;
//   {"asset": "Folder/Name"}                       another asset, through Resources.Load(path, member type).
// An event member (a UnityEvent: Button.onClick, ...) takes its persistent listeners as
//   [{"target": {"ref": "Child", "component": "TypeName"}, "method": "OnClicked"}]   (target as for references).
// An AssetBundle (WWW.assetBundle, AssetBundle.LoadFromMemory/File) is a zip archive of files in this same form;
// LoadAsset(name) finds the file of that name (without extension) in any folder of the archive; its prefabs'
// {"asset": path} references name files of the archive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class AssetLoader
    {
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly string[] s_Special = { ".prefab", ".asset", ".mat", ".png", ".jpg", ".jpeg", ".meta" };

        // Where the files come from: the Resources/ folder, or the entries of an asset bundle (a zip archive).
        internal abstract class Source
        {
            public abstract byte[] Read(string file);
            public abstract IEnumerable<string> Files(string dir);
            public string Text(string file) => Encoding.UTF8.GetString(Read(file)).TrimStart('\uFEFF');
            public string Find(string path, params string[] exts)
            {
                string[] files = Files(DirOf(path)).ToArray();
                foreach (string e in exts)
                {
                    string hit = files.FirstOrDefault(f => f.Equals(path + e, StringComparison.OrdinalIgnoreCase));
                    if (hit != null) return hit;
                }
                return null;
            }
            public string FindText(string path)
            {
                string name = path.Substring(path.LastIndexOf('/') + 1);
                return Files(DirOf(path))
                    .Where(f => NameOf(f).Equals(name, StringComparison.OrdinalIgnoreCase) && !s_Special.Contains(ExtOf(f)))
                    .OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault();
            }
            public IEnumerable<string> AssetNames(string dir) =>
                Files(dir).Where(f => ExtOf(f) != ".meta").Select(NameOf).Distinct().OrderBy(n => n, StringComparer.Ordinal);
            public readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
            public readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        }

        static string DirOf(string path) => path.Contains("/") ? path.Substring(0, path.LastIndexOf('/')) : "";
        static string FileOf(string file) => file.Substring(file.LastIndexOf('/') + 1);
        static string NameOf(string file) { string f = FileOf(file); int dot = f.LastIndexOf('.'); return dot <= 0 ? f : f.Substring(0, dot); }
        static string ExtOf(string file) { string f = FileOf(file); int dot = f.LastIndexOf('.'); return dot <= 0 ? "" : f.Substring(dot).ToLowerInvariant(); }

        internal sealed class FolderSource : Source
        {
            readonly string m_Root;
            public FolderSource(string root) { m_Root = root; }
            public override byte[] Read(string file) => File.ReadAllBytes(Path.Combine(Resolve(DirOf(file)) ?? m_Root, FileOf(file)));
            public override IEnumerable<string> Files(string dir)
            {
                string d = Resolve(dir);
                if (d == null) return new string[0];
                return Directory.GetFiles(d).Select(f => (dir.Length == 0 ? "" : dir + "/") + Path.GetFileName(f));
            }
            // Folder names match without regard to case, as on the desktop players' file systems.
            string Resolve(string dir)
            {
                string d = m_Root;
                if (!Directory.Exists(d)) return null;
                foreach (string part in dir.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    string next = Path.Combine(d, part);
                    if (!Directory.Exists(next))
                        next = Directory.GetDirectories(d).FirstOrDefault(x => Path.GetFileName(x).Equals(part, StringComparison.OrdinalIgnoreCase));
                    if (next == null) return null;
                    d = next;
                }
                return d;
            }
        }

        internal sealed class ZipSource : Source
        {
            readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            public ZipSource(byte[] zip)
            {
                using var archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read);
                foreach (ZipArchiveEntry e in archive.Entries)
                {
                    if (e.FullName.EndsWith("/")) continue;
                    using var s = e.Open();
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    m_Entries[e.FullName.Replace('\\', '/')] = ms.ToArray();
                }
            }
            public override byte[] Read(string file) => m_Entries[file];
            public override IEnumerable<string> Files(string dir) => m_Entries.Keys.Where(k => DirOf(k).Equals(dir, StringComparison.OrdinalIgnoreCase));
            public IEnumerable<string> AllFiles => m_Entries.Keys;
        }

        static Source s_Resources;
        static string s_ResourcesRoot;
        internal static Source ResourcesSource(string root)
        {
            if (s_Resources == null || s_ResourcesRoot != root) { s_Resources = new FolderSource(root); s_ResourcesRoot = root; }
            return s_Resources;
        }

        internal static Object Load(Source src, string path, Type type)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            try
            {
                bool any = type == typeof(Object);
                if (any || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
                {
                    string f = src.Find(path, ".prefab");
                    if (f != null)
                    {
                        GameObject go = Prefab(src, f, name);
                        if (any || type == typeof(GameObject)) return go;
                        return go?.GetComponent(type);
                    }
                    if (!any) return null;
                }
                if (any || type == typeof(TextAsset))
                {
                    // Any file whose extension is not in s_Special loads as a TextAsset here,
                    // whereas Unity imports only a fixed set of text extensions, such as .txt,
                    // .json, .xml, .bytes and .csv, as TextAssets.
                    string f = src.FindText(path);
                    if (f != null) return new TextAsset(src.Read(f)) { m_Name = name, m_IsAsset = true };
                    if (!any) return null;
                }
                if (any || typeof(Texture).IsAssignableFrom(type) || type == typeof(Sprite))
                {
                    string f = src.Find(path, ".png", ".jpg", ".jpeg");
                    if (f != null)
                    {
                        var tex = new Texture2D(2, 2) { m_Name = name };
                        tex.LoadImage(src.Read(f));
                        tex.m_IsAsset = true;
                        // Any image gives a Sprite when one is asked for, whereas Unity's
                        // Resources.Load gives a Sprite only for a texture imported as a sprite,
                        // shaped by its import settings.
                        if (type == typeof(Sprite))
                        {
                            Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                            s.m_Name = name;
                            s.m_IsAsset = true;
                            return s;
                        }
                        return tex;
                    }
                }
                {
                    string f = src.Find(path, ".asset", ".mat");
                    if (f != null)
                    {
                        Object o = Asset(src, f, name, type);
                        if (o != null && (any || type.IsInstanceOfType(o))) return o;
                        if (o != null) return null;
                    }
                }
                if (any || typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(TextAsset)) return null;
                if (src.Files(path).Any()) return null;   // a folder is not an asset
                // Unlike Unity's Resources.Load, which gives null when no asset is at the path, a
                // missing path asked for with a type not turned away above reaches Blank, so a
                // caller can get a non-null object for an art asset that does not exist.
                return Blank(type, name);
            }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message);
                return null;
            }
        }

        // A blank object of an art type (sprite, texture, material, font, ...) that isn't shipped.
        internal static Object Blank(Type type, string name)
        {
            Object o;
            if (type == typeof(Sprite)) o = Sprite.Blank(name);
            else if (type == typeof(Texture2D) || type == typeof(Texture)) o = new Texture2D(4, 4);
            else if (type == typeof(Material)) o = new Material(Shader.Find("Standard"));
            else if (type == typeof(Shader)) o = Shader.Find(name);
            else if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                ConstructorInfo c = type.GetConstructor(Inst, null, Type.EmptyTypes, null);
                if (c == null) return null;
                o = (Object)c.Invoke(null);
            }
            else return null;
            o.m_Name = name;
            o.m_IsAsset = true;
            return o;
        }

        // ---- ScriptableObjects and other assets ----
        static Object Asset(Source src, string file, string name, Type asked)
        {
            lock (src.assets)
            {
                if (src.assets.TryGetValue(file, out Object cached)) return cached;
                JObject j = JObject.Parse(src.Text(file));
                Type type = file.EndsWith(".mat") ? typeof(Material) : TypeFinder.Find((string)j["type"]);
                if (type == null) type = asked != typeof(Object) ? asked : null;
                if (type == null) { Debug.LogError("Resources: unknown type in " + file); return null; }
                Object o;
                if (typeof(ScriptableObject).IsAssignableFrom(type)) o = ScriptableObject.Create(type);
                else if (type == typeof(Material)) o = new Material(Shader.Find((string)j["shader"] ?? "Standard"));
                else o = (Object)Activator.CreateInstance(type, true);
                o.m_Name = (string)j["name"] ?? name;
                o.m_IsAsset = true;
                src.assets[file] = o;
                var ctx = new Context { root = null };
                Fill(o, j, ctx, "type", "name", "shader");
                if (o is ScriptableObject so) so.Wake();
                return o;
            }
        }

        // ---- prefabs ----
        class Context
        {
            public GameObject root;
            public Source bundle;
            public List<Action> late = new List<Action>();
        }

        static GameObject Prefab(Source src, string file, string name)
        {
            lock (src.prefabs)
            {
                if (src.prefabs.TryGetValue(file, out GameObject cached)) return cached;
                JObject j = JObject.Parse(src.Text(file));
                GameObject go = Build(j, name, true, null, src as ZipSource);
                src.prefabs[file] = go;
                return go;
            }
        }

        // Builds a GameObject tree from the JSON above: as an asset template, or live (Awake etc. then run).
        internal static GameObject Build(JObject j, string defaultName, bool asset, Transform parent = null, Source bundle = null)
        {
            var ctx = new Context { bundle = bundle };
            var comps = new List<(Component, JObject)>();
            GameObject root = Structure(j, defaultName, asset, ctx, comps);
            ctx.root = root;
            foreach (var (c, cj) in comps)
            {
                if (cj["enabled"] is JToken en && c is Behaviour b) b.m_Enabled = (bool)en;
                Fill(c, cj, ctx, "type", "enabled");
            }
            for (int i = 0; i < ctx.late.Count; i++) ctx.late[i]();   // a reference inside a nested class adds to the list
            if (!asset)
            {
                if (parent != null) root.transform.SetParent(parent, false);
                if (root.activeInHierarchy) Engine.OnBecameActive(root);
            }
            return root;
        }

        static Vector2 V2(JToken t) => new Vector2((float)t[0], (float)t[1]);
        static Vector3 V3(JToken t) => new Vector3((float)t[0], (float)t[1], t.Count() > 2 ? (float)t[2] : 0f);

        static GameObject Structure(JObject j, string defaultName, bool asset, Context ctx, List<(Component, JObject)> comps)
        {
            bool rect = (bool?)j["rect"] == true || j["anchorMin"] != null || j["anchorMax"] != null || j["sizeDelta"] != null || j["anchoredPosition"] != null || j["pivot"] != null;
            var go = new GameObject((string)j["name"] ?? defaultName, rect, asset);
            go.m_ActiveSelf = (bool?)j["active"] ?? true;
            if (j["tag"] != null) go.tag = (string)j["tag"];
            if (j["layer"] != null) go.layer = j["layer"].Type == JTokenType.String ? LayerMask.NameToLayer((string)j["layer"]) : (int)j["layer"];
            Transform t = go.m_Transform;
            if (j["position"] != null) t.m_LocalPosition = V3(j["position"]);
            if (j["rotation"] != null) t.m_LocalRotation = Quaternion.Euler(V3(j["rotation"]));
            if (j["scale"] != null) t.m_LocalScale = V3(j["scale"]);
            if (t is RectTransform r)
            {
                if (j["anchorMin"] != null) r.m_AnchorMin = V2(j["anchorMin"]);
                if (j["anchorMax"] != null) r.m_AnchorMax = V2(j["anchorMax"]);
                if (j["pivot"] != null) r.m_Pivot = V2(j["pivot"]);
                r.m_SizeDelta = j["sizeDelta"] != null ? V2(j["sizeDelta"]) : Vector2.zero;
                if (j["anchoredPosition"] != null) r.m_AnchoredPosition = V2(j["anchoredPosition"]);
                else if (j["position"] != null) r.m_AnchoredPosition = new Vector2(t.m_LocalPosition.x, t.m_LocalPosition.y);
            }
            if (j["components"] is JArray ca)
                foreach (JObject cj in ca.OfType<JObject>())
                {
                    Type type = TypeFinder.Find((string)cj["type"]);
                    if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Resources: unknown component type " + cj["type"]); continue; }
                    if (type == typeof(Transform) || type == typeof(RectTransform)) continue;
                    Component existing = go.m_Components.FirstOrDefault(x => x.GetType() == type && !comps.Any(k => ReferenceEquals(k.Item1, x)));
                    Component c = existing ?? AddNoLifecycle(go, type, asset);
                    comps.Add((c, cj));
                }
            if (j["children"] is JArray ch)
                foreach (JObject cj in ch.OfType<JObject>())
                {
                    GameObject child = Structure(cj, "GameObject", asset, ctx, comps);
                    child.m_Transform.m_Parent = go.m_Transform;
                    go.m_Transform.m_Children.Add(child.m_Transform);
                }
            return go;
        }

        static Component AddNoLifecycle(GameObject go, Type type, bool asset)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && rt != typeof(Transform) && go.GetComponent(rt) == null)
                    {
                        if (rt == typeof(RectTransform)) go.ReplaceTransformWithRect();
                        else if (!rt.IsAbstract) AddNoLifecycle(go, rt, asset);
                    }
            Component c = go.CreateComponent(type);
            if (!asset) Engine.Register(c);
            return c;
        }

        // ---- members ----
        static void Fill(object target, JObject j, Context ctx, params string[] skip)
        {
            Type type = target.GetType();
            foreach (JProperty p in j.Properties())
            {
                if (skip.Contains(p.Name)) continue;
                if (target is Material mat && p.Name.StartsWith("_"))
                {
                    if (p.Value.Type == JTokenType.Array) mat.SetColor(p.Name, (Color)Convert(p.Value, typeof(Color), ctx));
                    else if (p.Value is JObject) mat.SetTexture(p.Name, (Texture)Convert(p.Value, typeof(Texture), ctx));
                    else mat.SetFloat(p.Name, (float)p.Value);
                    continue;
                }
                MemberInfo m = FindMember(type, p.Name);
                if (m == null) { Debug.LogWarning("Resources: " + type.Name + " has no member '" + p.Name + "'"); continue; }
                Type mt = m is FieldInfo fi ? fi.FieldType : ((PropertyInfo)m).PropertyType;
                JToken value = p.Value;
                MethodInfo addListener = mt.GetMethod("AddPersistentListener", new[] { typeof(object), typeof(string) });
                if (addListener != null && value is JArray calls)
                {
                    ctx.late.Add(() => AddListeners(target, m, mt, addListener, calls, ctx));
                    continue;
                }
                Action set = () =>
                {
                    object v = Convert(value, mt, ctx);
                    try
                    {
                        if (m is FieldInfo f) f.SetValue(target, v);
                        else ((PropertyInfo)m).SetValue(target, v);
                    }
                    catch (Exception e) { Debug.LogError("Resources: cannot set " + type.Name + "." + p.Name + ": " + (e.InnerException ?? e).Message); }
                };
                if (HasRef(value)) ctx.late.Add(set);
                else set();
            }
        }

        // An event's persistent listeners: [{"target": {"ref": "Path", "component": "Type"}, "method": "Name"}, ...].
        static void AddListeners(object target, MemberInfo m, Type mt, MethodInfo add, JArray calls, Context ctx)
        {
            object ev = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
            if (ev == null)
            {
                ev = Activator.CreateInstance(mt, true);
                if (m is FieldInfo f2) f2.SetValue(target, ev); else ((PropertyInfo)m).SetValue(target, ev);
            }
            foreach (JObject call in calls.OfType<JObject>())
            {
                object t = call["target"] is JObject tj ? Reference(tj, typeof(Object), ctx) : null;
                add.Invoke(ev, new[] { t, (object)(string)call["method"] });
            }
        }

        static bool HasRef(JToken t) => t is JObject o ? (o["ref"] != null || o.Properties().Any(p => HasRef(p.Value))) : t is JArray a && a.Any(HasRef);

        /// <summary>
        /// Unity's serializer writes only public or [SerializeField] fields and never properties,
        /// but this lookup, walking up the base types, also takes other private fields, settable
        /// non-indexed properties, and a field named m_ plus the key with its first letter
        /// capitalised (the key "text" finds m_Text).
        /// </summary>
        static MemberInfo FindMember(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Inst | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsInitOnly && !f.IsLiteral) return f;
                PropertyInfo p = t.GetProperty(name, Inst | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0) return p;
                f = t.GetField("m_" + char.ToUpperInvariant(name[0]) + name.Substring(1), Inst | BindingFlags.DeclaredOnly);
                if (f != null && !f.IsInitOnly) return f;
            }
            return null;
        }

        static object Convert(JToken v, Type t, Context ctx)
        {
            if (v == null || v.Type == JTokenType.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (Nullable.GetUnderlyingType(t) is Type under) return Convert(v, under, ctx);
            if (v is JObject o && (o["ref"] != null || o["asset"] != null) && (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t == typeof(object)))
                return Reference(o, t, ctx);
            if (t == typeof(string)) return (string)v;
            if (t.IsEnum)
                return v.Type == JTokenType.String
                    ? Enum.Parse(t, ((string)v).Replace("|", ","), true)
                    : Enum.ToObject(t, (long)v);
            if (t.IsPrimitive || t == typeof(decimal)) return ((JValue)v).ToObject(t);
            if (t == typeof(Vector2)) return V2(v);
            if (t == typeof(Vector3)) return V3(v);
            if (t == typeof(Vector4)) return new Vector4((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
            if (t == typeof(Quaternion)) return v.Count() == 4 ? new Quaternion((float)v[0], (float)v[1], (float)v[2], (float)v[3]) : Quaternion.Euler(V3(v));
            if (t == typeof(Color)) return v.Type == JTokenType.String && ColorUtility.TryParseHtmlString((string)v, out Color hc) ? hc : new Color((float)v[0], (float)v[1], (float)v[2], v.Count() > 3 ? (float)v[3] : 1f);
            if (t == typeof(Color32)) return (Color32)(Color)Convert(v, typeof(Color), ctx);
            if (t == typeof(Rect)) return new Rect((float)v[0], (float)v[1], (float)v[2], (float)v[3]);
            if (t == typeof(LayerMask)) return (LayerMask)(int)v;
            if (t == typeof(Shader)) return Shader.Find((string)v);
            if (t.IsArray && v is JArray arr)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, arr.Count);
                for (int i = 0; i < arr.Count; i++) a.SetValue(Convert(arr[i], et, ctx), i);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType && v is JArray la)
            {
                var list = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                foreach (JToken e in la) list.Add(Convert(e, et, ctx));
                return list;
            }
            if (v is JObject obj && !typeof(Object).IsAssignableFrom(t))
            {
                // As Unity's serializer: a class without a parameterless constructor is made without running one.
                object inst = t.IsValueType ? Activator.CreateInstance(t)
                    : t.GetConstructor(Inst, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true)
                    : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                Fill(inst, obj, ctx);
                return inst;
            }
            return v.ToObject(t);
        }

        static object Reference(JObject o, Type t, Context ctx)
        {
            if (o["asset"] != null)
            {
                Type at = typeof(Object).IsAssignableFrom(t) ? t : typeof(Object);
                return ctx.bundle != null ? Load(ctx.bundle, (string)o["asset"], at) : Resources.Load((string)o["asset"], at);
            }
            if (ctx.root == null) return null;
            string path = ((string)o["ref"] ?? "").Trim('/');
            Transform tr = path.Length == 0 || path == "." ? ctx.root.transform : ctx.root.transform.Find(path);
            if (tr == null) { Debug.LogError("Resources: no object at '" + path + "' in prefab " + ctx.root.name); return null; }
            if (o["component"] != null)
            {
                Type ct = TypeFinder.Find((string)o["component"]);
                return ct == null ? null : tr.gameObject.GetComponent(ct);
            }
            if (t == typeof(GameObject) || t == typeof(Object) || t == typeof(object)) return tr.gameObject;
            return tr.gameObject.GetComponent(t);
        }
    }
}
