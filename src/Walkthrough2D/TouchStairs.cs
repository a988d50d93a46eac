/*
 * Hit-tests stairs first against their line bounds, then against the padded bounds of the created
 * view.
 */
using UnityEngine;

namespace Walkthrough2D {
    public sealed class TouchStairs : ITouchable {
		Stairs2D stairs;
        TouchLineDictionary lineTouch;

        public TouchStairs( Stairs2D stairs ) {
			this.stairs = stairs;
            lineTouch = new TouchLineDictionary();
        }

        public float distance {
			get; private set;
		}

		public bool IsTouched( Vector3 position ) {
            // Rebinding on every test means the current lines dictionary is used, even if the
            // stairs replace it.
            lineTouch.SetDictionary(stairs.lines);
			if( lineTouch.IsTouched( position ) )
				return true;

			// A new TouchBounds is built on each call, so it tracks whichever view exists now.
			TouchBounds bounds = new TouchBounds( stairs.view.creator.createdView );

			return bounds.IsTouched( position );
        }
	}
}
