using System.Collections.Generic;
using UnityEngine;

public enum DefineCurveUsing { Radius, ArcHeight };
public enum CurveModifier { None, Cornered };

/// <summary>
/// An arc or a straight line between the user's endpoints. It is defined either by centre, radius
/// and turn (Radius) or by a signed arc height (ArcHeight). When Cornered, it can also be drawn as
/// a polyline of tangent lines.
/// </summary>
public class Curve
{
    //===================================================================
    // Fields

    public ICurveUser user;             // usually the element containing this curve
    CurveModifier _modifier;            // controls the shape
    DefineCurveUsing _method;           // which of next three members are master

    Vector3 _arcCentre;                 // public property calc's if using ArcHeight
    float _radius;                      // public property calc's if using ArcHeight
    bool _arcClockwise;                 // public property calc's if using ArcHeight
    float _arcHeight;                   // public property calc's if using Radius
    Vector3[] _corners;                 // make this private to ensure coherency after changes
    float[] _cornerRatios;              // make this private to ensure coherency after changes
    Vector3[] _directions;              // make this private to ensure coherency after changes

    // This is an optimization. Only update _corners, _cornerRatios, and _directions when endpoints change
    // or when the shape parameters change.
    Vector3 _cachedStartPt;
    Vector3 _cachedEndPt;
    /// <summary>
    /// Set by any change to the shape. UpdateCurve clears it when it rebuilds the corner arrays.
    /// </summary>
    bool needsUpdate;
    /// <summary>
    /// Guards UpdateCurve against re-entry through GetPtAtRatio and GetNormal, which it calls
    /// itself.
    /// </summary>
    bool updateBusy;

    //===================================================================
    // Exports

    // Interface

    // Note: modifier, startPt and endPt have no setters.

    public CurveModifier modifier { get { return _modifier; } }
    public Vector3 startPt { get { return user.GetCurveStart(); } }
    public Vector3 endPt { get { return user.GetCurveEnd(); } }
    public Vector3 dir { get { return user.GetChordDirection(); } }
    public string name { get { return user.GetCurveName(); } }

    public DefineCurveUsing method
    {
        get {
            return _method;
        }

        set
        {
            if (_method != value)
            {
                // Pre-calc needed values
                var preRadius = radius;
                var preArcCentre = arcCentre;
                var preArcClockwise = arcClockwise;
                var preArcHeight = arcHeight;

                _method = value;
            }
        }
    }

    public Vector3 midpoint { get { return (startPt + endPt) / 2; } }

    public float radius
    {
        get
        {
            // -1 stands for a straight curve, matching IsCurved, which treats radius <= 0 as
            // straight in Radius mode.
            if (method == DefineCurveUsing.ArcHeight)
            {
                if (IsCurved())
                    _radius = Utils.ArcHeightToRadius(_arcHeight, ChordLength());
                else
                    _radius = -1;
            }
            return _radius;
        }

        set
        {
            // Assigning any Radius-mode value first switches the method, which syncs the fields
            // through the getters.
            method = DefineCurveUsing.Radius;
            if (_radius != value)
            {
                _radius = value;
                needsUpdate = true;
            }
        }
    }

    public Vector3 arcCentre
    {
        get
        {
            if (method == DefineCurveUsing.ArcHeight)
            {
                Utils.ArcHeightToCentreAndRadius(_arcHeight, startPt, endPt, out _arcCentre, out var c, out var d);
            }
            return _arcCentre;
        }

        set
        {
            method = DefineCurveUsing.Radius;
            if (_arcCentre != value)
            {
                _arcCentre = value;
                needsUpdate = true;
            }
        }
    }

    public bool arcClockwise
    {
        get
        {
            if (method == DefineCurveUsing.ArcHeight)
                _arcClockwise = Utils.IsArcHeightClockwise(_arcHeight);
            return _arcClockwise;
        }

        set
        {
            method = DefineCurveUsing.Radius;
            if (_arcClockwise != value)
            {
                _arcClockwise = value;
                needsUpdate = true;
            }
        }
    }

    public float arcHeight
    {
        get
        {
            if (method == DefineCurveUsing.Radius)
            {
                if (IsCurved())
                {
                    _arcHeight = Utils.ChordToArcHeight(ChordLength(), _radius, IsGreater180Degrees());
                    // The sign of the height holds the turn: positive is clockwise, negative
                    // counterclockwise.
                    if (!_arcClockwise)
                        _arcHeight = -_arcHeight;
                }
                else
                    _arcHeight = 0;
            }
            return _arcHeight;
        }

        set
        {
            method = DefineCurveUsing.ArcHeight;
            if (_arcHeight != value)
            {
                _arcHeight = value;
                needsUpdate = true;
            }
        }
    }

    public Vector3[] corners { get { return _corners; } }

    public float[] cornerRatios { get { return _cornerRatios; } }

    public Vector3[] directions { get { return _directions; } }

    public int numCorners { get { return _corners == null ? 0 : _corners.Length; } }

    /// <summary>
    /// -1 means the count is chosen from the arc angle in ComputeNumCorners.
    /// </summary>
    int _givenNumCorners = -1; // as used by walls, a single segment has 1 corner

    public Curve(ICurveUser _user, DefineCurveUsing initialMethod = DefineCurveUsing.Radius)
    {
        user = _user;
        _modifier = CurveModifier.None;
        _method = initialMethod;
        _arcCentre = Vector3.zero;
        _radius = -1;
        _arcClockwise = true;
        _arcHeight = 0.0f;
        _cachedStartPt = Vector3.zero;
        _cachedEndPt = Vector3.zero;

        needsUpdate = true;
        updateBusy = false;
    }

