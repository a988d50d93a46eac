using System;
using System.Collections.Generic;
using Walkthrough2D;
using UnityEngine;

using Sketch = Walkthrough2D.Sketch;
using Debug = UnityEngine.Debug;

/// <summary>
/// Internal Wall
/// </summary>
public partial class Wall : BaseObject, Sketch.Directable
{
	/// <summary>
	/// Parallel walls further apart than half their combined thickness plus this gap are not
	/// merged.
	/// </summary>
	const float minWallSeparation = 0.3f;

    /// <summary>
    /// These are bit flags for CreateWall's options. SnapBoth is 3, and Default is 5, meaning snap
    /// start and fix neighbouring locks.
    /// </summary>
    public const int Option_SnapStart = 1;
    public const int Option_SnapEnd = 2;
    public const int Option_SnapBoth = Option_SnapStart + Option_SnapEnd;
    public const int Option_FixNeighbouringLocks = 4;
    public const int Option_InheritFromNeighbour = 8;
    public const int Option_UpdateUndo = 16;
    public const int Option_Default = Option_SnapStart + Option_FixNeighbouringLocks;

    float externalHeight;            // after user has changed externalHeight, it's not clear what value internalHeight should take
    float _sideArcHeight;        // 0 if wall is a straight line
    public Vector3 stableSideDir;
    public WallSide firstSide;
    public List<Opening> openings;  // It's important that we store this in a data structure that's preserved when paths are copied, so that side recalcuation is clean
    public MaterialReference[] materialRefs;        // matches areaIndices in ReadIFC.GetMeshArea
    public WallVec[] wallVecs;

    // Properties set in Editor mode
    float beforeHideInternalHeight;
    float beforeHideThickness;

    // Properties updated by SetupForWebplayer
    // Mesh views may be null if this building was created as seperate 2d,3d buildings rather than as a shared Building
    public GameObject floorStrips;
    public GameObject ceilingStrips;


    /// <summary>The vertical offset amount at start of path</summary>
    public float startHeight { get { return _startHeight; } set {  _startHeight = value;  NotifyHeightChange(); } }
    /// <summary>The vertical offset amount at end of path</summary>
    public float endHeight { get { return _endHeight; } set { _endHeight = value;  NotifyHeightChange(); } }
    float _startHeight, _endHeight;
    /// <summary>
    /// The shared tolerance for void checks and merge comparisons.
    /// </summary>
    const float eps = 0.001f;

    GameObject startHeightIndicatorGO;
    GameObject endHeightIndicatorGO;
    Dimension3D heightDimensions;

    public Wall nextWall { get; private set; }
    public Wall prevWall { get; private set; }

    // Properties to be saved in Path file
    public Storey storey { get; private set; }

    /// <summary>The start of the path (in metres, in Unity units)</summary>
    public WallJoint startJoint { get { return wallVecs[0].startJoint; } }
    /// <summary>The end of the path (in metres, in Unity units)</summary>
    public WallJoint endJoint { get { return wallVecs[1].startJoint; } }
    /// <summary>The start of the path (in metres, in Unity units)</summary>
    public Vector3 startPt { get { return wallVecs[0].startPt; } }
    /// <summary>The end of the path (in metres, in Unity units)</summary>
    public Vector3 endPt { get { return wallVecs[1].startPt; } }

    /// <summary>The middle of the path (in metres, in Unity units)</summary>
    public Vector3 midpoint { get { return (startPt + endPt) / 2; } }

    // Getters to provide source data for external wall and door planning algorithm

    ///// <summary>The start of the path shifted towards the internal direction of the path by the thickness of the Path. Used by Architechts Path Planner</summary>
    public Vector3 offsetStartPt { get { return wallVecs[0].offsetStartPt; } }
    /// <summary>The end of the path shifted towards the external direction of the path by the thickness of the Path. Used by Architechts Path Planner</summary>
    public Vector3 offsetEndPt { get { return wallVecs[1].offsetStartPt; } }         // Used by Architechts Path Planner
    /// <summary>The middle of the path shifted towards the external direction of the path by the half thickness of the Path. Used by Architechts Path Planner</summary>
    public Vector3 offsetMidPt { get { return wallVecs[0].offsetMidPt; } }

    /// <summary>This is used to calculate the height of the wall at the point where it connects other things</summary>
    public float internalHeight { get { return Mathf.Max(startHeight, endHeight); } }
    /// <summary>
    /// The lower of the two end heights.
    /// </summary>
    public float minInternalHeight { get { return Mathf.Min(startHeight, endHeight); } }

    // Properties set in Editor mode
    public bool isWallShown { get; private set; }

    /// <summary>
    /// If the new non-zero value would flip the stable side, the wall is first straightened under a
    /// lock. Then the lock is released, the wall is rebuilt from its wallVecs and the new stable
    /// side is chosen. Only after that is the value applied. Setting the same value does nothing.
    /// </summary>
    public float sideArcHeight
    {
        get { return _sideArcHeight; }
        set {
            if (value != _sideArcHeight) {
                if (PredictStableSideIndex(value) != stableSideIndex && value != 0) {
                    if (_sideArcHeight != 0) {
                        LockStableCurveSides(LockStableSide.UntilEndOfOperation);
                        _sideArcHeight = 0;
                        NeedCurveUpdate();
                    }
                    lockStableCurveSides = LockStableSide.Off;
                    UpdateAllFromWallVecs();
                    UpdateCurveStableSide(value);
                }
                LockStableCurveSides(LockStableSide.UntilEndOfOperation);
                _sideArcHeight = value; 
                NeedCurveUpdate();
            }
        }
    }

    public Vector3 arcCentre {
        get { return wallVecs[0].arcCentre; }
        set { wallVecs[0].arcCentre = value; }
    }
    public int flags { get; private set; }

