// Stand-in for the Unity engine (UnityEngine): Physics queries (rays and spheres against the enabled colliders), RaycastHit, LayerMask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;
        internal int m_TriangleIndex;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public int triangleIndex => m_TriangleIndex;
    }

    public struct LayerMask
    {
        int m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        // The project's layers: Unity's built-in ones; others are given free slots by name as they are first asked for.
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast";
            s_Names[4] = "Water"; s_Names[5] = "UI";
        }
        /// <summary>
        /// A name not yet known takes the first free slot from 8 up and keeps it, unlike Unity,
        /// which gives -1 for a layer not defined in the project; here -1 comes only for a null or
        /// empty name or when all slots from 8 to 31 are taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Names)
            {
                int i = Array.IndexOf(s_Names, layerName);
                if (i >= 0) return i;
                for (int j = 8; j < 32; j++)
                    if (s_Names[j] == null) { s_Names[j] = layerName; return j; }
                return -1;
            }
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;

        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();

        internal static Vector3 MultiplyTransposed(Matrix4x4 m, Vector3 n) => new Vector3(
            m.m00 * n.x + m.m10 * n.y + m.m20 * n.z,
            m.m01 * n.x + m.m11 * n.y + m.m21 * n.z,
            m.m02 * n.x + m.m12 * n.y + m.m22 * n.z);

        // World-space axis-aligned bounds of local bounds under a matrix.
        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local, Vector3 fallback)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = m.MultiplyVector(new Vector3(e.x, 0, 0)), ay = m.MultiplyVector(new Vector3(0, e.y, 0)), az = m.MultiplyVector(new Vector3(0, 0, e.z));
            Vector3 ext = new Vector3(
                Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }

        internal static Bounds? RendererBounds(GameObject go)
        {
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null && mf.sharedMesh != null) return mf.sharedMesh.bounds;
            SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite != null) return sr.sprite.bounds;
            return null;
        }

        // Slab test; the hit's distance t along d (d need not be unit) and the face normal.
        internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axisMin = -1;
            float signMin = 0f;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1f; }
                if (t1 > tmin) { tmin = t1; axisMin = i; signMin = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            if (tmin < 0f) return false;   // a ray that starts inside a collider doesn't detect it, as in Unity
            t = tmin;
            Vector3 n = Vector3.zero;
            if (axisMin >= 0) n[axisMin] = signMin;
            normal = n;
            return true;
        }

        // The physics step (the engine's after FixedUpdate): the moving (non-kinematic) bodies of active objects go where
        // their velocity takes them (gravity and drag applied, frozen axes kept). A body with colliders stops against
        // the other solid colliders in its way (shape against shape; what it already overlaps doesn't hold it).
        public static void Simulate(float dt)
        {
            // Only positions change here, unlike Unity's step: bodies are never rotated and no
            // collision or trigger messages are sent.
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
            {
                if (body.isKinematic) continue;
                Vector3 v = body.velocity;
                if (body.useGravity) v += gravity * dt;
                v *= Mathf.Clamp01(1f - body.drag * dt);
                RigidbodyConstraints c = body.constraints;
                if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
                if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
                if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
                if (v != Vector3.zero) v = Sweep(body, v, dt);
                body.velocity = v;
                if (v != Vector3.zero) body.transform.position += v * dt;
            }
        }

        // The velocity that keeps the body's solid spheres and capsules (a capsule as spheres along its axis) out of the
        // first solid collider on their way this step: a mesh collider by its triangles, a box (a convex mesh's box) by
        // its faces, a sphere or capsule as it is.
        static Vector3 Sweep(Rigidbody body, Vector3 v, float dt)
        {
            float dist = v.magnitude * dt;
            Vector3 dir = v.normalized;
            foreach (Collider x in body.GetComponentsInChildren<Collider>())
            {
                // A box or mesh collider on the moving body is skipped, so a body whose only
                // colliders are boxes or meshes passes through everything, unlike Unity, where
                // every shape collides.
                if (!x.enabled || x.isTrigger || !Axis(x, out Vector3 a, out Vector3 b, out float r)) continue;
                int n = Mathf.Max(1, Mathf.CeilToInt(2f * (b - a).magnitude / r));
                foreach (Collider other in Object.FindObjectsOfType<Collider>())
                {
                    if (!other.enabled || other.isTrigger || other.attachedRigidbody == body) continue;
                    if (GetIgnoreLayerCollision(body.gameObject.layer, other.gameObject.layer)) continue;
                    bool round = Axis(other, out Vector3 oa, out Vector3 ob, out float oradius);
                    Vector3[][] faces = round ? null : Faces(other).ToArray();
                    for (int i = 0; i <= n; i++)
                    {
                        Vector3 p = Vector3.Lerp(a, b, (float)i / n);
                        float t = round ? RayCapsule(p, dir, oa, ob, r + oradius) : faces.Select(f => SphereTriangle(p, r, dir, f)).DefaultIfEmpty(float.PositiveInfinity).Min();
                        if (t < dist)
                        {
                            // The whole velocity is shortened to the free distance, minus a 0.01
                            // gap, and stored back on the body, so a blocked body loses speed in
                            // every direction, not only into the surface as Unity's contact
                            // response does.
                            dist = Mathf.Max(0f, t - 0.01f);
                            v = dir * (dist / dt);
                        }
                    }
                }
            }
            return v;
        }

        // A sphere's or capsule's axis (a sphere's ends are its centre) and radius in world space.
        static bool Axis(Collider c, out Vector3 a, out Vector3 b, out float r)
        {
            Matrix4x4 m = c.transform.localToWorldMatrix;
            Vector3 s = c.transform.lossyScale, h = Vector3.zero;
            a = b = Vector3.zero;
            r = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            if (c is SphereCollider sphere) { a = b = m.MultiplyPoint3x4(sphere.center); r *= sphere.radius; return true; }
            if (!(c is CapsuleCollider capsule)) return false;
            h[capsule.direction] = Mathf.Max(0f, capsule.height / 2f - capsule.radius);
            a = m.MultiplyPoint3x4(capsule.center - h);
            b = m.MultiplyPoint3x4(capsule.center + h);
            r *= capsule.radius;
            return true;
        }

        // A box collider's (or a convex mesh collider's box's) twelve triangles, or a mesh collider's, in world space.
        static readonly int[] s_BoxTriangles = { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
        static IEnumerable<Vector3[]> Faces(Collider c)
        {
            MeshCollider mc = c as MeshCollider;
            if (mc != null && !mc.convex && mc.sharedMesh == null) yield break;
            Bounds b = c.LocalBounds();
            Vector3[] v = mc != null && !mc.convex ? mc.sharedMesh.vertices : Enumerable.Range(0, 8).Select(i => b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))).ToArray();
            int[] t = mc != null && !mc.convex ? mc.sharedMesh.triangles : s_BoxTriangles;
            Matrix4x4 m = c.transform.localToWorldMatrix;
            for (int i = 0; i + 2 < t.Length; i += 3)
                yield return new[] { m.MultiplyPoint3x4(v[t[i]]), m.MultiplyPoint3x4(v[t[i + 1]]), m.MultiplyPoint3x4(v[t[i + 2]]) };
        }

        // How far a sphere (centre p, radius r) goes along d (unit) before it meets the triangle: its face or an edge. A
        // triangle whose plane it doesn't move towards doesn't hold it (a floor it slides on), nor a part it already overlaps.
        static float SphereTriangle(Vector3 p, float r, Vector3 d, Vector3[] f)
        {
            Vector3 normal = Vector3.Cross(f[1] - f[0], f[2] - f[0]), n = normal.normalized;
            float h = Vector3.Dot(p - f[0], n);
            if (h < 0f) { n = -n; h = -h; }
            float s = -Vector3.Dot(d, n), t = float.PositiveInfinity;
            if (s < 1e-6f) return t;
            Vector3 q = p + d * ((h - r) / s) - n * r;   // where the sphere meets the plane
            if (h >= r && Vector3.Dot(Vector3.Cross(f[1] - f[0], q - f[0]), normal) >= 0f && Vector3.Dot(Vector3.Cross(f[2] - f[1], q - f[1]), normal) >= 0f
                && Vector3.Dot(Vector3.Cross(f[0] - f[2], q - f[2]), normal) >= 0f)
                t = (h - r) / s;
            for (int i = 0; i < 3; i++) t = Mathf.Min(t, RayCapsule(p, d, f[i], f[(i + 1) % 3], r));
            return t;
        }

        // How far a ray from o along d (unit) goes to enter the capsule of axis a-b and radius r (a sphere if a == b);
        // from inside it, it meets nothing.
        static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            Vector3 ab = b - a, ao = o - a;
            float l2 = Mathf.Max(Vector3.Dot(ab, ab), 1e-12f);
            if ((ao - ab * Mathf.Clamp01(Vector3.Dot(ao, ab) / l2)).sqrMagnitude < r * r) return float.PositiveInfinity;
            float t = Enter(ao - ab * (Vector3.Dot(ao, ab) / l2), d - ab * (Vector3.Dot(d, ab) / l2), r);
            if (t < float.PositiveInfinity && (Vector3.Dot(ao + d * t, ab) < 0f || Vector3.Dot(ao + d * t, ab) > l2)) t = float.PositiveInfinity;
            return Mathf.Min(t, Mathf.Min(Enter(ao, d, r), Enter(o - b, d, r)));
        }

        // The first t >= 0 where |m + e t| = r.
        static float Enter(Vector3 m, Vector3 e, float r)
        {
            float a = Vector3.Dot(e, e), b = Vector3.Dot(m, e), disc = b * b - a * (Vector3.Dot(m, m) - r * r);
            if (a < 1e-12f || disc < 0f) return float.PositiveInfinity;
            float t = (-b - Mathf.Sqrt(disc)) / a;
            return t >= 0f ? t : float.PositiveInfinity;
        }

        static bool LayerOk(Collider c, int layerMask) => ((1 << c.gameObject.layer) & layerMask) != 0;
        static bool TriggerOk(Collider c, QueryTriggerInteraction q) =>
            !c.isTrigger || q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);

        internal static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && LayerOk(c, layerMask) && TriggerOk(c, q));

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q, float radius = 0f)
        {
            var hits = new List<RaycastHit>();
            if (float.IsNaN(ray.direction.x) || ray.direction.sqrMagnitude < 1e-12f) return hits;
            foreach (Collider c in Colliders(layerMask, q))
            {
                if (radius <= 0f)
                {
                    if (c.Hit(ray, maxDistance, out RaycastHit h)) hits.Add(h);
                }
                else
                {
                    Bounds b = c.bounds;
                    b.extents += Vector3.one * radius;
                    // A sphere cast tests each collider's world bounds grown by the radius, so
                    // round or rotated shapes are met as boxes. The hit point is the sphere's
                    // centre on the ray, with the box face's normal, unlike Unity, whose hit point
                    // lies on the collider's surface.
                    if (RayBox(ray.origin, ray.direction, b, out float t, out Vector3 n) && t <= maxDistance)
                        hits.Add(new RaycastHit { m_Point = ray.origin + ray.direction * t, m_Normal = n, m_Distance = t, m_Collider = c, m_TriangleIndex = -1 });
                }
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = default;
            if (hits.Count == 0) return false;
            hit = hits.OrderBy(h => h.distance).First();
            return true;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(new Ray(origin, direction), out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            Nearest(Cast(ray, maxDistance, layerMask, q), out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) => Cast(ray, maxDistance, layerMask, q).ToArray();
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(new Ray(origin, direction), maxDistance);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(new Ray(origin, direction), maxDistance, layerMask);

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance) => RaycastNonAlloc(ray, results, maxDistance, DefaultRaycastLayers);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask) => RaycastNonAlloc(ray, results, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, q);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray, radius, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Nearest(Cast(ray, maxDistance, layerMask, q, radius), out hitInfo);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(new Ray(origin, direction), radius, out hitInfo);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Cast(ray, maxDistance, layerMask, q, radius).ToArray();
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            SphereCastAll(new Ray(origin, direction), radius, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers);
        /// <summary>
        /// Each collider counts by its world bounds, so a sphere near the corners of a round or
        /// rotated shape's box overlaps it here, unlike Unity, which tests the shape itself.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => (c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            // The pair is only recorded: the sweep in Simulate doesn't look it up, so, unlike
            // Unity, the two colliders still block each other.
            var key = (Math.Min(collider1.GetInstanceID(), collider2.GetInstanceID()), Math.Max(collider1.GetInstanceID(), collider2.GetInstanceID()));
            if (ignore) s_IgnoredPairs.Add(key); else s_IgnoredPairs.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_IgnoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
    }
}
