/*
 * Describes one wall side as a dimension. Create writes a label entry into the sketch's dimension
 * group, placed at the side's midpoint in screen space and rotated to the side's direction. The
 * same class also serves rise and run labels, marked by isRiseOrRun and riseOrRun. It also serves
 * labels shown because of a neighbouring selected element.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D 
{
	public class WallsideMeasurable : WalkthroughMeasurable
	{
		public Camera camera;
		public bool isRiseOrRun;
		public RiseOrRun riseOrRun;
		private bool isSelected;
		public SketchStructure sketcher { get; private set; }
		public Wall wall { get; private set; }
		public WallSide wallSide { get; private set; }
		public bool isShownByParentElement { get; private set; }

		public WallsideMeasurable(WallSide wallSide, Wall wall, Camera camera, SketchStructure sketcher, bool isShownByParentElement = false, bool isRiseOrRun = false, RiseOrRun riseOrRun = RiseOrRun.Rise, bool isSelected = false)
		{
			this.sketcher = sketcher;
			this.camera = camera;
			this.wallSide = wallSide;
			this.isShownByParentElement = isShownByParentElement;
			this.wall = wall;
			this.isRiseOrRun = isRiseOrRun;
			this.riseOrRun = riseOrRun;
			this.isSelected = isSelected;
		}

		/// <summary>
		/// Returns the start-to-end vector without normalizing it, so its length is the side length
		/// and a zero vector marks a side of no length.
		/// </summary>
		public static Vector3 GetDirection(WallSide wallside)
		{
			return wallside.end - wallside.start;
		}

		public void Create()
		{
			// Curved sides get no straight label.
			if(this.wallSide.IsCurved())
				return;
			Vector3 sidePoint = this.wallSide.start;
			Vector3 sideEndPoint = this.wallSide.end;
			
			Vector3 direction = GetDirection(this.wallSide);
			float magnitude = direction.magnitude / 2f;
			direction.Normalize();
			Vector3 midPosition = (direction * magnitude) + sidePoint;
			// On a curved wall, the label moves to the arc midpoint of the first wall vector,
			// while the angle still follows the straight side.
			if (this.wall.IsCurved())
			{
				midPosition = this.wall.wallVecs[0].arcMidPt;
			}
			midPosition = this.camera.WorldToScreenPoint(midPosition);
			float angle = Utils.Angle(Vector3.right, direction);
			var dimensionState = DimensionState.NORMAL;
			// isSelected, fixed at construction, decides whether the entry uses the SELECTED
			// state.
			if (this.isSelected)
				dimensionState = DimensionState.SELECTED;
			this.sketcher.dimensionGroup.GenerateData().Initialize(midPosition, sidePoint, sideEndPoint, angle, this, camera, dimensionState);
		}

		/// <summary>
		/// Compares this side by reference with the side of each view's WallsideMeasurable. A view
		/// holding any other kind of measurable ends the search with false.
		/// </summary>
		public bool IsInListOfWallsides(List<MeasureView> selectedMeasurables)
		{
			foreach(var item in selectedMeasurables)
			{
				var wallsideMeasurable = item.measurable as WallsideMeasurable;
				if(wallsideMeasurable == null)
				{
					return false;
				}
				var side = wallsideMeasurable.wallSide;
				if(this.wallSide == side)
					return true;

			}
			return false;
		}

		public void Refresh()
		{
		}

		public void Destroy()
		{
		}
	}
}
