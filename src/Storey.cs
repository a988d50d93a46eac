using System;
using System.Collections.Generic;
using UnityEngine;

public class Storey : BaseObject
{
	// Null-terminated doubly linked list of storeys. 
	// 'highest' is topmost floor, 'lowest' is bottom floor
	public const string wallSidesName = "WallSides";				// for tag and layer
	public const string wallSidesTag = "WallSideGroup";				// for tag and layer
	public const string architraveHolderName = "Architraves";		// for door and window architraves

	public float ceilingHeight { get; private set; } = defaultCeilingHeight; // computed from wallHeights, used for layout
	public int index { get; private set; } = -1;		// -1 if not part of BuildingSequence
	public const float defaultCeilingHeight = 2.4f;
	static public Storey lowest = null;
	static public Storey highest = null;
	static private bool needUpdateStoreyHeights = false;
	private bool ceilingHeightChanged = false;

	public Storey nextAbove = null;		// next higher -> null if highest storey
	public Storey nextBelow = null; 	// next lower -> null if in list or if lowest storey

	public Transform wallSides;				// child holder object of wall sides
	public Transform architraveHolder;		// child holder object of architraves
	public List<WallJoint> joints = new List<WallJoint>(); 
	public Vector3 storey2Dposition { get; set; } = new Vector3(0, 0, 0);	// layout in 2D view of writeToken.Floorplan
	public float previewElevation { get; set; } = 0f;	// for stair preview. It's cumulative (i.e. based on previous previewElevation). 
														// For non-preview mode, use Storey localPosition.y.

	// undo delete of storey doesn't restore these, so first remove rooms from linked lists
	public Wall firstWall = null;
	public Wall lastWall = null;
	public ArchRoom firstRoom = null;
	public ArchRoom lastRoom = null;
	public ArchRoom firstRootRoom = null; // all non-child rooms, linked with nextChild/prevChild, exterior room first and closed
	public ArchRoom lastRootRoom = null;

	[NonSerialized] public ObjectInfo firstObject = null;
	[NonSerialized] public ObjectInfo lastObject = null;

	public Storey currentStorey {
		get {
			return CameraController.self.currentStorey;
		}
		set {
			CameraController.self.currentStorey = value;
		}
	}

	private static Storey _newStorey;
	public static Storey newStorey {
		get {
			// The storey is created once, on first access. If AddFloor returns null, it is named
			// "Ground".
			if (_newStorey == null) {
				var newLevel = MainSystem.shared.floorNameController.AddFloor ();
				_newStorey = AddStorey (newLevel?.name ?? "Ground");
			}
			return _newStorey;
		}
	}



	// ===============================================================
	// setup

	Storey ()
	{
		index = -1;
		joints = new List<WallJoint>();
		ceilingHeight = defaultCeilingHeight;

		nextAbove = null;
		nextBelow = null;
		firstWall = null;
		lastWall = null;
		firstRoom = null;
		lastRoom = null;
		firstRootRoom = null;
		lastRootRoom = null;
        firstObject = null;
        lastObject = null;
	}

	private void CreateHolders()
	{
		// Holders are created only when missing. Both Awake and AddStorey call this, and the
		// lookup stops a second copy.
		GameObject go = Utils.FindChild(gameObject, wallSidesName);
		if (go == null) {
			go = new GameObject();
			go.name = wallSidesName;
			go.tag = wallSidesTag;
			wallSides = go.transform;
			wallSides.SetParent (transform, false); // false: don't change localPosition/Rotation/Scale
			// does NOT inherit segmentation layer or shader toggled in CameraController.ToggleSegmentColors

			ResetStorey2DPosition ();
		}
		
		go = Utils.FindChild(gameObject, architraveHolderName);
		if (go == null) {
			go = new GameObject();
			go.name = architraveHolderName;
			architraveHolder = go.transform;
			architraveHolder.SetParent (transform, false); // false: don't change localPosition/Rotation/Scale
		}
	}

	private void Awake()
	{
		CreateHolders ();
	}

