using UnityEngine;

/// <summary>
/// A region on a shape that joins a SnapJunction. The new* points are the junction-adjusted edges,
/// held in geomTransform local space on the y = 0 plane.
/// </summary>
public class SnapSocket : SnapRegion {
    /// <summary>
    /// Compared against world-space distances along the socket or snap side.
    /// </summary>
    const float snapDistance = 0.3f; // how close does it have to be to snap using the measure tool
    /// <summary>
    /// Degrees. Also used as the smallest arc a curve may keep after being extended to meet
    /// another.
    /// </summary>
    const float matchAngleTolerance = 10f;

    public Vector3 newLocalStartPt, newLocalEndPt; // used to aid snap algorithms when junctions are updated

    public SnapJunction junction; // each junction has an arbitrary number of sockets in it
    public SnapSide snapSide;
    public float temporaryCurveExtension; // this absorbs the overshoot angle so that it looks continuous

    public string juncDescription {
        get {
            return junction == null ? "Junc null" : junction.description;
        }
    }
    public Vector3 newStartPt {
        get {
            return snapShape.geomTransform.TransformPoint (newLocalStartPt);
        }
        set {
            newLocalStartPt = snapShape.geomTransform.InverseTransformPoint (value);
            newLocalStartPt.y = 0; // constrain to be on the xz plane in local space
        }
    }
    public Vector3 newEndPt {
        get {
            return snapShape.geomTransform.TransformPoint (newLocalEndPt);
        }
        set {
            newLocalEndPt = snapShape.geomTransform.InverseTransformPoint (value);
            newLocalEndPt.y = 0; // constrain to be on the xz plane in local space
        }
    }
    /// <summary>
    /// Midpoint taken in local space before transforming, e.g. local (0,0,0) and (2,0,0) give local
    /// (1,0,0).
    /// </summary>
    public Vector3 newCentre {
        get {
            Vector3 centre = (newLocalStartPt + newLocalEndPt) / 2.0f;
            return snapShape.geomTransform.TransformPoint (centre);
        }
    }

    public SnapSocket (Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide, int _options, SnapSide _snapSide = null) : base (_startPt, _endPt, _snapShape, _whichSide, _options) {
        Init (_startPt, _endPt, _snapShape, _whichSide, _options, _snapSide);
    }

    public void Init (Vector3 _startPt, Vector3 _endPt, SnapShape _snapShape, SnapShape.Side _whichSide, int _options, SnapSide _snapSide = null) {
        base.Init (_startPt, _endPt, _snapShape, _whichSide, _options);
        // The given points are stored unchanged as the local new points, so an unconnected
        // socket's new points match them.
        newLocalStartPt = _startPt;
        newLocalEndPt = _endPt;
        snapSide = _snapSide;
    }

    public override bool Update (Vector3 _startPt, Vector3 _endPt) {
        if (!base.Update (_startPt, _endPt))
            return false;

        // Our start and the next socket's start are re-evaluated, then the shared geometry is
        // rebuilt. When unconnected the new points fall back to the raw ones.
        if (IsConnected ()) {
            int index = junction.sockets.IndexOf (this);
            junction.EvaluateStartPoint (index);
            junction.EvaluateStartPoint (index + 1);
            junction.UpdateObjectGeometry ();
        } else {
            newLocalStartPt = _startPt;
            newLocalEndPt = _endPt;
        }

        return true;
    }

    public SnapJunction GetOrCreateJunction () {
        if (junction == null)
            CreateJunction ();

        return junction;
    }

    /// <summary>
    /// junction is not assigned here, so GetOrCreateJunction returns whatever AddSocket leaves in
    /// the field.
    /// </summary>
    public void CreateJunction () {
        SnapJunction j = new SnapJunction ();
        j.AddSocket (this);
    }

