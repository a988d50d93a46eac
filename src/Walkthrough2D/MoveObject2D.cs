/*
 * Adapts a 2D object to the IMovable drag interface by forwarding OnInitialMove, Move and OnStop
 * to a MovePlaceobject. On the first move it saves the camera controller's current touching object
 * and makes the moved object the touching one. When the move stops, it rebuilds the highlight one
 * frame later. The object2D constructor argument is not stored.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {
	public sealed class MoveObject2D : IMovable {
		MovePlaceobject movePlaceobject;
		IHighlight highlight;

		/// <summary>
		/// Reports the 3D object's world position, not the position of the 2D view.
		/// </summary>
		public Vector3 center {
			get { return info.transform.position; }
		}

		public Vector3 initialWorldClickPosition { get; set; }

		public bool multi { get; set; }

		ObjectInfo info {
			get { return movePlaceobject.objectInfo; }
		}

		CameraController cc {
			get { return CameraController.self; }
		}


		public MoveObject2D(ObjectInfo objectInfo, Object2D object2D, IHighlight highlight) {
			movePlaceobject = new MovePlaceobject(objectInfo, false);
			this.highlight = highlight;
		}

		public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher = null) {
			movePlaceobject.orig3DTouchObject = cc.touchingObj;
			cc.touchingObj = movePlaceobject.objectInfo.gameObject;
			movePlaceobject.OnInitialMove(offsetFromCenter, sketcher);
		}

		public void Move(Vector3 position, W2DStructure sketcher = null) {
			movePlaceobject.Move(position, sketcher);
		}

		public void OnStop(Vector3 position, W2DStructure sketcher = null) {
			movePlaceobject.OnStop(position, sketcher);
			// Deferred by one frame; Hide then Show redraws the highlight after the move, and for
			// HighlightObject2D, Show recreates the clone at the object's new place.
			Utils.CallMethodNextFrame(() => {
				highlight.Hide();
				highlight.Show();
			});
		}
	}
}