    //===================================================================
    // Logging

    public static void SketchLog(string message)
    {
        Wall.SketchLog(message);
    }

    //===================================================================
    // General

    public void Set(Curve curve2, bool reverseDirection = false)
    {
        // Copies the shape definition only. The modifier and the corner count stay as they were.
        _method = curve2._method;
        _arcCentre = curve2._arcCentre;
        _radius = curve2._radius;
        _arcHeight = curve2._arcHeight;
        _arcClockwise = curve2._arcClockwise;
        needsUpdate = true;

        // Flipping height sign and turn describes the same arc traced from the other end.
        if (reverseDirection)
        {
            _arcHeight = -_arcHeight;
            _arcClockwise = !_arcClockwise;
        }
    }

    public Vector3 GetEndpoint(WhichEnd whichEnd) { return whichEnd == WhichEnd.Start ? startPt : endPt; }

    //===================================================================
    // Shape

    public void SetUnmodified()
    {
        if (_modifier != CurveModifier.None)
        {
            _modifier = CurveModifier.None;
            needsUpdate = true;
        }
    }

    public void SetCornered(int numberOfCorners=-1)
    { 
        if (_modifier != CurveModifier.Cornered || _givenNumCorners != numberOfCorners)
        {
            _modifier = CurveModifier.Cornered;
            _givenNumCorners = numberOfCorners;
            needsUpdate = true;
        }
    }

    private int ComputeNumCorners()
    {
        if (_givenNumCorners >= 1)
            return _givenNumCorners; // honor arg from walls

        var arcAngle = Mathf.Abs(Utils.RadToDeg(ArcAngle()));

        // E.g. a 90 degree arc gets 1 corner, 180 degrees gets 2, and 270 degrees gets 3.
        if (arcAngle < 115)         // empirical
            return 1;
        else if (arcAngle < 210)    // empirical
            return 2;
        else
            return 3;
    }

    private void UpdateCurve()
    {
        if (updateBusy)
            return; // avoid recursion

        updateBusy = true;

        try
        {
            // Optimization: only do costly update when necessary

            var currentStartPt = startPt;
            var currentEndPt = endPt;

            bool curved = (IsCurved() && _modifier == CurveModifier.Cornered);
            bool calculated = (_corners != null); // is everything Calculated yet?

            // Corner arrays must exist exactly when the curve is curved and cornered. A mismatch
            // forces a rebuild even if nothing else changed.
            if (!needsUpdate  && currentStartPt == _cachedStartPt && currentEndPt == _cachedEndPt && curved == calculated)
            {
                updateBusy = false;
                return;
            }

            // Either needsUpdate or the endpoints or modifier changed. So redo everything.

            needsUpdate = false;
            // The cache is stored before the work, so the inner calls below see the new endpoints.
            _cachedStartPt = currentStartPt;
            _cachedEndPt = currentEndPt;

            // Assumed that _cachedStartPt and _cachedEndPt have correct values 

            if (!IsCurved() || _modifier != CurveModifier.Cornered)
            {
                _corners = null;
                _cornerRatios = null;
                _directions = null;
                updateBusy = false;
                return;
            }

            // IsCurved is true and modifier == Cornered.
            // numSegs >= 1
            // numCorners == numSegs. The line for each segment begins at the previous corner and ends at the line corner.
            // This puts corner[numSegs-1] at endPoint.

            Vector3 startDir = GetDirection(_cachedStartPt, false);
            Vector3 endDir = GetDirection(_cachedEndPt, false);

            int numSegs = ComputeNumCorners();
            // The outline has numSegs+1 straight pieces. Piece k runs from GetCornerPt(k-1) to
            // GetCornerPt(k) along _directions[k].
            _corners = new Vector3[numSegs];      // corners[k] is the end of segment[k], both from the start.
            _cornerRatios = new float[numSegs];   // ratios of corners along the arc
            _directions = new Vector3[numSegs+1]; // directions[k] is the direction at a point on segment[k], both from the start.

            // Do 1 segment at a time, knowing directions at start and end points. Assume startDir is same as direction of previous segment.

            // For the last segment, use the direction at the end of the arc.

            var currentPt = _cachedStartPt;         // start of current sub-segment
            var currentDir = startDir;              // direction of current sub-segment
            for (int k = 0; k < numSegs; k++)
            {
                Vector3 nextPt, nextDir;
                // E.g. with 3 segments the sample ratios are 1/3, 2/3 and 1.
                float ratio = (float)(k+1) / numSegs;
                if (k == numSegs - 1)
                {
                    nextPt = _cachedEndPt;
                    nextDir = endDir;
                }
                else
                {
                    nextPt = GetPtAtRatio(ratio, 0.0f, false); // take 2 indep points
                    nextDir = GetDirection(nextPt, false);
                }

                // Fill in _corners[k]. If the rays do not intersect, fall back to a point on the chord.

                if (!Utils.IsectRaysXZ(out _corners[k], currentPt, currentDir, nextPt, nextDir))
                {
                    _corners[k] = Vector3.Lerp(_cachedStartPt, _cachedEndPt, ratio);
                }

                _cornerRatios[k] = ArcRatio(corners[k]);
                _directions[k] = currentDir;

                currentPt = nextPt;
                currentDir = nextDir;
            }
            _directions[numSegs] = currentDir;

        }
        catch (System.Exception e)
        {
            Utils.LogError("UpdateCurve: " + e);
        }

        updateBusy = false;

    }

