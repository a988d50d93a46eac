// Stand-in for the Unity engine (UnityEngine): Instantiate's copy of objects, with Unity's serialization rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(RectTransform)
        };
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (ReferenceEquals(original, null) || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneTree(go, parent, worldStays, pos, rot);
                case Component c:
                {
                    GameObject copy = CloneTree(c.gameObject, parent, worldStays, pos, rot);
                    return copy.m_Components[c.gameObject.m_Components.IndexOf(c)];
                }
                default:
                    return CloneAsset(original);
            }
        }

        static Object CloneAsset(Object original)
        {
            Object copy;
            switch (original)
            {
                case ScriptableObject so:
                {
                    var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                    ScriptableObject c = ScriptableObject.Create(so.GetType());
                    map[so] = c;
                    CopyFields(so, c, map);
                    c.m_Name = so.name + "(Clone)";
                    c.Wake();
                    return c;
                }
                case Material m:
                    copy = new Material(m);
                    break;
                case Mesh mesh:
                    copy = mesh.Duplicate();
                    break;
                default:
                    copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
                    if (copy is Texture2D t) t.SetPixels32(((Texture2D)original).GetPixels32());
                    break;
            }
            copy.FreshId();
            copy.m_IsAsset = false;
            copy.m_Name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneStructure(original, map);
            root.m_Name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyComponent(src, (Component)pair.Value, map);

            Transform rt = root.m_Transform, ot = original.m_Transform;
            Vector3 worldPos = ot.position;
            Quaternion worldRot = ot.rotation;
            Vector3 worldScale = ot.lossyScale;
            if (parent != null)
            {
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                root.m_Scene = parent.root.gameObject.m_Scene;
            }
            else root.m_Scene = SceneManagement.SceneManager.GetActiveScene();
            if (pos.HasValue)
            {
                rt.position = pos.Value;
                rt.rotation = rot ?? Quaternion.identity;
            }
            else if (parent != null && worldStays)
            {
                rt.position = worldPos;
                rt.rotation = worldRot;
                Vector3 ps = parent.lossyScale;
                rt.m_LocalScale = new Vector3(worldScale.x / (ps.x == 0 ? 1 : ps.x), worldScale.y / (ps.y == 0 ? 1 : ps.y), worldScale.z / (ps.z == 0 ? 1 : ps.z));
            }
            foreach (Transform t in rt.SelfAndDescendants()) t.m_GameObject.m_Scene = root.m_Scene;
            if (root.activeInHierarchy) Engine.OnBecameActive(root);
            return root;
        }

        static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.m_Transform is RectTransform, false);
            map[src] = go;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.m_ActiveSelf = src.m_ActiveSelf;
            Transform st = src.m_Transform, dt = go.m_Transform;
            map[st] = dt;
            dt.m_LocalPosition = st.m_LocalPosition;
            dt.m_LocalRotation = st.m_LocalRotation;
            dt.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && dt is RectTransform dr)
            {
                dr.m_AnchorMin = sr.m_AnchorMin;
                dr.m_AnchorMax = sr.m_AnchorMax;
                dr.m_Pivot = sr.m_Pivot;
                dr.m_AnchoredPosition = sr.m_AnchoredPosition;
                dr.m_SizeDelta = sr.m_SizeDelta;
            }
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = go.CreateComponent(c.GetType());
                Engine.Register(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneStructure(child.m_GameObject, map);
                cc.m_Transform.m_Parent = dt;
                dt.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            CopyFields(src, dst, map);
        }

        // The fields Unity would serialize for that type (for the engine's own stand-ins: all their fields).
        static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] f)) return f;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && !s_EngineBases.Contains(t); t = t.BaseType)
                {
                    bool engine = t.Assembly == s_Engine;
                    foreach (FieldInfo fi in t.GetFields(Declared))
                    {
                        if (fi.IsStatic || fi.IsLiteral || fi.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (typeof(Delegate).IsAssignableFrom(fi.FieldType)) continue;
                        if (!engine)
                        {
                            if (fi.IsInitOnly) continue;
                            if (!fi.IsPublic && fi.GetCustomAttribute<SerializeField>() == null) continue;
                            if (!IsSerializable(fi.FieldType)) continue;
                        }
                        list.Add(fi);
                    }
                }
                f = list.ToArray();
                s_Fields[type] = f;
                return f;
            }
        }

        internal static bool IsSerializable(Type t, bool element = false)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(object) || t.IsPointer) return false;
            if (t.IsArray) return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return !element && IsSerializable(t.GetGenericArguments()[0], true);
            if (t.Assembly == s_Engine) return true;
            if (t.IsAbstract || t.IsGenericTypeDefinition) return false;
            if (t.Assembly.GetName().Name.StartsWith("System") || t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo fi in FieldsOf(src.GetType()))
                fi.SetValue(dst, CloneValue(fi.GetValue(src), map, depth + 1));
        }

        /// <summary>
        /// A null value stays null, and an object keeps its runtime type. Unity's serialization
        /// rebuilds a field of a [Serializable] class by its declared type and never leaves it
        /// null, so a derived instance, or a null field, can come out differently here than in
        /// Unity.
        /// </summary>
        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type) return v;
            if (v is Delegate) return null;
            if (depth > 10) return t.IsValueType ? v : null;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                if (et.IsPrimitive || et.IsEnum || et == typeof(string)) return a.Clone();
                Array copy = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CloneValue(a.GetValue(i), map, depth + 1);
                    if (e != null || !et.IsValueType) copy.SetValue(e, i);
                }
                return copy;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == s_Engine && !HasReferences(t)) return v;
                object boxed = RuntimeHelpers.GetUninitializedObject(t);
                foreach (FieldInfo fi in AllFields(t))
                    fi.SetValue(boxed, CloneValue(fi.GetValue(v), map, depth + 1));
                return boxed;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                Type et = t.GetGenericArguments()[0];
                bool delegates = typeof(Delegate).IsAssignableFrom(et);
                if (!delegates)
                    foreach (object e in list) copy.Add(CloneValue(e, map, depth + 1));
                return copy;
            }
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
                return copy;
            }
            if (t.Assembly == s_Engine || (IsSerializable(t) && !(v is IEnumerable)))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(t);
                if (t.Assembly == s_Engine)
                    foreach (FieldInfo fi in AllFields(t))
                        fi.SetValue(copy, typeof(Delegate).IsAssignableFrom(fi.FieldType) ? null : CloneValue(fi.GetValue(v), map, depth + 1));
                else
                {
                    ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    if (ctor != null) copy = ctor.Invoke(null);
                    CopyFields(v, copy, map, depth);
                }
                return copy;
            }
            return v;
        }

        static readonly Dictionary<Type, bool> s_HasRefs = new Dictionary<Type, bool>();
        static bool HasReferences(Type t)
        {
            lock (s_HasRefs)
            {
                if (s_HasRefs.TryGetValue(t, out bool r)) return r;
                s_HasRefs[t] = false;
                r = AllFields(t).Any(f => !f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferences(f.FieldType)));
                s_HasRefs[t] = r;
                return r;
            }
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo fi in t.GetFields(Declared))
                    if (!fi.IsStatic && !fi.IsLiteral) yield return fi;
        }
    }
}
