using UnityEngine;

namespace Walkthrough2D{

	public sealed class TouchWall : ITouchable{

		const float MAX_DIST = 1f;
		const float MIN_DIST = 0.25f;
		Wall wall;
		const float CLICKABLE_CM_THICKNESS = 0.25f;
		Camera camera;
		Collider collider2D;

        public TouchWall( Wall targetWall, Camera usedCamera, Collider collider ) {
			wall =  targetWall;
			camera = usedCamera;
			collider2D = collider;
        }

        public float distance {
			get;
			private set;
		}

		/// <summary>
		/// Picks one of two hit tests from the wall's thickness converted to centimetres. Above
		/// 0.25, it casts a camera ray at the wall's collider. Otherwise it compares the click's
		/// distance from the wall against a threshold, and only this branch sets distance.
		/// </summary>
		public  bool IsTouched( Vector3 position ) {
			bool result = false;

			float dist = ScalarConversion.UnityDistanceToCentimeter( camera, wall.thickness );
			if( dist > CLICKABLE_CM_THICKNESS ) {
				Vector3 screenPos = camera.WorldToScreenPoint( position );
				Ray ray = camera.ScreenPointToRay( screenPos );
				RaycastHit hit;
				if( collider2D.Raycast( ray, out hit, float.PositiveInfinity ) ) {
					return true;
				}

			} else {
				// Thinner walls get a larger tolerance. For example, dist 0.1 gives
				// (0.25−0.1)/0.25 = 0.6. The clamp keeps the threshold between 0.25 and 1, so dist
				// 0.2 gives 0.2, which is raised to 0.25.
				float minDist = ( CLICKABLE_CM_THICKNESS - dist) / CLICKABLE_CM_THICKNESS;
				minDist = Mathf.Clamp( minDist, CLICKABLE_CM_THICKNESS, 1f );
				distance = wall.GetDistanceFromWall( position, true );
				result = distance < minDist;
			}
			return result;
		}
	}
}
