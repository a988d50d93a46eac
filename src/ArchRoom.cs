using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.AreaModule;
using Walkthrough2D.Sketch;
	
/// <summary>
/// A room on a storey, bounded by a ring of WallVecs and a ring of WallSides. A storey's rooms form
/// a doubly linked list and, separately, a tree of root rooms and children. Only interior rooms get
/// a ceiling, roof and lights and are written to file.
/// </summary>
public class ArchRoom : BaseObject
{
	/// <summary>
	/// A room with exactly this many sides and no diagonal side counts as regular in
	/// IsIrregularRoom.
	/// </summary>
	private const int sidesOfRegularRooms = 4;
	
	/// <summary>
	/// IsSignificant compares area against this. At 0, exterior rooms fail because their area is
	/// negative, and interior rooms pass.
	/// </summary>
	public static float minSignificantRoomArea = 0;
	
	/// <summary>
	/// Created by the area groups on first read, so reading it has a side effect.
	/// </summary>
	public AreaMesh unusableAreaMesh => MainSystem.areaGroups.GetOrAddUnusableSpace(this);
	
	public GameObject cachedRoomFloor = null;
	public MeshFilter cachedMeshFilter = null;
	
	AreaMesh _floorAreaMesh;
	AreaMesh _ceilingAreaMesh;
	
	public AreaMesh floorAreaMesh {
		// Created on first use and cached. The AreaMesh component sits on the room's own
		// GameObject.
		get => _floorAreaMesh ?? (_floorAreaMesh =
			       AreaMesh.AddOrGet(gameObject)
				       .SetDependency(new FloorAreaMesh{room = this})
				       .SetSceneElement(SceneTrackers.GetRoom(this)));
	}
	
	/// <summary>
	/// Reading this may create the ceiling object. It stays null for exterior rooms, because
	/// CreateCeilingObject builds ceilings only for interior ones.
	/// </summary>
	public AreaMesh ceilingAreamesh {
		get {
			if (_ceilingAreaMesh == null) {
				CreateCeilingObject();
				if (ceilingObj != null) {
					var mesh = AreaMesh.AddOrGet( ceilingObj );
					if (mesh != null) {
						_ceilingAreaMesh = mesh.SetDependency(new CeilingAreaMesh{room = this});
					}
				}
			}
			return _ceilingAreaMesh;
		}
	}

	public RoomType roomType;

	// Child objects for the floor and ceiling
	public GameObject floorObj;
	public GameObject ceilingObj;
	public GameObject roofObj;
	public Mesh cachedMesh;

	// Floor and ceiling materials
	public MaterialReference[] materialRefs;

	// Range of WallVecs comprising this room
	public WallVec _firstWallVec;

	/// <summary>
	/// Setting this also refreshes the cached firstSide, and null clears it.
	/// </summary>
	public WallVec firstWallVec
	{
		get => _firstWallVec;
		set
		{
			_firstWallVec = value;
			if (_firstWallVec == null)
			{
				firstSide = null;
				return;
			}

			firstSide = _firstWallVec.wallSide;
		}
	}

	// Calculated usually from first sequence element
	public WallSide firstSide; // Cached value

	public Color roomColor = Color.white;
	public Color voidRoomColor = Color.white;

	public float area = 0; // Area of polygon; +ve for interior rooms, -ve for exterior ones
	public float netArea; // After removing openings etc
	
	// Amount by which the floor has been raised or lowered
	// Accumulated by stairs, or by manually dragging the floor in walkthrough
	float _floorHeightOffset = 0;

	LabelMoveWidget labelMoveWidget;

	// Constructor/Destructor

	ArchRoom()
	{
		storey = null;
		nextRoom = null;
		prevRoom = null;
		parentRoom = null;
		firstChild = null;
		lastChild = null;
		nextChild = null;
		prevChild = null;
		flags = 0;
		Utils.InitMinMax(out roughMin, out roughMax);
		ceilingObj = null;
		roofObj = null;
		_firstWallVec = null;
		firstSide = null;
		isInterior = false;
		isUnclosed = false;
		isToggleRoomName = true; // The default is to display the room name in 2D
		isToggleDimension = true; // The default is to display the room dimension in 2D
		isMeasurementManuallyEdited = false;
		hasUserPositionedLabel = false;
		roomLabelPlacement = Vector2.zero;
		roomLabelAngle = 0;
		roomLabelScale = 1;
		area = 0;
		floorHoles = new List<DownStairHoles>();
		roomColor = Color.white;
	}
	
	/// <summary>
	/// Registers with SceneTrackers on creation, so Rename and DestroyRoom later find the entry.
	/// </summary>
	private void Awake()
	{
		SceneTrackers.CreateRoom(this);
	}
	
	private void OnEnable()
	{
		LabelMoveWidget.OnCreate();
		LabelResizeWidget.OnCreate();
		LabelRotateWidget.OnCreate();
	}

	/// <summary>
	/// Unlinks from the storey lists and the tree and clears camera references, so nothing keeps
	/// pointing at a destroyed room.
	/// </summary>
	void OnDestroy()
	{
		LabelMoveWidget.OnDestroy();
		LabelResizeWidget.OnDestroy();
		LabelRotateWidget.OnDestroy();
		SceneTrackers.DestroyRoom(this);
		MainSystem.areaGroups.RemoveUnusableSpace(this);
		RemoveFromList();
	}

	// Ensure we're on a storeys room list. Environment calls this
	public void InitNewRoom(Storey _storey)
	{
		// Allocates the floor and ceiling slots. This must run before GetMaterialRef is used,
		// including by UpdateMaterialsFromRoomType below.
		materialRefs = MaterialReference.CreateArray((int) MaterialIndex.Count);

		if (_storey != null) {
			AddToList(_storey);
		}

		UpdateMaterialsFromRoomType();
	}

	// Room name
	
	public string roomName {
		// Setting the name refreshes the toolbar and the scene tracker. UpdateName and InheritFrom
		// write name directly, which skips these refreshes.
		get => name;
		set
		{
			name = value;
			Toolbar.NeedRoomUpdate();
			SceneTrackers.Rename(this);
		}
	}
	
	public string loweredRoomName => roomName.ToLower();

	// Functions for manipulating room name

	public bool SetRoomName(string _name, bool undoable = true, bool applyRoomTypePreferences = true)
	{
		// Returns false with no undo entry when nothing changes, so callers such as
		// ChangeDuplicateRoomNames can count real renames.
		if (roomName == _name)
		{
			return false;
		}

		// The undo snapshot is taken only while the object lacks AddedToUndo, so repeated edits in
		// one action add a single entry.
		if (undoable && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.ChangeRoomName, gameObject);
		}

