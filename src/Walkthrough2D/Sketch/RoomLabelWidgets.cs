/*
 * Three drag behaviours for a room label's handle widgets: moving, scaling and rotating the label.
 * OnInitialMove records the handle position and label centre and stops label editing. Move applies
 * the change from those recorded values, and OnStop writes the final result to the room where
 * needed. Each class keeps its widget in a static field shared by all its instances. Between
 * OnCreate and OnDestroy, the static HideLabelWidget is subscribed to RoomLabel.onTextHide and
 * shows or hides that widget.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
	public class LabelMoveWidget : IMovable
	{
		/// <summary>
		/// Overwritten by every constructor, so HideLabelWidget affects the most recently created
		/// move widget.
		/// </summary>
		public static HandleWidget _widget;

		public Vector3 center { get; set; }
		public Vector3 initialWorldClickPosition { get; set; }
		public bool multi { get; set; }

		private RoomLabelBase roomLabel;

		public LabelMoveWidget(RoomLabelBase iRoomLabel, HandleWidget widget)
		{
			roomLabel = iRoomLabel;

			_widget = widget;
		}

		public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
		{
			initialWorldClickPosition = _widget.go.transform.position;
			center = roomLabel.roomLabel.GetTransform().position;
			roomLabel.StopAllLabelEdits();
		}

		public void OnStop(Vector3 position, W2DStructure sketcher)
		{
			var placement = roomLabel.roomLabel.placement;

			// The room records the drop position for the label's placement and whether the label
			// now lies inside the room.
			roomLabel.room.SetLabelPlacement(placement, position);
			roomLabel.room.isLabelInsideBuilding = roomLabel.room.IsPointInRoom(roomLabel.roomLabel.GetTransform().position);
		}

		public void Move(Vector3 position, W2DStructure sketcher)
		{
			var t = roomLabel.roomLabel.GetTransform();
			// Keeps the starting offset between label and handle: with the label centre at x 0,
			// the handle at x 1 and the pointer at x 3, the label moves to x 2. The label keeps
			// its own height.
			position += center - initialWorldClickPosition;
			position.y = t.position.y;
			t.position = position;
		}

		public static void OnCreate()
		{
			RoomLabel.onTextHide += HideLabelWidget;
		}

		public static void OnDestroy()
		{
			RoomLabel.onTextHide -= HideLabelWidget;
		}

		public static void HideLabelWidget(bool value)
		{
			if (_widget != null)
			{
				_widget.Show(value);
			}
		}
	}

	public class LabelResizeWidget : IMovable
	{
		public static HandleWidget _widget;

		public Vector3 center { get; set; }
		public Vector3 initialWorldClickPosition { get; set; }
		public bool multi { get; set; }

		private RoomLabelBase roomLabel;
		/// <summary>
		/// The room's label scale when the drag began; Move scales relative to it.
		/// </summary>
		private float origScale = 1;

		public LabelResizeWidget(RoomLabelBase iRoomLabel, HandleWidget widget)
		{
			roomLabel = iRoomLabel;
			_widget = widget;
		}

		public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
		{
			initialWorldClickPosition = _widget.go.transform.position;
			center = roomLabel.roomLabel.GetTransform().position;
			origScale = roomLabel.room.roomLabelScale;
			roomLabel.StopAllLabelEdits();

			UndoAction.StartLongAction();
		}

		/// <summary>
		/// Empty, so the resize reaches the room only through the SetLabelScale calls in Move.
		/// </summary>
		public void OnStop(Vector3 position, W2DStructure sketcher)
		{
		}

		public void Move(Vector3 position, W2DStructure sketcher)
		{
			// Scale follows the ratio of horizontal distances from the label centre. With an
			// original scale of 1, a handle starting 2 units away and a pointer now 3 away, the
			// scale is 1.5.
			var a = initialWorldClickPosition - center;
			a.y = 0;
			var magnitudeInit = a.magnitude;
			a = position - center;
			a.y = 0;
			var magnitudeNew = a.magnitude;
			var scale = origScale * magnitudeNew / magnitudeInit;
			roomLabel.room.SetLabelScale(scale);
		}

		public static void OnCreate()
		{
			RoomLabel.onTextHide += HideLabelWidget;
		}

		public static void OnDestroy()
		{
			RoomLabel.onTextHide -= HideLabelWidget;
		}

		public static void HideLabelWidget(bool value)
		{
			if (_widget != null)
			{
				_widget.Show(value);
			}
		}
	}

	public class LabelRotateWidget : IMovable
	{
		public static HandleWidget _widget;

		public Vector3 center { get; set; }
		public Vector3 initialWorldClickPosition { get; set; }
		public bool multi { get; set; }

		private RoomLabelBase roomLabel;
		/// <summary>
		/// The label's z rotation when the drag began.
		/// </summary>
		private float startAngle;

		public LabelRotateWidget(RoomLabelBase iRoomLabel, HandleWidget widget)
		{
			roomLabel = iRoomLabel;
			_widget = widget;
		}

		public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
		{
			initialWorldClickPosition = _widget.go.transform.position;
			var t = roomLabel.roomLabel.GetTransform();
			center = t.position;
			startAngle = t.localEulerAngles.z;
			roomLabel.StopAllLabelEdits();
		}

		public void OnStop(Vector3 position, W2DStructure sketcher)
		{
			// The room stores the z angle the label ended with.
			var currentAngle = roomLabel.roomLabel.GetTransform().localEulerAngles.z;
			roomLabel.room.SetLabelAngle(currentAngle);
		}

		public void Move(Vector3 position, W2DStructure sketcher)
		{
			// Both directions are flattened to the horizontal plane. The angle between them is
			// added to the starting angle and passed through Utils.SnapToMultiple with 45 and 5
			// before being set as the z rotation.
			var a = initialWorldClickPosition - center; a.y = 0;
			var b = position - center; b.y = 0;
			var angle = startAngle + Utils.Angle(a, b);
			Utils.SnapToMultiple(ref angle, 45.0f, 5.0f);
			var roomLabelPosition = roomLabel.roomLabel.GetTransform();
			roomLabelPosition.localEulerAngles = new Vector3(0, 0, angle);
		}

		public static void OnCreate()
		{
			RoomLabel.onTextHide += HideLabelWidget;
		}

		public static void OnDestroy()
		{
			RoomLabel.onTextHide -= HideLabelWidget;
		}

		public static void HideLabelWidget(bool value)
		{
			if (_widget != null)
			{
				_widget.Show(value);
			}
		}
	}
}
