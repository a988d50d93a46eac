using UnityEngine;

namespace Walkthrough2D {
    /// <summary>
    /// Counts as touched when the point, compared in 2D, falls inside the padded bounds of any
    /// transform under any target.
    /// </summary>
    public sealed class TouchBounds : ITouchable {
		static Vector3 zero = Vector3.zero;
		/// <summary>
		/// Added to the full size, so each side grows by 0.125 on every axis.
		/// </summary>
		const float ADDTL_SIZE = 0.25f; // Additional touch size;

		GameObject[] targets;
        public TouchBounds( params GameObject[] objs ){
            targets = objs;
        }

        public float distance {
			get; private set;
		}

		public bool IsTouched( Vector3 position ) {
			foreach( GameObject go in targets ) {
				// Includes inactive children.
				Transform[] transforms = go.GetComponentsInChildren<Transform>(true);
				for( int x=0, xend = transforms.Length; x < xend; ++x ) {
                    
					// provides a result/value
                    Bounds bounds = Utils.GetObjectBounds( transforms[x].gameObject );
					
					// if bounds is zero (means no size for bounds) then skip
					if( Utils.AlmostEqual( bounds.size, zero, 0.001f ))
						continue;
					
					// then make a bounding somewhat bigger than the original for lenient 
					// touch parameters
					bounds.size += Vector3.one * ADDTL_SIZE;
					
					// then check if point in bounding box
                    if( Utils.PtInBBox( Utils.To2D( position ), Utils.To2D( bounds.min ), Utils.To2D( bounds.max ) ) ){
						return true;
					}

				}
			}

			return false;
        }
    }

    public class TouchLabel : ITouchable {
		TMPro.TextMeshPro _textMeshPro;
		RectTransform _rectTransform;
        RoomLabelBase _roomLabel;

        public TouchLabel( RoomLabelBase roomLabel ) {
			_roomLabel = roomLabel;
			_rectTransform = _roomLabel.labelGO.transform as RectTransform;
			_textMeshPro = _roomLabel.labelTMP;
        }

        public float distance { get; private set; }

		public bool IsTouched( Vector3 position ) {

            Bounds bounds = _roomLabel.lastValidBounds;
            // Unity's Vector3 == is approximate, so sizes within about 1e-5 of zero also count as
            // no bounds.
            if( bounds.size == Vector3.zero)
				return false;

			// The position is moved into the label's bounds space before it is compared with
			// lastValidBounds.
			position = _roomLabel.WorldToLabelBoundsSpace( position );
			bool result = Utils.PtInBBox(Utils.To2D(position), Utils.To2D( bounds.min), Utils.To2D( bounds.max )) ;

			// invalidated items should be Ended
			if( !_roomLabel.labelGO.activeSelf )
				return false;

			return result;
		}
	}
}
