/*
 * A measurement line in the sketch, drawn with Vectrosity as an arrow-capped 3D line whose ends
 * are tied to WallVecs. Create builds the entity, the widget, the line and a BoxCollider centered
 * on the midpoint. UpdateLine redraws the line, recenters the collider and resizes it for
 * axis-aligned directions. ExpandRoom moves one or both end walls so that the measured length
 * becomes the requested one.
 */
using UnityEngine;
using Vectrosity;
using System.Collections.Generic;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class LineWidget : Widget
	{
		VectorLine _vectorLine;

		public Vector3 startPt { get; private set; }
		public Vector3 endPt { get; private set; }

		public Vector3 direction { get; private set; }

		public WallVec startWallVec { get; private set; }
		public WallVec endWallVec { get; private set; }

		public Wall startWall { get { return startWallVec.wall; } }
		public Wall endWall { get { return endWallVec.wall; } }

		public static LineWidget Create (Vector3 startPt, Vector3 endPt, Vector3 dir, WallVec startWallVec, WallVec endWallVec)
		{
			// The line width is scaled by the camera's w2dScaleFactor.
			var lineWidth = 0.3f * CameraController.self.w2dScaleFactor;
			var go = new GameObject ("LineWidget");
			var entity = BaseEntity.Create ();
			var widget = BaseEntity.AddComponent<LineWidget> (entity);
			widget.startPt = startPt;
			widget.endPt = endPt;
			widget.direction = dir;
			widget.startWallVec = startWallVec;
			widget.endWallVec = endWallVec;

			var vectorLine = new VectorLine ("RoomMeasurement", new List<Vector3> { startPt, endPt }, lineWidth);
			vectorLine.endCap = "Arrows";
			vectorLine.Draw3D ();
			vectorLine.layer = LayerMask.NameToLayer ("Sketch");
			vectorLine.color = UIThemeBindExtension.Get_SELECTION_BackgroundNormal ();
			vectorLine.rectTransform.SetParent (go.transform);
			vectorLine.rectTransform.localPosition = Vector3.zero;
			widget.go = go;
			widget._vectorLine = vectorLine;

			go.tag = "Widget";

			entity.core.SetCore (vectorLine.rectTransform.gameObject);

			//the fun part, adding a collider
			widget.collider = vectorLine.rectTransform.gameObject.AddComponent<BoxCollider> ();
			// The collider size is left at its default here; only UpdateLine sets it.
			widget.collider.center = vectorLine.rectTransform.InverseTransformPoint ((startPt + endPt) / 2.0f);

			return widget;
		}

		public void Destroy ()
		{
			VectorLine.Destroy (ref _vectorLine);
		}

		/// <summary>
		/// dir only selects the collider shape; the direction property keeps the value from Create.
		/// </summary>
		public void UpdateLine (Vector3 startPt, Vector3 endPt, Vector3 dir, WallVec startWallVec, WallVec endWallVec)
		{
			this.startPt = startPt;
			this.endPt = endPt;
			this.startWallVec = startWallVec;
			this.endWallVec = endWallVec;

			var length = (endPt - startPt).magnitude;
			_vectorLine.points3 [0] = startPt;
			_vectorLine.points3 [1] = endPt;
			_vectorLine.Draw3D ();

			if (collider == null)
				collider = _vectorLine.rectTransform.gameObject.AddComponent<BoxCollider> ();
			collider.center = _vectorLine.rectTransform.InverseTransformPoint ((startPt + endPt) / 2.0f);
			// Only exactly right or forward directions resize the collider; any other direction
			// keeps the previous size.
			if (dir == Vector3.right) {
				collider.size = new Vector3 (length, 0.05f, 0.1f);
			} else if (dir == Vector3.forward) {
				collider.size = new Vector3 (0.1f, 0.05f, length);
			}
		}

		public float GetLengthInScreenSpace (Camera cam)
		{
			return ((cam.WorldToScreenPoint (endPt) - cam.WorldToScreenPoint (startPt)).magnitude);
		}

		/// <summary>
		/// Example: current length 4 and requested 5 leave 1, which MIDDLE halves to 0.5 per wall.
		/// Requested 3 leaves -1, so the direction is reversed and both walls move inward by 1.
		/// </summary>
		public void ExpandRoom (float length, ExpandDirection direction)
		{
			var dir = endPt - startPt;
			length -= dir.magnitude;

			dir.Normalize ();
			if (length < 0) {
				dir = -dir;
				length = System.Math.Abs (length);
			}
			if (direction == ExpandDirection.MIDDLE)
				length = length / 2;

			// The wall moves are bracketed by StartMoveWall and EndMoveWall. RIGHT moves the start
			// wall against dir, and LEFT moves the end wall along it.
			Wall.StartMoveWall (true);
			if ((direction == ExpandDirection.RIGHT)||(direction == ExpandDirection.MIDDLE)) {
				var actualPosLeft = startWall.midpoint;
				var theoreticalPosLeft = actualPosLeft + (-dir * length);

				startWall.MoveWall (theoreticalPosLeft, actualPosLeft, 0.001f, false);
			}
			if ((direction == ExpandDirection.LEFT)||(direction == ExpandDirection.MIDDLE)) {
				var actualPosRight = endWall.midpoint;
				var theoreticalPosRight = actualPosRight + (dir * length);
				
				endWall.MoveWall (theoreticalPosRight, actualPosRight, 0.001f, false);
            }
            Wall.EndMoveWall();
			Debug.Log ("Room expanded!");
		}
	}
}