	// ===============================================================
	// creation, name, list, index

	static public Storey AddStorey(string name, int viewId = -1)
	{
		MainSystem.shared.floorNameController.AddFloorIndex ();
		// add Storey prefab to building, facing same direction as building.
		Storey storey = Multiplayer.Instantiate(ReadIFC.self.storeyPrefab, name, CameraController.self.building.transform, viewId).GetComponent<Storey>();
		storey.CreateHolders ();
		// Placed at the building origin, facing the same way. Elevation is assigned later by
		// UpdateStoreyHeights.
		storey.transform.localPosition = Vector3.zero;
		storey.transform.localRotation = Quaternion.identity;
		storey.transform.SetAsFirstSibling ();  // view lowest storey first, so it doesn't obscure upper storeys
		storey.AddToList ();
		return storey;
	}

	public void ChangeName(string name, bool undoable = true)
	{
		if (undoable) 
			UndoAction.Add (UndoType.RenameStorey, gameObject);

		gameObject.name = name;
	}

	private void AddToList()
	{
		// Refuses a storey that is already linked. A sole storey has null links but is caught by
		// lowest == this.
		if (lowest == this || nextBelow != null || highest == this || nextAbove != null) {
			Utils.LogError ("Storey.AddToList: " + index + " '" + name + "' already in list");
			LogAllStoreys (null);
			return;
		}
		nextAbove = null;
		// Always appends as the new highest storey, one index above the old top.
		nextBelow = highest;
		if (highest != null) {
			highest.nextAbove = this;
			index = highest.index + 1;
		} else {
			lowest = this;
			index = 0;
		}
		highest = this;
	}

	private void RemoveFromList()
	{
		// A storey that has a null link but is not the matching end of the list is not in the
		// list.
		if ((lowest != this && nextBelow == null) || (highest != this && nextAbove == null)) {
			Utils.LogError ("Storey.RemoveFromList: " + index + " '" + name + "' not in list");
			LogAllStoreys (null);
			return;
		}
		// Storeys above shift down one index, so indexes stay contiguous from 0.
		for (Storey s = nextAbove; s != null; s = s.nextAbove) {
			s.index--;
		}
		if (lowest == this) {
			lowest = nextAbove;
		} else {
			nextBelow.nextAbove = nextAbove;
		}
		if (highest == this) {
			highest = nextBelow;
		} else {
			nextAbove.nextBelow = nextBelow;
		}
		nextAbove = null;
		nextBelow = null;
	}

	public static void ClearList() 
	{
		Storey current, next;
		next = lowest;
		while ((current = next) != null) {
			next = current.nextAbove;
			current.nextAbove = null;
			current.nextBelow = null;
		}
		lowest = null;
		highest = null;
	}

	public static int GetNumStoreys()										// aka numLevels
	{
		if (highest == null)
			return 0;
		// Relies on indexes being contiguous from 0 up to highest.
		return (highest.index + 1);
	}

	/// <summary>
	/// Only walls and rooms are checked; objects are ignored.
	/// </summary>
	public bool IsEmpty()
	{
		return (firstWall == null && lastWall == null && firstRoom == null && 
			lastRoom == null && firstRootRoom == null && lastRootRoom == null);
	}

	public static Storey FindStoreyByBottomUpIndex(int _index)
	{
		// Counts links rather than reading index. An index that is out of range or negative
		// returns null.
		for (Storey s = lowest; s != null; s = s.nextAbove) {
			if (_index-- == 0)
				return s;
		}
		return null;
	}

	// for Location Tab
	public static Storey FindStoreyByTopDownIndex(int _index)
	{
		for (Storey s = highest; s != null; s = s.nextBelow) {
			if (_index-- == 0)
				return s;
		}
		return null;
	}

	public static Storey FindByPhotonId(int id)
	{
		for (Storey s = lowest; s != null; s = s.nextAbove) {
			var pv = s.GetComponent<PhotonView> ();
			// Storeys without a PhotonView are skipped.
			if (pv != null && pv.viewID == id)
				return s;
		}
		return null;
	}

