using System.Collections.Generic;
using UnityEngine;

// The rest of Wall: its thickness and curve, parametric space (x along the centreline from the start,
// y up, z across), its two main sides, splitting it in two, and moving it sideways.
public partial class Wall {

    // A wall read from its faces (an IFC import) comes with no thickness: it is the distance between its two
    // main faces, taken the first time it is asked for.
    public float thickness {
        get {
            // A negative value means not yet known. It is stored only when the two sides are found
            // and apart, so a failed measurement is tried again on the next read.
            if (_thickness < 0) {
                WallSide side0, side1;
                GetSides(out side0, out side1);
                if (side0 != null && side1 != null) {
                    float across = Mathf.Abs(StoreySpaceToParametric(side1.start).z - StoreySpaceToParametric(side0.start).z);
                    if (across > eps) {
                        _thickness = across;
                    }
                }
            }
            return _thickness;
        }
        set { _thickness = value; }
    }

    public bool IsCurved() {
        return wallVecs[0].IsCurved();
    }

    public bool IsCurvedClockwise() {
        return wallVecs[0].arcClockwise;
    }

    public Vector3 GetDirection() {
        return wallVecs[0].dir;
    }

    public Vector3 GetNormalUncurved3D() {
        return wallVecs[0].GetNormalUncurved3D();
    }

    //-------------------------------------------
    // Parametric space: the inverse of ParametricToWallSpace()

    public Vector3 StoreySpaceToParametric(Vector3 pt) {
        return WallSpaceToParametric(StoreyToWallSpace(pt));
    }

    public Vector3 WallSpaceToParametric(Vector3 pt) {
        if (!IsCurved()) {
            return pt;
        }

        Vector3 c = InverseTransformPoint(arcCentre);
        c.y = 0;
        float wallCurveRadius = c.magnitude;
        Vector3 d = pt - c;
        d.y = 0;
        float v = d.magnitude;

        // Angle (radians) of the rotation about Y that takes -c onto d, as Quaternion.Euler(0, deg, 0) turns
        Vector3 a = -c;
        // The y component of cross(a, d) against their dot product gives a signed angle. For -c
        // along +x and d along +z, w is -π/2.
        float w = Mathf.Atan2(a.z * d.x - a.x * d.z, a.x * d.x + a.z * d.z);

        Vector3 paramPt;
        if (IsCurvedClockwise()) {
            // The wall-space origin is the start on the centreline, so |c| is the centreline
            // radius and w is 0 at the start. x is the arc length from there. z is the offset from
            // the centreline, positive outward for a clockwise wall and inward otherwise: with
            // radius 5 and v = 5.2, z is 0.2 clockwise and -0.2 anticlockwise.
            paramPt.x = w * wallCurveRadius;
            paramPt.z = v - wallCurveRadius;
        } else {
            paramPt.x = -w * wallCurveRadius;
            paramPt.z = wallCurveRadius - v;
        }
        paramPt.y = pt.y;
        return paramPt;
    }

    public Vector3 WallSpaceToParametricUnitVec(Vector3 start, Vector3 vec) {
        if (!IsCurved()) {
            return vec;
        }

        // The mapping bends on a curved wall, so the vector is mapped by differencing two points
        // 0.02 apart centred on start.
        float eps = 0.01f;
        Vector3 st1 = start - vec * eps;
        Vector3 st2 = start + vec * eps;
        vec = WallSpaceToParametric(st2) - WallSpaceToParametric(st1);
        vec.Normalize();
        return vec;
    }

    //-------------------------------------------
    // Sides

