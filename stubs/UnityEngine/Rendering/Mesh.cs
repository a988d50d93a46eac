// Stand-in for the Unity engine (UnityEngine): Mesh (keeps its data; bounds and normals computed for real).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0 }

    namespace Rendering
    {
        public enum ShadowCastingMode { On = 1, ShadowsOnly = 3 }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0], m_Uv2 = new Vector2[0], m_Uv3 = new Vector2[0], m_Uv4 = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds m_Bounds;

        public Mesh() { }

        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = Copy(value); }
        public Vector2[] uv2 { get => (Vector2[])m_Uv2.Clone(); set => m_Uv2 = Copy(value); }
        public Vector2[] uv3 { get => (Vector2[])m_Uv3.Clone(); set => m_Uv3 = Copy(value); }
        public Vector2[] uv4 { get => (Vector2[])m_Uv4.Clone(); set => m_Uv4 = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }
        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set => m_Colors = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray();
        }
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public int[] triangles
        {
            get => m_SubMeshes.SelectMany((s, i) => m_Topology[i] == MeshTopology.Triangles ? s : new int[0]).ToArray();
            set
            {
                if (!CheckIndices(value)) return;
                m_SubMeshes = new List<int[]> { Copy(value) };
                m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                if (value < 0) return;
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
                while (m_SubMeshes.Count > value) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
            }
        }

        bool CheckIndices(IList<int> indices)
        {
            if (indices == null) return true;
            foreach (int i in indices)
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Mesh.triangles is out of bounds. The supplied triangle indices refer to out of bounds vertices. (" + name + ")");
                    return false;
                }
            if (indices.Count % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return false; }
            return true;
        }

        bool CheckSubMesh(int submesh)
        {
            if (submesh >= 0 && submesh < m_SubMeshes.Count) return true;
            Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
            return false;
        }

        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
        /// <summary>
        /// calculateBounds is not read: bounds here change only when vertices are assigned or
        /// RecalculateBounds runs, while Unity recomputes them after setting the triangles when it
        /// is true.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            if (!CheckSubMesh(submesh) || !CheckIndices(triangles)) return;
            m_SubMeshes[submesh] = Copy(triangles);
            m_Topology[submesh] = MeshTopology.Triangles;
        }
        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) { Debug.LogError("Failed getting triangles. Submesh index is out of bounds."); return new int[0]; }
            return m_Topology[submesh] == MeshTopology.Triangles ? Copy(m_SubMeshes[submesh]) : new int[0];
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is not read and every channel is dropped either way, while Unity keeps
        /// the vertex attribute layout when it is true.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Uv = new Vector2[0]; m_Uv2 = new Vector2[0]; m_Uv3 = new Vector2[0]; m_Uv4 = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                int[] t = m_SubMeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 fn = Vector3.Cross(b - a, c - a);
                    n[t[i]] += fn; n[t[i + 1]] += fn; n[t[i + 2]] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        /// <summary>
        /// Only positions, normals, uv and colors are merged; tangents and uv2 to uv4 are dropped,
        /// and hasLightmapData is not read. Unity also carries those channels over and, with
        /// hasLightmapData, applies each renderer's lightmap scale and offset to uv2.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            bool anyNormals = false, anyUv = false, anyColors = false;
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int baseIndex = verts.Count;
                Matrix4x4 mat = ci.transform;
                bool use = useMatrices && !IsZero(mat);
                foreach (Vector3 v in m.m_Vertices) verts.Add(use ? mat.MultiplyPoint3x4(v) : v);
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    norms.Add(i < m.m_Normals.Length ? (use ? mat.MultiplyVector(m.m_Normals[i]).normalized : m.m_Normals[i]) : Vector3.zero);
                    uvs.Add(i < m.m_Uv.Length ? m.m_Uv[i] : Vector2.zero);
                    cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                anyNormals |= m.m_Normals.Length > 0;
                anyUv |= m.m_Uv.Length > 0;
                anyColors |= m.m_Colors.Length > 0;
                int sub = Math.Max(0, Math.Min(ci.subMeshIndex, m.m_SubMeshes.Count - 1));
                int[] idx = m.m_SubMeshes.Count > 0 ? m.m_SubMeshes[sub].Select(i => i + baseIndex).ToArray() : new int[0];
                if (mergeSubMeshes) merged.AddRange(idx);
                else subs.Add(idx);
            }
            Clear();
            m_Vertices = verts.ToArray();
            if (anyNormals) m_Normals = norms.ToArray();
            if (anyUv) m_Uv = uvs.ToArray();
            if (anyColors) m_Colors = cols.ToArray();
            m_SubMeshes = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (subs.Count > 0 ? subs : new List<int[]> { new int[0] });
            m_Topology = m_SubMeshes.Select(_ => MeshTopology.Triangles).ToList();
            RecalculateBounds();
        }
        static bool IsZero(Matrix4x4 m) => m.m00 == 0 && m.m11 == 0 && m.m22 == 0 && m.m33 == 0 && m.m01 == 0 && m.m03 == 0;

        internal Mesh Duplicate()
        {
            var m = (Mesh)MemberwiseClone();
            m.m_Vertices = Copy(m_Vertices);
            m.m_Normals = Copy(m_Normals);
            m.m_Tangents = Copy(m_Tangents);
            m.m_Uv = Copy(m_Uv); m.m_Uv2 = Copy(m_Uv2); m.m_Uv3 = Copy(m_Uv3); m.m_Uv4 = Copy(m_Uv4);
            m.m_Colors = Copy(m_Colors);
            m.m_SubMeshes = m_SubMeshes.Select(Copy).ToList();
            m.m_Topology = new List<MeshTopology>(m_Topology);
            return m;
        }

        // Ray test against the triangles (for MeshCollider), in the mesh's own space. A triangle's front
        // face is the one its normal cross(b - a, c - a) points out of; back faces count only if asked.
        internal bool Raycast(Vector3 origin, Vector3 dir, bool backfaces, out float distance, out Vector3 normal, out int triangleIndex)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            triangleIndex = -1;
            int triBase = 0;
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                int[] t = m_SubMeshes[s];
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 e1 = b - a, e2 = c - a;
                    Vector3 p = Vector3.Cross(dir, e2);
                    float det = Vector3.Dot(e1, p);
                    if (Math.Abs(det) < 1e-12f || (!backfaces && det < 0f)) continue;
                    float inv = 1f / det;
                    Vector3 tv = origin - a;
                    float u = Vector3.Dot(tv, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(tv, e1);
                    float v = Vector3.Dot(dir, q) * inv;
                    if (v < 0f || u + v > 1f) continue;
                    float d = Vector3.Dot(e2, q) * inv;
                    if (d >= 0f && d < distance)
                    {
                        distance = d;
                        normal = Vector3.Cross(e1, e2).normalized;
                        triangleIndex = triBase + i / 3;
                    }
                }
                triBase += t.Length / 3;
            }
            return triangleIndex >= 0;
        }
    }
}
