/*
 * Draws the 2D plan symbol for a solid stairway: its two side edges, a line across each step, an
 * arrow along the path and an "UP" label. Refresh rebuilds both side outlines from the stair curve
 * at the parent's height. It then picks a colour whose alpha follows the stair's on-screen size
 * and draws all lines through the zooming camera before restoring the previous one.
 * GenerateFloorHole uses the same outlines, so its result reflects the last Refresh. Lines are
 * reused by name, and Destroy releases them, the view and the element's 2D flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
	public class UpStairsBuilder : ViewCreator, ViewDestroyer, ViewRefresher
	{
		public W2DStructure structure;

		public Dictionary<string, VectorLine> lines { get; private set; }
		private Stairs stairs;
		private Transform parent;
		/// <summary>
		/// Half-extents of the stair's local box; max.x also serves as the label width.
		/// </summary>
		private Vector3 min, max;
		private List<Vector3> maxZOutline, minZOutline;
		private StairsDirectionText stairsText;
		private MmCamera zoomingCamera;
		private Transform holder;
		private Color appliedColor;
		private SceneElement element;

		public GameObject createdView { get; private set; }

		internal UpStairsBuilder(Stairs _stairs, Transform _parent, MmCamera _zoomingCamera)
		{
			stairs = _stairs;
			parent = _parent;
			zoomingCamera = _zoomingCamera;
			element = stairs.element;
			lines = new Dictionary<string, VectorLine>();
			maxZOutline = new List<Vector3>();
			minZOutline = new List<Vector3>();
			createdView = new GameObject("StairsHolder");
		}

		public Mesh GenerateFloorHole()
		{
			Vector3[] pts = GeneratePolygonPoints();
			PolyMesh poly = new PolyMesh(null, -1);
			poly.AddPolygon(pts, null);
			return poly.Triangulate(new Mesh());
		}

		/// <summary>
		/// Walks the min-side outline backwards and then the max side forwards, making one loop
		/// around the footprint. For example, a0..a3 and b0..b3 give a3, a2, a1, a0, b0, b1, b2,
		/// b3.
		/// </summary>
		Vector3[] GeneratePolygonPoints()
		{
			var pts = new List<Vector3>();
			pts.AddRange(minZOutline);
			pts.Reverse();
			pts.AddRange(maxZOutline);
			return pts.ToArray();
		}

		public void Create()
		{
			if (parent == null) throw new System.Exception("Invalid Parent of Stairs!");
			if (stairs == null) throw new System.Exception("Invalid stairs reference");
			var go = createdView;
			holder = go.transform;
			go.transform.position = stairs.transform.position;
			// Both lists stay empty until Refresh fills them, so at this point they are equal.
			if (minZOutline.Count != maxZOutline.Count) throw new System.Exception("Invalid Outline Count");
			W2DUtils.SetParentAndFollow(go.transform, parent);
			go.transform.Translate(Vector3.up * 0.1f);
			stairsText = new StairsDirectionText();
			element.SetHas2D(true);
			Refresh();
		}

		public void Refresh()
		{
			PrepareData();

			var g = VectorLine.Camera3D;
			VectorLine.SetCamera3D(zoomingCamera.unityCamera);
			GenerateOutVectorLine(minZOutline, maxZOutline);
			GenerateStepsLine(minZOutline, maxZOutline);
			GenerateArrowLine(minZOutline, maxZOutline);
			VectorLine.SetCamera3D(g);

			// Midpoints of the first two outline samples give the label anchor and its push
			// direction; the label is hidden while the snap shape's left region is connected.
			var left = (minZOutline[0] + maxZOutline[0]) / 2;
			var right = (minZOutline[1] + maxZOutline[1]) / 2;
			var xVec = minZOutline[0] - maxZOutline[0];

			var leftTopSnaps = stairs.GetSnapShape();

			if (leftTopSnaps != null)
			{
				var isLeftConnected = leftTopSnaps.GetLeftRegion().IsConnected();
				if (!stairs.IsJoiner())
				{					
					stairsText.SetRenderingData(createdView, createdView.transform.TransformPoint(left), createdView.transform.TransformPoint(right), max.x, xVec, "UP", appliedColor);
					stairsText.Refresh();
					stairsText.createdView.SetActive(!isLeftConnected);
				}				
			}
		}

		private void PrepareData()
		{
			var dimensions = stairs.GetObjectInfo().dimensions;
			min = new Vector3(-dimensions.x / 2, 0, -dimensions.z / 2);
			max = new Vector3(dimensions.x / 2, dimensions.y, dimensions.z / 2);
			FillOutline(minZOutline, min.z, stairs, parent.position.y);
			FillOutline(maxZOutline, max.z, stairs, parent.position.y);
			var majorAxis = Utils.GetMajorAxis(dimensions);
			// Alpha follows the stair's largest dimension.
			appliedColor = ComputeColorAlpha(Color.black, dimensions[majorAxis]);
		}

		public static void FillOutline(List<Vector3> outline, float offset, Stairs stairs, float yOffset)
		{
			outline.Clear();

			var stepCount = stairs.stepCount;
			var localTransform = stairs.transform;
			// Produces stepCount+1 points: the curve start, then the end of each step; for
			// example, stepCount 3 gives ratios 0, 1/3, 2/3 and 1. Each point is offset sideways,
			// moved to world space and flattened to yOffset.
			for (var i = 0; i < stepCount; ++i)
			{
				var startRatio = i / (float)stepCount;
				var endRatio = (i + 1) / (float)stepCount;

				if (i == 0)
				{
					var srcPt = stairs.curve.GetPtAtRatio(startRatio, offset, true);
					srcPt = localTransform.TransformPoint(srcPt);
					srcPt.y = yOffset;
					outline.Add(srcPt);
				}

				var loopSrcPt = stairs.curve.GetPtAtRatio(endRatio, offset, true);
				loopSrcPt = localTransform.TransformPoint(loopSrcPt);
				loopSrcPt.y = yOffset;
				outline.Add(loopSrcPt);
			}
		}

		Color ComputeColorAlpha(Color? appliedColor, float? bestSize)
		{
			// The size in camera centimetres, capped at 1, becomes the alpha; for example, 0.4
			// gives 0.4 and 2.5 gives 1. Negative values end as 0 because Lerp clamps t.
			var f = ScalarConversion.UnityDistanceToCentimeter(zoomingCamera, bestSize.Value);
			f = Mathf.Min(f, 1f);
			var t = Mathf.Lerp(0f, 1f, f);
			var c = appliedColor.Value;
			c.a = t;
			return c;
		}

		void GenerateStepsLine(List<Vector3> min, List<Vector3> max)
		{
			List<Vector3> points = new List<Vector3>(); int size = min.Count;
			// One segment crosses at every outline point, including both ends.
			for (int i = 0; i < size; i++)
			{
				points.Add(min[i]);
				points.Add(max[i]);
			}
			GenerateLine("StepLine", points, LineType.Discrete);
		}

		void GenerateOutVectorLine(List<Vector3> min, List<Vector3> max)
		{
			List<Vector3> points = new List<Vector3>();
			int size1 = min.Count - 1, size2 = max.Count - 1;
			// Consecutive points on each side become separate segments of the discrete line.
			for (int i = 0; i < size1; i++)
			{
				points.Add(min[i]);
				points.Add(min[i + 1]);
			}
			for (int i = 0; i < size2; i++)
			{
				points.Add(max[i]);
				points.Add(max[i + 1]);
			}
			GenerateLine("StairsLine", points, LineType.Discrete);
		}

		void GenerateArrowLine(List<Vector3> min, List<Vector3> max)
		{
			List<Vector3> points = new List<Vector3>();
			int size2 = min.Count;
			var last = Vector3.Lerp(min[0], max[0], .5f);
			for (var i = 0; i < size2 - 1; ++i)
			{
				points.Add(last);
				var next = i + 1;
				var mid = (min[next] + max[next]) * 0.5f;
				points.Add(last = mid);
			}
			// v0 points from the final midpoint back to the one before it. The barbs sit 0.2 back
			// and 0.1 to each side, so the arrow tip is at the top end; this needs at least two
			// outline points.
			var sz = size2 - 2;
			var v0 = (Vector3.Lerp(min[sz], max[sz], .5f) - last).normalized;
			var center = last + v0 * 0.2f;
			var kVector = new Vector3(-v0.z, 0, v0.x);
			points.Add(last);
			points.Add(center + kVector * 0.1f);
			points.Add(last);
			points.Add(center + kVector * -0.1f);
			GenerateLine("ArrowLine", points, LineType.Discrete);
		}

		VectorLine GenerateLine(string name, List<Vector3> linePts, LineType type)
		{
			linePts.BatchSetY(3f);
			const float LINE_WIDTH = 1f;
			VectorLine line;
			// A line with the same name is reused, so a refresh updates its points and colour in
			// place.
			if (!this.lines.TryGetValue(name, out line))
			{
				line = new VectorLine(name, linePts, LINE_WIDTH);
				this.lines.Add(name, line);
			}
			else
			{
				line.points3 = linePts;
			}
			line.texture = Resources.Load<Texture2D>("Minimap/ThinLine_white");
			line.SetColor(appliedColor);
			line.lineType = type;
			line.joins = Joins.Weld;
			line.SetWidth(LINE_WIDTH);
			line.layer = parent.gameObject.layer;
			line.Draw3D();
			if (structure != null)
			{
				structure.ParentToGlobalHolder(line.rectTransform);
			}
			return line;
		}

		public void Destroy()
		{
			VectorLine.Destroy(new List<VectorLine>(lines.Values));
			Utils.DestroyObject(createdView, true);
			element.SetHas2D(false);
		}
	}
}
