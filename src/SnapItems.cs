/*
 * Gathers candidate snap lines for an editing gesture, scores each by quality and picks the best.
 * Callers add lines with AddLine, directly or from a point's distance to a line, then FindSnapLine
 * or FindSnapPoint choose the top line, work out its tick distances and mark it with the isSnapped
 * sentinel; Draw renders every line through a line pool. State lives in the static self made by
 * GlobalInit, and Clear resets it between gestures.
 */
using System.Collections.Generic;
using UnityEngine;

public class SnapItems {

	const float			unsnappedRefWidth = 1;
	const float			snappedWidthScale = 1;
	public const float	gettingCloseFactor = 3.0f;
	public const float	snapLineReach = 50.0f;
	/// <summary>
	/// Sentinel quality marking the chosen line; also stands for "no neighboring tick" in tick
	/// distances.
	/// </summary>
	public const float	isSnapped = float.MaxValue;
	public static bool	enabled = true;
	public static float	yOffset = 0.0f;

	List<SnapLine>		snapLines;
	List<SnapPoint>		snapPoints;
	public static SnapItems	self;
	
	public static void GlobalInit(){
		self = new SnapItems();
	}

	float		refLineWidth = Walkthrough2D.Sketch.HelpLinesPool.refWidth;
	public Color		unsnappedColor = UITheme.help_lines.color;
	public Color		snappedColor = UITheme.element_selected.color;
	LinePool			linePool=new LinePool();
	LinePool			openingLinePool=new LinePool();


	public SnapItems(){
		snapLines = new List<SnapLine>();
		snapPoints = new List<SnapPoint>();
	}

	public static void Clear(){
		self.snapLines.Clear();
		self.snapPoints.Clear();
		self.linePool.Clear();
			
		yOffset = 0.0f;
	}

	public static void AddLine(SnapLineType type, Vector3 pt, Vector3 dir, float quality, 
		bool addTicks=false, Vector3 tickPt=default(Vector3)){
		if (!enabled)
			return;
		// Lines with no quality are dropped; a line matching an existing one only adds its tick
		// point there.
		if (quality <= 0)
			return;
		if (self.FindLine(pt, dir, addTicks, tickPt) != null)
			return;
		self.snapLines.Add( new SnapLine(type, pt, dir, quality, addTicks, tickPt));
	}

	public static bool AddLine(SnapLineType type, Vector3 origPt, Vector3 linePt, Vector3 lineDir, 
		float snapSoonDist, float snapDist, bool addTicks=false){
		if (!enabled)
			return false;
		Vector3	lineNormal = Utils.Clock90(lineDir);
		// Signed distance from the point to the line along its clockwise normal. For example, a
		// point 3 units off gives distSigned 3, and subtracting 3 times the normal moves the point
		// onto the line.
		float distSigned = Vector3.Dot(origPt-linePt, lineNormal);
		float	dist = Mathf.Abs(distSigned);
		if (dist >= snapSoonDist)
			return false;

		float	quality = Utils.Ratio(dist, snapSoonDist, snapDist);
		Vector3	pt = origPt - lineNormal * distSigned;			// this point is on the snap line
		AddLine(type, pt, lineDir, quality, addTicks, linePt);
		return true;
	}

	public SnapLine FindLine(Vector3 pt, Vector3 dir, bool addTicks=false, Vector3 tickPt=default(Vector3)){
		for (int i=0; i<snapLines.Count; i++) {
			if (snapLines[i].Matches(pt, dir)) {
				if (addTicks)
					snapLines[i].AddPoint(tickPt);
				return snapLines[i];
			}
		}
		return null;
	}

