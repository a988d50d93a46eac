/*
 * Hit-tests a window. If it sits on a curved wall and is not a bay window, a camera ray through
 * the click is cast against all colliders, and the click counts when any returned hit belongs to
 * the window's hierarchy. Otherwise the click is tested against the window's padded child bounds
 * through TouchBounds. Which path is used is fixed at construction.
 */
using UnityEngine;
using Vectrosity;
using Walkthrough2D.Sketch;

namespace Walkthrough2D{

	public sealed class TouchWindow : ITouchable{
        TouchBounds touchBounds;
        WindowReference windowReference;

		private GameObject windowRefGO { get { return windowReference.GetGameObject();  } }

		bool isWallCurved;
		bool canUsedCurveCheck { get{ return windowReference.window.bayWindow == null;} }
		Camera camera;
		RaycastHit[] hits;

        public float distance { get; private set; }

		internal TouchWindow( WindowReference windowReference, Camera camera  ) {
            this.windowReference = windowReference;
			this.camera = camera;

			isWallCurved = windowReference.wall.IsCurved() && canUsedCurveCheck;
			if( isWallCurved ) {
				int hitsLength = 5;//ray might hit floor/ceiling/window/2dColliderfloor/2dWindowbounds
				hits = new RaycastHit[hitsLength];
			}

            touchBounds = new TouchBounds( windowRefGO );
		}


        public bool IsTouched( Vector3 worldPosition ) {
			if( isWallCurved ) {
				Ray ray = camera.ScreenPointToRay( camera.WorldToScreenPoint( worldPosition ) );
				Debug.DrawRay( ray.origin, ray.origin + ray.direction*20f, Color.yellow);

				float maxDistance =  1000f;
				// Only as many hits as the five-slot buffer holds are returned, and they come in
				// no set order.
				int hitCount = Physics.RaycastNonAlloc( ray, hits, maxDistance );
				for( int x=0; x < hitCount; ++x ) {
					if( IsChildOfWindorReferenceGO( hits[ x ].transform ) ) {
						return true;
					}
				}
				return false;
			}


			return touchBounds.IsTouched(worldPosition);
		}

		private bool IsChildOfWindorReferenceGO( Transform transform ) {
			// Only RectTransform children are compared, so a hit on a plain Transform child does
			// not count.
			Transform[] children = windowReference.GetTransform().GetComponentsInChildren<RectTransform>();
         
			foreach( Transform child in children ) {
				if( child == transform )
					return true;
			}
			return false;
		}



	}
}