    // The two main (not cap) sides of the wall. ForwardAndBackward: side0 runs from the wall's start to its end,
    // side1 back again. InnerAndOuter: side0 is the one facing room (or an interior room when room is null).
    // Where a face has more than one side, the one holding the opening is chosen, else the one its WallVec uses,
    // else the longest.
    public void GetSides(out WallSide side0, out WallSide side1, ArchRoom room = null, Opening opening = null,
        SideType sideType = SideType.ForwardAndBackward) {
        side0 = null;
        side1 = null;
        float openingDist = opening != null ? (opening.startDist + opening.endDist) / 2 : 0;
        float best0 = float.MinValue, best1 = float.MinValue;

        WallSide side = null;
        while ((side = ForEachWallSide(side)) != null) {
            if (side.isCap || side.discard) {
                continue;
            }
            float x0 = StoreySpaceToParametric(side.start).x;
            float x1 = StoreySpaceToParametric(side.end).x;
            // Sides with no extent along the wall cannot be ranked forward or backward.
            if (Utils.AlmostEqual(x0, x1, eps)) {
                continue;
            }
            bool forward = x1 > x0;

            float score = Mathf.Abs(x1 - x0);
            // The bonuses outweigh any real side length, so length only breaks ties. Holding the
            // opening (20000) beats being the WallVec's side (10000): a 3-long side round the
            // opening scores 20003 against 10008 for an 8-long WallVec side.
            if (wallVecs[forward ? 0 : 1].wallSide == side) {
                score += 10000;
            }
            if (opening != null && openingDist >= Mathf.Min(x0, x1) - eps && openingDist <= Mathf.Max(x0, x1) + eps) {
                score += 20000;
            }

            if (forward && score > best0) {
                best0 = score;
                side0 = side;
            } else if (!forward && score > best1) {
                best1 = score;
                side1 = side;
            }
        }

        if (sideType == SideType.InnerAndOuter && side0 != null && side1 != null) {
            bool swap;
            if (room != null) {
                // Swaps only when side1 alone faces the room. If both or neither do, the forward
                // order stands.
                swap = side1.room == room && side0.room != room;
            } else {
                swap = side1.IsInterior() && !side0.IsInterior();
            }
            if (swap) {
                WallSide tmp = side0;
                side0 = side1;
                side1 = tmp;
            }
        }
    }

    public List<WallSide> GetWallSides() {
        List<WallSide> sides = new List<WallSide>();
        WallSide side = null;
        while ((side = ForEachWallSide(side)) != null) {
            sides.Add(side);
        }
        return sides;
    }

    // Main side 0 or 1, as GetSides() finds them.
    public WallSide GetSide(int whichSide, ArchRoom room = null, Opening opening = null) {
        WallSide side0, side1;
        GetSides(out side0, out side1, room, opening);
        return whichSide == 0 ? side0 : side1;
    }

    // The main side facing pt, seen at nearPt on the wall.
    public WallSide GetSide(Vector3 pt, Vector3 nearPt) {
        return GetSide(WhichSideIsPointOn(pt, nearPt));
    }

    // 0 if pt is on the side of side 0 (where wallVecs[0]'s normal points), else 1, seen at nearPt on the wall.
    public int WhichSideIsPointOn(Vector3 pt, Vector3 nearPt) {
        Vector3 onCentre;
        if (IsCurved()) {
            Vector3 c = arcCentre;
            Vector3 d = nearPt - c;
            d.y = 0;
            onCentre = c + d.normalized * wallVecs[0].radius;
        } else {
            Vector3 dir = GetDirection();
            Vector3 origin = AreJointsSetUp() ? startPt : transform.localPosition;
            // Before joints are set up there is no startPt, so the transform's position is used as
            // a point on the centreline.
            onCentre = origin + dir * Vector3.Dot(nearPt - origin, dir);
        }
        onCentre.y = 0;
        Vector3 normal = wallVecs[0].GetNormal(onCentre);
        Vector3 offset = pt - onCentre;
        offset.y = 0;
        // A point exactly on the centreline counts as side 1.
        return Vector3.Dot(offset, normal) > 0 ? 0 : 1;
    }

    // Height of the floor of the room on that side, above the storey floor.
    public float GetFloorOffset(int whichSide) {
        WallSide side = GetSide(whichSide);
        return (side != null && side.room != null) ? side.room.floorHeightOffset : 0f;
    }

