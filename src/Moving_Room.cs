using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves or copies a set of rooms. All state is static, so only one session exists. movingRooms is
/// non-null from StartMovingRooms until EndMovingRooms. The selected rooms are serialised to
/// dataStream, previewed as a mesh while dragged, and read back at the final offset.
/// </summary>
public class MovingRoom
{
    static GameObject widget;
    static List<MovingRoom> movingRooms = null;
    static List<Wall> wallsToDelete = null;
    static byte[] dataStream = null;
    static Color badColor = new Color(1f, 0.5f, 0.5f, 0.5f);
    static Color goodColor = new Color(0.5f, 1f, 0.5f, 0.5f);

    public static Storey storey = null;
    static Vector3 movingStartPos = Vector3.zero;
    static Vector3 movingPrevPos = Vector3.zero;
    public static Vector3 movingOffset = Vector3.zero;
    public static bool hasMovingStarted = false;

    string name;
    MovingRoomWall firstWall;

    public static bool IsMoving()
    {
        return (movingRooms != null);
    }

    public MovingRoom(ArchRoom room)
    {
        name = room.roomName;
    }

    public static void ClearMesh()
    {
        Mesh mesh = Utils.GetObjectMesh(widget);
        if (mesh != null)
            mesh.Clear();
    }

    /// <summary>
    /// Walks the circular list, starting from firstWall when wall is null. It returns null on
    /// wrapping back to firstWall, or when next.prev does not point back. A broken ring therefore
    /// ends the walk instead of looping.
    /// </summary>
    public MovingRoomWall NextWall(MovingRoomWall wall)
    {
        if (wall == null)
            return firstWall;
        if (wall.next == null || wall.next.prev != wall)
            return null;
        wall = wall.next;
        return (wall == firstWall) ? null : wall;
    }

    public int GetNumWalls()
    {
        int numWalls = 0;
        MovingRoomWall wall = null;
        while ((wall = NextWall(wall)) != null)
            ++numWalls;
        return numWalls;
    }

    /// <summary>
    /// Requires movingRooms to be non-null.
    /// </summary>
    public static int GetTotalNumWalls()
    {
        int numWalls = 0;
        for (int i = 0; i < movingRooms.Count; ++i)
            numWalls += movingRooms[i].GetNumWalls();
        return numWalls;
    }