    /// <summary>
    /// -1 and numCorners stand for the start and end points, so callers can walk every piece with
    /// one index range.
    /// </summary>
    Vector3 GetCornerPt(int index)
    {
        if (index == -1)
            return startPt;
        else if (index == numCorners)
            return endPt;
        else
            return _corners[index];
    }


    /// <summary>
    /// Returns 0..numCorners. A ratio within 0.001 of a corner ratio counts as lying on that
    /// corner. With no corners it returns 0.
    /// </summary>
    public int GetCorneredSegmentIndex(float ratio, bool roundDown = true)
    {
        // Return index of the segment that contains the ratio.
        // If ratio falls on a corner, return the smaller index if roundDown, else the larger index
        int numSegs = numCorners;

        for (int k=0; k<numSegs; k++)
        {
            if (ratio <= _cornerRatios[k] + 0.001f)
            {
                // ratio is less than a corner
                if (ratio < _cornerRatios[k] - 0.001f)
                    return k;
                else if (roundDown)
                    return k;
                else
                    return k + 1;
            }
        }
        return numSegs;
    }

    // Note that some functions do not depend on whether curve is Modified

    public float ChordDist(Vector3 pt) { return Vector3.Dot(pt - startPt, dir); }

    public float ChordLength() { return ChordDist(endPt); }

    /// <summary>
    /// Straight means a near-zero arc height, or a radius of zero or less.
    /// </summary>
    public bool IsCurved() { return (method == DefineCurveUsing.ArcHeight) ? !Utils.AlmostZero(_arcHeight) : _radius > 0; }

    public bool IsCurvedConvex() { return !arcClockwise; } // implies IsCurved()

    public bool IsGreater180Degrees()
    {
        if (method == DefineCurveUsing.ArcHeight)
            return Mathf.Abs(arcHeight) > ChordLength() / 2;
        else if (method == DefineCurveUsing.Radius)
            return Vector3.Dot(midpoint - arcCentre, GetNormalUncurved3D()) > 0 == arcClockwise;
        else
            return false;
    }

    // Modified functions

    public float ArcAngle(float dist)
    {
        // Return the counterclockwise angle in radians along whole curve
        float angle = (dist / radius);
        if (!arcClockwise)
            angle = -angle;
        return angle;
    }

    /// <summary>
    /// Works in the XZ plane. A zero or negative radius gives 0.
    /// </summary>
    public static float ArcAngle(Vector3 pt, Vector3 startPt, Vector3 endPt, Vector3 arcCentre, float radius, bool arcClockwise)
    {
        if (radius <= 0)
            return 0;

        var startv = startPt - arcCentre;
        var v = pt - arcCentre;

        float q0 = Utils.Angle(new Vector2(startv.x, startv.z), new Vector2(v.x, v.z), arcClockwise);

        v = endPt - arcCentre;
        float fullArcAngle = Utils.Angle(new Vector2(startv.x, startv.z), new Vector2(v.x, v.z), arcClockwise);

        // Angles past the middle of the gap after the arc's end count as before its start and come
        // out negative. E.g. for a 90 degree arc, 300 degrees becomes -60.
        if (q0 > fullArcAngle + (360 - fullArcAngle) / 2)
            q0 -= 360;

        return Utils.DegToRad(q0);
    }

    public float ArcAngle(Vector3 pt)
    {
        // Return the angle in radians between startPt and pt
        return ArcAngle(pt, startPt, endPt, arcCentre, radius, arcClockwise);
    }

    public float ArcAngle()
    {
        // Return the angle in radians between startPt and endPt
        return ArcAngle(endPt);
    }

    public static float ArcDist(Vector3 pt, Vector3 startPt, Vector3 endPt, Vector3 dir, Vector3 arcCentre, float radius, bool arcClockwise)
    {
        // A straight curve measures distance by projection onto dir.
        if (radius <= 0)
            return Vector3.Dot(pt - startPt, dir);
        else
            return radius * ArcAngle(pt, startPt, endPt, arcCentre, radius, arcClockwise);
    }

    public float ArcDist(Vector3 pt)
    {
        // Return the distance along curve between pt and start pt.
        if (!IsCurved())
            return ChordDist(pt);
        else
            return radius * ArcAngle(pt);
    }

    public float ArcLength() { return ArcDist(endPt); }

    // This one must exist because it's called from ArcRatio. 
    public float ChordRatio(Vector3 pt)
    {
        // returned value is in [0,1]
        return Utils.Ratio(pt, startPt, endPt);
    }

    public float ArcRatio(Vector3 pt)
    {
        // return a ratio along the curve
        return IsCurved() ? Utils.Ratio(ArcAngle(pt), 0, ArcAngle()) : ChordRatio(pt);
    }

    public float OutlineSegmentRatio(Vector3 pt, int segment)
    {
        Vector3 cornerPtPrev = GetCornerPt(segment - 1);
        Vector3 cornerPt = GetCornerPt(segment);
        Vector3 cornerDir = _directions[segment];

        // pt is moved along its ray from the centre onto the piece, then measured along that
        // piece.
        Vector3 directionToPt = (pt - arcCentre).normalized;

        if (Utils.IsectRaysXZ(out var isect, cornerPtPrev, cornerDir, arcCentre, directionToPt))
            pt = isect;

        return Utils.Ratio(pt, cornerPtPrev, cornerPt);
    }