    // The radius of the middle of the wall, or (straight or flattened) its distance from the wall's origin line.
    public float MidRadius(bool flattened) {
        float nearest, farthest;
        if (GetRadii(out nearest, out farthest, flattened)) {
            return (nearest + farthest) / 2;
        }
        if (IsCurved() && !flattened) {
            return wallVecs[0].radius;
        }
        return AreJointsSetUp() ? StoreyToWallSpace(midpoint).z : 0f;
    }

    // The radii (or distances from the wall's origin line) of its two main sides, nearest first.
    public bool GetRadii(out float nearestRadius, out float farthestRadius, bool flattened) {
        WallSide side0, side1;
        GetSides(out side0, out side1);
        if (side0 == null || side1 == null) {
            float mid = (IsCurved() && !flattened) ? wallVecs[0].radius : 0f;
            nearestRadius = mid - thickness / 2;
            farthestRadius = mid + thickness / 2;
            return false;
        }
        float r0 = side0.RadiusOrNormDist(flattened);
        float r1 = side1.RadiusOrNormDist(flattened);
        nearestRadius = Mathf.Min(r0, r1);
        farthestRadius = Mathf.Max(r0, r1);
        return true;
    }

    // Radius of side 0 of a curved wall: the inner side if the wall curves clockwise, else the outer.
    public float GetMainRadius() {
        WallSide side0 = GetSide(0);
        if (side0 != null && side0.radius > 0) {
            return side0.radius;
        }
        float r = wallVecs[0].radius;
        // Side 0 is inside on a clockwise curve: radius 5 with thickness 0.2 gives 4.9 clockwise
        // and 5.1 otherwise.
        return IsCurvedClockwise() ? r - thickness / 2 : r + thickness / 2;
    }

    //-------------------------------------------
    // Splitting

    // Split at a joint lying on the wall: this wall ends at the joint, the returned new wall goes on from it.
    public Wall Split(WallJoint joint) {
        // A joint at either end would leave one part empty.
        if (joint == null || joint == startJoint || joint == endJoint) {
            return null;
        }
        Wall newWall = Split(joint.pt, false, true, true);
        if (newWall == null) {
            return null;
        }
        // Both free ends at the joint are joined there: the new wall's start and this wall's end.
        joint.AddWall(newWall.wallVecs[0], UpdateOptions.Later);
        joint.AddWall(wallVecs[1], UpdateOptions.Later);
        joint.FixWallOrder();
        if (newWall.endJoint != null) {
            newWall.endJoint.FixWallOrder();
        }
        wallVecs[0].SetEndOfSpan();
        newWall.wallVecs[1].SetEndOfSpan();
        newWall.UpdateTransform();
        NeedUpdate();
        newWall.NeedUpdate();
        return newWall;
    }