    /// <summary>
    /// Serialises the walls, rooms and unmounted objects of the selected rooms into dataStream. On
    /// a move, it also removes those objects from the scene. Returns false if saving cannot start
    /// or the stream comes back null.
    /// </summary>
    public static bool WriteSelectedRooms(List<ArchRoom> rooms, bool copyRoom)
    {
        ApexFormat apex = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
        if (!apex.StartSave(null))
            return false;

        apex.saveAndLoadInteriorFlags = true; // For rooms that don't save with the scene in the file format
        const short options = 2048;

        // Find all of the walls in all rooms, and write them
        List<Wall> moveWalls = new List<Wall>();
        for (int i = 0; i < rooms.Count; ++i)
        {
            ArchRoom room = rooms[i];
            WallVec vec = null;
            while ((vec = room.ForEachWallVec(vec)) != null) {
                // A wall shared by two selected rooms is written once.
                if (! moveWalls.Contains(vec.wall))
                    moveWalls.Add(vec.wall);
            }
        }

        // Find all locked lengths in the selected rooms,
        // and copy them to the file format
        List<WallVec> lockToUnlock = new List<WallVec>();
        WallVec[] restoreVecs = new WallVec[2] { null, null };
        float[] startLen = new float[2] { 0f, 0f };
        for (int i = 0; i < moveWalls.Count; ++i)
        {
            Wall wall = moveWalls[i];

            // Reset for every wall, because the restore loop keys on non-null entries.
            restoreVecs[0] = restoreVecs[1] = null;
            for (int s = 0; s < 2; ++s)
            {
                WallVec vec = wall.wallVecs[s];

                // Unlock-other
                if (! rooms.Contains(vec.room) && vec.otherWay.IsLocked())
                    lockToUnlock.Add(vec.otherWay);

                // Unlock-in-room
                if (!vec.isInterior)
                {
                    if (vec.nextInRoom.IsLocked())
                        lockToUnlock.Add(vec.nextInRoom);
                    if (vec.prevInRoom.IsLocked())
                        lockToUnlock.Add(vec.prevInRoom);
                }

                // Move-lock
                if (wall.wallVecs[s].IsLocked())
                {
                    // Moving locked walls can be a hassle, so let's just
                    // move the entire span, indicated by the head wallVec.
                    if (!moveWalls.Contains(vec.nextInRoom.wall) ||
                        !moveWalls.Contains(vec.prevInRoom.wall))
                    {
                        // The lock of the whole span's head is hidden for this write only, so the
                        // written wall carries no locked length. It is restored right after the
                        // write.
                        vec = vec.StartOfSpan();
                        restoreVecs[s] = vec;
                        startLen[s] = vec.GetLockedLength();
                        vec.SetLockLength(-1f);
                    }
                }
            }

            // Do the write
            wall.Write(apex, options, true, false, true); // adds the room index

            // Restore those that we hid
            for (int s = 0; s < 2; ++s)
            {
                if (restoreVecs[s] != null)
                    restoreVecs[s].SetLockLength(startLen[s]);
            }
        }

        // Write the rooms data
        for (int i = 0; i < rooms.Count; ++i)
            rooms[i].Write(apex, options);

        // Write any objects in the rooms that aren't mounted
        List<ObjectInfo> objToDelete = new List<ObjectInfo>();
        for (int i = 0; i < rooms.Count; ++i)
        {
            ArchRoom room = rooms[i];
            ObjectInfo prev = null;
            ObjectInfo obj = room.ForEachObject(null);
            while (obj != null)
            {
                // The iterator is advanced before prev is handled. Deletion is deferred until
                // every room has been walked.
                prev = obj;
                obj = room.ForEachObject(prev);

                WallSide ws = prev.GetWallSide();
                if (ws != null)
                {
                    // A mounted object is written inside its wall and side-index groups. The
                    // groups are closed in reverse order after the object.
                    apex.WriteGroupStart(Token.CurrentWall, ws.wall.gameObject);
                    prev.parentWallRef.Set(ws);
                    int si = prev.parentWallRef.GetIndexWithinWall();
                    apex.WriteGroupStart(Token.CurrentWallSideIndex, null, si);
                }

                prev.Write(apex, options, true);

                if (ws != null)
                {
                    apex.WriteGroupEnd(Token.CurrentWallSideIndex);
                    apex.WriteGroupEnd(Token.CurrentWall);
                }

                // Deleting the objects is a hassle when they are in a marching undo action
                if ((! copyRoom) &&
                    // Autocreated stairs don't get saved, so don't try to delete them
                    ((prev.GetStairs() == null) || !prev.GetStairs().WasAutoCreated()))
                {
                    objToDelete.Add(prev);
                }
            }
        }
        for (int i = 0; i < objToDelete.Count; ++i)
            CameraController.self.RemoveObject(objToDelete[i].gameObject, true);

        // We locked some walls earlier, so unlock them now
        for (int i = 0; i < lockToUnlock.Count; ++i)
            lockToUnlock[i].UnlockLength();

        dataStream = apex.Close(); // This does not reopen the groups
        return (dataStream != null);
    }

