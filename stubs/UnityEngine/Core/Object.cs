// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID = ++s_NextId;
        internal void FreshId() => m_InstanceID = ++s_NextId;
        internal bool m_Destroyed;
        internal bool m_IsAsset;
        internal string m_Name = "";

        public string name
        {
            get { return NameGet(); }
            set { NameSet(value); }
        }
        internal virtual string NameGet() => m_Name;
        internal virtual void NameSet(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;
        internal bool IsAssetObject => m_IsAsset || (this is Component c && c.m_GameObject != null && c.m_GameObject.m_IsAsset);

        public override string ToString() => (m_Destroyed ? "null" : name) + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : (other == null && m_Destroyed);
        public override int GetHashCode() => m_InstanceID;

        static bool IsNullOrDead(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null), bn = ReferenceEquals(b, null);
            if (an && bn) return true;
            if (an) return b.m_Destroyed;
            if (bn) return a.m_Destroyed;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNullOrDead(o);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDead(obj)) return;
            Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNullOrDead(obj)) return;
            if (obj.IsAssetObject && !allowDestroyingAssets) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // This stub moves the target's root to the don't-destroy scene whatever the target is.
            // Unity logs a warning when the target is not a root GameObject or a component on one;
            // this stub logs nothing.
            Transform root = go.transform.root;
            root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        // ---- Find ----
        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (!includeInactive && !go.activeInHierarchy) continue;
                    foreach (Component c in go.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (GameObject go in Engine.SceneObjects())
                    if (includeInactive || go.activeInHierarchy) yield return go;
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (Object o in Engine.LooseObjects())
                    if (type.IsInstanceOfType(o)) yield return o;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)LiveObjects(typeof(T), false).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => LiveObjects(type, includeInactive).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => LiveObjects(typeof(T), false).Cast<T>().ToArray();
    }

    [Flags]
    public enum HideFlags
    {
/// <summary>
/// This stub declares only HideInHierarchy. Unity's HideFlags also has values such as
/// HideInInspector and DontSave.
/// </summary>
HideInHierarchy = 1     }
}
