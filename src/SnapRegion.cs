using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Stored in geomTransform's local space; the world getters transform on every read, so they follow
/// the shape as it moves. If start equals end, normalized gives a zero direction and normal.
/// </summary>
public class SnapRegion {
	
	// invariant:
	// startPt != endPt
	
	// Useful concepts:
	// the region "belongs" to a snapShape
	// 1. obvious case is Wall
	// 2. door / window:
	// 3. A water heater might have four regions: one on each end
	// 4. crosstie
	//
	// A connected region is one that is can slide along with the shape that is dragged from the end
	//
	// So, taking a Water comp as an example, it is split up into right end, body, left end. The right end is a
	// connected region, but not body and left end because they are expected to remain in one place.
	
	public enum Options{
		/// <summary>
		/// Bit flags stored together in options, so each value must stay a distinct power of two.
		/// SnapShape uses the raw values 1, 2, 4, 8 and 16 in place of these names, so renumbering
		/// breaks it.
		/// </summary>
		AlignToStart = 1,
		KeepStartPt = 1<<1,
		KeepEndPt = 1<<2,
		IsSnappedToWall = 1<<3,
		IsFlushToWall = 1<<4,
	};
	public Vector3 localStartPt;
	public Vector3 localEndPt;
	public SnapShape snapShape;

	public Vector3 localDirection {
		get {
			return (localEndPt - localStartPt).normalized;
		}
	}

	public Vector3 localNormal {
		get{
			return Utils.CounterClock90(localDirection);
		}
	}

	public Vector3 startPt {
		get {
			return snapShape.geomTransform.TransformPoint(localStartPt);
		}
	}

	public Vector3 endPt {
		get {
			return snapShape.geomTransform.TransformPoint(localEndPt);
		}
	}

	// direction from start to end of region in world coordinates
	public Vector3 direction {
		// TransformVector applies scale, so world direction and normal lose unit length under a
		// scaled geomTransform.
		get {
			return snapShape.geomTransform.TransformVector(localDirection);
		}
	}

	public Vector3 normal {
		get {
			return snapShape.geomTransform.TransformVector(localNormal);
		}
	}

	public Vector3 centre {
		get {
			Vector3 localCentre = (localStartPt + localEndPt) / 2;
			return snapShape.geomTransform.TransformPoint (localCentre);
		}
	}

	public float width {
		get {
			return (localEndPt - localStartPt).magnitude;
		}
	}
	public SnapShape.Side whichSide;
	public int options;    // a bit field of options

	public SnapRegion(Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide, int _options = 0) {
		Init (_startPt, _endPt, _snapShape, _whichSide, _options);
	}

	public void Init(Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide, int _options = 0) {
		localStartPt = _startPt;
		localEndPt = _endPt;
		snapShape = _snapShape;
		whichSide = _whichSide;
		options = _options;
	}

	public ObjectInfo GetObjectInfo() {
		return snapShape.GetObjectInfo();
	}
    
	public virtual bool IsConnected () { return false; }

    public virtual bool IsConnected(SnapShape shape)
    {
        return false;
    }
	public bool IsFrontOrBack() {
		return whichSide == SnapShape.Side.Front || whichSide == SnapShape.Side.Back;
	}
	
	public void SetOption(int bits, bool on = true) {
		if (on)
			Utils.SetBits (ref options, bits);
		else
			Utils.ClearBits (ref options, bits);
	}
	
	public void ClearOption(int bits) {
		SetOption (bits, false);
	}
	
	public bool HasOption(int bit) {
		return Utils.HasBit (options, bit);
	}

	/// <summary>
	/// Wraps from the last region to the first; returns null when this region is not in its shape's
	/// list.
	/// </summary>
	public SnapRegion GetNext() {
		int count = snapShape.regions.Count;
		int i = snapShape.regions.IndexOf (this);
		if (i < 0)
			return null;
		int j = Utils.IncMod (i, count);
		return snapShape.regions [j];
	}

	public SnapRegion GetPrev() {
		int count = snapShape.regions.Count;
		int i = snapShape.regions.IndexOf (this);
		if (i < 0)
			return null;
		int j = Utils.DecMod (i, count);
		return snapShape.regions [j];
	}

	/// <summary>
	/// Front and back of a curved shape follow the arc, the front with the winding reversed. Every
	/// other case gets a straight curve.
	/// </summary>
	public SelfContainedCurve GetLocalCurve() {
		Curve curve = snapShape.GetCurve ();
		if (whichSide == SnapShape.Side.Back && curve != null && curve.IsCurved ()) {
			// this is the back side of a curved snap shape
			return new SelfContainedCurve (localStartPt, localEndPt, curve.arcCentre, curve.radius, curve.arcClockwise);
		} else if (whichSide == SnapShape.Side.Front && curve != null && curve.IsCurved ()) {
			// this is the front side of a curved snap shape 
			return new SelfContainedCurve (localStartPt, localEndPt, curve.arcCentre, curve.radius, !curve.arcClockwise);
		} else {
			return new SelfContainedCurve (localStartPt, localEndPt, 0);
		}
	}