    public void RemoveJunction (bool keepSnapSideSocket = false) {
        if (junction != null)
            junction.RemoveSocket (this, keepSnapSideSocket);

        // Cleared even when there was no junction, so this is safe to call repeatedly.
        junction = null;
    }

    public void RemoveJunctionIfNecessary () {
        // A junction holding only this socket joins nothing and is dropped.
        if (junction != null && junction.sockets.Count <= 1)
            RemoveJunction ();
    }

    public bool IsValid () {
        return snapShape != null && snapShape.objTransform != null;
    }

    public override bool IsConnected () {
        // A lone socket on its own junction does not count as connected.
        return junction != null && junction.sockets.Count > 1;
    }

    public override bool IsConnected (SnapShape shape) {
        if (junction == null)
            return false;
        return junction.IsConnected (shape);
    }

    public Stairs GetConnectedStairs (out SnapSocket otherSocket) {
        otherSocket = null;

        if (junction == null)
            return null;

        otherSocket = junction.GetNextSocket (this);
        // Null also when the only other member found is ourselves.
        if (otherSocket == null || otherSocket == this)
            return null;

        return otherSocket.snapShape.GetStairs ();
    }

    public bool AllSameHeight () {
        if (junction == null)
            return false;

        return junction.AllSameHeight ();
    }

    public bool IsAtEnd () {
        // The Right side is treated as both end and top.
        return whichSide == SnapShape.Side.Right;
    }

    public bool IsAtTop () {
        return IsAtEnd ();
    }

    /// <summary>
    /// angleOffset is in radians. Multiplied by the radius it gives the arc length added to
    /// dimensions.x, e.g. radius 2 and 0.1 gives 0.2. The sign flips when the arc direction matches
    /// the end.
    /// </summary>
    public void ExtendCurve (float angleOffset) {
        ObjectInfo objInfo = snapShape.GetObjectInfo ();
        // Undo is recorded before the size changes, and only while an undo action is open.
        if (UndoAction.isOpen)
            UndoAction.Add (UndoType.ChangeStairs, objInfo.gameObject, 0);
        Curve curve = snapShape.GetCurve ();
        bool isEnd = IsAtEnd ();
        float angle = angleOffset * curve.radius;
        if (curve.arcClockwise == isEnd)
            angle = -angle;
        Vector3 dimensions = objInfo.dimensions;
        dimensions.x += angle;
        Vector3 snapPos = new Vector3 (0.5f, 0.0f, 0.5f);
        Vector3 snapQuat = new Vector3 (1.0f, 0.0f, 0.5f);
        // The SetSize anchor x is 0 at the end and 1 otherwise.
        if (isEnd)
            snapQuat.x = 0.0f;
        objInfo.SetSize (dimensions, snapQuat, snapPos, false);
        snapShape.UpdateSnapShape ();
    }