    /// <summary>
    /// Reads dataStream back into storey, shifted by offset. It does nothing if storey is null or
    /// loading fails.
    /// </summary>
    public static void ReadRooms(Vector3 offset)
    {
        if (storey == null)
            return;

        WallVec.UnlockPendingFailedLocks();

        ApexFormat apex = new ApexFormat(offset, ApexDebugLevel.None);
        if (! apex.StartLoad(ref dataStream, "Dropping moved rooms"))
            return;

        // Load the walls into a new list
        apex.newWalls = new List<Wall>();
        apex.saveAndLoadInteriorFlags = true;
        apex.addUndoForObjectsWhenReading = true;

        // We need to manually open this file format group.
        // No need to manually close it; apex.Close() does that
        apex.PushGroup(Token.CurrentStorey, storey.gameObject);

        apex.Read(ReadType.Paste); // Has to be paste not move, so walls can be added to undo

        apex.PopGroup(); // Saved manually
        apex.Close();

        // Merge back into scene
        for (int i = 0; (i < apex.newWalls.Count && i < CameraController.self.maxWallMerge); ++i)
            apex.newWalls[i].UpdateTransform();
        for (int i = 0; (i < apex.newWalls.Count && i < CameraController.self.maxWallMerge); ++i)
        {
            Wall w = apex.newWalls[i];
            MainSystem.recentUpdatedArea.AddWall(w);
            if (Wall.IsValid(w))
                w.MergeIntoScene();
        }
    }

    /// <summary>
    /// Starts a session. It ignores a null or empty list and any call made while a session is
    /// already open.
    /// </summary>
    public static void StartMovingRooms(List<ArchRoom> rooms, Vector3 startPos, bool copyRoom = false, bool updateUndo = true)
    {
        if (rooms == null || rooms.Count == 0)
            return;
        if (movingRooms != null)
            return;
        Wall.MergeLog("\nStartMovingRooms");

        if (!copyRoom)
            CameraController.self.markerWidget.SetActive(false);

        Wall wall = null;
        while ((wall = CameraController.self.ForEachWall(wall)))
        {
            wall.ClearBit(WallFlags.IsMoving);
            for (int s = 0; s < 2; ++s)
                wall.wallVecs[s].SetBitTo(WallVecFlags.WasInterior, wall.wallVecs[s].isInterior);
        }
        for (int i = 0; i < rooms.Count; ++i)
        {
            ArchRoom checkRoom = rooms[i];
            WallVec wallVec = null;
            while ((wallVec = checkRoom.ForEachWallVec(wallVec)) != null)
                wallVec.wall.SetBit(WallFlags.IsMoving);
        }

        if (updateUndo)
        {
            UndoAction.StartLongAction();
            UndoAction.Open(UndoType.MoveRoom);
        }

        storey = rooms[0].storey;
        widget = CameraController.self.movingRoomsWidget;
        widget.SetActive(true);
        widget.transform.localPosition = Vector3.zero;

        // Because the mesh is null if this an update from undo, always set the layer
        int layer;
        if (CameraController.self.is2DMode)
            layer = LayerMask.NameToLayer("Sketch");
        else
            layer = LayerMask.NameToLayer("Architectural");
        widget.layer = layer;

        // Recreate the mesh
        Mesh mesh = Utils.GetObjectMesh(widget);
        if (mesh == null)
        {
            mesh = new Mesh();
            Utils.SetObjectMesh(widget, mesh);
        }

        movingRooms = new List<MovingRoom>();
        wallsToDelete = new List<Wall>();

        movingStartPos = startPos;
        // The first MoveRooms position can then never equal movingPrevPos.
        movingPrevPos.x = float.MaxValue;
        movingOffset = Vector3.zero;
        hasMovingStarted = false;

        if (!WriteSelectedRooms(rooms, copyRoom))
            return;

        for (int i = 0; i < rooms.Count; ++i)
            StartMovingRoom(rooms[i], rooms, startPos, copyRoom, updateUndo);
    }

