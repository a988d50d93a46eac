/*
 * Keeps a handle widget at a constant on-screen size and places it on the bounds of a room label
 * or a renderer. Each frame it scales the widget, reads the bounds (falling back to the last
 * usable ones), picks a point by placementRatio, pushes it out past the edge, keeps it a padded
 * distance from the center, rotates it by the parent's z angle and passes it to handle.SetPos.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class LabelWidgetUpdater : MonoBehaviour
	{
		public RoomLabel roomLabel;
		public HandleWidget handle;
		new public Renderer renderer;

		public float cmSize = 0.8f;
		public float padding = 1.2f;
		public bool rotateWithLabel;
		private float origSize = 1f;
		public Vector2 placementRatio = Vector2.zero;
		Bounds prevBounds;

		private void Start()
		{
			var collider = transform.GetChild(0).GetComponent<Collider>();
			// origSize is the first child collider's world width when the widget starts, and later
			// scaling divides by it.
			origSize = collider.bounds.size.x;
			
			prevBounds = new Bounds();
		}

		// Update is called once per frame
		void Update()
		{
			float size = CameraController.self.ScreenCMToWorld(cmSize);
			// For example, if 0.8 cm on screen spans 2 world units and origSize is 1, the scale is
			// 2.
			float scale = size / origSize;
			transform.localScale = new Vector3(scale, scale, scale);

			ArchRoom room;
			Bounds bounds = new Bounds();
			if(roomLabel != null)
			{
				room = roomLabel.room;
				if(room == null || !room.GetLocalLabelBounds(out bounds))
					bounds = prevBounds;
			}
			// Renderer bounds replace the label bounds whenever a renderer is set.
			if(renderer != null)
				bounds = renderer.bounds;
			Utils.DebugDrawBounds(bounds, Color.blue, 10);
			// Bounds with zero width or depth are not used, and the handle stays where it was.
			if(bounds.size.x > 0 && bounds.size.z > 0)
			{
				prevBounds = bounds;

				// halfSize is taken before padding; for example, a size of 2 with padding 1.2
				// gives halfSize 1 and a padded size of 2.4.
				float halfSize = size / 2;
				size *= padding;

				Vector3 pos = bounds.center;
				// A ratio of 0 picks the min edge, 1 the max edge and 0.5 the center on each axis.
				pos.x = Mathf.Lerp(bounds.min.x, bounds.max.x, placementRatio.x);
				pos.z = Mathf.Lerp(bounds.min.z, bounds.max.z, placementRatio.y);
				
				var parent = roomLabel != null ?
					roomLabel.GetTransform() :
					renderer.gameObject.transform;
				if(parent == null)
					return;
				
				var eulerZ = -parent.localEulerAngles.z;
				var fixRotation = Quaternion.Euler(0, eulerZ, 0);
				if(rotateWithLabel)
					transform.localEulerAngles = new Vector3(0, eulerZ, 0);

				var offset = pos - parent.position;
				// The offset from the parent is scaled by the parent's x scale, so the point
				// follows a scaled label.
				offset *= parent.localScale.x;
				pos = parent.position + offset;

				if(placementRatio.x <= 0)
					pos.x -= halfSize;
				else if(placementRatio.x >= 1)
					pos.x += halfSize;
				
				if(placementRatio.y <= 0)
					pos.z -= halfSize;
				else if(placementRatio.y >= 1)
					pos.z += halfSize;

				// On clamped edges the point is kept at least the padded size away from the bounds
				// center.
				if(placementRatio.x <= 0 && pos.x > bounds.center.x - size)
					pos.x = bounds.center.x - size;
				if(placementRatio.x >= 1 && pos.x < bounds.center.x + size)
					pos.x = bounds.center.x + size;
				if(placementRatio.y <= 0 && pos.z > bounds.center.z - size)
					pos.z = bounds.center.z - size;
				if(placementRatio.y >= 1 && pos.z < bounds.center.z + size)
					pos.z = bounds.center.z + size;

				// An x ratio of exactly 2 moves the point a further padded size along x.
				if(placementRatio.x == 2)
					pos.x += size;

				offset = pos - parent.position;
				// The offset is turned about Y by the negative of the parent's z angle, so the
				// point follows the label's rotation.
				offset = fixRotation * offset;
				pos = parent.position + offset;

				handle.SetPos(pos);
			}
		}
	}
}