    /// <summary>
    /// Returns the xz move that puts our near edge, far edge or centre on the bar's start, end or
    /// centre, whichever is nearest. The move is made only within snapDistance; otherwise, or when
    /// no intersection is found, it returns zero.
    /// </summary>
    public Vector3 GetSidewaysAlignmentToSnapSide (SnapSide bar) {
        Vector3 intersection;
        Vector3 newStart, newEnd;
        Vector3 wallDir = normal;
        Vector3 barDir = bar.direction;
        bool useStartPt = Vector3.Cross (wallDir, -bar.normal).y > 0.0f;
        if (useStartPt) { // if we're at the near side of the snap side, simply align so that our nearest edge is on the snap side
            bool worked = Utils.IsectRaysXZ (out intersection, newEndPt, wallDir, bar.startPt, barDir, 0.001f);
            if (!worked)
                return Vector3.zero;
            newStart = intersection;
            newEnd = newStart + width * barDir;

            // same when we're at the far side of the snap side
        } else {
            bool worked = Utils.IsectRaysXZ (out intersection, newStartPt, wallDir, bar.endPt, barDir, 0.001f);
            if (!worked)
                return Vector3.zero;
            newEnd = intersection;
            newStart = newEnd - width * barDir;
        }
        float distStart = Vector3.Dot (newStart - bar.startPt, barDir);
        float distEnd = Vector3.Dot (bar.endPt - newEnd, barDir);
        // Only the centre distance is made absolute. Start and end distances go negative once past
        // the bar's ends.
        float distCentre = Vector3.Dot ((newStart + newEnd) / 2.0f - bar.centre, barDir);
        distCentre = Mathf.Abs (distCentre);
        if (distStart < distCentre && distStart < distEnd) { // nearest to start
            if (distStart <= snapDistance) {
                if (useStartPt)
                    return bar.startPt - newEndPt;
                else
                    return bar.startPt + width * barDir - newStartPt; // just move it along
            }
        } else if (distEnd < distCentre) { // nearest to end
            if (distEnd <= snapDistance) {
                if (useStartPt)
                    return bar.endPt - width * barDir - newEndPt;
                else
                    return bar.endPt - newStartPt;
            }
        } else { // nearest to centre
            if (distCentre <= snapDistance) { // but should be measured from the centre to the centre
                if (useStartPt)
                    return bar.centre - width / 2.0f * barDir - newEndPt;
                else
                    return bar.centre + width / 2.0f * barDir - newStartPt;
            }
        }
        return Vector3.zero;
    }

