// Stand-in for the Unity engine (UnityEngine): Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, Rigidbody, Collision.
using System;

namespace UnityEngine
{
    public enum ForceMode { Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum CollisionDetectionMode { Discrete = 0, ContinuousDynamic = 2 }
    [Flags]
    public enum RigidbodyConstraints { FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Collide = 2 }

    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();

        // The shape's bounds in its own (transform) space.
        internal virtual Bounds LocalBounds() => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds bounds => Physics.TransformBounds(transform.localToWorldMatrix, LocalBounds(), transform.position);

        // Ray test in world space; shapes are tested in their local space (boxes and meshes exactly).
        internal virtual bool Hit(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Matrix4x4 toWorld = transform.localToWorldMatrix, toLocal = toWorld.inverse;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 d = toLocal.MultiplyVector(ray.direction);
            if (!LocalHit(o, d, out float t, out Vector3 n, out int tri)) return false;
            Vector3 p = toWorld.MultiplyPoint3x4(o + d * t);
            float dist = (p - ray.origin).magnitude;
            if (dist > maxDistance) return false;
            Vector3 wn = Physics.MultiplyTransposed(toLocal, n).normalized;
            hit = new RaycastHit { m_Point = p, m_Normal = wn, m_Distance = dist, m_Collider = this, m_TriangleIndex = tri };
            return true;
        }

        internal virtual bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            return Physics.RayBox(o, d, LocalBounds(), out t, out normal);
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return enabled && gameObject.activeInHierarchy && Hit(ray, maxDistance, out hitInfo);
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }
    }

    public sealed class BoxCollider : Collider
    {
        bool m_Sized;
        Vector3 m_Center, m_Size = Vector3.one;

        // A box added to an object with a mesh fits the mesh, as in Unity.
        void Fit()
        {
            if (m_Sized) return;
            m_Sized = true;
            Bounds? b = Physics.RendererBounds(gameObject);
            if (b.HasValue) { m_Center = b.Value.center; m_Size = b.Value.size; }
        }
        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public Vector3 size { get { Fit(); return m_Size; } set { Fit(); m_Size = value; } }
        internal override Bounds LocalBounds() => new Bounds(center, size);
    }

    public sealed class SphereCollider : Collider
    {
        bool m_Sized;
        Vector3 m_Center;
        float m_Radius = 0.5f;
        void Fit()
        {
            if (m_Sized) return;
            m_Sized = true;
            Bounds? b = Physics.RendererBounds(gameObject);
            if (b.HasValue) { m_Center = b.Value.center; m_Radius = Mathf.Max(b.Value.extents.x, Mathf.Max(b.Value.extents.y, b.Value.extents.z)); }
        }
        public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
        public float radius { get { Fit(); return m_Radius; } set { Fit(); m_Radius = value; } }
        internal override Bounds LocalBounds() => new Bounds(center, Vector3.one * radius * 2f);

        internal override bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 normal, out int triangle)
        {
            triangle = -1;
            normal = Vector3.zero;
            t = 0f;
            Vector3 oc = o - center;
            float a = Vector3.Dot(d, d), b = Vector3.Dot(oc, d), c = Vector3.Dot(oc, oc) - radius * radius;
            float disc = b * b - a * c;
            if (disc < 0f || a < 1e-12f) return false;
            float s = Mathf.Sqrt(disc);
            t = (-b - s) / a;
            if (t < 0f) return false;   // behind the ray, or the ray starts inside
            normal = (o + d * t - center).normalized;
            return true;
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        /// <summary>
        /// Rays meet a capsule through the base box test on these bounds, unlike Unity, which tests
        /// the rounded capsule itself, so here a ray through a corner of this box hits where
        /// Unity's capsule would be missed.
        /// </summary>
        internal override Bounds LocalBounds()
        {
            Vector3 size = Vector3.one * radius * 2f;
            size[direction] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public sealed class MeshCollider : Collider
    {
        Mesh m_Mesh;
        bool m_Set;
        public Mesh sharedMesh
        {
            get
            {
                if (!m_Set) { m_Set = true; m_Mesh = gameObject.GetComponent<MeshFilter>()?.sharedMesh; }
                return m_Mesh;
            }
            set { m_Set = true; m_Mesh = value; }
        }
        public bool convex { get; set; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : default;

        internal override bool LocalHit(Vector3 o, Vector3 d, out float t, out Vector3 normal, out int triangle)
        {
            Mesh m = sharedMesh;
            t = 0f; normal = Vector3.zero; triangle = -1;
            if (m == null) return false;
            // A convex mesh is hit as its bounding box here, unlike Unity, which tests the convex
            // hull of the mesh.
            if (convex) return Physics.RayBox(o, d, m.bounds, out t, out normal);
            if (!Physics.RayBox(o, d, m.bounds, out _, out _) && !m.bounds.Contains(o)) return false;
            if (!m.Raycast(o, d, Physics.queriesHitBackfaces, out t, out normal, out triangle)) return false;
            if (Vector3.Dot(normal, d) > 0f) normal = -normal;
            return true;
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                default: velocity += force / mass * Time.fixedDeltaTime; break;
            }
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        internal ContactPoint[] m_Contacts = new ContactPoint[0];
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public ContactPoint[] contacts => m_Contacts;
    }
}