	// ===============================================================
	// 2D view

	public void ResetStorey2DPosition()
	{
		storey2Dposition = Vector3.zero;
	}

	// ===============================================================
	// storey functions
	// e.g. FL_07FLOOR to 07F, Level B1 to B1

	public string ShortName()
	{
		// "Level " is 6 characters, so "Level B1" becomes "B1".
		if (name.StartsWith("Level B"))
			return name.Substring (6);
		int sd = Utils.SkipDigits (name, 1);
		return name.Substring (0, sd) + "F";
	}

	public Transform GetStoreyXformAbove()
	{
		return (nextAbove == null) ? null : nextAbove.transform;
	}

	public Transform GetStoreyXformBelow()
	{
		return (nextBelow == null) ? null : nextBelow.transform;
	}

	public float GetElevation()
	{
		// In preview mode the cumulative previewElevation is used, except in the 2D view.
		if (CameraController.self.previewMode && !CameraController.self.preview.isOn2DViewMode) 
			return previewElevation;
		else 
			return transform.localPosition.y;
	}

	public float GetNextStoreyElevation() 
	{ 
		// For the top storey, this uses the same ceiling plus ceilingToFloor spacing as
		// UpdateStoreyHeights.
		return (nextAbove != null) ? nextAbove.GetElevation () : GetCeilingElevation () + ReadIFC.self.ceilingToFloor; 
	}

	public float GetCeilingHeight()
	{
		return ceilingHeight;
	}

	/// <summary>
	/// Uses the tallest internalHeight among the walls. With no walls, or none taller than 0, the
	/// result is 2.4, or 0 when useDefaultIfUnknown is false. The result is stored in
	/// ceilingHeight.
	/// </summary>
	public float CalcCeilingHeight(bool useDefaultIfUnknown = true)
	{
		float ceilHeight = 0f;	
		for (Wall w = firstWall; w != null; w = w.nextWall) {
			float h = w.internalHeight;
			if (h > ceilHeight) 
				ceilHeight = h;
		}
		if (useDefaultIfUnknown && ceilHeight <= 0f)
			ceilHeight = defaultCeilingHeight;
		ceilingHeight = ceilHeight;
		return ceilHeight;
	}

	public float GetCeilingElevation()
	{
		// also assumes there are no floors between storeys
		return GetElevation () + GetCeilingHeight ();
	}

	public float GetMinStairHeightToCutHole()
	{
		ReadIFC ifc = ReadIFC.self;
		// With a 2.4 ceiling and a stairHeadHeight of 2.0, this gives 0.399.
		return GetCeilingHeight() - ifc.stairHeadHeight - 0.001f;		// stairs need to be lower than room height
	}

	public Vector3[] GetCeilingHoleForStairs(GameObject obj, float y = 0f)
	{
		Vector3[] pts = null;
		Stairs st = CameraController.GetStairs (obj);
		if (st == null)
			return null;

		pts = st.GetCeilingHole (y);
		if (pts == null)
			return null;

		// Points are converted to world space, then flattened to the requested y.
		for (int i = 0; i < pts.Length; i++) {
			pts [i] = obj.transform.TransformPoint (pts [i]);
			pts[i].y = y;
		}
		return pts;
	}

	/// <summary>
	/// This is an iterator. Pass null to start, pass the previous result to continue; it returns
	/// null when there are no more interior rooms.
	/// </summary>
	public ArchRoom ForEachInteriorRoom(ArchRoom room)
	{
		if (room == null) 
			room = firstRoom;
		else 
			room = room.nextRoom;
		while (room != null && (!room.isInterior)) {
			room = room.nextRoom;
		}
		return room;
	}

	public ArchRoom ForEachExteriorRoom(ArchRoom room)
	{
		if (room == null) 
			room = firstRoom;
		else 
			room = room.nextRoom;
		while (room != null && room.isInterior) {
			room = room.nextRoom;
		}
		return room;
	}