    /// <summary>True if the wall reaches up to the ceiling</summary>
    public bool reachesCeiling
    {
        get { return HasBit(WallFlags.ReachesCeiling); }
        // Only an actual change has any effect. Every wall at either joint, this one included, is
        // marked for update, because the height change affects them too.
        set { if (HasBit(WallFlags.ReachesCeiling) != value) { SetBitTo(WallFlags.ReachesCeiling, value);
                    if (startJoint != null)
                    {
                        WallVec wvec = null;
                        // ForEachWallVec is passed the previous item, starting from null, and
                        // returns null once it has run out.
                        while ((wvec = startJoint.ForEachWallVec(wvec)) != null)
                            wvec.wall.NeedUpdate();
                    }
                    if (endJoint != null) {
                        WallVec wvec = null;
                        while ((wvec = endJoint.ForEachWallVec(wvec)) != null)
                            wvec.wall.NeedUpdate();
                    }
                    NotifyHeightChange();
                } } }

    public bool autoReachCeiling { get { return HasBit(WallFlags.AutoReachCeiling); } set { SetBitTo(WallFlags.AutoReachCeiling, value); NotifyHeightChange(); } }
    public bool isBeingDeleted { get { return HasBit(WallFlags.IsBeingDeleted); } set { SetBitTo(WallFlags.IsBeingDeleted, value); } }
    public bool isThicknessLocked { get { return HasBit(WallFlags.ThicknessLocked); } set { SetBitTo(WallFlags.ThicknessLocked, value); } }
    public bool isHeightLocked { get { return HasBit(WallFlags.HeightLocked); } set { SetBitTo(WallFlags.HeightLocked, value); } }
    public bool isTransformBasedOnWallVecs { get { return HasBit(WallFlags.IsTransformBasedOnWallVecs); } set { SetBitTo(WallFlags.IsTransformBasedOnWallVecs, value); } }     // False for a straight wall, where up is always Vector3.up, and transform is always in line with startPt AND direction

    public bool needMeshUpdate { get { return HasBit(WallFlags.NeedMesh); } }

    /// <summary>
    /// The value is 1 when the CurveStableOtherSide bit is set and 0 otherwise.
    /// </summary>
    public int stableSideIndex { get { return HasBit(WallFlags.CurveStableOtherSide) ? 1 : 0; } }
    public static LockStableSide lockStableCurveSides { get { return _lockStableCurveSides; } set {
            if (_lockStableCurveSides == value)
                return;
            _lockStableCurveSides = value;
        } }

    public Vector3 direction { get { return GetDirection(); } }

    /// <summary>
    /// A negative value means no thickness has been assigned yet.
    /// </summary>
    float _thickness = -1f;
    float heightIndicatorYOffset = 0.5f;

    Wall() {
        isWallShown = true;
        nextWall = prevWall = null;
        firstSide = null;
        openings = new List<Opening>(); 
        flags = 96;
        stableSideDir = Vector3.zero;
    }

    /// <summary>Returns true if this wall is zero height (so it doesn't show as a mass model, and it can be ignored when making exterior walls and doors</summary>
    public bool isVoid { get { return internalHeight <= eps || thickness <= eps; } }

    /// <summary>Initialise flags to default and create WallVecs</summary>
    public void InitNewWall(DefineCurveUsing curveMethod = DefineCurveUsing.ArcHeight)
    {
        // The wallVec pair must exist before materials are set on it.
        WallVec.CreatePair(this, curveMethod);

        materialRefs = MaterialReference.CreateArray(3);
        wallVecs[0].UpdateMaterialsFromRoomType();
        wallVecs[1].UpdateMaterialsFromRoomType();

        storey = CameraController.self.GetStorey(gameObject);
        // The wall is appended to the tail of its storey's doubly linked wall list. If there is no
        // storey, the wall is left unlinked.
        if (storey != null)
        {
            nextWall = null;
            prevWall = storey.lastWall;
            if (storey.lastWall != null)
                storey.lastWall.nextWall = this;
            else
                storey.firstWall = this;
            storey.lastWall = this;
        }
        CameraController.self.InformNewWall(this);
        SceneTrackers.CreateWall(this);
    }

    /// <summary>
    /// Unlinking relies on prevWall being set whenever this is not the first wall, and on nextWall
    /// being set whenever it is not the last.
    /// </summary>
    private void RemoveFromList()
    {
        if (storey != null)
        {
            if (storey.firstWall == this)
                storey.firstWall = nextWall; else prevWall.nextWall = nextWall;
            if (storey.lastWall == this)
                storey.lastWall = prevWall; else nextWall.prevWall = prevWall;
            nextWall = prevWall = null;
            storey = null;
        }
    }


    // Create GameObject immediately, but make it inactive, so that we can set all the parameters, and make changes
    // We want to ensure that 'new' behaves like 'Activate' : call our constructor, then reposition to our parent (so no need for the client to call SetParent first. Originally they did.
    // Then 'Activate' applies all the parameters - as there are a few properties we can't initialise in our constructor at the moment,
    public static Wall CreateWallObject(string _name, Transform parent = null, int viewId = -1, DefineCurveUsing curveMethod = DefineCurveUsing.ArcHeight)
    {
        Wall wall = (Multiplayer.Instantiate(ReadIFC.self.wallPrefab, _name, parent)).GetComponent<Wall>();
        if (wall != null)
        {
            wall.InitNewWall(curveMethod);
            // A net id is assigned only when the caller supplies a non-negative viewId.
            if (viewId >= 0)
                Multiplayer.SetNetId(wall.gameObject, viewId);        // Needed when creating Wall on  server, but not on clients
        }
        // The new wall is recorded for undo only while an undo action is open.
        if (UndoAction.isOpen)
        {
            UndoAction.AddNewWall(wall);
            UndoAction.Log("New wall: " + wall.description);
        }
        return wall;
    }