	public static SnapLine FindSnapLine(){
		SnapLine		closest = null;
		float			maxQuality = 0;
		// Strictly greater means the first of equally scored lines wins.
		for (int i=0; i<self.snapLines.Count; i++) {
			SnapLine		line = self.snapLines[i];
			if (line.quality>maxQuality) {
				closest = line;
				maxQuality = closest.quality;
			}
			if (line.points != null && line.points.Count > 1) {
				// Ticks are ordered by their projection on the line direction so gaps between
				// neighbors can be measured.
				line.points.Sort((Vector3 a, Vector3 b)=>{return Vector3.Dot(a, line.dir).CompareTo(Vector3.Dot(b, line.dir));});
				// remove any duplicates because unequal points here cause errors
				for (int j=line.points.Count-1; j>=1; j--) {
					if (Utils.AlmostEqual(Vector3.Dot(line.points[j], line.dir), Vector3.Dot(line.points[j-1], line.dir), 0.001f))
						line.points.RemoveAt(j);
				}
				
				// find wall before on this line
				float		pDist = Vector3.Dot(line.pt, line.dir);
				// ti ends as the index of the last tick before the line point, or -1 if none.
				// Example: ticks at 0, 2, 5, 6 and point at 3 give ti 1, before 2, after 6-5=1, so
				// tickDist becomes -1.
				int			ti = 0;
				for ( ; ti<line.points.Count && pDist>Vector3.Dot(line.points[ti], line.dir); ti++) {
				}

				ti--;	// back up to werever intersects this segment
				line.tickIndex = ti;
				float	before = isSnapped;
				if (ti >= 1)
					before = Vector3.Dot(line.points[ti]-line.points[ti-1], line.dir);
				float	after = isSnapped;
				if (ti < line.points.Count-2)
					after = Vector3.Dot(line.points[ti+2]-line.points[ti+1], line.dir);
				line.tickDist = before;
				if (after<before)
					line.tickDist = -after;		// indicates that pt is after the next tick
			}
		}

		// Lines scoring below 1 never snap; their tick data is still updated above.
		if (closest == null || maxQuality < unsnappedRefWidth)
			return null;

		// only the found snapLine is drawn as snapped
		closest.quality = isSnapped;

		return closest;
	}

	public static bool FindSnapPoint(out Vector3 snapPt, Vector3 origPt, float snapDist, bool allowDoubleSnap = false){
		snapPt = Vector3.zero;
		SnapLine		snapLine = FindSnapLine();
		if (snapLine == null)
			return false;

		snapLine.SnapToTick(origPt, snapDist);
		// The point is read after SnapToTick, so any tick adjustment it makes is included.
		snapPt = snapLine.pt;

		if (allowDoubleSnap) {
			// Double snapping moves the point to the nearest crossing with another snapped-quality
			// line within snapDist.
			FindSnapAlongLine(out snapPt, snapPt, snapLine.pt, snapLine.dir, snapDist);
		}

		return true;
	}

	public static bool FindSnapAlongLine(out Vector3 snapPt, Vector3 origPt, Vector3 linePt, Vector3 lineDir, float snapDist){
		snapPt = origPt;
		SnapLine		snapLine = null;

		// Squared distances avoid a square root; only crossings closer than snapDist qualify.
		float	minDist = snapDist * snapDist;
		for (int i = 0; i < self.snapLines.Count; i++) {
			SnapLine	line = self.snapLines [i];
			if (line.quality < unsnappedRefWidth)
				continue;

			Vector3	pt;
			if (Utils.IsectRaysXZ (out pt, line.pt, line.dir, linePt, lineDir, 0.001f)) {
				float sqrDist = (pt - origPt).sqrMagnitude;
				if (sqrDist < minDist) {
					snapPt = pt;
					snapLine = line;
					minDist = sqrDist;
				}
			}
		}
		if (snapLine == null)
			return false;

		snapLine.quality = isSnapped;
		return true;
	}

	public void Draw(Storey storey){
		float	width = refLineWidth;

		int layer;
		// Sketch layer in 2D mode, Architectural otherwise.
		if (CameraController.self.is2DMode)
			layer = LayerMask.NameToLayer ("Sketch");
		else
			layer = LayerMask.NameToLayer ("Architectural");
	
		for (int i=0; i<snapLines.Count; i++)
			snapLines [i].Draw (linePool, layer, refLineWidth, width, storey);
		
		// When wall joints are shown, each line is labeled with its quality, or "Snap" for the
		// chosen one.
		if (CameraController.self.showWallJoints) {
			for (int i = 0; i < snapLines.Count; i++) {
				float quality = snapLines [i].quality;
				string msg = quality == isSnapped ? "Snap" : quality.ToString ();
				Utils.DebugDrawText (snapLines [i].pt, msg);
			}
		}
	}



}
