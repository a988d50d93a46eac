// Stand-in for the Unity engine (UnityEngine.Events): UnityEventBase, UnityEvent and UnityEvent<T0>.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    // A persistent call is what the editor serializes: a target object and a method name.
    [Serializable]
    public class PersistentCall
    {
        public object target;
        public string methodName;

        public PersistentCall(object target, string methodName)
        {
            this.target = target;
            this.methodName = methodName;
        }

        internal void Invoke(object[] args)
        {
            if (target == null || string.IsNullOrEmpty(methodName)) return;
            if (target is Object uo && uo == null) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Type type = target.GetType();
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                if (m.Name != methodName) continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == args.Length)
                {
                    m.Invoke(target, args);
                    return;
                }
            }
            foreach (MethodInfo m in type.GetMethods(flags))
            {
                if (m.Name == methodName && m.GetParameters().Length == 0)
                {
                    m.Invoke(target, null);
                    return;
                }
            }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public int GetPersistentEventCount()
        {
            return m_PersistentCalls.Count;
        }

        public string GetPersistentMethodName(int index)
        {
            return m_PersistentCalls[index].methodName;
        }

        // Used by the asset loader to wire what a scene or prefab serializes.
        public void AddPersistentListener(object target, string methodName)
        {
            m_PersistentCalls.Add(new PersistentCall(target, methodName));
        }

        protected void InvokePersistent(object[] args)
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                call.Invoke(args);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_Calls.Add(call);
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public void Invoke()
        {
            InvokePersistent(new object[0]);
            foreach (UnityAction call in m_Calls.ToArray())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> m_Calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_Calls.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_Calls.RemoveAll(c => c == call);
        }

        public void RemoveAllListeners()
        {
            m_Calls.Clear();
        }

        public void Invoke(T0 arg0)
        {
            InvokePersistent(new object[] { arg0 });
            foreach (UnityAction<T0> call in m_Calls.ToArray())
                call(arg0);
        }
    }
}