    public float OutlineRatio(Vector3 pt, float arcRatio=float.MaxValue)
    {
        // like ArcRatio but for an outline
        if (arcRatio == float.MaxValue)
            arcRatio = ArcRatio(pt);

        if (!IsCurved())
            return arcRatio;
        if (_modifier == CurveModifier.None)
            return arcRatio;

        // Figure out which segment contains the ratio
        int segment = GetCorneredSegmentIndex(arcRatio);

        float localRatio = OutlineSegmentRatio(pt, segment);

        // Figure out base and extent of this segment's interval. The end segments get half an interval.

        int corneredNumCorners = numCorners;
        // E.g. with 2 corners: piece 0 covers 0..0.25, piece 1 covers 0.25..0.75, and piece 2
        // covers 0.75..1.
        float baseRatio = (2 * segment - 1) / (corneredNumCorners * 2.0f);
        if (baseRatio < 0)
            baseRatio = 0;
        float extent = 1.0f / corneredNumCorners;
        if (segment == 0 || segment == corneredNumCorners)
            extent /= 2.0f;

        return baseRatio + localRatio * extent;
    }

    public float RadialOffset(Vector3 pt)
    {
        // Height is ignored, so the offset is purely horizontal.
        pt.y = 0;

        if (!IsCurved())
            return -Vector3.Dot(pt - startPt, GetNormalUncurved3D());
        else
        {
            float res = (pt - arcCentre).magnitude - radius;
            // The sign flip matches the way GetPtAtRatio applies offset, so LocalToParametric and
            // ParametricToLocal invert each other.
            if (!arcClockwise)
                res = -res;
            return res;
        }
    }

    public Vector3 GetPtAtDist(float dist, float offset = 0.0f)
    {
        // Return pt a distance "dist" from start along curve.
        return IsCurved() ? GetPtAtRatio(dist / ArcLength(), offset, false) : startPt + dist * dir;
    }
    public Vector3 GetPtAtRatio(float ratio, float offset = 0.0f, bool modified = true)
    {
        // Rebuilds the corner arrays before the cornered branch reads them.
        UpdateCurve();

        var pt0 = startPt;
        var pt1 = endPt;

        if (!IsCurved())
        {
            Vector3 res = Utils.Interp(pt0, pt1, ratio);
            if (offset != 0)
                res = res - offset * GetNormalUncurved3D();
            return res;
        }

        // compute arc angle
        var arcAngle = this.ArcAngle() * ratio;
        if (!arcClockwise)
            arcAngle = -arcAngle;

        // compute direction and magnitude from arcCentre to output point
        var rotation = Quaternion.Euler(0, Utils.RadToDeg(arcAngle), 0);
        Vector3 dir = pt0 - arcCentre;
        float len0 = dir.magnitude;
        float len1 = (pt1 - arcCentre).magnitude;
        dir = dir / len0;
        // The radius is blended from the start radius to the end radius, so endpoints at unequal
        // distances from the centre still lie on the path.
        float newLength = Mathf.LerpUnclamped(len0, len1, ratio);

        // Add radial offset if any
        if (offset != 0)
        {
            if (arcClockwise)
                newLength += offset;
            else
                newLength -= offset;
        }

        dir = rotation * dir;
        Vector3 midPt = dir * newLength;

        // If the curve is cornered, intersect the ray from arcCentre with the outline segment
        if (modified && _modifier == CurveModifier.Cornered)
        {
            // The index picks the piece whose start corner and direction the point is projected
            // onto.
            int numSegs = GetCorneredSegmentIndex(ratio, true);

            Vector3 p0 = GetCornerPt(numSegs);
            Vector3 dir0 = _directions[numSegs];

            if (offset != 0)
                p0 += Utils.CounterClock90(dir0) * offset;

            if (Utils.IsectRaysXZ(out var isect, p0, dir0, arcCentre, dir))
                midPt = isect - arcCentre; // point is on the outline
        }

        return arcCentre + midPt;

    }

    public float DistToRatio(float dist) { return dist / ArcLength(); }

    public float RatioToDist(float ratio) { return ratio * ArcLength(); }

    public Vector3 GetNearestPt(Vector3 pt)
    {
        // Uses the radial normal, so the result lies on the true arc and not on the cornered
        // outline.
        Vector3 inwards = GetNormal(pt, false);
        if (IsCurved())
        {
            if (IsCurvedConvex())
                return arcCentre + radius * inwards;
            else
                return arcCentre - radius * inwards;
        }
        else
            return pt - Vector3.Dot(pt - startPt, inwards) * inwards;
    }


    public Vector2 GetNormalUncurved2D()
    {
        // returned vector is pointing into curve
        return new Vector2(dir.z, -dir.x);
    }

    public Vector3 GetNormalUncurved3D()
    {
        // returned vector is pointing into curve
        return Utils.To3D(GetNormalUncurved2D());
    }

    // This signature lets you ignore the extension methods defined for Vector2 and Vector3
    public Vector2 GetNormal(Vector2 pt, bool modified = true)
    {
        // Assumes that pt is on the curve
        // returned vector is pointing into curve
        // If modified == false, ignore the modifier and return the radial normal

        UpdateCurve();

        if (IsCurved())
        {
            if (modified && _modifier == CurveModifier.Cornered)
            {
                // Assumes that pt is on the curve
                int segNum = this.GetCorneredSegmentIndex(this.ArcRatio(Utils.To3D(pt)));
                return Utils.Clock90(Utils.To2D(_directions[segNum]));
            }
            else
            {
                var result = pt - Utils.To2D(arcCentre);
                result.Normalize();
                if (!IsCurvedConvex())
                    result = -result;
                return result;
            }
        }
        else
            return GetNormalUncurved2D();
    }

    public Vector3 GetNormal(Vector3 pt, bool modified = true) 
    { 
        return Utils.To3D(GetNormal(Utils.To2D(pt), modified)); 
    }