	public int GetNumInteriorRooms()
	{
		int iRoom = 0;
		for (ArchRoom rm = null; (rm = ForEachInteriorRoom (rm)) != null; ) {
			iRoom++;
		}
		return iRoom;
	}

	public bool ContainsPoint(Vector3 pt)
	{
        Vector2 pt2 = new Vector2(pt.x, pt.z);
		// The test is done in the XZ plane, against the outlines of exterior rooms only.
		for (ArchRoom rm = null; (rm = ForEachExteriorRoom (rm)) != null; ) {
			if (ArchRoom.IsValid (rm) && rm.NumSides () > 1) {		// a single wall doesn't have an outline, and is causing NaNs
				Vector2[] pts2 = Utils.To2D (rm.GetOutline(OutlineType.IgnoreOpenings).ToArray());
                if (Utils.PtInPolygon (pt2, pts2) == InOutEnum.IN) {
					return true;
				}
            }
		}
		return false;
	}

	// returns null if none found
    public ArchRoom FindRoom(Vector3 pt, bool lookInHoles = false, bool mustHaveFloorOffset = false)
    {
        ArchRoom rm = null;
        for (rm = null; (rm = ForEachInteriorRoom(rm)) != null;) {
            // Skips rooms whose floor offset is within 0.001 of zero.
            if (mustHaveFloorOffset && Utils.AlmostZero(rm.floorHeightOffset, 0.001f))
                continue;

            if (lookInHoles) {
                if (rm.IsPointInRoom(pt))
                    return rm;
            } else if (CameraController.self.IsPtInRoom(pt, rm))
                return rm;
        }
        return null;
    }

    public float FindFloorOffsetAtPoint(Vector3 pt)
    {
        ArchRoom rm = FindRoom(pt, lookInHoles: true, mustHaveFloorOffset: true);
        if (rm == null)
            return 0f;
        return rm.floorHeightOffset;
    }

    public int GetRoomIndex(ArchRoom room)
	{
		int i = 0;
		// The position counts exterior rooms too. Returns -1 if the room is absent.
		for (ArchRoom rm = firstRoom; rm != null; rm = rm.nextRoom) {
			if (rm == room) 
				return i;
			i++;
		}
		return -1;
	}

	public bool IsPtInAnyRoom(Vector3 pt)
	{
		for (ArchRoom rm = null; (rm = ForEachInteriorRoom (rm)) != null; ) {
			if (rm.IsPointInFlatMesh (pt) == true)
				return true;
		}
		return false;
	}
		
	// Gross External Area, computed as sum of all root room exterior side outlines
	public float GetGEA()
	{
		float area = 0f;
		for (ArchRoom rm = firstRootRoom; rm != null; rm = rm.nextChild) {
			// Root room areas are negated before summing.
			area += -rm.area;
		}
		return area;
	}

	// Gross Internal Area as sum of exterior walls and interior walls. Wall bases are assumed to be at the same height.
	public float GetGIA()						
	{
		float area = GetGEA();
		for (Wall w = firstWall; w != null; w = w.nextWall) {
			if (w.HasTrueExteriorSide ())
				area -= w.GetArea ();
		}
		return area;
	}

	// Net Internal Area as sum of all room areas, which is sum of room outlines, excluding wet areas.
	public float GetNIA()
	{
		ArchRoom rm = null;
		float area = 0f;
		while ( ( rm = ForEachInteriorRoom (rm) ) != null) {
			// Lowercasing and removing spaces lets "Comfort Room" match. Matching is by substring,
			// so any name containing "wc" is excluded.
			string rmName = rm.roomName.ToLower ().Replace (" ", "");
			if (rmName.Contains ("bath") || rmName.Contains ("toilet") || rmName.Contains ("comfortroom") || 
				rmName.Contains ("wash") || rmName.Contains ("wc") || rmName.Contains ("ensuite") || 
				rmName.Contains ("laundry"))
				continue;
			area += rm.netArea;
		}
		return area;
	}

