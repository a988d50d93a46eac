// Stand-in for the Unity engine (UnityEngine): finds and calls the message methods (Awake, Update, ...) by name, as Unity does.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Cache = new Dictionary<(Type, string, int), MethodInfo>();

        // The most derived instance method of that name taking `argCount` parameters (any access modifier).
        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { found = m; break; }
                    if (found != null) break;
                }
                s_Cache[key] = found;
                return found;
            }
        }

        // Calls the message if the object has it; an exception is logged and swallowed, as in Unity.
        internal static object Call(Object target, string name, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args?.Length ?? 0);
            if (m == null) return null;
            return Invoke(target, m, args);
        }

        internal static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args != null && args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
            catch (Exception e) { Debug.LogException(e, target); }
            return null;
        }
    }
}