    /// <summary>
    /// Builds the room's ring of MovingRoomWalls. Runs of vectors that ShouldMerge become one wall.
    /// On a move, the walls to delete are also collected.
    /// </summary>
    static void StartMovingRoom(ArchRoom room, List<ArchRoom> rooms, Vector3 startPos, bool copyRoom = false, bool updateUndo = true)
    {
        MovingRoom newRoom = new MovingRoom(room);
        movingRooms.Add(newRoom);

        WallVec startVec = null;
        WallVec startStartVec = null;
        WallVec endVec = null;
        MovingRoomWall prevWall = null;

        // If the wall we start at causes this to go backwards,
        // we will always end up where we started again
        bool isFirst = true;

        WallVec vec;
        // The walk ends on reaching startStartVec, the first vector of the first merged run.
        while ((vec = room.ForEachWallVec(startVec)) != null && vec != startStartVec)
        {
            startVec = vec;

            // This wall has already been added
            if (endVec != null)
            {
                // We're back at the start
                if (startVec == endVec)
                    endVec = null;
                continue;
            }

            // Merge with preceding walls (on the outside only, collect all of them)
            WallVec startMergeVec = vec;
            if (isFirst)
            {
                // On the first vector only, the walk goes back to the start of its run, so a run
                // straddling the walk's start is not split. It stops if every vector merges, so it
                // cannot circle forever.
                for (isFirst = false; startMergeVec != null &&
                                      // If everything merges, ('prevInRoom' is 'vec') is true
                                      (startMergeVec.prevInRoom != vec) &&
                                      (startMergeVec.otherWay.ShouldMerge(startMergeVec.prevInRoom.otherWay)) &&
                                      // Unless, of course, this was not the first wall at all
                                      (startMergeVec.prevInRoom.nextInRoom == startMergeVec);
                     startMergeVec = startMergeVec.prevInRoom) ;
                startStartVec = startMergeVec;
            }

            // Merge with all following walls (on the outside only, collect all of them)
            endVec = vec;
            while (endVec != null &&
                   (endVec.nextInRoom != vec) &&
                   (endVec.ShouldMerge(endVec.nextInRoom)) &&
                   (endVec.nextInRoom.prevInRoom == endVec))
                endVec = endVec.nextInRoom;

            // Make sure every wall is in order, with adjacent dependencies,
            // so that we are sure we can move one without moving the other,
            // especially when rotating
            MovingRoomWall wall = new MovingRoomWall(startMergeVec, endVec, rooms);
            if (newRoom.firstWall == null)
                newRoom.firstWall = wall;
            else
            {
                // Each new wall is linked after the previous one and back to the first, so the
                // ring is closed after every step. A room with one wall has no ring, and NextWall
                // ends after it.
                prevWall.SetNext(wall);
                wall.SetNext(newRoom.firstWall); // Last wall points back to first
            }
            prevWall = wall;

            // Save the walls to delete, if this is a move operation
            if (!copyRoom)
            {
                WallVec checkVec = startMergeVec;
                do
                {
                    // Keep walls shared with adjacent interior rooms that are not moving
                    if (checkVec.otherWay.room == null || !checkVec.otherWay.room.isInterior ||
                        rooms.Contains(checkVec.otherWay.room))
                    {
                        if (!wallsToDelete.Contains(checkVec.wall))
                            wallsToDelete.Add(checkVec.wall);
                    }
                    else
                        MainSystem.recentUpdatedArea.AddWall(checkVec.wall);

                    if (checkVec == endVec)
                        break;
                    checkVec = checkVec.nextInRoom;
                } while (true);
            }

            // We're back at the start
            if (endVec == startVec)
                endVec = null;
        }
    }

    /// <summary>
    /// Drops the rooms at the final offset, discards the stream and unlinks each ring.
    /// </summary>
    public static void EndMovingRooms()
    {
        if (movingRooms == null)
            return;
        Wall.MergeLog("\nEndMovingRooms, " + GetTotalNumWalls());

        ReadRooms(movingOffset);
        dataStream = null;

        for (int r = 0; r < movingRooms.Count; ++r)
        {
            MovingRoomWall wall = null;
            MovingRoomWall nextWall = null;
            // A wall is unlinked only after NextWall has stepped past it, because NextWall needs
            // the links intact.
            do
            {
                if (wall != null)
                    wall.SetNext(null); // Break ref
                wall = nextWall;
                nextWall = movingRooms[r].NextWall(nextWall);
            } while (nextWall != null);
            movingRooms[r].firstWall = null;
        }
        movingRooms = null;
        storey = null;

        widget.SetActive(false);
        ClearMesh();
    }