    /// <summary>
    /// Builds a straight wall from start to end, snapping to existing joints within snapDist. It
    /// picks the thickness, creates the four sides and attaches them to the adjacent rooms,
    /// creating an exterior room if there is none.
    /// </summary>
    public static Wall CreateWall(Vector3 start, Vector3 end, float _thickness, float height, Storey _storey = null,
                                    int options = Option_Default,
                                    float snapDist = -1, int viewId = -1
                                    )
    {
        CameraController cam = CameraController.self;

        if (_storey == null)
            _storey = cam.currentStorey;

        if (Utils.HasBit(options, Option_UpdateUndo))
            UndoAction.Open(UndoType.CreateWall);
        // A negative snapDist means the default of 0.5, which is the same in 2D and 3D mode.
        if (snapDist < 0)
        {
            if (cam.is2DMode)
                snapDist = 0.5f;
            else
                snapDist = 0.5f;
        }

        WallJoint startJoint = null, endJoint = null;
        Vector3 dir; // future wall direction
        float extraSideOffset = 0;

        SettingsController sett = cam.settings;
        // This is true when the caller passes a negative thickness. The inner wall thickness is
        // then used, and may later be swapped for the outer thickness.
        bool thicknessSpecified = _thickness < 0;
        if (thicknessSpecified)
        {
            _thickness = sett.innerWallThickness.FloatValue;
        }

        // Joints are found or created only once wall sides have been set up. Otherwise the joints
        // stay null.
        if (WallVec.wallSidesHaveBeenSet)
        {
            if (Utils.HasBit(options, Option_SnapStart))
                startJoint = WallJoint.Find(_storey, start, snapDist);
            if (startJoint != null)
            {
                Vector3 alongDir = (end - start);       // This is the direction of the new wall, but we can call it wall 0 before we've constructed it
                alongDir.y = 0;
                alongDir.Normalize();
                // dir is the horizontal perpendicular to the drawn direction, and it is used to
                // shift the start sideways.
                dir = Utils.Clock90(alongDir);
                Vector3 origStart = start;
                // The original start is kept so that the end can be shifted by the same sideways
                // amount.
                start = startJoint.pt;


                if (thicknessSpecified)
                {
                    // Establish whether we're in an interior or exterior room, to set the wall thickness accordingly
                    // Kludge: this assumes that start joint is on the exterior of the building, so visit the room after this one in order, if it exists
                    // We should really be checking for containment in  Storey._storeys[0].FindRoomContaining(pt), but this often exits before new room gets title "Internal Room"
                    WallVec nextWall = startJoint.GetNextWall(alongDir);
                    if (nextWall != null)
                    {
                        Vector3 midpoint = (start + end) / 2;
                        // Kludge: For some reason the bounding boxes aren't updated immediately, and we may have synchronisation issues, so we manually check for the other walls in the storey, too
                        if (nextWall.isInterior == false && !_storey.IsPtInAnyRoom(midpoint))  
                            _thickness = sett.outerWallThickness.FloatValue;
                    }
                }

                // When the end is not snapped, the new wall is aligned with the face of a parallel
                // neighbour at the start joint that has a different thickness.
                if (Utils.HasBit(options, Option_SnapEnd) == false)
                {
                    int matchingSide = -1;
                    WallVec pwallvec = startJoint.FindParallelWallVec(alongDir);     // don't handle the complicated case where projected corners lie very close to each other
                    if (pwallvec != null && Utils.AlmostEqual(pwallvec.wall.thickness, _thickness, eps) == false)
                    {
                        bool prevWall = false, nextWall = false;
                        // Caps are the same wall
                        if (pwallvec.nextInJoint == pwallvec || Vector3.Dot(pwallvec.nextInJoint.dir, dir) < 0)
                            prevWall = true;    // matches next of other wall paired with prev of this wall
                        if (pwallvec.prevInJoint == pwallvec || Vector3.Dot(pwallvec.prevInJoint.dir, dir) > 0)
                            nextWall = true;    // matches prev of other wall paired with next of this wall
                        // matchingSide is 0 or 1. When both or neither neighbour matches, the
                        // choice goes to the interior side, and stays -1 if that cannot decide.
                        if (prevWall != nextWall)
                            matchingSide = prevWall ? 0 : 1;
                        else if (pwallvec.room != null && pwallvec.otherWay.room != null && pwallvec.room.isInterior != pwallvec.otherWay.room.isInterior)
                        {
                            matchingSide = pwallvec.room.isInterior ? 1 : 0;        // Resist merging with exterior walls
                        }
                    }
                    if (matchingSide >= 0)
                    {
                        // For example, an existing wall 0.3 thick and a new wall 0.1 thick give an
                        // offset of 0.1, negated for side 1. The neighbour's own alignment offset
                        // is then subtracted.
                        extraSideOffset = (pwallvec.wall.thickness - _thickness) / 2;    // Half the extra width should be on each side, so that this wall lines up with the other wall's face
                        if (matchingSide == 1)
                            extraSideOffset = -extraSideOffset;
                        extraSideOffset -= pwallvec.alignmentOffset;    // already including offset in existing wall
                        start += extraSideOffset * dir;
                    }
                    // Only the sideways part of the start's move is applied to the end, so the
                    // wall stays parallel to its drawn direction. If the start moved 0.2 sideways
                    // and 0.05 along the wall, the end moves 0.2 sideways.
                    end += Vector3.Dot(start - origStart, dir) * dir;
                }
            }
            else // free end defines new start corner
            {
                // Start a new joint for this wall, in case it finds a T-junction, or new connections are drawn
                startJoint = new WallJoint(start, _storey);    // This will add the new joint to the storey
            }

            if (Utils.HasBit(options, Option_SnapEnd))
                endJoint = WallJoint.Find(_storey, end, snapDist);
            if (endJoint != null)
            {
                end = endJoint.pt;
            }
            else // free end defines new end corner
            {
                endJoint = new WallJoint(end, _storey);    // This will add the new joint to the storey
            }
        }

        start.y = 0;    // Call references the centre of the path
        end.y = 0;

        Vector3 vect = end - start;
        vect.y = 0;
        // This is the left perpendicular in XZ; vect (4,0,0) gives dir (0,0,1).
        dir = new Vector3(-vect.z, 0, vect.x);
        dir.Normalize();


        Debug.DrawRay(start, dir, Color.red, 10);
        // not actually the start of the wall, but the start of the centreline
        Vector3 centreStart = start - dir * _thickness / 2;
        Vector3 centreEnd = centreStart + dir * _thickness;
        Vector3 c;

        c = centreEnd + vect;
        Vector3 d = centreStart + vect;

        Transform t = _storey.transform;
        Wall wall = Wall.CreateWallObject ("Wall", t, viewId);
        wall.transform.localPosition = centreStart;
        // Forward points across the wall, along dir.
        wall.transform.LookAt(wall.transform.position + dir);
        wall._thickness = _thickness;
        wall.startHeight = height;
        wall.endHeight = height;

        ArchRoom ext = null;
        ArchRoom intRoom = null; 
        WallSide prevSide = null, prevSide2 = null;

        if (WallVec.wallSidesHaveBeenSet)
        {
            // Updates to both joints are deferred until the wall is fully set up.
            startJoint.AddWall(wall.wallVecs[0], UpdateOptions.Later);
            endJoint.AddWall(wall.wallVecs[1], UpdateOptions.Later);

            wall.wallVecs[0].alignmentOffset = extraSideOffset;
            // the direction of first wall vec will always be the same as the direction that a new wall is being added
            wall.wallVecs[0].SetDirection(vect.normalized);

            // At a joint that is not a cap, the neighbouring side supplies the room. Neighbours
            // that line up with each other, or with the new wall, have their lengths unlocked.
            if (!startJoint.isCap)
            {
                startJoint.FixWallOrder();     // this wall might be at same angle as an adjacent wall
                prevSide = wall.wallVecs[0].prevInJoint.otherWay.wallSide;

                if (prevSide != null)
                    ext = prevSide.room;

                WallVec prev = wall.wallVecs[0].prevInRoom;
                WallVec next = wall.wallVecs[1].nextInRoom;
                if (prev.IsAligned(next))
                {
                    prev.UnlockLength();
                    next.UnlockLength();
                }

                if (prev.IsAligned(wall.wallVecs[0]))
                {
                    prev.UnlockLength(); 
                }
                if (wall.wallVecs[1].IsAligned(next))
                {
                    next.UnlockLength();
                }
            }

            if (!endJoint.isCap)
            {
                endJoint.FixWallOrder();       // this wall might be at same angle as an adjacent wall
                prevSide2 = wall.wallVecs[1].prevInJoint.otherWay.wallSide;
                if (prevSide2 != null)
                    intRoom = prevSide2.room;

                WallVec prev = wall.wallVecs[1].prevInRoom;
                WallVec next = wall.wallVecs[0].nextInRoom;
                if (prev.IsAligned(next))
                {
                    prev.UnlockLength();
                    next.UnlockLength();
                }
            }
        }

        // Each room falls back to the other one. If neither exists, a new exterior room is created
        // and starts at this wall.
        if (ext == null)
            ext = intRoom;
        if (intRoom == null) {
            intRoom = ext;
        }

        if (ext == null)
        {
            ext = _storey.CreateRoomObject("Ext.Room");
            ext.firstWallVec = wall.wallVecs[0];
            wall.wallVecs[0]._room = ext;
            ext.isInterior = false;
            intRoom = ext;
        }

        // The sides are made in loop order, each chained after the previous one. Cap sides are
        // made only at a free end, where the joint is null or a cap.
        prevSide = wall.CreateWallSide("WallSide0", centreStart, d, false, ext, prevSide);
        
        if (endJoint == null || endJoint.isCap)
            prevSide = wall.CreateWallSide("WallSide1", d, c, true, ext, prevSide);

        // At a connected end joint, side 2 follows that joint's existing side in the room loop.
        if (prevSide2 != null)
            prevSide = prevSide2;
        prevSide = wall.CreateWallSide("WallSide2", c, centreEnd, false, intRoom, prevSide);            

        if (startJoint == null || startJoint.isCap)
            wall.CreateWallSide("WallSide3", centreEnd, centreStart, true, intRoom, prevSide);

        wall.NeedUpdate();

        // Materials are inherited only when both of these bits are set.
        if (Utils.HasAllBits(options, Option_SnapStart + Option_InheritFromNeighbour))
            wall.InheritMaterialsAtStart();

        // Neighbouring lengths are fixed only when at least one end snaps and FixNeighbouringLocks
        // is set.
        if (Utils.HasAnyBit(options, Option_SnapStart + Option_SnapEnd))
        {
            if (Utils.HasBit(options, Option_FixNeighbouringLocks))
                wall.FixNeighbouringSideLengths();
        }

        return wall;
    }