		roomName = _name;
		Refresh2D();
		if (applyRoomTypePreferences)
		{
			ApplyRoomTypePreferences();
		}
		return true;
	}

	public void Refresh2D()
	{
		// Only the first label is refreshed, and only in 2D mode.
		if (labels.Count > 0 && CameraController.self.is2DMode)
		{
			labels[0].roomLabel.Refresh();
		}
	}

	// Lists of WallVecs, walls and interior rooms

	// list of holes related to downstairs room
	public List<DownStairHoles> floorHoles { get; private set; }

	// Linked lists of rooms, with one list per Storey

	// my Storey
	public Storey storey { get; private set; }

	public ArchRoom nextRoom { get; private set; }
	public ArchRoom prevRoom { get; private set; }

	// Parent/child tree - only one tree, eg only top level rooms for a storey/floor
	// The tree holds interior rooms that are "islands": surrounded by another interior room

	public ArchRoom parentRoom { get; private set; }
	public ArchRoom firstChild { get; private set; }
	public ArchRoom lastChild { get; private set; }
	public ArchRoom nextChild { get; private set; }
	public ArchRoom prevChild { get; private set; }

	// Height of input floor area in the 2d editing mode
	// this is the amount by which the floor has been raised or lowered

	public float floorHeightOffset
	{
		// Changes smaller than eps (0.001) are ignored, so float drift does not trigger wall and
		// geometry rebuilds.
		get => _floorHeightOffset;
		set
		{
			if (Utils.AlmostEqual(value, _floorHeightOffset, eps))
			{
				return;
			}

			// Contents move by the difference, not the new value. Raising the offset from 0.2 to
			// 0.5 moves objects up by 0.3.
			var diff = value - _floorHeightOffset;
			_floorHeightOffset = value;

			// an exterior room doesnot change height
			// its offset remains 0
			if (!isInterior)
			{
				return;
			}

			// Update the wall heights - by side, because interior/exterior walls may have different heights
			WallSide side = null;
			while ((side = ForEachWallSide(side)) != null)
			{
				side.wall.NeedUpdate();
				var wallVec = side.GetWallVec();
				wallVec?.NeedSkirting(false);
			}

			RequestGeometryUpdate();

			var offset = new Vector3(0, diff, 0);
			// Ceiling-mounted objects are left in place (see OffsetObjectsInRoom).
			OffsetObjectsInRoom(offset);
			// Keeps the selection marker on the moved floor.
			if (gameObject == CameraController.self.selectedObj && CameraController.self.markerWidget.activeSelf)
			{
				CameraController.self.markerWidget.transform.localPosition += offset;
			}

			// Update our inherited & hole parameters from the room below
			UpdateHolesFromBelow();
		}
	}
	
	/// <summary>
	/// Filled in by CreateGeometry from GetRoomDimension. Stays 0 until the geometry has been built
	/// once.
	/// </summary>
	public float metricWidth => _metricWidth;
	public float metricHeight => _metricHeight;
	
	float _metricWidth;
	float _metricHeight;

	/// <summary>
	/// A world-space 2D outline without openings, computed once. CreateGeometry resets it to null,
	/// so the next read rebuilds it.
	/// </summary>
	public Vector2[] cachedOutline
	{
		get
		{
			if (_cachedOutline == null)
			{
				var points = Utils.ToWorldNonAlloc(GetOutline(OutlineType.IgnoreOpenings).ToArray(), transform);
				_cachedOutline = Utils.To2D(points);
			}

			return _cachedOutline;
		}
	}

	Vector2[] _cachedOutline;
	public List<LinkedList<PolygonPt>> cachedPolygon { get; private set; }

	public float[] photoAspectRatios; // Optional aspect ratios of nested photo frames - used by SetNeedToMoveNestedFrames()

	[HideInInspector] public ArchRoom copiedFrom; // Used by CopyObjectsFrom/CopyObjectsTo

	/// <summary>
	/// Holds the RoomFlags bits used by HasBit, SetBit and the properties below.
	/// </summary>
	int flags;

	public LockMask lockMask;

	// Menu functions

	const float eps = 0.001f;
	
	public bool isMeasurementManuallyEdited = false;
	/// <summary>
	/// Unless the user has edited the measurement, this is recomputed from the room geometry on
	/// every read. Setting either dimension marks it as edited and rewrites the other unit, so
	/// metric and imperial stay in step.
	/// </summary>
	public ImperialDimension imperialDimension
	{
		get
		{
			if (!isMeasurementManuallyEdited || _imperialDimension == null)
			{
				ImperialDimension imperial = new ImperialDimension();
				GetRoomDimension(out float width, out float height);

				MeasurementConversionUtils.MeterToFeetInches(width, out imperial.w_feet, out imperial.w_inches);
				MeasurementConversionUtils.MeterToFeetInches(height, out imperial.h_feet, out imperial.h_inches);

				imperial.Validate();
				_imperialDimension = imperial;
			}
			else
			{
				_imperialDimension.Validate();
			}
			return _imperialDimension;
		}
		set
		{
			isMeasurementManuallyEdited = true;
			_imperialDimension = value;
			var width = MeasurementConversionUtils.FeetInchesToMeter(value.w_feet, value.w_inches);
			var height = MeasurementConversionUtils.FeetInchesToMeter(value.h_feet, value.h_inches);
			_metricDimension = new MetricDimension() {width = width, height = height};
		}
	}

	/// <summary>
	/// The dimension is editable
	/// </summary>
	public MetricDimension metricDimension
	{
		// Reuses the existing object and only copies in the cached metricWidth and metricHeight,
		// so it reads 0 before the first geometry build.
		get
		{
			if (!isMeasurementManuallyEdited || _metricDimension == null)
			{
				_metricDimension = _metricDimension ?? new MetricDimension();
				
				if (_metricDimension.width != metricWidth)
				{
					_metricDimension.width = metricWidth;
				}

				if (_metricDimension.height != metricHeight)
				{
					_metricDimension.height = metricHeight;
				}
			}
			return _metricDimension;
		}
		set
		{
			isMeasurementManuallyEdited = true;
			_metricDimension = value;
			var imperial = new ImperialDimension();
			MeasurementConversionUtils.MeterToFeetInches(value.width, out imperial.w_feet, out imperial.w_inches);
			MeasurementConversionUtils.MeterToFeetInches(value.height, out imperial.h_feet, out imperial.h_inches);
			_imperialDimension = imperial;
		}
	}
	
	public bool isLabelInsideBuilding;
	public float preferredWallThickness = 0.05f;
	public float preferredWallHeight = 2.4f;
	public List<RoomLabelBase> labels = new List<RoomLabelBase>();
	
	public bool isInterior
	{
		get => HasBit(RoomFlags.IsInterior);
		set => SetBitTo(RoomFlags.IsInterior, value);
	}
	
	public bool isOutdoor
	{
		get => HasBit(RoomFlags.IsOutdoor);
		set => SetBitTo(RoomFlags.IsOutdoor, value);
	}
	
	/// <summary>
	/// An outdoor room is still an interior (closed, positive area) room, flagged outdoor by its
	/// room type.
	/// </summary>
	public bool isIndoor => isInterior && !isOutdoor;
	
	public bool isUnclosed
	{
		 get => HasBit(RoomFlags.IsUnclosed);
		 set => SetBitTo(RoomFlags.IsUnclosed, value);
	}

	public bool isToggleRoomName { get; set; }

	public bool isToggleDimension { get; set;  }

	public bool hasUserPositionedLabel { get; private set; }

	public Vector2 roomLabelPlacement { get; private set; }

	ImperialDimension _imperialDimension;
	MetricDimension _metricDimension;

	/// offset in degrees
	public float roomLabelAngle { get; private set; }

	public float roomLabelScale { get; private set; }

	/// <summary>
	/// Stores the label's current world position and z rotation as this room's placement. A label
	/// belonging to another room is logged and ignored.
	/// </summary>
	public void RecordLabelPlacement(PlaceableRoomLabel label)
	{
		if (label.room3D != this)
		{
			Utils.LogError("RecordLabelPlacement: label doesn't match room");
			return;
		}

		SetLabelPlacement(label, label.parent.position);
		roomLabelAngle = label.parent.localEulerAngles.z;
	}

	/// <summary>
	/// The placement is kept in the virtual storey's local space, so the label follows the storey.
	/// </summary>
	public Vector3 GetLabelPosition(PlaceableRoomLabel label)
	{
		var storeyTrans = label.virtualStorey.transform;
		Vector3 position = roomLabelPlacement;
		position = label.virtualStorey.TransformPoint(position);
		return position;
	}

	/// <summary>
	/// Converts the label's position into storey-local space before storing it.
	/// </summary>
	public void SetLabelPlacement(PlaceableRoomLabel label, Vector2 position, bool undoable = true)
	{
		if (label.room3D != this)
		{
			Utils.LogError("SetLabelPlacement: label doesn't match room");
			return;
		}

		Vector2 local = label.virtualStorey.InverseTransformPoint(label.parent.position);
		SetLabelPlacement(local, undoable);
	}

	/// <summary>
	/// Marks the label as user-positioned. Both the flag and the placement are written to file.
	/// </summary>
	public void SetLabelPlacement(Vector2 position, bool undoable = true)
	{
		if (undoable && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.MoveLabel, gameObject);
		}

		hasUserPositionedLabel = true;
		roomLabelPlacement = position;
		Refresh2D();
	}

	public void SetLabelAngle(float angle, bool undoable = true)
	{
		if (undoable && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.RotateLabel, gameObject);
		}

		roomLabelAngle = angle;
		Refresh2D();
	}
	
	public void SetLabelScale(float scale, bool undoable = true)
	{
		if (undoable && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.ResizeLabel, gameObject);
		}

		roomLabelScale = scale;
		Refresh2D();
	}

	public bool IsLabelSelected(W2DStructure structure = null)
	{
		if (structure != null)
			structure = CameraController.self.w2dStructure;

		for (var i = 0; i < labels.Count; i++)
		{
			var label = labels[i];
			if (label.isVisible && label.entity.cached.selectable != null)
			{
				if (structure != null)
				{
					if (structure.selectedObjects.Contains(label.entity.cached.selectable))
					{
						return true;
					}
				}
				else
				{
					if (label.entity.cached.selectable.select.isSelected)
					{
						return true;
					}	
				}
			}
		}

		return false;
	}
	
	public bool SelectAllLabels(W2DStructure structure)
	{
		structure = CameraController.self.w2dStructure;
		for (var i = 0; i < labels.Count; i++)
		{
			var label = labels[i];
			if (label.isVisible)
			{
				var selectable = label.entity.cached.selectable; 
				if (!structure.selectedObjects.Contains(selectable))
				{
					structure.selectedObjects.Add(selectable);
				}
			}
		}

		return false;
	}

	/// <summary>
	/// The union of the last valid bounds of the visible labels. Returns false, with default
	/// bounds, when no label is visible.
	/// </summary>
	public bool GetLocalLabelBounds(out Bounds bounds)
	{
		bounds = default;
		bool hasBounds = false;
		for (var i = 0; i < labels.Count; i++)
		{
			var label = labels[i];
			if (label.isVisible)
			{
				var localBounds = label.lastValidBounds;
				var trans = label.labelGO.transform;
				var matrixLocalToStorey = label.roomLabel.GetTransform();

				if (!hasBounds)
				{
					bounds = localBounds;
					hasBounds = true;
				}
				else
				{
					bounds.Encapsulate(localBounds);
				}
			}
		}

		if (CameraController.self.showRoomLabelBounds)
		{
			Utils.DebugDrawBounds(bounds, Color.red);
		}

		return hasBounds;
	}

	// Flags

	public bool HasBit(RoomFlags bit)
	{
		return Utils.HasBit(flags, (int) bit);
	}

	public void ClearBit(RoomFlags bit)
	{
		Utils.ClearBits(ref flags, (int) bit);
	}

	public void SetBit(RoomFlags bit)
	{
		Utils.SetBits(ref flags, (int) bit);
	}

	public void SetBitTo(RoomFlags bit, bool on)
	{
		Utils.SetBitsTo(ref flags, (int) bit, on);
	}

	/// <summary>
	/// Returns null instead of throwing for Default (-1), Count, or any index outside the array.
	/// </summary>
	public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
	{
		int i = (int) materialIndex;
		return i < 0 || i >= materialRefs.Length ? null : materialRefs[i];
	}

	/// <summary>
	/// The floor slot always goes to floorObj. Any other slot goes to the ceiling, and only if it
	/// exists, which exterior rooms never have.
	/// </summary>
	public void ApplyMaterial(MaterialIndex index)
	{
		var materialRef = GetMaterialRef(index);
		if (materialRef != null)
		{
			if (index == MaterialIndex.Floor)
			{
				materialRef.ApplyMaterial(floorObj, 0);
			}
			else if (ceilingObj != null)
			{
				materialRef.ApplyMaterial(ceilingObj, 0);
			}
		}
	}

	public void ApplyAllMaterials()
	{
		for (int i = 0; i < (int) MaterialIndex.Count; i++)
		{
			ApplyMaterial((MaterialIndex) i);
		}
	}

	// Copy a material from a room, and apply it to our floor or ceiling;
	// defaults to Floor

	public void CopyMaterialFrom(MaterialIndex toIndex, ArchRoom fromRoom, MaterialIndex fromIndex = MaterialIndex.Default)
	{
		// Copy the material from the other room
		if (fromIndex == MaterialIndex.Default)
		{
			// Default means copy from the same slot, for example Ceiling to Ceiling.
			fromIndex = toIndex;
		}

		var toMaterial = GetMaterialRef(toIndex);
		var fromMaterial = fromRoom.GetMaterialRef(fromIndex);
		// Both indexes must name existing slots. GetMaterialRef returns null for anything else.
		toMaterial.Set(fromMaterial);
		ApplyMaterial(toIndex);
	}

	public void CopyAllMaterialsFrom(ArchRoom fromRoom)
	{
		for (int i = 0; i < materialRefs.Length; i++)
		{
			CopyMaterialFrom((MaterialIndex) i, fromRoom);
		}
	}

	/// <summary>
	/// Only an exact MATERIAL apply type maps to a lock, with the sub object choosing ceiling or
	/// floor. Combined flags such as DOOR | MATERIAL give None.
	/// </summary>
	LockMask GetLockBit(BaseObject subObj, ApplyType applyType)
	{
		var ceiling = subObj as Ceiling;

		if (applyType == ApplyType.MATERIAL)
		{
			return ceiling != null ? LockMask.CeilingMaterial : LockMask.FloorMaterial;
		}

		return LockMask.None;
	}

	public bool HasLockBit(LockMask lockBit)
	{
		// None never counts as locked.
		return lockBit == 0 ? false : (Utils.HasBit((int) lockMask, (int) lockBit));
	}

	public override bool HasLockBit(BaseObject subObj, ApplyType applyType)
	{
		var bit = GetLockBit(subObj, applyType);
		return HasLockBit(bit);
	}

	public void SetLockBit(LockMask lockBit)
	{
		lockMask = (LockMask) Utils.SetBits((int) lockMask, (int) lockBit);
	}

	public override void SetLockBit(BaseObject subObj, ApplyType applyType)
	{
		LockMask bit = GetLockBit(subObj, applyType);
		if (bit != LockMask.None)
		{
			SetLockBit(bit);
		}
	}

	// General functions

	public void AddToList(Storey _storey)
	{
		// Appends at the tail of the storey's room list. Assumes the room is not linked into
		// another storey's list.
		storey = _storey;
		nextRoom = null;
		prevRoom = storey.lastRoom;
		if (storey.lastRoom != null)
		{
			storey.lastRoom.nextRoom = this;
		}
		else
		{
			storey.firstRoom = this;
		}
		storey.lastRoom = this;
	}

	// For existing Storeys that into which this room has moved

	void RemoveFromList()
	{
		// Camera references are cleared even for a room with no storey. The tree is unlinked
		// before the list, while storey is still set, because RemoveFromTree and the sibling
		// lookup need it.
		var camCtrl = CameraController.self;
		camCtrl.ClearRoomReferences(this);

		if (storey != null)
		{
			RemoveFromTree();

			if (storey.firstRoom == this)
			{
				storey.firstRoom = nextRoom;
			}
			else
			{
				prevRoom.nextRoom = nextRoom;
			}

			if (storey.lastRoom == this)
			{
				storey.lastRoom = prevRoom;
			}
			else
			{
				nextRoom.prevRoom = prevRoom;
			}

			nextRoom = prevRoom = null;
			storey = null;
		}
	}

	// Add room to tree as a child of this room

	void AddChildRoom(ArchRoom room)
	{
		// Appends as the last child. The room must already be out of its old sibling list
		// (RemoveFromTree), or its old neighbours keep pointing at it.
		if (room == null)
		{
			return;
		}

		room.parentRoom = this;
		room.nextChild = null;
		room.prevChild = lastChild;

		if (lastChild != null)
		{
			lastChild.nextChild = room;
		}
		else
		{
			firstChild = room;
		}

		lastChild = room;
	}

	// Remove from tree

	void RemoveFromTree()
	{
		// Unlinks from the parent's child list, or from the storey's root list for a root room.
		// Only a linked room, one that is first or has a previous sibling, is touched.
		if (storey != null)
		{
			ArchRoom first;
			ArchRoom last;
			GetFirstAndLastSibling(out first, out last);

			if (first == this || prevChild != null)
			{
				if (first == this)
				{
					first = nextChild;
				}
				else if (prevChild != null)
				{
					prevChild.nextChild = nextChild;
				}

				if (last == this)
				{
					last = prevChild;
				}
				else if (nextChild != null)
				{
					nextChild.prevChild = prevChild;
				}

				SetFirstAndLastSibling(first, last);

				nextChild = prevChild = null;
				parentRoom = null;
			}
		}
	}

	// Get first and last sibling

	void GetFirstAndLastSibling(out ArchRoom first, out ArchRoom last)
	{
		// Root rooms use the storey's root list. With neither parent nor storey, both are null.
		if (parentRoom != null)
		{
			first = parentRoom.firstChild;
			last = parentRoom.lastChild;
		}
		else if (storey != null)
		{
			first = storey.firstRootRoom;
			last = storey.lastRootRoom;
		}
		else
		{
			first = last = null;
		}
	}

	// Set first and last sibling

	void SetFirstAndLastSibling(ArchRoom first, ArchRoom last)
	{
		if (parentRoom != null)
		{
			parentRoom.firstChild = first;
			parentRoom.lastChild = last;
		}
		else if (storey != null)
		{
			storey.firstRootRoom = first;
			storey.lastRootRoom = last;
		}
	}

	// Debugging

	public void Log()
	{
		// Debug dump of the sides, of sides elsewhere that claim this room, and of the WallVec
		// ring. It stops at the first broken link, so a corrupt ring cannot loop forever.
		int numSides = NumSides(false);
		Utils.Log("Room " + name + ": " + numSides + " sides, " + (isInterior ? "interior" : "exterior") +
		          ", " + (IsIsland() ? "ISLAND, " : "") + (isUnclosed ? "unclosed" : "closed") + ", area " + area + ", netArea " + netArea +
		          ", floorOffset " + floorHeightOffset);

		Material material = Utils.GetObjectMaterial(floorObj, false);
		if (material == null || material.mainTexture == null)
		{
			Utils.Log(" Texture null");
		}
		else
		{
			Utils.Log(" Texture " + material.mainTexture.name);
		}

		List<WallSide> sides = new List<WallSide>();

		int i = -1;
		String str;
		WallSide side = null;
		while ((side = ForEachWallSide(side)) != null)
		{
			i++;
			if (side == null)
			{
				Utils.Log(" " + i + ": null");
				break;
			}

			sides.Add(side);
			str = " " + i + ": len " + side.Length().ToString("f1");
			str += ", " + side.description;
			if (side.room != this)
			{
				str += ", BELONGS TO ANOTHER ROOM: " + (side.room != null ? side.room.name : "null");
			}
			
			Utils.Log(str);

			if (side.nextInRoom == null)
			{
				Utils.Log(" BAD LIST: reached null");
				break;
			}

			if (side.nextInRoom.prevInRoom != side)
			{
				Utils.Log(" BAD LIST: next = " + side.nextInRoom.description);
				Utils.Log("   ----->: next.prev = " + (side.nextInRoom.prevInRoom == null ? "null" : side.nextInRoom.prevInRoom.description));
				break;
			}
		}

		// Display sides that should be in this room - used for planning rooms that haven't been created yet
		Wall wall = null;
		while ((wall = CameraController.self.ForEachWall(wall)) != null)
		{
			side = null;
			while ((side = wall.ForEachWallSide(side)) != null)
			{
				if (side.room == this && !sides.Contains(side))
				{
					str = " MISSING: len " + side.Length().ToString("f1");
					str += ", " + side.Name("f3");
					if (side.isCap)
					{
						str += ", cap";
					}

					if (side.IsCurved())
					{
						str += ", curved";
					}

					if (side.discard || side.discardLater)
					{
						str += ", DISCARD";
					}

					Utils.Log(str);
				}
			}
		}

		if (firstWallVec != null)
		{
			Utils.Log(" WallVecs:");
			WallVec wallVec = firstWallVec;
			do
			{
				str = " " + wallVec.Name() + ", room <" + (wallVec.room != null ? wallVec.room.name : "null") + "> <" +
				      (wallVec.room != null ? wallVec.room.roomName : "null") + "> " +
				      (wallVec.room != null ? wallVec.room.area : -1);
				if (wallVec.room != this)
				{
					str += ", BELONGS TO ANOTHER ROOM ";
				}
				Utils.Log(str);
				if (wallVec.nextInRoom == null)
				{
					Utils.Log(" BAD LIST: reached null");
					break;
				}

				if (wallVec.nextInRoom.prevInRoom != wallVec)
				{
					Utils.Log(" BAD LIST: next = " + wallVec.nextInRoom.description);
					Utils.Log("   ----->: next.prev = " + (wallVec.nextInRoom.prevInRoom == null ? "null" : wallVec.nextInRoom.prevInRoom.description));
					break;
				}

				wallVec = wallVec.nextInRoom;
			} while (wallVec != firstWallVec);
		}
	}

	// Debugging: dump all rooms
	
	public static void LogAllRooms(string title="", bool fixRoomPointers = true)
	{
		// Walks the storeys from the highest down. With fixRoomPointers it runs
		// WallJoint.UpdateAll first, so logging can change state.
		Utils.Log("\nAll rooms: " + title);

		if (fixRoomPointers)
		{
			WallJoint.UpdateAll();
		}
		Storey storey = Storey.highest;
		while (storey != null)
		{
			Utils.Log("\n==== Storey: " + storey.name + " ====");
			ArchRoom room = storey.firstRoom;
			while (room != null)
			{
				room.Log();
				room = room.nextRoom;
			}

			LogBriefRoomList("", storey);
			LogRoomTree("", storey);
			storey = storey.nextBelow;
		}
	}

	/// <summary>
	/// A one-line summary listing joint indexes around the room. An x marks a WallVec that belongs
	/// to another room.
	/// </summary>
	public string description
	{
		get
		{
			string str = name.Replace("\n", "\\") + ": "+ (isIndoor ? "indoor" : isOutdoor ? "outdoor" : "exterior") +
			             (IsIsland() ?", island":"")+ ", area " + area.ToString("f2") + ", 0x" + flags.ToString("x") + ":";

			Material material = Utils.GetObjectMaterial(floorObj, false);
			if (material == null || material.mainTexture == null)
			{
				str += " <NoTexture>";
			}
			else
			{
				str += " <" + material.mainTexture.name + ">";
			}


			if (firstWallVec == null)
			{
				str += " no sides";
			}
			else
			{
				WallVec wallVec = firstWallVec;
				do
				{
					WallJoint joint = wallVec.startJoint;
					str += " " + (joint == null ? "?" : joint.index.ToString());
					if (wallVec.room != this)
					{
						str += "x";
					}

					if (wallVec.nextInRoom == null)
					{
						str += ", null; ";
						break;
					}

					if (wallVec.nextInRoom.prevInRoom != wallVec)
					{
						str += ", BAD LIST; ";
						break;
					}

					str += ",";
					wallVec = wallVec.nextInRoom;
				} while (wallVec != firstWallVec);

				str += " " + firstWallVec.Name();
			}

			if (storey == null)
			{
				str += ", NULL STOREY!";
			}

			return str;
		}
	}

	public void LogBriefInfo(string prefix = "")
	{
		Utils.Log(prefix + "Room " + description);
	}

	public static void LogBriefRoomList(string title = "", Storey _storey = null)
	{
		if (_storey == null)
		{
			_storey = CameraController.self.currentStorey;
		}
		Utils.Log("Room list for storey " + _storey.name + ": " + title);
		ArchRoom room = _storey.firstRoom;
		while (room != null)
		{
			room.LogBriefInfo("  ");

			// The first room must be exactly the one with no prev. Comparing the two bools flags a
			// mismatch either way.
			if ((room == _storey.firstRoom) != (room.prevRoom == null))
			{
				Utils.Log("   ERROR: Bad first/prev pointers");
			}

			if ((room == _storey.lastRoom) != (room.nextRoom == null))
			{
				Utils.Log("   ERROR: Bad last/next pointers");
			}

			if (room.nextRoom != null && room.nextRoom.prevRoom != room)
			{
				Utils.Log("   ERROR: Bad nextRoom.prevRoom pointer");
			}

			if (room.prevRoom != null && room.prevRoom.nextRoom != room)
			{
				Utils.Log("   ERROR: Bad prevChild.nextChild pointer");
			}

			room = room.nextRoom;
		}
	}

	public void LogRoomSubTree(string indent = "")
	{
		LogBriefInfo(indent);
		ArchRoom first;
		ArchRoom last;
		GetFirstAndLastSibling(out first, out last);
		if ((this == first) != (prevChild == null))
		{
			Utils.Log(indent + "ERROR: Bad first/prev pointers");
		}

		if ((this == last) != (nextChild == null))
		{
			Utils.Log(indent + "ERROR: Bad last/next pointers");
		}

		if (nextChild != null && nextChild.prevChild != this)
		{
			Utils.Log(indent + "ERROR: Bad nextChild.prevChild pointer");
		}

		if (prevChild != null && prevChild.nextChild != this)
		{
			Utils.Log(indent + "ERROR: Bad prevChild.nextChild pointer");
		}

		indent += "  ";

		ArchRoom child = firstChild;
		while (child != null)
		{
			child.LogRoomSubTree(indent);
			child = child.nextChild;
		}
	}

	public static void LogRoomTree(string title="", Storey _storey = null)
	{
		if (_storey == null)
		{
			_storey = CameraController.self.currentStorey;
		}

		Utils.Log("Room tree for storey " + _storey.name + ": " + title);
		ArchRoom room = _storey.firstRootRoom;
		while (room != null)
		{
			room.LogRoomSubTree("  ");
			room = room.nextChild;
		}
	}

	/// <summary>
	/// A consistency check: returns false as soon as any side's room pointer differs from the room
	/// whose ring lists it.
	/// </summary>
	public static bool RoomsMatchSides()
	{
		ArchRoom room = null;
		while ((room = CameraController.self.ForEachRoom(room, true)) != null)
		{
			WallSide side = null;
			while ((side = room.ForEachWallSide(side)) != null)
			{
				if (side.room != room)
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// The largest room width rounded up, so 4.2 gives 5. Returns 10 when there are no rooms or all
	/// widths are 0.
	/// </summary>
	public static int RoomsMaxDimension()
	{
		float max = 0;
		ArchRoom room = null;
		while ((room = CameraController.self.ForEachRoom(room, true)) != null)
		{
			float width, height;
			room.GetRoomDimension(out width, out height);
			if (width > max)
			{
				max = width;
			}
		}

		if (max <= 0)
		{
			max = 10;
		}

		return (int)Math.Ceiling(max);
	}

	// Meshes

	public int NumSides(bool warn = true)
	{
		// Counts around the ring from firstSide. It also stops at null, so a broken ring returns
		// the count so far instead of looping.
		if (firstSide == null)
		{
			if (warn)
			{
				Utils.LogError("Room has no sides: " + description);
			}

			return 0;
		}

		WallSide side = firstSide;
		int num = 0;
		do
		{
			num++;
			side = side.NextInRoom(false);
		} while (side != firstSide && side != null);

		return num;
	}

	/// <summary>
	/// The highest internal wall height among the sides, or 0 with no sides. CreateFill uses it as
	/// the ceiling height.
	/// </summary>
	public float GetMaxHeight()
	{
		float max = 0;
		WallSide side = null;
		while ((side = ForEachWallSide(side)) != null)
		{
			if (side.wall != null && side.wall.internalHeight > max)
			{
				max = side.wall.internalHeight;
			}
		}

		return max;
	}

	// ForEach... functions

	public WallVec ForEachWallVec(WallVec wallVec, bool includeIslandRooms = false)
	{
		// An iterator: pass null for the first WallVec, then the previous result; null ends it.
		// With includeIslandRooms on an interior room, the rings of child rooms follow this room's
		// ring.
		if (wallVec == null)
		{
			if (includeIslandRooms && firstWallVec.room != this)
				return null;
			return firstWallVec;
		}

		WallVec next = wallVec.nextInRoom;
		// A next whose prev does not point back means a broken ring, so iteration stops.
		if (next != null && next.prevInRoom != wallVec)
		{
			return null;
		}

		ArchRoom room = wallVec.room;
		// Compares against the start of the ring currently being walked, which after a jump is the
		// child room's ring.
		if (room == null || !includeIslandRooms)
		{
			room = this;
		}

		if (next != room.firstWallVec)
		{
			return next;
		}

		// see if there are one or more child/island rooms
		// Concatenate them with this room's list
		if (includeIslandRooms && isInterior && wallVec.room != null)
		{
			// From this room move to its first child; from a child, move to that child's next
			// sibling.
			ArchRoom room2 = wallVec.room == this ? wallVec.room.firstChild : wallVec.room.nextChild;
			// A child whose first WallVec points at another room ends the walk.
			if (room2 != null && room2.firstWallVec != null && room2.firstWallVec.room == room2)
			{
				return room2.firstWallVec;
			}
		}

		// Return just this room
		return null;
	}

	/// <summary>
	/// The same iterator pattern over the WallSide ring. It ends when the walk wraps back to
	/// firstSide.
	/// </summary>
	public WallSide ForEachWallSide(WallSide side)
	{
		if (side == null)
		{
			return firstSide;
		}

		side = side.NextInRoom(false);
		return side == firstSide ? null : side;
	}

	/// <summary>
	/// Iterates the openings of every wall around the room, wall by wall, and updates side to the
	/// side whose wall holds the result. The opening passed in must belong to side.wall, since its
	/// position is looked up there.
	/// </summary>
	public Opening ForEachOpening(Opening opening, ref WallSide side)
	{
		for (;;)
		{
			if (opening != null)
			{
				int i = side.wall.openings.IndexOf(opening);
				i++;
				if (i < side.wall.openings.Count)
				{
					opening = side.wall.openings[i];
					break;
				}
			}

			while ((side = ForEachWallSide(side)) != null)
			{
				if (side.wall.openings.Count > 0)
				{
					return side.wall.openings[0];
				}
			}

			return null;
		}

		return opening;
	}

	/// <summary>
	/// For GENERAL and CORNICE it returns the sides' skirtings or cornices, then those of room
	/// objects. For other types except BENCH_TOP it returns the arch, sill or apron of doors
	/// (DOOR_ARCH) or windows. A result can be null for a side without one.
	/// </summary>
	public Skirting ForEachSkirting(Skirting skirt, ProfileType type, ref WallSide side)
	{
		if (type == ProfileType.GENERAL || type == ProfileType.CORNICE)
		{
			// first test for main room skirting sides (e.g. walls openings objects has no skirting)
			if (skirt == null || side != null) {
				
				// find first/next wall side with skirting or cornice
				side = ForEachWallSide(side);
				if (side != null)
				{
					return (type == ProfileType.GENERAL) ? side.skirting : side.cornice;
				}
			}

			// otherwise we should search the skirting within room objects
			ObjectInfo objInfo = skirt.objectInfo;
			while ((objInfo = ForEachObject(objInfo, false)) != null)
			{
				skirt = objInfo.GetSkirting(type == ProfileType.CORNICE);
				if (skirt != null && skirt.objectInfo != null) {
					return skirt;
				}
			}
		}
		else if (type != ProfileType.BENCH_TOP)
		{
			// openings from all the walls in the room
			Opening opening = null;
			if (skirt != null)
			{
				opening = skirt.opening;
			}


			// subsequent window
			while ((opening = ForEachOpening(opening, ref side)) != null)
			{
				// check if reached a window with the correct type
				if (type == ProfileType.DOOR_ARCH)
				{
					if (opening.isDoor)
					{
						break;
					}
				}
				else if (opening.isWindow)
				{
					break;
				}
			}

			if (opening != null)
			{
				// The opening's per-side arrays are indexed by which side of the wall faces this
				// room.
				int sideIndex = side.GetSideIndex();
				if (type == ProfileType.SILL)
				{
					return opening.sill[sideIndex];
				}

				if (type == ProfileType.APRON)
				{
					return opening.apron[sideIndex];
				}

				return opening.arch[sideIndex];
			}
		}

		return null;
	}

	// Room list functions, for a WallSides of a room

	// Add a WallSide to the list for this room

	public void AppendWallSide(WallSide side)
	{
		// The first side starts a ring of one that points at itself. Later sides go through
		// InsertSideToRoom.
		if (firstSide == null)
		{
			if (side.nextInRoom != null || side.prevInRoom != null)
			{
				Utils.LogError("AppendWallSide: no room expected for WallSide " + side.name);
			}
			firstSide = side;
			side.room = this;
			side.nextInRoom = side;
		}
		else
		{
			firstSide.InsertSideToRoom(side);
		}
	}

	// Functions for the room outline

	// Get a list of points
	// - we look at (each wall).nextInRoom.startPt
	public List<Vector3> GetOutline(OutlineType type, ref List<Opening> openings, ref List<WallSide> sides, bool withHeight = false)
	{
		// Points come in ring order, one block per side. When sides is given, it receives the side
		// of every point, so its count equals the outline count.
		List<Vector3> outline = new List<Vector3>();
		List<Vector3> sideOutline;
		int sideNumPts;
		int sideNum = NumSides();
		WallSide side = firstSide;
		for (int i = 0; i < sideNum; i++)
		{
			WallSide nextSide = side.nextInRoom;

			// prefix the joint with its wallside height
			bool withJointHeight = false;
			// Only where the ceiling height steps at a joint, for example from 2.4 to 2.7, does
			// the side add the extra height point.
			if (withHeight && nextSide != null && !Utils.AlmostEqual(side.endCeilingHeight, nextSide.startCeilingHeight, (float) eps))
			{
				withJointHeight = true;
			}
			
			sideOutline = side.GetOutline(type, ref openings, withJointHeight, false, withHeight, false);
			// include bay windows
			sideOutline = MainSystem.bayOutlineInject.IncludeBayOutline(sideOutline, side, withHeight);
			
			outline.AddRange(sideOutline);
			if (sides != null)
			{
				for (int p = 0; p < sideOutline.Count; p++)
				{
					sides.Add(side);
				}
			}

			side = nextSide;
		}

		return outline;
	}

	// Simpler when we don't want a list of openings/sides
	// type: determine whether room outline should be includes or exclude wall openings or bay shapes
	//		IgnoreOpenings will remove all wall openings from the room
	//		IncludeOpenings will keeps all wall openings in the room
	// withHeight: if withHeight is false, ignore the wall heights and set all outline pts to y = 0 - this helps us compare rooms on different storeys
	public List<Vector3> GetOutline(OutlineType type = OutlineType.IgnoreOpenings, bool withHeight = false)
	{
		List<Opening> dummyOpenings = null;
		List<WallSide> dummySides = null;
		return GetOutline(type, ref dummyOpenings, ref dummySides, withHeight);
	}

	/// <summary>
	/// An XZ-only test against the floor mesh, with eps tolerance.
	/// </summary>
	public bool IsPointInFlatMesh(Vector3 pt)
	{
		// 2D hit test - return true iff it's inside of the outline

		Mesh mesh = Utils.GetObjectMesh(floorObj);

		if (Utils.PtInFlatMesh(Utils.To2D(pt), mesh, eps))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Tries the outline centroid first. For non-convex rooms or rooms with children, where it may
	/// fall outside, it checks the floor mesh and falls back to the floor bounds centre, then to a
	/// point in the mesh. y is always the floor bounds centre.
	/// </summary>
	public Vector3 GetPtInRoom()
	{
		Bounds bounds = Utils.GetObjectBounds(floorObj);
		// Try the visual centre of mass
		// The outline includes openings - may or may not matter
		List<Vector3> outline = GetOutline();
		Vector3 pt = Utils.GetCentreOfMass(outline);

		// If pt off centreofmass on non-convex,
		// try the object bbox
		// If that's not in the room either
		// Or the room has islands
		// Try a specific triangle in the mesh
		if (!Utils.IsConvex(outline) || firstChild != null)
		{
			Mesh mesh = Utils.GetObjectMesh(floorObj);
			// The mesh test needs at least one triangle.
			if (mesh != null && mesh.triangles.Length >= 3 && !Utils.PtInFlatMesh(Utils.To2D(pt), mesh, eps))
			{
				if (Utils.PtInFlatMesh(Utils.To2D(bounds.center), mesh, eps))
				{
					return bounds.center;
				}

				pt = Utils.GetPtInFlatMesh(mesh);
			}
		}

		// Offset y
		pt.y = bounds.center.y;

		return pt;
	}

	// Convexity

	public bool IsConvex()
	{
		return Utils.IsConvex(GetOutline());
	}
	
	/// <summary>
	/// check if the given is member of this room
	/// </summary>
	/// <param name="wallVec">test</param>
	/// <returns>true(member) / false(not member) </returns>
	public bool HasWallVec(WallVec wallVec)
	{
		if (wallVec == null)
		{
			return false;
		}

		WallVec child = null;
		while ((child = ForEachWallVec(child)) != null)
		{
			if (child == wallVec)
			{
				return true;
			}
		}
		return false;
	}
	
	public bool HasWallSide(WallSide wallSide)
	{
		if (wallSide == null)
		{
			return false;
		}

		WallSide child = null;
		while ((child = ForEachWallSide(child)) != null)
		{
			if (child == wallSide)
			{
				return true;
			}
		}

		return false;
	}

	// Functions for deleting this room, or add/remove interior rooms from our tree

	// Delete the room's existing geometry
	
	public void DeleteGeometry()
	{
		// Destroys the roof and ceiling objects but only empties the floor's mesh, so floorObj
		// survives for reuse.
		if (roofObj != null)
		{
			Utils.DestroyObject(roofObj, true, true);
			roofObj = null;
		}

		// Delete the room's existing geometry
		if (ceilingObj != null)
		{
			Utils.DestroyObject(ceilingObj, true, true);
			ceilingObj = null;
		}

		Utils.DestroyMeshes(floorObj);
		Utils.SetObjectMesh(floorObj, null);
	}

	// Destroys this room, including any of its child rooms, and their contents - walls, skirtings, objects
	// Does a similar job to Wall.DeleteWall()

	public void DeleteRoom()
	{
		// Unlinks from the storey lists before destroying, so walks over those lists never reach
		// the room.
		RemoveFromList();

        DeleteGeometry();
		Utils.DestroyObject(floorObj);
		transform.SetParent(null);
        Utils.DestroyObject(gameObject);
	}

	// Test to see if the room is valid, ie has anything valid in it

	public static bool IsValid(ArchRoom room)
	{
		// Valid while at least one of its WallVecs still points back to it. A room whose sides
		// have all been taken by other rooms is invalid.
		if (room == null)
		{
			return false;
		}

		WallVec wallVec = null;
		while ((wallVec = room.ForEachWallVec(wallVec)) != null)
		{
			if (wallVec.room == room)
			{
				return true;
			}
		}

		return false;
	}

	// Test to see if the room is valid, when the user has changed sketch geometry
	// Sets a flag and delays until later

	static private List<ArchRoom> pendingGeometry = new List<ArchRoom>();
	static private List<ArchRoom> pendingSkirting = new List<ArchRoom>();
	static private List<ArchRoom> pendingDeletionTest = new List<ArchRoom>();

	/// <summary>
	/// Each pending list is paired with a RoomFlags bit, so a room is queued at most once until the
	/// list is processed.
	/// </summary>
	public void RequestDeletionTest()
	{
		if (!HasBit(RoomFlags.NeedDeletionTest))
		{
			SetBit(RoomFlags.NeedDeletionTest);
			pendingDeletionTest.Add(this);
		}
	}

	/// <summary>
	/// Runs the queued tests once and always empties the queue. On an exception the flags are
	/// cleared so those rooms can be queued again.
	/// </summary>
	public static void PerformAllDeletionTests()
	{
		if (pendingDeletionTest.Count == 0)
		{
			return;
		}

		try
		{
			Utils.LogUpdateOverview("ArchRoom.PerformAllDeletionTests: " + pendingDeletionTest.Count + " rooms");
			for (int i = 0; i < pendingDeletionTest.Count; i++)
			{
				ArchRoom room = pendingDeletionTest[i];
				// Also catches rooms destroyed since queuing, through Unity's overloaded ==.
				if (room == null)
				{
					continue;
				}

				Utils.LogUpdate(" ArchRoom.PerformAllDeletionTests: " + room.description);
				room.ClearBit(RoomFlags.NeedDeletionTest);
				if (!IsValid(room))
				{
					Utils.LogUpdateOverview("  Yes, delete room: " + room.description);
					room.DeleteRoom();
				}
			}

			Utils.LogUpdate(" ArchRoom.PerformAllDeletionTests done");
		}
		catch (Exception e)
		{
			// Clear all flags so we're not left in the wrong state
			Utils.LogError("ArchRoom.PerformAllDeletionTests: " + e);
			for (int i = 0; i < pendingDeletionTest.Count; i++)
			{
				if (pendingDeletionTest[i] != null)
				{
					pendingDeletionTest[i].ClearBit(RoomFlags.NeedDeletionTest);
				}
			}
		}

		pendingDeletionTest.Clear();
	}

	// Update room's name according to the 'interior' setting

	const string ceilingSuffix = "_Ceiling";
	const string roofSuffix = "_Roof";
	public const string exteriorPrefix = "Ext.";

	/// <summary>
	/// Keeps the "Ext." prefix in step with isInterior: "Ext.Room" becomes "Room" when the room
	/// turns interior, and the reverse. Writes name directly, skipping the roomName setter's
	/// refreshes.
	/// </summary>
	public void UpdateName()
	{
		if (isInterior == name.StartsWith(exteriorPrefix))
		{
			if (isInterior)
			{
				name = name.Substring(exteriorPrefix.Length);
			}
			else
			{
				name = exteriorPrefix + name;
			}
		}
	}

	// Geometry update functions

	// Request a skirting udpdate for this room

	public void RequestSkirtingUpdate(bool doSkirting, bool doCornice)
	{
		// NeedSkirting(false) marks skirting and NeedSkirting(true) marks cornice.
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (doSkirting)
				wallVec.NeedSkirting(false);
			if (doCornice)
				wallVec.NeedSkirting(true);
		}
	}

	// See if we've requested that the floor be hidden
	// Typical use: stairs from a bottom room who need a hole in its mesh

	public bool IsFloorHidden()
	{
		return HasBit(RoomFlags.HideFloor);
	}
	
	/// <summary>
	/// The Prev bits hold the state at the last geometry update, so UpdateAllGeometry can refresh
	/// neighbours after a change in either direction.
	/// </summary>
	public bool WasFloorHidden()
	{
		return HasBit(RoomFlags.PrevHideFloor);
	}

	// See if we've requested that the ceiling be hidden
	// Typical use: stairs in a top room who need a hole in its mesh

	public bool IsCeilingHidden()
	{
		return HasBit(RoomFlags.HideCeiling);
	}
	
	public bool WasCeilingHidden()
	{
		return HasBit(RoomFlags.PrevHideCeiling);
	}

	/// <summary>
	/// The cached floor copy is drawn fully transparent. It keeps the room's floor outline mesh
	/// while the real floor is hidden, and IsMeshExisting reads it then.
	/// </summary>
	public void CachedFloor()
	{
		//Set the cached room floor
		if (cachedRoomFloor != null)
		{
			if (cachedRoomFloor.GetComponent<MeshRenderer>() != null)
			{
				var mat = W2DUtils.CreateUnlitTransparentMaterial(Color.clear);
				cachedRoomFloor.GetComponent<Renderer>().material = mat;
			}

			if (cachedMesh != null)
			{
				cachedMeshFilter = cachedRoomFloor.GetComponent<MeshFilter>();
				cachedMeshFilter.mesh = cachedMesh;
			}
		}
	}

	/// <summary>
	/// A no-op when nothing changes. Undo is also recorded while an undo action is open, even with
	/// undoable false. A hidden floor leaves its area groups, and walls and skirting are rebuilt
	/// because they follow the floor.
	/// </summary>
	public void ShowFloor(bool show, bool undoable = true)
	{
		CachedFloor();
		var hide = !show;
		if (hide == IsFloorHidden())
		{
			return;
		}

		if ((undoable || UndoAction.isOpen) && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.ChangeRoom, gameObject);
		}

		SetBitTo(RoomFlags.HideFloor, hide);
		
		if (hide)
		{
			floorAreaMesh.DeactivateGroup();
		}
		else
		{
			floorAreaMesh.ReactivateGroups();
		}

		if (undoable)
		{
			MainSystem.recentUpdatedArea.TryAddRoom(this);
		}
		
		RequestGeometryUpdate();
		RequestSkirtingUpdate(true, false);

		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			wallVec.wall.NeedUpdate();
		}
	}

	/// <summary>
	/// Works like ShowFloor, but only cornices are re-requested.
	/// </summary>
	public void ShowCeiling(bool show, bool undoable = true)
	{
		var hide = !show;
		if (hide == IsCeilingHidden())
		{
			return;
		}

		if ((undoable || UndoAction.isOpen) && !HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.ChangeRoom, gameObject);
		}

		SetBitTo(RoomFlags.HideCeiling, hide);
		RequestGeometryUpdate();
		RequestSkirtingUpdate(false, true);

		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			wallVec.wall.NeedUpdate();
		}
	}

	// Determine whether an interior room is really a child ("island") room

	public bool IsIsland()
	{
		return GetParentInteriorRoom() != null;
	}
	
	/// <summary>
	/// For an interior room this is the grandparent, because its parent is the exterior room whose
	/// tree holds it. For an exterior room it is the interior room that encloses it. Null means not
	/// an island.
	/// </summary>
	public ArchRoom GetParentInteriorRoom()
	{
		ArchRoom room = this;
		if (isInterior)
		{
			room = parentRoom;
			if (room == null)
			{
				return null;
			}
		}

		return room.parentRoom;
	}
	
	Vector2[] roughOutline;
	Vector2 roughMin, roughMax;

	/// <summary>
	/// Rebuilds a quick outline from joint points plus curve points, giving the signed area,
	/// bounding box and interior flag.
	/// </summary>
	public void UpdateRoughOutline()
	{
		List<Vector3> points = new List<Vector3>();
		var wallVec = firstWallVec;
		while (wallVec != null)
		{
			if (wallVec.startJoint != null)
			{
				points.Add(wallVec.startPt);
			}
			
			if (wallVec.IsCurved() && wallVec.endJoint != null)
			{
				wallVec.curve.GetOutline(points);
			}

			WallVec nextVec = wallVec.nextInRoom;
			if (nextVec == null || nextVec.prevInRoom != wallVec)
			{
				break;
			}

			wallVec = nextVec;
			if (wallVec == firstWallVec)
			{
				break;
			}
		}

		// Build the list of polygon points, and work out the area
		roughOutline = new Vector2[points.Count];
		for (int i = 0; i < points.Count; i++)
		{
			roughOutline[i] = Utils.To2D(points[i]);
		}

		Utils.GetBBox(out roughMin, out roughMax, roughOutline);
		area = Utils.GetSignedArea(roughOutline);

		bool wasInterior = isInterior;
		// Are we complete, and go round clockwise ?
		isInterior = false;
		// Interior needs the walk to have closed back on firstWallVec and a signed area above eps.
		// An open ring, or one with zero or negative area, counts as exterior.
		if (wallVec == firstWallVec && area > eps)
		{
			isInterior = true;
		}

		UpdateName();

		// update each wallVec's room type when we've toggled indoors/outdoor
		if (isInterior != wasInterior)
		{
			// Materials depend on interior or exterior, so they are refreshed only when that
			// flips.
			wallVec = firstWallVec;
			while (wallVec != null)
			{
				wallVec.UpdateMaterialsFromRoomType();

				WallVec nextVec = wallVec.nextInRoom;
				if (nextVec == null || nextVec.prevInRoom != wallVec)
				{
					break;
				}

				wallVec = nextVec;
				if (wallVec == firstWallVec)
				{
					break;
				}
			}
		}
	}

	// Updates the tree structure that identifies "islands" - child rooms surrounded by another interior room

	public static void UpdateRoomTree(Storey _storey)
	{
		// Steps: every room becomes a root in list order; with one exterior room, everything else
		// becomes its child; otherwise each exterior room flood-fills the interior rooms across
		// its walls; then smaller exterior rooms are placed under an interior child of a larger
		// one whose outline contains them; finally materials are refreshed.
		if (_storey == null)
		{
			return;
		}

		// Collect a list of exterior rooms
		List<ArchRoom> roomList = new List<ArchRoom>();

		// Remove all room from the tree, and set them all to be root rooms
		// We'll re-add islands to the tree a little later
		_storey.firstRootRoom = _storey.firstRoom;
		_storey.lastRootRoom = _storey.lastRoom;
		ArchRoom room = _storey.firstRoom;
		ArchRoom prevRoom2 = null;
		while (room != null)
		{
			if (!room.isInterior)
			{
				roomList.Add(room);
			}

			// Done marks rooms already placed, so the flood fill visits each only once.
			room.ClearBit(RoomFlags.Done);
			room.parentRoom = null;
			room.firstChild = null;
			room.lastChild = null;
			room.nextChild = null;
			room.prevChild = null;
			if (prevRoom2 != null)
			{
				prevRoom2.nextChild = room;
				room.prevChild = prevRoom2;
			}

			prevRoom2 = room;

			room = room.nextRoom;
		}

		// Test for trivial cases
		if (roomList.Count == 1)
		{
			// We only need to test if all other interior rooms belong to the exterior room
			// Actually, we could loop through all rooms, test if interior, and make first child if so
			ArchRoom parentRoom = roomList[0];
			room = _storey.firstRoom;
			while (room != null)
			{
				if (room != parentRoom)
				{
					room.RemoveFromTree();
					parentRoom.AddChildRoom(room);
				}

				room = room.nextRoom;
			}

			return;
		}

		// For each exterior room:
		// follow borderline to go right round
		// any interior rooms found on the right-hand side go into this tree

		List<ArchRoom> stack = new List<ArchRoom>();
		for (int i = 0; i < roomList.Count; i++)
		{
			ArchRoom parentRoom = roomList[i];
			stack.Clear();
			stack.Add(parentRoom);
			parentRoom.SetBit(RoomFlags.Done);
			for (int j = 0; j < stack.Count; j++)
			{
				// Check unvisited interior rooms attached to this room
				room = stack[j];
				WallVec wallVec = null;
				while ((wallVec = room.ForEachWallVec(wallVec)) != null)
				{
					// The room on the far side of this wall. If interior, it joins this exterior
					// room's group.
					WallVec otherWay = wallVec.otherWay;
					ArchRoom childRoom = otherWay.room;
					if (otherWay.isInterior && childRoom != null && !childRoom.HasBit(RoomFlags.Done))
					{
						childRoom.RemoveFromTree();
						parentRoom.AddChildRoom(childRoom);
						stack.Add(childRoom);
						childRoom.SetBit(RoomFlags.Done);
					}
				}
			}
		}

		// Merge interior rooms into their island rooms
		roomList.Sort(delegate (ArchRoom A, ArchRoom B)
		{
			return A.area.CompareTo(B.area);
		});

		// After the ascending sort the most negative, so largest, exterior room comes first. Each
		// room looks only at earlier, larger ones for a parent.
		for (int i = 1; i < roomList.Count; i++)
		{
			ArchRoom childRoom = roomList[i];
			for (int j = i - 1; j >= 0; j--)
			{
				ArchRoom parentRoom = roomList[j];
				if (Utils.BBoxContains(parentRoom.roughMin, parentRoom.roughMax, childRoom.roughMin, childRoom.roughMax))
				{
					// A child larger than the island is skipped: child area -30 against island
					// area 20 gives 30 > 20, so it is rejected.
					ArchRoom existingIsland = parentRoom.firstChild;
					while (existingIsland != null)
					{
						// All this are sufficient to establish the parent-child relation,
						// but not enough to test for overlaps
						if (!(-childRoom.area > existingIsland.area)
							&& Utils.BBoxContains(existingIsland.roughMin, existingIsland.roughMax, childRoom.roughMin, childRoom.roughMax)
							&& Utils.PtInPolygon(Utils.To2D(childRoom.firstWallVec.startPt), existingIsland.roughOutline, 0f) != InOutEnum.OUT)
						{
							childRoom.RemoveFromTree();
							existingIsland.AddChildRoom(childRoom);
							break;
						}

						existingIsland = existingIsland.nextChild;
					}

					// If matched - we're done
					if (existingIsland != null)
					{
						break;
					}
				}
			}
		}

		// Set material references - right wall and left wall both set it, so we may as well set it again
		room = _storey.firstRoom;
		while (room != null)
		{
			WallVec wallVec = null;
			while ((wallVec = room.ForEachWallVec(wallVec)) != null)
			{
				wallVec.UpdateMaterialsFromRoomType();
			}

			room = room.nextRoom;
		}
	}

	// Create the room object
	// There can only be one object child for any given ArchRoom, namely 'this'

	public void CreateGeometry(bool deleteIfNoWallVecs = true)
	{
		// Always rebuilds the floor fill, which also settles area and isInterior, then builds the
		// ceiling, lights and skirting for interior rooms. By default a room with no wall is
		// deleted, and fewer than two sides builds nothing.
		ClearBit(RoomFlags.NeedGeometry);

		if (firstWallVec == null || firstWallVec.wall == null)
		{
			if (deleteIfNoWallVecs)
			{
				DeleteRoom();			
			}
			return;
		}

		// Recovers firstSide from the first WallVec that has one.
		if (firstSide == null || firstSide.wall == null)
		{
			WallVec wallVec = null;
			while ((wallVec = ForEachWallVec(wallVec)) != null)
			{
				if (wallVec.wallSide != null)
				{
					firstSide = wallVec.wallSide;
					break;
				}
			}

			if (firstSide == null)
			{
				return;
			}
		}
		
		if (NumSides() <= 1)
		{
			return;
		}

		ReadIFC readIFC = ReadIFC.self;
		
		floorHoles.Clear();
		
		// Create new geometry that'll be used for the floor, even if exterior
		CreateFill(readIFC, false);

		// CreateFill(false) has just set isInterior from the signed area, so this check must come
		// after it.
		if (!isInterior)
		{
			DeleteGeometry();
			return;
		}

		CreateFill(readIFC, true);
		CreateLights(readIFC);

		// Use the first side's skirting/cornice preferences for all sides, except if "Unclosed"
		if (!isUnclosed)
		{
			// Starts after firstSide, which is the source every other side inherits from.
			WallSide side = firstSide;
			while ((side = ForEachWallSide(side)) != null)
			{
				if (side.skirting != null)
				{
					side.skirting.InheritFrom(firstSide.skirting, true);
				}

				if (side.cornice != null)
				{
					side.cornice.InheritFrom(firstSide.cornice, true);
				}
			}
		}

		// Caches the dimensions behind metricWidth and metricHeight.
		GetRoomDimension(out _metricWidth, out _metricHeight);


		_cachedOutline = null;
		CameraController.self.InformFor2DRefresh(floorObj);
		CameraController.self.InformFor2DRefresh(gameObject);
		CameraController.self.InformNewRoom(this);
	}

	// Request an update to a room (rather than doing it instantly)

	public void RequestGeometryUpdate()
	{
		if (!HasBit(RoomFlags.NeedGeometry))
		{
			SetBit(RoomFlags.NeedGeometry);
			pendingGeometry.Add(this);
		}
	}

	/// <summary>
	/// The first pass runs backwards, queuing interior rooms on the storeys below or above whose
	/// holes depend on a changed floor or ceiling. Appended rooms sit past the loop's start, so it
	/// does not revisit them. The second pass then builds everything, appended rooms included.
	/// </summary>
	public static void UpdateAllGeometry()
	{
		if (pendingGeometry.Count == 0)
		{
			return;
		}

		try
		{
			for (int i = pendingGeometry.Count - 1; i >= 0; i--)
			{
				var room = pendingGeometry[i];
				if (room == null)
				{
					continue;
				}

				// The Prev bit catches a floor that has just been shown again, whose hole below
				// must close.
				if (room.IsFloorHidden() || room.WasFloorHidden())
				{
					Storey storeyBelow = room.storey?.nextBelow;
					if (storeyBelow != null)
					{
						// request storey update for all interior rooms	
						ArchRoom roomBelow = null;
						while ((roomBelow = storeyBelow.ForEachInteriorRoom(roomBelow)) != null)
						{
							if (!roomBelow.HasBit(RoomFlags.NeedGeometry)) {
								roomBelow.RequestGeometryUpdate();
							}
						}

						for (Wall wall = storeyBelow.firstWall; wall != null; wall = wall.nextWall)
						{
							// Walls below that have a ceiling strip depend on this floor too.
							if (!wall.HasBit(WallFlags.NeedMesh) && wall.HasCeilingStrip())
							{
								wall.NeedUpdate();
							}
						}
					}

					// update prev hide floor setting
					room.SetBitTo(RoomFlags.PrevHideFloor, room.IsFloorHidden());
				}

				if (room.IsCeilingHidden() || room.WasCeilingHidden())
				{
					Storey storeyAbove = room.storey?.nextAbove;
					if (storeyAbove != null)
					{
						ArchRoom roomAbove = null;
						while ((roomAbove = storeyAbove.ForEachInteriorRoom(roomAbove)) != null)
						{
							if (!roomAbove.HasBit(RoomFlags.NeedGeometry)) {
								roomAbove.RequestGeometryUpdate();
							}
						}
					}

					room.SetBitTo(RoomFlags.PrevHideCeiling, room.IsCeilingHidden());
				}
			}


			Utils.LogUpdateOverview("ArchRoom.UpdateAllGeometry: " + pendingGeometry.Count + " rooms");

			for (int i = 0; i < pendingGeometry.Count; i++)
			{
				ArchRoom room = pendingGeometry[i];
				if (room == null)
				{
					continue;
				}

				room.ClearBit(RoomFlags.NeedGeometry);
				if (room.storey == null)
				{
					continue;
				}

				Utils.LogUpdate(" ArchRoom.UpdateAllGeometry: update " + room.description);
				room.CreateGeometry();
			}

			Utils.LogUpdate(" ArchRoom.UpdateAllGeometry done");
		}
		catch (Exception e)
		{
			// Clear all flags so we're not left in the wrong state
			Utils.LogError("ArchRoom.UpdateAllGeometry: " + e);
			for (int i = 0; i < pendingGeometry.Count; i++)
			{
				if (pendingGeometry[i] != null)
				{
					pendingGeometry[i].ClearBit(RoomFlags.NeedGeometry);
				}
			}
		}

		pendingGeometry.Clear();

		// Duplicate renaming runs here, after all geometry, when CheckDuplicateRoomNames has asked
		// for it.
		if (checkDuplicateRoomNames)
		{
			ChangeDuplicateRoomNames();
		}
	}

	// Create a ceiling object
	
	void CreateCeilingObject()
	{
		// Only interior rooms get a ceiling, and its material is applied straight away.
		if (ceilingObj == null)
		{
			if (isInterior)
			{
				ceilingObj = Multiplayer.Instantiate(ReadIFC.self.ceilingPrefab, name + ceilingSuffix, transform, -1);
				ceilingObj.GetComponent<Ceiling>().room = this;
				ApplyMaterial(MaterialIndex.Ceiling);
			}
		}
	}

	// Create either floor or ceiling object

	void CreateFill(ReadIFC readIFC, bool doCeiling)
	{
		// Create a gameObject with collider and a mesh
		// Modifies room in various ways
		//
		// The Mesh constructor wants us to specify the points in a specific order.  Our points are arranged as follows,
		// going clockwise round the room - one side per item in the list:
		//	pt ------- nextPt
		//	|           |
		//	|           |
		//	prev ----- pt
		//
		// If floor (not ceiling), we set one of "points" to have the y value provided rather than 0.
		// This y value comes from the "level" fields of the wall's y-value.  The triangulation we're going to do will
		// give points on a flat plane, taking the y value of the first point it's given.  This is how we get a floor at
		// the right height, despite its points all being planar

		float ceilingHeight = 0;
		
		// The floor is built with a ceiling height of 0. The ceiling uses the tallest wall side.
		if (doCeiling)
		{
			ceilingHeight = GetMaxHeight();
		}
			
		// Heights are included only for the ceiling, so floor points stay at y 0.
		Vector3[] points = GetOutline(OutlineType.IgnoreOpenings, doCeiling).ToArray();
		GameObject obj;
		Mesh mesh;
		int ptIdx;
		int numPts = points.Length;
		bool planarPolygon = true;
		List<LinkedList<PolygonPt>> polygons = new List<LinkedList<PolygonPt>>();

		// Construct list of polygon points
		LinkedList<PolygonPt> outline = new LinkedList<PolygonPt>();
		for (ptIdx = 0; ptIdx < numPts; ptIdx++)
		{
			LinkedListNode<PolygonPt> node = PolygonPt.NewNode(points[ptIdx]);
			outline.AddLast(node);
		}

		polygons.Add(outline);

		// Walkthrough 2DMAP
		if (IsFloorHidden() || !doCeiling)
		{
			// Built from the plain outline before any holes are inserted, so the cached floor
			// keeps the full room shape.
			if (cachedRoomFloor == null)
			{
				cachedRoomFloor = new GameObject("CacheFloor");
				cachedRoomFloor.transform.SetParent(this.transform);
				cachedRoomFloor.gameObject.tag = "FloorMesh";
				cachedRoomFloor.layer = LayerMask.NameToLayer("Architectural");
				cachedRoomFloor.SetActive(true);
				cachedRoomFloor.AddComponent<MeshRenderer>();
			}
						
			cachedMesh = Utils.GetObjectAddMesh(cachedRoomFloor);
			cachedMesh = Utils.CreatePolygons(polygons, true, gameObject, cachedMesh, false, !planarPolygon);
			CachedFloor();
		}

		// Fill in the other floor / ceiling points
		if (!doCeiling)
		{
			// For the floor ceilingHeight is 0, so this flattens the points before measuring the
			// area.
			for (ptIdx = 0; ptIdx < numPts; ptIdx++)
			{
				points[ptIdx].y = ceilingHeight;
			}

			Vector3 areaSum = Utils.GetDirectedArea(points);
			// y of the directed area is the signed XZ area. A 4 m by 3 m room gives 12 when
			// interior.
			area = areaSum.y;
			isInterior = area > 0;
		}

		UpdateName();

		if (!isInterior)
		{
			// Exterior rooms always keep an offset of 0.
			floorHeightOffset = 0;
			return;
		}
		
		if (doCeiling)
		{
			if (ceilingObj == null)
			{
				CreateCeilingObject();
			}
			else
			{
				// Old downlights are removed because CreateLights adds a fresh set on each
				// rebuild.
				Utils.DestroyChildren(ceilingObj, "Downlight");
			}
			obj = ceilingObj;
		}
		else
		{
			obj = floorObj;
		}

		// A hidden floor or ceiling keeps its object but gets an empty mesh. A hidden floor also
		// has netArea 0.
		if ((doCeiling && IsCeilingHidden()) || (!doCeiling && IsFloorHidden()))
		{
			mesh = Utils.GetObjectMesh(obj);
			if (mesh != null)
			{
				mesh.Clear();
				Utils.SetObjectMesh(obj, mesh);
			}

			if (!doCeiling)
			{
				netArea = 0;
			}

			if (doCeiling && roofObj != null)
			{
				obj = roofObj;
				mesh = Utils.GetObjectMesh(obj);
				if (mesh != null)
				{
					mesh.Clear();
					Utils.SetObjectMesh(obj, mesh);
				}
			}
			return;
		}
		
		// Insert hole for any possible (floor/ceiling) rooms above this room
		// do not hide the children room's floor
		ArchRoom childRoom = firstChild;
		while (childRoom != null)
		{
			Vector3[] childPoints = childRoom.GetOutline(OutlineType.IgnoreOpenings, doCeiling).ToArray();
			Utils.InsertHole(polygons, Utils.ToPolygonPtArray(childPoints));
			childRoom = childRoom.nextChild;
		}

		// retrieve floor holes which belong to prev storey.
		// All downstairs rooms in previous (above) storey will have a hole in their meshes
		Storey storeyAbove;
		// The ceiling gets holes where rooms on the storey above hide their floor. The floor gets
		// holes where rooms on the storey below hide their ceiling.
		if (doCeiling)
		{
			storeyAbove = storey.nextAbove;
			if (storeyAbove != null)
			{
				ArchRoom roomAbove = null;
				while ((roomAbove = storeyAbove.ForEachInteriorRoom(roomAbove)) != null)
				{
					if (roomAbove.IsFloorHidden()) // roomAbove needs hole
					{
						// get room's outline above curent storey
						Vector3[] holePoints = roomAbove.GetOutline().ToArray();
						// based on panel out line insert hole into the current outline
						Utils.InsertHole(polygons, Utils.ToPolygonPtArray(holePoints));
					}
				}
			}
		}
		else
		{
			storeyAbove = storey.nextBelow;
			if (storeyAbove != null)
			{
				ArchRoom roomAbove = null;
				while ((roomAbove = storeyAbove.ForEachInteriorRoom(roomAbove)) != null)
				{
					if (roomAbove.IsCeilingHidden())
					{
						Vector3[] holePoints = roomAbove.GetOutline().ToArray();
						Utils.InsertHole(polygons, Utils.ToPolygonPtArray(holePoints));
					}
				}
			}
		}

		// Process up/down stairs
		storeyAbove = storey;
		// Stair holes: the ceiling looks at stairs on this storey, and the floor at stairs on the
		// storey below.
		if (!doCeiling && storeyAbove != null)
		{
			storeyAbove = storeyAbove.nextBelow;
		}

		if (storeyAbove != null)
		{
			Vector3[] stairPoints = null;

			Utils.debugHoleIndex = 0;
			CameraController camCtrl = CameraController.self;
			
			var testedSnapShapes = new List<SnapShape>();


			// there might be two separate stair pieces which makes uop the given stair
			// e.g. a cascaded stair will have at least two stair, 
			ObjectInfo storeyObject = storeyAbove.firstObject;
			// Connected stair pieces share snap shapes. Each connected group is gathered once into
			// testedSnapShapes, so a stair made of several pieces is not cut twice.
			while (storeyObject != null)
			{
				GameObject objInfoGo = storeyObject.gameObject;
				var stair = CameraController.GetStairs(objInfoGo);
				
				if (stair == null)
				{
					// object is not stair
					// continue
					storeyObject = storeyObject.nextInStorey;
					continue;
				}

				// get the snap shape from stair
				var stairSnapShape = stair.GetSnapShape(); 

				// if not null, and not already tested
				// (ceatesnaps):         room--[below-->[stairA, stairB]]
				// hole already created: room--[below-->[asnap --> [stairA, stairB], bsnap]]
				// instead of creating two rooms, we need to get all connected snaps
				if (stairSnapShape != null && !testedSnapShapes.Contains(stairSnapShape))
				{
					// test all stairs from upper or nearby storey
					var startingIndex = testedSnapShapes.Count;
					
					// add all connected shapes to this current snap record list
					stairSnapShape.GetAllConnected(testedSnapShapes);

					// loop on outer snap record for tests
					for (int i = startingIndex; i < testedSnapShapes.Count; i++)
					{
						stair = testedSnapShapes[i].GetStairs();
						if (stair == null)
						{
							continue;
						}

						objInfoGo = stair.gameObject;
				
						stairPoints = storeyAbove.GetCeilingHoleForStairs(objInfoGo, ceilingHeight);
						
						if (stairPoints == null)
						{
							// no mesh generated for stair
							// continue
							continue;
						}
						
						// Up the hole for ceilings
						float[] extraData = null;
						if (doCeiling)
						{
							// Need to query either the main storey height, or the next storey height if rooms are of different heights (multi-storey contstruction)
							// extraData is a generic container for any additional data we need
							// in case of ceiling holes, we're adding additional height to be at its destination storey's floor level
							// this is the process where multiple holes inserted in the same ceiling
							// AND stairs will align their z fighting within its destination storey's floor level
							// even without double precision numbers in GPU
							
							var nextStorey = storeyAbove.nextAbove;
							float holeDepth;
							// With no storey above, the depth is this ceiling height plus the
							// default ceiling-to-floor gap. Otherwise it is the elevation
							// difference plus the upper floor's offset at the hole centre:
							// elevations 0 and 2.7 with an offset of 0.1 give 2.8.
							if (nextStorey == null)
							{
								// get the default height
								holeDepth = ceilingHeight + readIFC.ceilingToFloor;
							}
							else
							{
								// as if its aligned at destination's storey
								holeDepth = nextStorey.GetElevation() - storeyAbove.GetElevation();
								var middlePt = Utils.GetCentre(ref stairPoints);
								holeDepth += nextStorey.FindFloorOffsetAtPoint(middlePt);
							}
							
							extraData = new float[]{holeDepth};
						}

						// holes created
						if (Utils.InsertHole(polygons, Utils.ToPolygonPtArray(stairPoints, extraData)) && !doCeiling)
						{
							// Only floor holes are recorded. A copy of the points keeps the record
							// separate from stairPoints.
							var pointsCopy = new Vector3[stairPoints.Length];
							stairPoints.CopyTo(pointsCopy, 0);
							// create a hole record for downstair later
							var record = new DownStairHoles(objInfoGo.transform, this, pointsCopy, stair);
							stair.ceilingHole = record;
							floorHoles.Add(record);
						}

					} // if list, snap shape

				} // loop testedSnapShapes

				storeyObject = storeyObject.nextInStorey;
			} // loopt obejct infos
		} // storey we're creating from

// ROOF=================================================================
		string objName = name;
		if (doCeiling)
		{
			// Sloped outlines are split into simpler pieces first, because triangulating them
			// whole often fails.
			planarPolygon = Utils.AlmostCoplanar(ref points);
			if (!planarPolygon)
			{
				CleverCeilingSplit(polygons);
			}

			// see if all points are at the same height
			// if so, no need to do any triangulation
			var isCeilingHorizontal = planarPolygon;
			// Horizontal means planar, with every point within eps of the first point's height.
			if (planarPolygon)
			{
				ceilingHeight = points[0].y;
				for (ptIdx = 1; ptIdx < points.Length; ptIdx++)
				{
					if (Utils.AlmostEqual(points[ptIdx].y, ceilingHeight, (float)eps) == false)
					{
						isCeilingHorizontal = false;
						break;
					}
				}
			}
			
			SetBitTo(RoomFlags.IsCeilingHorizontal, isCeilingHorizontal);
			
			objName = objName + ceilingSuffix;
			mesh = Utils.GetObjectMesh(obj);
			mesh = Utils.CreatePolygons(polygons, true, gameObject, mesh, true, !planarPolygon, 0f, true);
			if (mesh != null)
			{
				mesh.name = objName;
				Utils.SetObjectMesh(obj, mesh);
			}

			objName = name + roofSuffix;
			if (roofObj == null)
			{
				roofObj = Multiplayer.Instantiate(readIFC.roofPrefab, objName, transform, -1);
				UpdateAerialOrWalkthroughMode();
			}

			// The roof reuses the ceiling polygons, each point lowered by eps (0.001), so its
			// surface sits just under the ceiling's.
			obj = roofObj;

			// Clear the bottom face of polygons for rendering in the mesh
			for (ptIdx = 0; ptIdx < polygons.Count; ptIdx++)
			{
				LinkedListNode<PolygonPt> node = polygons[ptIdx].First;
				while (node != null)
				{
					Vector3 renderPt = node.Value.pt;
					renderPt.y -= (float)eps;
					node.Value.pt = renderPt;
					node = node.Next;
				}
			}
		}
		else
		{
			ApplyMaterial(MaterialIndex.Floor);
			
			// Apply floor height offset
			var floorPos = floorObj.transform.localPosition;
			floorPos.y = floorHeightOffset;
			// Floor points are flat at 0, so the offset is applied by moving floorObj.
			floorObj.transform.localPosition = floorPos;
		}

		if (!doCeiling)
		{
			// Copied before the floor mesh is triangulated below, with degenerate points removed
			// polygon by polygon.
			cachedPolygon = new List<LinkedList<PolygonPt>>(polygons);

			// Use the same triangulation function as ceilings, but don't assume the polygon is planar
			// so that it keeps the floor points where they are, and doesn't send them into the ceiling
			for (ptIdx = 0; ptIdx < cachedPolygon.Count; ptIdx++)
			{
				List<Vector3> outlinePts = System.Linq.Enumerable.ToList(Utils.ToVecArray(cachedPolygon[ptIdx]));
				Utils.FixDegeneraciesXZ(ref outlinePts);
				cachedPolygon[ptIdx] = Utils.ToPolygonPtLinkedList(outlinePts);
			}
		}

		// Create a new mesh
		// If there are polygon holes, the code will insert extra holes and re-do the triangulation
		mesh = Utils.GetObjectMesh(obj);
		mesh = Utils.CreatePolygons(polygons, true, gameObject, mesh, false, !planarPolygon);
		if (mesh != null)
		{
			mesh.name = objName;
			Utils.SetObjectMesh(obj, mesh);
			if (!doCeiling)
			{
				// netArea is the floor mesh area after holes. area stays the full outline.
				netArea = Utils.GetFlatMeshArea(mesh);
			}
		}

		// Collision test of up-objects with the new mesh!
		if (doCeiling && HasBit(RoomFlags.FixCeilingObjectHeights))
		{
			// Ceiling-mounted objects are snapped to the new ceiling height once, only when the
			// flag requests it.
			ClearBit(RoomFlags.FixCeilingObjectHeights);
			ObjectInfo objInfo = null;
			while ((objInfo = ForEachObject(objInfo, false)) != null)
			{
				if (CameraController.IsOnCeiling(objInfo.gameObject))
				{
					Vector3 pos = objInfo.transform.localPosition;
					float height;
					Vector3 norm;
					if (Utils.PtInMeshXZ(pos, mesh, out height, out norm))
					{
						pos.y = height;
						objInfo.transform.localPosition = pos;
					}
				}
			}
		}
	}

	// Triangulate, and then return outline of any triangles
	// On the outline, also return any wall openings if asked.  We hard-code the wall opening for architectural plans
	// Called with height -1 to get point on floor, or 1 to get points on ceiling

	public List<List<Vector3>> CreateLowCeilingPolygons(float height, bool includeBays = false, bool wantAreaAbove = false, bool outlineOnly = true)
	{
		// Returns the parts of the ceiling below height, or above it with wantAreaAbove, clipped
		// triangle by triangle. Bay outlines can be added, and outlineOnly merges the pieces.
		// Returns null without an interior ceiling mesh.
		if (ceilingObj == null || !isInterior)
		{
			return null;
		}
		
		float maxPlus = height - (float) eps; // max height + eps

		// signLower flips the test: a vertex counts as down when (y - maxPlus) * signLower < 0.
		float signLower = wantAreaAbove ? - 1 : 1;

		List<List<Vector3>> output = new List<List<Vector3>>();
		Mesh mesh = Utils.GetObjectMesh(ceilingObj);
		if (mesh == null)
		{
			return null;
		}

		if (mesh.triangles == null || mesh.triangles.Length == 0)
		{
			return null;
		}

		Vector3[] C_vs = new Vector3[3];
		bool[] C_down = new bool[3];

		for (int i = 0; i < mesh.triangles.Length; i += 3)
		{
			C_vs[0] = mesh.vertices[mesh.triangles[i]];
			C_vs[1] = mesh.vertices[mesh.triangles[i + 1]];
			C_vs[2] = mesh.vertices[mesh.triangles[i + 2]];
			int numDown = 0;
			int firstDownIndex = -1;
			for (int j = 0; j < 3; j++)
			{
				C_down[j] = (C_vs[j].y - maxPlus) * signLower < 0;
				if (C_down[j])
				{
					numDown++;
					if (firstDownIndex < 0)
					{
						firstDownIndex = j;
					}
				}
			}

			if (numDown == 0)
			{
				continue;
			}

			List<Vector3> C_outline = new List<Vector3>();
			// A triangle fully on the wanted side is kept whole. Otherwise each edge where the
			// down flag changes contributes a split point interpolated at height.
			if (numDown == 3)
			{
				C_outline.Add(C_vs[0]);
				C_outline.Add(C_vs[1]);
				C_outline.Add(C_vs[2]);
			}
			else
			{
				Vector3[] C_split = new Vector3[2]; // Up/down split points
				int num = 0;
				for (int j = 0; j < 3; j++)
				{
					int k = (firstDownIndex + j) % 3;
					int kPrev = Utils.DecMod3(k);
					if (C_down[kPrev] != C_down[k])
					{
						float ratio = Utils.Ratio(height, C_vs[kPrev].y, C_vs[k].y);
						C_split[num++] = Utils.Interp(C_vs[kPrev], C_vs[k], ratio);
					}
				}

				int upIdx = firstDownIndex;
				// One vertex down gives a triangle and two give a quad, both in the triangle's
				// original winding order.
				if (numDown == 1)
				{
					C_outline.Add(C_split[0]);
					C_outline.Add(C_vs[upIdx]);
					C_outline.Add(C_split[1]);
				}
				else
				{
					// Offset by one because there are two up points and one down out of three
					int upIdxPlus1 = Utils.IncMod3(upIdx);
					if (!C_down[upIdxPlus1])
					{
						// Swap so that the down point matches the following index
						upIdxPlus1 = upIdx;
						upIdx = Utils.DecMod3(upIdxPlus1);
						Utils.Swap<Vector3>(ref C_split[0], ref C_split[1]);
					}

					C_outline.Add(C_split[0]);
					C_outline.Add(C_vs[upIdx]);
					C_outline.Add(C_vs[upIdxPlus1]);
					C_outline.Add(C_split[1]);
				}
			}

			// Remove overlapping points
			int n = 0;
			// Drops cyclic neighbours that coincide, for example when a vertex lies exactly at
			// height. A piece left with fewer than 3 points is skipped.
			while (n < C_outline.Count)
			{
				int nPlus1 = Utils.IncMod(n, C_outline.Count);
				if (Utils.AlmostEqual(C_outline[n], C_outline[nPlus1], (float)eps))
				{
					C_outline.RemoveAt(n);
				}
				else
				{
					n++;
				}
			}
			if (C_outline.Count < 3)
			{
				continue;
			}

			// for areas above, the processed are points needes to be reversed due to backface culling
			if (wantAreaAbove)
			{
				C_outline.Reverse();
			}
				
			output.Add(C_outline);
		}


		// bay outline
		if (includeBays)
		{
			var walls = GetPerimeterWalls();
			// works for Bays only
			var C_outline = new List<Vector3>();
			foreach (var wall in walls)
			{
				// Bays with a floor and no ceiling whose height is on the wanted side add their
				// inner outline.
				foreach (var wallOpening in wall.openings)
				{
					// process opening if its a bay window
					// skip if the opening is below the given height
					if (!wallOpening.HasBayCeiling && wallOpening.HasBayFloor && !((wallOpening.Height() - maxPlus) * signLower >= 0))
					{
						C_outline = new List<Vector3>();

						var allSubPanels = wallOpening.bay.areaPanel;

						foreach (var subPanel in allSubPanels)
						{
							// add outer edge RIGHT
							C_outline.Add(subPanel.internalSide.startPt);

							// outer edge LEFT
							C_outline.Add(subPanel.internalSide.endPt);
						}
						
						if (wantAreaAbove)
						{
							C_outline.Reverse();
						}
						output.Add(C_outline);
					}
				}
				
			}
		}


		if (outlineOnly)
		{
			// join up the traingles
			output = Triangulator.Untriangulate(output);
		}

		return output;
	}

	
	/// <summary>
	/// Distinct walls, so a wall met twice around the ring counts once.
	/// </summary>
	public IEnumerable<Wall> GetPerimeterWalls()
	{
		var allWallVecs = GetPerimeterWallVec();
		
		var walls = new HashSet<Wall>();
		foreach (var wallVec in allWallVecs)
		{
			walls.Add(wallVec.wall);
		}

		return walls;
	}
	
	/// <summary>
	/// One main side per WallVec, in HashSet order, so the order is not guaranteed.
	/// </summary>
	public IEnumerable<WallSide> GetSurroundingSides()
	{
		var allWallVecs = GetPerimeterWallVec();
		
		var allWallSides = new WallSide[allWallVecs.Count];
		int i = 0;
		foreach (var wallVec in allWallVecs)
		{
			allWallSides[i] = wallVec.GetWallSide(WallVec.WallSideType.Main);
			i++;
		}

		return allWallSides;
	}

	/// <summary>
	/// Stops at a broken link or when the walk wraps to the start, so a damaged ring still ends.
	/// </summary>
	public HashSet<WallVec> GetPerimeterWallVec()
	{
		WallVec wallVec = firstWallVec;

		HashSet<WallVec> allWallVec = new HashSet<WallVec>();
		while (wallVec != null)
		{
			allWallVec.Add(wallVec);
			WallVec nextVec = wallVec.nextInRoom;
			if (nextVec == null || nextVec.prevInRoom != wallVec)
			{
				break;
			}

			wallVec = nextVec;
			if (wallVec == firstWallVec)
			{
				break;
			}
		}

		return allWallVec;
	}

	/// <summary>
	/// The roof casts visible shadows only in walkthrough or VR mode on the top storey; otherwise
	/// it is shadows only. The head capsule ignores ceiling collisions while in aerial mode.
	/// </summary>
	public void UpdateAerialOrWalkthroughMode()
	{
		CameraController camCtrl = CameraController.self;
		if (roofObj != null)
		{
			if ((camCtrl.walkThroughMode || camCtrl.vrMode) && storey.nextAbove == null)
			{
				roofObj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
			}
			else
			{
				roofObj.GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
			}
		}
		
		if (ceilingObj != null)
		{
			Physics.IgnoreCollision(camCtrl.headCapsule.GetComponent<Collider>(), ceilingObj.GetComponent<Collider>(), camCtrl.aerialMode);
		}
	}

	// Try to split up a complicated ceiling polygon into simple ones
	// Faces problems where our triangulation often fails due to weird angles on walls

	void CleverCeilingSplit(List<LinkedList<PolygonPt>> polygons)
	{
		// Three passes. First, cut perpendicular to wall edges wherever another vertex lies within
		// 0.101 along that edge's direction. Second, remove doubled-back points, keeping the lower
		// one. Third, cut each polygon that is still non-planar from its highest point.
		for (int polIdx = 0; polIdx < polygons.Count; polIdx++)
		{
			LinkedList<PolygonPt> polygon = polygons[polIdx];
			if (polygon.Count <= 3)
			{
				continue;
			}

			LinkedListNode<PolygonPt> node = polygon.First;
			LinkedListNode<PolygonPt> pt0 = Utils.GetPrevCyclic(node, polygon);
			do
			{
				LinkedListNode<PolygonPt> pt = pt0;
				pt0 = node;
				node = Utils.GetNextCyclic(pt0, polygon);
				if (Utils.AlmostEqualXZ(pt.Value.pt, pt0.Value.pt))
				{
					continue;
				}

				// Try all diagonals
				// Diagonal to search corners with the same direction
				List<Vector3> dirs = new List<Vector3>();
				List<Vector3> diags = new List<Vector3>();
				Vector3 dir;
				if (!Utils.AlmostEqualXZ(pt.Value.pt, pt0.Value.pt))
				{
					dir = (pt0.Value.pt - pt.Value.pt);
					dir.y = 0;
					dir.Normalize();
					dirs.Add(dir);
					diags.Add(Utils.Clock90(dir));
				}

				if (!Utils.AlmostEqualXZ(pt0.Value.pt, node.Value.pt))
				{
					dir = (node.Value.pt - pt0.Value.pt);
					dir.y = 0;
					dir.Normalize();
					if (dirs.Count == 0 || !Utils.AlmostParallel(dir, dirs[0]))
					{
						dirs.Add(dir);
						diags.Add(Utils.Clock90(dir));
					}
				}

				// We're going to look for other vertexes who have the exact same pitch
				// But also understand that there are exceptions under which we do not want to cut
				// e.g. non-convex conditions or the walkthrough player will walk upto
				for (int dirIdx = 0; dirIdx < diags.Count; dirIdx++)
				{
					// bias shrinks to the best match found so far, so the closest vertex within
					// 0.101 wins. A distance under eps ends the search early.
					const float targetBias = 0.101f;
					float bias = targetBias;
					LinkedListNode<PolygonPt> mate = null;
					for (LinkedListNode<PolygonPt> mateTest = polygon.First; mateTest != null; mateTest = mateTest.Next)
					{
						if (mateTest == pt0 || mateTest == pt || mateTest == node)
						{
							continue;
						}

						LinkedListNode<PolygonPt> mP = Utils.GetNextCyclic(mateTest, polygon);
						if (Utils.AlmostEqualXZ(mP.Value.pt, mateTest.Value.pt))
						{
							continue;
						}

						Vector3 vToPt = mateTest.Value.pt - pt0.Value.pt;
						float diag = Mathf.Abs(Vector3.Dot(vToPt, dirs[dirIdx]));
						if (diag >= bias || !Utils.IsValidDiagonal(polygon, pt0, mateTest))
						{
							continue;
						}

						bias = diag;
						mate = mateTest;
						if (diag < eps)
						{
							break;
						}
					}

					if (mate != null)
					{
						dir = node.Value.pt - pt0.Value.pt;
						dir.y = 0;
						if (Utils.AlmostEqualXZ(node.Value.pt, pt0.Value.pt))
						{
							node = pt0;
						}

						LinkedListNode<PolygonPt> mateNext = null;
						if (node == pt0 || Utils.AlmostParallel(dir, diags[dirIdx]))
						{
							mateNext = Utils.GetNextCyclic(node, polygon);
							if (!Utils.AlmostEqualXZ(node.Value.pt, mateNext.Value.pt))
							{
								mateNext = null;
							}
						}

						LinkedListNode<PolygonPt> mateTest = Utils.GetPrevCyclic(mate, polygon);
						dir = mateTest.Value.pt - mate.Value.pt;
						dir.y = 0;
						if (Utils.AlmostEqualXZ(mateTest.Value.pt, mate.Value.pt))
						{
							mateTest = mate;
						}

						LinkedListNode<PolygonPt> matePrev = null;
						if (mateTest == mate || Utils.AlmostParallel(dir, diags[dirIdx]))
						{
							matePrev = Utils.GetPrevCyclic(mateTest, polygon);
							if (!Utils.AlmostEqualXZ(mateTest.Value.pt, matePrev.Value.pt))
							{
								matePrev = null;
							}
						}

						// Testing the mext and prev edges happens on a straight line
						// instead of creating a diagonal, we'll cut it across from one side to the other
						if (matePrev != null)
						{
							if (mateNext != null)
							{
								Utils.CutAlongDiagonal(polygons, polygon, mateNext, matePrev);
							}
							else
							{
								Utils.CutAlongDiagonal(polygons, polygon, pt0, matePrev);
							}

							if (mateTest != mate)
							{
								Utils.CutAlongDiagonal(polygons, polygon, matePrev, mate);
							}
						}

						if (mateNext != null)
						{
							Utils.CutAlongDiagonal(polygons, polygon, mateNext, mate);
							if (node != pt0)
							{
								Utils.CutAlongDiagonal(polygons, polygon, pt0, mateNext);
							}
						}

						Utils.CutAlongDiagonal(polygons, polygon, pt0, mate);

						// Advance to next bit of original clockwise outline
						node = Utils.GetPrevCyclic(pt0, polygon);
						dir = node.Value.pt - pt0.Value.pt;
						dir.y = 0;
						mateNext = null;
						if (Utils.AlmostParallel(dir, diags[dirIdx]))
						{
							mateNext = Utils.GetPrevCyclic(node, polygon);
							if (!Utils.AlmostEqualXZ(node.Value.pt, mateNext.Value.pt))
							{
								mateNext = null;
							}
						}

						mateTest = Utils.GetNextCyclic(mate, polygon);
						dir = mateTest.Value.pt - mate.Value.pt;
						dir.y = 0;
						matePrev = null;
						if (Utils.AlmostParallel(dir, diags[dirIdx]))
						{
							matePrev = Utils.GetNextCyclic(mateTest, polygon);
							if (!Utils.AlmostEqualXZ(mateTest.Value.pt, matePrev.Value.pt))
							{
								matePrev = null;
							}
						}

						if (mateNext != null)
						{
							Utils.CutAlongDiagonal(polygons, polygon, mateNext, pt0);
							Utils.CutAlongDiagonal(polygons, polygon, mateNext, mate);
						}

						if (matePrev != null)
						{
							Utils.CutAlongDiagonal(polygons, polygon, mate, matePrev);
							if (mateNext != null)
							{
								Utils.CutAlongDiagonal(polygons, polygon, mateNext, matePrev);
							}
							else
							{
								Utils.CutAlongDiagonal(polygons, polygon, pt0, matePrev);
							}
						}

						if (mateNext != null)
						{
							pt0 = mateNext;
						}

						node = Utils.GetNextCyclic(pt0, polygon);
					}
				}
			} while (node != polygon.First);
		}

		// Clean up any cases where two straight lines of a polygon overlap - e.g. a rectangle with the same points, last-to-first and first-to-last
		for (int polIdx = 0; polIdx < polygons.Count; polIdx++)
		{
			LinkedList<PolygonPt> polygon = polygons[polIdx];
			if (polygon.Count <= 3)
			{
				continue;
			}

			LinkedListNode<PolygonPt> node = polygon.First;
			LinkedListNode<PolygonPt> pt0 = Utils.GetPrevCyclic(node, polygon);
			do
			{
				LinkedListNode<PolygonPt> pt = pt0;
				pt0 = node;
				node = Utils.GetNextCyclic(pt0, polygon);

				if (Utils.AlmostEqualXZ(pt0.Value.pt, node.Value.pt))
				{
					// 0 and +1 are the same - remove the higher one
					LinkedListNode<PolygonPt> removeNode = pt0;
					if (pt0.Value.y > node.Value.y)
					{
						removeNode = node;
					}

					pt0 = Utils.GetPrevCyclic(removeNode, polygon);
					node = Utils.GetNextCyclic(removeNode, polygon);
					Utils.CutAlongDiagonal(polygons, polygon, pt0, node);
				}
			} while (node != polygon.First);
		}

		// Get triangulator to work on any remaining non-planar ones - sometimes triangles are so imbalanced that it doesn't work otherwise
		for (int polIdx = 0; polIdx < polygons.Count; polIdx++)
		{
			LinkedList<PolygonPt> polygon = polygons[polIdx];
			if (polygon.Count <= 3)
			{
				continue;
			}

			Vector3[] points = Utils.ToVecArray(polygon);
			if (Utils.AlmostCoplanar(ref points))
			{
				// Planar works OK
				continue;
			}

			// Look for the highest point
			float maxY = float.MinValue;
			LinkedListNode<PolygonPt> topPt = null, node = polygon.First;
			while (node != null)
			{
				if (node.Value.y > maxY)
				{
					maxY = node.Value.y;
					topPt = node;
				}

				node = node.Next;
			}

			if (topPt == null)
			{
				continue;
			}

			// Get all the non-top points, sort them according to the weakest gradient, so that we're using as simple a divide as we can
			LinkedListNode<PolygonPt>[] poly = new LinkedListNode<PolygonPt>[polygon.Count - 1];
			// All points except the top, sorted by squared gradient from the top so the flattest
			// cut is tried first.
			int ptIdx = 0;
			node = polygon.First;
			while (node != null)
			{
				if (node != topPt)
				{
					poly[ptIdx++] = node;
				}

				node = node.Next;
			}

			Vector3 topPtCopy = topPt.Value.pt;
			Array.Sort(poly, delegate(LinkedListNode<PolygonPt> A, LinkedListNode<PolygonPt> B)
			{
				return Utils.SqrGradient(topPtCopy - A.Value.pt).CompareTo(Utils.SqrGradient(topPtCopy - B.Value.pt));
			});

			// Find the first point that we can cut to
			bool anyMatchingPoint = false;
			for (ptIdx = 0; ptIdx < poly.Length; ptIdx++)
			{
				if (Utils.IsValidDiagonal(polygon, topPt, poly[ptIdx]))
				{
					anyMatchingPoint = true;
					break;
				}
			}

			LinkedListNode<PolygonPt> prevPt = Utils.GetPrevCyclic(topPt, polygon);
			LinkedListNode<PolygonPt> nextPt = Utils.GetNextCyclic(topPt, polygon);

			// This stops us from cutting a slope towards a bay where there is a mismatch in the mesh - this leads to triangle errors
			if (anyMatchingPoint)
			{
				// test diagonal for slope line of sight
				Vector3 point1   = poly[ptIdx].Value.pt;
				Vector3 point0Top = prevPt.Value.pt;
				Vector3 point2   = nextPt.Value.pt;
				
				if (Utils.IsectRaysXZ(out var hitPoint, topPtCopy, (point1 - topPtCopy).normalized, point0Top, (point2 - point0Top).normalized))
				{
					float ratioOfPt1 = Utils.RatioXZ(hitPoint, topPtCopy, point1);

					var heightOfHitPoint = Utils.Interp(topPtCopy.y, point1.y, ratioOfPt1);

					// we're only not accept the case if the prev / next edge (top) is higher than then diagonal
					float ratioOfPt2 = Utils.RatioXZ(hitPoint, point0Top, point2);
					var heightOfHitPoint2 = Utils.Interp(point0Top.y, point2.y, ratioOfPt2);
					if (heightOfHitPoint2 > heightOfHitPoint)
					{
						// do not separate as a diagonal
						if(Utils.IsValidDiagonal(polygon, nextPt, prevPt)) { 
							anyMatchingPoint = false;
						}
					}
				}
			}

			// With no valid cut, the top point is cut off between its two neighbours instead.
			if (anyMatchingPoint)
			{
				// Split this polygon into two - then next iteration will solve it
				Utils.CutAlongDiagonal(polygons, polygon, topPt, poly[ptIdx]);
			}
			else
			{
				// Something bad has happened - don't let them stay raised up
				// Perhaps we should flatten it all down - either slightly or all the way
				Utils.CutAlongDiagonal(polygons, polygon, prevPt, nextPt);
			}

			// Re-tests the polygon now at this index after the cut.
			polIdx--;
		}
	}

	/// <summary>
	/// Named from a counter shared on readIFC, so every downlight gets a distinct number. It is
	/// aimed along the mesh normal.
	/// </summary>
	void CreateDownlight(ReadIFC readIFC, Vector3 pt, Vector3 norm)
	{
		string objName = "Downlight " + readIFC.downlightIdx++;
		GameObject obj = readIFC.CreateGameObject(ReadIFC.GeometryType.DOWNLIGHT, objName);
        obj.transform.SetParent(ceilingObj.transform, false);
		obj.transform.localPosition = pt;
		obj.GetComponentInChildren<Light>().intensity = CameraController.self.settings.downlightBrightness.FloatValue;

		// make us of native Unity lookat feature
		obj.transform.LookAt(obj.transform.position + norm);
	}

	// Create lights on the ceiling

	public void CreateLights(ReadIFC readIFC)
	{
		// Places one light per grid cell of about downlightSpacing, keeping only those whose
		// centre lies over the ceiling mesh. A 5.0 m by 3.0 m ceiling with spacing 1.2 gives 4 by
		// 2 cells of 1.25 m by 1.5 m, with the first light 0.625 m and 0.75 m in.
		if (!isInterior)
		{
			return;
		}

		Mesh mesh = Utils.GetObjectMesh(ceilingObj);
		if (mesh == null) {
			return;
		}


		Utils.GetBBox(out var min, out var max, mesh.vertices);
		float xDim = max.x - min.x;
		float zDim = max.z - min.z;
		// The eps keeps an exact multiple, such as 2.4 with spacing 1.2, from losing a cell to
		// rounding.
		int xCount = Mathf.FloorToInt((xDim + eps) / readIFC.downlightSpacing);
		int zCount = Mathf.FloorToInt((zDim + eps) / readIFC.downlightSpacing);
		if (xCount <= 0)
		{
			xCount = 1;
		}

		if (zCount <= 0)
		{
			zCount = 1;
		}

		// in each block we are going to place a downlight
		float xSpacing = xDim / (float) xCount;
		float zSpacing = zDim / (float) zCount;
		float height;
		Vector3 norm;
		Vector3 pt = Vector3.zero;
		int downlightCount = 0;
		for (int z = 0; z < zCount; z++)
		{
			pt.z = min.z + zSpacing / 2 + zSpacing * z;
			for (int x = 0; x < xCount; x++)
			{
				pt.x = min.x + xSpacing / 2 + xSpacing * x;
				// Test for inside mesh
				if (Utils.PtInMeshXZ(pt, mesh, out height, out norm))
				{
					CreateDownlight(readIFC, new Vector3(pt.x, height, pt.z), norm);
					downlightCount++;
				}
			}
		}

		// There may not have been an appropriate location for light bulb based on room's outline
		// in such case, create a light
		if (downlightCount == 0)
		{
			// center of inside of the room without consider openings
			Vector3 posIfMeshUnAvailable = GetPtInRoom();
			
			// Get pt on mesh
			// or fairly in the flat mesh
			if (!Utils.PtInMeshXZ(posIfMeshUnAvailable, mesh, out height, out norm))
			{
				posIfMeshUnAvailable = Utils.GetPtInFlatMesh(mesh, out norm);
				height = posIfMeshUnAvailable.y;
			}

			posIfMeshUnAvailable.y = height;
			CreateDownlight(readIFC, posIfMeshUnAvailable, norm);
		}

		// When ceiling fixtures are off the lights are hidden rather than not created.
		if (!CameraController.self.ShouldShowCeilingFixtures())
		{
			ShowDownlights(false);
		}
	}

	public bool IsSignificant()
	{
		return (area + eps) >= minSignificantRoomArea;
	}


	public void UpdateCeilingVisibility()
	{
		// Only Interiors have ceiling objects
		if (!isInterior)
		{
			return;
		}
		if (ceilingObj == null)
		{
			CreateCeilingObject();
			if (ceilingObj == null)
			{
				return;
			}
		}

		// Only the current storey's ceiling follows the show-ceiling setting. Ceilings on other
		// storeys always render.
		bool show = true;
		if (storey == CameraController.self.currentStorey)
		{
			show = CameraController.self.ShouldShowCeiling();
		}
		ceilingObj.GetComponent<MeshRenderer>().shadowCastingMode = show
			? UnityEngine.Rendering.ShadowCastingMode.On
			: UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
	}

	/// <summary>
	/// An iterator over the storey's objects. Objects on a wall side belong to that side's room.
	/// Loose objects belong if their centre is in the room or they snap to one of its sides.
	/// Objects parented to other objects count only with includeChildObjects.
	/// </summary>
	public ObjectInfo ForEachObject(ObjectInfo objInfo, bool includeChildObjects = false)
	{
		CameraController camCtrl = CameraController.self;
		if (objInfo == null)
		{
			objInfo = storey.firstObject;
		}
		else
		{
			objInfo = objInfo.nextInStorey;
		}

		while (objInfo != null)
		{
			Component parentComp = objInfo.transform.parent;
			WallSide parentSide = parentComp.GetComponent<WallSide>();
			ObjectInfo parentObjInfo = parentComp.GetComponent<ObjectInfo>();

			if (parentSide != null)
			{
				if (parentSide.room == this)
				{
					return objInfo;
				}
			}
			else if (parentObjInfo == null || includeChildObjects)
			{
				if (IsPointInRoom(objInfo.GetCentre()))
				{
					return objInfo;
				}

				if (objInfo.snappedWall != null && objInfo.snappedWall.room == this)
				{
					return objInfo;
				}
			}
			objInfo = objInfo.nextInStorey;
		}

		return null;
	}

	/// <summary>
	/// Ceiling-mounted objects stay put. Columns recompute their height after moving.
	/// </summary>
	public void OffsetObjectsInRoom(Vector3 offset)
	{
		if (isInterior == false)
		{
			return;
		}
		
		ObjectInfo objInfo = null;
		while ((objInfo = ForEachObject(objInfo, false)) != null)
		{
			if (!CameraController.IsOnCeiling(objInfo.gameObject))
			{
				objInfo.transform.localPosition += offset;
				var column = objInfo.GetColumn();
				if (column != null)
				{
					column.RequestUpdateHeight();
				}
			}
		}
	}

	/// <summary>
	/// For each stair hole on the storey below whose centre lies in this room, the room below at
	/// that point is queued for a rebuild.
	/// </summary>
	public void UpdateHolesFromBelow()
	{
		if (isInterior == false || storey == null)
		{
			return;
		}

		Storey below = storey.nextBelow;
		if (below == null)
		{
			return;
		}

		foreach (Transform child in below.transform)
		{
			GameObject obj = child.gameObject;
			Vector3[] hole = below.GetCeilingHoleForStairs(obj, 0);
			if (hole != null)
			{
				Vector3 pt = Utils.GetCentre(ref hole);
				if (IsPointInRoom(pt))
				{
					ArchRoom below2 = below.FindRoom(pt, true, false);
					if (below2 != null)
					{
						below2.RequestGeometryUpdate();
					}
				}
			}
		}
	}

	/// <summary>
	/// Only toggles the light meshes' renderers; the lights themselves are left as they are.
	/// </summary>
	public void ShowDownlights(bool show)
	{
		if (ceilingObj == null)
		{
			return;
		}

		foreach (Transform child in ceilingObj.transform)
		{
			Downlight downlight = child.GetComponent<Downlight>();
			if (downlight != null)
			{
				downlight.ToggleMeshRenderer(show);
			}
		}
	}

	public void TurnOnLight(bool on)
	{
		if (ceilingObj == null)
		{
			return;
		}

		foreach (Transform child in ceilingObj.transform)
		{
			Downlight downlight = child.GetComponent<Downlight>();
			if (downlight != null)
			{
				downlight.TurnOn(on);
			}
		}
	}
	
	/// <summary>
	/// Finds cornices by tag among direct children only.
	/// </summary>
	public void ShowCornices(bool show)
	{
		foreach (Transform child in transform)
		{
			// search all gameObject inside the room's parent tag 'Cornice'
			if (child.CompareTag("Cornice"))
			{
				MeshRenderer renderer = child.GetComponent<MeshRenderer>();
				MeshCollider collider = child.GetComponent<MeshCollider>();
				if (renderer != null)
				{
					renderer.enabled = show;
				}

				if (collider != null)
				{
					collider.enabled = show;
				}
			}
		}
	}
	/// <summary>
	/// Strips the trailing digits, and the spaces before them, only when a space precedes them.
	/// "Bedroom 2" gives "Bedroom", while "Bedroom2" and names of only digits are returned
	/// unchanged.
	/// </summary>
	public string GetBaseName()
	{
		string str = roomName;

		int i = str.Length - 1;
		for (; i > 0; i--)
		{
			char ch = str[i];
			if (!char.IsDigit(ch))
			{
				break;
			}
		}

		// E.g. "Bedroom2" - we want to log for duplicate checking with "Bedroom"
		if (i > 0 && str[i] != ' ')
		{
		}
		else
		{
			// E.g. "Bedroom 2" - we want to log for duplicate checking with "Bedroom " - and note the trailing space
			while (i > 0 && str[i] == ' ')
			{
				i--;
			}

			if (i > 0)
			{
				str = str.Substring(0, i + 1);
			}
		}

		return str;
	}

	static bool checkDuplicateRoomNames = false;

	public static void CheckDuplicateRoomNames()
	{
		checkDuplicateRoomNames = true;
	}

	/// <summary>
	/// Replaces invalid names, then sorts by base name, storey index and full name, and numbers
	/// each run of equal base names. Three Bedrooms become "Bedroom 1", "Bedroom 2", "Bedroom 3",
	/// and a lone "Bedroom 3" goes back to "Bedroom". Room type preferences are not re-applied.
	/// </summary>
	static void ChangeDuplicateRoomNames()
	{
		if (MovingRoom.IsMoving())
		{
			// Don't mess with room names in the middle of dragging a room
			return;
		}

		checkDuplicateRoomNames = false;

		// Get all rooms in order
		List<ArchRoom> roomList = new List<ArchRoom>();
		ArchRoom room = null;

		bool anyChanges = false;

		while ((room = CameraController.self.ForEachRoom(room)) != null)
		{
			if (room.SetRoomName(FixInvalidRoomName(room.roomName), true, false))
			{
				anyChanges = true;
			}

			roomList.Add(room);
		}

		roomList.Sort(delegate(ArchRoom a, ArchRoom b)
		{
			string nameA = a.GetBaseName();
			string nameB = b.GetBaseName();
			int comparisonResult = string.Compare(nameA, nameB, StringComparison.OrdinalIgnoreCase);
			if (comparisonResult != 0)
			{
				return comparisonResult;
			}

			// Order by upper numbers first
			if (a.storey != null && b.storey != null)
			{
				comparisonResult = a.storey.index.CompareTo(b.storey.index);
				if (comparisonResult != 0)
				{
					return comparisonResult;
				}
			}

			return string.Compare(a.roomName, b.roomName, StringComparison.OrdinalIgnoreCase);
		});

		// Rename any which are the same
		// E.g. Room, Room 2, Room 3

		ArchRoom prevRoom = null;
		string prevName = "";
		int roomCount = 1;
		for (int i = 0; i < roomList.Count; i++)
		{
			room = roomList[i];
			string name = room.GetBaseName();
			if (Utils.StrSame(name, prevName))
			{
				if (roomCount == 1)
				{
					// The second room of a run renames the first as number 1.
					string renameTo = prevName + " " + roomCount;
					if (prevRoom.SetRoomName(renameTo, true, false))
					{
						anyChanges = true;
					}
				}

				roomCount++;

				if (room.SetRoomName(name + " " + roomCount, true, false))
				{
					anyChanges = true;
				}
			}
			else
			{
				if (roomCount == 1 && prevRoom != null && prevRoom.SetRoomName(prevName, true, false))
				{
					anyChanges = true;
				}

				roomCount = 1;
			}

			prevRoom = room;
			prevName = name;
		}

		if (roomCount == 1 && prevRoom != null && prevRoom.SetRoomName(prevName, true, false))
		{
			anyChanges = true;
		}

		if (anyChanges)
		{
			Toolbar.roomMenu.OnRoomUpdate(CameraController.self.currentRoom);
		}
	}

	// Test to see whether this room has a door on it

	public bool IsDoorInRoom(Door door)
	{
		// Only counts when side 0 or side 1 of the opening is one of this room's sides.
		int sideNum = NumSides();
		WallSide side = firstSide;
		for (int i = 0; i < sideNum && side != null; side = side.nextInRoom, i++)
		{
			Wall wall = side.wall;
			for (int o = 0; o < wall.openings.Count; o++)
				if (wall.openings[o].door != null &&
				    wall.openings[o].door == door)
				{
					if (wall.openings[o].GetWallSide(0) == side || wall.openings[o].GetWallSide(1) == side)
						return true;
				}
		}

		return false;
	}

	// Test which doors this room has

	public List<Door> GetAllDoorsInRoom()
	{
		// Takes every door on each side's wall without checking which side of the opening faces
		// the room.
		List<Door> doors = new List<Door>();

		int sideNum = NumSides();
		WallSide side = firstSide;
		for (int i = 0; i < sideNum && side != null; side = side.nextInRoom, i++)
		{
			Wall wall = side.wall;
			for (int o = 0; o < wall.openings.Count; o++)
			{
				Door door = wall.openings[o].door;
				if (door != null)
				{
					doors.Add(door);
				}
			}
		}

		return doors;
	}

	// Test to see whether this room has a window on it

	public bool IsWindowInRoom(Window window)
	{
		int sideNum = NumSides();
		WallSide side = firstSide;
		for (int i = 0; i < sideNum && side != null; side = side.nextInRoom, i++)
		{
			Wall wall = side.wall;
			for (int o = 0; o < wall.openings.Count; o++)
				if (wall.openings[o].window != null &&
				    wall.openings[o].window == window)
				{
					if (wall.openings[o].GetWallSide(0) == side || wall.openings[o].GetWallSide(1) == side)
						return true;
				}
		}

		return false;
	}

	// Test whether a point is somewhere in this room

	public bool IsPointInRoom(Vector3 point)
	{
		// Use same points as the floor or ceiling for this purpose
		List<Vector3> points = GetOutline();
		// An XZ test against the outline without openings. Touching the edge, within eps, counts
		// as inside.
		int numPts = points.Count;
		Vector2[] area = new Vector2[numPts];
		for (int i = 0; i < numPts; i++)
		{
			area[i] = Utils.To2D(points[i]);
		}

		InOutEnum val2 = Utils.PtInPolygon(Utils.To2D(point), area, eps);
		return val2 == InOutEnum.IN || val2 == InOutEnum.TOUCHING;
	}


	// Looks through all sides of a room to find the longest wall
	// Does not include openings

	public WallSide GetLongestWallSideInRoom()
	{
		float length = 0.0f; //maximum length
		WallSide longestWall = null;
		WallSide side = null;
		while ((side = ForEachWallSide(side)) != null)
		{
			if (side.Length() > length)
			{
				length = side.Length();
				longestWall = side;
			}
		}

		return longestWall;
	}

	// Get all walls in room
	// not including wall side - just wall
	public List<WallVec> GetAllWallVecs()
	{
		List<WallVec> allWalls = new List<WallVec>();
		WallVec side = null;
		while ((side = ForEachWallVec(side)) != null)
		{
			allWalls.Add(side);
		}

		return allWalls;
	}

	// Get Room Dimension

	public void GetRoomDimension(out float width, out float height)
	{
		// height is the longest run of collinear sides and width the longest run in the other
		// directions. They are swapped when the first run lies along x, so width follows x. Both
		// are 0 when there are no sides.
		width = 0;
		height = 0;
		List<WallSide> walls = ParallelCollinearWalls();
		if (walls == null)
			return;
		float tempLength = TotalLenghtofWalls(walls);
		height = tempLength;

		List<WallSide> perpendicularWalls = PerpendicularCollinearWalls(walls[0].GetWallVec());
		if (perpendicularWalls == null)
			return;
		tempLength = TotalLenghtofWalls(perpendicularWalls);
		width = tempLength;

		if (Utils.AlmostParallel(Vector3.right, walls[0].dir))
		{
			Utils.Swap(ref width ,ref height);
		}
	}

	public List<WallSide> ParallelCollinearWalls()
	{
		if (firstSide == null || firstSide.room == null)
			return null;
		List<WallVec> allWalls = firstSide.room.GetAllWallVecs();
		return CollinearWalls(allWalls);
	}

	public List<WallSide> PerpendicularCollinearWalls(WallVec wallVec)
	{
		if (firstSide == null)
			return null; 
		 
		// Find all walls in the room
		List<WallVec> allWalls = firstSide.room.GetAllWallVecs();
		List<WallVec> pwpWalls = new List<WallVec>();

		// Filter the list based on criteria of Perpendicular Walls
		foreach (WallVec WV in allWalls)
		{
			// check for null
			// ignore when not parallel (perpendicular)
			if(wallVec == null || WV == null || Utils.AlmostParallel(WV.dir, wallVec.dir))
				continue;
			
			pwpWalls.Add(WV);
		}

		return CollinearWalls(pwpWalls);
	}

	/// <summary>
	/// For each side, follows ParallelNextInRoom to build a chain and keeps the chain with the
	/// greatest total length. Returns null if no chain is longer than 0.
	/// </summary>
	List<WallSide> CollinearWalls(List<WallVec> walls)
	{
		List<WallSide> longPWPWalls = null;

		List<WallSide> tempPWPWalls = new List<WallSide>();
		float maxLength = 0;
		// find all lines with the given direction 

		for (int i = 0; i < walls.Count; i++)
		{
			tempPWPWalls.Clear();
			WallSide wallSide = walls[i].wallSide;
			if (wallSide != null)
			{
				WallSide firstSide = wallSide, current = wallSide;
				do
				{
					tempPWPWalls.Add(current);
					current = current.ParallelNextInRoom(true);
				} while (current != null && current != firstSide);
				
				var currentLength = TotalLenghtofWalls(tempPWPWalls);

				if (currentLength > maxLength)
				{
					longPWPWalls = new List<WallSide>(tempPWPWalls);
					maxLength = currentLength;
				}
			}
		}

		return longPWPWalls;
	}

	float TotalLenghtofWalls(List<WallSide> walls)
	{
		float length = 0;
		foreach (WallSide WS in walls)
			length += WS.Length();

		return length;
	}

	public bool IsMeshExisting()
	{
		MeshFilter mf;
		if (IsFloorHidden())
		{
			mf = cachedRoomFloor.GetComponent<MeshFilter>();
		}
		else
		{
			mf = floorObj.GetComponent<MeshFilter>();	
		}
		
		return mf.sharedMesh != null;
	}

	/// <summary>
	/// Regular means exactly 4 sides and none diagonal. A room with no firstSide returns false.
	/// </summary>
	public bool IsIrregularRoom()
	{
		int i = 0;
		WallSide side = firstSide;
		bool hasDiagonalWalls = false;
		do
		{
			if (side == null)
			{
				return false;
			}

			hasDiagonalWalls = side.IsDiagonal() ? side.IsDiagonal() : hasDiagonalWalls;
			i++;
			side = side.NextInRoom(false);
		} while (side != null && side != firstSide);

		return !(i == sidesOfRegularRooms) || hasDiagonalWalls;
	}

	public void SetThicknessOfWalls(float thickness)
	{
		WallSide side = null;
		while ((side = ForEachWallSide(side)) != null)
		{
			if (side.wall.isThicknessLocked == false)
			{
				side.wall.SetThickness(thickness);
			}
		}
	}

	/// <summary>
	/// Empty names, or names containing "exterior" in any case, become "Room". Other names are
	/// trimmed.
	/// </summary>
	public static string FixInvalidRoomName(string roomName)
	{
		string s = roomName.ToLower();
		bool invalid = false;
		
		if (string.IsNullOrEmpty(roomName) || invalid || s.Contains("exterior"))
		{
			return "Room";
		}

		return roomName.Trim();
	}



	// Inherit some parameters from another room, eg where dragging a slider causes us to match our neighbouring rooms

	public void InheritFrom(ArchRoom fromRoom)
	{
		// Goes through the property setters, so floorHeightOffset moves objects and roomName fires
		// its refreshes.
		if (fromRoom == null)
		{
			return;
		}

		name = fromRoom.name;
		roomName = fromRoom.roomName;
		floorHeightOffset = fromRoom.floorHeightOffset;
		area = fromRoom.area;
		netArea = fromRoom.netArea;
		isInterior = fromRoom.isInterior;
		CopyAllMaterialsFrom(fromRoom);
		if (fromRoom.floorAreaMesh != null)
		{
			floorAreaMesh.InheritGroups(fromRoom.floorAreaMesh);
		}

		if (fromRoom.ceilingAreamesh != null)
		{
			ceilingAreamesh.InheritGroups(fromRoom.ceilingAreamesh);
		}
	}

	/// <summary>
	/// toggle flips membership. Otherwise nothing happens when the room is already in the wanted
	/// state. inBackground skips every UI update and works without the 2D area elements.
	/// </summary>
	public void SelectRelatedAreas(AreaGroup selectingGroup, bool doSelect = false, bool toggle = false, bool inBackground = false)
	{
		Area2DElements elements = MainSystem.area2D.structure.elements;
		if (elements == null && !inBackground)
		{
			return;
		}

		AreaMesh areaMesh = floorAreaMesh;
		// Inside selected AreaGroup?
		bool isIn = selectingGroup.IncludesMesh(areaMesh);

		if (toggle)
		{
			doSelect = !isIn;
		}
		else if (doSelect == isIn)
		{
			return;
		}

		var room = new RoomRelatedObjects(this);
		room.Populate();
		
		IEnumerable<AreaMesh> meshes = room.all;

		selectingGroup.AddToGroup(areaMesh);

		ExplicitSideSelections sides = ExplicitSideSelections.GetResult(this, meshes);
		MainSystem.areaGroups.AddOrRemoveMesh(areaMesh, doSelect, selectingGroup);


		// Handle the selection effects - includes groups we're auto-inserted into
		HashSet<AreaGroup> effectedGroups = SelectionResolver.ResolveMeshGroups(meshes, sides);

		if (!inBackground)
		{
			bool removed = false;
			foreach (AreaMesh mesh in meshes)
			{
				removed = mesh.IsContainedInGroup(selectingGroup);
				elements.OnClickArea(mesh, removed, selectingGroup);
			}

			// Also do the main one
			removed = areaMesh.IsContainedInGroup(selectingGroup);
			elements.OnClickArea(areaMesh, removed, selectingGroup);

			foreach (AreaGroup group in effectedGroups)
			{
				MainSystem.area2D.sideBar.FindGroupView(group).SetArea(group.totalArea, "m²");
			}
		}

	}

	// Update the room when the name is set, according to what's in our RoomType[] array in UserPrefs
	public void ApplyRoomTypePreferences()
	{
		// Picks the room type with the longest name match. Only a strictly longer match replaces
		// the current best, so ties go to the earlier type. With no match, roomType becomes null
		// and the defaults apply.
		if (isInterior == false)
		{
			return; // No room types on exteriors
		}

		RoomType[] roomTypes = MainSystem.userPrefs.roomTypes;
		if (roomTypes == null)
		{
			return;
		}

		int roomTypeIdx = -1;
		int bestMatchLength = 0;

		for (int i = 0; i < roomTypes.Length; i++)
		{
			// roomType serves as the loop variable and is set to its final value after the loop.
			roomType = roomTypes[i];

			// We want to bias for more specific names, eg "Back Yard" over "Yard"
			int matchLength = roomType.GetRoomNameMatchLength(roomName);
			if (matchLength <= bestMatchLength)
			{
				continue;
			}

			roomTypeIdx = i;
			bestMatchLength = matchLength;
		}

		roomType = null;
		if (roomTypeIdx >= 0)
		{
			roomType = roomTypes[roomTypeIdx];
		}

		if (roomType != null)
		{
			ShowCeiling(roomType.hasCeiling);
			preferredWallThickness = roomType.wallThickness;
			preferredWallHeight = roomType.wallHeight;
			isOutdoor = roomType.isOutdoor;
		}

		ApplyWallPreferences();
		UpdateMaterialsFromRoomType();

		AreaGroup[] groups = FindRelatedAreaGroup(roomName);
		
		var room = new RoomRelatedObjects(this);
		room.Populate(true);
		
		foreach (var group in groups)
		{
			SelectRelatedAreas(group, true, false, true);
		}
	}

	/// <summary>
	/// The floor colour is kept while PreviewColor is locked, and each material while its lock bit
	/// is set. An empty texture path falls back to the default basic material.
	/// </summary>
	public void UpdateMaterialsFromRoomType()
	{
		// Work out the default floor color
		if (!Utils.HasBit((int) lockMask, (int) LockMask.PreviewColor))
		{
			roomColor = roomType != null ? roomType.floorColor : Color.white;
		}

		// Update floor and ceiling materials
		MaterialReference material = GetMaterialRef(MaterialIndex.Floor);
		if (material != null && !HasLockBit(LockMask.FloorMaterial))
		{
			string texturePath;
			Color32 col;
			if (roomType != null)
			{
				texturePath = roomType.floorMaterial;
				col = roomType.floorMaterialColor;
			}
			else
			{
				texturePath = MainSystem.userPrefs.defaultFloorMaterial;
				col = MainSystem.userPrefs.defaultFloorMaterialColor;
			}

			if (string.IsNullOrEmpty(texturePath))
			{
				texturePath = BasicMaterial.GetDefault().id;
			}

			material.Set(texturePath, col);
			ApplyMaterial(MaterialIndex.Floor);
		}

		material = GetMaterialRef(MaterialIndex.Ceiling);
		if (material != null && !HasLockBit(LockMask.CeilingMaterial))
		{
			string texturePath;
			Color32 col;
			if (roomType != null)
			{
				texturePath = roomType.ceilingMaterial;
				col = roomType.ceilingMaterialColor;
			}
			else
			{
				texturePath = MainSystem.userPrefs.defaultCeilingMaterial;
				col = MainSystem.userPrefs.defaultCeilingMaterialColor;
			}

			if (string.IsNullOrEmpty(texturePath))
			{
				texturePath = BasicMaterial.GetDefault().id;
			}

			material.Set(texturePath, col);
			ApplyMaterial(MaterialIndex.Ceiling);
		}
	}

	/// <summary>
	/// An exact, case-sensitive match against each type's room names. Area group names that are not
	/// found are dropped.
	/// </summary>
	AreaGroup[] FindRelatedAreaGroup(string roomName)
	{
		AreaGroup[] groupList = new AreaGroup[0];

		RoomType[] roomTypes = MainSystem.userPrefs.roomTypes;
		HashSet<RoomType> correspondingRoomType = new HashSet<RoomType>();

		foreach (RoomType roomType in roomTypes)
		{
			foreach (string type in roomType.roomNames)
			{
				if (type == roomName)
				{
					correspondingRoomType.Add(roomType);
					break;
				}
			}
		}

		HashSet<AreaGroup> list = new HashSet<AreaGroup>();
		foreach (RoomType roomType in correspondingRoomType)
		{
			foreach (string type in roomType.areaNames)
			{
				AreaGroup areaGroup = MainSystem.areaGroups.FindGroup(type);
				list.Add(areaGroup);
			}
		}

		list.RemoveNull();
		return list.ToArray();
	}


	// Apply preferences to all walls, since saving/opening doesn't cause all walls to be built
	// Would be nice if it caused walls to be built, so we wouldn't need this

	public void ApplyWallPreferences()
	{
		if (isInterior == false)
		{
			return; // Doesn't make sense for exteriors
		}

		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec, true)) != null)
		{
			Wall wall = wallVec.wall;
			// Only walls whose thickness is more than eps away from the preferred value are
			// rebuilt.
			if (!wall.isThicknessLocked && !Utils.AlmostEqual(wall.GetPreferredThickness(), wall.thickness, eps))
			{
				wallVec.NeedInteriorExterior();
			}

			if (!wall.isHeightLocked)
			{
				wall.SetInternalHeight(wall.GetPreferredHeight());
			}

			wallVec.UpdateMaterialsFromRoomType();
		}
	}

	// File input/output

	public void Write(ApexFormat io, short ioFlags = 2048)
	{
		// Only interior rooms with a wall are written. The field order here must match Read,
		// including its format version checks.
		if (!isInterior)
		{
			return;
		}

		if (firstWallVec == null || firstWallVec.wall == null)
		{
			return;
		}

		io.WriteObjectHeader(Token.Room, ioFlags, gameObject);
		io.WriteObjectRef(firstWallVec.wall.gameObject);
		// The room is identified by a wall and which of its two sides it is on. Read finds the
		// room again through that WallVec.
		io.WriteByte((byte) firstWallVec.sideIndex);
		io.WriteInt((int) lockMask);
		io.WriteBool(isOutdoor);
		io.WriteFloat(preferredWallThickness);
		io.WriteFloat(preferredWallHeight);
		io.WriteBool(isToggleRoomName);
		io.WriteBool(isToggleDimension);
		io.WriteColor(roomColor);
		io.WriteBool(IsFloorHidden());
		io.WriteBool(IsCeilingHidden());
		io.WriteFloat(floorHeightOffset);
		io.WriteFloatArray(photoAspectRatios);
		io.Write(ref materialRefs); // Only new Material
		
		io.WriteBool(isMeasurementManuallyEdited);
		io.WriteFloat(metricDimension.width);
		io.WriteFloat(metricDimension.height);
		
		// label
		io.WriteBool(hasUserPositionedLabel);
		io.WriteVector2(roomLabelPlacement);
		io.WriteFloat(roomLabelAngle);
		io.WriteFloat(roomLabelScale);
		
		// work-arround:flag this room has:group ids 
		AreaMesh.WriteGroupIDs(io, floorAreaMesh);
		AreaMesh.WriteGroupIDs(io, ceilingAreamesh);
		AreaMesh.WriteGroupIDs(io, unusableAreaMesh);
	}

	/// <summary>
	/// Does not create a room. It finds the room already built from the walls, through the saved
	/// wall side, and restores its settings onto it. Returns null when the wall or the room cannot
	/// be found.
	/// </summary>
	public static GameObject Read(ApexFormat io, short ioFlags = 2048)
	{
		WallJoint.UpdateAll(); // Make sure wall ends are aligned, for when we use the joint position to figure a room's location
		WallVec.CheckChangedConnections(); // Make sure wall vec pointers are correct

		ioFlags = (short) Utils.ClearBits(ioFlags, 3072);
		ioFlags = (short) Utils.SetBits(ioFlags, 2048);

		io.ReadObjectHeader(ioFlags, out string name, out int netId);
		if (Utils.HasBit(ioFlags, 1024))
		{
			// For jumping between levels we want to base the new room off a particular side of a wall
			io.skipNextGroup = true;
		}

		io.ReadObjectRef(out GameObject wallObj, "Find room's wall reference", null, false);
		if (wallObj == null)
		{
			return null;
		}

		int sideIdx = io.ReadByte("sideIdx");

		Wall wall = wallObj.GetComponent<Wall>();
		// A wall has two WallVecs, so only 0 and 1 are valid.
		if (wall == null || sideIdx < 0 || sideIdx >= 2)
		{
			return null;
		}

		WallVec room_wallVec = wall.wallVecs[sideIdx];

		if (room_wallVec == null)
		{
			return null;
		}

		ArchRoom room = room_wallVec.room;
		// We might have found the wrong wallvec, so set name to the actual wallvec's room
		if (room == null)
		{
			return null;
		}

		Multiplayer.SetNetId(room.gameObject, netId);
		room.isInterior = true; // ONLY INTERIOR ROOMS ARE SAVED/LOADED BY FILE

		if (io.version >= 18)
		{
			room.lockMask = (LockMask) io.ReadInt("LockMask");
		}

		room.roomName = name; // Must be after .room

		if (io.version >= 27)
		{
			room.isOutdoor = io.ReadBool("isOutdoor");
			room.preferredWallThickness = io.ReadFloat("preferredWallThickness");
			room.preferredWallHeight = io.ReadFloat("preferredWallHeight");
		}

		room.isToggleRoomName = io.ReadBool("isToggleRoomName");
		room.isToggleDimension = io.ReadBool("isToggleDimension");
		if (io.version >= 19)
		{
			room.roomColor = io.ReadColor();
		}

		if (io.version >= 15)
		{
			// false, so loading does not add undo entries.
			room.ShowFloor(!io.ReadBool("isFloorHidden"), false);
			room.ShowCeiling(!io.ReadBool("isCeilingHidden"), false);
		}

		room.floorHeightOffset = io.ReadFloat("floorHeightOffset");
		room.photoAspectRatios = io.ReadFloatArray("photoAspectRatios");
		io.Read(ref room.materialRefs, false);
		room.ApplyAllMaterials();

		if (io.version >= 8)
		{
			var edit = io.ReadBool("isMeasurementManuallyEdited");
			
			var metricWidth = io.ReadFloat("metricDimension.width");
			var metricHeight = io.ReadFloat("metricDimension.height");
			var dimension = new MetricDimension() { width = metricWidth , height = metricHeight };
			// The metricDimension setter marks the dimension as edited, so the saved flag is
			// restored after it.
			room.metricDimension = dimension;


			room.isMeasurementManuallyEdited = edit;
		}
		
		// label
		if (io.version >= 10)
		{
			var hasUserPositionedLabel = io.ReadBool("hasUserPositionedLabel");
			var labelPlacement = io.ReadVector2("roomLabelPlacement");
			if (hasUserPositionedLabel)
			{
				room.SetLabelPlacement(labelPlacement, false);
			}
		}

		if (io.version >= 17)
		{
			room.SetLabelAngle(io.ReadFloat("roomLabelAngle"), false);
			room.SetLabelScale(io.ReadFloat("roomLabelScale"), false);
		}

		// This function is used by save/load, and undo/redo
		// The group IDs - in case we're undoing the deletion of a room, we want to get the groups back
		if (AreaGroupController.CanLoadV1(io.version))
		{
			MainSystem.areaGroups.RequestFloorAssign(room.floorAreaMesh, AreaMesh.ReadGroupIDs(io));
		}

		if (AreaGroupController.CanLoadV1_1(io.version))
		{
			MainSystem.areaGroups.RequestCeilingAssign(room, AreaMesh.ReadGroupIDs(io));
		}

		if (io.version >= 29)
		{
			MainSystem.areaGroups.RequestUnusableSpace(room, AreaMesh.ReadGroupIDs(io));
		}

		return room.gameObject;
	}

	public void DebugDrawLowCeiling(float height, bool wantAreaAbove = false)
	{
		List<List<Vector3>> lowCeiling = CreateLowCeilingPolygons(height, false, wantAreaAbove);

		if (lowCeiling == null)
		{
			return;
		}

		for (int i = 0; i < lowCeiling.Count; i++)
		{
			Utils.DebugDrawPoly(lowCeiling[i].ToArray(), new Color(0.17f, 0.57f, 1));
		}
	}
	
	/// <summary>
	/// Saved to file as an int, so these bit values must stay fixed.
	/// </summary>
	[Flags]
	public enum LockMask
	{
		None           = 0,
		FloorMaterial  = 0b0001,
		CeilingMaterial= 0b0010,
		PreviewColor   = 0b0100
	}

	// Index values for materialRefs
	public enum MaterialIndex
	{
		Floor = 0,
		Ceiling = 1,
		Count = 2,
		Default = -1 // Get value from fromIndex
	}
}
