/*
 * Tests a click against each child bound of the storey, enlarged by 0.25, by handing it straight
 * to a TouchBounds built once.
 */
using UnityEngine;

namespace Walkthrough2D {
    public sealed class TouchStorey : ITouchable {
		TouchBounds touchBounds;
		Camera camera;

		public float distance {
			get; private set;
		}

		public TouchStorey( GameObject storeyGO, Camera camera ) {
			touchBounds = new TouchBounds( storeyGO );
			this.camera = camera;
		}

		public bool IsTouched( Vector3 worldPosition ) {
			return touchBounds.IsTouched( worldPosition );

		}
	}
}