    // Create a new side (side 0 or side 1), and append it to the room path after the previous side (or to the room, if there is no previous side)
    public WallSide CreateWallSide(string name, Vector3 _start, Vector3 _end, bool _isCap, 
                                    ArchRoom _room, WallSide _prevSide = null, float _radius = -1, bool _arcClockwise = false) {

        // The side is always added to this wall. It joins a room loop only through _prevSide or
        // _room; if both are null, it is in no room.
        WallSide newOne = WallSide.Create(name, _start, _end, _isCap, this, _room, null, false, _radius, _arcClockwise);
        // ideally: "Path.AppendWallSide(p0); Room.AppendWallSide(p1);" but it will just complicate the current code
        AppendWallSide(newOne);

        if (_prevSide != null)
            _prevSide.AppendSideToRoom(newOne);
        else if (_room != null)
            _room.AppendWallSide(newOne);

        return newOne;
    }


    /// <summary>
    /// Record the before-snapshot of an object to UndoAction. You must first call UndoAction.Open(..).
    /// </summary>
    /// <param name="label">e.g. when moving stairs, we might set label to "Move staircase"</param>
    public void SaveForUndo(UndoType undoType, String label = null)
    {
        // The AddedToUndo bit ensures each object is saved only once per undo action.
        if (UndoAction.isOpen && !HasBit(BaseFlags.AddedToUndo))
        {
            if (label != null)
                UndoAction.Log(label + ": " + description);
            UndoAction.Add(undoType, this.gameObject);
        }
    }