    // Split at pt. This wall keeps start..pt and the returned new wall takes pt..end, with the openings,
    // objects and side parts beyond pt. The old end joint goes to the new wall; the two ends at pt are
    // left without a joint for the caller to join. A wall teeing in on side 0 goes with joinAux1, which links the
    // two parts of side 1 in their room; on side 1, joinAux2 links those of side 0.
    // Returns null, with nothing changed, when pt is at (or past) an end of the wall.
    public Wall Split(Vector3 pt, bool deleteEmptyJoints = true, bool joinAux1 = true, bool joinAux2 = true) {
        WallVec vec0 = wallVecs[0];
        WallVec vec1 = wallVecs[1];
        pt.y = 0;

        bool jointsSetUp = AreJointsSetUp();
        WallSide forwardSide, backwardSide;
        GetSides(out forwardSide, out backwardSide);

        float splitX = StoreySpaceToParametric(pt).x;
        float length = 0;
        if (jointsSetUp) {
            length = vec0.ArcLength();
        } else if (forwardSide != null) {      // Sides only, as in files from before joints
            length = Mathf.Max(StoreySpaceToParametric(forwardSide.start).x, StoreySpaceToParametric(forwardSide.end).x);
        }
        // Points within eps of an end are refused before anything is saved for undo or changed.
        if (splitX <= eps || splitX >= length - eps) {
            return null;
        }

        SaveForUndo(UndoType.SplitWall, "Split wall");

        // Both parts keep the circle of a curved wall
        bool curved = jointsSetUp && IsCurved();
        float radius = curved ? vec0.radius : -1;
        bool clockwise = curved && vec0.arcClockwise;
        if (curved) {
            vec0.curveMethod = DefineCurveUsing.Radius;
            vec0.radius = radius;
            vec0.arcClockwise = clockwise;
        }

        // wallVecs[1] runs from the end back, so its start joint is this wall's end joint. It must
        // be read before vec1 leaves that joint.
        WallJoint oldEnd = vec1.startJoint;
        Vector3 oldEndPt = oldEnd != null ? oldEnd.pt : TransformPoint(new Vector3(length, 0, 0));
        // Height is taken linearly along the wall: heights 3 and 4 with splitX 2 on a length of 8
        // give 3.25.
        float splitHeight = Mathf.Lerp(startHeight, endHeight, splitX / length);
        // Kept before SetEndHeight() changes it, for the new wall's end.
        float oldEndHeight = endHeight;

        Wall newWall = CreateWallObject(name, transform.parent, -1, vec0.curveMethod);
        WallVec newVec0 = newWall.wallVecs[0];
        WallVec newVec1 = newWall.wallVecs[1];
        newWall._thickness = _thickness;
        newWall.isThicknessLocked = isThicknessLocked;
        newWall.isHeightLocked = isHeightLocked;
        newWall.autoReachCeiling = autoReachCeiling;
        newWall.reachesCeiling = reachesCeiling;
        newWall.CopyAllMaterialsFrom(this);
        newVec0.CopyAllMaterialsFrom(vec0);
        newVec1.CopyAllMaterialsFrom(vec1);
        newVec0._room = vec0.room;
        newVec1._room = vec1.room;
        newVec0.alignmentOffset = vec0.alignmentOffset;
        newVec1.alignmentOffset = vec1.alignmentOffset;
        newVec1.SetLockLength(vec1.GetPrivateLockedLength());   // side 1 now starts on the new wall
        vec1.SetLockLength(-1);

        // The old end joint goes to the new wall; this wall's end is left free at pt
        if (oldEnd != null) {
            // The new wall is added first, so the joint still holds a wall when vec1 leaves it.
            oldEnd.AddWall(newVec1, UpdateOptions.Later);
            vec1.RemoveFromJoint(deleteEmptyJoints);
        }
        if (curved) {
            newVec0.curveMethod = DefineCurveUsing.Radius;
            newVec0.radius = radius;
            newVec0.arcClockwise = clockwise;
        }
        newWall.UpdateTransform(pt, oldEndPt);
        SetEndHeight(splitHeight);
        newWall.SetStartHeight(splitHeight);
        newWall.SetEndHeight(oldEndHeight);

        // Openings beyond pt
        for (int i = openings.Count - 1; i >= 0; i--) {
            Opening opening = openings[i];
            if ((opening.startDist + opening.endDist) / 2 <= splitX) {
                continue;
            }
            openings.RemoveAt(i);
            opening.startDist -= splitX;
            opening.endDist -= splitX;
            newWall.AddOpening(opening);
        }

        // Sides: the parts beyond pt go to the new wall
        WallSide newForward = null, newBackward = null;
        if (forwardSide != null) {
            Vector3 sidePt = PointOnSide(forwardSide, pt);
            // The forward side runs start to end, so the part beyond pt is sidePt..end, and it
            // takes over the link to the next side in the room.
            newForward = WallSide.Create(forwardSide.name, sidePt, forwardSide.end, false, newWall, forwardSide.room, null, false, forwardSide.radius, forwardSide.arcClockwise);
            newWall.AppendWallSide(newForward);
            forwardSide.SetEndPoints(forwardSide.start, sidePt);
            WallSide next = forwardSide.nextInRoom;
            forwardSide.nextInRoom = null;
            newForward.nextInRoom = next;
            if (joinAux2) {
                forwardSide.nextInRoom = newForward;
            }
            newVec0.SetWallSide(newForward);
        }
        if (backwardSide != null) {
            Vector3 sidePt = PointOnSide(backwardSide, pt);
            // The backward side runs from the wall's end to its start, so its first part
            // (start..sidePt) is the one beyond pt and goes to the new wall, with the link back to
            // the previous side in the room.
            newBackward = WallSide.Create(backwardSide.name, backwardSide.start, sidePt, false, newWall, backwardSide.room, null, false, backwardSide.radius, backwardSide.arcClockwise);
            newWall.AppendWallSide(newBackward);
            backwardSide.SetEndPoints(sidePt, backwardSide.end);
            WallSide prev = backwardSide.prevInRoom;
            backwardSide.prevInRoom = null;
            newBackward.prevInRoom = prev;
            if (joinAux1) {
                newBackward.nextInRoom = backwardSide;
            }
            // If the old backward side began the room's chain, the new part, which now comes
            // before it, begins it instead.
            if (backwardSide.room != null && backwardSide.room.firstSide == backwardSide && prev == null) {
                backwardSide.room.firstSide = newBackward;
            }
            newVec1.SetWallSide(newBackward);
        }

        // The cap at the old end goes with it
        WallSide capSide = null;
        while ((capSide = ForEachWallSide(capSide)) != null) {
            if (capSide.isCap && (capSide.start - oldEndPt).sqrMagnitude < (capSide.start - pt).sqrMagnitude) {
                WallSide cap = capSide;
                // Restarts the walk from the first side, because the removed cap no longer links
                // into this wall's ring and could not lead on to the rest.
                capSide = null;
                RemoveSideFromWall(cap);
                newWall.AppendWallSide(cap);
            }
        }

        // Objects on or snapped to the parts beyond pt
        MoveObjectsBeyond(forwardSide, newForward, splitX);
        MoveObjectsBeyond(backwardSide, newBackward, splitX);

        NeedUpdate();
        newWall.NeedUpdate();
        return newWall;
    }

