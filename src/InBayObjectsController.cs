/*
 * Keeps furniture placed inside bay windows in place relative to the bay while the bay's opening
 * is moved or resized, or while its wall moves, and deletes that furniture when it leaves the bay
 * or the bay is deleted. When a change starts, each object's pose is saved as a RelativeTransform:
 * an XZ offset in the bay node's local space, a height ratio within its storey, and a rotation
 * relative to the bay node. Update then replays these every frame. Three groups of state drive
 * this: transformedOpening for openings being edited, movedBay for one bay between OnStartMove and
 * OnEndMove, and updatedWalls for moved walls. OnLateBayActions settles edits when an undo step
 * closes or when a tracked UI view ends its edit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class InBayObjectsController : MonoBehaviour
{
    /// <summary>
    /// Shared buffer filled by GetXZRect and returned by it, so its four corners must be used
    /// before the next call overwrites them.
    /// </summary>
    static Vector2[] rectPoints = new Vector2[4];
    /// <summary>
    /// Scratch set that GetObjectsInBayWindow refills on every call.
    /// </summary>
    HashSet<ObjectInfo> objsInBay = new HashSet<ObjectInfo>();
    Dictionary<Wall, List<MovedBay>> updatedWalls = new Dictionary<Wall, List<MovedBay>>();
    Dictionary<Opening, ModifiedBay> transformedOpening = new Dictionary<Opening, ModifiedBay>();

    HashSet<AccordionUI.ViewInstance> activeTrackedUI = new HashSet<AccordionUI.ViewInstance>(); 
    SelectElementViewHandler trackedAccordion;

    #region Bay transformations on same wall
    public void OnStartTransformChange(Opening opening) 
    {
        // An opening that is already tracked keeps its first snapshot, so repeated start calls do
        // not overwrite the starting positions.
        if (transformedOpening.ContainsKey(opening)) { return; }

        if (!opening.isBay) { return; }

        var bayWindow = opening.bay;
        var modifiedBay = new ModifiedBay(bayWindow);

        // Save relative positions of objects within bay.
        modifiedBay.objects = new Dictionary<ObjectInfo, RelativeTransform>();
        modifiedBay.AssignBaySize(bayWindow);

        HashSet<ObjectInfo> bayObjects = new HashSet<ObjectInfo>();
        GetBayObjects(bayWindow, ref bayObjects);
        FillRelativePositions(bayObjects, bayWindow, ref modifiedBay.objects);

        transformedOpening.Add(opening, modifiedBay);
    }

    void OnTransformUpdateChange(Opening opening)
    {
        ModifiedBay bay;
        OpeningTransform.RESULT transformState;
        if (!TryGetModifyState(opening, out bay, out transformState)) { return; }

        // Only need to update if it moved.
        if (transformState != OpeningTransform.RESULT.MOVED) { return; }

        OnMoveOpening(opening, bay);
    }

    public void OnEndTransformChange(Opening opening)
    {
        ModifiedBay bay;
        OpeningTransform.RESULT transformState;
        if (!TryGetModifyState(opening, out bay, out transformState)) { return; }

        var newBay = opening.bay;
        // Treated as a resize either when the transform reports RESIZE or when width or depth
        // changed by more than 0.001 since the last snapshot.
        if (transformState == OpeningTransform.RESULT.RESIZE || bay.IsBaySizeDifferent(newBay))
        {
            OnResize(opening, bay);
        }
        else if (transformState == OpeningTransform.RESULT.MOVED) 
        {
            OnMoveOpening(opening, bay);
        }

        // Moves the comparison baseline to the current opening state, so later calls measure only
        // changes made after this point.
        if (transformState != OpeningTransform.RESULT.NO_CHANGE)
        {
            bay.start.UpdateData(opening);
        }
    }

    void OnMoveOpening(Opening opening, ModifiedBay modified)
    {
        var childObjects = modified.objects;

        // Undo is recorded once per tracked opening, before the first move, so undo returns
        // objects to where they were when tracking began.
        if (!modified.hasMovedObject)       // Add Undo for bay objects.
        {
            AddUndoTransform(childObjects);
            modified.hasMovedObject = true;
        }

        MoveRelatedObjects(opening.wall.storey, opening.bay.bayObjectNode, childObjects);
    }

    void OnResize(Opening opening, ModifiedBay modified)
    {
        BayWindow3DBuilder bayWindow = opening.bay;

        // Objects are tested against the source room's cached outline when the bay has a source
        // room, and against the bay's own outline otherwise.
        var outline = bayWindow.sourceRoom != null ? bayWindow.sourceRoom.cachedOutline : bayWindow.spaceOutline;
        var children = modified.objects.Keys;
        
        // Find objects outside of the window.
        HashSet<ObjectInfo> outOfBoundsObjects = new HashSet<ObjectInfo>();
        // An object counts as outside when any footprint corner leaves the outline, or when its
        // collider height goes beyond the opening.
        FindXZOutOfBounds(outline, children, ref outOfBoundsObjects);
        FindVerticalOutOfBound(opening, children, ref outOfBoundsObjects);

        // Delete those objects.
        DeleteObjects(outOfBoundsObjects);

        // Remove out of bounds objects.
        foreach (var outOfBoundsObj in outOfBoundsObjects)
        {
            // Removed objects are dropped from tracking so that later moves do not reposition
            // them.
            modified.objects.Remove(outOfBoundsObj);
        }

        // Resets the size baseline so IsBaySizeDifferent compares against the new size from now
        // on.
        modified.AssignBaySize(bayWindow);
    }

    bool TryGetModifyState(Opening opening, out ModifiedBay modified, out OpeningTransform.RESULT result)
    {
        if (transformedOpening.TryGetValue(opening, out modified))
        {
            // Compares the opening's current transform with the snapshot in modified.start.
            OpeningTransform currentBayTransform = new OpeningTransform(opening);
            result = currentBayTransform.GetTransformState(modified.start);
            return true;
        }

        modified = null;
        result = OpeningTransform.RESULT.NO_CHANGE;
        return false;
    }

    /// <summary>
    /// Replaces the previous set of watched views; OnLateBayActions checks them for an
    /// "ON_END_EDIT" event.
    /// </summary>
    public void OnAccordionOpened(SelectElementViewHandler viewHandler, params AccordionUI.ViewInstance[] views)
    {
        if (viewHandler == null) { return; }

        activeTrackedUI.Clear();

        trackedAccordion = viewHandler;
        foreach (var view in views) { activeTrackedUI.Add(view); }
    }

    public void OnAccordionClosed(SelectElementViewHandler viewHandler)
    {
        if (trackedAccordion == null) { return; }
        // Only the handler that opened the tracking can clear it.
        if (viewHandler != trackedAccordion) { return; }

        activeTrackedUI.Clear();
        trackedAccordion = null;
    }
    #endregion

    #region Bay transformations on another wall when wall is moved
    public void OnWallUpdated(Wall wall) 
    {
        if (wall == null) { return; }
        // Each wall is snapshotted once; later updates to the same wall before updatedWalls is
        // cleared reuse the first positions.
        if (updatedWalls.ContainsKey(wall)) { return; }

        List<MovedBay> movedBays = new List<MovedBay>();
        HashSet<ObjectInfo> bayObjects = new HashSet<ObjectInfo>();
        foreach (Opening opening in wall.openings)
        {
            if (!opening.isBay) { continue; }
            // The set is reused for each bay, so it must be emptied before collecting the next
            // bay's objects.
            bayObjects.Clear();
            MovedBay moved = new MovedBay(opening.bay);
            GetBayObjects(moved.bay, ref bayObjects);
            FillRelativePositions(bayObjects, moved.bay, ref moved.relativePositions);
            movedBays.Add(moved);
        }

        updatedWalls.Add(wall, movedBays);
    }
    #endregion

    #region Object deletion when bay is deleted/moved
    public void OnOpeningDelete(Opening opening)
    {
        if (!opening.isBay) { return; }

        BayWindow3DBuilder bay = opening.bay;

        HashSet<ObjectInfo> bayObjs = null;
        // Passing null makes GetBayObjects allocate a new set, leaving the shared objsInBay
        // scratch set untouched.
        GetBayObjects(bay, ref bayObjs);
        DeleteObjects(bayObjs);
    }

    public void OnWallDeleted(Wall wall)
    {
        if (wall == null) { return; }
        foreach (var o in wall.openings)
        {
            if (o.isBay) { OnOpeningDelete(o); }
        }
    }
    #endregion

    public void OnBayToggleOpen(BayWindow3DBuilder bay)
    {
        if (bay == null) { return; }
        // Starts a transform session for the toggled bay so a later end-of-edit can resize or move
        // its objects.
        OnStartTransformChange(bay.opening);
    }

    public void OnBayToggleClose()
    {
        // Ends every edit session; without this, finished openings would keep being re-checked in
        // Update.
        transformedOpening.Clear();
    }

    public void OnLateBayActions()
    {
        bool hasAccordionActionViewEnded = false;
        foreach (var view in activeTrackedUI)
        {
            if (MainSystem.HasViewEvent(view, "ON_END_EDIT"))
            {
                hasAccordionActionViewEnded = true;
                break;
            }
        }

        // Each tracked opening is settled when an undo step closes or when any watched view ended
        // its edit; transformedOpening itself stays until OnBayToggleClose.
        if (UndoAction.IsClosing || hasAccordionActionViewEnded)
        {
            foreach (var entry in transformedOpening)
            {
                OnEndTransformChange(entry.Key);
            }
        }

        if (!UndoAction.IsClosing) { return; }      // Only do this when closing.
        // Wall-moved bays are applied one last time and forgotten only when an undo step closes,
        // so between closes Update keeps them following the wall.
        MoveObjectsOfAllUpdatedWalls();
        updatedWalls.Clear();
    }

    #region Bay Move
    MovedBay movedBay;
    public void OnStartMove(BayWindow3DBuilder builder)
    {
        if (builder == null) { return; }
        // The local variable shadows the movedBay field; the field is set only after the snapshot
        // and undo are complete.
        MovedBay movedBay = new MovedBay(builder);

        // Save relative positions of objects.
        GetObjectsInBayWindow(movedBay.bay);
        FillRelativePositions(objsInBay, movedBay.bay, ref movedBay.relativePositions);

        // Undo.
        AddUndoTransform(movedBay.relativePositions);
        this.movedBay = movedBay;
    }

    /// <summary>
    /// Each call needs a target dictionary without these keys, because Dictionary.Add throws on a
    /// duplicate key.
    /// </summary>
    static void FillRelativePositions(HashSet<ObjectInfo> objsInBay, BayWindow3DBuilder bay, ref Dictionary<ObjectInfo, RelativeTransform> childObjects)
    {
        Storey bayStorey = bay.opening.wall.storey;
        Transform origin = bay.bayObjectNode;

        foreach (ObjectInfo info in objsInBay)
        {
            RelativeTransform relativeTransform = new RelativeTransform(info, bayStorey);

            // Get transform relative to window local
            relativeTransform.ComputeLocal(origin);
            childObjects.Add(info, relativeTransform);
        }
    }

    static void AddUndoTransform(Dictionary<ObjectInfo, RelativeTransform> childObjects)
    {
        foreach (var keyValue in childObjects)
        {
            GameObject obj = keyValue.Value.info.gameObject;
            // Both move and rotate undo entries are recorded, since replaying the relative
            // transform changes position and rotation.
            UndoAction.Add(UndoType.MoveObject, obj);
            UndoAction.Add(UndoType.RotateObject, obj);
        }
    }

    public void OnEndMove() 
    { 
        movedBay = null;
    }
    #endregion

    #region Delete objects within bay
    public void DeleteBayCeilingObjects(BayWindow3DBuilder bay)
    {
        GetObjectsInBayWindow(bay);
        DeleteObjects(objsInBay, (int)Placement.CEILING);
    }

    public void DeleteBayFloorObjects(BayWindow3DBuilder bay)
    {
        GetObjectsInBayWindow(bay);
        DeleteObjects(objsInBay, (int)Placement.FLOOR);
    }

    /// <summary>
    /// With no bit, every object is removed; with a bit, only objects whose placement passes
    /// Utils.HasBit for it, for example Placement.CEILING for ceiling objects.
    /// </summary>
    static void DeleteObjects(IEnumerable<ObjectInfo> deletedObjects, int? bit = null)
    {
        foreach (var obj in deletedObjects)
        {
            if (!bit.HasValue || Utils.HasBit((int)obj.placement, bit.Value))
            {
                MainSystem.shared.RemoveObject(obj.gameObject, true);
            }
        }
    }
    #endregion

    #region Helpers
    void GetObjectsInBayWindow(BayWindow3DBuilder bay)
    {
        GetBayObjects(bay, ref objsInBay);
    }

    /// <summary>
    /// Reuses the given set when there is one and allocates one otherwise. If the bay's wall has no
    /// storey, the result stays empty.
    /// </summary>
    static void GetBayObjects(BayWindow3DBuilder bay, ref HashSet<ObjectInfo> result)
    {
        if (result != null) { result.Clear(); }
        else { result = new HashSet<ObjectInfo>(); }

        Storey storey = bay.opening.wall.storey;
        if (storey == null) { return; }
        var baySpace = bay.spaceOutline;

        // Walk through currently just objects of bay's floor. Add those that have at least one point of their XZ rectangle inside bay.
        for (ObjectInfo info = storey.firstObject; info != null; info = info.nextInStorey)
        {
            var corners = GetXZRect(info);
            foreach (var p in corners)
            {
                if (Utils.PtInPolygon(p, baySpace, 0.001f) == InOutEnum.OUT) { continue; }
                result.Add(info);
                break;
            }
        }
    }

    static void FindVerticalOutOfBound(Opening opening, IEnumerable<ObjectInfo> source, ref HashSet<ObjectInfo> result)
    {
        // The opening spans from wall Y plus opening.bottom up by opening.Height(); for example, a
        // wall at 0 with bottom 0.9 and height 1.2 gives 0.9 to 2.1.
        float wallY = opening.wall.transform.position.y;
        float openingMinY = wallY + opening.bottom;
        float openingMaxY = openingMinY + opening.Height();

        foreach (var info in source)
        {
            if (info == null || result.Contains(info)) { continue; }

            GetVerticalLimits(info, out float objMinY, out float objMaxY);
            const float VERTICAL_EPSILON = 0.001f;
            // Shrinking the object's span by 0.001 at each end keeps a flush object inside:
            // colliders from 0.9 to 1.5 become 0.901 to 1.499 and pass, while 0.85 fails because
            // 0.851 < 0.9.
            objMinY += VERTICAL_EPSILON;
            objMaxY -= VERTICAL_EPSILON;

            if (objMinY < openingMinY || objMaxY > openingMaxY)
            {
                result.Add(info);
            }
        }
    } // FindVerticalOutOfBound()

    static void FindXZOutOfBounds(Vector2[] containingSpace, IEnumerable<ObjectInfo> source, ref HashSet<ObjectInfo> result)
    {
        foreach (var info in source)
        {
            if (info == null) { continue; }

            var corners = GetXZRect(info);
            foreach (var p in corners)
            {
                // This is the opposite of the GetBayObjects test: a single corner OUT of the
                // polygon marks the object as outside.
                if (Utils.PtInPolygon(p, containingSpace, 0.001f) != InOutEnum.OUT) { continue; }
                result.Add(info);
                break;
            }
        }
    }

    /// <summary>
    /// rotation and position rectangle on XZ plane.
    /// </summary>
    static Vector2[] GetXZRect(ObjectInfo info)
    {
        // The footprint is the object's dimensions centred on its transform origin, at local Y 0,
        // turned into world space by TransformPoint so rotation is applied.
        Vector3 half = info.dimensions / 2;
        Transform objXform = CameraController.GetObjectInfo(info.gameObject).transform;

        // clockwise, starting with upper right of object-local XZ.
        rectPoints[0] = Utils.To2D(objXform.TransformPoint(new Vector3(half.x, 0, half.z)));
        rectPoints[1] = Utils.To2D(objXform.TransformPoint(new Vector3(half.x, 0, -half.z)));
        rectPoints[2] = Utils.To2D(objXform.TransformPoint(new Vector3(-half.x, 0, -half.z)));
        rectPoints[3] = Utils.To2D(objXform.TransformPoint(new Vector3(-half.x, 0, half.z)));
        return rectPoints;
    }

    /// <summary>
    /// The height span is the union of the bounds of every child collider, inactive ones included.
    /// With no colliders, the default Bounds gives 0 for both limits.
    /// </summary>
    static void GetVerticalLimits(ObjectInfo info, out float minWorldY, out float maxWorldY)
    {
        Bounds totalBounds = new Bounds();
        bool haveBounds = false;
        Collider[] cols = info.transform.GetComponentsInChildren<Collider>(true);

        for (int ci = 0, size = cols.Length; ci < size; ci++)
        {
            Bounds cb = cols[ci].bounds;
            if (!haveBounds) { totalBounds = cb; haveBounds = true; }
            else { totalBounds.Encapsulate(cb); }
        }

        minWorldY = totalBounds.min.y;
        maxWorldY = totalBounds.max.y;
    }
    #endregion

    #region Late Updates
    /// <summary>
    /// Each frame applies, in order, tracked opening moves, the bay being dragged, and bays on
    /// moved walls.
    /// </summary>
    void Update()
    {
        // Location updates:
        UpdateTrackedObjects();
        MoveObjectsOfMovedBay();
        MoveObjectsOfAllUpdatedWalls();
    }

    void UpdateTrackedObjects()
    {
        foreach (var entry in transformedOpening)
        {
            OnTransformUpdateChange(entry.Key);
        }
    }

    void MoveObjectsOfAllUpdatedWalls()
    {
        foreach (var entry in updatedWalls)
        {
            MoveMovedBays(entry.Value);
        }
    }

    static void MoveMovedBays(List<MovedBay> movedBays)
    {
        foreach (var bay in movedBays)
        {
            BayWindow3DBuilder bb = bay.bay;

            Storey bayStorey = bb.opening.wall.storey;
            Transform origin = bb.bayObjectNode;

            MoveRelatedObjects(bayStorey, origin, bay.relativePositions);
        }
    }

    void MoveObjectsOfMovedBay()
    {
        if (movedBay == null) { return; }

        BayWindow3DBuilder bay = movedBay.bay;
        // A bay without its object node has no origin to rebuild positions from, so the frame is
        // skipped.
        if (bay.bayObjectNode == null) { return; }

        Storey bayStorey = bay.opening.wall.storey;
        Transform origin = bay.bayObjectNode;

        MoveRelatedObjects(bayStorey, origin, movedBay.relativePositions);
    }

    static void MoveRelatedObjects(Storey containingStorey, Transform bayOrigin, Dictionary<ObjectInfo, RelativeTransform> childObjects)
    {
        foreach (var entry in childObjects)
        {
            ObjectInfo info = entry.Key;
            RelativeTransform lt = entry.Value;

            // Rebuilds the world pose from the bay's current node and the target storey, then
            // applies it.
            lt.ComputeWorld(bayOrigin, containingStorey);
            info.transform.SetPositionAndRotation(lt.worldPosition, lt.worldRotation);
            // When the bay now belongs to another storey, the object is reparented and added to
            // that storey's list once; saving the new storey stops this from repeating every
            // frame.
            if (lt.fromStorey != containingStorey)
            {
                lt.info.transform.SetParent(containingStorey.transform);
                info.AddToStoreyList(containingStorey);
                lt.fromStorey = containingStorey;
            }
            // Every moved object is passed on for a 2D refresh.
            MainSystem.shared.InformFor2DRefresh(info.gameObject);
        }
    }
    #endregion

    /// <summary>
    /// Snapshot of one bay's objects, reused for every frame while that bay or its wall moves.
    /// </summary>
    internal class MovedBay
    {
        internal Dictionary<ObjectInfo, RelativeTransform> relativePositions = new Dictionary<ObjectInfo, RelativeTransform>();
        internal BayWindow3DBuilder bay { get; private set; }
        internal MovedBay(BayWindow3DBuilder _bay)
        {
            this.bay = _bay;
        }
    }

    /// <summary>
    /// Edit-session state for one opening: the transform baseline, the width and depth when last
    /// sized, the tracked objects, and whether undo was already recorded.
    /// </summary>
    class ModifiedBay
    {
        float startBayDepth;
        float startBayWidth;

        internal Dictionary<ObjectInfo, RelativeTransform> objects;
        internal bool hasMovedObject;

        internal OpeningTransform start { get; private set; }

        internal ModifiedBay(BayWindow3DBuilder bay)
        {
            this.start = new OpeningTransform(bay.opening);
        }

        internal void AssignBaySize(BayWindow3DBuilder bay)
        {
            startBayDepth = bay.depth;
            startBayWidth = bay.width;
        }

        internal bool IsBaySizeDifferent(BayWindow3DBuilder bay)
        {
            if (bay == null) { return false; }
            return !Utils.AlmostEqual(bay.depth, startBayDepth, 0.001f) || !Utils.AlmostEqual(bay.width, startBayWidth, 0.001f);
        }
    }

    /// <summary>
    /// Stores an object's pose relative to a bay so it can be rebuilt after the bay moves, even
    /// onto another storey.
    /// </summary>
    internal class RelativeTransform
    {
        internal Storey fromStorey; // 从哪个楼层
        internal RelativeTransform(ObjectInfo info, Storey storey)
        {
            this.info = info;
            this.fromStorey = storey;
        }

        internal ObjectInfo info { get; private set; }

        #region Local Information

        internal Vector2 pos { get; private set; } // 相对包围盒原点的坐标（XZ平面的2D坐标，即用中心点投射到XZ平面上的2D坐标、对应3D坐标时Y为0）
        internal float elevationRatio { get; private set; } // 相对楼层最底部比率
        // https://docs.unity3d.com/cn/current/ScriptReference/Transform-localRotation.html
        internal Quaternion localRotation { get; private set; } // 物体相对父物体的旋转，用bay的rotation -> 根物体
        // https://docs.unity3d.com/cn/current/ScriptReference/Transform-position.html
        // https://docs.unity3d.com/cn/current/ScriptReference/Transform.TransformPoint.html
        internal void ComputeLocal(Transform bayNode)
        {
            Transform objXform = info.transform;
            Quaternion ori = objXform.rotation; // objXform.rotation world坐标系下的旋转，后续需要变换到bayNode所在本地坐标系下
            Vector3 worldPos = objXform.position; // objXform.position 上一次获取世界坐标的值
            // 计算相对包围盒原点的坐标（用世界坐标值计算、此处就拿Transform中心点的坐标做整个框体的中心点）
            // https://docs.unity3d.com/cn/current/ScriptReference/Transform.InverseTransformPoint.html
            Vector3 reL = bayNode.InverseTransformPoint(worldPos); // 逆变换，得出的坐标是相对包围盒原点的坐标（basically bay window since call by bayNode）
            pos = Utils.To2D(reL); // shed the 3rd element. stays on horizontal plane always （只取XZ平面的坐标）

            // 计算整个楼高的比值（即Object距离最下面的距离，用比值来代表）
            GetStoreyVerticalLimit(fromStorey, out float minY, out float maxY);
            // InverseLerp clamps to 0 to 1; for example, a storey from 3 to 6 and an object at 4.5
            // give 0.5.
            elevationRatio = Mathf.InverseLerp(minY, maxY, worldPos.y);

            // 计算旋转量（local旋转和世界旋转直接的转换）、用本地化的子物体局部 - 世界 = 本地子物体局部对应包围盒的局部
            // https://docs.unity3d.com/cn/current/ScriptReference/Transform-rotation.html
            localRotation = Quaternion.Inverse(bayNode.rotation) * ori;
        } // ComputeLocal()

        internal Vector3 worldPosition { get; private set; }
        internal Quaternion worldRotation { get; private set; }
        internal void ComputeWorld(Transform bayNode, Storey toStorey)
        {
            // 计算XZ平面世界坐标
            Vector3 newPos = Utils.To3D(pos, 0f); // local
            // Only XZ comes from the bay node, because Y is replaced below.
            newPos = bayNode.TransformPoint(newPos); // to world (with XZ plane elevation 0)
            // 计算Y轴世界坐标
            GetStoreyVerticalLimit(toStorey, out float minY, out float maxY);
            // The saved ratio is mapped onto the target storey; the ratio 0.5 on a storey from 6
            // to 9 gives 7.5.
            newPos.y = Mathf.Lerp(minY, maxY, elevationRatio);

            // 赋值更新
            worldPosition = newPos;
            worldRotation = bayNode.rotation * localRotation;
        } // ComputeWorld()

        /// <summary>
        /// A storey's vertical range runs from its elevation up to its ceiling elevation.
        /// </summary>
        static void GetStoreyVerticalLimit(Storey storey, out float min, out float max)
        {
            min = storey.GetElevation();
            max = storey.GetCeilingElevation();
        }
        #endregion
    } // class RelativeTransform
} // class InBayObjectsController
