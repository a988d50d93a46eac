/*
 * Hit-tests a click against one collider. The world point is projected to screen space and cast
 * back as a camera ray, and that ray is tested only against this collider, with unlimited range. A
 * null collider never counts as touched.
 */
using UnityEngine;

namespace Walkthrough2D {
    public sealed class TouchCollider : ITouchable {
        private Camera _cam;
        private Collider _collider;
        public TouchCollider( Camera cam, Collider collider ) {
            _cam = cam;
            _collider = collider;
        }


        public float distance {
            get; private set;
        }

        public bool IsTouched( Vector3 worldClick ) {
            if( _collider != null ) {
                // The round trip through screen space turns the point into a ray along the
                // camera's view, so the collider is hit at any depth.
                Vector3 screenPos = _cam.WorldToScreenPoint( worldClick );
                Ray ray = _cam.ScreenPointToRay( screenPos );
                RaycastHit hit;
                if( _collider.Raycast( ray, out hit, float.PositiveInfinity ) ) {
                    return true;
                }
            }

            return false;
        }
    }
}
