/*
 * Extension methods that set a Transform's position, either by copying another Transform's world
 * position or by changing single local axes.
 */
using UnityEngine;

namespace APEX
{
    public static class TransformExtensions
    {
        public static void CopyWorldPosition(this Transform transform, Transform target)
        {
            transform.position = target.position;
        }

        public static void FollowParentYAxis(this Transform transform)
        {
            transform.SetLocalY(0);
        }

        public static void SetLocalY(this Transform transform, float y)
        {
            transform.SetLocalPosition(null, y, null);
        }

        /// <summary>
        /// A null argument keeps that axis at its current local value, so SetLocalY(t, 2) changes
        /// only y, and FollowParentYAxis zeroes local y.
        /// </summary>
        public static void SetLocalPosition(this Transform transform, float? x, float? y, float? z)
        {
            var pos = transform.localPosition;

            pos.x = x ?? pos.x;
            pos.y = y ?? pos.y;
            pos.z = z ?? pos.z;

            transform.localPosition = pos;
        }
    }
}
