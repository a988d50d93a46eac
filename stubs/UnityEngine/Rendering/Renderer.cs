// Stand-in for the Unity engine (UnityEngine): Renderer, MeshRenderer, SkinnedMeshRenderer, SpriteRenderer, LineRenderer, MeshFilter, Light.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Point = 2 }
    public enum LightShadows { Hard = 1 }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        [NonSerialized] bool m_Instanced;
        bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// Only stored: nothing is drawn in this stub, so unlike Unity no renderer ever casts
        /// shadows.
        /// </summary>
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                else m_Materials = (Material[])m_Materials.Clone();
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        // As in Unity: the first use of material(s) gives this renderer its own copies.
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null)
                {
                    var copy = new Material(m_Materials[i]);
                    copy.m_Name = m_Materials[i].name + " (Instance)";
                    m_Materials[i] = copy;
                }
        }
        public Material material
        {
            get { Instance(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }

        internal virtual Bounds LocalBounds()
        {
            MeshFilter mf = gameObject.GetComponent<MeshFilter>();
            return mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        }
        public Bounds bounds => Physics.TransformBounds(transform.localToWorldMatrix, LocalBounds(), transform.position);
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds LocalBounds() => sprite != null ? sprite.bounds : default;
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool m_Instanced;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set { m_Mesh = value; m_Instanced = false; }
        }
        // As in Unity: the first use of mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced)
                {
                    Mesh copy = m_Mesh.Duplicate();
                    copy.m_Name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
    }

    /// <summary>
    /// Holds its fields only; unlike a Unity light, it lights nothing.
    /// </summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
    }
}
