/*
 * Manages a placed scene object as a Unity component: it keeps the object in its storey's doubly
 * linked list, snaps it to up to three neighbouring wall sides and, through a SnapShape, to other
 * objects, resizes and rotates it, cuts holes in kitchen bench meshes for child objects, filters
 * physics collisions while the object is dragged or pasted, and saves and loads it in the
 * ApexFormat stream. Init must run once after instantiation to link the object into its storey and
 * build its snap shape. Work that may be requested many times per frame is deferred: the Request
 * and Need methods set an ObjectFlags bit and add the object to a static list once, and the static
 * UpdateAllSnaps and UpdateAllGeometry methods drain those lists, with geometry flushing stair and
 * column heights first and skirting afterwards. PickUp and PutDown bracket a move and are paired
 * through the IsPickedUp flag. Write and Read must keep the same field order, and Read gates later
 * fields on io.version.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Serves as the selection target through ISelectionObject, exposing its own game object, and
/// overrides BaseObject's lock-bit methods with a per-object LockMask.
/// </summary>
public class ObjectInfo : BaseObject, ISelectionObject
{
    // Editable inspector properties
    public PlaceOn placement         = PlaceOn.Floor;
    /// <summary>
    /// Bitmask of SnapSides values stored as an int. Init uses this value only when GetSharedInfo
    /// returns null; UpdateWallSnap ignores it and falls back to SnapSides.Front instead.
    /// </summary>
    public int snapSides             = (int)SnapSides.Front;
    /// <summary>
    /// CanParentOtherObjects reads the categories on the shared info, not this array; this copy is
    /// filled by InheritFrom.
    /// </summary>
    public string[] categories;
    public ScaleType scaleType       = ScaleType.Free;
    public string[] canSitOn;
    /// <summary>
    /// OnCollisionEnter reads this instance value to skip non-architrave mouldings, and
    /// GetSecondarySnapPoints passes it to MaxMouldingDepth, while UpdateWallSnap takes the value
    /// from shared info when there is any.
    /// </summary>
    public bool ignoreMouldings      = false;
    /// <summary>
    /// Size in the object's local axes: x is the width along the object, y the height, z the depth.
    /// SetSize writes it, and for benches, columns, beams and stairs GetLocalBBox builds the box
    /// from it rather than from colliders.
    /// </summary>
    public Vector3 dimensions        = Vector3.one;
    public VariantInfo[] variants;
    /// <summary>
    /// -1 means no variant has been chosen; Init switches it to 0 only when shared info lists more
    /// than one variant, and Write saves it so Read can reapply it.
    /// </summary>
    public int currentVariant        = -1;
    public bool usePrefabHeight      = false;
    /// <summary>
    /// IsSameType treats two objects with equal values as the same model; Write saves it right
    /// after the object header and Read restores it from version 28 on.
    /// </summary>
    public int uniqueId              = -1;
    /// <summary>
    /// Each entry is a quad in this object's local space; UpdateHoles carves these quads out of a
    /// parent bench's Top and Sides meshes.
    /// </summary>
    public Hole[] holes;

    [Serializable]
    public class Hole
    {
        /// <summary>
        /// UpdateHoles transforms and uses only the first four points of this array.
        /// </summary>
        public Vector3[] hole;
    }

    // Linked lists
    [NonSerialized] public ObjectInfo nextInStorey;
    [NonSerialized] public ObjectInfo prevInStorey;

    /// <summary>
    /// Created on demand by OnMoved(ref Vector3, float) and released only through
    /// DestroyDimensionLines.
    /// </summary>
    [NonSerialized] public Dimension3D dimensionLines;

    /// <summary>
    /// One slot per mesh returned by GetObjectsToReceiveHoles, created in Start. A non-null entry
    /// holds the uncut mesh while a cut mesh is shown, so RemoveHoles can put it back; HasHoles
    /// reads the same slots.
    /// </summary>
    [HideInInspector] public List<Mesh> originalMeshes = new List<Mesh>();
    
    /// <summary>
    /// parentWallRef is the wall side the object is mounted on; the three snapped refs are the wall
    /// sides it presses against. They are kept as refs so Write and Read can store them by
    /// reference.
    /// </summary>
    [HideInInspector] public WallSideRef parentWallRef, snappedWallRef, snappedWallRef2, snappedWallRef3;
    /// <summary>
    /// Set only by AddToStoreyList and cleared only by RemoveFromStoreyList, so it names the list
    /// the object is linked into.
    /// </summary>
    public Storey storey        { get; private set; }
    /// <summary>
    /// Distance of the object along its parent wall side from that side's centre, from
    /// CalcWallDistance; UpdateWallMount uses it to place the object again after the wall changes.
    /// </summary>
    public float wallDistance   { get; private set; }

    /// <summary>
    /// The main snapped wall side. Only SnapToWall writes the three snapped walls, and it orders
    /// them so that this one neighbours the other two when all three are set.
    /// </summary>
    public WallSide snappedWall
    {
        get { return snappedWallRef.Get(); }
        private set { snappedWallRef.Set(value); }
    }

    public WallSide snappedWall2
    {
        get { return snappedWallRef2.Get(); }
        private set { snappedWallRef2.Set(value); }
    }

    public WallSide snappedWall3
    {
        get { return snappedWallRef3.Get(); }
        private set { snappedWallRef3.Set(value); }
    }

    // True if this is placeholder for loading incomplete (being streamed) scene IFC
    [HideInInspector] public bool isPlaceHolder;

    /// <summary>
    /// Created in Init only when the snap sides include any bit of SnapSides.All; the methods here
    /// treat null as meaning the object never snaps to other objects.
    /// </summary>
    [HideInInspector] public SnapShape snapShape;

    /// <summary>
    /// Looked up through SceneTrackers on each access rather than cached.
    /// </summary>
    public SceneElement element { get { return SceneTrackers.GetObject(this); } }

    /// <summary>
    /// Tolerance in degrees: SnapAngle leaves an angle alone unless it lies within this many
    /// degrees of a multiple of the snap step.
    /// </summary>
    public const float snapAngleTolerance   = 10f;
    public const float snapAngleStep        = 90f;
    public const float snapArcAngleStep     = 45f;

    /// <summary>
    /// Pending snap work shared by all instances. NeedSnapUpdate adds an object once, guarded by
    /// its NeedSnap flag, and UpdateAllSnaps empties the list.
    /// </summary>
    static List<ObjectInfo> updateSnapList     = new List<ObjectInfo>();
    /// <summary>
    /// Pending geometry rebuilds, guarded by NeedGeometry and drained by UpdateAllGeometry.
    /// </summary>
    static List<ObjectInfo> updateGeometryList = new List<ObjectInfo>();
    /// <summary>
    /// Pending column skirting and beam cornice rebuilds, guarded by NeedSkirting and drained by
    /// UpdateAllSkirting.
    /// </summary>
    static List<ObjectInfo> pendingSkirtUpdates = new List<ObjectInfo>();

    /// <summary>
    /// Holds both state bits, such as the snap type and IsPickedUp, and the pending-work bits that
    /// keep an object from being queued twice.
    /// </summary>
    public ObjectFlags flags;

    /// <summary>
    /// Locked properties of this object; Write saves it as an int and Read restores it from version
    /// 18 on.
    /// </summary>
    LockMask lockMask;
    /// <summary>
    /// Each value is a separate bit so several locks combine. GetLockBit maps bench, column, beam
    /// and stair apply types onto these shared bits, so for example TopMaterial covers both a bench
    /// top and stair steps.
    /// </summary>
    [FlagsAttribute]
    public enum LockMask
    {
        None               = 0,
        Variant            = (1 << 0),

        TopMaterial        = (1 << 1),
        FrontMaterial      = (1 << 2),
        SideMaterial       = (1 << 3),

        TopLipShape        = (1 << 4),

        StairSupportType   = (1 << 5),
        StairBeneathType   = (1 << 6),
    };

    /// <summary>
    /// While set, WantCollisions accepts collisions for the selected object even when it is not the
    /// touched object.
    /// </summary>
    public static bool isResizingByResizeHandler = false;

    /// <summary>
    /// Each wall ref starts with no wall vector, so the snapped walls and the parent wall read as
    /// empty until SnapToWall, PutDown or Read sets them.
    /// </summary>
    public ObjectInfo()
    {
        parentWallRef = new WallSideRef((WallVec)null, SideRefType.Side);
        snappedWallRef = new WallSideRef((WallVec)null, SideRefType.Side);
        snappedWallRef2 = new WallSideRef((WallVec)null, SideRefType.Side);
        snappedWallRef3 = new WallSideRef((WallVec)null, SideRefType.Side);
        wallDistance = 0f;
    }

    /// <summary>
    /// Creates empty slots in originalMeshes: one for every object and a second when a kitchen
    /// bench is present, matching the Top and Sides children that GetObjectsToReceiveHoles returns.
    /// </summary>
    void Start()
    {
        originalMeshes.Add(null);
        if (GetKitchenBench() != null)
            originalMeshes.Add(null);
    }

    /// <summary>
    /// Links the object into its storey first, since AddToStoreyList also calls OnMoved, then
    /// builds the snap shape and registers the object with the 2D view and SceneTrackers.
    /// </summary>
    public void Init()
    {
        AddToStoreyList();

        // The shared info's snap sides override this instance's value when shared info exists.
        int snapTypes = snapSides;
        var sharedInfo = GetSharedInfo();
        if (sharedInfo != null)
        {
            snapTypes = sharedInfo.snapSides;
            // Only an unset variant is initialised, so a variant applied before Init is kept.
            if (HasVariants() && currentVariant < 0) // If it has variants and variant not already set
                currentVariant = 0; // Initialise to default variant
        }

        // Create "snap shape", to handle snapping objects to each other
        if (Utils.HasAnyBit(snapTypes, (int)SnapSides.All)) // If we want a snap shape
        {
            // Find object's scale node and calculate object's base min and max
            GameObject scaleNode = Utils.FindChildWithTag(gameObject, "ScaleNode");
            if (scaleNode == null)
                scaleNode = gameObject;

            Vector3 localMin, localMax;
            // Without collider bounds the box comes from dimensions, centred in x and z and
            // resting on y 0; for dimensions (1, 2, 0.6) that gives min (-0.5, 0, -0.3) and max
            // (0.5, 2, 0.3).
            if (Utils.GetRelativeColliderBBox(CameraController.GetGeometryObject(gameObject), scaleNode.transform, out localMin, out localMax) == false)
            {
                localMin = new Vector3(-dimensions.x / 2, 0, -dimensions.z / 2);
                localMax = new Vector3(dimensions.x / 2, dimensions.y, dimensions.z / 2);
            }

            // Create a snap shape for the object instance
            bool lockBegEnd = false;
            // Benches, columns, beams and stairs get a snap shape with lockBegEnd set.
            if (GetSnappableDynamicObject() != null)
                lockBegEnd = true;
            snapShape = new SnapShape(transform, scaleNode.transform, lockBegEnd);

            // Define the rectangle on the snap shape
            snapShape.SetRect(localMin, localMax, snapTypes, false);
        }

        // Register with the 2D view
        CameraController.self.InformNewObject2D(this);

        SceneTrackers.CreateObject(this);

        // Cleared after registration so no outline from creation is carried into the first move.
        if (snapShape != null)
            snapShape.origOutline = null;
    }

    /// <summary>
    /// Created on first access and cached for later calls.
    /// </summary>
    public FindRelatedRooms relatedRoom
    {
        get { return _relatedRooms ?? (_relatedRooms = new PlaceObjectRooms(this)); }
    }
    PlaceObjectRooms _relatedRooms;

    /// <summary>
    /// Logs and shows the text on the debug label at any level other than Off, while FullLog below
    /// only logs and only at the Full level.
    /// </summary>
    public void Log(string str)
    {
        if (CameraController.self.logCollisions != ApexDebugLevel.Off)
        {
            Utils.Log(str);
            CameraController.self.debugText.text = str;
        }
    }

    public void FullLog(string str)
    {
        if (CameraController.self.logCollisions == ApexDebugLevel.Full)
            Utils.Log(str);
    }

    /// <summary>
    /// Builds a one-line summary used by LogInfo and the unusable-area logging; the three snapped
    /// wall names appear only when a main snapped wall exists.
    /// </summary>
    public string description
    {
        get
        {
            var str = name + ": id " + Multiplayer.GetNetIdString(gameObject) + ", dims " + dimensions.ToString("f1") + ", pos " + transform.localPosition.ToString("f1") + ", world " + transform.position.ToString("f1") + ", rot " + transform.localEulerAngles.y + ", " + flags;
            if (snappedWall != null)
            {
                str += ", snap " + snappedWall.ShortName();
                str += ", " + (snappedWall2 == null ? "null" : snappedWall2.ShortName());
                str += ", " + (snappedWall3 == null ? "null" : snappedWall3.ShortName());
            }

            WallSide parent = parentWallRef.Get();
            if (parent != null)
                str += ", mounted on " + parent.ShortName();

            return str;
        }
    }

    /// <summary>
    /// Clears createdNewItem first so PutDown does not call this again for the same object, then
    /// records the creation as an undoable action.
    /// </summary>
    public void OnCreationComplete()
    {
        CameraController.self.createdNewItem = false;

        UndoAction.Add(UndoType.CreateObject, gameObject, 0x0800);
    }

    // Called when the object gameobject is instantiated (which should happen only when it's created, or on undo/redo)
    public void AddToStoreyList(Storey _storey = null)
    {
        // Always leaves the previous list first, so an object is never linked into two storeys or
        // twice into one. If no storey is given or found, the object stays unlisted with storey
        // null and OnMoved is not called.
        if (storey != null)
            RemoveFromStoreyList();

        if (_storey == null)
            _storey = CameraController.self.GetStorey(gameObject);
        storey = _storey;
        if (storey == null)
            return;

        // The object is appended at the tail; nextInStorey is already null here because
        // RemoveFromStoreyList clears it and it starts null on a new object.
        prevInStorey = storey.lastObject;
        if (storey.lastObject != null)
            storey.lastObject.nextInStorey = this;
        else
            storey.firstObject = this;
        storey.lastObject = this;
        // Refreshes stairs and columns, which depend on the storey the object now belongs to.
        OnMoved();
    }

    public void RemoveFromStoreyList()
    {
        // Assumes the links are consistent: a non-first object has a prevInStorey and a non-last
        // object has a nextInStorey.
        if (storey != null)
        {
            if (storey.firstObject == this)
                storey.firstObject = nextInStorey;
            else
                prevInStorey.nextInStorey = nextInStorey;

            if (storey.lastObject == this)
                storey.lastObject = prevInStorey;
            else
                nextInStorey.prevInStorey = prevInStorey;
            // Both links and the storey are cleared so a later AddToStoreyList starts from a clean
            // state.
            nextInStorey = prevInStorey = null;
            storey = null;
        }
    }



    /// <summary>
    /// True only when the object is sunk into a wall of some room and that room is among the rooms
    /// found by relatedRoom.
    /// </summary>
    public bool IsObjectSunkInRoom(ArchRoom room)
    {
        if (room == null)
            return false;

        if (IsSunk() == false) // If not sunk into wall, doesn't matter which rooms it touches
            return false;

        foreach (ArchRoom otherRoom in relatedRoom.FindRooms())
        {
            if (room == otherRoom)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Works as an iterator: pass null to get the first descendant object, then pass each result
    /// back to get the next; null ends the walk. With includeSelf false the walk starts from this
    /// object's own transform so it is skipped; with includeSelf true the start transform is null.
    /// </summary>
    public ObjectInfo ForEachDescendantObject(ObjectInfo objInfo, bool includeSelf)
    {
        // This goes depth-first: follows the first child to its deepest depth, before moving to the second child and again to its deepest depth, etc

        Transform thisTransform = null;
        if (objInfo != null)
            thisTransform = objInfo.transform;
        else if (!includeSelf)
            thisTransform = transform;

        bool goingDown = true;
        while ((thisTransform = Utils.NextInTree(thisTransform, transform, goingDown)) != null)
        {
            objInfo = thisTransform.GetComponent<ObjectInfo>();
            if (objInfo != null)
                return objInfo;
            // Only the first step from the starting transform is taken with goingDown set; it is
            // cleared after each transform that has no ObjectInfo.
            goingDown = false;
        }
        return null;
    }

    /// <summary>
    /// Iterator over the snapped walls: null yields the main wall, the main wall yields the second,
    /// the second yields the third, and anything else yields null. The walk stops at the first
    /// empty slot.
    /// </summary>
    public WallSide ForEachSnappedWallSide(WallSide wallSide)
    {
        if (wallSide == null)
            return snappedWall;
        if (wallSide == snappedWall)
            return snappedWall2;
        if (wallSide == snappedWall2)
            return snappedWall3;
        return null;
    }

    /// <summary>
    /// The bit helpers work on ints, so the flags are cast to int and back on each call.
    /// </summary>
    public bool HasBit(ObjectFlags bit)                             { return Utils.HasBit((int)flags, (int)bit); }
    public void ClearBit(ObjectFlags bit)                           { flags = (ObjectFlags)Utils.ClearBits((int)flags, (int)bit); }
    public void SetBit(ObjectFlags bit)                             { flags = (ObjectFlags)Utils.SetBits((int)flags, (int)bit); }
    public void SetBitTo(ObjectFlags bit, bool on)                  { flags = (ObjectFlags)Utils.SetBitsTo((int)flags, (int)bit, on); }

    /// <summary>
    /// Maps an apply type to the lock bit it controls. Checks run in a fixed order, variant, bench,
    /// column or beam, then stairs, and the first match wins. A bench top needs an exact BENCH_TOP
    /// match while the material checks only test for the bit, and a column or beam's MATERIAL_TOP
    /// maps to SideMaterial. Unmatched types give None.
    /// </summary>
    LockMask GetLockBit(BaseObject subObj, ApplyType applyType)
    {
        if (applyType == ApplyType.VARIANT)
            return LockMask.Variant;

        if (GetKitchenBench() != null)
        {
            if (applyType == ApplyType.BENCH_TOP)
                return LockMask.TopLipShape;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.MATERIAL_SIDE))
                return LockMask.FrontMaterial;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.MATERIAL_TOP))
                return LockMask.TopMaterial;
        }

        Column column = GetColumn();
        Beam beam = GetBeam();
        if (column != null || beam != null)
        {
            if (Utils.HasBit((int)applyType, (int)ApplyType.MATERIAL_TOP))
                return LockMask.SideMaterial;
        }

        if (GetStairs() != null)
        {
            if (Utils.HasBit((int)applyType, (int)ApplyType.STAIR_STEPS))
                return LockMask.TopMaterial;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.STAIR_FRONT))
                return LockMask.FrontMaterial;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.STAIR_SIDE))
                return LockMask.SideMaterial;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.STAIR_SUPPORT_SHAPE))
                return LockMask.StairSupportType;
            else if (Utils.HasBit((int)applyType, (int)ApplyType.STAIR_BENEATH))
                return LockMask.StairBeneathType;
        }

        return LockMask.None;
    }

    /// <summary>
    /// An apply type with no lock bit is never locked.
    /// </summary>
    public override bool HasLockBit(BaseObject subObj, ApplyType applyType)
    {
        LockMask mask = GetLockBit(subObj, applyType);
        if (mask == LockMask.None)
            return false;
        return Utils.HasBit((int)lockMask, (int)mask);
    }

    /// <summary>
    /// Bits are only ever added here; Read replaces the whole mask when loading.
    /// </summary>
    public override void SetLockBit(BaseObject subObj, ApplyType applyType)
    {
        LockMask mask = GetLockBit(subObj, applyType);
        if (mask == LockMask.None)
            return;
        lockMask = (LockMask)Utils.SetBits((int)lockMask, (int)mask);
    }

    /// <summary>
    /// A single variant counts as no choice, so at least two are needed.
    /// </summary>
    public bool HasVariants()
    {
        var sharedInfo = GetSharedInfo();
        return (sharedInfo != null && sharedInfo.variants != null && sharedInfo.variants.Length > 1);
    }

    /// <summary>
    /// Copies the definition fields from another object, but not its dimensions, variant, flags or
    /// wall links. The arrays are assigned by reference, so both objects share the same array
    /// instances.
    /// </summary>
    public void InheritFrom(ObjectInfo from)
    {
        if (from == null)
            return;

        placement = from.placement;
        categories = from.categories;
        canSitOn = from.canSitOn;
        snapSides = from.snapSides;
        ignoreMouldings = from.ignoreMouldings;
        scaleType = from.scaleType;
        variants = from.variants;
        usePrefabHeight = from.usePrefabHeight;
        holes = from.holes;
        uniqueId = from.uniqueId;
    }

    // Return properties derived from the object's prefab
    public SharedObjectInfo GetSharedInfo()
    {
        // Can return null; callers here check for null and fall back to instance values or
        // defaults.
        return ObjectIdMap.Find(gameObject);
    }

    /// <summary>
    /// Each of these getters looks up the geometry object again on every call and returns null when
    /// there is no geometry or no such component.
    /// </summary>
    public KitchenBench GetKitchenBench()
    {
        GameObject geom = CameraController.GetGeometryObject(gameObject);
        if (geom == null)
            return null;

        return geom.GetComponent<KitchenBench>();
    }

    public Column GetColumn()
    {
        GameObject geom = CameraController.GetGeometryObject(gameObject);
        if (geom == null)
            return null;

        return geom.GetComponent<Column>();
    }

    public Beam GetBeam()
    {
        GameObject geom = CameraController.GetGeometryObject(gameObject);
        if (geom == null)
            return null;

        return geom.GetComponent<Beam>();
    }

    public Stairs GetStairs()
    {
        GameObject geom = CameraController.GetGeometryObject(gameObject);
        if (geom == null)
            return null;

        return geom.GetComponent<Stairs>();
    }

    /// <summary>
    /// Returns the first of bench, column, beam and stairs found on the geometry object; Write uses
    /// the same precedence when choosing the geometry type.
    /// </summary>
    public ISnappableDynamicObject GetSnappableDynamicObject()
    {
        GameObject geom = CameraController.GetGeometryObject(gameObject);
        if (geom == null)
            return null;

        KitchenBench kitchenBench = geom.GetComponent<KitchenBench>();
        if (kitchenBench != null)
            return kitchenBench;

        Column column = geom.GetComponent<Column>();
        if (column != null)
            return column;

        Beam beam = geom.GetComponent<Beam>();
        if (beam != null)
            return beam;

        Stairs stairs = geom.GetComponent<Stairs>();
        if (stairs != null)
            return stairs;

        return null;
    }

    /// <summary>
    /// Columns carry both a skirting and a cornice, beams only a cornice, so a beam asked for
    /// skirting yields null.
    /// </summary>
    public Skirting GetSkirting(bool wantCornice)
    {
        Column column = GetColumn();
        Beam beam = GetBeam();

        if (column != null)
        {
            if (wantCornice == false)
                return column.skirting;
            else
                return column.cornice;
        }

        if (beam != null && wantCornice == true)
            return beam.cornice;

        return null;
    }

    public GameObject GetSkirtingObj(bool wantCornice)
    {
        Column column = GetColumn();
        Beam beam = GetBeam();

        if (column != null)
        {
            if (wantCornice == false)
                return column.skirtingObj;
            else
                return column.corniceObj;
        }

        if (beam != null)
        {
            if (wantCornice == false)
                return null;
            else
                return beam.corniceObj;
        }

        return null;
    }

    /// <summary>
    /// Returns false when the object has no slot for that moulding, such as a beam's skirting or an
    /// object that is neither column nor beam.
    /// </summary>
    public bool SetSkirtingObj(GameObject skirtObj, bool wantCornice)
    {
        Column column = GetColumn();
        Beam beam = GetBeam();

        if (column != null)
        {
            if (wantCornice == true)
                column.corniceObj = skirtObj;
            else
                column.skirtingObj = skirtObj;
            return true;
        }

        if (beam != null && wantCornice == true)
        {
            beam.corniceObj = skirtObj;
            return true;
        }

        return false;
    }

    // Return properties derived from current state of this instance of the object
    public Vector3 GetLocalCentre()
    {
        // Without a bounding box this falls back to localPosition.
        Vector3 min, max;
        if (GetLocalBBox(out min, out max) == false)
            return transform.localPosition;

        return (min + max) / 2;
    }

    public Vector3 GetCentre()
    {
        return transform.TransformPoint(GetLocalCentre());
    }

    /// <summary>
    /// Takes the local box footprint in x and z, transforms its four corners to world space and
    /// returns them in x and z, in the order bottom-left, top-left, top-right, bottom-right;
    /// heights are dropped. Returns null when no box exists.
    /// </summary>
    public Vector2[] GetWorldBBox()
    {
        Vector3 min, max;
        if (GetLocalBBox(out min, out max) == false)
            return null;

        Vector2 bl = new Vector2(min.x, min.z);
        Vector2 tl = new Vector2(min.x, max.z);
        Vector2 tr = new Vector2(max.x, max.z);
        Vector2 br = new Vector2(max.x, min.z);
        bl = Utils.To2D(transform.TransformPoint(Utils.To3D(bl, 0f)));
        tl = Utils.To2D(transform.TransformPoint(Utils.To3D(tl, 0f)));
        tr = Utils.To2D(transform.TransformPoint(Utils.To3D(tr, 0f)));
        br = Utils.To2D(transform.TransformPoint(Utils.To3D(br, 0f)));

        return new Vector2[] { bl, tl, tr, br };
    }

    /// <summary>
    /// Benches, columns, beams and stairs use dimensions centred in x and z; stairs are lifted by
    /// their base height, so base 0.2 and dimensions (1, 3, 4) give min (-0.5, 0.2, -2) and max
    /// (0.5, 3.2, 2). Other objects measure their colliders relative to this transform and return
    /// false when none are found.
    /// </summary>
    public bool GetLocalBBox(out Vector3 min, out Vector3 max)
    {
        if (GetSnappableDynamicObject() != null)
        {
            float baseHeight = 0f;
            Stairs stairs = GetStairs();
            if (stairs != null)
                baseHeight = stairs.baseHeight;
            min = new Vector3(-dimensions.x / 2, baseHeight, -dimensions.z / 2);
            max = new Vector3(dimensions.x / 2, baseHeight + dimensions.y, dimensions.z / 2);
            return true;
        }
        return Utils.GetRelativeColliderBBox(CameraController.GetGeometryObject(gameObject), transform, out min, out max);
    }

    // Gets the local start and end points for an object - these differ from the centre of the object when it's a curved stairs-type object
    public void GetLocalEndpoints(Curve curve, out Vector3 startPt, out Vector3 endPt)
    {
        // Straight objects span plus and minus half the width on the x axis.
        if (curve == null || curve.IsCurved() == false)
        {
            startPt = new Vector3(-dimensions.x / 2, 0f, 0f);
            endPt = new Vector3(dimensions.x / 2, 0f, 0f);
            return;
        }

        // Half the width is laid along the arc, so angle is in radians; width 2 and radius 2 give
        // angle 0.5 and endPt near (0.959, 0, 1.755) before the direction and centre are applied.
        float angle = (dimensions.x / 2) / curve.radius;
        endPt = new Vector3(curve.radius * Mathf.Sin(angle), 0f, curve.radius * Mathf.Cos(angle));

        if (curve.arcClockwise == false)
            endPt.z = -endPt.z;
        // The start point mirrors the end point across the z axis, then both are moved from
        // arc-centre space by adding arcCentre.
        startPt = endPt;
        startPt.x = -startPt.x;

        startPt = startPt + curve.arcCentre;
        endPt = endPt + curve.arcCentre;
    }

    // Checks if this object can be moved to the given parent object and point
    public bool CanMoveTo(GameObject parent, Vector3 pos)
    {
        // The parent must carry a BaseObject. Checks then run for wall, ceiling, floor room and
        // object parents in turn; an object parent is accepted only when shared info allows
        // sitting on it with an upward normal.
        var parentInfo = parent.GetComponent<BaseObject>();
        if (parentInfo == null)
            return false;

        var wall = parentInfo as WallSide;
        var room = parentInfo as ArchRoom;
        var ceiling = parentInfo as Ceiling;
        var obj = parentInfo as ObjectInfo;

        if (wall != null)
        {
            if (CameraController.IsAllowedOnWall(gameObject) == true)
                return true;

            if (CameraController.IsAllowedOnWallBottom(gameObject) == true)
                return true;
        }

        if (ceiling != null && CameraController.IsAllowedOnCeiling(gameObject) == true)
            return true;

        if (room != null && CameraController.IsAllowedOnFloor(gameObject) == true)
            return true;

        if (obj != null)
        {
            var sharedInfo = GetSharedInfo();
            if (sharedInfo != null)
                return sharedInfo.CanSitOn(parent, Vector3.up);
        }

        return false;
    }

    /// <summary>
    /// Stores the new dimensions first, then either asks benches, stairs, beams and auto-geometry
    /// columns to rebuild at that size, or rescales the ScaleNode child of any other object.
    /// Columns without AutoGeometry are handled like plain assets.
    /// </summary>
    public void SetSize(Vector3 size, bool applyToAllSnappedObjects = true, SharedObjectInfo sharedInfo = null)
    {
        Vector3 origDimensions = dimensions;
        dimensions = size;

        // Find the appropriate object in the asset's hierarchy to scale
        GameObject childObj = Utils.FindChildWithTag(gameObject, "ScaleNode");
        if (childObj == null)
            childObj = gameObject;

        // Update object for new dimensions
        ISnappableDynamicObject snappableObject = GetSnappableDynamicObject();
        bool isDynamicObject = (snappableObject != null);
        if (isDynamicObject == true)
        {
            var column = GetColumn();
            if (column != null && column.HasBit(ColumnFlags.AutoGeometry) == false)
                isDynamicObject = false;
        }
        if (isDynamicObject == true)
        {
            // Rebuilt geometry already has the right size, so any previous scale is cleared.
            childObj.transform.localScale = Vector3.one;
            RequestGeometryUpdate(false);

            if (applyToAllSnappedObjects == true)
            {
                Stairs stairs = GetStairs();
                if (stairs != null)
                {
                    // For stairs, a width change recalculates heights and a depth change is pushed
                    // to connected objects; passing applyToAllSnappedObjects as false skips both.
                    if (Utils.AlmostEqual(dimensions.x, origDimensions.x, 0.001f) == false)
                        stairs.RequestUpdateHeights();

                    if (Utils.AlmostEqual(dimensions.z, origDimensions.z, 0.001f) == false)
                        snappableObject.SendPropertiesToConnectedObjects();
                }
            }
        }
        else
        {
            // Adjust scale of object's child that has an asset-specific extents
            if (sharedInfo == null)
                sharedInfo = GetSharedInfo();
            // Shared extents are half sizes, so the scale is dimensions over twice the extents:
            // extents (0.5, 1, 0.25) and dimensions (2, 2, 1) give scale (2, 1, 2).
            if (sharedInfo != null)
                childObj.transform.localScale = new Vector3(
                    dimensions.x / (sharedInfo.extents.x * 2),
                    dimensions.y / (sharedInfo.extents.y * 2),
                    dimensions.z / (sharedInfo.extents.z * 2));
            else
            {
                // Without shared info the current scale is multiplied by the size ratio: a width
                // going from 1 to 2 at scale 0.8 becomes scale 1.6.
                var scale = childObj.transform.localScale;
                childObj.transform.localScale = new Vector3(
                    dimensions.x / origDimensions.x * scale.x,
                    dimensions.y / origDimensions.y * scale.y,
                    dimensions.z / origDimensions.z * scale.z);
            }
        }

        // The rotation widget's radius follows the selected object's new size.
        if (gameObject == CameraController.self.selectedObj)
            CameraController.self.rotationWidget.GetComponent<RotationWidget>().UpdateObjectRadius();
    }

    /// <summary>
    /// Sets the size of an object, and then offsets it's position according to a pivot ratio where (0.5, 0.5, 0.5) is the centre of the object.
    /// </summary>
    public void SetSize(Vector3 size, Vector3 pivotRatios, Vector3 originRatios, bool applyToAllSnappedObjects = true)
    {
        // Records state before object is resized
        Vector3 pos = transform.localPosition;
        // The positions of origin and pivot are recorded as fractions of the old size so the move
        // after resizing keeps the pivot point in place. Example in x with pivot ratio 0 and
        // origin ratio 0.5, width 1 to 3: the origin-to-pivot offset grows from 0.5 to 1.5, so the
        // object moves 1 along its local x and its pivot edge stays fixed. origRadius is half the
        // old width, used for curved stairs.
        float origRadius = dimensions.x / 2;

        Vector3 origOrigin = new Vector3(dimensions.x * originRatios.x, dimensions.y * originRatios.y, dimensions.z * originRatios.z);
        Vector3 origPivot = new Vector3(dimensions.x * pivotRatios.x, dimensions.y * pivotRatios.y, dimensions.z * pivotRatios.z);

        // Resizing happens between the two measurements, and the dynamic path may change
        // dimensions again, so the new offsets are read afterwards.
        SetSize(size, applyToAllSnappedObjects, null);

        // Dimensions can be set by the method above
        Vector3 newOrigin = new Vector3(dimensions.x * originRatios.x, dimensions.y * originRatios.y, dimensions.z * originRatios.z);
        Vector3 newPivot = new Vector3(dimensions.x * pivotRatios.x, dimensions.y * pivotRatios.y, dimensions.z * pivotRatios.z);

        Vector3 shift = (newOrigin - newPivot) - (origOrigin - origPivot);
        Stairs stairs = GetStairs();
        Curve objCurve = GetCurve();
        // For curved stairs the depth shift changes the radius, the width shift is rescaled to the
        // new radius, and the object is moved to the new arc point and turned by the matching arc
        // angle instead of being slid.
        if (stairs != null && objCurve != null && objCurve.IsCurved())
        {
            float newRadius = objCurve.radius + shift.z;
            shift.x = ((newOrigin.x - newPivot.x) * objCurve.radius / newRadius) - (origOrigin.x - origPivot.x);
            float objAngle = Utils.RadToDeg(objCurve.ArcAngle(shift.x));
            Vector3 relativePos = objCurve.GetPtAtDist(origRadius + shift.x, shift.z);

            stairs.SetCurvature(newRadius, objCurve.arcClockwise);

            // The result is in the object's local axes, so it is turned into a world-space vector
            // like the straight case.
            shift = transform.TransformVector(relativePos);
            Vector3 ea = transform.localEulerAngles;
            ea.y += objAngle;
            transform.localEulerAngles = ea;
        }
        else
            shift = transform.TransformVector(shift);

        // Stairs and columns keep their height when resized from a pivot, so any vertical shift is
        // dropped.
        if (stairs != null)
            shift.y = 0f;

        if (GetColumn() != null)
            shift.y = 0f;

        pos += shift;
        transform.localPosition = pos;

        // Geometry is queued rather than rebuilt here, and the highlight is refreshed to the new
        // size.
        RequestGeometryUpdate(false);
        CameraController.sceneHighlighter.UpdateHighlight(gameObject, true);
    }

    /// <summary>
    /// Only models with categories in their shared info can hold child objects.
    /// </summary>
    public bool CanParentOtherObjects()
    {
        var sharedInfo = GetSharedInfo();
        if (sharedInfo == null)
            return false;
        return (sharedInfo.categories != null && sharedInfo.categories.Length > 0);
    }

    public void UpdateChildHeights()
    {
        // Apply any geometry updates that were deferred
        {
            // Deferred geometry is applied first so the bounding box below reflects the current
            // size.
            var snappableObject = GetSnappableDynamicObject();
            if (snappableObject != null)
                snappableObject.ApplyGeometryUpdate();
        }

        Vector3 min, max;
        // Without collider bounds the children are left where they are.
        if (Utils.GetRelativeColliderBBox(CameraController.GetGeometryObject(gameObject), transform, out min, out max) == false)
            return;

        // Direct child objects, not plain child transforms, are raised to the top of this object's
        // box; a bench whose box top is at 0.9 puts them at local y 0.9.
        for (int i = 0; i < transform.childCount; ++i)
        {
            var childTr = transform.GetChild(i);
            if (CameraController.IsObject(childTr.gameObject) == true)
            {
                var pos = childTr.localPosition;
                pos.y = max.y;
                childTr.localPosition = pos;
            }
        }
    }

    // Returns true if we show dimension lines to other objects
    public bool HasSeparationDimensions()
    {
        // Only columns show separation dimensions to other objects.
        return GetColumn() != null;
    }

    public void DestroyDimensionLines()
    {
        if (dimensionLines != null)
        {
            dimensionLines.DestroyDimensions();
            dimensionLines = null;
        }
    }

    /// <summary>
    /// Sketch mode, a hide request or a non-column all remove the lines. Showing calls the snapping
    /// OnMoved with a negative snap distance, which disables snapping but still draws the lines;
    /// the position is a copy so the object does not move.
    /// </summary>
    public void ShowSeparationDimensions(bool show)
    {
        if (show == false || MainSystem.shared.sketchMode || HasSeparationDimensions() == false)
            DestroyDimensionLines();
        else
        {
            var pos = transform.position;
            OnMoved(ref pos, -1f);
        }
    }

    // Update stairs and columns after moving the object
    public void OnMoved()
    {
        // Lightweight update for stairs and columns; the snapping overload below finishes by
        // calling this.
        var stairs = GetStairs();
        if (stairs != null)
            stairs.OnMoved();

        var column = GetColumn();
        if (column != null)
            column.RequestUpdateHeight();
    }

    // Same as above but can also update position to snap, and show snap lines
    public void OnMoved(ref Vector3 pos, float snapDist = 0.5f)
    {
        // Snap lines may be found up to three times the snap distance away, so the default 0.5
        // gives 1.5. Snap lines go to every same-type object in the storey, then the two nearest
        // become hubs for lines between objects, pos may be pulled onto a snap point, and up to
        // two dimension lines are drawn to the nearest objects or room walls.
        var snapLimitDist = snapDist * 3;

        SnapItems.Clear();

        // A negative snapDist turns off snapping, leaving only the distance lines.
        bool doSnap = (snapDist >= 0);

        var room = GetRoom();
        if (room != null)
            SnapItems.yOffset = room.floorHeightOffset;

        Transform parentTr = null;
        if (CameraController.self.touchingParent != null)
            parentTr = CameraController.self.touchingParent.transform;

        ObjectInfo obj, closestObj = null, secondClosestObj = null;
        float closestDist = float.MaxValue, secondClosestDist = float.MaxValue;

        obj = storey.firstObject;
        while (obj != null)
        {
            // The next link is read before the body so the walk does not depend on the current
            // object's links.
            ObjectInfo nextInStorey = obj.nextInStorey;
            // Only other objects of the same type count, and this object's own descendants are
            // excluded.
            if (obj != this
                    && IsSameType(obj, false) == true
                    && Utils.IsAncestor(transform, obj.transform) == false)
            {
                var otherPos = obj.transform.position;

                if (doSnap == true)
                {
                    SnapItems.AddLine(SnapLineType.AxisAligned, pos, otherPos, Vector3.right, snapLimitDist, snapDist);
                    SnapItems.AddLine(SnapLineType.AxisAligned, pos, otherPos, Vector3.forward, snapLimitDist, snapDist);
                }
                // Objects that contain the surface being touched are not measured to, so the
                // parent being sat on never becomes the nearest object.
                if (Utils.IsAncestor(obj.transform, parentTr) == false)
                {
                    var delta = otherPos - pos;
                    var sqDist = delta.sqrMagnitude;
                    // Keeps the two nearest by squared distance, skipping coincident positions. A
                    // new candidate enters the second slot and is swapped into the first when
                    // closer: distances 4, 1, 2 in turn leave 1 as closest and 2 as second.
                    if (sqDist < secondClosestDist && sqDist > 0.000001f)
                    {
                        secondClosestObj = obj;
                        ObjectInfo tempObj;
                        secondClosestDist = sqDist;

                        if (sqDist < closestDist)
                        {
                            tempObj = secondClosestObj;
                            secondClosestObj = closestObj;
                            closestObj = tempObj;

                            var tempDist = secondClosestDist;
                            secondClosestDist = closestDist;
                            closestDist = tempDist;
                        }
                    }
                }
            }
            obj = nextInStorey;
        }
        var hubPos = Vector3.zero;
        var closestRight = Vector3.zero;

        // Lines through the two nearest objects are added only when snapping; heights are
        // flattened to pos.y.
        if (closestObj != null && doSnap == true)
        {
            hubPos = closestObj.transform.position;
            hubPos.y = pos.y;

            if (secondClosestObj != null)
            {
                closestRight = secondClosestObj.transform.position;
                closestRight.y = pos.y;
            }

            // Add snap lines through the two closest objects, aligned with each other matching object
            obj = storey.firstObject;
            while (obj != null)
            {
                ObjectInfo nextInStorey = obj.nextInStorey;
                if (obj != this
                    && IsSameType(obj, false) == true
                    && Utils.IsAncestor(transform, obj.transform) == false
                    && Utils.IsAncestor(obj.transform, parentTr) == false)
                {
                    var otherPos = obj.transform.position;
                    otherPos.y = pos.y;

                    // Each other object contributes a line along its direction to the hub, placed
                    // through both the hub and itself, so pos can line up with that pair.
                    if (obj != closestObj && Utils.AlmostEqual(otherPos, hubPos, 0.001f) == false)
                    {
                        var delta = hubPos - otherPos;
                        var dir = delta.normalized;
                        SnapItems.AddLine(SnapLineType.BetweenObjects, pos, hubPos, dir, snapLimitDist, snapDist);
                        SnapItems.AddLine(SnapLineType.BetweenObjects, pos, otherPos, dir, snapLimitDist, snapDist);
                    }

                    if (secondClosestObj != null && obj != secondClosestObj && Utils.AlmostEqual(otherPos, closestRight, 0.001f) == false)
                    {
                        var delta = closestRight - otherPos;
                        var dir = delta.normalized;
                        SnapItems.AddLine(SnapLineType.BetweenObjects, pos, closestRight, dir, snapLimitDist, snapDist);
                        SnapItems.AddLine(SnapLineType.BetweenObjects, pos, otherPos, dir, snapLimitDist, snapDist);
                    }
                }
                obj = nextInStorey;
            }
        }

        Vector3 snapPos;
        // pos is replaced only when a snap point is found within snapDist.
        if (doSnap == true && SnapItems.FindSnapPoint(out snapPos, pos, snapDist))
            pos = snapPos;

        // Lines are drawn even when snapping is off; the list was cleared at the start.
        SnapItems.self.Draw(storey);

        // With no nearby object the old lines are removed, though walls below may still create a
        // new set.
        if (closestObj == null)
            DestroyDimensionLines();

        // The outline is taken from the current transform, not from pos.
        var polygon = GetOutline();
        var closestLeft = Vector3.zero;
        var closestPt = Vector3.zero;
        var closestRightPt = Vector3.zero;
        var clockwisePt = Vector3.zero;
        var clockwiseDist = float.MaxValue;
        if (closestObj != null && polygon != null)
        {
            Vector2[] wallPolygon = closestObj.GetOutline();
            Vector2 wallPt, objPt;
            // closestLeft ends up on the other object's outline and closestPt on this object's
            // outline.
            Utils.FindClosestPoints(ref polygon, ref wallPolygon, out wallPt, out objPt);

            closestLeft = Utils.To3D(wallPt, pos.y);
            closestPt = Utils.To3D(objPt, pos.y);

            if (secondClosestObj != null)
            {
                wallPolygon = secondClosestObj.GetOutline();
                if (wallPolygon != null)
                {
                    Utils.FindClosestPoints(ref polygon, ref wallPolygon, out wallPt, out objPt);
                    closestRightPt = Utils.To3D(wallPt, pos.y);
                    clockwisePt = Utils.To3D(objPt, pos.y);
                }
            }

            // These lengths decide which pair is shown first and which second.
            var delta = closestPt - closestLeft;
            closestDist = delta.magnitude;

            if (secondClosestObj != null)
            {
                delta = clockwisePt - closestRightPt;
                clockwiseDist = delta.magnitude;
            }
        }
        // Each room wall side is measured from the outline point deepest toward it. A wall closer
        // than the current second distance replaces it, and takes first place when it is also
        // closer than the first.
        if (room != null && polygon != null)
        {
            WallSide wallSide = null;
            while ((wallSide = room.ForEachWallSide(wallSide)) != null)
            {
                Vector2 wallNormal = Utils.To2D(wallSide.GetNormal(pos));
                int objIndex = Utils.GetMaxPolygonPtIndex(ref polygon, -wallNormal);
                Vector2 objPt = polygon[objIndex];

                Vector2 wallPt = Utils.To2D(wallSide.GetNearestPtClamped(Utils.To3D(objPt, 0f)));
                float dist = (wallPt - objPt).magnitude;
                // A point lying on the back side of the wall's normal gets no distance, so walls
                // behind the object are ignored.
                if (Vector2.Dot(objPt - wallPt, wallNormal) < 0f)
                    dist = float.MaxValue;

                // Walls closer than 0.001 count as touching and get no dimension line.
                if (dist < clockwiseDist && dist > 0.001f)
                {
                    // On a straight wall, when an outline edge next to the deepest point runs
                    // parallel to the wall, the line is moved to the centre of the overlap between
                    // that edge and the wall instead of ending at a corner.
                    bool normalAlignment = false;
                    Vector2 wallSideDir = Utils.CounterClock90(wallNormal);
                    Vector2 otherPt = polygon[Utils.DecMod(objIndex, polygon.Length)];
                    Vector2 otherDir = otherPt - objPt;
                    if (wallSide.IsCurved() == false)
                    {
                        if (Utils.AlmostParallel(otherDir, wallSideDir, 0.001f))
                            normalAlignment = true;
                        else
                        {
                            otherPt = polygon[Utils.IncMod(objIndex, polygon.Length)];
                            otherDir = otherPt - objPt;
                            if (Utils.AlmostParallel(otherDir, wallSideDir, 0.001f))
                                normalAlignment = true;
                        }
                    }

                    if (normalAlignment == true)
                    {
                        Vector2 correctedPt, correctedObjPt;
                        Utils.FindCentreOfOverlap(Utils.To2D(wallSide.start), Utils.To2D(wallSide.end), objPt, otherPt, out correctedPt, out correctedObjPt);
                        wallPt = correctedPt;
                        objPt = correctedObjPt;
                    }

                    var objPt3d = Utils.To3D(objPt, pos.y);
                    var wallPt3d = Utils.To3D(wallPt, pos.y);
                    // A wall pair equal to the one already stored as second, or to the first pair,
                    // is not stored again.
                    if (Utils.AlmostEqual(objPt3d, closestRightPt, 0.001f) == false
                        || Utils.AlmostEqual(wallPt3d, clockwisePt, 0.001f) == false)
                    {
                        if (Utils.AlmostEqual(objPt3d, closestLeft, 0.001f) == false
                            || Utils.AlmostEqual(wallPt3d, closestPt, 0.001f) == false) // when fitting width into opening, they would overlay
                        {
                            clockwiseDist = dist;
                            closestRightPt = Utils.To3D(objPt, pos.y);
                            clockwisePt = Utils.To3D(wallPt, pos.y);

                            // Swapping keeps the shorter distance in the first slot.
                            if (dist < closestDist)
                            {
                                Utils.Swap(ref closestDist, ref clockwiseDist);
                                Utils.Swap(ref closestLeft, ref closestRightPt);
                                Utils.Swap(ref closestPt, ref clockwisePt);
                            }
                        }
                    }
                }
            }
        }

        // Show dimension lines to closest matching objects in that storey
        var createdNew = (dimensionLines == null);
        if (dimensionLines == null)
            dimensionLines = new Dimension3D(CameraController.self.camDimension);
        // Pairs whose ends coincide, including pairs left at zero, draw no line.
        if (Utils.AlmostEqual(closestLeft, closestPt, 0.001f) == false)
            dimensionLines.DrawDimensionLine(Dimension3D.LinePosition.Distance1, closestLeft, closestPt, null, "Bars", 20f);
        if (Utils.AlmostEqual(closestRightPt, clockwisePt, 0.001f) == false)
            dimensionLines.DrawDimensionLine(Dimension3D.LinePosition.Distance2, closestRightPt, clockwisePt, null, "Bars", 20f);
        if (createdNew == true)
        {
            dimensionLines.updateOnly = true;
            dimensionLines.SetLinesParent(dimensionLines.go.transform);
            dimensionLines.ShowDimensionLabels();
        }

        OnMoved();
    }

    public void EndMoving()
    {
        // Hide snapping dimension lines
        DestroyDimensionLines();
    }

    // Takes an angle in degrees and snaps it to a multiple of snapAngle; for curved objects, the start or end of the arc is snapped instead
    public float SnapAngle(float angle, float snapAngle = snapAngleStep, float tolerance = snapAngleTolerance, bool onlySnapStartOfStairs = false)
    {
        // Straight objects snap their own heading. Curved objects snap either the arc start, angle
        // minus half the arc, or the arc end, angle plus half the arc, and the one needing the
        // smaller change wins. Example with a 60 degree arc, step 90, tolerance 10 and angle 62:
        // the start at 32 does not snap, the end at 92 snaps to 90, so the result is 60.
        Curve objCurve = GetCurve();
        if (objCurve == null || objCurve.IsCurved() == false)
            Utils.SnapToMultiple(ref angle, snapAngle, tolerance);
        else
        {
            // Despite its name this holds half of the arc angle in degrees.
            float radAngle = Utils.RadToDeg(objCurve.ArcAngle()) / 2f;
            float negAngle = angle - radAngle;
            bool negSnap = Utils.SnapToMultiple(ref negAngle, snapAngle, tolerance);
            negAngle += radAngle;

            float posAngle = angle;
            bool posSnap = false;
            // With onlySnapStartOfStairs set, only the arc start is tested.
            if (onlySnapStartOfStairs == false)
            {
                posAngle = angle + radAngle;
                posSnap = Utils.SnapToMultiple(ref posAngle, snapAngle, tolerance);
                posAngle -= radAngle;
            }

            if (negSnap)
            {
                if (posSnap == false)
                    angle = negAngle;
                else
                {
                    // When both ends snap, the smaller change from the input angle is chosen.
                    float negDiff = Utils.StandardAngleDiff(negAngle - angle);
                    float posDiff = Utils.StandardAngleDiff(posAngle - angle);
                    if (negDiff < posDiff)
                        angle = negAngle;
                    else
                        angle = posAngle;
                }
            }
            else if (posSnap)
                angle = posAngle;
        }

        return angle;
    }

    public void SetAndSnapAngle(float angle, bool forceSnap = false)
    {
        // Forcing uses a 360 degree tolerance so the angle always snaps.
        var snapTolerance = snapAngleTolerance;
        if (forceSnap == true)
            snapTolerance = 360f;

        // Unsnapped objects snap to world multiples of the step; snapped objects snap relative to
        // the wall's direction.
        if (snappedWall == null)
            angle = SnapAngle(angle, snapAngleStep, snapTolerance);
        else
        {
            // Curved walls change direction along their length, so the wall angle is taken at the
            // rotation widget.
            Vector3 relativePos = CameraController.self.rotationWidget.transform.position;

            float snapAngle = snappedWall.GetAngle(relativePos);

            // The angle is made relative to the wall before snapping and restored after: wall 30
            // and angle 118 give 88, which snaps to 90, giving 120.
            angle -= snapAngle;
            angle = SnapAngle(angle, snapAngleStep, snapTolerance);
            angle += snapAngle;

            // A second wall applies a further snap unless forced, so its direction can override
            // the first.
            if (snappedWall2 != null && forceSnap == false)
            {
                snapAngle = snappedWall2.GetAngle(relativePos);

                angle -= snapAngle;
                angle = SnapAngle(angle, snapAngleStep, snapTolerance);
                angle += snapAngle;
            }
        }
        Vector3 euler = this.transform.eulerAngles;
        euler.y = angle;
        transform.eulerAngles = euler;

        // Setting the heading queues a snap update and refreshes stairs and columns.
        NeedSnapUpdate();
        OnMoved();

        CameraController.self.scaleWidget.UpdateWidget();
    }

    // Checks if rotated to a snapAngleStep degree angle vs the given wall side, ie in the same direction as one of the room's wall sides
    public bool IsAtSnappedAngle(WallSide wallSide)
    {
        // Only the three snapped walls count. The difference from the wall angle is taken modulo
        // the step and must lie within 1 degree of 0 or of the step; a difference of 90.5 gives
        // 0.5 and passes.
        if (wallSide != snappedWall && wallSide != snappedWall2 && wallSide != snappedWall3)
            return false;

        var angle = transform.eulerAngles.y;
        var pos = transform.localPosition;

        var wallAngle = wallSide.GetAngle(pos);
        var delta = Utils.StandardAngleDiff(angle - wallAngle);
        delta = Utils.Mod(delta, snapAngleStep);
        return Utils.AlmostZero(delta, 1f) || Utils.AlmostEqual(delta, snapAngleStep, 1f);
    }

    /// <summary>
    /// A candidate heading for one side facing the wall; sorting orders candidates by the change
    /// from the original heading, smallest first.
    /// </summary>
    public class PossibleSnap : IComparable
    {
        public SnapSides side;
        public float angle;
        public float deltaAngle;

        public PossibleSnap(SnapSides _side, float _angle, float origAngle)
        {
            side = _side;
            angle = _angle;
            deltaAngle = Utils.StandardAngleDiff(angle - origAngle);
        }

        /// <summary>
        /// Null or foreign objects sort before this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
                return 1;
            var otherSnap = obj as PossibleSnap;
            if (otherSnap == null)
                return 1;
            return deltaAngle.CompareTo(otherSnap.deltaAngle);
        }
    }

    // Utility function to automatically apply other snap types after we're snapped to a wall
    public void UpdateWallSnap(bool allowUnsnap = true, bool allowRotate = true)
    {
        // Does nothing unless snapped to a wall. It rotates the object to face the main wall,
        // measures the outline against the wall, unsnaps if too far away, presses the object onto
        // the wall or into it for sunk modes, and then fits it into the corner with the second and
        // third walls, resizing when it spans between them.
        if (snappedWall == null)
            return;

        // Calculate world space outline
        Vector2[] outline = GetOutline();

        // Snap sides and the moulding setting come from shared info when it exists.
        var sharedInfo = GetSharedInfo();

        // Get bounding box of object
        Vector3 min, max;
        // Without a bounding box no snapping is applied.
        if (GetLocalBBox(out min, out max) == false)
            return;
        Bounds bbox = new Bounds();
        bbox.min = min;
        bbox.max = max;

        // Remember details about the wall we're snapped to
        Curve objCurve = GetCurve();
        // The centre of the outline at the height of the box centre is used for every wall
        // measurement below.
        Vector3 centre = Utils.To3D(Utils.GetCentre(ref outline), bbox.center.y);
        Vector3 wallNormal = snappedWall.GetNormal(centre);

        // Get all snap sides for the object
        int snapSides = (int)SnapSides.Front;
        // Without shared info the object snaps only by its front.
        bool ignoreMouldings = false;
        if (sharedInfo != null)
        {
            snapSides = sharedInfo.snapSides;
            ignoreMouldings = sharedInfo.ignoreMouldings;
        }

        // Apply snap for angle
        if (allowRotate == true && objCurve != null && objCurve.IsCurved() == true)
        {
            // Curved objects are force-snapped relative to their wall instead of facing it.
            SetAndSnapAngle(transform.eulerAngles.y, true);
        }
        else if (allowRotate == true && Utils.HasAnyBit(snapSides, (int)SnapSides.HasRotateSnap))
        {
            float orig = transform.eulerAngles.y;
            // The object is first turned to face the wall, which makes its back the facing side.
            Utils.FaceHorizontalNormal(transform, wallNormal);

            float objAngle = transform.eulerAngles.y;

            // The four candidates are that heading and the turns of plus 90, minus 90 and 180
            // degrees, each scored by its difference from the original heading.
            PossibleSnap[] snaps = new PossibleSnap[4];
            snaps[0] = new PossibleSnap(SnapSides.Back, objAngle, orig);
            snaps[1] = new PossibleSnap(SnapSides.Left, objAngle + snapAngleStep, orig);
            snaps[2] = new PossibleSnap(SnapSides.Right, objAngle - snapAngleStep, orig);
            snaps[3] = new PossibleSnap(SnapSides.Front, objAngle + 180, orig);

            // If front snap is set but not back, assume the snapping is for wall thickness and set back to front if warranted
            if (Utils.HasBit(snapSides, (int)SnapSides.Back) == false
                && Utils.HasBit(snapSides, (int)SnapSides.Front) == true
                && snaps[3].deltaAngle < snaps[0].deltaAngle)
                snaps[0].deltaAngle = snaps[3].deltaAngle;

            // After sorting, the loop tries the smallest rotation first.
            Array.Sort(snaps);

            // Corner checks apply only when the object has a front or back side and also a left or
            // right side.
            bool wantAdjacent = HasAdjacentSnapSides(snapSides);

            // Takes the first candidate whose side is allowed and, in a corner, whose neighbouring
            // side toward the second or third wall is also allowed, then applies only its heading.
            for (int i = 0; i < snaps.Length; ++i)
            {
                int side = (int)snaps[i].side;
                if (Utils.HasBit(snapSides, side) == false)
                    continue;

                if (snappedWall2 != null && wantAdjacent)
                {
                    // A second wall before the main wall needs the previous snap side allowed; one
                    // after it needs the next side allowed.
                    if (snappedWall2 == snappedWall.prevInRoom)
                    {
                        int prevSide = (int)SharedObjectInfo.GetPrevSnapSide((SnapSides)side);
                        if (Utils.HasBit(snapSides, prevSide) == false)
                            continue;
                    }
                    else if (snappedWall2 == snappedWall.nextInRoom)
                    {
                        int nextSide = (int)SharedObjectInfo.GetNextSnapSide((SnapSides)side);
                        if (Utils.HasBit(snapSides, nextSide) == false)
                            continue;
                    }
                }

                if (snappedWall3 != null && wantAdjacent)
                {
                    if (snappedWall3 == snappedWall.prevInRoom)
                    {
                        int prevSide = (int)SharedObjectInfo.GetPrevSnapSide((SnapSides)side);
                        if (Utils.HasBit(snapSides, prevSide) == false)
                            continue;
                    }
                    else if (snappedWall3 == snappedWall.nextInRoom)
                    {
                        int nextSide = (int)SharedObjectInfo.GetNextSnapSide((SnapSides)side);
                        if (Utils.HasBit(snapSides, nextSide) == false)
                            continue;
                    }
                }

                var euler = transform.eulerAngles;
                euler.y = snaps[i].angle;
                transform.eulerAngles = euler;
                break;
            }
        }

        // Calculate new position along wall for snapping
        float currWallDist = snappedWall.DistFromWall(centre);
        // The extreme outline points along and against the wall normal and direction give the
        // object's extents relative to the wall; all are flattened to the box floor height.
        float minY = bbox.min.y;
        Vector2 normal = Utils.To2D(wallNormal);
        Vector3 minNormalPt = Utils.To3D(Utils.FindExtremePt(ref outline, -normal), minY);
        Vector3 maxNormalPt = Utils.To3D(Utils.FindExtremePt(ref outline, normal), minY);
        Vector3 wallDir = snappedWall.GetDirection(centre);
        Vector2 dir = Utils.To2D(wallDir);
        float currWallArcDist = snappedWall.ArcDist(centre);
        Vector3 minDirPt = Utils.To3D(Utils.FindExtremePt(ref outline, -dir), minY);
        Vector3 maxDirPt = Utils.To3D(Utils.FindExtremePt(ref outline, dir), minY);

        // Get normalized front and back of object, along wall normal
        float object_front = Vector3.Dot(centre - minNormalPt, wallNormal);
        // object_front is the depth from the object's deepest point to its centre, object_back is
        // how far that deepest point sits from the wall, and object_top is the distance of its
        // front face. A centre 0.8 from the wall with depth 1 gives 0.5, 0.3 and 1.3.
        float object_back = currWallDist - object_front;
        float object_top = currWallDist + Vector3.Dot(maxNormalPt - centre, wallNormal);

        // Get normalized start and end of object, along wall direction
        float object_start = currWallArcDist + Vector3.Dot(minDirPt - centre, wallDir);
        // Arc distances of the outline's ends along the wall: centre at 2 and width 1.2 give 1.4
        // and 2.6.
        float object_end = currWallArcDist + Vector3.Dot(maxDirPt - centre, wallDir);

        // On a concave curved wall the back allowance is reduced by the chord-to-arc height of the
        // object's width at the wall's radius.
        if (snappedWall.IsCurved() == true && snappedWall.IsCurvedConvex() == false)
        {
            float rawObjWidth = Vector3.Dot(maxDirPt - minDirPt, wallDir);
            object_back -= Utils.ChordToArcHeight(rawObjWidth, snappedWall.radius, false);
        }

        // Get vertical extents of object
        float floor = bbox.min.y;
        float lid = bbox.max.y;

        // Apply snapping
        float snapBegin = object_start;
        // The range used for moulding depth is kept on the wall when the object overhangs a
        // non-convex end: start -0.3 and end 0.9 become 0 to 1.2, and with arc length 3 a range of
        // 2.5 to 3.4 becomes 2.1 to 3.
        float snapTop = object_end;
        if (object_start < 0f)
        {
            if (snappedWall.IsPrevJoinConvex() == false)
            {
                snapTop -= object_start;
                snapBegin = 0f;
            }
        }
        else if (object_end > snappedWall.ArcLength())
        {
            if (snappedWall.IsNextJoinConvex() == false)
            {
                snapTop = snappedWall.ArcLength();
                snapBegin += snapTop - object_end;
            }
        }

        // Adjust back of object for mouldings on the wall
        object_back -= snappedWall.MaxMouldingDepth(snapBegin, snapTop, floor, lid, ignoreMouldings);

        // Check if object has moved too far from the wall to snap to it (check back, front side, beginning and end)
        float epsilon = 0.1f;
        // Outside a 0.1 margin the object unsnaps: its back too far out, its front past the wall's
        // far face, or the whole object beyond either end of the wall.
        if (allowUnsnap == true)
        {
            if (object_back > epsilon || object_top < -snappedWall.wall.thickness - epsilon || object_end < -epsilon || object_start > snappedWall.ArcLength() + epsilon)
            {
                UnsnapFromWalls();
                return;
            }
        }

        // Calculate snapping points for back or center of object
        float backSnap = object_back;
        // centreSnap is the distance that would put the object centre on the wall's middle.
        float centreSnap = currWallDist + snappedWall.wall.thickness / 2;

        // AutoSink picks the smallest of the back, wall-surface and wall-centre distances for
        // round columns. Back 0.3 and centre distance 0.1 select CentreOnWallSide, and a wall
        // centre 0.2 away does not beat it.
        if (HasBit(ObjectFlags.AutoSink))
        {
            ClearBit(ObjectFlags.SnapTypeMask);

            if (CanSinkIntoWalls())
            {
                if (Mathf.Abs(currWallDist) < Mathf.Abs(backSnap))
                {
                    backSnap = currWallDist;
                    SetBit(ObjectFlags.CentreOnWallSide);
                }

                if (Mathf.Abs(centreSnap) < Mathf.Abs(backSnap))
                {
                    backSnap = centreSnap;
                    ClearBit(ObjectFlags.SnapTypeMask);
                    SetBit(ObjectFlags.CentreOnWall);
                }
            }
        }

        // For CentreOnWall: if near wall surface, snap to it, else snap to wall centre
        if (HasBit(ObjectFlags.CentreOnWall))
        {
            // A sunk object no deeper than half the wall is moved to the wall surface instead;
            // with a 0.2 wall, a half-depth of 0.08 switches to CentreOnWallSide while 0.15 stays
            // centred.
            if (object_front <= snappedWall.wall.thickness / 2f + 0.001f)
            {
                ClearBit(ObjectFlags.SnapTypeMask);
                SetBit(ObjectFlags.CentreOnWallSide);
            }
            else
                backSnap = centreSnap;
        }

        // For CentreOnWallSide: snap the object centre onto the wall side
        if (HasBit(ObjectFlags.CentreOnWallSide))
            backSnap = currWallDist;

        // Adjust the position along the wall vector to snap to the wall
        Vector3 pos = transform.position;
        // Moves the object against the wall normal by the chosen distance; a back gap of 0.3 pulls
        // it 0.3 toward the wall.
        Vector3 offset = -backSnap * wallNormal;
        pos += offset;

        bool foundSnapLines = false;
        bool foundSnapLines2 = false;

        Vector3 fromPt = Vector3.zero;
        Vector3 toPt = Vector3.zero;
        Vector3 fromPt2 = Vector3.zero;
        Vector3 toPt2 = Vector3.zero;

        // Each secondary wall gives a point on the object and the point it should reach at that
        // corner, with the offset above already applied.
        if (snappedWall2 != null)
            foundSnapLines = GetSecondarySnapPoints(snappedWall2, allowUnsnap, wallDir, wallNormal, centre, floor, lid, ref outline, offset, out fromPt, out toPt);

        if (snappedWall3 != null)
            foundSnapLines2 = GetSecondarySnapPoints(snappedWall3, allowUnsnap, wallDir, wallNormal, centre, floor, lid, ref outline, offset, out fromPt2, out toPt2);

        if (snappedWall2 != null)
        {
            // With no usable corner the object snaps to the main wall alone, dropping the other
            // walls.
            if (foundSnapLines == false && foundSnapLines2 == false)
                SnapToWall(snappedWall);
            else if (foundSnapLines == false || foundSnapLines2 == false)
            {
                // With one usable corner the object is moved onto it, and when a third wall exists
                // the main wall is kept together with the wall that worked.
                WallSide adjustWall = snappedWall2;

                if (foundSnapLines2 == true)
                {
                    fromPt = fromPt2;
                    toPt = toPt2;
                    adjustWall = snappedWall3;
                }

                if (snappedWall.IsCurved() == true)
                {
                    Vector3 arcCentre = snappedWall.wall.arcCentre;
                    Vector3 delta1 = fromPt - arcCentre;
                    Vector3 delta2 = toPt - arcCentre;
                    delta1.y = 0f;
                    delta2.y = 0f;
                    // On a curved main wall the correction is a rotation about the arc centre
                    // applied to both position and heading, so the object stays aligned with the
                    // curve.
                    Quaternion rotation = Quaternion.FromToRotation(delta1, delta2);
                    pos = (rotation * (pos - arcCentre)) + arcCentre;
                    Quaternion objRotation = transform.rotation;
                    objRotation *= rotation;
                    transform.rotation = objRotation;
                }
                else
                {
                    offset = Utils.SetY(toPt - fromPt, 0f);
                    pos += offset;
                }

                if (snappedWall3 != null)
                    SnapToWall(snappedWall, adjustWall);
            }
            else
            {
                if (snappedWall.IsCurved() == true)
                {
                    Vector3 arcCentre = snappedWall.wall.arcCentre;
                    Vector3 delta1 = fromPt - arcCentre;
                    Vector3 delta2 = toPt - arcCentre;
                    delta1.y = 0f;
                    delta2.y = 0f;
                    Quaternion rotation = Quaternion.FromToRotation(delta1, delta2);
                    pos = (rotation * (pos - arcCentre)) + arcCentre;
                    Quaternion objRotation = transform.rotation;
                    objRotation *= rotation;
                    transform.rotation = objRotation;
                }
                else
                {
                    // With two usable corners on a straight wall the object moves by the mean of
                    // both corrections and is resized to span between them.
                    offset = Utils.SetY((toPt - fromPt + toPt2 - fromPt2) / 2, 0f);
                    pos += offset;

                    // The wall direction in local axes picks which dimension runs along the wall;
                    // corner points 2.4 apart along the wall give that axis a size of 2.4.
                    Vector3 adjustDir = transform.InverseTransformVector(wallDir);
                    adjustDir.y = 0f;
                    int majorAxis = Utils.GetMajorAxis(adjustDir);
                    Vector3 adjustedSize = dimensions;
                    adjustedSize[majorAxis] = Mathf.Abs(Vector3.Dot((toPt - toPt2), wallDir));
                    // Connected objects are not told of this size change.
                    SetSize(adjustedSize, false);
                }
            }
        }

        // Only the horizontal position changes; the height is kept.
        transform.position = Utils.SetY(pos, transform.position.y);
    }

    public void UpdateSnap(bool allowUnsnap = true, bool allowRotate = true, bool repairUnsnappedObjects = false)
    {
        // Wall snapping runs before object snapping so object sockets see the final wall-snapped
        // pose.
        UpdateWallSnap(allowUnsnap, allowRotate);

        if (snapShape != null)
            snapShape.UpdateSnap(repairUnsnappedObjects);
    }

    public void NeedSnapUpdate()
    {
        // Only objects that can snap to walls or to other objects are queued, and the NeedSnap
        // flag stops duplicates.
        if (snappedWall != null || snapShape != null)
        {
            if (HasBit(ObjectFlags.NeedSnap) == false)
            {
                SetBit(ObjectFlags.NeedSnap);
                updateSnapList.Add(this);
            }
        }
    }

    public static void UpdateAllSnaps()
    {
        try
        {
            // The count is read on each pass, so objects queued during the loop, for example
            // through SnapToWall, are processed in this same call. Rotation and unsnapping are
            // turned off for queued updates.
            for (int i = 0; i < updateSnapList.Count; ++i)
            {
                var objInfo = updateSnapList[i];
                if (objInfo != null)
                {
                    // The flag is cleared before updating so an update can queue the object again.
                    objInfo.ClearBit(ObjectFlags.NeedSnap);
                    objInfo.UpdateSnap(false, false, false);

                    // Show any doors revealed by the object moving out of the way
                    CameraController.self.InformFor2DRefresh(objInfo.gameObject);
                }
            }
        }
        catch (Exception e)
        {
            // After an error the remaining flags are cleared so those objects can be queued again
            // later.
            Utils.LogError("ObjectInfo.UpdateAllSnaps: " + e);

            for (int i = 0; i < updateSnapList.Count; ++i)
            {
                if (updateSnapList[i] != null)
                    updateSnapList[i].ClearBit(ObjectFlags.NeedSnap);
            }
        }

        // The list is emptied in both the normal and the error path.
        updateSnapList.Clear();

        SnapShape.UpdateAllStraySockets();

        SnapShape.ShowOutlines();
    }

    public void RequestGeometryUpdate(bool changeSnapOrLength = false)
    {
        // Snap or length changes on stairs go through the height update, which queues the geometry
        // itself.
        if (changeSnapOrLength == true)
        {
            var stairs = GetStairs();
            if (stairs != null)
            {
                // This will end up calling us back
                stairs.RequestUpdateHeights();
                return;
            }
        }

        if (HasBit(ObjectFlags.NeedGeometry) == false)
        {
            SetBit(ObjectFlags.NeedGeometry);
            updateGeometryList.Add(this);
            // Cut holes are removed when geometry is queued so the rebuild starts from the uncut
            // meshes.
            RemoveHoles();
        }
    }

    public bool AwaitingGeometryUpdate()
    {
        return HasBit(ObjectFlags.NeedGeometry);
    }

    public static void UpdateAllGeometry()
    {
        // Heights are flushed first, as they can queue further geometry updates for this pass.
        Stairs.ApplyAllHeightUpdates();
        Column.ApplyAllHeightUpdates();

        try
        {
            for (int i = 0; i < updateGeometryList.Count; ++i)
            {
                var objInfo = updateGeometryList[i];
                if (objInfo == null)
                    continue;

                var obj = objInfo.GetSnappableDynamicObject();
                if (obj != null)
                    obj.ApplyGeometryUpdate();
                // The flag is cleared after applying, so an object reads as awaiting geometry
                // until its rebuild has run.
                objInfo.ClearBit(ObjectFlags.NeedGeometry);
            }
        }
        catch (Exception e)
        {
            Utils.LogError("ObjectInfo.UpdateAllGeometry: " + e);

            for (int i = 0; i < updateGeometryList.Count; ++i)
            {
                if (updateGeometryList[i] != null)
                    updateGeometryList[i].ClearBit(ObjectFlags.NeedGeometry);
            }
        }

        updateGeometryList.Clear();

        // Skirting runs last so it sees rebuilt column and beam geometry.
        UpdateAllSkirting();
    }

    public void RequestSkirtingUpdate()
    {
        if (HasBit(ObjectFlags.NeedSkirting) == false)
        {
            SetBit(ObjectFlags.NeedSkirting);
            pendingSkirtUpdates.Add(this);
        }
    }

    public static void UpdateAllSkirting()
    {
        if (pendingSkirtUpdates.Count == 0)
            return;

        try
        {
            Utils.LogUpdateOverview("UpdateAllSkirting: " + pendingSkirtUpdates.Count + " objects");

            for (int i = 0; i < pendingSkirtUpdates.Count; ++i)
            {
                var column = pendingSkirtUpdates[i].GetColumn();
                var beam = pendingSkirtUpdates[i].GetBeam();

                if (column != null)
                {
                    // Columns rebuild both the skirting and the cornice; beams rebuild only
                    // cornices.
                    column.CreateSkirtingBoards(false);
                    column.CreateSkirtingBoards(true);
                }
                if (beam != null)
                    beam.CreateCornices();
            }
        }
        catch (Exception) { }

        // Flags are cleared and the list emptied even when a rebuild throws.
        for (int i = 0; i < pendingSkirtUpdates.Count; ++i)
            pendingSkirtUpdates[i].ClearBit(ObjectFlags.NeedSkirting);
        pendingSkirtUpdates.Clear();
    }

    // Snap shape functions
    public bool SnapToObject(ObjectInfo objInfo, bool allowJump = true, bool isInteractive = true)
    {
        // Both objects need snap shapes.
        if (snapShape == null || objInfo == null || objInfo.snapShape == null)
            return false;

        // Objects already connected are not snapped again.
        if (IsConnected(objInfo))
            return false;

        var stairs = GetStairs();
        var otherStairs = objInfo.GetStairs();
        // Stairs snap only to stairs, and only within the same storey.
        if ((stairs != null) != (otherStairs != null))
            return false;

        if (stairs != null && stairs.GetStorey() != otherStairs.GetStorey())
            return false;

        // The main wall's direction is passed to the snap shape, or a zero vector when not snapped
        // to a wall.
        Vector3 wallDir = new Vector3();
        if (snappedWall != null)
            wallDir = snappedWall.dir;

        // A successful snap queues geometry as a snap change, which sends stairs through their
        // height update.
        bool result = snapShape.Snap(objInfo.snapShape, allowJump, wallDir, isInteractive);
        if (result == true)
            RequestGeometryUpdate(true);
        return result;
    }

    public void UnsnapFromAllObjects(bool takeOwnership = true)
    {
        if (snapShape != null)
            snapShape.Unsnap();
    }

    /// <summary>
    /// Runs on this client through a Photon RPC when another player takes the object; it acts only
    /// if this object is being dragged here, and then drops the drag state, deselects it and aborts
    /// the touch.
    /// </summary>
    [PunRPC]
    void LostOwnership(PhotonMessageInfo info)
    {
        if (gameObject != CameraController.self.GetObjectBeingDragged())
            return;

        Multiplayer.Log("RPC: Lost control of " + name + " to player " + info.sender + ", " + info.sender.ID);

        CameraController.self.DropObjectState();
        CameraController.self.Deselect();
        CameraController.self.abortTouch = true;
    }

    public void SendLostOwnership()
    {
        // Offline there is no owner to notify.
        if (Multiplayer.isInRoom == false)
            return;

        var photonView = GetComponent<PhotonView>();
        Multiplayer.Log("SendLostOwnership " + name + ", oldOwner '" + photonView.owner + "' " + photonView.ownerId);

        // The RPC is sent only to the current owner.
        photonView.RPC("LostOwnership", photonView.owner);
    }

    // Properties of ISelectionObject
    public GameObject selectionObjectGO { get { return gameObject; } }

    /// <summary>
    /// Checks direct children only.
    /// </summary>
    public bool HasChildObjects()
    {
        for (int i = 0; i < transform.childCount; ++i)
        {
            if (transform.GetChild(i).GetComponent<ObjectInfo>() != null)
                return true;
        }
        return false;
    }

    public static void WriteChildObjects(ApexFormat io, Transform parent, short flags = 0x0800)
    {
        if (parent == null)
            return;
        // Only direct children are written, each one deep, so grandchildren are stored inside
        // their parent's own group.
        for (int i = 0; i < parent.childCount; ++i)
        {
            var objInfo = parent.GetChild(i).GetComponent<ObjectInfo>();
            if (objInfo != null)
                objInfo.Write(io, flags, true);
        }
    }

    const int sideSocketOffset = 10000; // Side sockets are attached to side regions, which are misc items after the OutlineType regions (which have values 0..14)
    /// <summary>
    /// Example: region 3 with side socket 0 packs to 10003, with side socket 2 to 30003, and with
    /// no side socket it stays 3. A negative region stays negative, which Write uses to skip
    /// entries. Region indices must stay below sideSocketOffset.
    /// </summary>
    static int PackSocketIndices(int regionIndex, int sideSockIndex)
    {
        // When 'sideSockIndex' is set, it indicates that the region is a SnapSide, and sockets are only possible on SnapSide regions.

        // Pack into one 'int', so we only have to track a single socket. Here we set a multiple (digit block) of sideSocketOffset above the region index.
        int idx = regionIndex;
        // Side socket indices are added in blocks of sideSocketOffset only when both indices are
        // valid.
        if (regionIndex >= 0 && sideSockIndex >= 0)
            idx += (sideSockIndex + 1) * sideSocketOffset; // +1 so we use both the 'digit' value of zero and digit values above zero. Both are valid and mean different things.
        return idx;
    }

    static void UnpackSocketIndices(out int regionIndex, out int sideSockIndex, int packedIndex)
    {
        regionIndex = -1;
        sideSockIndex = -1;
        // Negative packed values unpack to -1 for both indices.
        if (packedIndex >= 0)
        {
            // 10003 unpacks to region 3 and side socket 0; 3 unpacks to region 3 and side socket
            // -1.
            regionIndex = packedIndex % sideSocketOffset;
            sideSockIndex = packedIndex / sideSocketOffset - 1; // -1 to account for the PackSocketIndices increment
        }
    }

    /// <summary>
    /// Field order must match Read exactly: header and id, geometry box, geometry type, pose,
    /// scale, variant, dimensions, the AutoCreated bit, lock mask, a block for the geometry type,
    /// three wall refs, two snap-mode bits, socket connections, then child objects when deep.
    /// </summary>
    public void Write(ApexFormat io, short flags = 0x0800, bool deep = true)
    {
        io.WriteObjectHeader(Token.Object, flags, gameObject);
        io.WriteInt(uniqueId);

        // Scale is read from the ScaleNode child when present, else from the object itself.
        GameObject childObj = Utils.FindChildWithTag(gameObject, "ScaleNode");
        if (childObj == null)
            childObj = gameObject;
        GameObject geomObj = null;
        Vector3 bboxCentre = Vector3.zero;
        // Without a geometry child the box defaults to a half size of 0.5 around the origin.
        Vector3 bboxDims = new Vector3(0.5f, 0.5f, 0.5f);
        if (childObj != null && childObj.transform.childCount > 0)
            geomObj = childObj.transform.GetChild(0).gameObject;
        if (geomObj != null)
        {
            Vector3 min, max;
            Utils.GetRelativeColliderBBox(geomObj, childObj.transform, out min, out max);
            bboxCentre = (min + max) / 2;
            // These are half sizes; Read stores them as extents, which SetSize treats as half of
            // the model's size.
            bboxDims = max - bboxCentre;
        }
        io.WriteVector3(bboxCentre);
        io.WriteVector3(bboxDims);
        var kitchenBench = GetKitchenBench();
        var stairs = GetStairs();
        var column = GetColumn();
        var beam = GetBeam();
        var geomType = ObjectGeomType.Normal;
        // Precedence is bench, column, beam, stairs, and Read picks the block to read from this
        // value.
        if (kitchenBench != null)
            geomType = ObjectGeomType.KitchenBench;
        else if (column != null)
        {
            if (column.HasBit(ColumnFlags.AutoGeometry) == true)
                geomType = ObjectGeomType.ColumnAuto;
            else
                geomType = ObjectGeomType.ColumnAsset;
        }
        else if (beam != null)
            geomType = ObjectGeomType.Beam;
        else if (stairs != null)
            geomType = ObjectGeomType.Stairs;
        io.WriteByte((byte)geomType);
        io.WritePosRot(transform);
        // Read restores this scale, and SetSize may then recalculate it from dimensions.
        io.WriteVector3(childObj.transform.localScale);
        io.WriteInt(currentVariant);
        io.WriteVector3(dimensions);
        // Only this bit of the flags is saved here; the snap-mode bits follow after the wall refs.
        io.WriteBool(HasBit(ObjectFlags.AutoCreated));
        io.WriteInt((int)lockMask);

        if (kitchenBench != null)
        {
            io.WriteSkirting(kitchenBench.edgeShape);
            io.Write(ref kitchenBench.materialRefs);
        }
        else if (stairs != null)
        {
            io.WriteByte((byte)stairs.type);
            io.WriteBool(stairs.hasStepAtTop);
            io.WriteByte((byte)stairs.supportType);
            io.WriteByte((byte)stairs.underType);
            io.WriteBool(stairs.hasRisers);
            io.WriteFloat(stairs.radius);
            CurveState curveState = stairs.curve;
            io.WriteBool(stairs.arcClockwise);
            io.WriteByte((byte)curveState.modifier);
            io.Write(ref stairs.materialRefs);
            Walkthrough2D.AreaModule.AreaMesh.WriteGroupIDs(io, stairs.areaMesh);
            Walkthrough2D.AreaModule.AreaMesh.WriteGroupIDs(io, stairs.holeMesh);
        }
        else if (column != null)
        {
            io.WriteSkirting(column.skirting);
            io.WriteSkirting(column.cornice);
            io.Write(ref column.materialRefs);
            Walkthrough2D.AreaModule.AreaMesh.WriteGroupIDs(io, column.areaMesh);
        }
        else if (beam != null)
        {
            io.Write(ref beam.materialRefs);
        }

        // Wall refs are written in order and Read reads the third only from version 13.
        snappedWallRef.Write(io);
        snappedWallRef2.Write(io);
        snappedWallRef3.Write(io);

        io.WriteBool(HasBit(ObjectFlags.CentreOnWallSide));
        io.WriteBool(HasBit(ObjectFlags.CentreOnWall));

        // Save snap-to connectivity - to any object in the scene, possibly even from a different storey
        if (snapShape != null)
        {
            // For each connected socket: its packed index, then for every other socket in its
            // junction a packed index and an object reference, ended by -1. The whole list ends
            // with the final -1.
            SnapSocket socket;
            int regionIndex = -1;
            int sideSockIndex = -1;
            while ((socket = snapShape.ForEachSocket(ref regionIndex, ref sideSockIndex)) != null)
            {
                if (socket.IsConnected() == true)
                {
                    SnapJunction junction = socket.junction;
                    int regionIdx = PackSocketIndices(regionIndex, sideSockIndex);
                    io.WriteInt(regionIdx);

                    for (int i = 0; i < junction.sockets.Count; ++i)
                    {
                        SnapSocket otherSocket = junction.sockets[i];
                        if (otherSocket != socket)
                        {
                            var otherSnapShape = otherSocket.snapShape;
                            int otherRegionIndex, otherSideSockIndex;
                            // A socket that is itself a region is indexed within the regions; a
                            // socket on a side is indexed by its side and its place in that side's
                            // list.
                            if (otherSocket.snapSide == null)
                            {
                                otherRegionIndex = otherSnapShape.regions.IndexOf(otherSocket);
                                otherSideSockIndex = -1;
                            }
                            else
                            {
                                otherRegionIndex = otherSnapShape.regions.IndexOf(otherSocket.snapSide);
                                otherSideSockIndex = otherSocket.snapSide.sockets.IndexOf(otherSocket); // Note: we are saving the index of the socket, and reloading back to a socket with the same index. This will not work if sockets 'in-the-middle' are deleted, leaving a 'gap'.
                            }
                            regionIdx = PackSocketIndices(otherRegionIndex, otherSideSockIndex);
                            // Sockets that cannot be found pack to a negative value and are not
                            // written.
                            if (regionIdx >= 0)
                            {
                                io.WriteInt(regionIdx);
                                io.WriteObjectRef(otherSnapShape.gameObject);
                            }
                        }
                    }
                    io.WriteInt(-1);
                }
            }
        }
        io.WriteInt(-1);

        // A shallow write stops before child objects.
        if (deep == false)
            return;

        // Save child objects in their own group
        if (HasChildObjects())
        {
            // Children are wrapped in a group so Read has the parent object as context when
            // reading them.
            io.WriteGroupStart(Token.CurrentObject, gameObject, -1);
            WriteChildObjects(io, transform, flags);
            io.WriteGroupEnd(Token.CurrentObject);
        }
    }

    /// <summary>
    /// Reads in Write's order and returns the main object, or null when it cannot be created or has
    /// no geometry. Optional fields are read only when io.version is new enough, so older files
    /// still load.
    /// </summary>
    public static GameObject Read(ApexFormat io, short flags = 0x0800)
    {
        // With flag bit 0x0800 set the read expects a surrounding storey, wall or object group and
        // logs an error when there is none.
        if (Utils.HasBit(flags, 0x0800) && io.storey == null && io.wall == null && io.objInfo == null)
            Utils.LogError("ObjectInfo.Read(): not called within a Token.CurrentStorey, CurrentWall or CurrentObject group");

        string assetName;
        int netId;
        int uniqueId = -1;
        GameObject objMain = io.ReadObjectHeader(flags, out assetName, out netId);
        // Files before version 28 carry no id, so the object keeps -1.
        if (io.version >= 28)
            uniqueId = io.ReadInt("objId");

        // Flag bit 0x0400 makes the stream skip the next group.
        if (Utils.HasBit(flags, 0x0400))
            io.skipNextGroup = true;

        // Shared info is rebuilt from the stream's box data; Write saved half sizes, which become
        // the extents here.
        SharedObjectInfo info = new SharedObjectInfo();

        info.centre = io.ReadVector3("centre") + io.readOffset;
        info.extents = io.ReadVector3("extents");
        info.geomType = (ObjectGeomType)io.ReadByte("geomType");

        // A new object is instantiated only when flag bit 0x0800 is set; otherwise the object
        // returned by ReadObjectHeader is used.
        if (Utils.HasBit(flags, 0x0800))
        {
            objMain = ReadIFC.self.InstantiateObject(assetName, info, uniqueId, false, io.version);
            if (objMain != null)
                Multiplayer.SetNetId(objMain, netId);
        }

        // From here onwards, operate on the child (geometry) object which has the ObjectInfo component
        ObjectInfo obj = null;
        if (objMain != null)
            obj = objMain.GetComponent<ObjectInfo>();
        // Objects without an ObjectInfo are dropped and the rest of the record is left unread.
        if (obj == null)
            return null;

        // The parent is the enclosing object, else the enclosing wall, narrowed to one of its
        // sides when an index is given, else the storey.
        Transform parent = null;
        bool doPickUp = false;
        if (io.objInfo != null)
            parent = io.objInfo.transform;
        else if (io.wall != null)
        {
            parent = io.wall.transform;

            if (io.currentIndex >= 0)
            {
                // Mounted objects find their wall side by its index within the wall.
                obj.parentWallRef.SetByIndexWithinWall(io.wall, io.currentIndex);

                var wallSide = obj.parentWallRef.Get();
                if (wallSide != null)
                {
                    parent = wallSide.transform;
                    obj.UpdateWallDistance();
                }
                else
                {
                    // Wall hasn't yet updated it's wall sides, which happens when all blocks have been read
                    doPickUp = true;

                    // When the side is not built yet, doPickUp is set and the wall's transform is
                    // updated; doPickUp is later passed as keepWorldPos to both PickUp and
                    // PutDown.
                    io.wall.UpdateTransform();
                }
            }
        }
        else if (io.storey != null)
            parent = io.storey.transform;

        GameObject objChild = Utils.FindChildWithTag(objMain, "ScaleNode");
        if (objChild == null)
            objChild = objMain;

        GameObject geomObj = null;
        if (objChild.transform.childCount > 0)
            geomObj = objChild.transform.GetChild(0).gameObject;
        // An asset without a geometry child is reported and skipped.
        if (geomObj == null)
        {
            Utils.LogError("Object " + assetName + " unavailable!");
            return null;
        }

        // PickUp and PutDown bracket the pose and size reads, so the IsPickedUp pairing holds and
        // the object is parented only after its data is set.
        if (parent != null)
            obj.PickUp(false, doPickUp);

        io.ReadPosRot(objMain.transform, io.objInfo == null);
        MainSystem.shared.InformFor2DRefresh(objMain.gameObject);
        objChild.transform.localScale = io.ReadVector3("scale");

        int variant = io.ReadInt("variant");
        // A saved variant of -1 leaves the variant unchanged.
        if (variant >= 0)
            obj.ApplyVariant(variant);

        // The read dimensions go through SetSize with the shared info from the stream, which for
        // plain assets replaces the scale just read.
        obj.SetSize(io.ReadVector3("dimensions"), false, info);
        // The snap rectangle is refreshed after the size change.
        if (obj.snapShape != null)
            obj.snapShape.UpdateRect();

        if (io.version >= 5)
            obj.SetBitTo(ObjectFlags.AutoCreated, io.ReadBool());

        if (io.version >= 18)
            obj.lockMask = (LockMask)io.ReadInt("LockMask");

        // Reparents to the chosen parent and links the object into that parent's storey.
        if (parent != null)
            obj.PutDown(parent.gameObject, false, doPickUp);

        // Each geometry type initialises its component, reads its fields in Write's order and
        // reapplies materials; a missing component would make these reads fail.
        if (info.geomType == ObjectGeomType.KitchenBench)
        {
            var kitchenBench = obj.GetKitchenBench();
            kitchenBench.Init();
            io.ReadSkirting(kitchenBench.edgeShape);
            io.Read(ref kitchenBench.materialRefs);

            kitchenBench.ApplyAllMaterials();
        }
        else if (info.geomType == ObjectGeomType.ColumnAuto || info.geomType == ObjectGeomType.ColumnAsset)
        {
            var column = obj.GetColumn();
            // Auto columns get their flags before geometry is built.
            if (info.geomType == ObjectGeomType.ColumnAuto)
                column.SetBits(ColumnFlags.AutoGeometry | ColumnFlags.AllowMaterial);
            column.InitGeometry();
            io.ReadSkirting(column.skirting);
            io.ReadSkirting(column.cornice);
            io.Read(ref column.materialRefs);

            column.ApplyAllMaterials();

            // Handle areas saved as being part of this column
            if (Walkthrough2D.AreaModule.AreaGroupController.CanLoadV1_2(io.version) == true)
                MainSystem.areaGroups.RequestColumnAssign(column, Walkthrough2D.AreaModule.AreaMesh.ReadGroupIDs(io)); // We must also call this for objects with no group IDs to apply fixups to older saved scenes
            
            // Files from the v1.3 area format up to version 28 hold an extra list that is read
            // only to keep the stream aligned.
            if (Walkthrough2D.AreaModule.AreaGroupController.CanLoadV1_3(io.version) == true && io.version < 29)
                Walkthrough2D.AreaModule.AreaMesh.ReadGroupIDs(io); // Legacy data - read and discarded
        }
        else if (info.geomType == ObjectGeomType.Beam)
        {
            var beam = obj.GetBeam();
            beam.Init();
            io.Read(ref beam.materialRefs);

            beam.ApplyAllMaterials();
        }
        else if (info.geomType == ObjectGeomType.Stairs)
        {
            var stairs = obj.GetStairs();
            stairs.Init();
            // Stair fields are read in the order Write saved them; the curve modifier exists only
            // from version 4.
            var _type = (StairType)io.ReadByte("stairType");
            stairs.SetType(_type);
            stairs.hasStepAtTop = io.ReadBool("hasStepAtTop");
            stairs.supportType = (StairSupport)io.ReadByte("supportType");
            stairs.underType = (UnderStairs)io.ReadByte("underType");
            stairs.hasRisers = io.ReadBool("hasRisers");
            float _radius = io.ReadFloat("stairRadius");
            bool clockwise = io.ReadBool("stairArcClockwise");
            stairs.SetCurvature(_radius, clockwise);
            if (io.version >= 4)
            {
                var modifier = (CurveModifier)io.ReadByte("curveMod");
                // Modifiers other than None and Cornered are read but not applied.
                if (modifier == CurveModifier.None)
                    stairs.SetCurveUnmodified();
                else if (modifier == CurveModifier.Cornered)
                    stairs.SetCornered();
            }
            io.Read(ref stairs.materialRefs);
            stairs.ApplyAllMaterials();

            // Handle areas saved as being part of this staircase
            if (Walkthrough2D.AreaModule.AreaGroupController.CanLoadV1(io.version) == true)
                MainSystem.areaGroups.RequestStairAssign(stairs, Walkthrough2D.AreaModule.AreaMesh.ReadGroupIDs(io)); // We must also call this for objects with no group IDs, to apply fixups to older saved scenes
            // Hole area groups exist only in files readable by the v1.2 area format.
            if (Walkthrough2D.AreaModule.AreaGroupController.CanLoadV1_2(io.version) == true)
                MainSystem.areaGroups.RequestHoleAssign(stairs, Walkthrough2D.AreaModule.AreaMesh.ReadGroupIDs(io));
        }

        obj.snappedWallRef.Read(io);
        obj.snappedWallRef2.Read(io);
        if (io.version >= 13)
            obj.snappedWallRef3.Read(io);

        // Break any connections in the new object, before restoring the saved connections
        if (ApexFormat.allowLoadingConnectivity == true && obj.snapShape != null)
        {
            // Any connections the new object already has are removed before the saved ones are
            // restored.
            SnapSocket socket;
            int regionIndex = -1;
            int sideSockIndex = -1;

            while ((socket = obj.snapShape.ForEachSocket(ref regionIndex, ref sideSockIndex)) != null)
            {
                if (socket.IsConnected() == true)
                    socket.Unsnap(false);
            }
        }

        // The snap-mode bits are stored from version 20 on.
        if (io.version >= 20)
        {
            obj.SetBitTo(ObjectFlags.CentreOnWallSide, io.ReadBool());
            obj.SetBitTo(ObjectFlags.CentreOnWall, io.ReadBool());
        }

        // Restore connectivity - to any object in the scene, possibly even from a different storey
        SnapSocket snapSocket;
        // Restoration reads the list written by Write until a negative index ends it.
        SnapShape snapShape = obj.snapShape;
        int regionIdx;
        while ((regionIdx = io.ReadInt("snapA")) >= 0)
        {
            int regionIndex, sideSockIndex;
            UnpackSocketIndices(out regionIndex, out sideSockIndex, regionIdx);

            // A region may be a socket itself or a side holding sockets; indices past the end give
            // neither.
            snapSocket = regionIndex < snapShape.regions.Count ? snapShape.regions[regionIndex] as SnapSocket : null;
            SnapSide snapSide = regionIndex < snapShape.regions.Count ? snapShape.regions[regionIndex] as SnapSide : null;
            // Side socket lists are grown with nulls up to the saved index and the missing socket
            // is created; index 2 on a side with one socket adds two slots and creates the third.
            // Indices of 1000 or more are ignored.
            if (sideSockIndex >= 0 && snapSide != null && sideSockIndex < 1000)
            {
                // Expand 'sockets' list
                while (sideSockIndex >= snapSide.sockets.Count)
                    snapSide.sockets.Add(null); // Add empty sockets up to and including 'sideSockIndex'
                if (snapSide.sockets[sideSockIndex] == null)
                    snapSide.sockets[sideSockIndex] = snapSide.NewSideSocket();
                
                snapSocket = snapSide.sockets[sideSockIndex];
            }

            // Stray sockets are flagged for a later update on both shapes.
            snapShape.RequestStraySocketUpdate();

            // All pairs are read even when connectivity loading is off, so the stream stays
            // aligned.
            while ((regionIdx = io.ReadInt("snapB")) >= 0)
            {
                GameObject otherObjMain;
                io.ReadObjectRef(out otherObjMain, "Snapping objects together");
                // The comparison uses Unity's object truth test, so a missing or destroyed
                // referenced object gives null.
                ObjectInfo otherObj = otherObjMain == true ? otherObjMain.GetComponent<ObjectInfo>() : null;
                if (ApexFormat.allowLoadingConnectivity == true && snapShape != null && otherObj != null && otherObj.snapShape != null)
                {
                    var otherShape = otherObj.snapShape;
                    otherShape.RequestStraySocketUpdate();

                    int otherRegionIndex, otherSideSockIndex;
                    UnpackSocketIndices(out otherRegionIndex, out otherSideSockIndex, regionIdx);

                    if (regionIndex < snapShape.regions.Count && otherRegionIndex < otherShape.regions.Count)
                    {
                        SnapSocket otherSocket = otherShape.regions[otherRegionIndex] as SnapSocket;
                        SnapSide otherSide = otherShape.regions[otherRegionIndex] as SnapSide;
                        if (otherSideSockIndex >= 0)
                        {
                            // A side socket whose side is missing or whose index is too large is
                            // skipped.
                            if (otherSide == null || otherSideSockIndex >= 1000)
                                continue;

                            // Expand 'sockets' list
                            while (otherSideSockIndex >= otherSide.sockets.Count)
                                otherSide.sockets.Add(null); // Add empty sockets up to and including 'otherSideSockIndex'
                            if (otherSide.sockets[otherSideSockIndex] == null)
                                otherSide.sockets[otherSideSockIndex] = otherSide.NewSideSocket();

                            otherSocket = otherSide.sockets[otherSideSockIndex];
                        }

                        // Both ends must exist before they are joined.
                        if (snapSocket != null && otherSocket != null)
                            snapSocket.GetOrCreateJunction().AddSocket(otherSocket);
                    }
                }
            }
        }

        // Call delayed methods as we didn't know the choice of parent (or socket connectivity) in the ReadObjectHeader above, if we're loading a snippet
        if (io.addUndoForObjectsWhenReading == true && Utils.HasBit(flags, 0x0800))
            obj.OnCreationComplete();

        // Update scaling widget
        if (CameraController.self.scaleWidget.gameObject.activeSelf == true)
            CameraController.self.scaleWidget.UpdateWidget();

        // The main object is returned, not the ObjectInfo component.
        return objMain;
    }

    // Draws the areas between this object and nearby walls that are too close to a wall to be usable
    public void DebugDrawUnusableAreas(float threshold)
    {
        // Each polygon gets a fill and border colour chosen by its index modulo three.
        var polygons = GetUnusableAreaOutline(threshold);
        if (polygons == null)
            return;

        var colours = new Color[] { new Color(0.17f, 0.57f, 1f), new Color(1f, 0.2f, 0.8f), new Color(0f, 1f, 0.5f) };
        var borderColours = new Color[] { new Color(0f, 1f, 0f), new Color(0f, 0.5f, 1f), new Color(1f, 0f, 0.6f) };
        for (int i = 0; i < polygons.Count; ++i)
            Utils.DebugDrawPoly(polygons[i].ToArray(), colours[i % colours.Length], 0f, null, false, 1f, true, borderColours[i % borderColours.Length]);
    }

    /// <summary>
    /// Runs the calculation only for its logging output, discarding the result.
    /// </summary>
    public void LogUnusableAreas()
    {
        GetUnusableAreaOutline(MainSystem.unusableAreaThreshold, null, null, true);
    }

    public void LogInfo()
    {
        Utils.Log(" " + description);
        if (HasChildObjects())
        {
            string str = "  Descendants:";
            ObjectInfo objInfo = null;
            // Lists every descendant object through the iterator above.
            while ((objInfo = ForEachDescendantObject(objInfo, false)) != null)
                str += " " + objInfo.name + ",";
            Utils.Log(str);
        }
    }

    public static void LogObjects()
    {
        Storey storey = CameraController.self.currentStorey;
        Utils.Log("");
        Utils.Log("Object list for storey " + storey.name);
        ObjectInfo prevObj = null;
        // Walks the current storey list forward and checks every back link and the tail pointer,
        // reporting each mismatch.
        for (ObjectInfo obj = storey.firstObject; obj != null; obj = obj.nextInStorey)
        {
            obj.LogInfo();
            if (obj.prevInStorey != prevObj)
                Utils.Log("  BAD prevInStorey POINTER!");
            prevObj = obj;
        }
        if (storey.lastObject != prevObj)
            Utils.Log("  BAD lastObject POINTER!");
    }

    /// <summary>
    /// For columns, finds the areas between the column and room walls where the gap is at most
    /// threshold. Every wall span is measured, each is classified as near, far, hidden, facing or
    /// straddled, gaps between near walls are filled, and each run of near walls is traced into one
    /// polygon. Returns null instead of an empty list.
    /// </summary>
    public List<List<Vector2>> GetUnusableAreaOutline(float threshold, List<List<Vector2>> polygons = null, ArchRoom room = null, bool doLog = false)
    {
        // Objects other than columns return the passed list unchanged.
        if (GetColumn() == null)
            return polygons;

        if (polygons == null)
            polygons = new List<List<Vector2>>(); // The list of unusable areas (unusable points because they are too close to a wall)

        // Only the top-level call tracks rooms it has visited, so recursion into neighbouring
        // rooms goes one level deep.
        List<ArchRoom> foundRooms = null; // Only set on the top-level call, not when recursing into other rooms
        if (room == null)
            foundRooms = new List<ArchRoom>();

        if (room == null)
            room = GetRoom();

        // Exterior rooms and objects outside any room add nothing.
        if (room == null || room.isInterior == false)
            return (polygons.Count > 0 ? polygons : null);

        // A small epsilon lets gaps that equal the threshold count as near.
        float snappingThreshold = threshold + 0.001f;

        Vector2[] objOutline = GetOutline();
        if (objOutline == null)
            return (polygons.Count > 0 ? polygons : null);

        if (doLog)
        {
            Utils.Log("GetUnusableAreaOutline for " + description);
            Utils.Log(" threshold " + threshold + ", objOutline:");
            for (int i = 0; i < objOutline.Length; ++i)
                Utils.Log("  " + i + ": " + objOutline[i].ToString("f3"));
        }

        List<NearbyWallInfo> wallInfos = new List<NearbyWallInfo>();
        bool allNear = true;

        // Calculate distance and direction to walls
        var firstWallSide = room.firstSide.StartOfSpan(false);
        // Walks the room one span at a time, jumping from each span's end to the next span, until
        // it returns to the first.
        var wallSide = firstWallSide;
        do
        {
            WallSide wallSpan = wallSide;
            // Walls with no internal height are treated as hidden.
            bool wallHidden = (wallSpan.wall.internalHeight <= 0.001f);

            var wallEnd = wallSpan.EndOfSpan(false, WhichEnd.End);

            int objClosestIndex;
            Vector3 wallPt3;
            bool isFacing = WallSide.GetNearestPtConstrainedByNeighbours(ref objOutline, wallSpan, wallEnd, out wallPt3, out objClosestIndex);

            Vector2 wallPt = Utils.To2D(wallPt3);
            Vector2 objPt = objOutline[objClosestIndex];
            Vector2 dirToWall = wallPt - objPt;
            float dist = dirToWall.magnitude;
            // A touching object would give a zero vector, so the direction falls back to the
            // wall's inward normal.
            if (Utils.AlmostZero(dist, 0.001f))
                dirToWall = -Utils.To2D(wallSide.GetNormal(Utils.To3D(wallPt, 0f)));
            else
                dirToWall /= dist;
            bool isNear = (dist <= snappingThreshold);

            NearbyWallInfo wallInfo = new NearbyWallInfo();
            wallInfo.wallSide = wallSide;
            wallInfo.wallPt = wallPt;
            wallInfo.objOutlineIndex = objClosestIndex;
            wallInfo.dirToWallAtStart = dirToWall;
            wallInfo.dirToWallAtEnd = Vector2.zero;
            wallInfo.goToStartOfWall = false;
            wallInfo.goToEndOfWall = false;
            wallInfo.dist = dist;
            wallInfo.isNear = isNear;
            wallInfo.isFacing = isFacing;
            wallInfo.isHidden = wallHidden;
            // Straddled walls never count as near, but they send later steps to the next wall's
            // start or end.
            wallInfo.straddlesWall = wallSpan.OutlineStraddlesWall(ref objOutline);
            wallInfos.Add(wallInfo);

            // Check other rooms that the wall links to, for an object that straddles the wall
            if (foundRooms != null && wallInfo.straddlesWall)
            {
                // A column straddling a wall also takes unusable areas from interior rooms on the
                // wall's other side, added into the same list and visited at most once each.
                for (WallVec wallVec = wallSpan.GetWallVec(); wallVec != null; wallVec = wallVec.NextInSpan(WhichEnd.End))
                {
                    var otherRoom = wallVec.otherWay.room;
                    if (otherRoom != null && otherRoom != room && otherRoom.isInterior == true && foundRooms.Contains(otherRoom) == false)
                    {
                        var otherPolygons = GetUnusableAreaOutline(threshold, polygons, otherRoom, false);
                        if (otherPolygons != null)
                            polygons = otherPolygons;
                        foundRooms.Add(otherRoom);
                    }
                }
            }

            wallSide = wallEnd.NextInRoom(false, false);
        } while (wallSide != firstWallSide);

        for (int i = 0; i < wallInfos.Count; ++i)
        {
            var wallInfo = wallInfos[i];
            wallSide = wallInfo.wallSide;

            WallSide wallStart = wallSide, wallEnd = wallStart.EndOfSpan(false, WhichEnd.End);
            int objClosestIndex = wallInfo.objOutlineIndex;
            bool isNear = wallInfo.isNear;
            bool isFacing = wallInfo.isFacing;
            Vector2 wallPt = wallInfo.wallPt;

            // The second pass refines each wall's flags, points and directions using its
            // neighbours, then writes them back into the stored object.
            Vector2 dirAtStart = wallInfo.dirToWallAtStart;
            Vector2 dirAtEnd = Vector2.zero;

            // Hidden, non-facing or straddled walls are never near
            if (isFacing == false || wallInfo.isHidden == true)
                isNear = false;
            else if (wallInfo.straddlesWall == true)
                isNear = false;
            // Check if the object isn't parallel to the wall near the wall end points
            else if (Utils.AlmostEqual(wallPt, Utils.To2D(wallStart.start), 0.001f) || Utils.AlmostEqual(wallPt, Utils.To2D(wallEnd.end), 0.001f))
            {
                // When the nearest wall point is at a span end, the outline point furthest past
                // that end is checked; if it lies beyond the wall plane, or an outline edge
                // running level with it does, the wall is neither near nor facing.
                dirAtStart = -Utils.To2D(wallSide.GetNormal(Utils.To3D(wallPt, 0f)));
                Vector2 checkDir;
                if (Utils.AlmostEqual(wallPt, Utils.To2D(wallStart.start), 0.001f))
                    checkDir = Utils.Clock90(dirAtStart);
                else
                    checkDir = Utils.CounterClock90(dirAtStart);
                int worstDistIndex = Utils.GetMaxPolygonPtIndex(ref objOutline, checkDir);
                Vector2 worstDistPt = objOutline[worstDistIndex];
                if (Vector2.Dot(worstDistPt - wallPt, dirAtStart) > 0f)
                {
                    isNear = false;
                    isFacing = false;
                }

                float checkProj = Vector2.Dot(worstDistPt, checkDir);
                Vector2 checkPrevPt = objOutline[Utils.IncMod(worstDistIndex, objOutline.Length)];
                float checkPrevProj = Vector2.Dot(checkPrevPt, checkDir);
                if (Utils.AlmostEqual(checkProj, checkPrevProj, 0.001f) && Vector2.Dot(checkPrevPt - wallPt, dirAtStart) > 0f)
                {
                    isNear = false;
                    isFacing = false;
                }

                checkPrevPt = objOutline[Utils.DecMod(worstDistIndex, objOutline.Length)];
                checkPrevProj = Vector2.Dot(checkPrevPt, checkDir);
                if (Utils.AlmostEqual(checkProj, checkPrevProj, 0.001f) && Vector2.Dot(checkPrevPt - wallPt, dirAtStart) > 0f)
                {
                    isNear = false;
                    isFacing = false;
                }
            }

            // Check if this object straddles the previous or next wall in the list
            dirAtEnd = dirAtStart;
            bool goToStartOfWall = false;
            bool goToEndOfWall = false;
            // When the previous wall is straddled, the area must reach this wall's start: the
            // outline index moves forward while points stay behind the previous wall's line and
            // get closer to it, ending on the first point in front of it or no closer.
            if (wallInfos[Utils.DecMod(i, wallInfos.Count)].straddlesWall == true)
            {
                // The previous wall side straddles the object, so this object must go to the start of the wall
                goToStartOfWall = true;
                WallSide prevStart = wallStart.prevInRoom;
                dirAtStart = Utils.To2D(prevStart.GetDirection(Utils.To3D(wallEnd.end, 0f)));
                float minDist = float.MinValue;

                while (true)
                {
                    var objPt = objOutline[objClosestIndex];
                    Vector2 wallLinePt = Utils.To2D(prevStart.GetNearestPt(Utils.To3D(objPt, 0f)));
                    Vector2 wallLineNormal = Utils.To2D(prevStart.GetNormal(Utils.To3D(objPt, 0f)));
                    float dot = Vector2.Dot(objPt - wallLinePt, wallLineNormal);
                    if (dot > 0 || dot <= minDist)
                        break;
                    minDist = dot;

                    objClosestIndex = Utils.IncMod(objClosestIndex, objOutline.Length);
                }
            }
            else if (wallInfos[Utils.IncMod(i, wallInfos.Count)].straddlesWall == true)
            {
                // The next wall side straddles the object, so this object must go to the end of the wall
                goToEndOfWall = true;
                // The mirror case for a straddled next wall walks the outline backwards toward
                // this wall's end.
                WallSide nextEnd = wallEnd.nextInRoom;
                dirAtEnd = -Utils.To2D(nextEnd.GetDirection(Utils.To3D(wallStart.start, 0f)));
                float minDist = float.MinValue;

                while (true)
                {
                    var objPt = objOutline[objClosestIndex];
                    Vector2 wallLinePt = Utils.To2D(nextEnd.GetNearestPt(Utils.To3D(objPt, 0f)));
                    Vector2 wallLineNormal = Utils.To2D(nextEnd.GetNormal(Utils.To3D(objPt, 0f)));
                    float dot = Vector2.Dot(objPt - wallLinePt, wallLineNormal);
                    if (dot > 0 || dot <= minDist)
                        break;
                    minDist = dot;

                    objClosestIndex = Utils.DecMod(objClosestIndex, objOutline.Length);
                }
            }

            if (isNear == false)
                allNear = false;

            wallInfo.wallSide = wallSide;
            wallInfo.wallPt = wallPt;
            wallInfo.objOutlineIndex = objClosestIndex;
            wallInfo.dirToWallAtStart = dirAtStart;
            wallInfo.dirToWallAtEnd = dirAtEnd;
            wallInfo.goToStartOfWall = goToStartOfWall;
            wallInfo.goToEndOfWall = goToEndOfWall;
            wallInfo.isNear = isNear;
            wallInfo.isFacing = isFacing;
        }
        // If every wall is near, no new polygons are added.
        if (allNear == true)
            return (polygons.Count > 0 ? polygons : null);

        // Fill in near flags between near walls that face the object
        int firstNearWall = FindStartOfNearWallSequence(wallInfos);
        // Without any near wall nothing more is added.
        if (firstNearWall < 0)
            return (polygons.Count > 0 ? polygons : null);

        int lastNearWall = firstNearWall;
        int firstPostIndex = Utils.DecMod(lastNearWall, wallInfos.Count);
        int loopWall;
        loopWall = firstPostIndex;
        // Walks the ring backwards. Visible facing walls and walls beyond the threshold are
        // checked: a far one ends the current run, and a near one marks every wall between it and
        // the last near wall as near, so hidden or non-facing walls between two near walls join
        // their run.
        do
        {
            var wallInfo = wallInfos[loopWall];

            if ((wallInfo.isFacing == true && wallInfo.isHidden == false) || wallInfo.dist > snappingThreshold)
            {
                if (wallInfo.isNear == false)
                {
                    lastNearWall = -1;
                    loopWall = Utils.DecMod(loopWall, wallInfos.Count);
                    continue;
                }
                if (lastNearWall >= 0)
                {
                    int clearWall = Utils.IncMod(loopWall, wallInfos.Count);
                    while (clearWall != lastNearWall)
                    {
                        wallInfo = wallInfos[clearWall];
                        wallInfo.isNear = true;
                        wallInfos[clearWall] = wallInfo;
                        clearWall = Utils.IncMod(clearWall, wallInfos.Count);
                    }
                }
                lastNearWall = loopWall;
            }
            loopWall = Utils.DecMod(loopWall, wallInfos.Count);
        } while (loopWall != firstPostIndex);

        if (doLog)
        {
            Utils.Log(" wallInfos: firstNearWall " + firstNearWall);
            for (int i = 0; i < wallInfos.Count; ++i)
            {
                var wallInfo = wallInfos[i];
                Utils.Log("  " + i + ": " + wallInfo.wallSide.ShortName() + ", wallPt " + wallInfo.wallPt + ", objI " + wallInfo.objOutlineIndex + ", goToS" + wallInfo.goToStartOfWall + ", goToE" + wallInfo.goToEndOfWall + ", dirToS " + wallInfo.dirToWallAtStart + ", dirToE " + wallInfo.dirToWallAtEnd + ", facing " + wallInfo.isFacing.ToString() + ", hid " + wallInfo.isHidden.ToString() + ", straddle " + wallInfo.straddlesWall.ToString() + ", dist " + wallInfo.dist + " (" + (wallInfo.isNear ? "NEAR" : "FAR") + ")");
            }
        }

        // Filling can change where runs begin, so the first near wall is found again.
        firstNearWall = FindStartOfNearWallSequence(wallInfos); // Re-calc, clears could have changed this

        for (int i = 0; i < wallInfos.Count; ++i)
        {
            // Indices are taken from the start of a run so no run is split across the end of the
            // list.
            int wallIndex = Utils.Mod(firstNearWall + i, wallInfos.Count);
            var wallInfo = wallInfos[wallIndex];

            if (wallInfo.isNear == false)
                continue;

            // Walk around both polygons from these two connecting points until reaching snap threshold distance - these are the edges of the unusable area
            var wallOutline = Utils.To2D(wallInfo.wallSide.GetOutline(true, false, false, true));
            Vector2 objPt, wallPt;
            int objIndex, wallIndex2;
            // The first edge is traced backwards, toward the start of the run's first wall.
            FindEdgeOfUnusableArea(wallInfos, wallIndex, wallOutline, ref objOutline, -1, threshold, snappingThreshold, out objPt, out wallPt, out objIndex, out wallIndex2);

            // Record the two edges of the polygon as part of the unusable area outline
            List<Vector2> polygon = new List<Vector2>();
            // The polygon opens with the edge's object point and wall point.
            polygon.Add(objPt);
            polygon.Add(wallPt);

            // Find the sequence of near walls that follows this one
            int lastEnd = wallIndex;
            int firstWallIndex = wallIndex;
            int stopIndex = wallIndex;

            // Advances i past the rest of the run so the outer loop resumes after it; stopIndex
            // ends as the first wall past the run.
            while (i < wallInfos.Count)
            {
                ++i;
                stopIndex = Utils.Mod(firstNearWall + i, wallInfos.Count);
                if (wallInfos[stopIndex].isNear == false)
                    break;
                lastEnd = stopIndex;
            }

            wallIndex = firstWallIndex;
            while (wallIndex != stopIndex)
            {
                // Middle walls contribute their whole outline from the current index to the last
                // point.
                int nextObjIndex = -1, nextWallIndex2 = wallOutline.Count - 1;
                // The last wall of the run supplies the closing edge, traced forwards.
                if (wallIndex == lastEnd)
                    FindEdgeOfUnusableArea(wallInfos, wallIndex, wallOutline, ref objOutline, 1, threshold, snappingThreshold, out objPt, out wallPt, out nextObjIndex, out nextWallIndex2);

                // Record the wall source outline between the last and current far end point, so we can hug between them
                if (wallInfo.isHidden == false || wallIndex == firstWallIndex || wallIndex == lastEnd)
                {
                    // Hidden walls in the middle of a run add no outline points.
                    for (int z = wallIndex2; z <= nextWallIndex2; ++z)
                    {
                        polygon.Add(wallOutline[z]);
                    }
                }

                if (wallIndex == lastEnd)
                {
                    polygon.Add(wallPt);

                    // Add target object points between the last and this far wall side
                    polygon.Add(objPt);
                    // Object outline points are added backwards from the closing edge to the
                    // opening one, so the polygon closes along the column.
                    int z = nextObjIndex;
                    while (z != objIndex)
                    {
                        polygon.Add(objOutline[z]);
                        z = Utils.DecMod(z, objOutline.Length);
                    }
                    polygon.Add(objOutline[z]);
                    break;
                }

                // Every following wall's outline starts from its first point.
                wallIndex2 = 0;
                wallIndex = Utils.IncMod(wallIndex, wallInfos.Count);
                wallInfo = wallInfos[wallIndex];
                wallOutline = Utils.To2D(wallInfo.wallSide.GetOutline(true, false, false, true));
            }

            // Remove degenerate points
            List<Vector3> extras = null;
            // Points within 0.001 of each other are merged, and fewer than three remaining points
            // form no polygon.
            Utils.FixDegeneracies(ref polygon, ref extras, 0.001f);

            // Add to list of unusable polygons
            if (polygon.Count >= 3)
                polygons.Add(polygon);
        }

        // An empty result is reported as null.
        return (polygons.Count > 0 ? polygons : null);
    }

    /// <summary>
    /// Per-span data for the unusable-area search. It is a class, so entries in the list are
    /// changed in place.
    /// </summary>
    class NearbyWallInfo
    {
        public WallSide wallSide;
        public Vector2 wallPt;
        public int objOutlineIndex;
        public Vector2 dirToWallAtStart;
        public Vector2 dirToWallAtEnd;
        public bool goToStartOfWall;
        public bool goToEndOfWall;
        public float dist;
        public bool isNear;
        public bool isFacing;
        public bool isHidden;
        public bool straddlesWall;
    }

    /// <summary>
    /// Returns the first near wall whose predecessor around the ring is far, or -1 if none is near.
    /// For flags near, far, near, near it returns 2, since the run 2, 3, 0 wraps around the end.
    /// </summary>
    static int FindStartOfNearWallSequence(List<NearbyWallInfo> wallInfos)
    {
        // Find first near wall
        int i = 0;
        for (; i < wallInfos.Count; ++i)
        {
            if (wallInfos[i].isNear == true)
                break;
        }
        if (i >= wallInfos.Count)
            return -1;

        // Ensure we're at start of walls
        if (i > 0)
            return i;

        // When wall 0 is near, the search walks back from the end to find where the wrapping run
        // starts.
        int firstNearWall = 0;
        i = wallInfos.Count - 1;

        for (; i > 0; --i)
        {
            if (wallInfos[i].isNear == false)
                break;
            firstNearWall = i;
        }
        return firstNearWall;
    }

    /// <summary>
    /// Walks from a wall's nearest object point along both the object outline and the wall outline,
    /// in the direction given by sign, always advancing whichever lags along the wall, and measures
    /// the gap toward the wall at the current position. It stops where the gap exceeds
    /// thresholdCmp, or when either outline stops advancing or runs out, then interpolates the edge
    /// so the gap equals threshold. The returned indices show where the caller continues each
    /// outline.
    /// </summary>
    void FindEdgeOfUnusableArea(List<NearbyWallInfo> wallInfos, int wallInfoIndex, List<Vector2> wallOutline, ref Vector2[] objOutline, int sign, float threshold, float thresholdCmp, out Vector2 objPt, out Vector2 wallPt, out int objIndex, out int wallIndex)
    {
        var wallSideInfo = wallInfos[wallInfoIndex];
        Vector2 initDir = (sign < 0) ? wallSideInfo.dirToWallAtStart : wallSideInfo.dirToWallAtEnd;
        bool goToNextWall = (sign < 0) ? wallSideInfo.goToStartOfWall : wallSideInfo.goToEndOfWall;
        // initNormal runs along the wall, since it is perpendicular to the direction toward the
        // wall; projections on it measure progress along the wall.
        Vector2 initNormal = Utils.Clock90(initDir);
        int startObjIndex = wallSideInfo.objOutlineIndex;
        objPt = objOutline[startObjIndex];

        // If the previous point is at the same distance along the wall direction, start from it instead
        Vector2 prevPt = objOutline[Utils.Mod(startObjIndex - sign, objOutline.Length)];
        float proj = Vector2.Dot(objPt, initDir);
        float prevProj = Vector2.Dot(prevPt, initDir);
        if (Utils.AlmostEqual(proj, prevProj, 0.001f))
        {
            startObjIndex = Utils.Mod(startObjIndex - sign, objOutline.Length);
            objPt = prevPt;
        }

        float objProj = Vector2.Dot(objPt, initNormal);
        float wallProj = 0f;
        int wallIndex2 = 1;
        // Finds the first inner wall outline point beyond the object point along the wall, leaving
        // out the outline's first and last points.
        for (; wallIndex2 < wallOutline.Count - 1; ++wallIndex2)
        {
            wallProj = Vector2.Dot(wallOutline[wallIndex2], initNormal);
            if (wallProj > objProj)
                break;
        }
        if (sign > 0)
            --wallIndex2; // We detected above which point sits over the dimension, but we want the bit of the dimension we didn't just search, so back up one point - the line between this point and the one that was over the dimension passes under the dimension start
        wallProj = Vector2.Dot(wallOutline[wallIndex2], initNormal);

        // objMinProj and wallMinProj hold the look-ahead projections of the next points on each
        // outline.
        float objMinProj = objProj;
        float wallMinProj = wallProj;
        int objIndex2 = startObjIndex;
        int wallIndex3 = wallIndex2;
        bool aboveOrMeasureOutOfBounds = false;

        // Keep searching for better points to calc min dist line
        float farProj;
        Vector2 nextPt, nextWallPt;
        bool finished;
        do
        {
            // Look-ahead points are refreshed only after the current one has been used; one that
            // does not move further in the sign direction ends the walk.
            if (objIndex2 == startObjIndex)
            {
                objIndex2 = Utils.Mod(startObjIndex + sign, objOutline.Length);

                objMinProj = Vector2.Dot(objOutline[objIndex2], initNormal);
                if (objMinProj * sign <= objProj * sign + 0.001f)
                    aboveOrMeasureOutOfBounds = true;
            }

            if (wallIndex3 == wallIndex2)
            {
                wallIndex3 = wallIndex2 + sign;
                if (wallIndex3 < 0 || wallIndex3 >= wallOutline.Count)
                    aboveOrMeasureOutOfBounds = true; // No more points to check!
                else
                {
                    wallMinProj = Vector2.Dot(wallOutline[wallIndex3], initNormal);
                    if (wallMinProj * sign <= wallProj * sign + 0.001f)
                        aboveOrMeasureOutOfBounds = true;
                }
            }

            if (aboveOrMeasureOutOfBounds == false)
            {
                // The outline that lags further behind along the wall advances one point.
                if (objMinProj * sign < wallMinProj * sign)
                {
                    startObjIndex = objIndex2;
                    objProj = objMinProj;
                }
                else
                {
                    wallIndex2 = wallIndex3;
                    wallProj = wallMinProj;
                }
            }

            farProj = objProj;
            // Calc edge points
            objPt = objOutline[startObjIndex];
            wallPt = wallOutline[wallIndex2];
            // When the object point is further along, the wall point is interpolated on its next
            // edge to the object's position, and otherwise the object point is interpolated to the
            // wall's position, so the pair is measured at one place along the wall.
            if (objProj * sign > wallProj * sign)
            {
                wallIndex3 = wallIndex2 + sign;
                if (wallIndex3 < 0 || wallIndex3 >= wallOutline.Count)
                    aboveOrMeasureOutOfBounds = true;
                else
                {
                    nextWallPt = wallOutline[wallIndex3];
                    float nextProj = Vector2.Dot(nextWallPt, initNormal);
                    float ratio = Utils.Ratio(objProj, wallProj, nextProj);
                    wallPt = Vector2.Lerp(wallPt, nextWallPt, ratio);
                    farProj = objProj;
                }
            }
            else
            {
                int nextObjIndex = Utils.Mod(startObjIndex + sign, objOutline.Length);
                nextPt = objOutline[nextObjIndex];
                float nextProj = Vector2.Dot(nextPt, initNormal);
                float ratio = Utils.Ratio(wallProj, objProj, nextProj);
                objPt = Vector2.Lerp(objPt, nextPt, ratio);
                farProj = wallProj;
            }

            // Stop once the gap between the object and the wall exceeds the threshold
            finished = Vector2.Dot(wallPt - objPt, initDir) > thresholdCmp && goToNextWall == false; // 'thresholdCmp' is (threshold + epsilon)
        } while (finished == false && aboveOrMeasureOutOfBounds == false);

        // The walk overshot by one step, so the last pair that was still within the threshold is
        // recovered.
        int lastValidObjIndex = startObjIndex;
        int lastValidWallIndex = wallIndex2;
        if (aboveOrMeasureOutOfBounds == false)
        {
            if (objProj * sign > wallProj * sign)
            {
                lastValidObjIndex = Utils.Mod(startObjIndex - sign, objOutline.Length);
                objProj = Vector2.Dot(objOutline[lastValidObjIndex], initNormal);
            }
            else
            {
                lastValidWallIndex = wallIndex2 - sign;
                if (lastValidWallIndex < 0 || lastValidWallIndex >= wallOutline.Count)
                    aboveOrMeasureOutOfBounds = true;
                else
                    wallProj = Vector2.Dot(wallOutline[lastValidWallIndex], initNormal);
            }
        }

        // Nearest edges snap a little under/over the threshold distance - ensure they don't snap to more than threshold distance
        if (aboveOrMeasureOutOfBounds == false)
        {
            // The edge is placed between the last valid pair and the overshooting pair at the
            // point where the gap equals threshold.
            Vector2 lastObj = objOutline[lastValidObjIndex];
            Vector2 lastWall = wallOutline[lastValidWallIndex];

            float lastProj, ratio;
            if (objProj * sign > wallProj * sign)
            {
                ratio = Utils.Ratio(objProj, wallProj, farProj);
                lastWall = Vector2.Lerp(lastWall, wallPt, ratio);
            }
            else
            {
                ratio = Utils.Ratio(wallProj, objProj, farProj);
                lastObj = Vector2.Lerp(lastObj, objPt, ratio);
            }
            lastProj = Vector2.Dot(lastWall - lastObj, initDir);

            float currProj = Vector2.Dot(wallPt - objPt, initDir);
            ratio = Utils.Ratio(threshold, lastProj, currProj);
            objPt = Vector2.Lerp(lastObj, objPt, ratio);
            wallPt = Vector2.Lerp(lastWall, wallPt, ratio);
        }
        // The output indices are those of the last valid points.
        startObjIndex = lastValidObjIndex;
        wallIndex2 = lastValidWallIndex;

        objIndex = startObjIndex;
        wallIndex = wallIndex2;
    }

    public void UpdateWallDistance()
    {
        wallDistance = CalcWallDistance();
    }

    /// <summary>
    /// Straight walls recompute the distance from the current position, while curved walls keep the
    /// stored distance. The object is placed at that distance and its current height, pushed out on
    /// concave walls by the chord-to-arc height of its width, and turned to face the wall's normal.
    /// </summary>
    public void UpdateWallMount()
    {
        var parent = parentWallRef.Get();
        if (parent != null)
        {
            if (parent.IsCurved() == false)
                UpdateWallDistance();

            Vector3 pos = parent.GetPtAtDistFromCentre(wallDistance, transform.position.y);
            Vector3 dir = parent.GetNormal(pos);
            if (parent.IsCurved() == true && parent.IsCurvedConvex() == false)
                pos += Utils.ChordToArcHeight(dimensions.x, parent.radius, false) * dir;
            transform.position = pos;

            Utils.FaceHorizontalNormal(transform, dir);
        }
    }

    /// <summary>
    /// Returns the screen position of the object's origin minus the given pixel; the z part is
    /// screen depth minus pixel.z.
    /// </summary>
    public Vector3 GetPixelOffsetToBase(Vector3 pixel)
    {
        CameraController cs = CameraController.self;
        Vector3 widgetPos = transform.position;
        return cs.cam.WorldToScreenPoint(widgetPos) - pixel;
    }

    public Storey GetStorey()
    {
        return storey;
    }

    public ArchRoom GetRoom()
    {
        // A parent wall side decides the room; otherwise the first interior room of the storey
        // containing the centre is used, and last the snapped wall's room if it is interior.
        WallSide wallSide = transform.parent.GetComponent<WallSide>();
        if (wallSide != null)
            return wallSide.room;

        if (storey != null)
        {
            var point = GetCentre();
            ArchRoom room = null;
            while ((room = storey.ForEachInteriorRoom(room)) != null)
            {
                if (room.IsPointInRoom(point))
                    return room;
            }
        }

        if (snappedWall != null && snappedWall.room != null && snappedWall.room.isInterior)
            return snappedWall.room;

        return null;
    }

    public WallSide GetWallSide()
    {
        return transform.parent.GetComponent<WallSide>();
    }

    /// <summary>
    /// Matches on equal uniqueId, any two stairs, or any two columns, which when mustTakeMaterial
    /// is set must both allow materials; benches and beams match only by id.
    /// </summary>
    public bool IsSameType(ObjectInfo objInfo, bool mustTakeMaterial = false)
    {
        if (objInfo == null)
            return false;

        if (uniqueId == objInfo.uniqueId)
            return true; // If the two items are from the same 3D object model

        Stairs mine = GetStairs();
        Stairs theirs = objInfo.GetStairs();
        if (mine != null && theirs != null)
            return true; // All stairs are considered the same type

        Column myColumn = GetColumn();
        Column theirColumn = objInfo.GetColumn();

        if (myColumn != null && theirColumn != null)
        {
            if (mustTakeMaterial == false)
                return true;
            else if (myColumn.HasBit(ColumnFlags.AllowMaterial) == true && theirColumn.HasBit(ColumnFlags.AllowMaterial) == true)
                return true;
        }

        return false;
    }

    public bool IsSameType(GameObject obj, bool mustTakeMaterial = false)
    {
        return IsSameType(obj.GetComponent<ObjectInfo>(), mustTakeMaterial);
    }

    /// <summary>
    /// Placeholders never cut holes.
    /// </summary>
    public bool CutsHoles()
    {
        if (isPlaceHolder == true)
            return false;
        return (holes != null && holes.Length > 0);
    }

    /// <summary>
    /// A stored original mesh means a cut mesh is currently shown.
    /// </summary>
    public bool HasHoles()
    {
        if (originalMeshes.Count == 2)
            return (originalMeshes[0] != null || originalMeshes[1] != null);
        else
            return (originalMeshes[0] != null);
    }

    /// <summary>
    /// Only kitchen benches receive holes, in their Top and Sides children in that order, matching
    /// the slots made in Start.
    /// </summary>
    public List<GameObject> GetObjectsToReceiveHoles()
    {
        GameObject geomObj = CameraController.GetGeometryObject(gameObject);
        List<GameObject> holeFitters = new List<GameObject>();
        if (GetKitchenBench() != null)
        {
            Transform topTr = geomObj.transform.Find("Top");
            Transform sidesTr = geomObj.transform.Find("Sides");
            if (topTr != null)
                holeFitters.Add(topTr.gameObject);
            if (sidesTr != null)
                holeFitters.Add(sidesTr.gameObject);
        }
        return holeFitters;
    }

    /// <summary>
    /// Puts back each stored mesh and empties its slot, stopping at the first empty slot.
    /// </summary>
    public void RemoveHoles()
    {
        if (isPlaceHolder == true)
            return;

        for (int i = 0; i < originalMeshes.Count; ++i)
        {
            if (originalMeshes[i] == null)
                return;
            Utils.SetObjectMesh(GetObjectsToReceiveHoles()[i], originalMeshes[i]);
            originalMeshes[i] = null;
        }
    }

    /// <summary>
    /// Skipped while geometry is pending, since queuing geometry already removed the holes.
    /// Otherwise the uncut meshes are restored and, for each receiving mesh, the hole quads of
    /// direct child objects are moved into that mesh's space and cut out.
    /// </summary>
    public void UpdateHoles()
    {
        if (isPlaceHolder == true)
            return;

        if (AwaitingGeometryUpdate() == true)
            return;

        RemoveHoles();
        for (int i = 0; i < GetObjectsToReceiveHoles().Count; ++i)
        {
            var holeFitter = GetObjectsToReceiveHoles()[i];
            var origMesh = Utils.GetObjectMesh(holeFitter);

            // Evaluate contributors to potential holes
            List<ObjectInfo> cutters = new List<ObjectInfo>();
            foreach (Transform t in transform)
            {
                // Each child transform's geometry object is checked for an ObjectInfo that cuts
                // holes.
                var holeCutter = CameraController.GetGeometryObject(t.gameObject).transform.GetComponent<ObjectInfo>();
                if (holeCutter != null && holeCutter.CutsHoles() == true)
                {
                    // Skip cutting holes in objects from taps/shower below bench
                    if (CameraController.IsAllowedOnObjectSide(holeCutter.gameObject))
                    {
                        // When a cutter may sit on an object side and the touching normal is
                        // mostly vertical, the whole update stops and later meshes stay uncut.
                        if (Utils.GetMajorAxis(CameraController.self.touchingNormal) == 1)
                            return;
                    }

                    cutters.Add(holeCutter);
                }
            }
            // With no cutters the restored mesh stays in place.
            if (cutters.Count == 0)
                return;

            // Catalogue cutter holes in a single list
            List<Vector3[]> holes = new List<Vector3[]>();
            foreach (ObjectInfo cutter in cutters)
            {
                for (int h = 0; h < cutter.holes.Length; ++h)
                {
                    // The array is cloned so the cutter's own quad data is not overwritten by the
                    // transforms below.
                    var points = (Vector3[])cutter.holes[h].hole.Clone();
                    points[0] = cutter.transform.TransformPoint(points[0]);
                    points[1] = cutter.transform.TransformPoint(points[1]);
                    points[2] = cutter.transform.TransformPoint(points[2]);
                    points[3] = cutter.transform.TransformPoint(points[3]);
                    // Points go from cutter space to world and then into the receiving mesh's
                    // space.
                    points[0] = holeFitter.transform.InverseTransformPoint(points[0]);
                    points[1] = holeFitter.transform.InverseTransformPoint(points[1]);
                    points[2] = holeFitter.transform.InverseTransformPoint(points[2]);
                    points[3] = holeFitter.transform.InverseTransformPoint(points[3]);
                    holes.Add(points);
                }
            }

            // The uncut mesh is stored before the cut one replaces it, so RemoveHoles can restore
            // it.
            originalMeshes[i] = origMesh;
            var forcedMesh = Utils.CutMesh(origMesh, holes);
            Utils.SetObjectMesh(holeFitter, forcedMesh);
        }
    }

    public Curve GetCurve()
    {
        if (snapShape == null)
            return null;

        return snapShape.GetCurve();
    }

    public bool IsConnected()
    {
        if (snapShape == null)
            return false;

        return snapShape.IsConnected();
    }

    public bool IsConnected(ObjectInfo objInfo)
    {
        if (objInfo == null || snapShape == null)
            return false;
        return snapShape.IsConnected(objInfo.snapShape);
    }

    public bool IsConnectedViaJoiner(ObjectInfo objInfo)
    {
        if (snapShape == null)
            return false;
        return snapShape.IsConnectedViaJoiner(objInfo.snapShape);
    }

    /// <summary>
    /// Only round columns may sink into walls.
    /// </summary>
    public bool CanSinkIntoWalls()
    {
        var col = GetColumn();
        return col != null && col.HasBit(ColumnFlags.Round);
    }

    /// <summary>
    /// Collisions are tracked only for the object being interacted with: resized by the handler,
    /// touched, selected while a widget is touched, or just pasted.
    /// </summary>
    bool WantCollisions()
    {
        if (CameraController.self == null)
            return false;

        if (isResizingByResizeHandler && gameObject == CameraController.self.selectedObj)
            return true;

        if (gameObject == CameraController.self.touchingObj)
            return true;

        if (CameraController.IsWidget(CameraController.self.touchingObj)
            && gameObject == CameraController.self.selectedObj)
            return true;

        // Check pasted item
        if (gameObject == CameraController.self.pastedObject)
            return true;

        return false;
    }

    void FixedUpdate()
    {
        // Unity runs FixedUpdate before the collision callbacks of a physics step, so the shared
        // collision state is reset here and seeded with the current snapped walls, which then do
        // not count as new wall hits.
        if (WantCollisions())
        {
            // We won't get a call to OnCollisionEnter if we haven't moved (not even Stay) so we must init the flags here.
            CameraController.self.isObjectColliding = false;
            CameraController.self.tooManyWallSideCollisions = false;
            CameraController.self.wallSideCollision1 = snappedWall;
            CameraController.self.wallSideCollision2 = snappedWall2;
            CameraController.self.wallSideCollision3 = snappedWall3;
            CameraController.self.objectCollisions.Clear();
        }
    }

    /// <summary>
    /// Stay forwards to Enter so a continuing contact is flagged again after each reset.
    /// </summary>
    private void OnCollisionStay(Collision collision)
    {
        OnCollisionEnter(collision);
    }

    private void OnCollisionEnter(Collision collision)
    {
        int numContacts = collision.contacts.Length;
        var points = new Vector3[numContacts];
        for (int i = 0; i < numContacts; ++i)
        {
            points[i] = collision.contacts[i].point;
        }
        // Contact points are copied and the other collider is resolved to its main object before
        // filtering.
        var foundObj = CameraController.GetMainObject(collision.gameObject);
        OnCollisionEnter(foundObj, points);

        if (CameraController.self.pastedObject == gameObject)
        {
            // A pasted object that collides is deleted at once. Any recorded wall side counts,
            // including a snapped wall seeded in FixedUpdate.
            if (CameraController.self.isObjectColliding == true || CameraController.self.tooManyWallSideCollisions == true || CameraController.self.wallSideCollision1 != null)
            {
                Log(Time.frameCount + " DELETING: Pasted " + Utils.GetObjectPath(CameraController.self.pastedObject));
                Log(" gameObject " + Utils.GetObjectPath(gameObject));
                Log(" collider " + Utils.GetObjectPath(foundObj));
                Log(" touchingParent " + Utils.GetObjectPath(CameraController.self.touchingParent));
                Utils.Notify("Paste prevented:\ncollision detected");

                CameraController.self.SelectWithoutEvent(CameraController.self.pastedObject);
                CameraController.self.DeleteSelectedObj();
                CameraController.self.pastedObject = null;
            }
        }
    }

    /// <summary>
    /// Filters a hit through ordered checks, each returning early for cases that are allowed. Wall
    /// side hits are tracked in up to three neighbouring slots, hits on objects with snap shapes
    /// are recorded once each, and anything else sets isObjectColliding.
    /// </summary>
    public void OnCollisionEnter(GameObject obj, params Vector3[] points)
    {
        if (WantCollisions() == false)
            return;

        var cs = CameraController.self;

        // A collider with no main object is ignored.
        if (obj == null)
            return;

        // Ignore collisions with widgets, specifically the rotation widget, which has scaling ear handles that are long and could easily 'hit' a wall or other object mid-resizing
        if (CameraController.IsWidget(obj) || cs.IsWallWidget(obj))
            return;

        // Ignore collisions with the distance measure lines
        if (Utils.HasBit(cs.SceneLayerMask & ~cs.SketchLayerMask, 1 << obj.layer) == false)
            return;

        // Both sides are resolved to their main objects before the ancestry checks.
        GameObject touchingObject = CameraController.GetMainObject(gameObject);
        obj = CameraController.GetMainObject(obj);

        // Hits on this object's own descendants are ignored.
        if (Utils.IsAncestor(touchingObject, obj))
        {
            FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore collision with descendants");
            return;
        }

        // Allow the object to sit on the parent it's touching, only flagging hits on off-plane parts of that surface
        if (Utils.IsAncestor(obj, cs.touchingParent) && cs.touchingCanSitOnParent)
        {
            // Contact points are shown only when collision logging is on, and for longer when
            // pasting.
            if (CameraController.self.logCollisions != ApexDebugLevel.Off)
            {
                if (CameraController.self.pastedObject != null)
                    ShowCollisionPoints(ref points, Color.green, 5f);
                else
                    ShowCollisionPoints(ref points, Color.green, 0f);
            }

            // Only contacts off the plane being sat on count: with the object's base at 0.9 along
            // the normal, a contact at 0.95 collides and one at 0.905 does not. Objects allowed on
            // a wall bottom or an object side are exempt.
            float baseDot = Vector3.Dot(touchingObject.transform.position, cs.touchingNormal);

            for (int i = 0; i < points.Length; i++)
            {
                float dot = Vector3.Dot(points[i], cs.touchingNormal);
                if (Utils.AlmostEqual(dot, baseDot, 0.01f) == false && CameraController.IsAllowedOnWallBottom(gameObject) == false && CameraController.IsAllowedOnObjectSide(gameObject) == false)
                {
                    Log(Time.frameCount + ": " + name + " hit " + obj.name + ", hit off-plane part of surface we're sitting on, parent " + (cs.touchingParent == null ? "null" : cs.touchingParent.name) + ", path " + Utils.GetUniquePath(obj) + ", normal " + cs.touchingNormal + "\nbaseDot " + baseDot + ", dot " + dot);
                    cs.isObjectColliding = true;
                    break;
                }
            }
            return;
        }

        // Ignore floors for floor objects, and ignore strip below doors
        if (Utils.GetMajorAxis(cs.touchingNormal) == 1 || CameraController.IsAllowedOnFloor(touchingObject) || CameraController.IsAllowedOnCeiling(touchingObject))
        {
            // Ignore ceilings for ceiling-mounted objects
            if (CameraController.IsAllowedOnCeiling(touchingObject))
            {
                // Ceiling objects ignore ceilings and all other objects ignore floors.
                if (obj.CompareTag("Ceiling") == true)
                {
                    FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore ceilings for ceiling-mounted object");
                    return;
                }
            }
            else
            {
                if (obj.CompareTag("Floor") == true)
                {
                    FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore floors for floor object");
                    return;
                }
            }

            if (obj.CompareTag("Wall") == true)
            {
                var wall = obj.GetComponent<Wall>();
                float objElevation = wall.storey.GetElevation();

                // A wall hit only at points within 0.01 of the storey's elevation is treated as
                // the strip below a door and ignored.
                bool belowDoor = true;
                foreach (var point in points)
                {
                    if (point.y > objElevation + 0.01f)
                    {
                        belowDoor = false;
                        break;
                    }
                }
                if (belowDoor == true)
                {
                    FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore strip below door");
                    return;
                }
            }
        }

        // Ignore ceilings for stairs and columns, and ceilings from other storeys
        if (obj.CompareTag("Ceiling") || obj.CompareTag("Downlight"))
        {
            // Allow stairs to hit the ceiling
            if (GetStairs() != null || GetColumn() != null)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", allow stairs & columns to hit ceiling");
                return;
            }
            else if (cs.GetStorey(obj) != storey)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore ceilings below");
                return;
            }
        }

        // Ignore the room's floor/ceiling when we're snapped to wall
        if (snappedWall != null)
        {
            // The room's floor, and for ceiling objects its ceiling, are ignored while snapped to
            // one of its walls.
            if (obj == snappedWall.room.gameObject)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore floor when snapped to wall");
                return;
            }
            if (CameraController.IsAllowedOnCeiling(gameObject) && obj == snappedWall.room.ceilingObj)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore ceiling when snapped to wall");
                return;
            }
        }

        WallSide wallSideCol = obj.GetComponent<WallSide>();
        var skirtCol = obj.GetComponent<SkirtingObj>();
        Wall wallCol = obj.GetComponent<Wall>();
        // Mouldings other than architraves are ignored when the object ignores mouldings;
        // otherwise a moulding hit is treated as a hit on its wall side.
        if (skirtCol != null)
        {
            if (ignoreMouldings == true && skirtCol.skirting.IsArchitrave() == false)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore skirting/cornice");
                return;
            }
            wallSideCol = skirtCol.skirting.GetWallSide();
        }

        // Check collisions with walls
        if (wallSideCol != null && snappedWall != null && IsSnappedToWallSpan(wallSideCol, true, false) == true)
        {
            // Hits on any snapped span, or for sunk objects on the same wall's other side, are
            // ignored.
            FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore snapped wall-side span");
            return;
        }
        if (wallCol != null && snappedWall != null)
        {
            // While snapped, a hit on a snapped wall is ignored, and stairs ignore every other
            // wall.
            if (IsSnappedToWall(wallCol) == true)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore snapped wall");
                return;
            }
            else if (GetStairs() != null)
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore stair hitting top of wall");
                return;
            }
        }
        if (wallSideCol != null && cs.touchingParent != null)
        {
            // The wall span the object is mounted on is ignored.
            var wallSideMount = cs.touchingParent.GetComponent<WallSide>();
            if (wallSideMount != null && wallSideCol.IsSameSpan(wallSideMount, false))
            {
                FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore wall span we're mounted on");
                return;
            }
        }
        if (wallCol != null || wallSideCol != null)
        {
            if (cs.touchingParent != null)
            {
                // Walls on a different storey from the touched parent are ignored.
                if (cs.GetStorey(obj) != cs.GetStorey(cs.touchingParent))
                {
                    FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore collision with wall on lower storey");
                    return;
                }
            }
        }

        // Check wall limits
        if (wallSideCol != null && CameraController.IsAllowedOnWall(gameObject) == false && CameraController.IsAllowedOnWallBottom(gameObject) == false)
        {
            // Up to three distinct wall spans may be touched if each new one neighbours one
            // already held. With A held, a neighbour B takes slot two; then C, a neighbour of B
            // but not of A, swaps B to slot one and takes slot three. A fourth span, or one that
            // neighbours none of them, fails.
            WallSide collision1 = cs.wallSideCollision1;
            WallSide collision2 = cs.wallSideCollision2;
            WallSide collision3 = cs.wallSideCollision3;

            if (wallSideCol.IsSameSpan(collision1, false) || wallSideCol.IsSameSpan(collision2, false) || wallSideCol.IsSameSpan(collision3, false))
                return;

            bool fail = false;
            if (collision1 == null)
                cs.wallSideCollision1 = wallSideCol;
            else if (collision2 == null)
            {
                if (wallSideCol.IsNeighbour(collision1) == true)
                    cs.wallSideCollision2 = wallSideCol;
                else
                    fail = true;
            }
            else if (collision3 == null)
            {
                if (wallSideCol.IsNeighbour(collision1) == true)
                    cs.wallSideCollision3 = wallSideCol;
                else if (wallSideCol.IsNeighbour(collision2) == true)
                {
                    Utils.Swap(ref cs.wallSideCollision1, ref cs.wallSideCollision2);
                    cs.wallSideCollision3 = wallSideCol;
                }
                else
                    fail = true;
            }
            else
                fail = true;

            if (fail == true)
            {
                // Not an error if the wall is convex, and the object being dragged is hugging the convex wall

                var collision4 = wallSideCol.NextInRoom(false, true);
                // A failure is excused when the object hugs a convex join whose other wall it is
                // snapped to.
                var collision5 = wallSideCol.PrevInRoom(false, true);
                if ((wallSideCol.IsJoinConvex(collision4) == true && IsSnappedToWallSpan(collision4) == true) || (collision5.IsJoinConvex(wallSideCol) == true && IsSnappedToWallSpan(collision5) == true))
                    fail = false;
            }

            if (fail == true)
            {
                // Not an error if the object lies entirely in front of a straight wall side
                if (wallSideCol.IsCurved() == false)
                {
                    // It is also excused when every corner of the world box lies on the normal
                    // side of a straight wall side, allowing 0.001.
                    var objOutline = GetWorldBBox();
                    if (objOutline != null)
                    {
                        var snapPlaneDir = Utils.To2D(wallSideCol.GetNormal(Vector3.zero));
                        float wallSideP = Vector2.Dot(Utils.To2D(wallSideCol.start), snapPlaneDir);
                        int i = 0;
                        for (; i < objOutline.Length; ++i)
                        {
                            if (Vector2.Dot(objOutline[i], snapPlaneDir) < wallSideP - 0.001f)
                                break;
                        }
                        if (i == objOutline.Length)
                            fail = false;
                    }
                }

                if (fail == true)
                    cs.tooManyWallSideCollisions = true;
            }

            Log(Time.frameCount + ": " + name + " hitWall " + wallSideCol.ShortName() + ", parent " + (cs.touchingParent == null ? "null" : cs.touchingParent.name) + ", ok " + (fail == false).ToString());
            return;
        }

        // Check objects
        ObjectInfo theirObjInfo = obj.GetComponent<ObjectInfo>();
        // Floor objects under 0.1 high, such as rugs, never block.
        if (theirObjInfo != null && theirObjInfo.dimensions.y < 0.1f && CameraController.IsAllowedOnFloor(obj) == true)
        {
            // Special case for objects with zero height
            FullLog(Time.frameCount + ": " + name + " hit " + obj.name + ", ignore collision with very low objects (eg rugs)");
            return;
        }

        if (snapShape != null && theirObjInfo != null && theirObjInfo.snapShape != null)
        {
            // Each object with a snap shape is recorded only once and does not set the colliding
            // flag.
            if (cs.objectCollisions.Contains(theirObjInfo) == true)
                return;
            cs.objectCollisions.Add(theirObjInfo);

            Log(Time.frameCount + ": " + name + " hitObject " + theirObjInfo.name + ", parent " + (cs.touchingParent == null ? "null" : cs.touchingParent.name));
            return;
        }

        // Flag collision with other object
        cs.isObjectColliding = true;
        // Any other hit blocks the move.
        Log(Time.frameCount + ": " + name + " hit " + obj.name + ", parent " + (cs.touchingParent == null ? "null" : cs.touchingParent.name) + ", path " + Utils.GetUniquePath(obj) + ", normal " + cs.touchingNormal);
    }

    public void ShowCollisionPoints(ref Vector3[] points, Color color, float duration = 0f)
    {
    }

    /// <summary>
    /// Sunk means snapped to a wall in either centre mode.
    /// </summary>
    public bool IsSunk()
    {
        return (HasBit(ObjectFlags.CentreOnWallSide) == true || HasBit(ObjectFlags.CentreOnWall) == true) && snappedWall != null;
    }

    public bool CanSitOn(GameObject parent)
    {
        var sharedInfo = GetSharedInfo();
        if (sharedInfo == null)
            return false;
        return sharedInfo.CanSitOn(parent);
    }

    public bool HasHitBench()
    {
        var cs = CameraController.self;
        // Casts down from 2 above the object's origin for 50 units against the scene layers and
        // reports whether any hit belongs to a kitchen bench.
        RaycastHit[] hits = Physics.RaycastAll(transform.position + Vector3.up * 2f, Vector3.down, 50f, cs.SceneLayerMask);
        for (int i = 0; i < hits.Length; ++i)
        {
            GameObject benchObj = hits[i].transform.gameObject;
            if (CameraController.GetKitchenBench(benchObj) != null)
            {
                return true;
            }
        }
        return false;
    }

    bool HasAdjacentSnapSides(int snapSides)
    {
        // Sides must have pairs for optional-snapping behaviour to activate
        return (Utils.HasBit(snapSides, (int)SnapSides.Front) || Utils.HasBit(snapSides, (int)SnapSides.Back)) && (Utils.HasBit(snapSides, (int)SnapSides.Left) || Utils.HasBit(snapSides, (int)SnapSides.Right));
    }

    public bool IsSnappedToWall(Wall wall)
    {
        return ((snappedWall != null && snappedWall.wall == wall) || (snappedWall2 != null && snappedWall2.wall == wall) || (snappedWall3 != null && snappedWall3.wall == wall));
    }

    public bool IsSnappedToWallSide(WallSide wallSide)
    {
        return (snappedWall == wallSide || snappedWall2 == wallSide || snappedWall3 == wallSide);
    }

    public bool IsSnappedToWallSpan(WallSide wallSide, bool includeSunkObjectsOnOtherSide = false, bool skipHidden = false)
    {
        // Sunk objects may match the wall itself, so the side opposite the snapped one also
        // counts.
        bool checkWalls = (includeSunkObjectsOnOtherSide && IsSunk());
        // The whole span is checked from its start, not just the given side.
        wallSide = wallSide.StartOfSpan(skipHidden);
        while (wallSide != null)
        {
            if (checkWalls == true)
            {
                if (IsSnappedToWall(wallSide.wall))
                    return true;
            }
            else if (IsSnappedToWallSide(wallSide))
                return true;
            wallSide = wallSide.NextInSpan(skipHidden);
        }

        return false;
    }

    // Used only by object itself and pickup/drop/delete functions
    public void SnapToWall(WallSide wallSide, WallSide wallSide2 = null, WallSide wallSide3 = null, bool takeOwnership = true)
    {
        // The previous walls are kept so only a real change triggers a geometry update.
        var prevWall = snappedWall;
        var prevWall2 = snappedWall2;
        var prevWall3 = snappedWall3;

        // Reorder so the main wall side neighbours the others
        if (wallSide3 != null && wallSide2.IsNeighbour(wallSide3) == true)
        {
            // When the second and third walls neighbour each other and the main wall misses one of
            // them, walls are swapped so the main wall ends up between them: passing C, A, B for
            // the chain A, B, C makes B the main wall.
            if (wallSide.IsNeighbour(wallSide2) == false)
                Utils.Swap(ref wallSide, ref wallSide3);
            else if (wallSide.IsNeighbour(wallSide3) == false)
                Utils.Swap(ref wallSide, ref wallSide2);
        }

        snappedWall = wallSide;
        snappedWall2 = wallSide2;
        snappedWall3 = wallSide3;
        // Every call clears the snap-type bits, so the centre modes must be set again after
        // snapping.
        ClearBit(ObjectFlags.SnapTypeMask);

        // Only a snapped object is queued for a snap update.
        if (snappedWall != null)
        {
            NeedSnapUpdate();
            if (snappedWall2 != null)
                snappedWall.IsNeighbour(snappedWall2);
            if (snappedWall3 != null)
                snappedWall.IsNeighbour(snappedWall3);
        }

        // A change of any snapped wall queues geometry as a snap change.
        if (snappedWall != prevWall || snappedWall2 != prevWall2 || snappedWall3 != prevWall3)
            RequestGeometryUpdate(true);

        // The scene highlight is refreshed only when the object goes between snapped and
        // unsnapped.
        if ((snappedWall == null) != (prevWall == null))
            CameraController.sceneHighlighter.UpdateHighlight(null, false);
    }

    public void UnsnapFromWalls()
    {
        SnapToWall(null);
    }

    /// <summary>
    /// Finds the object point nearest a corner with the second wall and where that point should
    /// move. Returns false when no corner snap applies: no second wall, a convex corner while
    /// unsnapping is allowed, or a corner point more than 0.1 ahead of the object along the wall.
    /// </summary>
    bool GetSecondarySnapPoints(WallSide snapWall2, bool allowUnsnap, Vector3 wallDir, Vector3 wallNorm, Vector3 objCentre, float bottomY, float topY, ref Vector2[] outline, Vector3 vec, out Vector3 fromPt, out Vector3 toPt)
    {
        fromPt = Vector3.zero;
        toPt = Vector3.zero;

        if (snapWall2 == null)
            return false;

        // By default the corner is measured from the main wall.
        var currSnappedWall = snappedWall;
        Vector3 wallDelta;

        // If the second wall precedes the main wall, measure the corner from it instead
        float snapDirMult = 1f;
        // A second wall before the main wall is measured from itself, with the corner arguments
        // swapped and the direction reversed.
        if (snapWall2 == snappedWall.prevInRoom)
        {
            currSnappedWall = snapWall2;
            snapDirMult = -1f;
        }

        if (allowUnsnap == true && currSnappedWall.IsNextJoinConvex() == true)
            return false;

        // Get the outline points furthest against the second wall's normal
        var norm2 = snapWall2.GetNormal(objCentre);
        Vector2 objPt;
        // Of the candidate points, the one reaching furthest into the second wall is kept, and on
        // a tie the one further from the main wall's surface along its normal.
        fromPt = Utils.To3D(Utils.FindExtremePts(ref outline, -Utils.To2D(norm2), out objPt), bottomY);
        wallDelta = Utils.To3D(objPt, bottomY);

        // The main-wall offset is applied first, so the corner is measured from where the object
        // will sit.
        fromPt += vec;
        wallDelta += vec;
        if (snappedWall.DistFromWall(wallDelta) < snappedWall.DistFromWall(fromPt))
            Utils.Swap(ref fromPt, ref wallDelta);

        // Break ties - take the further one along the normal
        var projA = Vector3.Dot(fromPt, norm2);
        var projB = Vector3.Dot(wallDelta, norm2);
        if (Utils.AlmostEqual(projA, projB, 0.001f))
        {
            if (Vector3.Dot(wallDelta, wallNorm) > Vector3.Dot(fromPt, wallNorm))
                fromPt = wallDelta;
        }
        else if (projB < projA)
            fromPt = wallDelta;

        // Distance of the point from the main wall
        float cornerAngle = snappedWall.DistFromWall(fromPt);

        // Account for mouldings on the second wall
        float internalPenetration = 0f;
        // Mouldings on the second wall push the corner out by their depth at that point.
        float snapWallArcDist = snapWall2.ArcDist(fromPt);
        internalPenetration += snapWall2.MaxMouldingDepth(snapWallArcDist, snapWallArcDist, bottomY, topY, ignoreMouldings);

        // Calc corner points
        Vector3 snapCornerPt;
        // snapCornerPt is used only for the validity check below.
        if (snapDirMult >= 0f)
            currSnappedWall.GetNextCornerPoint(out snapCornerPt, cornerAngle, internalPenetration);
        else
            currSnappedWall.GetNextCornerPoint(out snapCornerPt, internalPenetration, cornerAngle);
        // For sunk modes toPt moves further into the second wall, by the object's depth from
        // fromPt to its centre and, for CentreOnWall, by half the wall thickness.
        if (HasBit(ObjectFlags.CentreOnWallSide))
            internalPenetration -= Vector3.Dot(objCentre - fromPt, norm2);
        else if (HasBit(ObjectFlags.CentreOnWall))
        {
            internalPenetration -= Vector3.Dot(objCentre - fromPt, norm2);
            internalPenetration -= snapWall2.wall.thickness / 2;
        }

        if (snapDirMult >= 0f)
            currSnappedWall.GetNextCornerPoint(out toPt, cornerAngle, internalPenetration);
        else
            currSnappedWall.GetNextCornerPoint(out toPt, internalPenetration, cornerAngle);

        // Check validity
        const float kMaxAngle = 0.1f;
        vec = Utils.SetY(snapCornerPt - fromPt, 0f);
        // A corner point 0.3 ahead of the object along the wall fails this check, since it exceeds
        // kMaxAngle of 0.1.
        if (allowUnsnap == true && Vector3.Dot(vec, wallDir * snapDirMult) > kMaxAngle)
            return false;

        return true;
    }

    /// <summary>
    /// Columns use their own outline, curved snap shapes use the shape's outline, and everything
    /// else uses the world box; returns null when none is available.
    /// </summary>
    public Vector2[] GetOutline()
    {
        Vector2[] outline;
        Curve objCurve = GetCurve();
        Column col = GetColumn();
        if (col != null)
            outline = Utils.To2D(col.GetOutline(false, true));
        else if (snapShape != null && objCurve != null && objCurve.IsCurved())
            outline = snapShape.GetOutline2D();
        else
        {
            outline = GetWorldBBox();
            if (outline == null)
                return null;
        }
        return outline;
    }

    public void ApplyVariant(int index, bool undoable = false, Transform thisTransform = null)
    {
        // Negative indices are ignored.
        if (index < 0)
            return;

        // Only the top-level call records undo; the recursive calls pass false.
        if (undoable == true)
            UndoAction.Add(UndoType.ObjectVariant, gameObject);

        if (thisTransform == null)
            thisTransform = this.transform;
        this.currentVariant = index;

        var meshVariant = thisTransform.GetComponent<MeshVariants>();
        var renderer = thisTransform.GetComponent<Renderer>();

        // Each renderer with variants gets the variant's materials in order, limited to the
        // renderer's own count: three variant materials on a renderer with two slots replace the
        // first two.
        if (meshVariant != null && meshVariant.variants != null && index >= 0 && index < meshVariant.variants.Length && renderer != null)
        {
            var materials = renderer.sharedMaterials;
            int numMaterials = meshVariant.variants[index].materials.Length;
            if (numMaterials > materials.Length)
                numMaterials = materials.Length;
            for (int i = 0; i < numMaterials; ++i)
            {
                materials[i] = meshVariant.variants[index].materials[i];
            }
            renderer.sharedMaterials = materials;
        }

        // The variant is applied down the whole hierarchy.
        for (int i = 0; i < thisTransform.childCount; i++)
        {
            var child = thisTransform.GetChild(i);
            ApplyVariant(index, false, child);
        }
    }

    // Detach the object from its parent so it can be moved
    public void PickUp(bool takeOwnership = true, bool keepWorldPos = true, bool moveWallSideObjectsToWall = false, bool startDelayUndo = true)
    {
        // Detaches the object to its storey, or to its wall when wall-side objects are moved to
        // the wall, records its last good position, updates holes on an object it left, starts
        // snap-shape movement and may take network ownership. Unlisted objects are left alone.
        if (storey == null)
            return;

        // A missing PutDown is reported and performed first, so the pairing stays consistent.
        if (HasBit(ObjectFlags.IsPickedUp) == true)
        {
            Utils.LogError("PickUp: missing call to PutDown(): " + Utils.GetObjectPath(gameObject));
            PutDown(CameraController.self.touchingParent != null ? CameraController.self.touchingParent : transform.parent.gameObject, true, true);
        }
        SetBit(ObjectFlags.IsPickedUp);

        // Undo starts a long action here so the whole move can be undone as one step.
        if (startDelayUndo == true)
            UndoAction.StartLongAction();

        CameraController.self.SetLastGoodPos(gameObject);

        Transform restoreParentTr = transform.parent;
        Transform parentTr = storey.transform;

        WallSide wallSide = null;
        if (restoreParentTr != null)
            wallSide = restoreParentTr.GetComponent<WallSide>();
        // When requested, a wall-side parent is remembered in parentWallRef and the object moves
        // under the wall itself.
        if (moveWallSideObjectsToWall == true && wallSide != null)
        {
            parentWallRef.Set(wallSide);
            parentTr = wallSide.wall.transform;
        }

        if (parentTr != restoreParentTr)
        {
            // Reparenting happens only on a real change, and only then does the old object parent
            // refresh its holes.
            transform.SetParent(parentTr, keepWorldPos);

            // Update holes on original parent
            if (restoreParentTr != null)
            {
                var restoreParentObjInfo = restoreParentTr.GetComponent<ObjectInfo>();
                if (restoreParentObjInfo != null)
                    restoreParentObjInfo.UpdateHoles();
            }
        }

        // Handle snapping dissolving
        if (snapShape != null)
            snapShape.StartMove();

        // Take ownership of network object
        if (takeOwnership == true)
            UndoMultiplayer.instance.RequestOwnershipAndSendLostOwnership(gameObject);
    }

    /// <summary>
    /// Ends a move: reparents to the given parent, falling back to the storey, relinks into that
    /// storey's list, sets the mounted wall side and wall distance, updates holes on an object
    /// parent, and finishes creation of new objects. Without a prior PickUp it either picks up
    /// first or logs an error.
    /// </summary>
    public void PutDown(GameObject parentObj, bool takeOwnership = true, bool keepWorldPos = true, bool pickUpFirstIfNecessary = false)
    {
        if (HasBit(ObjectFlags.IsPickedUp) == false)
        {
            if (pickUpFirstIfNecessary == true)
                PickUp(takeOwnership, keepWorldPos, true, true);
            else
                Utils.LogError("PutDown: missing call to PickUp(): " + Utils.GetObjectPath(gameObject));
        }
        ClearBit(ObjectFlags.IsPickedUp);

        Storey storey = CameraController.self.GetStorey(parentObj);
        // A parent with no storey is replaced by the current storey.
        if (storey == null)
        {
            Utils.LogError("PutDown " + this.name + ", parentObj null");
            storey = CameraController.self.currentStorey;
            parentObj = storey.gameObject;
        }

        // Handle snapping objects together, pt 1
        if (snapShape != null)
            snapShape.DiscardOrigOutlines();

        var theirObjInfo = parentObj.GetComponent<ObjectInfo>();
        WallSide wallSide = parentObj.GetComponent<WallSide>();
        Wall wall = parentObj.GetComponent<Wall>();
        // Parents that are not objects, wall sides or walls are replaced by the storey.
        if (theirObjInfo == null && wallSide == null && wall == null && storey != null)
            parentObj = storey.gameObject; // To allow top-level objects to survive being dropped onto the baked room, and adopting it as parent

        // Update parent
        transform.SetParent(parentObj.transform, keepWorldPos);
        // Relinking moves the object to the end of its storey's list.
        AddToStoreyList(storey);

        if (wall == null)
        {
            // The mounted side follows the parent, and is cleared when the parent is not a wall
            // side; a wall parent leaves it as set by PickUp.
            parentWallRef.Set(wallSide);

            // Update wall height, as object may be top-level wall object on top of curved wall
            if (wallSide != null && wallSide.IsCurved() == true && wallSide.IsCurvedConvex() == false)
                wallSide.wall.RequestObjectUpdate();
        }

        // The distance is refreshed for the new parent, giving 0 when there is no mounted side.
        UpdateWallDistance();

        if (theirObjInfo != null)
            theirObjInfo.UpdateHoles();

        // New items finish their creation on their first drop, which records undo.
        if (CameraController.self.createdNewItem == true)
            OnCreationComplete();

        // Snap lines from the move are cleared.
        SnapItems.Clear();
    }

    /// <summary>
    /// Returns 0 when the object is not mounted on a wall side.
    /// </summary>
    public float CalcWallDistance()
    {
        WallSide wallSide = parentWallRef.Get();
        if (wallSide != null)
            return wallSide.DistAlongWallFromCentre(transform.position);
        return 0;
    }
}