    Vector3 PointOnSide(WallSide side, Vector3 pt) {
        Vector3 result;
        if (side.radius > 0 && IsCurved()) {
            Vector3 c = arcCentre;
            Vector3 d = pt - c;
            d.y = 0;
            result = c + d.normalized * side.radius;
        } else {
            Vector3 along = side.end - side.start;
            along.y = 0;
            float len = along.magnitude;
            // The projection is not clamped, so the point may lie beyond the side's ends. A side
            // shorter than eps gives its start.
            float t = len > eps ? Vector3.Dot(pt - side.start, along) / (len * len) : 0;
            result = side.start + along * t;
        }
        // The side's own height is kept, not pt's.
        result.y = side.start.y;
        return result;
    }

    void RemoveSideFromWall(WallSide side) {
        WallSide prev = side.PrevInWall();
        if (prev != null && prev != side) {
            prev.nextInWall = side.nextInWall;
        }
        if (firstSide == side) {
            // A side that is the only one in its ring links to itself, so the wall is left with no
            // first side.
            firstSide = (side.nextInWall != null && side.nextInWall != side) ? side.nextInWall : null;
        }
        side.nextInWall = null;
    }

    void MoveObjectsBeyond(WallSide oldSide, WallSide newSide, float splitX) {
        if (oldSide == null || newSide == null) {
            return;
        }
        // Runs backwards because PickUp and PutDown take children away from this side.
        for (int i = oldSide.transform.childCount - 1; i >= 0; i--) {
            ObjectInfo obj = oldSide.transform.GetChild(i).GetComponent<ObjectInfo>();
            if (obj != null && StoreySpaceToParametric(obj.transform.position).x > splitX) {
                obj.PickUp(false, true, false, true);
                obj.PutDown(newSide.gameObject, true, true, false);
            }
        }
        if (storey == null) {
            return;
        }
        for (ObjectInfo obj = storey.firstObject; obj != null; obj = obj.nextInStorey) {
            // Copied so all three snaps are set together and the unchanged ones are kept as they
            // were.
            WallSide[] snapped = { obj.snappedWall, obj.snappedWall2, obj.snappedWall3 };
            bool changed = false;
            for (int i = 0; i < snapped.Length; i++) {
                if (snapped[i] == oldSide && StoreySpaceToParametric(obj.transform.position).x > splitX) {
                    snapped[i] = newSide;
                    changed = true;
                }
            }
            if (changed) {
                obj.SnapToWall(snapped[0], snapped[1], snapped[2]);
            }
        }
    }

