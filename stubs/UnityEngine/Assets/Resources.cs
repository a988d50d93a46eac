// Stand-in for the Unity engine (UnityEngine): Resources (assets read from the repo's Resources/ folder), ResourceRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static string s_Root;
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();

        // Resources/ at the repo root: the first such folder above the running program (or the one the host sets).
        internal static string Root
        {
            get
            {
                if (s_Root != null) return s_Root;
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    {
                        string r = Path.Combine(d.FullName, "Resources");
                        if (Directory.Exists(r) && (File.Exists(Path.Combine(d.FullName, "Assembly-CSharp.csproj")) || Directory.Exists(Path.Combine(d.FullName, "stubs"))))
                            return s_Root = r;
                    }
                return s_Root = Path.Combine(Directory.GetCurrentDirectory(), "Resources");
            }
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            path = path.Replace('\\', '/').Trim('/');
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((path, type), out Object cached) && cached != null) return cached;
                Object o = AssetLoader.Load(AssetLoader.ResourcesSource(Root), path, type);
                if (o != null) s_Cache[(path, type)] = o;
                return o;
            }
        }

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var result = new List<Object>();
            Object single = Load(path, systemTypeInstance);
            if (single != null) result.Add(single);
            foreach (string name in AssetLoader.ResourcesSource(Root).AssetNames(path))
            {
                Object o = Load(path.Length == 0 ? name : path + "/" + name, systemTypeInstance);
                if (o != null && !result.Contains(o)) result.Add(o);
            }
            return result.ToArray();
        }

        public static Object GetBuiltinResource(Type type, string path) => AssetLoader.Blank(type, Path.GetFileNameWithoutExtension(path));

        /// <summary>
        /// Unloads nothing and finishes at once, and loaded assets stay in the Load cache; Unity
        /// instead frees assets that nothing references, over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}
