// Stand-in for the Unity engine (UnityEngine): ScriptableObject.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_Awoken;

        /// <summary>
        /// Calling new here logs nothing, while Unity warns that CreateInstance should be used
        /// instead.
        /// </summary>
        public ScriptableObject() { }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Create(type);
            so.Wake();
            return so;
        }

        internal static ScriptableObject Create(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_Name = "";
            Engine.RegisterLoose(so);
            return so;
        }

        internal void Wake()
        {
            if (m_Awoken) return;
            m_Awoken = true;
            Messages.Call(this, "Awake");
            Messages.Call(this, "OnEnable");
        }
    }
}
