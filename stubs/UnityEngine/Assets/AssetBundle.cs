// Stand-in for the Unity engine (UnityEngine): AssetBundle, a zip archive of assets in the Resources/ file form (see AssetLoader).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public sealed class AssetBundle : Object
    {
        AssetLoader.ZipSource m_Source;
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        AssetBundle() { }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var b = new AssetBundle { m_Source = new AssetLoader.ZipSource(binary) };
                s_Loaded.Add(b);
                return b;
            }
            catch (Exception)
            {
                Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                return null;
            }
        }

        // An asset's name is its file name without extension, in any folder of the archive.
        string PathOf(string name)
        {
            string n = (name ?? "").Replace('\\', '/');
            int dot = n.LastIndexOf('.');
            if (dot > n.LastIndexOf('/')) n = n.Substring(0, dot);
            string file = m_Source.AllFiles.FirstOrDefault(f => Strip(f).Equals(n, StringComparison.OrdinalIgnoreCase))
                ?? m_Source.AllFiles.FirstOrDefault(f => Strip(f).EndsWith("/" + n, StringComparison.OrdinalIgnoreCase) || Strip(f).Equals(n.Substring(n.LastIndexOf('/') + 1), StringComparison.OrdinalIgnoreCase));
            return file == null ? null : Strip(file);
        }
        static string Strip(string f) { int dot = f.LastIndexOf('.'); return dot > f.LastIndexOf('/') ? f.Substring(0, dot) : f; }

        public Object mainAsset => GetAllAssetNames().Select(n => LoadAsset(n)).FirstOrDefault(o => o != null);
        /// <summary>
        /// Names here are archive paths lower-cased and without their extension, while Unity gives
        /// lower-cased project asset paths that keep their extension.
        /// </summary>
        public string[] GetAllAssetNames() => m_Source.AllFiles.Where(f => !f.EndsWith(".meta")).Select(f => Strip(f).ToLowerInvariant()).Distinct().ToArray();

        public Object LoadAsset(string name) => LoadAsset(name, typeof(Object));
        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (m_Destroyed) return null;
            string p = PathOf(name);
            return p == null ? null : AssetLoader.Load(m_Source, p, type ?? typeof(Object));
        }
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).OfType<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => GetAllAssetNames().Select(n => LoadAsset(n, type)).Where(o => o != null).ToArray();

        /// <summary>
        /// The argument is ignored in this stub, so objects already loaded from the bundle stay as
        /// they are, while Unity's Unload(true) destroys them as well.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            s_Loaded.Remove(this);
            m_Destroyed = true;
        }
    }
}
