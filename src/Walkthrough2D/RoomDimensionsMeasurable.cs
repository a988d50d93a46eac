/*
 * Turns a room's vertical and horizontal line widgets into dimension metadata.
 * RoomDimensionsMeasurable builds one LineWidgetMeasurable for each widget that exists, so zero to
 * two. Each of those writes one SELECTED entry into the sketch's dimension group, labelled at the
 * widget's midpoint. Destroy and Refresh do nothing in both classes.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class RoomDimensionsMeasurable  : WalkthroughMeasurable
	{

		private SketchStructure _sketcher;
		private RoomDimensions _roomDimensions;
		private List<LineWidgetMeasurable> _measurables;

		public RoomDimensionsMeasurable(
			SketchStructure sketcher,
			RoomDimensions roomDimensions
			)
		{
			_sketcher = sketcher;
			_roomDimensions = roomDimensions;
		}


		public void Create()
		{
			// The list is rebuilt on each Create, so widgets added or removed since the last call
			// are picked up.
			_measurables = GetLineWidgetMesurables();
			foreach (LineWidgetMeasurable measurable in _measurables)
			{
				measurable.Create();
			}
		}

		public void Destroy()
		{
		}

		public void Refresh()
		{
		}

		private List<LineWidgetMeasurable> GetLineWidgetMesurables() 
		{
			List<LineWidgetMeasurable> list = new List<LineWidgetMeasurable>();
			if (_roomDimensions.verticalLineWidget != null) 
			{
				list.Add(new LineWidgetMeasurable(_sketcher, _roomDimensions, _roomDimensions.verticalLineWidget));
			}
			if (_roomDimensions.horizontalLineWidget != null) 
			{
				list.Add(new LineWidgetMeasurable(_sketcher, _roomDimensions, _roomDimensions.horizontalLineWidget));
			}
			return list;
		}
	}

	public class LineWidgetMeasurable : WalkthroughMeasurable
	{
		public SketchStructure sketcher;

		private LineWidget _lineWidget;
		private RoomDimensions _roomDim;

		public LineWidget lineWidget
		{
			get { return _lineWidget; }
		}

		public RoomDimensions roomDim 
		{
			get { return _roomDim; }
		}

		public LineWidgetMeasurable(
			SketchStructure sketcher,
			RoomDimensions roomDim,
			LineWidget lineWidget
			)
		{
			this.sketcher = sketcher;
			_roomDim = roomDim;
			_lineWidget = lineWidget;
		}

		public void Create()
		{
			var dimensionGroup = sketcher.dimensionGroup;
			Camera camera = sketcher.camera.unityCamera;
			Vector3 p1 = _lineWidget.startPt;
			Vector3 p2 = _lineWidget.endPt;
			// For example, points (0,0,0) and (4,0,2) give a midpoint of (2,0,1).
			Vector3 midPoint = (p1 + p2)/2;
			// Only a direction exactly equal to Vector3.right gives 0 degrees; every other
			// direction is labelled at 90.
			float angle = _lineWidget.direction == Vector3.right ? 0 : 90;

			dimensionGroup.GenerateData().Initialize(
				camera.WorldToScreenPoint(midPoint),
				p1,
				p2,
				angle,
				this,
				camera,
				DimensionState.SELECTED); 
		}

		public void Refresh()
		{
		}

		public void Destroy()
		{
		}
    }
}
