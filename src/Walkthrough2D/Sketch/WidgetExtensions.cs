/*
 * Adds touch selectables to widgets and registers them in the structure's selectables list. The
 * variants differ in their touch handler and highlight. Handle widgets share their attached wall's
 * highlight, movement widgets use TouchMovementWidget, and rotation widgets use
 * TouchRotationWidget with the default highlight. AddWidgetOnStructure sets the widget's layer and
 * adds it to the widgets list.
 */
namespace Walkthrough2D.Sketch {
	using UnityEngine;

	public static class WidgetExtensions {
		public static void AddSelectableHandleOnStructure( this Widget handle, W2DStructure sketcher, bool alwaysHighlight = false) {
			var selectable = handle.AddSelectableOnHandleWidget(sketcher.camera.unityCamera , alwaysHighlight);
			sketcher.selectables.Add(selectable);
		}

		/// <summary>
		/// Uses the default highlight and skips the HandleWidget and attached-wall check.
		/// </summary>
		public static void AddTouchOnHandleWidget( this Widget handle, W2DStructure sketcher ) {
			var unityCamera = sketcher.camera.unityCamera;
			var selectable = handle.entity.AddSelectable(new TouchCollider(unityCamera, handle.collider),
				Selectable.defaultHighlight);
			sketcher.selectables.Add(selectable);
		}

		static Selectable AddSelectableOnHandleWidget(this Widget handle, Camera camera, bool alwaysHighlight=false) {
			IHighlight wallHighlight = null;
			var handleWidget = handle as HandleWidget;
			// Without a HandleWidget that has an attached wall, an error is logged. The selectable
			// is still added, with a null wall highlight.
			if (handleWidget != null && handleWidget.attachedWall != null) {
				if ((handle as HandleWidget).attachedWall != null) {
					wallHighlight = handleWidget.attachedWall.GetSelectable().highlight;
				}
			} else {
				Debug.LogError( "Something went wrong with the attachment of highlighting. Expected a HandleWidget, got " + handle );
			}
			var toucher = handle.entity.AddSelectable( new TouchCollider( camera, handle.collider ), 
				new HighlightWidget(handle.go, wallHighlight, alwaysHighlight) );
			return toucher;
		}
		
		public static void AddSelectableOnMovementWidgetOnStructure( this Widget handle, W2DStructure sketcher, bool alwaysHighlight = false) {
			var selectable = handle.AddSelectableOnMovementWidget(sketcher.camera.unityCamera , alwaysHighlight);
			sketcher.selectables.Add(selectable);
		}

		static Selectable AddSelectableOnMovementWidget( this Widget handle, Camera camera, bool alwaysHighlight = false) {
			var toucher = handle.entity.AddSelectable( new TouchMovementWidget(camera, handle, handle.collider), 
				Selectable.defaultHighlight);
			return toucher;
		}

		static Selectable AddSelectableOnRotationWidget( this Widget widget, GameObject stairs3DGO, W2DStructure sketcher ) {
			// The cast yields null for widgets that are not a Rotation2DWidget.
			var rotationWidget = widget as Rotation2DWidget;
			var toucher = widget.entity.AddSelectable( new TouchRotationWidget( sketcher, sketcher.camera.unityCamera, rotationWidget ), 
				Selectable.defaultHighlight );
			return toucher;
		}


		public static void AddSelectableOnRotationWidget( this Widget widget, W2DStructure sketcher,
				GameObject stairs3DGO = null) {
			var selectable = AddSelectableOnRotationWidget( widget, stairs3DGO, sketcher );
			sketcher.selectables.Add( selectable );
		}


		public static void AddWidgetOnStructure( this Widget handle, W2DStructure structure ) {
			structure = CameraController.self.w2dStructure;
			// The widget's object tree goes on the structure's assigned layer before it is added
			// to widgets.
			Utils.SetRecursiveLayer( handle.go.transform, structure.assignedLayer );
			structure.widgets.Add( handle );
		}
	}
}
