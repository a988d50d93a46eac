// Stand-in for the Unity engine (UnityEngine): GameObject.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            bool rect = components != null && components.Contains(typeof(RectTransform));
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneManager.GetActiveScene();
            Engine.RegisterGameObject(this);
            if (components != null)
                foreach (Type t in components)
                    if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
        }

        // Used by the cloner and the asset loader: no lifecycle, no registration yet.
        internal GameObject(string name, bool rect, bool asset)
        {
            m_Name = name ?? "";
            m_IsAsset = asset;
            m_Transform = rect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            m_Scene = SceneManager.GetActiveScene();
            if (!asset) Engine.RegisterGameObject(this);
        }

        public GameObject gameObject => this;
        public Transform transform => m_Transform;
        public bool isStatic { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any non-empty string is stored as the tag here, whereas Unity rejects a tag that is
            // not defined in the project's tag list; null or empty becomes "Untagged".
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }
        /// <summary>
        /// This stub does a plain string comparison, so an undefined tag simply gives false,
        /// without the error Unity reports for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_Tag == tag;

        public int layer
        {
            get => m_Layer;
            set
            {
                if (value < 0 || value > 31) { Debug.LogError("A game object can only be in one layer. The layer needs to be in the range [0...31]"); return; }
                m_Layer = value;
            }
        }

        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_IsAsset) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool parentActive = !m_IsAsset && (m_Transform.m_Parent == null || m_Transform.m_Parent.gameObject.activeInHierarchy);
            m_ActiveSelf = value;
            if (!parentActive) return;
            if (value) Engine.OnBecameActive(this);
            else Engine.OnBecameInactive(this);
        }

        internal void MoveToScene(Scene s)
        {
            foreach (Transform t in m_Transform.SelfAndDescendants()) t.m_GameObject.m_Scene = s;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            if (componentType == typeof(Transform)) return m_Transform;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform rt) return rt;
                return ReplaceTransformWithRect();
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = CreateComponent(componentType);
            Engine.OnComponentAdded(c);
            return c;
        }

        internal Component CreateComponent(Type componentType)
        {
            Component c;
            GameObject prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { Component.s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            return c;
        }

        internal RectTransform ReplaceTransformWithRect()
        {
            Transform old = m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = this;
            rt.CopyHierarchyFrom(old);
            m_Components[m_Components.IndexOf(old)] = rt;
            m_Transform = rt;
            old.m_Destroyed = true;
            return rt;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();

        // Component lookups on a prefab asset see its active parts, as they do on a live object.
        bool ActiveForQuery
        {
            get
            {
                if (!m_IsAsset) return activeInHierarchy;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return !m_Destroyed;
            }
        }

        // The object it is called on is always searched; below it, includeInactive decides which children are.
        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            foreach (Transform t in m_Transform.SelfAndDescendants(includeInactive ? (Func<Transform, bool>)null : x => x == m_Transform || x.m_GameObject.m_ActiveSelf))
                foreach (Component c in t.m_GameObject.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
        }
        internal IEnumerable<Component> ComponentsInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.gameObject.ActiveForQuery) continue;
                foreach (Component c in t.m_GameObject.m_Components)
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive) => ComponentsInChildren(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => ComponentsInChildren(type, includeInactive).ToArray();
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)ComponentsInParent(typeof(T), includeInactive).FirstOrDefault();

        // ---- static lookup ----
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (go.m_Transform.m_Parent != null || go.name != first) continue;
                    Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = Primitives.Get(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = Material.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return go;
        }
    }

    /// <summary>
    /// Unity also defines Cylinder = 2; this stub leaves it out, so only these five primitives can
    /// be named.
    /// </summary>
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cube = 3, Plane = 4, Quad = 5 }
}