	// ===============================================================
	// delete storey

	public void OnDelete(bool undoable = true)
	{
		CameraController cc = CameraController.self;
		Storey newStorey = null;

		if (undoable)
			UndoAction.Add (UndoType.DeleteStorey, gameObject, 1024);

		// Runs before DropStoreysAbove and RemoveFromList, while nextBelow is still linked, so the
		// storey that becomes the top gets its exterior walls rebuilt.
		if (this == highest && nextBelow != null) { // top storey being deleted
			nextBelow.RegenerateExteriorWalls();	// to get 'ridged' walls in next lower storey
		} 

		if (nextBelow != null) {
			newStorey = nextBelow;
			// DropStoreysAbove walks nextAbove, so it must run before RemoveFromList clears the
			// links.
			DropStoreysAbove ();					// need to do this before 'this' is removed from list
		} else if (nextAbove != null) {
			newStorey = nextAbove;
			DropStoreysAbove (); 					// just moves remaining stories down
		} else { 									// only storey, so empty building and start new storey
			// When the only storey is deleted, the method returns here without calling
			// RemoveFromList.
			cc.DeleteBuilding (false);				// moves current storey to an empty one
			Toolbar.self.CollapseToolbarPersistent ();
			currentStorey = Storey.newStorey;
			cc.SetSketchActive (true, true);
			cc.OnSketchMode ();
			QueuedPopupViews.CloseAll ();
			return;
		}

		// This compares the index before RemoveFromList decrements the indexes of the storeys
		// above.
		if (index < currentStorey.index) { 			// deleting lower storey, don't change height of current storey
			cc.ChangeStorey (currentStorey, true);
		} else if (this == currentStorey) { 		// deleting current storey, change up or down to new current
			currentStorey = newStorey;
			cc.ChangeStorey (currentStorey, true);
		}
		RemoveFromList ();
	}
		
	public void DropStoreysAbove()
	{
		Storey sAbove = nextAbove;
		if (sAbove == null)
			return;
		// Every storey above drops by the gap to the next storey. With this storey at 0 and
		// storeys above at 2.6 and 5.2, the upper two move to 0 and 2.6.
		float del = sAbove.GetElevation () - GetElevation ();
		for (; sAbove != null; sAbove = sAbove.nextAbove) {
			Vector3 pos = sAbove.transform.localPosition;
			pos.y -= del;
			sAbove.transform.localPosition = pos;
		}
	}

	public void RegenerateExteriorWalls()
	{
		for (Wall w = firstWall; w != null; w = w.nextWall) {
			if (w.HasExteriorSide())
				w.NeedUpdate ();
		}
	}

    public void RequestUpdateObjectHeights()
    {
        for (ObjectInfo objInf = firstObject; objInf != null; objInf = objInf.nextInStorey) {
            var column = objInf.GetColumn();
            if (column != null)
                column.RequestUpdateHeight();
            var stairs = objInf.GetStairs();
            if (stairs != null)
                stairs.RequestUpdateHeights();
        }
    }

    public void UnlockAllWallSides()
    {
        for (Wall w = firstWall; w != null; w = w.nextWall) {
            w.wallVecs[0].UnlockLength();
			w.wallVecs[1].UnlockLength();
        }
    }

    // ===============================================================
	// update storey heights

	static public void RequestUpdateStoreyHeights()
	{
		// The work is deferred until UpdateStoreyHeights.
		needUpdateStoreyHeights = true;
	}

	// ceilingHeight is the max wallHeight in storey
	public void OnCeilingHeightChanged()
	{
		// Marks this storey so its ceiling strips are redrawn on the next restack.
		ceilingHeightChanged = true;
		RequestUpdateStoreyHeights ();
	}