    public Vector2 GetDirection(Vector2 pt, bool modified = true, SubdivisionType subDiv = SubdivisionType.Smooth)
    {
        // assumes that pt is on the curve
        // returned vector has unit length and is a tangent to the point
        // sensible pt for uncurved len's includes (startPt_ + endPt_)/2.

        if (!IsCurved())
            return Utils.To2D(dir);

        // The tangent is the normal turned counterclockwise by 90 degrees.
        return Utils.CounterClock90(GetNormal(pt, modified));
    }

    public Vector3 GetDirection(Vector3 pt, bool modified = true, SubdivisionType subDiv = SubdivisionType.Smooth)
    { 
        return Utils.To3D(GetDirection(Utils.To2D(pt), modified, subDiv));
    }

    // Parameterized coordinates

    public Vector3 LocalToParametric(Vector3 pt)
    {
        float dist = ArcDist(pt);
        float radOfs = RadialOffset(pt);
        // x is distance along the curve, y is height and z is radial offset.
        return new Vector3(dist, pt.y, radOfs);
    }

    public Vector3 ParametricToLocal(Vector3 paramPt) 
    { 
        Vector3 pt = GetPtAtDist(paramPt.x, paramPt.z); // ignores paramPt.y
        pt.y = paramPt.y;
        return pt;
    }

    public Vector3 LocalToParametricVec(Vector3 start, Vector3 vec)
    {
        // transform a local vector to a parametric vector
        var dir_ = GetDirection(start);
        var normal_ = -GetNormal(start);
        return new Vector3(Vector3.Dot(vec, dir_), vec.y, Vector3.Dot(vec, normal_));
    }

    public Vector3 ParametricToLocalVec(Vector3 start, Vector3 vec)
    {
        var dir_ = GetDirection(start);
        var normal_ = -GetNormal(start);
        Vector3 worldVec = vec.x * dir_ + vec.z * normal_;
        worldVec.y = vec.y;
        return worldVec;
    }

    public bool AlmostParallel(Curve curve2, float eps = 0.001f)
    {
        // Considers curves that are not overlapping as parallel.

        if (IsCurved() != curve2.IsCurved())
            return false;
        else if (IsCurved())
            return Utils.AlmostEqual(arcCentre, curve2.arcCentre, eps);
        else
            return Utils.AlmostParallel(dir, curve2.dir, eps);
    }

    public bool IfParallelGetSeparation(Curve curve2, out float dist, float eps = 0.001f)
    {
        // If 2 curves are parallel (ignoring colinearity), return true, and set signed dist from "this" curve to "curve2".
        // A straight curve to the left of a straight prevC is positive dist, and radius is increased if other curve is outside
        // this one, else radius is reduced.

        dist = 0;

        if (IsCurved() != curve2.IsCurved())
            return false;

        if (IsCurved())
        {
            if (Utils.AlmostEqual(arcCentre, curve2.arcCentre, eps))
            {
                // E.g. concentric convex arcs of radius 5 and 5.3 give 0.3.
                dist = curve2.radius - radius;
                if (!IsCurvedConvex())
                    dist = -dist;
                return true;
            }
        }
        else if (Utils.AlmostParallel(dir, curve2.dir, eps))
        {
            dist = Vector3.Dot(curve2.startPt - startPt, GetNormalUncurved3D());
            return true;
        }

        return false;
    }