    /// <summary>
    /// Moves the preview to newPt, snapping when close. A repeat of the previous position is
    /// ignored, and a negative snapDist means 0.25.
    /// </summary>
    public static void MoveRooms(Vector3 newPt, float snapDist = -1f)
    {
        if (movingRooms == null)
            return;

        // Apparently, sending tons of events with this under a pixel movement is
        // causing overload of events when Move is downsampled by Local Moves
        if (newPt == movingPrevPos)
            return;
        movingPrevPos = newPt;

        if (snapDist < 0f)
            snapDist = 0.25f;

        try
        {
            // On the first real move only, the original walls are deleted and the preview mesh is
            // built. For a copy, wallsToDelete is empty.
            if (! hasMovingStarted)
            {
                // Simply delete the existing walls now, to avoid storing all the data for a copy
                if (wallsToDelete != null)
                {
                    for (int i = 0; i < wallsToDelete.Count; ++i)
                        Wall.DeleteWall(wallsToDelete[i], true, false);
                }
                wallsToDelete = null;

                CreateMesh();
                hasMovingStarted = true;
            }

            movingOffset = newPt - movingStartPos;
            Color desiredColor;
            // This may change movingOffset by snapping.
            if (IsIntersecting(ref movingOffset, true, snapDist))
                desiredColor = badColor;
            else
                desiredColor = goodColor;
            Material movingMat = Utils.GetObjectMaterial(widget);
            Color curColor = movingMat.GetColor("_Colour");
            if (desiredColor != curColor)
                movingMat.SetColor("_Colour", desiredColor);
            // Places the widget and the arcs at the final, possibly snapped, offset.
            MoveRoomsWithoutSnap(movingOffset);
        }
        catch (System.Exception e)
        {
            Utils.LogError("MoveRooms: " + e);
        }
    }

    static void MoveRoomsWithoutSnap(Vector3 offset)
    {
        widget.transform.localPosition = offset;
        for (int r = 0; r < movingRooms.Count; ++r)
            movingRooms[r].MoveRoomWithoutSnap(offset);
    }

    void MoveRoomWithoutSnap(Vector3 offset)
    {
        MovingRoomWall wall = null;
        while ((wall = NextWall(wall)) != null)
        {
            // Arc centre: the others are computed by dependencies
            if (wall.curve.IsCurved())
                wall.curve.arcCentre = wall.origArcCentre + offset;
        }
    }