	/// <summary>
	/// On a curved front or back the normal varies along the arc; the back uses the negated front
	/// normal.
	/// </summary>
	public Vector3 GetLocalNormal (Vector3 localPt) {
		Curve curve = snapShape.GetCurve ();
		if( curve == null || ! curve.IsCurved() ) {
			return localNormal;
		}
		if (whichSide == SnapShape.Side.Front) {
			return curve.GetNormal (localPt, true);
		} else if (whichSide == SnapShape.Side.Back) {
			return - curve.GetNormal (localPt, true);
		} else {
			return localNormal;	
		}
	}

	// Normal at a point defined in world coordinates 
	public Vector3 GetNormal (Vector3 pt) {
		Vector3 localPt = snapShape.geomTransform.InverseTransformPoint (pt);
		Vector3 localNormal = GetLocalNormal (localPt);
		return snapShape.geomTransform.TransformVector (localNormal);
	}
	
	/// <summary>
	/// Axis normals of an unrotated rectangle, ignoring curvature: Left -x, Right +x, Back +z,
	/// Front -z. Snap projects dimensions onto these to get depth.
	/// </summary>
	public Vector3 GetUncurvedLocalNormal() {
		if (whichSide == SnapShape.Side.Left)
			return Vector3.left;
		else if (whichSide == SnapShape.Side.Right)
			return Vector3.right;
		else if (whichSide == SnapShape.Side.Back)
			return new Vector3(0, 0, +1);
		else if (whichSide == SnapShape.Side.Front)
			return new Vector3(0, 0, -1);
		else
			return localNormal;
	}
    
	/// <summary>
	/// Appends this region's world outline to pts. A point AlmostEqual to the last point is
	/// skipped, so shared corners are not repeated. With wantSnappedOutline, a connected socket
	/// gives its snapped ends, plus the junction centre when more than two sockets meet. A plain
	/// region instead has its ends pulled to neighbouring sockets' snapped ends.
	/// </summary>
	public void GetOutline (List<Vector3> pts, bool wantSnappedOutline) {
		Curve curve = snapShape.GetCurve ();
		var ss = this as SnapSocket;
		if (wantSnappedOutline && ss != null && ss.junction != null) {
			if (pts.Count == 0 || ! ss.newStartPt.AlmostEqual (pts[pts.Count-1]))
				pts.Add (ss.newStartPt);
			if ( ss.junction.sockets.Count > 2 && ! ss.junction.centre.AlmostEqual(pts[pts.Count-1]) )
				pts.Add (ss.junction.centre);
			if ( ! ss.newEndPt.AlmostEqual(pts[pts.Count-1]) )
				pts.Add (ss.newEndPt);
			return;
		}
		Vector3 startPt = this.startPt;
		Vector3 endPt = this.endPt;
		if (wantSnappedOutline) {
			var ss1 = GetPrev() as SnapSocket;
			if (ss1 != null && ss1.junction != null) {
				startPt = ss1.newEndPt;
			}
			var ss2 = GetNext() as SnapSocket;
			if (ss2 != null && ss2.junction != null) {
				endPt = ss2.newStartPt;
			}
		}
		if (pts.Count == 0 || ! startPt.AlmostEqual(pts[pts.Count-1]))
			pts.Add (startPt);
		if (curve != null && curve.IsCurved () && IsFrontOrBack ()) {
			int count1 = pts.Count;
			// Curve points arrive in local space; only those appended from count1 onward are moved
			// to world space.
			curve.GetOutline (pts, IncludeEnds.None, localStartPt, localEndPt, 0, 0);
			for (int i = count1; i < pts.Count; i++) {
				pts [i] = snapShape.geomTransform.TransformPoint (pts [i]);
			}
		}
		if ( ! endPt.AlmostEqual(pts[pts.Count-1]) )
			pts.Add (endPt);
	}

	/// <summary>
	/// Returns whether the ends changed. Ends within AlmostEqual of the stored ones are not
	/// written.
	/// </summary>
	virtual public bool Update (Vector3 _startPt, Vector3 _endPt) {
		if (_startPt.AlmostEqual(localStartPt) && _endPt.AlmostEqual(localEndPt))
			return false;
			
		localStartPt = _startPt;
		localEndPt = _endPt;
		return true;
	}

	public void UpdateRegion( Vector3 _localStartPt, Vector3 _localEndPt, bool snappedToWall, bool flushToWall) {
		// Both bits are cleared first so they reflect only this call's arguments.
		ClearOption(((int)Options.IsFlushToWall)|((int)Options.IsSnappedToWall));
		if (snappedToWall) SetOption ((int)Options.IsSnappedToWall);
		if (flushToWall) SetOption((int)Options.IsFlushToWall);
		Update (_localStartPt, _localEndPt);
	}
}