	// insert space between storeys to make room for ceiling heights
	// uniform space is inserted between storeys (ceilingToFloor), e.g. 20cm
	// all interior storeys have a wall, floor, and ceiling
	static public void UpdateStoreyHeights()
	{
		// Requests are coalesced: any number of calls to RequestUpdateStoreyHeights cause one
		// restack here.
		if (needUpdateStoreyHeights == false)
			return;
		needUpdateStoreyHeights = false;

		// Storeys are stacked bottom-up, each starting at the previous storey's ceiling plus
		// ceilingToFloor. With 2.4 ceilings and a 0.2 gap, the storeys sit at 0, 2.6 and 5.2.
		float height = 0f;	
		for (Storey s = lowest; s != null; s = s.nextAbove)
		{
			Vector3 pos = s.transform.localPosition;						// sets elevation of lowest storey
			for (Wall w = s.firstWall; w != null; w = w.nextWall) {
				MainSystem.inBayObjects.OnWallUpdated (w);
			}
			pos.y = height;
			s.transform.localPosition = pos;
			// CalcCeilingHeight also stores ceilingHeight, so it must run before any code reads
			// GetCeilingHeight for this storey.
			height += s.CalcCeilingHeight () + ReadIFC.self.ceilingToFloor;
			// Only storeys flagged by OnCeilingHeightChanged get their ceiling strips redrawn.
			if (s.ceilingHeightChanged) {
				for (Wall w = s.firstWall; w != null; w = w.nextWall) {
					if (w.HasCeilingStrip ())
						w.NeedUpdate ();
				}
				s.ceilingHeightChanged = false;
			}
		}
		CameraController.self.UpdateCeilingVisibility ();
	}

	public static void RearrangeStoreys(List<Storey> storeys, bool topDown = false, bool undoable = true, Storey oldHighestStorey = null)
    { 
		var cc = CameraController.self;
        if (undoable)
            for (Storey s = lowest; s != null; s = s.nextAbove)
                UndoAction.Add(UndoType.ReorderStoreys, s.gameObject);

        // This reverses the caller's list in place.
        if (topDown)
			storeys.Reverse();

        // remember oldHighestStorey before we remove them from the list
        if (oldHighestStorey == null)
            oldHighestStorey = highest;
        // Each storey is unlinked and re-appended at the top, so afterwards the list follows the
        // order of storeys, bottom first. Storeys not in the list stay below them.
        for (int i = 0; i < storeys.Count; i++) {
            Storey s = storeys[i];
            s.transform.SetSiblingIndex(0);   // gameObject in lowest is first child of Building in hierarchy, for rendering order
            s.RemoveFromList();
            s.AddToList();
        }
		cc.UpdateStoreyVisibility (null);
		RequestUpdateStoreyHeights ();
		// The old and the new top storey both need their exterior walls rebuilt.
		if (oldHighestStorey != highest) {
			if (oldHighestStorey != null)
				oldHighestStorey.RegenerateExteriorWalls ();
			if (highest != null)
				highest.RegenerateExteriorWalls ();
		}
		Toolbar.levelMenu.PopulateLevelsMenu ();
		Toolbar.levelMenu.OnLevelUpdate ();
        Toolbar.NeedRoomUpdate();
		if (cc.currentStorey != null) {        
			cc.minimap.DoOnSceneLoad (cc.currentStorey.transform); // also called when rearranging storeys to get map lookup dictionary updated
		}
	}

	// ===============================================================
	// create room object

	// create a room in this storey, with no content yet
	public ArchRoom CreateRoomObject(string roomName)
	{
		GameObject obj = Multiplayer.Instantiate(ReadIFC.self.roomPrefab, roomName, transform, -1); // add as parent so it get deletedw when Storey is
		ArchRoom rm = obj.GetComponent<ArchRoom>();
		rm.InitNewRoom (this);
		rm.roomName = roomName;
		return rm;
	}

	// ===============================================================
	// for debugging

	public void LogStorey()
	{
		bool doHighlight = (this == currentStorey);
		Utils.Log((doHighlight ? ">" : " ") + "Storey " + index + ": " + name + 
			", elevation " + GetElevation() + ", height " + GetCeilingHeight() + 
			", " + GetNumInteriorRooms() + " rooms, GEA " + GetGEA() + ", GIA " + GetGIA () + ", NIA " + GetNIA () 
		);
	}