    // Returns true if an intersection pt was found; isectPt is then set to it, with the y of this curve's end pt.
    public bool GetIntersectionPt(out Vector3 isectPt, WhichEnd whichEnd, Vector3 startPt2, Vector3 endPt2, Vector3 dir2,
                        Vector3 arcCentre2 = default, float radius2 = -1, bool clockwise2 = true, Vector3? keepPt = null,
                        MayExtend mayExtend = MayExtend.Neither, float offset = 0, float offset2 = 0,
                        Transform transform = null, Transform transform2 = null, Vector3? nearIsect = null,
                        Vector3? optionalStartPt1 = null, Vector3? optionalEndPt1 = null,
                        Vector3? optionalStartPt2 = null, Vector3? optionalEndPt2 = null,
                        string name2 = "curve2")
    {
        // Sets up for the end circle or line section from "this" to intersect with curve2 or a ray opposite dir2. The direction vectors
        // point in the direction of increasing parametric positions, so sometimes they need to be negated.
        //
        // The radial offsets offset and offset2 can represent the thickness of a wall: the circle radius or the line position
        // is shifted by the offset before intersecting.
        //
        // An offset is positive in the outward direction, e.g., the side where a curve has a larger radius.
        // You may give transform and transform2, which are parent transforms for the arcCentre, startPt etc.
        // arguments, and for the intersect pt in the return value.

        const float TOL = 0.001f;

        Vector3 isectPt2 = Vector3.zero; // alternate solution, if any
        var keepPtLocal = this.GetEndpoint(whichEnd); // in the local arg coords

        // foundIsect2: an isect pt was found; foundIsect1: the alternate solution may still be tried.
        bool foundIsect1 = true, foundIsect2 = true;

        bool extend_end1 = Utils.HasBit((int)mayExtend, (int)MayExtend.End1);
        // End1 is taken out so the later comparisons with Neither and Both see only the other
        // bits. Its effect is kept in extend_end1, which makes the range tests strict.
        mayExtend = (MayExtend)Utils.ClearBits((int)mayExtend, (int)MayExtend.End1);

        // Apply optional pts in different parenting spaces if spec'd

        var thisStartPt = this.startPt;
        var thisEndPt = this.endPt;
        if (optionalStartPt1.HasValue)
            thisStartPt = optionalStartPt1.Value;
        if (optionalEndPt1.HasValue)
            thisEndPt = optionalEndPt1.Value;

        if (optionalStartPt2.HasValue)
            startPt2 = optionalStartPt2.Value;
        if (optionalEndPt2.HasValue)
            endPt2 = optionalEndPt2.Value;

        // curve2 is given with all the necessary information in its parameters, unlike when curve1 is a floor
        bool curve2IsCurved = radius2 > 0;

        if (!IsCurved() && !curve2IsCurved)
        { // ..line.., line..
            // Two lines have a single solution, so there is no alternate.
            foundIsect1 = false;

            Vector3 normal = GetNormal(keepPtLocal); // local coords
            Vector3 p = keepPtLocal + normal * offset; // points on the apparently offset lines
            Vector3 normal2 = Utils.Clock90(dir2);
            Vector3 p2 = startPt2 + normal2 * offset2;

            Vector3 this_dir = this.dir;
            Vector3 curve2_dir = dir2;
            if (transform != null)
            {
                p = transform.TransformPoint(p);
                this_dir = transform.TransformVector(this_dir);
            }
            if (transform2 != null)
            {
                p2 = transform2.TransformPoint(p2);
                curve2_dir = transform2.TransformVector(curve2_dir);
            }

            // find isect pt in common parenting space - either parent space of local space of one of the curves
            if (!Utils.IsectRaysXZ(out isectPt, p, this_dir, p2, curve2_dir))
            {
                foundIsect2 = false;
                // No intersection, e.g. parallel lines: the offset keep point is returned and the
                // result is false.
                isectPt = p;
            }
        }
        else if (!IsCurved())
        { // ..line.., arc..
            Vector3 normalDir = this.GetNormalUncurved3D();
            Vector3 lineStartPt = keepPtLocal + normalDir * offset;
            Vector3 lineDir = this.dir;

            if (transform != null)
            {
                lineStartPt = transform.TransformPoint(lineStartPt);
                lineDir = transform.TransformVector(lineDir);
            }
            if (transform2 != null)
            {
                arcCentre2 = transform2.TransformPoint(arcCentre2);
            }

            // Turns the outward offset into a change of radius, whose sign depends on the turn of
            // curve2.
            var c = 1.0f;
            if (clockwise2)
                c = -1.0f;
            int isectCount = Utils.CircleIsectLine(out isectPt, out isectPt2, arcCentre2, radius2 + offset2 * c, lineStartPt, lineDir);
            if (isectCount <= 0)
                foundIsect2 = false;
        }
        else if (!curve2IsCurved)
        { // ..arc.., line..
            Vector3 normal = Utils.Clock90(dir2);
            Vector3 p2 = endPt2 + normal * offset2;
            Vector3 curve2_dir = dir2;

            if (transform2 != null)
            {
                p2 = transform2.TransformPoint(p2);
                curve2_dir = transform2.TransformVector(curve2_dir);
            }

            Vector3 this_arcCentre = arcCentre;
            if (transform != null)
            {
                this_arcCentre = transform.TransformPoint(this_arcCentre);
            }

            var c = 1.0f;
            if (!IsCurvedConvex())
                c = -1.0f;
            int isectCount = Utils.CircleIsectLine(out isectPt, out isectPt2, this_arcCentre, radius + offset * c, p2, curve2_dir);
            if (isectCount <= 0)
                foundIsect2 = false;
        }
        else
        { // ..arc.., arc..
            
            // Transform local params to world space
            var this_arcCentre = arcCentre;
            if (transform != null)
            {
                this_arcCentre = transform.TransformPoint(this_arcCentre);
            }
            if (transform2 != null)
            {
                arcCentre2 = transform2.TransformPoint(arcCentre2);
            }

            var a = 1.0f;
            if (!IsCurvedConvex())
                a = -1.0f;
            var b = 1.0f;
            if (clockwise2)
                b = -1.0f;
            // keepPtLocal is passed on to CircleIsectCircle.
            int isectCnt = Utils.CircleIsectCircle(out isectPt, out isectPt2, this_arcCentre, radius + offset * a, arcCentre2, radius2 + offset2 * b, keepPtLocal);
            if (isectCnt <= 0)
                foundIsect2 = false;
        }

        // If there were two intersections, the `nearIsect` guides selection between them. Often that will select the result nearest an arc end pt
        // if there was an ambiguity.
        if (foundIsect1)
        {
            if (nearIsect.HasValue)
                keepPtLocal = nearIsect.Value;
            else if (transform != null)
                keepPtLocal = transform.TransformPoint(keepPtLocal);

            var oldDist = (isectPt2 - keepPtLocal).sqrMagnitude;
            // Puts the solution nearer to nearIsect, or to the keep end, first. isectPt2 then
            // holds the alternate.
            if (oldDist < (isectPt - keepPtLocal).sqrMagnitude)
                Utils.Swap(ref isectPt, ref isectPt2);
        }

        // Validate the isect pt; if a test fails and the alternate solution is still available, validate that one instead.
        while (foundIsect2)
        {
            if (keepPt.HasValue)
            {
                Vector3 isectPt_ = isectPt;
                var keepPt_ = keepPt.Value;
                if (transform != null)
                {
                    isectPt_ = transform.InverseTransformPoint(isectPt);
                    keepPt_ = transform.InverseTransformPoint(keepPt.Value);
                }

                var d = this.ArcDist(isectPt_);
                var d_ = this.ArcDist(keepPt_);
                // Negated at the start end, so a larger value always means further out past the
                // end being kept.
                if (whichEnd == WhichEnd.Start)
                {
                    d = -d;
                    d_ = -d_;
                }
                if (d < d_)
                {
                    if (foundIsect1)
                    {
                        // try alternate soln returned from CircleIsectLine or CircleIsectCircle
                        foundIsect1 = false;
                        isectPt = isectPt2;
                        continue;
                    }
                    SketchLog($"GetIntersectionPt {name} to {name2}: fail: dist {d} < keepDist {d_}");
                    foundIsect2 = false; // impossible to have isect in preferred extension direction
                }
            }

            // Check to see if isect pt is incorrectly outside other curve. Test transforms isectPt into parenting space of curve2,
            // because curve2's parameters are in that space.
            if (foundIsect2 && mayExtend != MayExtend.Both)
            {
                Vector3 isectPt_ = isectPt;
                if (transform2 != null)
                {
                    isectPt_ = transform2.InverseTransformPoint(isectPt);
                }
                var dist = ArcDist(isectPt_, startPt2, endPt2, dir2, arcCentre2, radius2, clockwise2);
                var startDist = ArcDist(startPt2, startPt2, endPt2, dir2, arcCentre2, radius2, clockwise2);
                var endDist = ArcDist(endPt2, startPt2, endPt2, dir2, arcCentre2, radius2, clockwise2);
                if (endDist < startDist)
                    Utils.Swap(ref startDist, ref endDist);
                if (extend_end1)
                {
                    // false unless point is strictly between start and end
                    if (dist <= startDist + TOL || dist >= endDist - TOL)
                        foundIsect2 = false;
                }
                else
                {
                    // false if point is outside start and end
                    if (dist < startDist - TOL || dist > endDist + TOL) 
                        foundIsect2 = false;
                }

                if (!foundIsect2)
                {
                    if (foundIsect1)
                    {
                        // try alternate soln returned from CircleIsectLine or CircleIsectCircle
                        foundIsect1 = false;
                        isectPt = isectPt2;
                        foundIsect2 = true;
                        continue;
                    }
                    SketchLog($"GetIntersectionPt {name} to {name2}: past end of other: dist {dist} < startDist {startDist} or > endDist {endDist}");
                }
            }

            // Repeat logic to test if isect pt is incorrectly outside this curve.
            // Note that arg pt is in this objects local coordinates, so compare with our local startPt and endPt and convert isectPt to local coords.
            if (foundIsect2 && mayExtend == MayExtend.Neither)
            {
                Vector3 isectPt_ = isectPt;
                if (transform != null)
                {
                    isectPt_ = transform.InverseTransformPoint(isectPt);
                }

                var dist = ArcDist(isectPt_);
                var startDist = ArcDist(thisStartPt);
                var endDist = ArcDist(thisEndPt);
                if (endDist < startDist)
                    Utils.Swap(ref startDist, ref endDist);
                if (extend_end1)
                {
                    if (dist <= startDist + TOL || dist >= endDist - TOL)
                        foundIsect2 = false;
                }
                else
                {
                    if (dist < startDist - TOL || dist > endDist + TOL)
                        foundIsect2 = false;
                }

                if (!foundIsect2)
                {
                    if (foundIsect1)
                    {
                        // try alternate soln returned from CircleIsectLine or CircleIsectCircle
                        foundIsect1 = false;
                        isectPt = isectPt2;
                        foundIsect2 = true;
                        continue;
                    }
                    SketchLog($"GetIntersectionPt {name} to {name2}: past end of self: dist {dist} < startDist {startDist} or > endDist {endDist}");
                }
            }

            break;
        }

        // The height always comes from this curve's end point, whichever branch ran.
        isectPt.y = endPt.y;
        return foundIsect2;
    }

