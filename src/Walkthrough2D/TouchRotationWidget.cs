/*
 * Hit-tests a click against a rotation widget by casting a camera ray through the click at the
 * widget's own Raycast. A hit also shows the widget's selection highlight, as a side effect of the
 * test.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
    public class TouchRotationWidget : ITouchable {
		W2DStructure _structure;
		Camera _sketchCamera;
		Widget _widget;

        public float distance { get; private set; }

        public TouchRotationWidget( W2DStructure structure, Camera sketchCamera, Widget widget ) {
            _structure = structure;
			_sketchCamera = sketchCamera;
			_widget = widget;
        }

        public bool IsTouched( Vector3 worldClick ) {

			// While a drag is in progress the widget can't be touched, even when it is under the
			// cursor.
			if( _structure.input.isDragging )
				return false;

			Ray ray = _sketchCamera.ScreenPointToRay( _sketchCamera.WorldToScreenPoint( worldClick ) );


            bool result = false;
            float length = Mathf.Infinity;

			RotationWidget widget = _widget.go.GetComponent< RotationWidget >();

			// An inactive widget is never touched.
			if( !widget.gameObject.activeSelf )
				return false;
			
			

            RaycastHit hit;
			if( widget.Raycast( ray, out hit, length ) ) {
				result = true;
            }

			if( result )
				_widget.GetSelectable().select.Show();

			return result;
        }
    }
}