	public static void LogAllStoreys(string title = null)
	{
		Utils.Log(((title == null) ? "" : title + ": ") + "There are " + GetNumStoreys() + " storeys");
		for (Storey s = highest ; s != null; s = s.nextBelow) {
			s.LogStorey();
		}
	}

	// ===============================================================
	// write and read

	public void Write(ApexFormat io, short flags = 2048, bool deep = true)
	{		
		io.WriteObjectHeader (Token.Storey, flags, gameObject);
		// The index is stored as a short.
		io.WriteShort((short) index);
		io.WriteVector3 (storey2Dposition, true);
		// A shallow write stops after the header, index and 2D position, so it has no content
		// group.
		if (!deep) {
			return;
		}

		io.WriteGroupStart (Token.CurrentStorey, gameObject);

		// write children
		for (Wall w = firstWall; w != null; w = w.nextWall) { 
			w.Write (io, flags);
		}
		for (ArchRoom rm = firstRoom; rm != null; rm = rm.nextRoom) { 
			rm.Write (io, flags);
		}
		ObjectInfo.WriteChildObjects (io, transform, flags);

		io.WriteGroupEnd (Token.CurrentStorey);
	}

	public static GameObject Read(ApexFormat io, short flags = 2048)
	{
		string name;
		int viewId;
		Storey st;
		GameObject obj = io.ReadObjectHeader (flags, out name, out viewId);

		// Flag 1024 skips the storey's content group. OnDelete records its undo with this flag.
		if (Utils.HasBit (flags, 1024))
			io.skipNextGroup = true;

		// This is built once per read, from the storeys that exist before reading. Later storeys
		// are appended as they are created.
		if (io.storeyOrder == null) {
			io.storeyOrder = new List<Storey>();
			for (Storey s = Storey.lowest; s != null; s = s.nextAbove)
				io.storeyOrder.Add (s);
		}

		st = null;
		// Flag 2048 creates a new storey. Otherwise the header must resolve to an existing object.
		if (Utils.HasBit (flags, 2048)) {
			st = AddStorey (name, viewId);
			io.storeyOrder.Add (st);
			obj = st.gameObject;
		} else {
			if (obj != null)
				st = obj.GetComponent<Storey> ();
		}

		if (st == null || obj == null)
			return null;

		// When undelete structure, we recreate storey, so index becomes end of list.
		// So we get the original desired index, and move storey to insertion point in list that will result in orignal desired order
		int iStorey = io.storeyOrder.IndexOf (st);
		// Always read, even when ignored for pastes, so the stream stays aligned.
		int storeyIndex = io.ReadShort("storeyIndex");
		if (io.readType != ReadType.Paste || !Utils.HasBit (flags, 2048)) {
			// The storey is moved to its stored index in storeyOrder, but only if that index is
			// within range.
			if (storeyIndex >= 0 && storeyIndex != iStorey) {
				if (iStorey >= 0)
					io.storeyOrder.RemoveAt (iStorey);			// remove from the current location
				if (storeyIndex <= io.storeyOrder.Count)
					io.storeyOrder.Insert (storeyIndex, st);	// insert at the new location
			}
		}

		if (io.readType == ReadType.Paste)
			st.storey2Dposition = Vector3.zero;
		else 
			st.storey2Dposition = io.ReadVector3 ("2DPosition", true);

		return obj;
	}

	// used by floorplanner, for ceiling heights
	public void DrawHalfWalls(int whichSide)
	{
		for (Wall w = firstWall; w != null; w = w.nextWall) {
			w.DrawHalfWall (whichSide);
		}
	}

	// debug - draws rooms with low ceilings
	public void DebugDrawLowCeilings(float height, bool wantAboveNotBelow = false)
	{
		for (ArchRoom rm = null; (rm = ForEachInteriorRoom (rm)) != null; ) {
			rm.DebugDrawLowCeiling (height, wantAboveNotBelow);
		}
	}
}
