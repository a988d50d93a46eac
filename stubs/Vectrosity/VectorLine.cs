// Stand-in for Vectrosity (namespace Vectrosity): VectorLine, lines drawn as meshes of quads, width in screen pixels.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    /// <summary>Continuous: a strip through the points; Discrete: a segment per pair of points.</summary>
    public enum LineType { Continuous, Discrete }

    /// <summary>Weld: corners of touching segments meet; Fill: the gap at a corner is filled; None: plain quads.</summary>
    public enum Joins { Fill, Weld, None }

    public enum EndCap { Front, Both, Mirror, Back, None }

    public class VectorLine
    {
        static Camera s_Camera3D;
        static readonly Dictionary<string, CapInfo> s_Caps = new Dictionary<string, CapInfo>();

        class CapInfo
        {
            public EndCap type;
            public float offset;
            public Texture2D[] textures;
        }

        List<Vector3> m_points3;
        string m_name;
        float m_lineWidth;
        List<float> m_widths;            // per segment, when set one by one
        Color m_color = Color.white;
        List<Color> m_colors;            // per segment, when set one by one
        LineType m_lineType;
        Joins m_joins;
        string m_endCap;
        Texture m_texture;
        Material m_material;
        float m_textureScale;
        bool m_active = true;
        bool m_smoothWidth;
        Transform m_drawTransform;

        readonly GameObject m_go;
        MeshFilter m_filter;
        MeshRenderer m_renderer;
        Mesh m_mesh;
        Vector3[] m_vertices = new Vector3[0];
        readonly List<int> m_triangles = new List<int>();
        int[] m_vertexSegment = new int[0];   // which segment's colour each vertex takes

        public VectorLine(string name, List<Vector3> points, float width)
            : this(name, points, width, LineType.Discrete, Joins.None)
        {
        }

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType)
            : this(name, points, width, lineType, Joins.None)
        {
        }

        /// <summary>The line keeps the list itself. An empty list made with a capacity is filled with that many zero points.</summary>
        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            if (points == null)
            {
                Debug.LogError("VectorLine \"" + name + "\": the points list is null");
                points = new List<Vector3>();
            }
            if (points.Count == 0 && points.Capacity > 0)
            {
                int n = points.Capacity;
                for (int i = 0; i < n; i++) points.Add(Vector3.zero);
            }
            m_points3 = points;
            m_name = name ?? "";
            m_lineWidth = width;
            m_lineType = lineType;
            m_joins = joins;
            m_go = new GameObject(m_name, typeof(RectTransform));
        }

        // ---- static ----

        public static Camera Camera3D
        {
            get { return s_Camera3D; }
        }

        /// <summary>The camera that Draw3D sizes the lines' widths for (in its screen's pixels).</summary>
        public static void SetCamera3D(Camera camera)
        {
            s_Camera3D = camera;
        }

        /// <summary>Sets up an end cap that lines name in endCap; offset is in cap lengths (-1: the cap lies inside
        /// the line's end); textures: the line's, the front cap's, the back cap's.</summary>
        public static void SetEndCap(string name, EndCap capType, float offset, params Texture2D[] textures)
        {
            if (string.IsNullOrEmpty(name)) return;
            if (capType == EndCap.None)
            {
                s_Caps.Remove(name);
                return;
            }
            s_Caps[name] = new CapInfo { type = capType, offset = offset, textures = textures ?? new Texture2D[0] };
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line == null) return;
            line.DestroyLine();
            line = null;
        }

        public static void Destroy(List<VectorLine> lines)
        {
            if (lines == null) return;
            foreach (VectorLine line in lines)
                if (line != null) line.DestroyLine();
        }

        void DestroyLine()
        {
            if (m_mesh != null) UnityEngine.Object.Destroy(m_mesh);
            if (m_go != null) UnityEngine.Object.Destroy(m_go);
        }

        // ---- properties ----

        public string name
        {
            get { return m_name; }
            set
            {
                m_name = value ?? "";
                if (m_go != null) m_go.name = m_name;
                if (m_mesh != null) m_mesh.name = m_name;
            }
        }

        /// <summary>The points, by reference: changes to the list show at the next Draw3D.</summary>
        public List<Vector3> points3
        {
            get { return m_points3; }
            set
            {
                if (value == null)
                {
                    Debug.LogError("VectorLine.points3 can't be set to null");
                    return;
                }
                m_points3 = value;
            }
        }

        public bool is2D
        {
            // Fixed to false here because this line takes only Vector3 points. In Vectrosity, a
            // line made from Vector2 points reports true.
            get { return false; }
        }

        public LineType lineType
        {
            get { return m_lineType; }
            set { m_lineType = value; }
        }

        public Joins joins
        {
            get { return m_joins; }
            set { m_joins = value; }
        }

        public float lineWidth
        {
            get { return m_lineWidth; }
            set { SetWidth(value); }
        }

        public bool smoothWidth
        {
            get { return m_smoothWidth; }
            set { m_smoothWidth = value; }
        }

        public Color color
        {
            get { return m_color; }
            set { SetColor(value); }
        }

        public Texture texture
        {
            get { return m_texture; }
            set
            {
                m_texture = value;
                ApplyTexture();
            }
        }

        public float textureScale
        {
            get { return m_textureScale; }
            set { m_textureScale = value; }
        }

        public Material material
        {
            get { return m_material; }
            set
            {
                m_material = value;
                if (m_renderer != null)
                {
                    m_renderer.sharedMaterial = value;
                    ApplyTexture();
                }
            }
        }

        public int layer
        {
            get { return m_go != null ? m_go.layer : 0; }
            set { if (m_go != null) m_go.layer = value; }
        }

        /// <summary>Shows or hides the line.</summary>
        public bool active
        {
            get { return m_active; }
            set
            {
                m_active = value;
                if (m_renderer != null) m_renderer.enabled = value;
            }
        }

        /// <summary>When set, the points are taken in this transform's space.</summary>
        public Transform drawTransform
        {
            get { return m_drawTransform; }
            set { m_drawTransform = value; }
        }

        /// <summary>The name of an end cap set up with SetEndCap, or null for none.</summary>
        public string endCap
        {
            get { return m_endCap; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    m_endCap = null;
                    return;
                }
                if (!s_Caps.ContainsKey(value))
                {
                    Debug.LogError("VectorLine: the end cap \"" + value + "\" hasn't been set up");
                    return;
                }
                m_endCap = value;
            }
        }

        /// <summary>The line's own object: it holds the line mesh.</summary>
        public RectTransform rectTransform
        {
            get { return m_go != null ? m_go.transform as RectTransform : null; }
        }

        /// <summary>The mesh's vertices (in the line object's space) from the last Draw3D: four a segment, then the caps'.</summary>
        public Vector3[] lineVertices
        {
            get { return m_vertices; }
        }

        /// <summary>Six indices (two triangles) a segment, then the joins' and the caps'.</summary>
        public List<int> lineTriangles
        {
            get { return m_triangles; }
        }

        int SegmentCount
        {
            get
            {
                int n = m_points3 == null ? 0 : m_points3.Count;
                return m_lineType == LineType.Continuous ? Math.Max(0, n - 1) : n / 2;
            }
        }

        // ---- widths and colours ----

        public void SetWidth(float width)
        {
            m_lineWidth = width;
            m_widths = null;
        }

        public float GetWidth(int index)
        {
            return m_widths != null && index >= 0 && index < m_widths.Count ? m_widths[index] : m_lineWidth;
        }

        /// <summary>Colours the whole line; the mesh takes it at once.</summary>
        public void SetColor(Color color)
        {
            m_color = color;
            m_colors = null;
            ApplyColors();
        }

        public Color GetColor(int index)
        {
            int segs = SegmentCount;
            if (index < 0 || (segs > 0 && index >= segs))
            {
                Debug.LogError("VectorLine.GetColor: index " + index + " out of range (0.." + (segs - 1) + ")");
                return m_color;
            }
            return m_colors != null && index < m_colors.Count ? m_colors[index] : m_color;
        }

        Color SegmentColor(int segment)
        {
            return m_colors != null && segment >= 0 && segment < m_colors.Count ? m_colors[segment] : m_color;
        }

        void ApplyColors()
        {
            if (m_mesh == null) return;
            var colors = new Color32[m_vertices.Length];
            for (int i = 0; i < colors.Length; i++)
                colors[i] = SegmentColor(i < m_vertexSegment.Length ? m_vertexSegment[i] : 0);
            m_mesh.colors32 = colors;
        }

        void ApplyTexture()
        {
            if (m_renderer == null || m_texture == null) return;
            if (m_renderer.sharedMaterial == null) m_renderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
            m_renderer.material.mainTexture = m_texture;
        }

        // ---- shapes ----

        /// <summary>Fills the points with a circle around origin, in the plane square to upVector.</summary>
        public void MakeCircle(Vector3 origin, Vector3 upVector, float radius, int segments)
        {
            MakeArc(origin, upVector, radius, radius, 0f, 360f, segments);
        }

        /// <summary>Fills the points with an arc (of as many segments as the points make), clockwise seen from
        /// upVector, 0 degrees pointing along Vector3.forward projected on the arc's plane.</summary>
        public void MakeArc(Vector3 origin, Vector3 upVector, float xRadius, float yRadius, float startDegrees, float endDegrees)
        {
            int segments = SegmentCount;
            if (segments < 1)
            {
                Debug.LogError("VectorLine.MakeArc: the line \"" + m_name + "\" has too few points for an arc");
                return;
            }
            MakeArc(origin, upVector, xRadius, yRadius, startDegrees, endDegrees, segments);
        }

        void MakeArc(Vector3 origin, Vector3 upVector, float xRadius, float yRadius, float startDegrees, float endDegrees, int segments)
        {
            if (segments < 1) return;
            int needed = m_lineType == LineType.Continuous ? segments + 1 : segments * 2;
            while (m_points3.Count < needed) m_points3.Add(Vector3.zero);

            Vector3 up = upVector.sqrMagnitude > 0f ? upVector.normalized : Vector3.up;
            Vector3 north = Vector3.forward - up * Vector3.Dot(Vector3.forward, up);
            if (north.sqrMagnitude < 1e-8f) north = Vector3.up - up * Vector3.Dot(Vector3.up, up);
            north = north.normalized;
            Vector3 east = Vector3.Cross(up, north);

            while (endDegrees < startDegrees) endDegrees += 360f;
            float step = (endDegrees - startDegrees) / segments;
            Func<int, Vector3> at = k =>
            {
                double rad = (startDegrees + step * k) * Math.PI / 180.0;
                return origin + east * ((float)Math.Sin(rad) * xRadius) + north * ((float)Math.Cos(rad) * yRadius);
            };
            if (m_lineType == LineType.Continuous)
            {
                for (int k = 0; k <= segments; k++) m_points3[k] = at(k);
            }
            else
            {
                for (int k = 0; k < segments; k++)
                {
                    m_points3[2 * k] = at(k);
                    m_points3[2 * k + 1] = at(k + 1);
                }
            }
        }

        // ---- drawing ----

        /// <summary>Builds the line mesh: a quad a segment, as wide on Camera3D's screen as the width in pixels,
        /// corners joined for Weld, caps added for endCap.</summary>
        public void Draw3D()
        {
            if (m_go == null)
            {
                Debug.LogError("VectorLine.Draw3D: the line \"" + m_name + "\" has been destroyed");
                return;
            }
            Camera cam = s_Camera3D != null ? s_Camera3D : Camera.main;
            if (cam == null)
            {
                Debug.LogError("VectorLine.Draw3D: no camera; call VectorLine.SetCamera3D or tag a camera MainCamera");
                return;
            }
            if (s_Camera3D == null) s_Camera3D = cam;
            EnsureMeshObject();

            int segs = SegmentCount;
            var world = new Vector3[m_points3.Count];
            for (int i = 0; i < world.Length; i++)
                world[i] = m_drawTransform != null ? m_drawTransform.TransformPoint(m_points3[i]) : m_points3[i];

            var screen = new Vector3[segs * 4];       // A, B, C, D of each segment, in screen pixels with depth
            var dirs = new Vector2[segs];
            var uvs = new List<Vector2>();
            float u = 0f;
            for (int s = 0; s < segs; s++)
            {
                int a = m_lineType == LineType.Continuous ? s : 2 * s;
                Vector3 sa = cam.WorldToScreenPoint(world[a]);
                Vector3 sb = cam.WorldToScreenPoint(world[a + 1]);
                Vector2 d = new Vector2(sb.x - sa.x, sb.y - sa.y);
                float len = d.magnitude;
                Vector2 dir = len > 1e-6f ? d / len : Vector2.zero;
                dirs[s] = dir;
                Vector2 perp = new Vector2(-dir.y, dir.x);
                float w1 = GetWidth(s) * 0.5f;
                float w0 = m_smoothWidth && m_lineType == LineType.Continuous && s > 0 ? GetWidth(s - 1) * 0.5f : w1;
                screen[4 * s] = Offset(sa, perp, w0);
                screen[4 * s + 1] = Offset(sb, perp, w1);
                screen[4 * s + 2] = Offset(sb, perp, -w1);
                screen[4 * s + 3] = Offset(sa, perp, -w0);

                if (m_lineType == LineType.Discrete) u = 0f;
                float u1 = m_textureScale > 0f && w1 > 0f ? u + len / (2f * w1 * m_textureScale) : u + 1f;
                uvs.Add(new Vector2(u, 1f));
                uvs.Add(new Vector2(u1, 1f));
                uvs.Add(new Vector2(u1, 0f));
                uvs.Add(new Vector2(u, 0f));
                u = m_textureScale > 0f ? u1 : 0f;
            }

            m_triangles.Clear();
            var vertexSegment = new List<int>();
            for (int s = 0; s < segs; s++)
            {
                int v = 4 * s;
                m_triangles.Add(v); m_triangles.Add(v + 1); m_triangles.Add(v + 2);
                m_triangles.Add(v); m_triangles.Add(v + 2); m_triangles.Add(v + 3);
                for (int k = 0; k < 4; k++) vertexSegment.Add(s);
            }

            if (m_joins != Joins.None && segs > 1)
            {
                foreach (KeyValuePair<int, int> joint in Joints(world, segs))
                {
                    int s = joint.Key, t = joint.Value;
                    if (m_joins == Joins.Weld)
                    {
                        Weld(screen, 4 * s, 4 * s + 1, 4 * t, 4 * t + 1);       // the +perp edges: B of s, A of t
                        Weld(screen, 4 * s + 3, 4 * s + 2, 4 * t + 3, 4 * t + 2); // the -perp edges: C of s, D of t
                    }
                    else
                    {
                        m_triangles.Add(4 * s + 1); m_triangles.Add(4 * t); m_triangles.Add(4 * t + 3);
                        m_triangles.Add(4 * s + 1); m_triangles.Add(4 * t + 3); m_triangles.Add(4 * s + 2);
                    }
                }
            }

            var verts = new List<Vector3>(screen);
            CapInfo cap;
            if (m_endCap != null && segs > 0 && s_Caps.TryGetValue(m_endCap, out cap))
            {
                bool front = cap.type == EndCap.Front || cap.type == EndCap.Both || cap.type == EndCap.Mirror;
                bool back = cap.type == EndCap.Back || cap.type == EndCap.Both || cap.type == EndCap.Mirror;
                if (front)
                {
                    AddCap(verts, uvs, vertexSegment, cam.WorldToScreenPoint(world[0]), -dirs[0], GetWidth(0),
                        cap.offset, CapTexture(cap, 1), 0, true);
                }
                if (back)
                {
                    int last = segs - 1;
                    int b = m_lineType == LineType.Continuous ? last + 1 : 2 * last + 1;
                    AddCap(verts, uvs, vertexSegment, cam.WorldToScreenPoint(world[b]), dirs[last], GetWidth(last),
                        cap.offset, CapTexture(cap, cap.type == EndCap.Mirror ? 1 : 2), last, false);
                }
            }

            Transform lineTransform = m_go.transform;
            m_vertices = new Vector3[verts.Count];
            for (int i = 0; i < verts.Count; i++)
                m_vertices[i] = lineTransform.InverseTransformPoint(cam.ScreenToWorldPoint(verts[i]));
            m_vertexSegment = vertexSegment.ToArray();

            m_mesh.Clear();
            m_mesh.vertices = m_vertices;
            m_mesh.uv = uvs.ToArray();
            m_mesh.triangles = m_triangles.ToArray();
            m_mesh.RecalculateBounds();
            ApplyColors();
            if (m_renderer != null) m_renderer.enabled = m_active;
        }

        static Vector3 Offset(Vector3 p, Vector2 perp, float w)
        {
            return new Vector3(p.x + perp.x * w, p.y + perp.y * w, p.z);
        }

        /// <summary>The pairs of segments (end of the first, start of the second) that meet at a point.</summary>
        IEnumerable<KeyValuePair<int, int>> Joints(Vector3[] world, int segs)
        {
            if (m_lineType == LineType.Continuous)
            {
                for (int s = 0; s < segs - 1; s++) yield return new KeyValuePair<int, int>(s, s + 1);
                if (segs > 2 && Same(world[0], world[segs])) yield return new KeyValuePair<int, int>(segs - 1, 0);
            }
            else
            {
                for (int s = 0; s < segs - 1; s++)
                    if (Same(world[2 * s + 1], world[2 * s + 2])) yield return new KeyValuePair<int, int>(s, s + 1);
                if (segs > 2 && Same(world[2 * segs - 1], world[0])) yield return new KeyValuePair<int, int>(segs - 1, 0);
            }
        }

        static bool Same(Vector3 a, Vector3 b)
        {
            return (a - b).sqrMagnitude < 1e-10f;
        }

        /// <summary>Moves the end corner of edge (p0, p1) and the start corner of edge (q0, q1) to where the two
        /// edges' lines cross, unless they are parallel or the corner would reach too far out.</summary>
        static void Weld(Vector3[] v, int p0, int p1, int q0, int q1)
        {
            Vector2 a = v[p0], b = v[p1], c = v[q0], d = v[q1];
            Vector2 r = b - a, s = d - c;
            float den = r.x * s.y - r.y * s.x;
            if (Math.Abs(den) < 1e-6f * Math.Max(1f, r.magnitude * s.magnitude)) return;
            Vector2 ca = c - a;
            float t = (ca.x * s.y - ca.y * s.x) / den;
            Vector2 x = a + r * t;
            if ((x - b).magnitude > 8f * (b - c).magnitude) return;
            float z = (v[p1].z + v[q0].z) * 0.5f;
            v[p1] = new Vector3(x.x, x.y, z);
            v[q0] = new Vector3(x.x, x.y, z);
        }

        static Texture2D CapTexture(CapInfo cap, int index)
        {
            return index < cap.textures.Length ? cap.textures[index] : null;
        }

        /// <summary>A cap quad at the line end p, outward along dir, as long as the width times the cap texture's aspect.</summary>
        void AddCap(List<Vector3> verts, List<Vector2> uvs, List<int> vertexSegment, Vector3 p, Vector2 outward,
            float width, float offset, Texture2D tex, int segment, bool front)
        {
            float aspect = tex != null && tex.height > 0 ? (float)tex.width / tex.height : 1f;
            float length = width * aspect;
            Vector2 inner = new Vector2(p.x, p.y) + outward * (offset * length);
            Vector2 outer = new Vector2(p.x, p.y) + outward * ((offset + 1f) * length);
            Vector2 from = front ? outer : inner, to = front ? inner : outer;   // along the line's direction
            Vector2 dir = front ? -outward : outward;
            Vector2 perp = new Vector2(-dir.y, dir.x) * (width * 0.5f);
            int v = verts.Count;
            verts.Add(new Vector3(from.x + perp.x, from.y + perp.y, p.z));
            verts.Add(new Vector3(to.x + perp.x, to.y + perp.y, p.z));
            verts.Add(new Vector3(to.x - perp.x, to.y - perp.y, p.z));
            verts.Add(new Vector3(from.x - perp.x, from.y - perp.y, p.z));
            float u0 = front ? 0f : 1f, u1 = front ? 1f : 0f;
            uvs.Add(new Vector2(u0, 1f));
            uvs.Add(new Vector2(u1, 1f));
            uvs.Add(new Vector2(u1, 0f));
            uvs.Add(new Vector2(u0, 0f));
            for (int k = 0; k < 4; k++) vertexSegment.Add(segment);
            m_triangles.Add(v); m_triangles.Add(v + 1); m_triangles.Add(v + 2);
            m_triangles.Add(v); m_triangles.Add(v + 2); m_triangles.Add(v + 3);
        }

        void EnsureMeshObject()
        {
            if (m_filter == null) m_filter = m_go.GetComponent<MeshFilter>() ?? m_go.AddComponent<MeshFilter>();
            if (m_renderer == null)
            {
                m_renderer = m_go.GetComponent<MeshRenderer>() ?? m_go.AddComponent<MeshRenderer>();
                if (m_material != null) m_renderer.sharedMaterial = m_material;
                ApplyTexture();
            }
            if (m_mesh == null)
            {
                m_mesh = new Mesh();
                m_mesh.name = m_name;
            }
            m_filter.sharedMesh = m_mesh;
            var vo = m_go.GetComponent<VectorObject3D>();
            if (vo == null) vo = m_go.AddComponent<VectorObject3D>();
            vo.vectorLine = this;
        }
    }
}
