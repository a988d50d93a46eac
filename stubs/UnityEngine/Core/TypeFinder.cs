// Stand-in for the Unity engine (UnityEngine): finds the app's and the engine's types by name (for the asset loader and CreateInstance).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class TypeFinder
    {
        static readonly Dictionary<string, Type> s_Cache = new Dictionary<string, Type>();

        // Full name ("UnityEngine.UI.Text"), or a plain name when it is unique enough; the app's types win.
        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(name, out Type cached)) return cached;
                Type found = null;
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies()
                    .OrderBy(a => a.GetName().Name == "Assembly-CSharp" ? 0 : a == typeof(Object).Assembly ? 1 : 2).ToArray();
                foreach (Assembly a in assemblies)
                {
                    found = a.GetType(name, false);
                    if (found != null) break;
                }
                if (found == null)
                    foreach (Assembly a in assemblies.Take(2))
                    {
                        Type[] types;
                        try { types = a.GetTypes(); }
                        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                        found = types.FirstOrDefault(t => t.Name == name || t.FullName?.Replace('+', '.') == name);
                        if (found != null) break;
                    }
                s_Cache[name] = found;
                return found;
            }
        }
    }
}
