using UnityEngine;
using Vectrosity;
using System.Collections.Generic;

public class SnapLine {
    private SnapLineType type;

    public Vector3 pt { get; private set; }
    public Vector3 dir { get; private set; }
    public float	 quality;
    public List<Vector3> points;	// list of point segments defining the line, in case of a piecewise line
    public int tickIndex;		// tick start index
    public float tickDist;	// positive: traverse the points list front to back. negative: back to front

    /// <summary>
    /// With addTicks set, tickPt becomes the first point; otherwise points stays null.
    /// </summary>
    public SnapLine(SnapLineType _type, Vector3 _pt, Vector3 _dir, float _quality, bool addTicks = false, Vector3 tickPt = default(Vector3))
    {
        type = _type;
        pt = _pt;
        dir = _dir;
        quality = _quality;
		if (addTicks) {
			AddPoint (tickPt);
		}
    }

    static List<Vector3> tempPts = new List<Vector3>();

    public void AddPoint(Vector3 _pt)
    {
        if (points == null)
            points = new List<Vector3>();

        points.Add(_pt);
    }

    public bool Matches(Vector3 _pt, Vector3 _dir)
    {
        // dir and -dir are treated as the same line.
        if (Vector3.Dot(dir, _dir) < 0) {
            _dir = -_dir;
        }

        if (!Utils.AlmostEqual(dir, _dir))
            return false;

        return Utils.AlmostZero(Utils.DotNorm(_pt - pt, dir));
    }

    public void SnapToTick(Vector3 origPt, float snapDist) {
        if (points == null ||
            points.Count < 2 ||
            Utils.AlmostZero(tickDist)) {
            return;
        }

        Vector3 startPt;
        if (tickDist > 0) {
            if (tickIndex < 0 || tickIndex >= points.Count)
                return;

            startPt = points[tickIndex];	    // snap projection is based on this point
        }
        else {
            // With a negative tickDist, tickIndex may be from -1 to Count-2, and the start point
            // is the point that follows it.
            if (tickIndex < -1 || tickIndex >= points.Count - 1) {
                return;
            }

            startPt = points[tickIndex + 1];	// -1 means we are showing just the first line segment
        }

        float posUsedForSnap = Mathf.Abs(tickDist);

        // snap the point. we traverse relative to the start point. this way we can traverse in reverse
        float projLen = Vector3.Dot(origPt - startPt, dir);
        if (Utils.SnapToMultiple(ref projLen, posUsedForSnap, snapDist)) {
            // pt moves only when the snap succeeds; otherwise it keeps its value.
            pt = startPt + projLen * dir;
        }
    }

	public void Draw(SimPool<VectorLine> pool, int layer, float unsnappedWidth, float snappedWidth, Storey storey) {
		// The line is drawn 50 units to each side of pt.
		float halfLen = 50;
		float yOffset = 0.05f;

        if (CameraController.self.is2DMode) {
			yOffset = Walkthrough2D.W2DStructure.alignmentY;
		}
		else if (storey != null) {
			yOffset += storey.GetElevation() + SnapItems.yOffset;
		}

		// straigt line portion
		tempPts.Clear ();
		Vector3 linePt = pt - dir * halfLen;
		linePt.y = yOffset;
		tempPts.Add(linePt);
		linePt = pt + dir * halfLen;
		linePt.y = yOffset;
		tempPts.Add(linePt);

		// A quality of float.MaxValue marks a snapped line. Alpha clamps quality to 0..1, so
		// snapped lines are drawn fully opaque.
		float thickness = quality == float.MaxValue ? snappedWidth : unsnappedWidth;
		var line = pool.Create();
		line.name = "SnapLine";
		line.points3 = tempPts;
		line.SetWidth (thickness);

		Color c = quality == float.MaxValue ? SnapItems.self.snappedColor : SnapItems.self.unsnappedColor;
		c.a = Mathf.Clamp (quality, 0, 1);
		line.SetColor (c);
		line.layer = layer;
		line.Draw3D ();

        if (points == null ||
            points.Count < 2 ||
            Utils.AlmostZero(tickDist)) {
            return;
        }

        // piecewise line portion
        Vector3 startPt;
        float mul;
        if (tickDist > 0) {
            mul = 1f;
            if (tickIndex < 0 || tickIndex >= points.Count)
                return;

            startPt = points[tickIndex];    // snap projection is based on this point
        } else {
            mul = -1f;
            if (tickIndex < -1 || tickIndex >= points.Count - 1) {
                return;
            }

            startPt = points[tickIndex + 1];	// -1 means we are showing just the first line segment
        }

        // Falls back to 50 when there is no following segment; otherwise it uses the segment
        // length along dir.
        float halfDist = 50 * mul;
        if (tickIndex >= 0 && tickIndex < points.Count - 1)
        {
            // Multiplying by mul keeps the loop condition positive while ticks remain in either
            // direction.
            halfDist = Vector3.Dot (points [tickIndex + 1] - points [tickIndex], dir) * mul;
        }

		const float tickLength = 0.5f; 	// in screen cm
        // Each tick reaches 0.5 screen cm to each side of the line.
        float perLen = CameraController.self.ScreenCMToWorld (tickLength, pt);
        Vector3 perpendicular = Utils.Clock90 (dir);

        float tickLen = tickDist;
		int safety = 0;
        // Ticks stop before the segment end. For example, a segment of 2 with tickDist 0.5 gives
        // ticks at 0.5, 1.0 and 1.5. A tickDist of -0.5 gives -0.5, -1.0 and -1.5 from the later
        // point.
        while ((halfDist - tickLen) * mul > 0)
        {
			// At most 100 ticks are drawn.
			if (safety++ >= 100) {
				// let's not try to draw more than 100 ticks
				break;
			}

			tempPts.Clear ();
			Vector3 tickPt = startPt + tickLen * dir;
			Vector3 tickEnd = tickPt - perLen * perpendicular;
			tickEnd.y = yOffset;
			tempPts.Add (tickEnd);
			tickEnd = tickPt + perLen * perpendicular;
			tickEnd.y = yOffset;
			tempPts.Add (tickEnd);

			var line1 = pool.Create ();
			line1.name = "SnapLine";
			line1.points3 = tempPts;
			line1.SetWidth (thickness);
			line1.SetColor (c);
			line1.layer = layer;
			line1.Draw3D ();

            tickLen += tickDist;
        }
	}
}