    /// <summary>
    /// Merges this wall against every other wall in its storey. Splits add pieces to newWalls, and
    /// those pieces are tried against the remaining existing walls.
    /// </summary>
    public void MergeIntoScene()
    {
        if (!IsValid(this))
            return;

        List <Wall> newWalls = new List<Wall>();
        newWalls.Add(this);

        MergeLog("MergeIntoScene: " + wallVecs[0].Name() + ", dir " + wallVecs[0].dir.ToString("f4"));

        // avoid the awful complexity of modifying a list as we iterate - just build a new list one at a time
        int i, n;
        Wall existingWall, newWall;
        // The storey list is copied first because merging deletes walls and relinks the list.
        List<Wall> FixedWalls = new List<Wall>();
        existingWall = storey.firstWall;
        while(existingWall != null)
        {
            if (existingWall != this)
                FixedWalls.Add(existingWall);
            existingWall = existingWall.nextWall;
        }

        for (int h = 0; h < FixedWalls.Count; h++)
        {
            existingWall = FixedWalls[h];
            if (!IsValid(existingWall))     // might have been removed by an earlier merge
                continue;
            // n is fixed at the start of the pass, so pieces added during it are tried only
            // against later existing walls.
            for (n = newWalls.Count, i = 0; i < n; i++)
            {
                newWall = newWalls[i];
                if (!IsValid(newWall))     // we can merge with walls that have just been split, but those may have been removed
                    continue;
                newWall.MergeWalls(existingWall, newWalls);

                if (!IsValid(existingWall))
                {
                    break;  // we don't want to merge the same wall against two other walls in one go
                }
            }
        }
    }


