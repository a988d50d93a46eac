// Stand-in for NormalSolver (the community snippet): normals smoothed across faces within a smoothing angle.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NormalSolver
{
    /// <summary>Gives each triangle corner the area-weighted average normal of the faces that share its position
    /// and lie within angle degrees of its own face; a vertex whose corners need different normals is split.</summary>
    public static void RecalculateNormals(Mesh mesh, float angle)
    {
        if (mesh == null) return;
        Vector3[] vertices = mesh.vertices;
        int subMeshCount = mesh.subMeshCount;
        if (subMeshCount == 0) return;
        var tris = new int[subMeshCount][];
        for (int s = 0; s < subMeshCount; s++) tris[s] = mesh.GetTriangles(s);

        // Face normals: area-weighted and unit, per submesh and triangle.
        var faces = new List<Vector3>();
        var units = new List<Vector3>();
        var cornersAt = new Dictionary<PositionKey, List<int>>();   // position -> faces with a corner there
        for (int s = 0; s < subMeshCount; s++)
        {
            int[] t = tris[s];
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = vertices[t[i]], b = vertices[t[i + 1]], c = vertices[t[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                int face = faces.Count;
                faces.Add(n);
                units.Add(n.sqrMagnitude > 0f ? n.normalized : Vector3.zero);
                for (int k = 0; k < 3; k++)
                {
                    var key = new PositionKey(vertices[t[i + k]]);
                    List<int> list;
                    if (!cornersAt.TryGetValue(key, out list)) cornersAt[key] = list = new List<int>();
                    if (!list.Contains(face)) list.Add(face);
                }
            }
        }

        float cos = (float)Math.Cos(angle * Math.PI / 180.0);
        var newVertices = new List<Vector3>(vertices);
        var normals = new List<Vector3>(new Vector3[vertices.Length]);
        var assigned = new bool[vertices.Length];
        var copies = new List<int>();                           // for each added vertex, the one it copies
        var splits = new Dictionary<int, List<int>>();          // vertex -> its added copies

        int f = 0;
        for (int s = 0; s < subMeshCount; s++)
        {
            int[] t = tris[s];
            for (int i = 0; i + 2 < t.Length; i += 3, f++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int v = t[i + k];
                    Vector3 sum = Vector3.zero;
                    foreach (int g in cornersAt[new PositionKey(vertices[v])])
                        if (g == f || Vector3.Dot(units[f], units[g]) >= cos) sum += faces[g];
                    Vector3 normal = sum.sqrMagnitude > 0f ? sum.normalized : units[f];

                    if (!assigned[v])
                    {
                        assigned[v] = true;
                        normals[v] = normal;
                        continue;
                    }
                    if (Vector3.Dot(normals[v], normal) > 0.9999f) continue;
                    int found = -1;
                    List<int> list;
                    if (splits.TryGetValue(v, out list))
                        foreach (int c in list)
                            if (Vector3.Dot(normals[c], normal) > 0.9999f) { found = c; break; }
                    if (found < 0)
                    {
                        found = newVertices.Count;
                        newVertices.Add(vertices[v]);
                        normals.Add(normal);
                        copies.Add(v);
                        if (list == null) splits[v] = list = new List<int>();
                        list.Add(found);
                    }
                    t[i + k] = found;
                }
            }
        }

        // Unlike the community NormalSolver, which only sets normals, this adds vertices and
        // rewrites the triangles where corners need different normals. Only uv, uv2, colours and
        // tangents follow the copies.
        if (copies.Count > 0)
        {
            Vector2[] uv = mesh.uv, uv2 = mesh.uv2;
            Color[] colors = mesh.colors;
            Vector4[] tangents = mesh.tangents;
            mesh.vertices = newVertices.ToArray();
            if (uv.Length == vertices.Length) mesh.uv = Extend(uv, copies);
            if (uv2.Length == vertices.Length) mesh.uv2 = Extend(uv2, copies);
            if (colors.Length == vertices.Length) mesh.colors = Extend(colors, copies);
            if (tangents.Length == vertices.Length) mesh.tangents = Extend(tangents, copies);
            mesh.subMeshCount = subMeshCount;
            for (int s = 0; s < subMeshCount; s++) mesh.SetTriangles(tris[s], s);
        }
        mesh.normals = normals.ToArray();
    }

    static T[] Extend<T>(T[] values, List<int> copies)
    {
        var result = new T[values.Length + copies.Count];
        Array.Copy(values, result, values.Length);
        for (int i = 0; i < copies.Count; i++) result[values.Length + i] = values[copies[i]];
        return result;
    }

    // A vertex position as a key: positions that differ by less than the grid step count as one.
    struct PositionKey : IEquatable<PositionKey>
    {
        readonly long x, y, z;

        public PositionKey(Vector3 p)
        {
            x = (long)Math.Round(p.x * 100000.0);
            y = (long)Math.Round(p.y * 100000.0);
            z = (long)Math.Round(p.z * 100000.0);
        }

        public bool Equals(PositionKey o) { return x == o.x && y == o.y && z == o.z; }
        public override bool Equals(object obj) { return obj is PositionKey o && Equals(o); }
        public override int GetHashCode() { return HashCode.Combine(x, y, z); }
    }
}
