/*
 * Holds the working geometry of one wall, spanning firstVec to lastVec, that moves with a dragged
 * room. The constructor captures the centre line, heights, curve and the inner and outer corner
 * points against stationary neighbours, then recentres the end points between those corners.
 * IsIntersecting tests a candidate offset against every valid wall on MovingRoom.storey and can
 * also pick a parallel wall to snap to. DropWall turns the result into a real Wall at the current
 * MovingRoom.movingOffset. As an ICurveUser it reports end points shifted by that offset, so its
 * Curve follows the drag. next and prev link moving walls into a chain kept consistent by SetNext.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovingRoomWall : ICurveUser
// When it is created, it has yet to be assigned a Wall.
{
    public string	name;
    public Vector3	startPt;
    public Vector3	endPt;
    public Vector3	dir;
    public Vector3	innerStart;
    public Vector3	innerEnd;
    public Vector3	outerStart;
    public Vector3	outerEnd;
    public float	thickness;
    public float	lockedLength;
    public float	startHeight;
    public float	endHeight;
    public Curve	curve;
    public Vector3	origArcCentre = Vector3.zero;
    public bool		isUnlockedExterior;
    public MovingRoomWall next;
    public MovingRoomWall prev;

    /// <summary>
    /// Stays null until DropWall creates a wall.
    /// </summary>
    public Wall		createdWall { get; private set; }
    /// <summary>
    /// Signed projection onto the construction-time dir: startPt (0,0,0), endPt (3,0,0.1) and dir
    /// (1,0,0) give 3. The value turns negative if the end moves behind the start.
    /// </summary>
    public float	length { get { return Vector3.Dot( endPt - startPt, dir ); } }


    public MovingRoomWall( WallVec firstVec, WallVec lastVec, List<ArchRoom> rooms )
    {
        createdWall = null;
        name = firstVec.wall.name;
        startPt = firstVec.offsetStartPt;
        endPt = lastVec.offsetEndPt;
        dir = (endPt - startPt).normalized;
        thickness = firstVec.wall.thickness;
        // True when the thickness is not locked and the wall either faces outside or borders a
        // room outside the moving set.
        isUnlockedExterior = (!firstVec.wall.isThicknessLocked && (firstVec.HasExteriorSide()||!rooms.Contains(firstVec.otherWay.room)));
        startHeight = firstVec.GetHeight(WhichEnd.Start);
        endHeight   = firstVec.GetHeight(WhichEnd.End);

        if (firstVec == lastVec)
            lockedLength = firstVec.GetLockedLength();
        	// Only RoomClipboard single wall moves can be locked.
        	// But it might be a multi-vec move (eg, moving a multi-wall split room such as T), in which case lockedLength is ignored.
        else
            lockedLength = -1;

        curve = new Curve(this, DefineCurveUsing.Radius);
        // The curve is always read from wallVecs[0]. It is reversed when firstVec is the opposite
        // side, so the arc runs from our start to our end.
        bool reverseCurve = (firstVec != firstVec.wall.wallVecs[0]);
        curve.Set( firstVec.wall.wallVecs[0].curve, reverseCurve );
        // Keeps the arc centre as captured before any drag.
        origArcCentre = curve.arcCentre;
        next = prev = null;

        // The inner corners use the wall's real half thickness, before the exterior adjustment
        // below.
        float halfThickness = thickness/2;
        WallVec vec = firstVec.prevInRoom;   // on the left, not moving with us, thickness may have changed
        float   vecHalfThickness = vec.wall.thickness/2;
        // If no corner can be computed with the neighbour, the inner point falls back to half a
        // thickness along the curve normal from the centre line.
        if ( ! firstVec.GetPrevCornerPoint(out innerStart, vec, halfThickness, vecHalfThickness) )
            innerStart = startPt + halfThickness*curve.GetNormal(startPt, true);

        vec = lastVec.nextInRoom;   // on the right, not moving with us, thickness may have changed
        vecHalfThickness = vec.wall.thickness/2;
        if ( ! lastVec.GetNextCornerPoint(out innerEnd, vec, halfThickness, vecHalfThickness) )
            innerEnd = endPt + halfThickness*curve.GetNormal(endPt, true);

        float innerWallThickness = ConversionExtensions.GetBaseUnitValue( CameraController.self.settings.innerWallThickness );
        // An unlocked exterior wall is rebuilt at inner-wall thickness with its inner face kept in
        // place. With thickness 0.3 and inner thickness 0.1, halfThickness becomes 0.1-0.15 =
        // -0.05, so the outer face lands 0.05 on the inner side of the centre. That is 0.1 from
        // the inner face at 0.15.
        if (firstVec.HasExteriorSide() && !firstVec.wall.isThicknessLocked)
        {
            halfThickness = innerWallThickness - thickness/2;
            thickness = innerWallThickness;
        }

        WallVec otherVec = firstVec.otherWay;
        vec = otherVec.nextInRoom;   // on the left, not moving with us, thickness may have changed
        // The walk around the start joint ends on the first neighbour whose wall has IsMoving, or
        // back on firstVec if there is none.
        for( ; vec != firstVec; vec = vec.nextInJoint ) // nextInJoint spans not-IsMoving walls
            if (vec.wall.HasBit(WallFlags.IsMoving))
                break;
        vecHalfThickness = vec.wall.thickness/2;
        // The neighbour gets the same inner-thickness adjustment, so the corner matches the
        // thickness it will have after the move.
        if (vec.HasExteriorSide() && !vec.wall.isThicknessLocked)
            vecHalfThickness = innerWallThickness - vec.wall.thickness/2;
        if ( ! otherVec.GetPrevCornerPoint(out outerStart, vec, halfThickness, vecHalfThickness) )
            outerStart = startPt - halfThickness*curve.GetNormal(startPt, true);

        otherVec = lastVec.otherWay;
        vec = otherVec.prevInRoom;   // on the left, not moving with us, thickness may have changed
        // The same walk at the far end steps across each wall to its previous side in the room,
        // stopping at a moving wall or back at lastVec.
        for( ; vec != lastVec; vec = vec.otherWay.prevInRoom )
            if (vec.wall.HasBit(WallFlags.IsMoving))
                break;
        vecHalfThickness = vec.wall.thickness/2;
        if (vec.HasExteriorSide() && !vec.wall.isThicknessLocked)
            vecHalfThickness = innerWallThickness - vec.wall.thickness/2;
        if ( ! otherVec.GetNextCornerPoint(out outerEnd, vec, halfThickness, vecHalfThickness) )
            outerEnd = endPt - halfThickness*curve.GetNormal(endPt, true);

        // The centre line is recentred between the faces. In the exterior example the faces at
        // 0.15 and 0.05 move the centre to 0.1 on the inner side.
        startPt = (innerStart+outerStart)/2;
        endPt   = (innerEnd+outerEnd)/2;
    }


    /// <summary>
    /// Keeps the links symmetric and single. If A.next is B and C.next is D, then A.SetNext(D)
    /// clears C.next and B.prev, sets D.prev to A and A.next to D. Passing null unlinks the current
    /// next.
    /// </summary>
    public void SetNext( MovingRoomWall _next )
    {
        if (next == _next)
            return;
        if (_next != null && _next.prev != null)
            _next.prev.next = null;
        if (next != null)
            next.prev = null;
        if (_next != null)
            _next.prev = this;
        next = _next;
    }


    /// <summary>
    /// Moves the wall by offset and checks it against every valid wall on the storey. Without
    /// doSnap it returns true at the first crossing. With doSnap it scans all walls and reports the
    /// nearest parallel wall within snapDist, plus innerWallThickness, through the out values.
    /// </summary>
    public bool IsIntersecting( Vector3 offset, bool doSnap, float snapDist, out bool closeEnoughToSnap, out Vector3 snapDir, out float snapOffset, out WallVec snapWallVec )
    {
        closeEnoughToSnap = false;
        snapDir = Vector3.zero;
        snapOffset = 0;
        snapWallVec = null;
        bool intersecting = false;
        float innerWallThickness = ConversionExtensions.GetBaseUnitValue( CameraController.self.settings.innerWallThickness );

        Vector3 snapVec = Utils.CounterClock90(dir);

        Vector3 start = startPt + offset;
        Vector3 end   = endPt   + offset;
        Vector3 inStart = innerStart + offset;
        Vector3 inEnd   = innerEnd + offset;

        for (Wall wall=MovingRoom.storey.firstWall; wall!=null; wall=wall.nextWall)
            if (Wall.IsValid(wall))
            {
                if (Utils.AlmostParallel(wall.wallVecs[0].dir, dir, 0.001f)) // Check for collinear shared wall
                {
                    if (doSnap)
                    {
                        // Uses the side of the parallel wall that runs against our direction, that
                        // is, the side facing us.
                        int		otherVecIndex = (Vector3.Dot(wall.wallVecs[0].dir,dir) < 0) ? 0 : 1;
                        WallVec otherVec = wall.wallVecs[otherVecIndex];
                        float	otherThickness = wall.thickness;
                        if (otherVec.isInterior && !otherVec.otherWay.isInterior && !wall.isThicknessLocked)
                            otherThickness = innerWallThickness;
                        float halfAbsThick1 = Mathf.Max(otherThickness,thickness);
                        if (otherVec.startJoint==null || otherVec.endJoint==null)
                            Utils.LogError("MovingRoomWall.IsIntersecting(): bad wallVec: " + otherVec.LongName() );
                        else if (Vector3.Dot(start,dir)<Vector3.Dot(otherVec.offsetStartPt,dir) &&
                                Vector3.Dot(end,  dir)>Vector3.Dot(otherVec.offsetEndPt,  dir))
                        {
                            // Perpendicular gap from our moved inner start to the other side's
                            // offset line, plus half the other wall's thickness, minus the larger
                            // of the two thicknesses.
                            float offsetToOther = Vector3.Dot(otherVec.offsetStartPt - inStart, snapVec);
                            offsetToOther += wall.thickness/2;
                            offsetToOther -= halfAbsThick1;
                            if ( Mathf.Abs(offsetToOther) < snapDist+innerWallThickness )
                            {
                                closeEnoughToSnap = true;
                                snapDir = snapVec;
                                snapOffset = offsetToOther;
                                // Narrowing snapDist to this candidate's distance means a later
                                // wall replaces it only if it is closer.
                                snapDist = Mathf.Abs(offsetToOther) - innerWallThickness;
                                snapWallVec = otherVec;
                            }
                        }
                    }
                }
                else // intersecting
                {
                    int intersections = 0;
                    for (int side=0; side<2; side++)
                    {
                        WallVec		otherVec = wall.wallVecs[side];
                        WallSide	otherSide = otherVec.wallSide;
                        // A side without a WallSide is skipped and cannot add an intersection.
                        if (otherSide == null)
                            continue;
                        Vector3		otherInPt = otherSide.start;
                        Vector3		otherOutPt = otherSide.end;
                        WallSide	otherOutSide = otherSide.nextInRoom;
                        WallSide	otherInSide = otherSide.prevInRoom;
                        // Predicted snap offsets move the side's end points to where its own
                        // pending snap would put them, recomputed against the neighbouring sides.
                        float		sideOffset = otherVec.PredictSnappedSideOffset();
                        float		outOffset = otherOutSide.PredictSnappedSideOffset();
                        float		inOffset = otherInSide.PredictSnappedSideOffset();
                        WallVec		otherOtherVec;
                        Vector3		pt;
                        if ( sideOffset!=0 || inOffset!=0 )
                            if ( (otherOtherVec=otherInSide.GetWallVec()) != null )
                            {
                                float a = sideOffset + otherVec.sideOffset;
                                inOffset += otherOtherVec.sideOffset;
                                if ( otherVec.GetIntersectionPt( out pt, WhichEnd.Start, otherOtherVec, null, MayExtend.Both, a, inOffset ) )
                                    otherInPt = pt;
                            }
                        if ( sideOffset!=0 || outOffset!=0 )
                            if ( (otherOtherVec=otherOutSide.GetWallVec()) != null )
                            {
                                float a = sideOffset + otherVec.sideOffset;
                                outOffset += otherOtherVec.sideOffset;
                                if ( otherVec.GetIntersectionPt( out pt, WhichEnd.End, otherOtherVec, null, MayExtend.Both, a, outOffset ) )
                                    otherOutPt = pt;
                            }

                        // A crossing is counted when our curve, bounded by the moved inner points,
                        // meets this side's curve between its end points, with neither curve
                        // extended.
                        if (curve.GetIntersectionPt(out pt, WhichEnd.Start, otherVec.curve, null, MayExtend.Neither_OmitEnds, thickness/2, 0, null, null, null, inStart, inEnd, otherInPt, otherOutPt))
                            intersections++;
                    }
                    // Only a crossing on both sides of the other wall counts as intersecting it.
                    if (intersections == 2)
                    {
                        intersecting = true;
                        if (!doSnap)
                            return true;
                    }
                } // intersecting
            }

        return intersecting;
    } // MovingRoomWall.IsIntersecting()


    internal void DropWall()
    {
        Vector3 offset = MovingRoom.movingOffset;
        // Builds the wall from the centre points shifted by the current drag offset and snaps both
        // ends. If creation fails, createdWall keeps its previous value.
        Wall wall = Wall.CreateWall( startPt+offset, endPt+offset, thickness, startHeight, null, Wall.Option_SnapBoth, 0.001f, -1 );
        if (wall == null)
            return;
        wall.SetStartHeight(startHeight);
        wall.SetEndHeight(endHeight);
        WallVec vec = wall.wallVecs[0];
        // Copies the captured arc, so a curved wall stays curved after the drop.
        vec.arcCentre = curve.arcCentre;
        vec.radius = curve.radius;
        vec.arcClockwise = curve.arcClockwise;
        createdWall = wall;
        if (wall != null)
            wall.MergeIntoScene();
    }


    /// <summary>
    /// Draws the shifted centre line in magenta with cyan ends, the inner face in red, and the
    /// outer face in blue, or black for an unlocked exterior wall. The larger cube marks each
    /// start.
    /// </summary>
    public void DebugDraw( float duration=0 )
    {
        Transform thisTransform = MovingRoom.storey.transform;
        Vector3 start = startPt+MovingRoom.movingOffset;
        Vector3 end   = endPt+MovingRoom.movingOffset;
        Utils.DebugDrawCube( start, Color.cyan, duration, thisTransform, 0.08f );
        Utils.DebugDrawCube( end, Color.cyan, duration, thisTransform, 0.05f );
        Utils.DebugDrawLine( start, end, Color.magenta, duration, thisTransform );
        Vector3 inStart = innerStart + MovingRoom.movingOffset;
        Vector3 inEnd   = innerEnd   + MovingRoom.movingOffset;
        Utils.DebugDrawCube( inStart, Color.red, duration, thisTransform, 0.08f );
        Utils.DebugDrawCube( inEnd,   Color.red, duration, thisTransform, 0.05f );
        Utils.DebugDrawLine( inStart, inEnd, Color.red, duration, thisTransform );
        Color color = Color.blue;
        if (isUnlockedExterior)
            color = Color.black;
        Vector3 outStart = outerStart + MovingRoom.movingOffset;
        Vector3 outEnd   = outerEnd   + MovingRoom.movingOffset;
        Utils.DebugDrawCube( outStart, color, duration, thisTransform, 0.08f );
        Utils.DebugDrawCube( outEnd, color, duration, thisTransform, 0.05f );
        Utils.DebugDrawLine( outStart, outEnd, color, duration, thisTransform );
    }


    /// <summary>
    /// The curve end points follow MovingRoom.movingOffset, while the chord direction stays the one
    /// fixed at construction.
    /// </summary>
    public Vector3	GetCurveStart()	{ return startPt + MovingRoom.movingOffset; }
    public Vector3	GetCurveEnd()	{ return endPt   + MovingRoom.movingOffset; }
    public Vector3	GetChordDirection()	{ return dir; }
    public string	GetCurveName()	{ return "MovingWall" + GetCurveStart().ToString("f2") + "-" + GetCurveEnd().ToString("f2"); }
}
