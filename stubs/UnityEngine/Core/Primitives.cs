// Stand-in for the Unity engine (UnityEngine): the meshes of GameObject.CreatePrimitive (sizes as in Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class Primitives
    {
        internal static Mesh Get(PrimitiveType type)
        {
            Mesh m;
            switch (type)
            {
                case PrimitiveType.Cube: m = Cube(); break;
                case PrimitiveType.Quad: m = Grid(1, 1f, false); break;
                case PrimitiveType.Plane: m = Grid(10, 10f, true); break;
                case PrimitiveType.Sphere: m = Lathe(24, 16, (v) => { float a = Mathf.PI * v; return (0.5f * Mathf.Sin(a), -0.5f * Mathf.Cos(a)); }); break;
                case PrimitiveType.Capsule: m = Lathe(24, 16, (v) => { float a = Mathf.PI * v; float y = -0.5f * Mathf.Cos(a); return (0.5f * Mathf.Sin(a), y + (y < 0 ? -0.5f : 0.5f)); }); break;
                // This branch serves Cylinder and any other value. The rim rings at heights -1 and
                // 1 are shared by the cap and side triangles, whereas Unity's cylinder gives its
                // caps vertices of their own.
                default: m = Lathe(24, 3, (v) => v <= 0f ? (0f, -1f) : v >= 1f ? (0f, 1f) : (0.5f, v < 0.5f ? -1f : 1f)); break;
            }
            m.name = type.ToString();
            m.RecalculateBounds();
            if (m.normals.Length == 0) m.RecalculateNormals();
            return m;
        }

        static Mesh Cube()
        {
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var uv = new List<Vector2>();
            var t = new List<int>();
            Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            foreach (Vector3 d in dirs)
            {
                Vector3 a = Mathf.Abs(d.y) > 0.5f ? Vector3.forward : Vector3.up;
                Vector3 b = Vector3.Cross(d, a);
                int i = v.Count;
                v.Add((d - a - b) * 0.5f); v.Add((d + a - b) * 0.5f); v.Add((d + a + b) * 0.5f); v.Add((d - a + b) * 0.5f);
                for (int k = 0; k < 4; k++) n.Add(d);
                uv.Add(new Vector2(0, 0)); uv.Add(new Vector2(0, 1)); uv.Add(new Vector2(1, 1)); uv.Add(new Vector2(1, 0));
                t.AddRange(new[] { i, i + 1, i + 2, i, i + 2, i + 3 });
            }
            var m = new Mesh { vertices = v.ToArray(), normals = n.ToArray(), uv = uv.ToArray() };
            m.triangles = t.ToArray();
            return m;
        }

        // A Quad faces -z in the xy plane; a Plane faces +y in the xz plane.
        static Mesh Grid(int cells, float size, bool horizontal)
        {
            var v = new List<Vector3>();
            var uv = new List<Vector2>();
            var t = new List<int>();
            for (int j = 0; j <= cells; j++)
                for (int i = 0; i <= cells; i++)
                {
                    float x = (i / (float)cells - 0.5f) * size, y = (j / (float)cells - 0.5f) * size;
                    v.Add(horizontal ? new Vector3(-x, 0f, -y) : new Vector3(x, y, 0f));
                    uv.Add(new Vector2(i / (float)cells, j / (float)cells));
                }
            for (int j = 0; j < cells; j++)
                for (int i = 0; i < cells; i++)
                {
                    int a = j * (cells + 1) + i, b = a + 1, c = a + cells + 1, d = c + 1;
                    t.AddRange(new[] { a, c, d, a, d, b });
                }
            var m = new Mesh { vertices = v.ToArray(), uv = uv.ToArray() };
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            return m;
        }

        // A surface of revolution about y: profile(v) gives (radius, height) for v in [0, 1].
        static Mesh Lathe(int around, int along, Func<float, (float r, float y)> profile)
        {
            var v = new List<Vector3>();
            var uv = new List<Vector2>();
            var t = new List<int>();
            for (int j = 0; j <= along; j++)
            {
                var (r, y) = profile(j / (float)along);
                for (int i = 0; i <= around; i++)
                {
                    float a = 2f * Mathf.PI * i / around;
                    v.Add(new Vector3(r * Mathf.Cos(a), y, r * Mathf.Sin(a)));
                    uv.Add(new Vector2(i / (float)around, j / (float)along));
                }
            }
            for (int j = 0; j < along; j++)
                for (int i = 0; i < around; i++)
                {
                    int a = j * (around + 1) + i, b = a + 1, c = a + around + 1, d = c + 1;
                    t.AddRange(new[] { a, c, b, b, c, d });
                }
            var m = new Mesh { vertices = v.ToArray(), uv = uv.ToArray() };
            m.triangles = t.ToArray();
            m.RecalculateNormals();
            return m;
        }
    }
}