    /// <summary>
    /// Tests every moving wall at offset. With doSnap, it takes the nearest snap and a non-parallel
    /// secondary, adds the resulting move to offset, and checks once more without snapping. The
    /// result is the intersection state after the snap.
    /// </summary>
    static bool IsIntersecting(ref Vector3 offset, bool doSnap, float snapDist)
    {
        MoveRoomsWithoutSnap(offset);

        MovingRoomWall hitWall = null;
        WallVec hitWallVec = null;
        Vector3 isectSnapDir = Vector3.zero;
        Vector3 isectSecondaryDir = Vector3.zero;
        float isectDist = float.MaxValue;
        float isectSecondaryDist = float.MaxValue;
        bool hasIntersected = false;

        for (int r = 0; r < movingRooms.Count; ++r)
        {
            MovingRoom room = movingRooms[r];
            MovingRoomWall wall = null;
            while ((wall = room.NextWall(wall)) != null)
            {
                // Only move room if nothing is inside, with respect to the target storey
                bool doesHitWall;
                Vector3 curSnapDir;
                float curSnapDist;
                WallVec curSnapWallVec;
                if (wall.IsIntersecting(offset, doSnap, snapDist, out doesHitWall, out curSnapDir, out curSnapDist, out curSnapWallVec))
                {
                    hasIntersected = true;
                    if (!doSnap)
                        return true;
                }

                // We can't have floating point errors choosing between exact same solutions,
                // so save a secondary so as to get it working for both (de)magnification
                if (doesHitWall)
                {
                    // The smallest distance becomes primary. The old primary is demoted to
                    // secondary only if it is not parallel to the new one.
                    float mag = Mathf.Abs(curSnapDist);
                    if (mag < Mathf.Abs(isectDist))
                    {
                        hitWall = wall;
                        hitWallVec = curSnapWallVec;

                        // Remove snap direction from secondary, if appropriate
                        if (isectSnapDir == Vector3.zero ||
                            !Utils.AlmostParallel(curSnapDir, isectSnapDir, 0.001f)) // Thin compare, so we can be more accurate and get proper walls
                        {
                            isectSecondaryDir = isectSnapDir;
                            isectSecondaryDist = isectDist;
                        }

                        isectSnapDir = curSnapDir;
                        isectDist = curSnapDist;
                    }
                    else if (mag < Mathf.Abs(isectSecondaryDist))
                    {
                        if (!Utils.AlmostParallel(curSnapDir, isectSnapDir, 0.001f)) // Thin compare
                        {
                            isectSecondaryDir = curSnapDir;
                            isectSecondaryDist = curSnapDist;
                        }
                    }
                }
            }
        }

        // Snap the secondary and primary directions
        if (doSnap && (isectDist != float.MaxValue))
        {
            SettingsController settings = CameraController.self.settings;
            float outerWallThickness = settings.outerWallThickness.GetBaseUnitValue();

            // With two directions, the lines through each move, perpendicular to its snap
            // direction, are intersected. For example, a primary of (0.1,0,0) along x and a
            // secondary of (0,0,0.2) along z give (0.1,0,0.2).
            Vector3 isectPrimaryMove = isectDist * isectSnapDir;
            Vector3 finalMove = isectPrimaryMove;

            if (isectSecondaryDist != float.MaxValue)
            {
                Vector3 isectSecondaryMove = isectSecondaryDist * isectSecondaryDir;
                Vector3 isectPrimaryNorm = Utils.Clock90(isectSnapDir);
                Vector3 isectSecondaryNorm = Utils.Clock90(isectSecondaryDir);
                // Don't need to normalize primary because we're solving for dot zero
                Utils.IsectRaysXZ(out finalMove, isectPrimaryMove, isectPrimaryNorm,
                                                 isectSecondaryMove, isectSecondaryNorm);
            }
            else
            {
                // We always want an end-to-end snap, so search for the parallel wall
                Vector3 otherStart, otherEnd, nextStart, nextEnd;
                MovingRoomWall otherWall = hitWall.prev;
                WallVec otherWallVec = hitWallVec.otherWay.prevInRoom;
                if (! otherWall.curve.IsCurved() && !otherWallVec.IsCurved() &&
                    Utils.AlmostParallel(otherWall.dir, otherWallVec.dir, 0.001f) &&
                   !Utils.AlmostParallel(otherWall.dir, hitWall.dir, 0.001f) &&
                    (Vector3.Dot(otherWall.dir, otherWallVec.dir) < 0f) &&
                    (otherWallVec.wallSide != null))
                {
                    otherStart = otherWall.outerEnd;
                    // The outer corner of an unlocked exterior neighbour is shifted by
                    // outerWallThickness minus its thickness along its counter-clockwise normal.
                    if (otherWall.isUnlockedExterior)
                        otherStart += (outerWallThickness - otherWall.thickness) * Utils.CounterClock90(otherWall.dir);
                    otherEnd = otherWallVec.wallSide.end;
                }
                else
                {
                    otherStart = hitWall.startPt;
                    otherEnd = hitWallVec.offsetEndPt;
                }

                otherWall = hitWall.next;
                otherWallVec = hitWallVec.otherWay.nextInRoom;
                if (!otherWall.curve.IsCurved() && !otherWallVec.IsCurved() &&
                     Utils.AlmostParallel(otherWall.dir, otherWallVec.dir, 0.001f) &&
                    !Utils.AlmostParallel(otherWall.dir, hitWall.dir, 0.001f) &&
                     (Vector3.Dot(otherWall.dir, otherWallVec.dir) < 0f) &&
                     (otherWallVec.wallSide != null))
                {
                    nextStart = otherWall.outerStart;
                    if (otherWall.isUnlockedExterior)
                        nextStart += (outerWallThickness - otherWall.thickness) * Utils.CounterClock90(otherWall.dir);
                    nextEnd = otherWallVec.wallSide.start;
                }
                else
                {
                    nextStart = hitWall.endPt;
                    nextEnd = hitWallVec.offsetStartPt;
                }

                otherStart += offset;
                nextStart += offset;

                // Find closest dist to otherWall's snap points
                Vector3 dir = hitWall.dir;
                // The smaller of the start and end alignment distances is used.
                float distStart = Vector3.Dot(otherEnd - otherStart, dir);
                float distEnd = Vector3.Dot(nextEnd - nextStart, dir);
                if (Mathf.Abs(distEnd) < Mathf.Abs(distStart))
                    distStart = distEnd;

                if (Mathf.Abs(distStart) < snapDist)
                    finalMove += distStart * dir;
            }

            offset += finalMove;

            // Try again, in case we intersect something now
            return IsIntersecting(ref offset, false, snapDist);
        }

        return hasIntersected;
    }