    public bool GetIntersectionPt(out Vector3 isectPt, WhichEnd whichEnd, Curve curve2, Vector3? keepPt,
                         MayExtend mayExtend, float offset = 0, float offset2 = 0,
                         Transform transform = null, Transform transform2 = null, Vector3? nearIsect = null,
                         Vector3? optionalStartPt1 = null, Vector3? optionalEndPt1 = null,
                         Vector3? optionalStartPt2 = null, Vector3? optionalEndPt2 = null)
    {
        // wrapper version that provides optional params unpacked from curve2, with more optional params for alternate data.

        var localPt = GetEndpoint(whichEnd);

        // Special case if curve2 is null: just return extension direction.
        if (curve2 == null)
        {
            // With no curve2, the result is the offset end point and always succeeds.
            isectPt = localPt + GetNormal(localPt) * offset;
            if (transform != null)
                isectPt = transform.TransformPoint(isectPt);
            return true;
        }
        
        return this.GetIntersectionPt(out isectPt, whichEnd, curve2.startPt, curve2.endPt, curve2.dir,
                            curve2.arcCentre, curve2.radius, curve2.arcClockwise, keepPt, mayExtend, offset, offset2,
                            transform, transform2, nearIsect,
                            optionalStartPt1, optionalEndPt1, optionalStartPt2, optionalEndPt2,
                            curve2.name);
    }

    //===================================================================
    // Outline methods.

