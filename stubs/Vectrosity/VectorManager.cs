// Stand-in for Vectrosity (namespace Vectrosity): VectorManager (bounds of points) and VectorObject3D (the line's component).
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public static class VectorManager
    {
        /// <summary>The box around the points.</summary>
        public static Bounds GetBounds(List<Vector3> points)
        {
            if (points == null || points.Count == 0) return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 min = points[0], max = points[0];
            foreach (Vector3 p in points)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>The box around the line's points, in world space when it has a drawTransform.</summary>
        public static Bounds GetBounds(VectorLine line)
        {
            if (line == null) return new Bounds(Vector3.zero, Vector3.zero);
            List<Vector3> points = line.points3;
            if (line.drawTransform == null) return GetBounds(points);
            var world = new List<Vector3>(points.Count);
            foreach (Vector3 p in points) world.Add(line.drawTransform.TransformPoint(p));
            return GetBounds(world);
        }
    }

    /// <summary>The component on a line's object that Draw3D gives the mesh to.</summary>
    public class VectorObject3D : MonoBehaviour
    {
        internal VectorLine vectorLine;
    }
}