    //-------------------------------------------
    // Moving the wall sideways, as one drag between StartMoveWall() and EndMoveWall()

    public static void StartMoveWall(bool updateUndo = false) {
        if (updateUndo) {
            UndoAction.StartLongAction();
            UndoAction.Open(UndoType.MoveWall);
        }
        needEndWallUndo = updateUndo;
        movedWalls = new List<Wall>();
        movedWallStartDots = new List<float>();
        snappedObjs = new List<ObjectInfo>();
    }

    public static void EndMoveWall() {
        // The drag's lists are cleared before the walls are processed, so merging or updating
        // below does not see a drag still open.
        List<Wall> walls = movedWalls;
        List<float> startDots = movedWallStartDots;
        movedWalls = null;
        movedWallStartDots = null;
        snappedObjs = null;
        needEndWallUndo = false;
        if (walls == null) {
            return;
        }

        for (int i = 0; i < walls.Count; i++) {
            Wall wall = walls[i];
            if (!IsValid(wall) || !wall.AreJointsSetUp()) {
                continue;
            }
            if (!Utils.AlmostEqual(wall.GetSidewaysDot(), startDots[i], eps)) {
                MainSystem.recentUpdatedArea.AddWall(wall);
            }
            wall.FixNeighbouringSideLengths(false);
            WallVec wallVec = wall.wallVecs[0];
            wallVec.otherWay.ConsiderMerging(null);
            // Merging the other way may delete the wall, so it is checked again before merging
            // this way.
            if (IsValid(wall)) {
                wallVec.ConsiderMerging(null);
            }
        }
    }

    // Moves the wall sideways by newPt - oldPt, both ends along their neighbouring walls.
    // Returns where oldPt went (after any snapping), or null if the wall could not be moved (or was deleted).
    public Vector3? MoveWall(Vector3 newPt, Vector3 oldPt, float snapDist = 0.5f, bool doSnap = true) {
        if (!AreJointsSetUp()) {
            return null;
        }
        bool singleMove = movedWalls == null;
        if (singleMove) {
            StartMoveWall();
        }
        // The sideways position is recorded only the first time a wall joins a drag, so
        // EndMoveWall compares against where it was before the whole drag.
        if (!movedWalls.Contains(this)) {
            movedWalls.Add(this);
            movedWallStartDots.Add(GetSidewaysDot());
            AddSnappedObjects(snappedObjs);
        }
        SaveForUndo(UndoType.MoveWall, "Move wall");

        float dist = doSnap ? snapDist : 0f;
        Vector3? moved = wallVecs[0].MoveWall(newPt, oldPt, ref dist);
        if (moved != null && IsValid(this) && AreJointsSetUp()) {
            // The first move used up dist through ref, so it is reset. The other WallVec is moved
            // to where the first one ended up after snapping, so both ends move alike.
            dist = doSnap ? snapDist : 0f;
            wallVecs[1].MoveWall(oldPt + moved.Value, oldPt, ref dist);
        }
        if (IsValid(this)) {
            NeedUpdate();
        }

        if (singleMove) {
            EndMoveWall();
        }
        if (moved == null) {
            return null;
        }
        return oldPt + moved.Value;
    }

    float GetSidewaysDot() {
        // Changes only when the wall moves across its own direction, not along it.
        return Vector3.Dot(midpoint, GetNormalUncurved3D());
    }

    // Adds the objects of the storey that are snapped to this wall.
    public void AddSnappedObjects(List<ObjectInfo> objects) {
        if (storey == null || objects == null) {
            return;
        }
        for (ObjectInfo obj = storey.firstObject; obj != null; obj = obj.nextInStorey) {
            // The same object is never added twice, though the wall may be moved many times in one
            // drag.
            if (obj.IsSnappedToWall(this) && !objects.Contains(obj)) {
                objects.Add(obj);
            }
        }
    }
}