    /// <summary>
    /// Builds one polygon per moving wall from its outer and inner outlines at zero offset. After
    /// this, only the widget's transform moves.
    /// </summary>
    public static void CreateMesh()
    {
        if (movingRooms == null)
            return;

        Mesh mesh = Utils.GetObjectMesh(widget);
        if (mesh == null)
            return;

        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();

        for (int r = 0; r < movingRooms.Count; ++r)
            movingRooms[r].AddToMesh(verts, tris);

        mesh.Clear();
        mesh.vertices = verts.ToArray();
        mesh.triangles = tris.ToArray();
        Utils.SetObjectMesh(widget, mesh);
    }

    void AddToMesh(List<Vector3> verts, List<int> tris)
    {
        if (firstWall == null)
            return;

        float elevation = 0f;
        if (storey != null)
            elevation += storey.GetElevation();
        // In 2D mode the outline is raised 2 units above the storey elevation.
        if (CameraController.self.is2DMode)
            elevation += 2f;

        List<Vector3> arrayPts = new List<Vector3>();
        MovingRoomWall wall = null;
        while ((wall = NextWall(wall)) != null)
        {
            arrayPts.Clear();
            wall.curve.GetOutline(arrayPts, IncludeEnds.Both, wall.outerStart, wall.outerEnd, 0, elevation);
            wall.curve.GetOutline(arrayPts, IncludeEnds.Both, wall.innerStart, wall.innerEnd, 1, elevation);

            Utils.AddPolygon(verts, null, null, tris, arrayPts.ToArray(), Vector3.zero);
        }
    }

    public static void DebugDraw(float duration = 0f)
    {
        if (movingRooms == null)
            return;
        if (storey == null)
            return;

        for (int r = 0; r < movingRooms.Count; ++r)
        {
            MovingRoom room = movingRooms[r];
            MovingRoomWall wall = null;
            while ((wall = room.NextWall(wall)) != null)
            {
                wall.DebugDraw(duration);
            }
        }
    }
}

public class MovingWallObject
{
    public ObjectInfo objInfo;
    public float dist;
};

public class MovingWallInfo
{
    public WallVec wallVec;
    public float origLength;
    public float prevLength;
    public Vector3 origDir;
    public Vector3 dir;

    public List<MovingWallObject> mountedObjs;
    public List<MovingWallObject> snappedObjs;
};