    public bool Snap (SnapSocket socket2, bool allowJump = true, bool constrain = false, bool isInteractive = true) {
        if (socket2 == null)
            return false;

        // The junction on socket2 is created even if the snap later fails.
        SnapJunction j = socket2.GetOrCreateJunction ();
        Vector3 wallDir = normal;

        if (allowJump && !constrain) { // if we're facing each other to within 10 degrees, match the angle exactly
            // Within 10 degrees of facing, or when we are a winder, wallDir becomes the exact
            // opposite of socket2's normal.
            float diff = Utils.StandardAngleDiff (Utils.Angle (wallDir, -socket2.normal));
            Stairs stairs = snapShape.GetStairs ();
            if (diff <= matchAngleTolerance || (stairs != null && stairs.IsWinder ())) { // winders always snap perfectly to other snapping objects
                wallDir = -socket2.normal;
            }
        }

        SnapSocket bestSocket = null;
        float bestAngle = 0.0f;
        WallSide wallSideToSnapTo = null;
        Curve c1 = snapShape.GetCurve ();
        Curve bestCurve = null;
        int i;
        // Any break ends the snap with false. Later matches overwrite earlier ones, so the last
        // qualifying socket wins.
        for (i = 0; i < j.sockets.Count; i++) {
            SnapSocket js = j.sockets [i];
            if (js == this) // in the case where we were previously attached to this socket (i.e. snapping again after unsnap), we can ignore it
                continue;
            if (Utils.AlmostEqual (js.normal, wallDir)) // facing the same way means the the whole wall is already snapped on the same junction, so the snap is pointless
                break;
            float snapAngle = Utils.Angle (-wallDir, js.normal);
            // Normalised so that e.g. 350 becomes -10.
            if (snapAngle > 180.0f)
                snapAngle -= 360.0f;
            float absSnapAngle = Mathf.Abs (snapAngle);
            if (absSnapAngle < 1.0f) {
                bestSocket = js;
                bestCurve = null;
                bestAngle = snapAngle;
            }
            // A curve join is only tried when socket2's junction has one member and the angle is
            // under 30 degrees.
            if (j.sockets.Count == 1 && absSnapAngle < 30.0f) { // test for curves as a special case
                Curve c2 = js.snapShape.GetCurve ();
                if ((c1 != null && c1.IsCurved ()) || (c2 != null && c2.IsCurved () && j.sockets.Count == 1)) {
                    bestSocket = js;
                    bestCurve = c2;
                    bestAngle = snapAngle;
                }
            }
            // Non-stretchy shapes may only join a lone socket they are parallel to.
            if ((!snapShape.canStretch || !js.snapShape.canStretch) && (j.sockets.Count >= 2 || !Utils.AlmostParallel (wallDir, js.normal))) { // don't allow attachment to non-stretchy objects at a jump, or elsewhere if they're not parallel
                break;
            }
            if (Utils.HasBit (js.options, 8)) {
                ObjectInfo objInfo = js.GetObjectInfo ();
                if (objInfo != null && objInfo.snappedWall != null) {
                    if (!objInfo.snappedWall.IsCurved () && Utils.AlmostParallel (objInfo.snappedWall.dir, wallDir)) {
                        wallSideToSnapTo = objInfo.snappedWall;
                    } else if (objInfo.snappedWall2 != null && !objInfo.snappedWall2.IsCurved () && Utils.AlmostParallel (objInfo.snappedWall2.dir, wallDir)) {
                        wallSideToSnapTo = objInfo.snappedWall2;
                    } else if (objInfo.snappedWall3 != null && !objInfo.snappedWall3.IsCurved () && Utils.AlmostParallel (objInfo.snappedWall3.dir, wallDir)) {
                        wallSideToSnapTo = objInfo.snappedWall3;
                    }
                }
            }
        }

        // i only stays below Count after a break.
        if (i < j.sockets.Count) // then break
            return false;
        // The rotation is applied before any positions are measured below.
        if (wallDir != normal) { // snap to j's wall direction without moving our snap point horizontally
            Vector3 tempV1 = snapShape.objTransform.localEulerAngles;
            tempV1.y = tempV1.y + Utils.Angle (normal, wallDir);
            snapShape.objTransform.localEulerAngles = tempV1;
        }
        // we can assume the junction is valid here
        if (isInteractive && IsConnected ()) { // we're repositioning ourselves on the junction, so we need to get off our old junction first
            Unsnap (true);
        }

        ISnappableDynamicObject dobj = snapShape.GetSnappableDynamicObject ();
        if (isInteractive && dobj != null)
            dobj.InheritProperties (j, this);


        ObjectInfo oi = GetObjectInfo ();
        // Snap to a parallel wall found on a junction member, unless we are already snapped to it.
        // Our movement is then limited to wallDir.
        if (wallSideToSnapTo != null & allowJump && !constrain && wallSideToSnapTo != oi.snappedWall && wallSideToSnapTo != oi.snappedWall2 && wallSideToSnapTo != oi.snappedWall3) {
            oi.SnapToWall (wallSideToSnapTo, null, null);
            oi.UpdateWallSnap (false, false);
            constrain = true;
        }

        bool isSnappedElsewhere = snapShape.IsSnappedElsewhere (this);
        // A winder alone on the junction is always taken as the partner, whatever the angle.
        if (!isSnappedElsewhere && allowJump && bestSocket == null && j.sockets.Count == 1) {
            SnapSocket otherSocket = j.sockets [0];
            Stairs stairs = otherSocket.snapShape.GetStairs ();
            if (stairs != null && stairs.IsWinder ()) {
                float angle = Utils.Angle (-wallDir, otherSocket.normal);
                if (angle > 180.0f)
                    angle -= 360.0f;
                bestSocket = otherSocket;
                bestCurve = otherSocket.snapShape.GetCurve ();
                bestAngle = angle;
            }
        }

        // float.MaxValue marks a straight shape, so each comparison below is true whenever the
        // other side is straight.
        float firstRadius = float.MaxValue;
        float secondRadius = float.MaxValue;
        if (c1 != null && c1.IsCurved ()) {
            firstRadius = c1.radius;
        }
        if (bestSocket != null && bestCurve != null && bestCurve.IsCurved ()) {
            secondRadius = bestCurve.radius;
        }
        float timeToRotate = Utils.DegToRad (bestAngle);
        if (!isSnappedElsewhere && allowJump && bestSocket != null) { // check whether curves can be extended to make the join flush
            float useAngle = bestAngle;
            // With equal radii each curve absorbs half the angle.
            if (firstRadius != float.MaxValue && secondRadius != float.MaxValue && Utils.AlmostEqual (firstRadius, secondRadius)) { // very special case where the curves have exactly the same radius
                useAngle *= 0.5f;
                timeToRotate *= 0.5f;
            }

            // if the one we were go to extend is curved, check that it's equal to us
            if (secondRadius != float.MaxValue && secondRadius - 0.001f <= firstRadius) {
                float completeAngle = Utils.RadToDeg (bestCurve.ArcAngle ());
                if (bestSocket.IsAtTop () == bestCurve.arcClockwise) {
                    completeAngle -= useAngle;
                } else {
                    completeAngle += useAngle;
                }
                // The extended arc must stay between 10 and 181 degrees, otherwise no curve join
                // is made.
                if (completeAngle < matchAngleTolerance || completeAngle > 181.0f) { // you can't have a complete circle
                    bestSocket = null;
                } else {
                    Vector3 otherInfoDim = bestSocket.GetObjectInfo ().dimensions;
                    float otherRad = secondRadius - otherInfoDim.z / 2.0f;
                    // The arc length change at the centre line must be at most 0.5, e.g. radius 3
                    // and depth 1 give 2.5, and 0.25 rad gives 0.625, which is rejected.
                    if (Mathf.Abs ((otherRad) * timeToRotate) > 0.5f) {
                        bestSocket = null;
                    }
                }
            }

            // else if it's curved, see if it matches us
            if (firstRadius != float.MaxValue && firstRadius - 0.001f <= secondRadius) {
                float completeAngle = Utils.RadToDeg (c1.ArcAngle ());
                if (IsAtTop () == c1.arcClockwise) {
                    completeAngle += useAngle;
                } else {
                    completeAngle -= useAngle;
                }
                if (completeAngle < matchAngleTolerance || completeAngle > 181.0f) {
                    bestSocket = null;
                } else {
                    Vector3 oldInfoDim = oi.dimensions;
                    float newRad = firstRadius - oldInfoDim.z / 2.0f;
                    if (Mathf.Abs ((newRad) * timeToRotate) > 0.5f) {
                        bestSocket = null;
                    }
                }
            }
        }

        Vector3 offset;
        if (isSnappedElsewhere || !allowJump) { // if we're already snapping elsewhere, don't adjust our position
            offset = Vector3.zero;
        } else if (bestSocket != null) {
            if (secondRadius != float.MaxValue && secondRadius - 0.001f <= firstRadius) // if the socket we were supposed to snap to has a curve
                bestSocket.ExtendCurve (timeToRotate);
            if (firstRadius != float.MaxValue && firstRadius - 0.001f <= secondRadius) { // if we're a curve too..
                // The extension is remembered only for interactive snaps.
                if (isInteractive)
                    temporaryCurveExtension = -timeToRotate;
                ExtendCurve (-timeToRotate);
            }
            if (firstRadius == float.MaxValue && secondRadius == float.MaxValue) { // both straight
                Vector3 tempV1 = snapShape.objTransform.localEulerAngles;
                tempV1.y += bestAngle;
                snapShape.objTransform.localEulerAngles = tempV1;
            }

            offset = Vector3.zero;
            Vector3 startDiff = bestSocket.newStartPt - newEndPt;
            Vector3 endDiff = bestSocket.newEndPt - newStartPt;
            Vector3 centreDiff = bestSocket.newCentre - newCentre;
            Vector3 dir = bestSocket.direction;
            // Start is measured in the opposite sense to end, and both flip when we are wider than
            // the partner.
            float startDist = -Vector3.Dot (startDiff, dir);
            float endDist = Vector3.Dot (endDiff, dir);
            float centreDist = Mathf.Abs (Vector3.Dot (centreDiff, dir));
            if (width > bestSocket.width) { // size is different, swap sign
                startDist = -startDist;
                endDist = -endDist;
            }
            if (startDist < 0.0f || (endDist >= 0.0f && Mathf.Abs (startDist) < centreDist && Mathf.Abs (startDist) < Mathf.Abs (endDist))) { // nearest to start
                if (startDist <= snapDistance) {
                    offset = startDiff;
                }
            } else if (endDist < 0.0f || Mathf.Abs (endDist) < centreDist) { // nearest to end
                if (endDist <= snapDistance) {
                    offset = endDiff;
                }
            } else { // nearest to centre
                if (centreDist <= snapDistance) { // but should be measured from the centre to the centre
                    offset = centreDiff;
                }
            }

        } else if (j.sockets.Count == 1) { // align sideways to the single other socket on the junction
            SnapSocket otherSocket = j.sockets [0];
            if (otherSocket.snapSide != null)
                offset = GetSidewaysAlignmentToSnapSide (otherSocket.snapSide);
            else if (snapSide != null)
                offset = -otherSocket.GetSidewaysAlignmentToSnapSide (snapSide);
            else if (Utils.HasBit (otherSocket.options, 2))
                offset = otherSocket.newStartPt - newEndPt;
            else if (Utils.HasBit (otherSocket.options, 4))
                offset = otherSocket.newEndPt - newStartPt;
            else if (Vector3.Cross (wallDir, -otherSocket.normal).y > 0.0f)
                offset = otherSocket.newStartPt - newEndPt;
            else
                offset = otherSocket.newEndPt - newStartPt;
        } else { // overall centreing
            offset = j.centre - newCentre; // just align it to the centre of the whole junction
        }

        if (wallSideToSnapTo == null & allowJump && !constrain) { // check if we stick out past the neighbouring wall side
            ObjectInfo oi2 = socket2.GetObjectInfo ();
            if (oi2 != null && oi2.snappedWall != null) {
                // get that wall side
                WallSide wallSide = null;
                // When both neighbours carry bit 8, the wall found from GetPrev replaces the one
                // from GetNext.
                SnapRegion sr = socket2.GetNext ();
                if (sr != null && Utils.HasBit (sr.options, 8)) {
                    wallSide = oi2.snappedWall;
                    if (oi2.snappedWall2 != null && Mathf.Abs (Vector3.Dot (oi2.snappedWall2.dir, sr.direction)) > Mathf.Abs (Vector3.Dot (oi2.snappedWall.dir, sr.direction)))
                        wallSide = oi2.snappedWall2;
                    if (oi2.snappedWall3 != null && Mathf.Abs (Vector3.Dot (oi2.snappedWall3.dir, sr.direction)) > Mathf.Abs (Vector3.Dot (oi2.snappedWall.dir, sr.direction)))
                        wallSide = oi2.snappedWall3;
                    wallSide = wallSide.prevInRoom;
                }
                sr = socket2.GetPrev ();
                if (sr != null && Utils.HasBit (sr.options, 8)) {
                    wallSide = oi2.snappedWall;
                    if (oi2.snappedWall2 != null && Mathf.Abs (Vector3.Dot (oi2.snappedWall2.dir, sr.direction)) > Mathf.Abs (Vector3.Dot (oi2.snappedWall.dir, sr.direction)))
                        wallSide = oi2.snappedWall2;
                    if (oi2.snappedWall3 != null && Mathf.Abs (Vector3.Dot (oi2.snappedWall3.dir, sr.direction)) > Mathf.Abs (Vector3.Dot (oi2.snappedWall.dir, sr.direction)))
                        wallSide = oi2.snappedWall3;
                    wallSide = wallSide.nextInRoom;
                }
                if (wallSide != null) {
                    Vector2[] outline = snapShape.GetOutline2D (false);
                    // The outline is still at the old position, so the wall point is shifted by
                    // -offset instead.
                    Vector3 highestPt = wallSide.GetNearestPt (oi.GetCentre ()) - offset;
                    highestPt.y = 0.0f;
                    Vector3 wallNormal = wallSide.GetNormal (highestPt);
                    for (i = 0; i < outline.Length; i++) {
                        if (Vector3.Dot (Utils.To3D (outline [i], 0.0f) - highestPt, wallNormal) < 0.0f) { // it's behind the wall, so..
                            oi.SnapToWall (wallSide, null, null);
                            oi.UpdateWallSnap (false, false);
                            constrain = true;
                            break; // and that's it
                        }
                    }
                }
            }
        }

        // Only the part along wallDir is kept, e.g. offset (1,0,2) with wallDir (0,0,1) becomes
        // (0,0,2).
        if (constrain) {
            // do the normal thing, but have to reduce to our normal
            float dot = Vector3.Dot (offset, wallDir);
            offset = wallDir * dot;
        }

        if (!isSnappedElsewhere && allowJump) { // if we're already snapping elsewhere, don't adjust our position
            // Only x and z move; the height is kept.
            Vector3 newPos1 = snapShape.objTransform.position;
            newPos1.x += offset.x;
            newPos1.z += offset.z;
            snapShape.objTransform.position = newPos1;
        }
        // We join after the first move. The correction below reads the new points as they are
        // after joining.
        j.AddSocket (this);
        if (!isSnappedElsewhere && allowJump) { // if we're already snapping elsewhere, don't adjust our position
            // With a snap side we move along our normal by the smallest normal distance of any
            // member's edge points.
            if (snapSide != null) {
                float biggest = float.MaxValue;
                for (i = 0; i < j.sockets.Count; i++) {
                    SnapSocket s = j.sockets [i];
                    float dist = Vector3.Dot (s.startPt - startPt, normal);
                    if (dist < biggest)
                        biggest = dist;
                    dist = Vector3.Dot (s.endPt - startPt, normal);
                    if (dist < biggest)
                        biggest = dist;
                }
                offset = normal * biggest;
            } else if (Utils.HasBit (options, 2))
                offset = newStartPt - startPt;
            else if (Utils.HasBit (options, 4))
                offset = newEndPt - endPt;
            else {
                // The start shift is used unless the end shift lies further back along our normal.
                offset = newStartPt - startPt;
                if (Vector3.Dot (newEndPt - endPt - offset, normal) < 0.0f)
                    offset = newEndPt - endPt;
            }
            Vector3 newPos2 = snapShape.objTransform.position;
            newPos2.x += offset.x;
            newPos2.z += offset.z;
            snapShape.objTransform.position = newPos2;
            snapShape.snapPos = newPos2;
            // New points are shifted back by the move only when there is no snap side.
            if (snapSide == null) {
                newStartPt -= offset;
                newEndPt -= offset;
            }
        }
        // A stair that found no partner turns the junction into a winder.
        if (bestSocket == null && snapShape.GetStairs () != null) {
            j.CreateWinder ();
        }

        return true;
    }

    public void Unsnap (bool removeAutoWinder = true) {
        SnapJunction j = junction; // store old junction
        RemoveJunction ();
        // When a pair is split, the remaining socket also leaves, so no single-member junction is
        // left behind.
        if (j != null && j.sockets.Count == 1) { // a pair was separated
            SnapSocket otherSocket = j.sockets [0];
            otherSocket.RemoveJunction ();
            if (removeAutoWinder) { // if a stair was auto-turned into a winder, and one was separated, then change it back
                Stairs stairs = otherSocket.snapShape.GetStairs ();
                if (stairs != null && stairs.IsWinder () && stairs.WasAutoCreated ()) {
                    CameraController.self.RemoveObject (otherSocket.snapShape.gameObject, true);
                }
            }
        }
    }

}
