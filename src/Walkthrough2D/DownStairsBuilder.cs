/*
 * Draws the 2D plan symbol for a stairway opening in a room's floor: the outline of the hole, the
 * steps seen through it, a direction arrow and a "DOWN" label. Create parents the view under the
 * given transform and then calls Refresh. Refresh recomputes the hole outline and draws every line
 * with the zooming camera temporarily set as the Vectrosity 3D camera. Lines are kept in a
 * dictionary by name, so each refresh updates the same VectorLine objects. Destroy releases those
 * lines, the view and the element's 2D flag.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

namespace Walkthrough2D
{
	public class DownStairsBuilder : ViewCreator, ViewDestroyer, ViewRefresher
	{
		public W2DStructure structure;
		private static readonly Color LINE_COLOR = new Color(0.85f, 0.85f, 0.85f);
		private const float LINE_WIDTH = 1f;

		public Dictionary<string, VectorLine> vectorLines { get; private set; }
		private Transform holder;
		private Transform parent;
		/// <summary>
		/// Room whose floorHoles list holds the hole entry matched to downStair by reference.
		/// </summary>
		private ArchRoom affectedRoom;
		private Stairs downStair;
		private Vector3[] holeArray;
		private List<Vector3> stairPts;
		private StairsDirectionText stairsText;
		private List<Vector3> maxZOutline, minZOutline;
		private MmCamera zoomingCamera;
		private SceneElement element;

		public GameObject createdView { get; private set; }

		internal DownStairsBuilder(Transform _parent, DownStairHoles stairHole, MmCamera _zoomingCamera)
		{
			affectedRoom = stairHole.archRoom;
			downStair = stairHole.stairs;
			parent = _parent;
			zoomingCamera = _zoomingCamera;
			element = downStair.element;
			vectorLines = new Dictionary<string, VectorLine>();
			createdView = new GameObject("DownStairs");
		}

		public void Create()
		{
			var go = createdView;
			holder = go.transform;
			W2DUtils.SetParentAndFollow(go.transform, parent);
			go.transform.localPosition = Vector3.zero;
			// Lifts the view 0.1 units along its own up axis.
			go.transform.Translate(Vector3.up * 0.1f);
			stairsText = new StairsDirectionText();
			element.SetHas2D(true);
			Refresh();
		}

		public Mesh GenerateCeilingHole()
		{
			// The outline is copied before it is reversed, so the stored hole keeps its order and
			// only the copy's reversed winding goes to CreatePolygon.
			var pts = new List<Vector3>(affectedRoom.floorHoles.Find(x => x.stairs == downStair).holes);
			pts.Reverse();
			return Utils.CreatePolygon(pts.ToArray());
		}

		public void Refresh()
		{
			ComputeOutline();
			// Saves the global Vectrosity 3D camera so it can be restored once drawing with the
			// zooming camera is done.
			var g = VectorLine.Camera3D;
			VectorLine.SetCamera3D(zoomingCamera.unityCamera);
			GenerateLine(downStair.name, stairPts, LineType.Continuous);
			GenerateArrowDirection(createdView, downStair.name);
			VectorLine.SetCamera3D(g);
		}

		void ComputeOutline()
		{
			var stairHoles = affectedRoom.floorHoles.Find(x => x.stairs == downStair);
			if (stairHoles == null) return;

			var srcOutline = stairHoles.holes;
			holeArray = new Vector3[srcOutline.Length];
			// Each outline point gets the parent's world height as y, so the outline lies flat at
			// that level whatever the source heights are.
			var yOffset = parent.position.y;
			for (var i = 0; i < holeArray.Length; ++i)
			{
				holeArray[i] = srcOutline[i];
				holeArray[i].y = yOffset;
			}

			stairPts = new List<Vector3>(holeArray);
			// Repeats the first point at the end so the continuous line closes; for example, 4
			// corners give 5 points.
			stairPts.Add(stairPts[0]);
		}

		void GenerateArrowDirection(GameObject go, string stairName)
		{
			var halfSize = holeArray.Length / 2;
			var sIndex = 0;
			var eIndex = holeArray.Length - 1;
			// The first and last hole points form an edge that is drawn as its own line, and their
			// distance is the width given to the label box.
			GenerateLine(stairName + "pts", new List<Vector3>() { holeArray[sIndex], holeArray[eIndex] }, LineType.Continuous);
			var thickness = Vector3.Distance(holeArray[0], holeArray[eIndex]);
			GenerateStepsAndArrow(go, thickness, halfSize);

			var xVec = holeArray[sIndex] - holeArray[eIndex];
			var startCenter = (holeArray[sIndex] + holeArray[eIndex]) / 2f;
			// The midpoint of the next pair inward (points 1 and Length-2) sets the direction the
			// label is pushed away from.
			var nextCenter = (holeArray[sIndex + 1] + holeArray[eIndex - 1]) / 2f;
			var topSocket = downStair.GetTopSocket();

			// The label is built only for non-joiner stairs that have a top socket, and it is
			// hidden while that socket is connected.
			if (!downStair.IsJoiner() && topSocket != null)
			{
				var isConnected = topSocket.IsConnected();
				stairsText.SetRenderingData(go, go.transform.TransformPoint(startCenter), go.transform.TransformPoint(nextCenter), thickness, xVec, "DOWN", LINE_COLOR);
				stairsText.Refresh();
				stairsText.createdView.SetActive(!isConnected);
			}
		}

		void SetOutlines()
		{
			maxZOutline = new List<Vector3>();
			minZOutline = new List<Vector3>();

			var zOffset = downStair.GetObjectInfo().dimensions.z / 2f;
			var localTransform = downStair.transform;
			var holeStartRatio = downStair.holeStartRatio;
			var holeEndRatio = downStair.holeEndRatio;
			var visibleStepCount = downStair.visibleStepCountOnHole;
			// Samples visibleStepCount+1 ratios between holeStartRatio and holeEndRatio, each on
			// both sides at -z/2 and +z/2 and moved to world space. For example, 4 steps from 0.5
			// to 1.0 give 0.5, 0.625, 0.75, 0.875 and 1.0.
			for (var i = 0; i <= visibleStepCount; ++i)
			{
				var t = i / (float)visibleStepCount;
				var curveRatio = Mathf.Lerp(holeStartRatio, holeEndRatio, t);
				var srcPt = downStair.curve.GetPtAtRatio(curveRatio, -zOffset, true);
				minZOutline.Add(localTransform.TransformPoint(srcPt));
				srcPt = downStair.curve.GetPtAtRatio(curveRatio, zOffset, true);
				maxZOutline.Add(localTransform.TransformPoint(srcPt));
			}
		}

		void GenerateStepsAndArrow(GameObject go, float thickness, int halfSize)
		{
			SetOutlines();
			int size = minZOutline.Count;
			var root = downStair.transform;
			var points = new List<Vector3>();

			var last = (minZOutline[0] + maxZOutline[0]) / 2;
			for (var i = 0; i < size; ++i)
			{
				// Interior samples get a cross segment for a step edge; the first and last samples
				// are left out here.
				if (i > 0 && i < size - 1)
				{
					points.Add(minZOutline[i]);
					points.Add(maxZOutline[i]);
				}

				var mid = (minZOutline[i] + maxZOutline[i]) / 2;
				// Each sample also adds a segment from the previous midpoint, so the first of
				// these has zero length.
				points.Add(last);
				points.Add(mid);
				last = mid;
			}

			var startCenter = (minZOutline[0] + maxZOutline[0]) / 2;
			var centerToEndDir = ((minZOutline[1] + maxZOutline[1]) / 2 - startCenter).normalized;
			var endPt = startCenter + (centerToEndDir * .2f);
			// This vector is perpendicular to the walking direction in the XZ plane. Both barbs
			// run from startCenter to points 0.2 along the direction and 0.1 to either side, so
			// the arrow tip sits at the first sample.
			var kDirection = new Vector3(-centerToEndDir.z, 0f, centerToEndDir.x);
			points.Add(startCenter);
			points.Add(endPt + kDirection * 0.1f);
			points.Add(startCenter);
			points.Add(endPt + (kDirection * -0.1f));
			GenerateLine("DownSteps", points, LineType.Discrete);
		}

		VectorLine GenerateLine(string name, List<Vector3> linePts, LineType type)
		{
			linePts.BatchSetY(3f);

			VectorLine line;
			// A line with the same name is reused, so repeated refreshes replace its points
			// instead of adding new lines.
			if (!vectorLines.TryGetValue(name, out line))
			{
				line = new VectorLine(name, linePts, LINE_WIDTH);
				vectorLines.Add(name, line);
			}
			else
			{
				line.points3 = linePts;
			}

			line.texture = Resources.Load<Texture2D>("Minimap/ThinLine_white");
			line.color = LINE_COLOR;
			line.lineType = type;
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
			// The dictionary values are copied into a list before being handed to Vectrosity for
			// destruction.
			VectorLine.Destroy(new List<VectorLine>(vectorLines.Values));
			Utils.DestroyChildren(createdView);
			Utils.DestroyObject(createdView);
			element.SetHas2D(false);
		}
	}
}
