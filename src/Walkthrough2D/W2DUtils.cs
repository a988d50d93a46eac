/*
 * Collects shared helpers for the 2D walkthrough: builders for unlit materials, reference null
 * checks, entity and component accessors, planar geometry, and mesh colliders for Vectrosity
 * lines. The geometry helpers flatten 3D points with To2D before measuring them. The entity and
 * component accessors reach the Unity game object and transform through entity.core.
 */
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using Walkthrough2D;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
    public static class W2DUtils
    {
        public static Material CreateUnlitMaterial(Color color)
        {
            return new Material(Shader.Find("Unlit/Color")) { color = color };
        }
        
        public static Material CreateUnlitTransparentMaterial(Color color)
        {
            // This shader takes its colour through the "_Colour" property, not through
            // Material.color.
            var material = new Material(Shader.Find("Apex/Unlit Transparent"));
            material.SetColor("_Colour", color);
            return material;
        }
        
        public static Material CreateUnlitTransparentMaterialTexture(Texture texture)
        {
            var material = new Material(Shader.Find("Unlit/Transparent"));
            material.SetTexture("_MainTex", texture);
            return material;
        }
        
        public static Material CreateUIUnlitTransparentMaterial(Texture texture)
        {
            var material = new Material(Shader.Find("UI/Unlit/Transparent"));
            material.SetTexture("_MainTex", texture);
            return material;
        }

        /// <summary>
        /// ReferenceEquals bypasses Unity's overloaded ==, so a destroyed Unity object that is
        /// still referenced counts as valid here.
        /// </summary>
        public static bool IsValid(this object obj)
        {
            return !ReferenceEquals(obj, null);
        }
        
        public static bool IsMissing(this object obj)
        {
            return ReferenceEquals(obj, null);
        }
        
        public static void SetParentAndFollow(this Transform transform, Transform parent)
        {
            // SetParent keeps the world pose, and the local position and scale are then reset so
            // the child sits at the parent's origin at unit scale. Rotation is left unchanged.
            transform.SetParent(parent);
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        public static GameObject GetGameObject(this BaseEntity entity)
        {
            return entity.core.gameObject;
        }
        
        public static GameObject GetGameObject(this BaseComponent component)
        {
            // For Unity objects, == also treats destroyed components as null, so those return null
            // here too.
            if (component == null)
            {
                return null;
            }
            return component.entity.core.gameObject;
        }
        
        public static Transform GetTransform(this BaseEntity entity)
        {
            return entity.core.transform;
        }
        
        public static Transform GetTransform(this BaseComponent component)
        {
            return component.entity.core.transform;
        }
        
        internal static Vector3 GetXZAngleSnapPosition(Vector3 end, Vector3 start,
            WallDirectionOptions options)
        {
            // Keeps the original length but swaps in the closest allowed direction. Example: start
            // (0,0,0) and end (3,0,4) give a distance of 5; a unit direction of (0,0,1) then gives
            // (0,0,5). With no candidate, end is returned unchanged.
            var dist = Vector3.Distance(start, end);
            var hyp = new VectorDirectable(start, end, true);
            var newHyp = options.GetClosestDirection(hyp);
            if (newHyp == null)
            {
                return end;
            }
            var snap = newHyp.direction * dist;
            return start + snap;
        }
        
        public static float GetXZDistanceFromLine(Vector3 start, Vector3 end, Vector3 point)
        {
            return GetPointDistanceFromLine(start.To2D(), end.To2D(), point.To2D());
        }

        public static float GetPointDistanceFromLine(Vector2 start, Vector2 end, Vector2 point)
        {
            // Both points are shifted so that start is the origin. The result is the Utils.Cross
            // value divided by the line's length, so a line whose end equals its start divides by
            // zero.
            end -= start;
            point -= start;
            return Utils.Cross(point, end) / end.magnitude;
        }

        public static MeshCollider AddColliderOnVectorLine(this VectorLine line)
        {
            var mc = line.rectTransform.gameObject.AddComponent<MeshCollider>();
            var mesh = new Mesh();
            // The mesh copies the line's vertices and triangles at call time, so later changes to
            // the line do not reshape the collider.
            mesh.vertices = line.lineVertices;
            mesh.triangles = line.lineTriangles.ToArray();
            mc.sharedMesh = mesh;
            return mc;
        }
    }
}