    public void GetOutline(List<Vector3> pts, IncludeEnds includeEnds = IncludeEnds.None, float offset=0.0f, int options=0, 
            float startRatio=0.0f, float endRatio=1.0f, float startY=0.0f, float endY=float.MaxValue, 
            float numFullCircleSubdivs = 64, int minSubdivs=3)
    {
        // Option bit 1 reverses the walk and bit 2 skips the zero-radius check below.
        bool reversed = Utils.HasBit(options, 1), ignoreTinyOffsets = Utils.HasBit(options, 2);
        bool clockwise = arcClockwise;

        // if this is a reversed curve, just swap the ratios
        if (reversed)
        {
            Utils.Swap(ref startRatio, ref endRatio);
            // The turn is flipped only for the subdivision count. Points are still taken from the
            // unreversed curve at the swapped ratios.
            clockwise = !clockwise;
        }

        var startPtHorizontal = GetPtAtRatio(startRatio, offset); // local
        var endPtHorizontal = GetPtAtRatio(endRatio, offset); // local
        if (endY == float.MaxValue)
            endY = startY;
        float y, ratio;

        // Add first point.
        if (Utils.HasBit((int)includeEnds, (int)IncludeEnds.First))
        {
            Vector3 horiztonalPt = new Vector3(startPtHorizontal.x, startY, startPtHorizontal.z);
            // Skipped when it equals the last point, so outlines of joined curves built into one
            // list do not repeat the joint.
            if (pts.Count == 0 || !Utils.AlmostEqual(horiztonalPt, pts[pts.Count-1]))
                pts.Add(horiztonalPt);
        }

        // Add interior points of a curved curve

        if (IsCurved()) // Not linear
        {
            if (!ignoreTinyOffsets)
            {
                // The offset collapses the radius to zero, so there are no interior points.
                if (arcClockwise && Utils.AlmostEqual(radius, -offset))
                    return;
                if (!arcClockwise && Utils.AlmostEqual(radius, offset))
                    return;
            }

            if (!Utils.AlmostEqual(startRatio, endRatio)) // There is a range to fill with interior points
            {
                if (_modifier == CurveModifier.Cornered)
                {
                    // Walk all corners and add them when between startPt and endPt

                    int dir = startRatio <= endRatio ? 1 : -1; // determines which direction to go between ratios
                    // Rounding picks the piece on the inner side of each end ratio, so a corner
                    // lying exactly on an end ratio is not added.
                    int startIndex = GetCorneredSegmentIndex(startRatio, dir < 0);
                    int endIndex = GetCorneredSegmentIndex(endRatio, dir > 0);
                    for (int k=startIndex; k!=endIndex; k+=dir)
                    {
                        // Add cached corner after adjusting offset for corners.
                        int c = dir > 0 ? k : k - 1; // corner index at the far end of segment k in walk direction
                        Vector3 p2 = GetCornerPt(c);
                        if (offset != 0)
                        {
                            Vector3 p0 = p2;
                            Vector3 p1 = GetCornerPt(c + 1);
                            Vector3 dir0 = _directions[c];
                            Vector3 dir1 = _directions[c + 1];

                            // Both pieces meeting at the corner are moved out by offset. Their
                            // meeting point is the offset corner.
                            p0 += Utils.CounterClock90(dir0) * offset;
                            p1 += Utils.CounterClock90(dir1) * offset;

                            if (Utils.IsectRaysXZ(out var isect, p0, dir0, p1, dir1))
                                p2 = isect;
                        }
                        ratio = Mathf.Lerp(startRatio, endRatio, (float)(k - startIndex) / (endIndex-startIndex));
                        y = Utils.Interp(startY, endY, ratio);
                        pts.Add(new Vector3(p2.x, y, p2.z));
                    }
                }
                else
                {
                    // Not cornered
                    
                    Vector3 startInnerPt = GetPtAtRatio(startRatio, 0, true);
                    Vector3 endInnerPt = GetPtAtRatio(endRatio, 0, true);
                    // The subdivision count comes from the angle between the unoffset points. The
                    // offset changes only where the points lie.
                    int numSubdivs = Utils.ArcNumSubdivs(out var arcAngle, out var anglePerSubdiv, startInnerPt-arcCentre, endInnerPt-arcCentre, clockwise, numFullCircleSubdivs, minSubdivs);

                    // Flat end points are dealt with above and below.
                    // Interior subdiv points start after the first end point and stop before the last one.
                    for (int k = 1; k < numSubdivs; k++)
                    {
                        ratio = Mathf.Lerp(startRatio, endRatio, (float)k / numSubdivs);
                        var p = GetPtAtRatio(ratio, offset); // local 3D space horizontal plane
                        y = Utils.Interp(startY, endY, ratio);
                        pts.Add(new Vector3(p.x, y, p.z));
                    }
                }
            }
        }

        if (Utils.HasBit((int)includeEnds, (int)IncludeEnds.Last))
        {
            Vector3 horiztonalPt = new Vector3(endPtHorizontal.x, endY, endPtHorizontal.z);
            if (pts.Count == 0 || !Utils.AlmostEqual(horiztonalPt, pts[pts.Count-1]) )
                pts.Add(horiztonalPt);
        }
    }

    // This version takes end points instead of ratios and an offset.
    public void GetOutline(List<Vector3> pts, IncludeEnds includeEnds, Vector3 start, Vector3 end, 
                           int options=0, float y=0.0f)
    {
        // Both ends share the radial offset measured at start, and one height is used for both
        // ends.
        float startOffset = RadialOffset(start); // may differ from offset if modified wall
        float startRatio_ = ArcRatio(start);
        float endRatio_ = ArcRatio(end);
        GetOutline(pts, includeEnds, startOffset, options, startRatio_, endRatio_, y);
    }

    // Draws the outline of the curve as 3D line segments.
    // Pass a color to override the default color.
    // Add `transform` as arg to draw in its coordinates.
    public void DebugDraw(float offset = 0, Color? color = null, float duration = 0, Transform transform=null, bool depthTest=false)
    {
        var pts = new List<Vector3>();
        this.GetOutline(pts, IncludeEnds.Both, offset);
        for (int k = 1; k < pts.Count; k++)
            Utils.DebugDrawLine(pts[k - 1], pts[k], color, duration, transform, depthTest);
    }

}
