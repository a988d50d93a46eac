/*
 * Produces the dimension metadata and help lines for one wall. It keeps a list of
 * WallsideMeasurable objects, one for each non-cap side with nonzero length. That list is rebuilt
 * from the wall on construction, on Create and on every GetWallSideMeasurables call. Create writes
 * each side's label into the sketch's dimension group, and CreateSelected does the same in
 * SELECTED state. Diagonal straight walls also get rise and run labels, and curved walls get arc
 * height and chord labels. Each of these comes with a help line that is tracked so the next
 * rebuild can remove it.
 */
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class WallMeasurable : WalkthroughMeasurable
	{
		private W2DStructure structure;
		private List<WallsideMeasurable> sideMeasurables;
		/// <summary>
		/// Read while side measurables are built, and set to true only during CreateSelected.
		/// </summary>
		private bool isSelected;
		private bool isArchHeight;
		
		Color lineColor = UITheme.help_lines.color;
		float lineYOffset = 1f;

		public WallReference wallRef { get; private set; }
		public Wall wall { get { return wallRef.wall; } }
		public SketchStructure sketcher { get; private set; }
		private Camera camera { get { return structure.camera.unityCamera; } }

		public WallMeasurable(WallReference wallRef, W2DStructure structure)
		{
			this.structure = structure;
			this.wallRef = wallRef;
			this.sketcher = structure as SketchStructure;
			this.sideMeasurables = new List<WallsideMeasurable>();
			this.RefreshWallSideMeasurables();
		}

		public void Create()
		{
			this.RefreshWallSideMeasurables();
			foreach(var item in this.sideMeasurables)
			{
				item.Create();
			}
		}

		public void CreateSelected()
		{
			// The flag must be set before Create because Create rebuilds the side list and each
			// new WallsideMeasurable takes the flag's value when it is constructed. Resetting it
			// afterwards makes later rebuilds use the normal state.
			isSelected = true;
			this.Create();
			isSelected = false;
		}

		private void TrackLine(VectorLine line)
		{
			// Registering the line with the destroyer on measurementHolder lets
			// DestroyAllDimension take it out of the help-line pool and destroy it on the next
			// rebuild.
			MeasurementDestroyer.GetOrAdd(sketcher.measurementHolder).AddLine(line);
		}
		
		void RefreshWallSideMeasurables()
		{
			this.sideMeasurables.Clear();
			// A failure while walking the sides is logged and not rethrown, leaving whatever sides
			// were added before it.
			try
			{
				this.wall.ForEachWallSide(this.AddSideMeasurable);
			}
			catch (System.Exception e)
			{
				Debug.LogError("Catched an exception on Refreshing wallside measurables: " + e);
			}
		}

        bool IsValidSideMeasureable(WallSide wallside)
        {
            var dir = WallsideMeasurable.GetDirection(wallside);
            // Caps and zero-length sides get no label.
            return !wallside.isCap && dir != Vector3.zero;
        }

		void AddOnlyOneSideMeasurable()
		{
			var side = this.wall.firstSide;
			this.AddSideMeasurable(side);
		}

		void AddSideMeasurable(WallSide wallside)
		{
			if (IsValidSideMeasureable(wallside))
			{
				var wallSideMeasurable = new WallsideMeasurable(wallside, wall, camera, this.structure as SketchStructure, isSelected: isSelected);
				this.sideMeasurables.Add(wallSideMeasurable);
			}
		}

		public List<WallsideMeasurable> GetWallSideMeasurables()
		{
			this.RefreshWallSideMeasurables();
			return this.sideMeasurables;
		}

		public List<WallSide> GetWallSides()
		{
			var result = new List<WallSide>();
			foreach(var item in this.GetWallSideMeasurables())
			{
				result.Add(item.wallSide);
			}
			return result;
		}

		public void ShowRiseAndRunMeasurements()
		{
			// Runs only for diagonal walls that are not curved, and only while no wall is being
			// drawn.
			if(this.wallRef.IsDiagonal() && this.sketcher.createWallState.IsEmpty() && !this.wall.IsCurved())
			{
				WallSide side = null;
				while ((side = this.wall.ForEachWallSide(side)) != null)
				{
					if(side.isCap == false)
					{
						var startCorner = side.start;
						var endCorner = side.end;

						List<Vector3> points = new List<Vector3>();

						Vector3 cornerMid;
						RiseOrRun RiseOrRunStart, RiseOrRunEnd;
						float angle;

						// The corner is chosen so both legs run along the axes. When x and z
						// change in the same direction, the corner is (end.x, start.z) and the run
						// leg comes first at 0 degrees; otherwise the corner is (start.x, end.z)
						// and the rise leg comes first at 90. For example, start (0,0,0) and end
						// (3,0,4) give corner (3,0,0), a run of 3, then a rise of 4.
						if((endCorner.x > startCorner.x) == (endCorner.z > startCorner.z)) {
							cornerMid = new Vector3(endCorner.x, startCorner.y, startCorner.z); // Right angle side is towards left
							RiseOrRunStart = RiseOrRun.Run;
							RiseOrRunEnd = RiseOrRun.Rise;
							angle = 0;
						} else {
							cornerMid = new Vector3(startCorner.x, endCorner.y, endCorner.z);
							RiseOrRunStart = RiseOrRun.Rise;
							RiseOrRunEnd = RiseOrRun.Run;
							angle = 90;
						}


						Vector3 p;
						//point 0
						p = startCorner;
						points.Add(p);
						//point 1
						p = cornerMid;
						points.Add(p);					
						//point 2
						p = cornerMid;
						points.Add(p);
						//point 3
						p = endCorner;
						points.Add(p);

						DimensionGroup dimensionGroup = this.sketcher.dimensionGroup;
						// Each leg gets its own label at its midpoint; the second label's angle is
						// 90 minus the first, so the pair is 0 and 90 either way.
						dimensionGroup.GenerateData().Initialize(camera.WorldToScreenPoint((startCorner + cornerMid) / 2), startCorner, cornerMid, angle, new WallsideMeasurable(side, wall: wall, camera: camera, this.sketcher, false, true, RiseOrRunStart), camera, DimensionState.NORMAL);
						dimensionGroup.GenerateData().Initialize(camera.WorldToScreenPoint((cornerMid + endCorner) / 2), cornerMid, endCorner, 90-angle, new WallsideMeasurable(side, wall: wall, camera: camera, this.sketcher, false, true, RiseOrRunEnd), camera, DimensionState.NORMAL);

						// The help line is lifted to the storey's ceiling height plus lineYOffset.
						float height = wallRef.wall.storey.ceilingHeight + lineYOffset;
						VectorLine line = new VectorLine("RiseRunMeasure", points, HelpLinesPool.refWidth);
						line.Draw3D();
						line.rectTransform.position = new Vector3(0, height, 0);
						line.layer = LayerMask.NameToLayer("Sketch");
						line.color = lineColor;
						this.TrackLine(line);
					
						sketcher.helpLinesPool.AddLine(line);
						sketcher.isHelpLinesDirty = true;
					}
				}
			}
		}

		public void ShowCurveMeasurments(){
			if (this.wall.IsCurved()) 
			{
				// Walls are skipped when their first side measurable is a rise or run label or
				// when either wall vector has no side. This line reads sideMeasurables[0], so the
				// list must hold at least one entry.
				if (this.sideMeasurables[0].isRiseOrRun || this.wall.wallVecs[0].wallSide == null || this.wall.wallVecs[1].wallSide == null) {
					return;
				}

				var hOffset = .3f;
				// Clockwise curves are measured on the first wall vector's side, and all others on
				// the second.
				var curvedSide = (this.wall.IsCurvedClockwise()) ? this.wall.wallVecs[0].wallSide : this.wall.wallVecs[1].wallSide;
				float radius = curvedSide.GetArcHeight();
				var startCorner = curvedSide.start;
				var endCorner = curvedSide.end;
				var dir = curvedSide.dir;
				var normal = Utils.CounterClock90(dir);

				var p0 = (startCorner + endCorner) / 2;
				// The arc top lies one arc height from the chord midpoint, along the
				// counter-clockwise normal of the side direction.
				var arcTop = p0 + (normal * radius);
				var points = new List<Vector3>();

				points.Add(arcTop);

				// The help line leaves the arc top along the side direction by 1.2 times half the
				// wall length; a wall of length 10 puts it 6 units out. It then steps back along
				// the normal in two halves of the arc height, so the arc height label sits halfway
				// down.
				var offsetMid = (this.wall.Length() / 2)*1.2f;
				Vector3 p = arcTop + (dir * offsetMid);

				points.Add(p + (dir * hOffset));
				points.Add(p + (normal * hOffset));

				p -= normal * (radius / 2);
				
				float angle = Utils.Angle(Vector3.right, dir);
				DimensionGroup dimensionGroup = sketcher.dimensionGroup;
				// Two entries are written: the arc height from the chord midpoint to the arc top,
				// turned 90 degrees from the chord, and the chord from start to end corner,
				// labelled at the chord midpoint.
				dimensionGroup.GenerateData().Initialize(camera.WorldToScreenPoint(p), p0, arcTop, angle + 90, new CurveMeasurable(this, curvedSide, true), camera, DimensionState.NORMAL);
				dimensionGroup.GenerateData().Initialize(camera.WorldToScreenPoint(p0), startCorner, endCorner, angle, new CurveMeasurable(this, curvedSide, false), camera, DimensionState.NORMAL);

				p -= normal * (radius / 2);

				points.Add(p - (normal * hOffset));
				points.Add(p + (dir * hOffset));
				points.Add(startCorner - (dir * hOffset));

				VectorLine line = new VectorLine("CurveLineMeasurements", points, HelpLinesPool.refWidth);
				line.layer = LayerMask.NameToLayer("Sketch");
				line.color = lineColor;
				line.Draw3D();
				// Unlike the rise and run line, this line sits at lineYOffset rather than above
				// the ceiling height.
				line.rectTransform.position = new Vector3(0, lineYOffset, 0);
				this.TrackLine(line);			

				sketcher.helpLinesPool.AddLine(line);
				sketcher.isHelpLinesDirty = true;
			}
		}

		public void Refresh()
		{
		}

		public void Destroy()
		{
		}
	}
}
