/*
 * Selection behaviour for a 2D object. Show marks the object selected and, if the camera
 * controller allows rotating its 3D object, creates and shows a rotation widget. It then records
 * the object as the controller's selected 2D object and removes the sketch's resizable edges. Hide
 * clears the flag and destroys the widget if one exists.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public sealed class SelectObject2D : ISelect {
		SketchStructure _sketcher;
		Object2D _object2D;
		Rotation2DWidget _rotation2DWidget;

		bool _isSelected;

		public Selectable selectable {
			get { return _rotation2DWidget.GetSelectable(); }
		}

		public bool isSelected {
			get { return _isSelected; }
		}

		public SelectObject2D(SketchStructure sketcher, Object2D object2D) {
			_sketcher = sketcher;
			_object2D = object2D;
		}

		public void Hide() {
			_isSelected = false;
			// The widget is null when rotation was never allowed for this object.
			if (_rotation2DWidget != null) {
				_rotation2DWidget.Destroy();
			}
		}

		public void Show() {
			_isSelected = true;
			ShowRotationWidget();
		}

		#region Rotation

		public void ShowRotationWidget() {
			var go = _object2D.objectInfo.gameObject;
			// When rotation is refused, the object stays marked selected with no widget, and
			// resizable edges are left unchanged.
			if (!CameraController.CanRotate(go)) {
				return;
			}

			var rotWidget = Rotation2DWidget.Create(_sketcher, CameraController.self.rotationWidget,
				go, _object2D.GetSelectable());

			CameraController.self.selected2DObj =
				CameraController.GetMainObject(_object2D.GetGameObject());

			_rotation2DWidget = rotWidget;
			_rotation2DWidget.Show();

			Resize2DObjectsAndStairs.RemoveAllResizableEdges(_sketcher);
		}

		public void DestroyRotationWidget() {
			Hide();
		}

		#endregion
	}
}