    /// <summary>
    /// Handles three cases in turn: ends that meet (which share a joint), parallel walls that
    /// overlap (merged into one wall), and walls that cross or form a tee (which are split).
    /// </summary>
    void MergeWalls(Wall wall2, List<Wall> newWalls)
    {
        if (wall2 == this || !IsValid(this) || !IsValid(wall2) || !AreJointsSetUp() || !wall2.AreJointsSetUp())
            return;

        WallVec wallVec = wallVecs[0];
        WallVec wallVec2 = wall2.wallVecs[0];

        WallJoint splitJoint, mergeToJoint;
        Curve curve = wallVec.curve;
        Curve curve2 = wallVec2.curve;
        Vector3 isectPt;
        float sep;
        float ParallelTolerance = eps;      // distance apart where walls will go from treating address points as tangent, and siding off original path
        bool log = CameraController.self.wallMergeLoggingEnabled;

        bool hasIntersection = curve.GetIntersectionPt(out isectPt, WhichEnd.Start, curve2, null, MayExtend.Both); // No tolerance - we want to keep processing to find parallel lines later on
        bool isParallel = curve.IfParallelGetSeparation(curve2, out sep, eps);
        if (log)
        {
            MergeLog("\nMergeWalls:");
            MergeLog(" wallVec " + wallVec.description);
            MergeLog(" wallVec2 " + wallVec2.description);
            MergeLog(" hasIntersection " + hasIntersection + ", isParallel " + isParallel + ", isectPt " + isectPt + ", sep " + sep);
        }

        WallVec scanningWallVec = wallVec;
        WallVec otherWallVec = wallVec2;
        bool endsAreSpatiallyAligned = true;
        // For thicknesses of 0.2 and 0.3, the limit is 0.25 + 0.001 = 0.251.
        float maxStartOrEndSeparation = (thickness + wall2.thickness) / 2 + ParallelTolerance;

        // Make sure the two vectors go in the same direction - so that the 4-point polygon is wound correctly (invalid winding means non-intutitive vertex normal directions)
        if (Utils.AlmostEqual(curve.endPt, curve2.endPt, maxStartOrEndSeparation))
        {
            // Both wallVecs are flipped where needed so that their start ends are the ones that
            // meet.
            scanningWallVec = scanningWallVec.otherWay;
            otherWallVec = otherWallVec.otherWay;
        }
        else if (Utils.AlmostEqual(curve.startPt, curve2.endPt, maxStartOrEndSeparation))
            otherWallVec = otherWallVec.otherWay;
        else if (Utils.AlmostEqual(curve.endPt, curve2.startPt, maxStartOrEndSeparation))
            scanningWallVec = scanningWallVec.otherWay;
        else
        {
            if (!Utils.AlmostEqual(curve.startPt, curve2.startPt, maxStartOrEndSeparation)) {
                // we don't want to say that two different sections of wall are becoming joined together in this new wall
                // nor do we want to make tee that spans two independent walls that are not joined
                endsAreSpatiallyAligned = false;
            }
        }

        splitJoint = null;
        mergeToJoint = null;
        
        // handle spatial merge and no planar overlap problem walls:
        // [|=|*|*|] [|- and  [|*|*|]     [|   |*|*|  [|*|*|
        //               |-]    [|*|*|]   [|*|*|       [|*|*|+]
        //                                    |   |
        // i.e. merge physically connected walls whose {start direction of this wall dot end direction of the other wall} > 0
        if (endsAreSpatiallyAligned)
        {
            splitJoint = scanningWallVec.startJoint;
            mergeToJoint = otherWallVec.startJoint;
            // Joints that are already neighbours are not treated as meeting end to end.
            if (splitJoint.IsNeighbour(mergeToJoint))
            {   
                endsAreSpatiallyAligned = false;     // this is all walls connected at one beginning - we don't use IsAttachedTo, because name is deceiving
            }
        }
        if (endsAreSpatiallyAligned)
        {
            if (log)
            {
                WallJoint.LogJoints("Pre-merge");
                MergeLog("End-to-end: " + scanningWallVec.Name() + " & " + otherWallVec.Name());
                MergeLog("  Dirs before: " + scanningWallVec.dir.ToString("f4") + ", " + otherWallVec.dir.ToString("f4"));
            }

            // All wallVecs at splitJoint move to mergeToJoint. Directions are locked during the
            // move and restored afterwards.
            if (splitJoint != mergeToJoint)
            {
                MergeLog(" Not sharing joint yet, but should be");
                Vector3 mergePt = mergeToJoint.pt;
                // The intersection point replaces the joint position only when mergeToJoint holds
                // a single wallVec.
                if (hasIntersection && mergeToJoint.GetNumWallVecs() == 1)    
                    mergePt = isectPt;

                List<WallVec> wallVecs = new List<WallVec>();   // needed as wallVecs might get modified when we iterate them, and we want to guarantee each wallVec is only visited once
                List<bool> locks = new List<bool>();
                int n1 = 0;
                {
                    WallVec wv = null;
                    while ((wv = mergeToJoint.ForEachWallVec(wv)) != null)
                    {
                        wallVecs.Add(wv);
                        n1++;
                    }
                    wv = null;
                    while ((wv = splitJoint.ForEachWallVec(wv)) != null){
                        wallVecs.Add(wv);
                    }
                }
                int ct = wallVecs.Count;
                for (int i = 0; i < ct; i++)
                {
                    WallVec wv = wallVecs[i];
                    bool locked = wv.LockDirection(true);     // after we change the locking, we fix it back to what locks were set earlier
                    locks.Add(locked);
                    float startOff = wv.alignmentOffset;
                    Vector3 dest;
                    // Each alignment offset grows by the sideways distance from its old joint to
                    // the merge point, so the wall faces stay in place.
                    if (i < n1)
                        dest = mergeToJoint.pt;     // we will preserve the inital size
                    else
                    {
                        wv.RemoveFromJoint(true);
                        mergeToJoint.AddWall(wv, UpdateOptions.Now);
                        dest = splitJoint.pt;
                    }
                    wv.alignmentOffset = startOff + Vector3.Dot(dest - mergePt, wv.GetNormal(mergePt));   // get normal gets the normal vector (left if clockwise) at mergePt

                    if (Utils.AlmostZero(wv.alignmentOffset, eps))
                        wv.alignmentOffset = 0;     // clean up small float artefacts, like -4.95104E-08
                }
                // The joint is moved only after all offsets have been computed from the old joint
                // positions.
                mergeToJoint.SetPt(mergePt);
                
                for (int i = 0; i < ct; i++)
                {
                    wallVecs[i].LockDirection(locks[i]);
                }
                mergeToJoint.NeedOptimise();
            }
            if (!isParallel)    // we still need to return if parallel and end-to-end areboth true
            {
                if (log)
                    WallJoint.LogJoints("Post-merge");
                return;
            }
        }

        if (isParallel)
        {
            MergeLog(" Walls parallel");
            {       // issue: possible to add onto end of arbitrary wall - we should only do this if the wall is close by
                // For thicknesses of 0.2 and 0.3, walls more than 0.25 + 0.3 = 0.55 apart are left
                // alone.
                if (Mathf.Abs(sep) > (thickness + wall2.thickness) / 2 + minWallSeparation)
                    return; // we won't merge the two walls yet, though we could have chosen to allow partially overlapping walls, where they intersect at a tee close to the other wall's path

                // Both walls are made to run the same way, so that the distances below share one
                // direction.
                if (Vector3.Dot(wallVec2.dir, wallVec.dir) < 0)
                {
                    wallVec2 = wallVec2.otherWay;
                    curve2 = wallVec2.curve;
                }
                // All four distances are measured along the first curve.
                float distStart = curve.ArcDist(curve.startPt);
                float distEnd = curve.ArcDist(curve.endPt);
                float dist2Start = curve.ArcDist(curve2.startPt);
                float dist2End = curve.ArcDist(curve2.endPt);

                // When the walls do not overlap along their length, the separate wall may merge
                // with its own neighbours instead.
                if (distStart > dist2End - eps)
                {
                    wallVec2.ConsiderMerging(null, true, false, true, false);
                    return;
                }

                if (dist2Start > distEnd - ParallelTolerance)
                {
                    wallVec.ConsiderMerging(null, true, false, true, false);
                    return;
                }

                SaveForUndo(UndoType.MergeWalls, "MergeWalls A");
                wall2.SaveForUndo(UndoType.MergeWalls, "MergeWalls A");

                if (log)
                {
                    WallJoint.LogJoints("Pre-merge");
                    MergeLog("Parallel: " + wallVec.Name() + " & " + wallVec2.Name());
                    MergeLog(" Init dir " + curve.dir.ToString("f3") + ", dir2 " + curve2.dir.ToString("f3"));
                    MergeLog(" Init alignmentOffsets " + wallVec.alignmentOffset + ", " + wallVec.otherWay.alignmentOffset);
                    MergeLog(" startPt " + curve.startPt.ToString("f3") + ", endPt " + curve.endPt.ToString("f3"));
                    MergeLog(" startPt2 " + curve2.startPt.ToString("f3") + ", endPt2 " + curve2.endPt.ToString("f3"));
                    MergeLog(" startDist " + distStart + ", endDist " + distEnd);
                    MergeLog(" startDist2 " + dist2Start + ", endDist2 " + dist2End);
                }

                splitJoint = null;
                mergeToJoint = null;
                WallVec oldStartVec = wallVec;
                WallVec oldStartVec2 = wallVec2;
                WallVec mergeToVec = wallVec;
                WallVec mergeToVec2 = wallVec2;
                // Splitting at the other wall's joints leaves mergeToVec and mergeToVec2 covering
                // the same span.
                if (distStart > dist2Start + ParallelTolerance)
                {
                    splitJoint = wallVec.startJoint;
                    MergeLog("A. Split " + wallVec2.ShortName() + " at joint " + splitJoint.index);
                    if (wallVec2.Split(splitJoint, out wallVec2, out oldStartVec2) == false)        // wallVec2 = new start
                        oldStartVec2 = wallVec2;
                    mergeToVec2 = oldStartVec2;
                }
                else if (dist2Start > distStart + ParallelTolerance)
                {
                    splitJoint = wallVec2.startJoint;
                    MergeLog("B. Split " + wallVec.ShortName() + " at joint " + splitJoint.index);
                    if (wallVec.Split(splitJoint, out wallVec, out oldStartVec) == false)
                        oldStartVec = wallVec;
                    mergeToVec = oldStartVec;
                }

                // similar and opposite to the top two 'if's
                if (dist2End < distEnd - ParallelTolerance)
                {
                    mergeToJoint = oldStartVec2.endJoint;
                    MergeLog("C. Split " + mergeToVec.ShortName() + " at joint " + mergeToJoint.index);
                    if (mergeToVec.Split(mergeToJoint, out mergeToVec, out oldStartVec) == false)
                        oldStartVec = wallVec;
                }
                else if (distEnd < dist2End - ParallelTolerance)
                {
                    mergeToJoint = oldStartVec.endJoint;
                    MergeLog("D. Split " + mergeToVec2.ShortName() + " at joint " + mergeToJoint.index);
                    if (mergeToVec2.Split(mergeToJoint, out mergeToVec2, out oldStartVec2) == false)
                        oldStartVec2 = wallVec2;
                }

                Vector3 normDir = curve.GetNormal(mergeToVec.startPt, true);

                // This is how far mergeToVec2 drifts sideways from its start to its end.
                float startToEndOffset = Vector3.Dot(mergeToVec2.endPt - mergeToVec2.startPt, normDir);

                // Face offsets are adjusted for predicted snapping and shifted into mergeToVec2's
                // frame by dist1.
                float start1 = mergeToVec.GetSideOffset(WhichEnd.Start, 0);      // start and end of the erased walls
                float end1 = mergeToVec.GetSideOffset(WhichEnd.Start, 1); 

                float start2 = mergeToVec2.GetSideOffset(WhichEnd.Start, 0);
                float end2 = mergeToVec2.GetSideOffset(WhichEnd.Start, 1);
                float outer1 = mergeToVec.PredictSnappedSideOffset();
                start1 += outer1;
                float inner1 = mergeToVec.otherWay.PredictSnappedSideOffset();
                end1 -= inner1;

                float outer2 = mergeToVec2.PredictSnappedSideOffset();
                start2 += outer2;
                float inner2 = mergeToVec2.otherWay.PredictSnappedSideOffset();
                end2 -= inner2;

                float dist1 = Vector3.Dot(mergeToVec.startPt - mergeToVec2.startPt, normDir);
                start1 += dist1;
                end1 += dist1;

                float furthestOut = Mathf.Max(start1, start2);
                float furthestIn = Mathf.Min(end1, end2);
                // The merged wall spans from the outermost face to the innermost face. For
                // example, faces at 0.1/-0.1 and 0.25/0.05 give a width of 0.35 and an offset of
                // 0.075.
                float width = furthestOut - furthestIn;
                // Thickness is written only when it differs from the current value by more than
                // eps.
                if (Utils.AlmostEqual(width, mergeToVec2.wall._thickness, eps) == false)
                {
                    mergeToVec2.wall._thickness = width;
                }
                float offset = (furthestOut + furthestIn) / 2;

                if (log)
                {
                    MergeLog(" Norm: " + normDir.ToString("f4") + ", startToEndOffset " + startToEndOffset);
                    MergeLog(" Moved side offsets " + start1 + ", " + end1);
                    MergeLog(" Existing side offsets " + start2 + ", " + end2);
                    MergeLog(" pre-alignmentOffsets " + mergeToVec2.alignmentOffset + ", " + mergeToVec2.otherWay.alignmentOffset);
                }
                
                mergeToVec2.alignmentOffset = offset;
                // The reverse direction takes the negated offset, corrected for the drift along
                // the wall.
                mergeToVec2.otherWay.alignmentOffset = -offset + startToEndOffset;
                if (log)
                {
                    MergeLog(" post-alignmentOffsets " + mergeToVec2.alignmentOffset + ", " + mergeToVec2.otherWay.alignmentOffset + ", centralOffset " + offset);
                }

                // The leftover piece from a split is queued for further merging.
                if (oldStartVec != mergeToVec)
                    newWalls.Add(oldStartVec.wall);

                if (log)
                {
                    MergeLog("After Parallel: side offsets " + furthestOut + ", " + furthestIn);
                    MergeLog("  Dir: " + wallVec.dir.ToString("f4") + ", " + wallVec2.dir.ToString("f4"));
                    MergeLog("  mid: " + mergeToVec.dir.ToString("f4") + ", " + mergeToVec2.dir.ToString("f4"));
                    MergeLog("  end: " + oldStartVec.dir.ToString("f4") + ", " + oldStartVec2.dir.ToString("f4"));
                    MergeLog(" Thickness " + mergeToVec2.wall.thickness + ", offset " + mergeToVec2.alignmentOffset);
                    MergeLog(" startWall " + wallVec.Name());
                    MergeLog(" midWallVec " + mergeToVec.Name());
                    MergeLog(" endWallVec " + oldStartVec.Name());
                    MergeLog(" startWall2 " + wallVec2.Name());
                    MergeLog(" midWallVec2 " + mergeToVec2.Name());
                    MergeLog(" endWallVec2 " + oldStartVec2.Name());
                    WallJoint.LogJoints("Pre-delete");
                }

                // special checks: do not require split/ merge
                if (mergeToVec.isInterior && !mergeToVec2.isInterior)
                    mergeToVec2.CopyMaterialFrom(WallVec.MaterialIndex.WallSide, mergeToVec);
                if (mergeToVec.otherWay.isInterior && !mergeToVec2.otherWay.isInterior)
                    mergeToVec2.otherWay.CopyMaterialFrom(WallVec.MaterialIndex.WallSide, mergeToVec.otherWay);

                // Move doors and windows to the new merged edge, and update their net id - so that edit operations apply to the right thing
                for (int i = mergeToVec.wall.openings.Count - 1; i >= 0; i--)
                {
                    Opening op = mergeToVec.wall.openings[i];
                    if (mergeToVec2.wall.IsInAnyOpening(op) == false)
                    {
                        mergeToVec.wall.RemoveOpening(op);
                        mergeToVec2.wall.AddOpening(op);

                        if (UndoAction.isOpen)
                        {
                            op.GetBaseObject().ClearBit(BaseFlags.AddedToUndo);     // openings will likely be in storey undo, and we want them in the same one as the wall

                            Multiplayer.SetNetId(op.GetGameObject(), Multiplayer.AllocateLocalId());

                            UndoAction.Log("Move opening to merged wall: " + op.description);
                            UndoAction.Add(UndoType.CreateOpening, op.GetGameObject(), UndoDataFlags.Transform, true);
                        }
                    }
                }

                // The joints are captured before DeleteWall removes the wall that mergeToVec
                // belongs to.
                splitJoint = mergeToVec.startJoint;
                mergeToJoint = mergeToVec.endJoint;
                // Only sides that are exterior and never were interior get their lengths unlocked.
                if (mergeToVec.isInterior == false && mergeToVec.HasBit(WallVecFlags.WasInterior) == false)
                    mergeToVec.UnlockLength();
                if (mergeToVec.otherWay.isInterior == false && mergeToVec.otherWay.HasBit(WallVecFlags.WasInterior) == false)
                    mergeToVec.otherWay.UnlockLength();
                if (mergeToVec2.isInterior == false && mergeToVec2.HasBit(WallVecFlags.WasInterior) == false)
                    mergeToVec2.UnlockLength();
                if (mergeToVec2.otherWay.isInterior == false && mergeToVec2.otherWay.HasBit(WallVecFlags.WasInterior) == false)
                    mergeToVec2.otherWay.UnlockLength();
                // Lock states are read before deletion. They are reapplied to the surviving wall
                // only when its ConsiderMerging changed nothing.
                bool locked1 = mergeToVec.IsLocked();
                bool locked2 = mergeToVec.otherWay.IsLocked();

                // delete mergeToVec.wall, which has been merged into mergeToVec2.wall
                DeleteWall(mergeToVec.wall);

                splitJoint.NeedOptimise();
                mergeToJoint.NeedOptimise();

                // This may create dangeling lines with 1-length edges, so we have to perform a check of the opposite sort to resolve it, and without creating infinite recursion
                bool wall2Changed = mergeToVec2.ConsiderMerging(null, true, false, true, false);
                bool wall2OtherChanged = mergeToVec2.otherWay.ConsiderMerging(null, true, false, true, false);
                if (wall2Changed == false && locked1) 
                    mergeToVec2.LockLength();
                if (wall2OtherChanged == false && locked2) 
                    mergeToVec2.otherWay.LockLength();
            }
        }
        else if (hasIntersection)
        {
            // Crossing or 'tee' between two walls
            float dist = curve.ArcDist(curve.startPt);
            float endDist = curve.ArcDist(curve.endPt);
            float dist2Start = curve2.ArcDist(curve2.startPt);
            float dist2End = curve2.ArcDist(curve2.endPt);

            float isect = curve.ArcDist(isectPt);
            float isect2Start = curve2.ArcDist(isectPt);
            
            // An intersection beyond either wall by more than the end tolerance causes no change.
            if (isect < dist - maxStartOrEndSeparation || isect > endDist + maxStartOrEndSeparation || isect2Start < dist2Start - maxStartOrEndSeparation || isect2Start > dist2End + maxStartOrEndSeparation)
                return;
            
            if (log)
            {
                WallJoint.LogJoints("Pre-merge");
                MergeLog("Non-parallel:");
                MergeLog(" startDist " + dist + ", endDist " + endDist);
                MergeLog(" startDist2 " + dist2Start + ", endDist2 " + dist2End);
                MergeLog(" dist " + isect + ", dist2 " + isect2Start);
            }
            
            // An intersection near an end of this wall splits wall2 there, and one near an end of
            // wall2 splits this wall. Otherwise both walls are split at a new joint. Only pieces
            // of this wall are queued in newWalls.
            if (isect <= dist + maxStartOrEndSeparation)              // join wall2 and wall compatible with existing joint
            {
                MergeLog("Tee: " + wallVec2.Name() + " over " + wallVec.Name() + " at start");
                splitJoint = wallVec.startJoint;
                wall2.Split(splitJoint);
            }
            else if (isect >= endDist - maxStartOrEndSeparation)
            {
                MergeLog("Tee: " + wallVec2.Name() + " over " + wallVec.Name() + " at end");
                splitJoint = wallVec.endJoint;
                wall2.Split(splitJoint);
            }
            else if (isect2Start <= dist2Start + maxStartOrEndSeparation)
            {
                MergeLog("Tee2: " + wallVec.Name() + " over " + wallVec2.Name() + " at start");
                splitJoint = wallVec2.startJoint;
                Wall newWall = Split(splitJoint);
                newWalls.Add(newWall);
            }
            else if (isect2Start >= dist2End - maxStartOrEndSeparation)
            {
                MergeLog("Tee2: " + wallVec.Name() + " over " + wallVec2.Name() + " at end");
                splitJoint = wallVec2.endJoint;
                Wall newWall = Split(splitJoint);
                newWalls.Add(newWall);
            }
            else
            {
                // Wall X-section
                MergeLog("Cross: " + wallVec.Name() + " & " + wallVec2.Name());

                splitJoint = new WallJoint(isectPt, storey);

                Wall newWall = Split(splitJoint);
                wall2.Split(splitJoint);
                newWalls.Add(newWall);
            }
            // do an update on the changed joint
            splitJoint.NeedOptimise();
        }
        if (log)
        {
            WallJoint.LogJoints("Post-merge");
        }
    }
}
