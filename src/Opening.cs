/*
 * Models a rectangular hole cut into a wall. It is stored as distances along the wall's path
 * (startDist to endDist) and heights (bottom to top), together with the door, window or empty
 * object attached to it and two sets of trims, one per wall side: architrave, sill and apron. The
 * constructor registers the opening with its parent wall, and AttachOpening later binds the scene
 * object, chooses door or window trim profiles and parents the object under the wall. Geometry
 * helpers turn that span into wall-local, storey-space or curved-arc points, and into rects padded
 * by trim sizes that feed hit tests and skirting breaks. Snapping, resizing, dimension lines, undo
 * and the Write/Read pair all work on the same four span fields, and Read consumes values in the
 * order Write emits them.
 */
using UnityEngine;
using System.Collections.Generic;
using Walkthrough2D;
using Walkthrough2D.AreaModule;

/// <summary>
/// CompareTo orders openings by where they begin along the wall, so sorting a wall's list runs from
/// the wall's start toward its end.
/// </summary>
[System.Serializable]
public class Opening : System.IComparable<Opening>
{
	/// <summary>
	/// Tolerance shared by IsValid, SnapToHorizontalLine and BreakSkirting; with 0.001, an opening
	/// 0.0005 wide fails IsValid.
	/// </summary>
	private float eps = 0.001f;
	public static float MINIMUM_WIDTH = 0.1f;
	public static float MINIMUM_HEIGHT = 0.1f;

	//  Globals 
	private float _minimumSize = 0.1f;

	/// <summary>
	/// This opening's own top, bottom, start and end snap lines; the Snap methods compare the
	/// passed line against these by reference to decide which edge moves.
	/// </summary>
	public OpeningSnapLineGroup snapLines {get; private set;} = null;
	/// <summary>
	/// Per-side helpers at index 0 and 1, set by SetSides and cleared by DestroySides; Write reads
	/// both entries, so they must be set before saving.
	/// </summary>
	public OpeningSide[] oSides {get; private set;} = null;

	#region Flags
	/// <summary>
	/// Bit set of OpeningFlags, changed only through SetBit and ClearBit below.
	/// </summary>
	public int flags {get; private set;} = 0;
	#endregion

	//  Globals
	public EmptyOpening emptyOpening {get; private set;} = null;

	//  Opening params
	public Wall wall = null;					//  The parent wall for this hole
	/// <summary>
	/// ArcWidth is endDist minus startDist, so 1.0 and 2.5 give a width of 1.5 along the wall path.
	/// </summary>
	public float startDist = 0f;				//  Along the wall's path
	public float endDist = 1.0f;

	/// <summary>
	/// Heights from the wall base; Height is top minus bottom, and AttachOpening treats a bottom at
	/// or below zero with no window as a door opening.
	/// </summary>
	public float bottom = 0.0f;
	public float top = 1.0f;

	/// <summary>
	/// DimensionPlaster returns endDimensionPlaster minus startDimensionPlaster.
	/// </summary>
	public float startDimensionPlaster = 0f;
	public float endDimensionPlaster = 0f;

	public GameObject[] sides;

	//  Globals
	public Window window {get; private set;} = null;
	/// <summary>
	/// True only when a Window is attached and it carries a bay builder, so the bay properties
	/// below give null or false for doors and empty openings.
	/// </summary>
	public bool isBay
	{
		get{ return window!=null && window.bayWindow!=null;}
	}
	public BayWindow3DBuilder bay
	{
		get
		{
			if(!isBay)
				return null;
			return window.bayWindow;
		}
	}
	public bool HasBayFloor
	{
		get { return isBay && bay.isOnFloor; }
	}
	public bool HasBayCeiling
	{
		get { return isBay && bay.isOnCeiling; }
	}
	/// <summary>
	/// True when the bay reaches either the floor or the ceiling.
	/// </summary>
	public bool HasBayVerticalExtend
	{ get { return HasBayFloor || HasBayCeiling; } }

	/// <summary>
	/// Counts as touching the wall's internal height when top is within 0.001 of it; top 2.4995 on
	/// a 2.5 wall qualifies.
	/// </summary>
	public bool isOnTopLimit
	{
		get {
			return Mathf.Abs(wall.internalHeight - top) < 0.001f;
		}
	}

	public Door door {get; private set;} = null;
	public bool isDoor
	{
		// Reads emptyOpening without a null check, so an object must already be attached; true for
		// a flagged door opening or an attached Door component.
		get {return emptyOpening.isDoorOpening || door!=null;}
	}
	public bool isWindow
	{
		get {return emptyOpening.isWindowOpening || window!=null;}
	}
	public bool isEmpty
	{
		// An attached plain EmptyOpening with no door or window still counts as empty.
		get { return door==null && window==null; }
	}

	//  Architrave stuff
	//	Dimensions, 0=left side, 1=right side

	//  Skirting stuff
	//  Acts as the sill or apron
	//  Not to be confused with wall window_rim sill

	public Skirting[] arch;
	/// <summary>
	/// Each trim array holds one entry per wall side; AttachOpening sets the sill and apron entries
	/// to null for door openings.
	/// </summary>
	public Skirting[] sill;
	public Skirting[] apron;

	/// <summary>
	/// Scene object slots per side, all null after construction.
	/// </summary>
	public GameObject[] archObj;
	public GameObject[] sillObj;
	public GameObject[] apronObj;

	public float minimumSize
	{
		get { return _minimumSize; }
	}
		
	/// <summary>
	/// Shared by every Show method: each draws into this one object and DestroyDimensions clears
	/// it, so showing one set of measurements replaces the previous set.
	/// </summary>
	public Dimension3D dimensions = null;

	/// <summary>
	/// Indexed by MaterialIndex and sized to Count (5) in the constructor.
	/// </summary>
	public MaterialReference[] materialRefs;

	/// <summary>
	/// Count sizes materialRefs; Default (-1) means "same slot as the target" in CopyMaterialFrom,
	/// and GetMaterialRef returns null for it.
	/// </summary>
	public enum MaterialIndex : int
	{
		Panel = 0,
		Architrave = 1,
		Sill = 2,
		Apron = 3,
		WallRim = 4,
		Count = 5,
		Default = -1,
	}

	public enum SIDES : int
	{
		TOP = 0,
		BOTTOM = 1,
		START = 2,
		END = 3,
	}

	/// <summary>
	/// Null until AttachOpening has stored an object.
	/// </summary>
	public GameObject wallRim
	{
		get
		{
			if(emptyOpening == null)
				return null;
			return emptyOpening.wallRim;
		}
	}

	[HideInInspector]
	public Opening copiedFrom = null;

	//  Constructor
	public Opening(Wall parentWall)
	{
		// Starts from a unit span (0..1 along, 0..1 up) before registering; a null wall leaves the
		// opening off any list, so Index returns -1.
		flags = 0;

		startDist = 0.0f;
		endDist = 1.0f;
		bottom = 0.0f;
		top = 1.0f;
		window = null;
		door = null;
		emptyOpening = null;
		wall = parentWall;
		if(wall!=null)
		{
			// Registration adds this opening to the wall's list and flags the wall to rebuild.
			wall.openings.Add(this);
			wall.NeedUpdate();
		}

		arch = new Skirting[2];
		sill = new Skirting[2];
		apron = new Skirting[2];

		archObj = new GameObject[2];
		sillObj = new GameObject[2];
		apronObj = new GameObject[2];

		for (int i = 0; i < 2; ++i)
		{
			// The loop index ties each Skirting to wall side 0 or 1.
			arch[i] = new Skirting(this, i, ProfileType.DOOR_ARCH, true, 1f);
			sill[i] = new Skirting(this, i, ProfileType.SILL, true, 1f);
			apron[i] = new Skirting(this, i, ProfileType.APRON, true, 1f);

			archObj [i] = null;
			sillObj [i] = null;
			apronObj [i] = null;
			new Skirting(this, ProfileType.DOOR_ARCH);
		}
		materialRefs = MaterialReference.CreateArray((int)MaterialIndex.Count);
		// Created last because the group is built from this opening.
		snapLines = new OpeningSnapLineGroup(this);
	}

	public OpeningSide GetOpeningSide(WallSide side)
	{
		// Side indexes other than 0 or 1 log an error and return null instead of indexing oSides.
		int sideIndex = side.GetSideIndex();
		if (sideIndex < 0 || sideIndex > 1)
		{
			Utils.LogError("Unable to find related side");
			return null;
		}
		return oSides [sideIndex];
	}

	public void LogOpening(string title = null)
	{
		// A null title gives the prefix "Opening ".
		string message;
		if (title != null)
			message = title + ": ";
		else
			message = "Opening ";
		message += description;
		Utils.Log(message);
	}

	public string description
	{
		get
		{
			// Needs a non-null wall, since it reads the wall's first vector name.
			return name + ": id " + Multiplayer.GetNetIdString(GetGameObject())
				+ ", start " + startDist + ", end " + endDist+", "+wall.wallVecs [0].ShortName ();
		}
	}

	public void OnCreationComplete()
	{
		// Clears the camera's new-item flag and rebuilds sides; the creation undo step and area
		// update are recorded only when a scene object exists.
		CameraController.self.createdNewItem = false;
		GameObject go = GetGameObject();
		OpeningSide.UpdateSides(this);
		if(go != null)
		{
			UndoAction.Add(UndoType.CreateOpening, go, (short)BaseFlags.Created, true, null);
			MainSystem.recentUpdatedArea.AddOpening(this);
		}
	}

	//  Returns whether the opening is valid (i.e. has a successful size)`
	public bool IsValid()
	{
		// With eps 0.001, a start of 1.0 and an end of 1.0005 fail while an end of 1.002 passes;
		// top and bottom are tested the same way.
		return endDist > startDist + eps && top > bottom + eps;
	}

	/// <summary>
	/// Moves the opening vertically so that one of its own horizontal edges lies on
	/// nearestSnapLine, keeping Height unchanged; bottom 0.9 and top 2.1 snapped by the bottom to y
	/// 1.0 become 1.0..2.2.
	/// </summary>
	public void SnapToHorizontalLine(ParametricSnapLine nearestSnapLine, ParametricSnapLine myHorizontalLine)
	{
		if (!snapLines.IsLineOnGroup(myHorizontalLine))
		{
			Debug.LogError("Passed Horizontal line is invalid or not recognized by this opening");
			return;
		}
		ComputeHorizontalSnaps(nearestSnapLine, myHorizontalLine, out float newTop, out float newBottom);

		bool hasDoorSills = false;
		// Looks at both sides for an enabled apron or sill.
		for (int i = 0; i < apron.Length; i++)
		{
			if ((apron[i] != null && apron[i].isEnabled) || (sill[i] != null && sill[i].isEnabled))
			{
				hasDoorSills = true;
				break;
			}
		}
		// A snap that would put the bottom at zero is refused while a sill or apron is enabled and
		// no bay reaches the floor, so the span stays as it was.
		if (Utils.AlmostEqual(newBottom, 0, eps) && !HasBayFloor && hasDoorSills)
		{
			return;
		}
		    
		// Any bay that reaches the ceiling keeps its vertical position, whatever line was snapped.
		if (HasBayCeiling)
		{
			return;
		}
		top = newTop;
		bottom = newBottom;
	}

	/// <summary>
	/// Takes the target height from the snapped line's start y; if mySnapLine is neither this
	/// group's top nor bottom, the current top and bottom come back unchanged.
	/// </summary>
	private void ComputeHorizontalSnaps(ParametricSnapLine snappedLine, ParametricSnapLine mySnapLine, out float topResult, out float bottomResult)
	{
		bottomResult = bottom;
		topResult = top;
		float snappedY = snappedLine.start.y;
		if (mySnapLine == snapLines.bottom)
		{
			bottomResult = snappedY;
			topResult = bottomResult + Height();
		}
		else if (mySnapLine == snapLines.top)
		{
			topResult = snappedY;
			bottomResult = topResult - Height();
		}
	}


	public void SnapToVerticalLine(ParametricSnapLine nearestSnapLine, ParametricSnapLine myVerticalLine)
	{
		// Lines on another wall are ignored silently, before the group check runs.
		if(!nearestSnapLine.IsOnSameWall(myVerticalLine))
			return;
		if (!snapLines.IsLineOnGroup(myVerticalLine))
		{
			Debug.LogError("Passed Vertical Line is invalid or not recognized by this opening");
			return;
		}
		ComputeVerticalSnaps(nearestSnapLine, myVerticalLine, out float newStart, out float newEnd);
		startDist = newStart;
		endDist = newEnd;
		
	}

	/// <summary>
	/// Same shape as the horizontal case along x: snapping the start to x 3.0 with ArcWidth 1.2
	/// gives 3.0..4.2, while snapping the end to 3.0 gives 1.8..3.0.
	/// </summary>
	private void ComputeVerticalSnaps(ParametricSnapLine snappedLine, ParametricSnapLine mySnapLine, out float startResult, out float endResult)
	{
		startResult = startDist;
		endResult = endDist;
		float snappedX = snappedLine.start.x;
		if (mySnapLine == snapLines.start)
		{
			startResult = snappedX;
			endResult = snappedX + ArcWidth();
		}
		else if (mySnapLine == snapLines.end)
		{
			endResult = snappedX;
			startResult = endResult - ArcWidth();
		}
	}
    
	public bool HasBit(OpeningFlags bit)
	{
		return Utils.HasBit(flags, (int)bit);
	}
	public void ClearBit(OpeningFlags bit)
	{
		flags = Utils.ClearBits(flags, (int)bit);
	}
	public void SetBit(OpeningFlags bit)
	{
		flags = Utils.SetBits(flags, (int)bit);
	}

	public MaterialReference GetMaterialRef(MaterialIndex materialIndex)
	{
		int idx = (int)materialIndex;
		// Out-of-range indexes, including Default and Count, return null instead of throwing.
		if (idx < 0 || idx >= materialRefs.Length)
			return null;
		return materialRefs[idx];
	}

	public void CopyMaterialFrom(MaterialIndex toIndex, Opening fromVec, MaterialIndex fromIndex = MaterialIndex.Default)
	{
		// Default copies from the same slot as the target; the target slot is dereferenced
		// directly, so toIndex must be in range.
		if (fromIndex == MaterialIndex.Default)
			fromIndex = toIndex;
		GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex), null);
	}

	public void CopyAllMaterialsFrom(Opening fromVec)
	{
		// Copies slot for slot over this opening's own array length.
		for (int fromIndex = 0; fromIndex < materialRefs.Length; ++fromIndex)
		{
			CopyMaterialFrom((MaterialIndex)fromIndex, fromVec);
		}
	}

	//  Returns the square that this hole cuts on its parent wall
	public Rect GetParametricRect(WallSide archWallSide = null)
	{
		// Absolute values keep the size positive even if start and end or top and bottom are
		// swapped; x comes from the start point mapped back to parametric space.
		float width = System.Math.Abs (endDist - startDist);
		float height = System.Math.Abs (top - bottom);

		Vector3 start, end;
		GetEndPoints (out start, out end);
		start = wall.WallSpaceToParametric (start);
		end = wall.WallSpaceToParametric (end);

		Rect openingRect = new Rect(start.x, bottom, width, height);

		// With no side given, the bare cut is returned; otherwise it grows by the trim borders on
		// all four edges.
		if (archWallSide == null)
			return openingRect;

		int sideIndex = archWallSide.GetSideIndex();
		float leftBorder, rightBorder, bottomBorder, topBorder;

		GetOpeningBorders (out leftBorder, out rightBorder, out bottomBorder, out topBorder);

		return Rect.MinMaxRect (openingRect.xMin-leftBorder, openingRect.yMin-bottomBorder, openingRect.xMax+rightBorder, openingRect.yMax+topBorder);
	}

	public Rect GetOpeningParametricRect(int sideIndex = -1, bool withBorder = false)
	{
		// Built straight from the stored span; a negative sideIndex makes the borders use the
		// larger of both sides.
		Rect openingRect = Rect.MinMaxRect (startDist, bottom, endDist, top);
		if (withBorder)
			openingRect = GetOpeningRectWithBorder(openingRect, sideIndex);

		return openingRect;
	}

	public Rect GetOpeningParametricRect(WallSide side = null, bool withBorder = false)
	{
		// A null side maps to index 0, not -1, so this overload never asks for the both-sides
		// maximum.
		int sideIndex = side != null ? side.GetSideIndex() : 0;
		return GetOpeningParametricRect(sideIndex, withBorder);
	}

	public Rect GetOpeningRectWithBorder(Rect openingRect, int sideIndex = -1)
	{
		GetOpeningBorders(out float leftBorder, out float rightBorder, out float bottomBorder, out float topBorder, sideIndex);
		
		// Span 1.0..2.0, bottom 0.8 and top 2.0 with side borders 0.1, bottom border 0.2 and top
		// border 0.1 give x 0.9, y 0.6, width 1.2 and height 1.5.
		return new Rect (openingRect.xMin - leftBorder, openingRect.yMin - bottomBorder, openingRect.width + leftBorder + rightBorder, openingRect.height + bottomBorder + topBorder);
	}
	public void GetOpeningBorders(out float leftBorder, out float rightBorder, out float bottomBorder,out float topBorder, int sideIndex = -1)
	{
		// The left and right edges get the architrave width (plus sill depth for windows), the
		// bottom gets sill plus apron height, and the top gets the architrave height.
		float leftAdjustment = 0;
		float rightAdjustment = 0;

		//Modification to left or right border when sliding cavity door
		if (door != null)
		{
			// A sliding cavity door widens both side borders by its own ArcWidth; a 0.9 door with
			// 0.07 trim gives 0.97 on each side.
			if (door.type == Door.Type.SlideCavity)
			{
				rightAdjustment = leftAdjustment = ArcWidth();
			}
		}

		float totalArcWidth = GetTotalArchWidth(sideIndex);

		leftBorder = totalArcWidth + leftAdjustment;
		rightBorder = totalArcWidth + rightAdjustment;

		bottomBorder = GetTotalBottomArchHeight(sideIndex);
		topBorder = GetTotalTopArchHeight(sideIndex);
	}

	public Bounds GetOpeningBounds()
	{
		// The centre is the midpoint of the storey-space end points, raised to the opening's
		// mid-height.
		float height = Mathf.Abs(top - bottom);
		GetWorldEndPoints(out Vector3 startPt, out Vector3 endPt);
		Vector3 center = (startPt + endPt) / 2f;
		center.y = bottom + height / 2f;

		Vector3 rotateVec = (endPt - startPt).normalized;
		float angle = -Mathf.Atan2(rotateVec.z, rotateVec.x);
		// Rotation angle is derived from the start-to-end direction of the world end points.
		Quaternion rotate = Quaternion.Euler(0f, Utils.RadToDeg(angle), 0f);

		// The end points are taken again with the depth pushed 0.5 one way for the start and 0.5
		// the other way for the end, and these rotated points give the box's width and depth.
		GetEndPoints(out startPt, out endPt, null, 0.5f);
		Vector3 startPtWall = wall.WallToStoreySpace(startPt);
		startPtWall = rotate * startPtWall;

		GetEndPoints(out startPt, out endPt, null, -0.5f);
		Vector3 endPtWall = wall.WallToStoreySpace(endPt);
		endPtWall = rotate * endPtWall;

		float width = Mathf.Abs(startPtWall.x - endPtWall.x);
		float depth = Mathf.Abs(startPtWall.z - endPtWall.z);

		return new Bounds(center, new Vector3(width, height, depth));
	}


	//  IComparable implementation
	public int CompareTo(Opening opening)
	{
		// A null opening sorts before any real one.
		if (opening == null) return 1;
		return startDist.CompareTo(opening.startDist);
	}

	//  Equality operator
	public bool SameAs(Opening op)
	{
		// Exact float comparison of the four span fields only; attachments, trims and materials
		// are ignored, and op must be non-null.
		return
			startDist == op.startDist &&
			endDist == op.endDist &&
			bottom == op.bottom &&
			top == op.top;
	}

	public int Index()
	{
		// Linear search by reference; returns -1 when there is no wall or the wall's list lacks
		// this opening, and Delete relies on it to remove itself.
		if (wall != null)
		{
			for (int i = 0; i < wall.openings.Count; ++i)
			{
				if (wall.openings[i] == this)
					return i;
			}
		}
		return -1;
	}

	public string name
	{
        get
        {
            // Falls back to "Opening" until an object is attached.
            if (emptyOpening != null)
                return emptyOpening.name;
            return "Opening";
        }		
	}
	public float ChordWidth()
	{
		// Straight-line distance between the end points at the wall's mid radius; on a curved wall
		// it differs from ArcWidth, which is measured along the path.
		GetEndPoints(out Vector3 start, out Vector3 end);
		return (end - start).magnitude;
	}
	public float ArcWidth()
	{
		return endDist - startDist;
	}
	public float DimensionPlaster()
	{
		return endDimensionPlaster - startDimensionPlaster;
	}
	public float Height()
	{
		return top - bottom;
	}
	public BaseObject GetBaseObject()
	{
		// Null until AttachOpening has run, as are the object and transform below.
		return emptyOpening;
	}
	public GameObject GetGameObject()
	{
		if (emptyOpening != null)
			return emptyOpening.gameObject;
		return null;
	}
	public Transform GetTransform()
	{
		if (emptyOpening != null)
			return emptyOpening.transform;
		return null;
	}

	public WallSide GetWallSide(int whichSide)
	{
		if (wall == null)
			return null;
		// Passes this opening to the wall so that its side lookup can take the opening into
		// account.
		return wall.GetSide(whichSide, null, this);
	}

	public float GetHeightOffset()
	{
		// Takes the larger of the two adjoining rooms' floor offsets and never goes below zero:
		// rooms at 0.05 and 0.15 give 0.15, while two negative offsets give 0.
		float highestOffset = 0f;

		WallSide currentWallSide = GetWallSide(0);
		if (currentWallSide != null && currentWallSide.room != null && currentWallSide.room.floorHeightOffset > highestOffset)
			highestOffset = currentWallSide.room.floorHeightOffset;
		currentWallSide = GetWallSide(1);
		if (currentWallSide != null && currentWallSide.room != null && currentWallSide.room.floorHeightOffset > highestOffset)
			highestOffset = currentWallSide.room.floorHeightOffset;

		return highestOffset;
	}
	public void SetSides(OpeningSide side1, OpeningSide side2)
	{
		oSides = new OpeningSide[2];
		oSides[0] = side1;
		oSides[1] = side2;
	}
	public void DestroySides()
	{
		// A second call returns early because oSides has been reset to null.
		if(oSides == null)
			return;

		Object.Destroy(oSides[0].gameObject);
		Object.Destroy(oSides[1].gameObject);
		oSides = null;
	}

	public void AttachOpening(EmptyOpening _anyOpening, bool undoable = true)
	{
		// Clears the back-reference of the previous door or window, then stores the new object in
		// door or window by its runtime type, so the other field becomes null.
		if (door != null)
		{
			door.opening = null;
		}
		door = _anyOpening as Door;

		if (window != null)
		{
			window.opening = null;
		}
		window = _anyOpening as Window;

		CameraController.self.InformNewOpening (this);
		SceneTrackers.CreateOpening(this);
		OpeningSide.UpdateSides(this);
		emptyOpening = _anyOpening;
		emptyOpening.opening = this;
		// Parents the object to the wall while keeping its local coordinates.
		emptyOpening.transform.SetParent(wall.transform, false);

		emptyOpening.isDoorOpening = false;
		// Recomputed on every attach, so an empty opening resting on the floor is marked as a door
		// opening and gets door trims.
		if (emptyOpening.opening.bottom <= 0 && window == null)
			emptyOpening.isDoorOpening = true;

		ProfileType archType = ProfileType.WINDOW_ARCH;
		// Door openings use the door architrave; window and empty openings use the window
		// architrave, sill and apron profiles.
		if (isDoor)
			archType = ProfileType.DOOR_ARCH;

		for (int i = 0; i < 2; i++)
		{
			arch[i].type = archType;

			TextAsset asset;
			if (archType == ProfileType.DOOR_ARCH)
			{
				asset = ReadIFC.self.doorArchAsset;
			}
			else
			{
				asset = ReadIFC.self.windowArchAsset;
			}

			string profilePath = null;
			// A missing asset leaves the profile path null.
			if (asset != null)
				profilePath = "Profiles/Skirting/" + asset.name;

			arch[i].SetProfile(profilePath, ReadIFC.self.profileScale, UndoType.Unknown, null, false);

			if (archType == ProfileType.DOOR_ARCH)
			{
				// Door openings drop their sill and apron entries, which is why later loops check
				// these arrays for null.
				sill[i] = null;
				apron[i] = null;
			}
			else
			{
				profilePath = null;
				if (ReadIFC.self.sillAsset != null)
					profilePath = "Profiles/Sill/" + ReadIFC.self.sillAsset.name;

				sill[i].SetProfile(profilePath, ReadIFC.self.profileScale, UndoType.Unknown, null, false);
				profilePath = null;
				if (ReadIFC.self.apronAsset != null)
					profilePath = "Profiles/Skirting/" + ReadIFC.self.apronAsset.name;

				apron[i].SetProfile(profilePath, ReadIFC.self.profileScale, UndoType.Unknown, null, false);
			}
		}

		// Applies the stored wall-rim material to the rim object.
		CameraController.ApplyMaterialReference(wallRim, GetMaterialRef(MaterialIndex.WallRim), ApplyType.NONE);
		// A window-type opening without a live Window component gets its sills switched off.
		if (emptyOpening.isWindowOpening && !window)
		{
			EnableAllSills(false, undoable);
		}
	}
	//  Places the window in the middle of the opening
	public void PutWindowOrDoorInOpening(WallAlign align, float zOffset = 0)
	{
		Transform containerTransform = GetTransform();

		// Does nothing until an object is attached.
		if (containerTransform == null)
			return;

		WallSide side = null;
		// Centre alignment uses the wall's mid radius; ForwardSide takes the first side returned
		// by GetSides, and any other value takes the second.
		if (align != WallAlign.Centre)
		{
			wall.GetSides(
				out WallSide invisibleSketchWallSide, 
				out WallSide sketchSide,
				null,
				this,
				SideType.ForwardAndBackward
			);
			side = (align == WallAlign.ForwardSide) 
				? invisibleSketchWallSide
				: sketchSide;
		}

		GetEndPoints(
			out Vector3 startPoint, 
			out Vector3 endPoint, 
			side: side, 
			zOffset: zOffset
		);

		// The container sits at the start point unless a door hinges at its end.
		Vector3 pos = (door == null || door.hingeAtStart) ? startPoint : endPoint;

		// Raised by the higher of the two room floor offsets.
		pos.y += GetHeightOffset();

		containerTransform.localPosition = pos;
		Vector3 facing = endPoint - startPoint;
		float rot = Mathf.Atan2(facing.z, facing.x);
		// Y rotation is the negated start-to-end angle in degrees; a direction along +z (90°)
		// gives -90.
		containerTransform.localRotation = Quaternion.Euler(0, -Mathf.Rad2Deg * rot, 0);
	}

	public bool WantArchitrave(int sideIndex)
	{
		// False for null entries such as door sills.
		return arch[sideIndex] != null && arch[sideIndex].isEnabled;
	}

	public bool WantSill(int sideIndex)
	{
		return sill[sideIndex] != null && sill[sideIndex].isEnabled;
	}

	public bool BreakSkirting(float skirtingHeight, float archHeight, bool isCornice)
	{
		// A skirting is left intact when the opening's bottom is at or above its height; with 0.1
		// skirting, a window bottom of 0.9 returns false and a door at 0 returns true.
		if(!isCornice && bottom >= skirtingHeight - eps)
			return false;

		// For a cornice, wall heights are sampled one architrave height beyond each end; with 2.5
		// walls, a 0.1 cornice, top 2.1 and architrave 0.07, 2.17 stays under 2.4, so nothing
		// breaks.
		if(isCornice)
		{
			//  The cornice is above at this opening's window and door
			//  Then it should break it
			float doorHeight = wall.GetHeightAtDist(startDist - archHeight);
			float windowHeight = wall.GetHeightAtDist(endDist + archHeight);
			float openingHeight = top + archHeight;

			if(openingHeight <= doorHeight - skirtingHeight+eps && openingHeight <= windowHeight - skirtingHeight+eps)
				return false;
		}

		return true;
	}

	public bool ArchitraveHitsSkirting(float skirtingHeight, float archHeight, bool isCornice, int sideIndex)
	{
		// Only an enabled architrave on that side can interrupt the skirting.
		if(!WantArchitrave(sideIndex))
			return false;
		return BreakSkirting(skirtingHeight, archHeight, isCornice);
	}

	public List<Skirting> GetAllArchitraves()
	{
		// Collects the non-null trims one side at a time, so a door contributes only its two
		// architraves.
		List<Skirting> list = new List<Skirting> ();
		for (int side = 0; side < 2; ++side)
		{
			if (arch [side] != null)
				list.Add (arch [side]);
			if (sill [side] != null)
				list.Add (sill [side]);
			if (apron [side] != null)
				list.Add (apron [side]);
		}
		return list;
	}

	public void GetWorldEndPoints(out Vector3 startPt, out Vector3 endPt)
	{
		GetEndPoints(out Vector3 start, out Vector3 end);

		// Converts the wall-local end points into storey space.
		startPt = wall.WallToStoreySpace(start);
		endPt = wall.WallToStoreySpace(end);
	}
	public Vector3 GetCenter()
	{
		GetWorldEndPoints(out Vector3 start, out Vector3 end);
		// A midpoint of the end points, so on a curved wall it lies on the chord rather than on
		// the arc.
		return (start + end) / 2;
	}

	public void GetEndPoints(out Vector3 startPt, out Vector3 endPt, WallSide side = null, float zOffset = 0, bool flattened = false)
	{
		float start, end, radius;
		// Depth comes from the given side's radius or normal distance, or else from the wall's mid
		// radius plus zOffset; zOffset is ignored when a side is given.
		if(side!=null)
			radius = side.RadiusOrNormDist(flattened);
		else 
			radius = wall.MidRadius(flattened)+zOffset;
		// On an unflattened curved wall, path distances become angles around the arc centre: angle
		// = base ± dist / arcRadius, with the sign set by the winding, so arcRadius 4 and
		// startDist 2 turn 0.5 rad.
		if (wall.IsCurved() && !flattened)
		{
			Vector3 arcCentre = wall.arcCentre;
			arcCentre = wall.InverseTransformPoint(arcCentre);
			arcCentre.y = 0;

			float arcRadius = arcCentre.magnitude;

			// The base angle points from the arc centre toward the wall's local origin.
			float angle = Mathf.Atan2(-arcCentre.z, -arcCentre.x);
			if (wall.IsCurvedClockwise())
				start = angle - (startDist / arcRadius);
			else
				start = angle + (startDist / arcRadius);

			Vector3 dir = new Vector3 (Mathf.Cos (start), 0, Mathf.Sin (start));
			startPt = arcCentre + (dir * radius);

			if (wall.IsCurvedClockwise())
				end = angle - (endDist / arcRadius);
			else
				end = angle + (endDist / arcRadius);


			dir = new Vector3 (Mathf.Cos (end), 0, Mathf.Sin (end));
			endPt = arcCentre + (dir * radius);

			// Both points sit at the opening's bottom height.
			startPt.y = bottom;
			endPt.y = bottom;
		}
		else
		{
			// Straight or flattened walls map directly: x is the path distance and z is the depth.
			startPt = new Vector3 (startDist, bottom, radius);
			endPt = new Vector3 (endDist, bottom, radius);
		}
	}
	public Skirting GetSkirtingOfRoom(ApplyType type, ArchRoom room)
	{
		switch (type)
		{
			// Door and window architrave types share the arch array; unknown types return null.
			case ApplyType.DOOR_ARCH:
			case ApplyType.WINDOW_ARCH:
				return GetSkirtingOfRoom(arch, room);
			case ApplyType.SILL:
				return GetSkirtingOfRoom(sill, room);
			case ApplyType.APRON:
				return GetSkirtingOfRoom(apron, room);
				default:
				return null;
		}
	}

	public void EnableAllArchs(bool flag)
	{
		EnableAllSkirtings(arch, flag);
	}
	public void EnableAllAprons(bool flag)
	{
		EnableAllSkirtings(apron, flag);
	}
	public void EnableAllSills(bool flag, bool undoable = true)
	{
		EnableAllSkirtings(sill, flag, undoable);
	}

	private void EnableAllSkirtings(Skirting[] skirtings, bool enable, bool undoable = true)
	{
		int numSkirtings = skirtings.Length;
		for (int i = 0; i < numSkirtings; ++i)
		{
			// Every entry is dereferenced, so the array must hold no nulls; door openings have
			// null sills and aprons after AttachOpening.
			skirtings [i].EnableSkirting(enable, undoable);
		}
	}

	public Skirting GetApronOfRoom(ArchRoom room)
	{
		return GetSkirtingOfRoom (apron, room);
	}

	public Skirting GetSillOfRoom(ArchRoom room)
	{
		return GetSkirtingOfRoom (sill, room);
	}

	public Skirting GetArchOfRoom(ArchRoom room)
	{
		return GetSkirtingOfRoom (arch, room);
	}

	private Skirting GetSkirtingOfRoom(Skirting[] skirtings, ArchRoom room)
	{
		// Returns the first trim found inside the room, checking side 0 before side 1 and skipping
		// null entries.
		int numSkirtings = skirtings.Length;
		for (int i = 0; i < numSkirtings; ++i)
		{
			Skirting skirting = skirtings [i];
			if (skirting != null && skirting.IsInsideRoom (room))
				return skirting;
		}
		return null;
	}

	public void RequestWallRoomUpdates()
	{
		Wall wall = this.wall;
		// Queues the parent wall for rebuild; bay windows also ask the bay to rebuild room
		// geometry.
		CameraController.self.sketch.AddUpdatedWalls(wall);
		if (isBay)
			bay.RequestRoomGeometryUpdate();
	}

	public void Delete(bool updateUndo = false)
	{
		// Teardown runs in order: scene tracker, undo record, dimension lines, materials and
		// selection, trim objects, wall list entry, then the container.
		SceneTrackers.DestroyOpening(this);

		BaseObject bo = GetBaseObject();
		// A delete undo step is added when requested or while an undo action is open, unless the
		// object is already recorded; otherwise an open action only locates its existing node.
		if ((updateUndo || UndoAction.isOpen) && !bo.HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Add(UndoType.DeleteOpening, GetGameObject(), (short)BaseFlags.Deleted, true, null);
		}
		else if (UndoAction.isOpen)
		{
			UndoAction.FindCurrentNode(GetGameObject(), (short)BaseFlags.Deleted);
		}


		DestroyDimensions();

		Transform containerTransform = GetTransform();
		if (containerTransform != null)
		{
			Utils.DestroyMaterials(containerTransform.gameObject);
			if (CameraController.self.IsFocused(containerTransform.gameObject))
			{
				CameraController.self.Deselect();
			}
		}

		for (int i = 0; i < 2; ++i)
		{
			if (arch[i] != null)
				arch[i].DeleteSkirtingObjects();
			if (sill[i] != null)
				sill[i].DeleteSkirtingObjects();
			if (apron[i] != null)
				apron[i].DeleteSkirtingObjects();
		}
        // The opening leaves the wall's list and the wall is flagged to rebuild before the
        // container is unparented and destroyed.
        int index = Index();
        if (index != -1)
        {
            wall.openings.RemoveAt(index);
            wall.NeedUpdate();
        }
        if (containerTransform != null)
        {
            containerTransform.SetParent(null);
            Utils.DestroyObject(containerTransform.gameObject);
        }
	}

	public void StartChanging(UndoType undoType = UndoType.Unknown)
	{
		// Opens a long undo action and claims network ownership before any edit; a known undo type
		// also records the current state, and EndChanging closes the edit by queuing an area
		// update.
		UndoAction.StartLongAction();
		GameObject containerGameObject = GetGameObject();
		UndoMultiplayer.instance.RequestOwnershipAndSendLostOwnership(containerGameObject);

		if(undoType != UndoType.Unknown)
			UndoAction.Add(undoType, containerGameObject, (short)BaseFlags.NO_BIT, true);
	}
	public void EndChanging()
	{
		MainSystem.recentUpdatedArea.AddOpening(this);
	}
	public void Resize(float startSize, float endSize, float topSize, float bottomSize, 
		RectSide.SideResult resizable, bool isSlider)
	{
		// Slider edits write all four edges as given, while other edits change only the edges
		// flagged in resizable; in both cases the wall is flagged to rebuild.
		if(isSlider)
		{
			startDist = startSize;
			endDist = endSize;
			top = topSize;
			bottom = bottomSize;
		}
		else
		{
			if (resizable.left)
				SetStart(startSize);
			if (resizable.right)
				SetEnd(endSize);
			if (resizable.top)
				SetTop(topSize);
			if (resizable.bottom)
				SetBottom(bottomSize);
		}
		wall.NeedUpdate();
	}

	//  Set all dimensions
	public Opening SetStart(float start)
	{
		// These setters only write the field and return this for chaining; rebuilding the wall is
		// left to the caller.
		startDist = start;
		return this;
	}

	public Opening SetBottom (float bottom)
	{
		this.bottom = bottom;
		return this;
	}

	public Opening SetTop (float top)
	{
		this.top = top;
		return this;
	}

	public Opening SetEnd(float end)
	{
		endDist = end;
		return this;
	}

	public static void GenerateRect(float top, float bottom, float start, float end, ref Rect rect)
	{
		// Start and end go to x and bottom and top go to y; ApplyRect reads them back the same
		// way.
		rect.xMin = start;
		rect.xMax = end;
		rect.yMin = bottom;
		rect.yMax = top;
	}

	public Rect GetRect()
	{
		Rect rect = new Rect();
		GenerateRect(top, bottom, startDist, endDist, ref rect);
		return rect;
	}

	public static void ApplyRect(Rect rect, out float top, out float bottom, out float start, out float end)
	{
		start = rect.xMin;
		end = rect.xMax;
		bottom = rect.yMin;
		top = rect.yMax;
	}

	public void SetWallParent(Wall _wall)
	{
		// Changes the wall reference and reparents the container (keeping its world position)
		// without moving the opening between wall lists.
		wall = _wall;
		Transform wallTransform =
			wall != null ? wall.transform : null;
		Transform containerTransform = GetTransform();
		if (containerTransform!=null)
			containerTransform.SetParent(wallTransform);
	}


	public Vector3 GetWorldStartPt()
	{
		GetWorldEndPoints(out Vector3 start, out Vector3 end);
		return start;
	}
	public Vector3 GetWorldEndPt()
	{
		GetWorldEndPoints(out Vector3 start, out Vector3 end);
		return end;
	}
	public float GetArchHeight(int whichSide)
	{
		// Clamps the side to 0 or 1, so -3 reads side 0 and 5 reads side 1.
		whichSide = (int)Mathf.Clamp01(whichSide);
		if (arch == null)
			return 0f;
		else return arch[whichSide].GetHeight();
	}

	public float GetTotalTopArchHeight(int sideIndex = -1)
	{
		// A negative index returns the taller of the two architraves.
		if(sideIndex >= 0)
			return arch[sideIndex].GetHeight();
		return Mathf.Max(arch[0].GetHeight(), arch[1].GetHeight());
	}

	public float GetTotalBottomArchHeight(int sideIndex = -1)
	{
		// Doors have no bottom trim; otherwise sill and apron heights are summed per side, so 0.03
		// + 0.05 on side 0 and 0.06 on side 1 give 0.08 for index -1.
		if (isDoor)
			return 0;
		if(sideIndex >= 0)
			return sill[sideIndex].GetHeight()+apron[sideIndex].GetHeight();
		return Mathf.Max(sill[0].GetHeight()+apron[0].GetHeight(), sill[1].GetHeight()+apron[1].GetHeight());
	}
	public float GetTotalArchWidth(int sideIndex = -1)
	{
		float width0 = 0f;
		float width1 = 0f;
		// Side width is the architrave height plus, for windows, the sill depth; arch 0.07 and
		// depth 0.02 give 0.09, and any index other than 0 or 1 takes the larger side.
		if (isWindow)
		{
			width0 = sill[0].GetDepth();
			width1 = sill[1].GetDepth();
		}

		if(sideIndex==0)
			return arch[sideIndex].GetHeight()+width0;
		else if(sideIndex==1)
			return arch[sideIndex].GetHeight()+width1;
        return Mathf.Max(arch[0].GetHeight() + width0, arch[1].GetHeight() + width1);
	}

	public void DestroyDimensions()
	{
		if(dimensions != null)
		{
			dimensions.DestroyDimensions();
			dimensions = null;
		}
	}


	//  Handles all of the dimension visualisation
	public void ShowDistanceLinesFromWall(bool show, int whichSide = 0)
	{
		// Clears the existing size lines first, so this distance set is drawn from nothing.
		ShowSizeOfOpening(false, 0);

		if (!show || MainSystem.shared.sketchMode)
		{
			DestroyDimensions();
			return;
		}

		WallSide wallSide = GetWallSide(whichSide);
		Vector3 center = GetCenter();
		Vector3 wallStartPt = wallSide.start;
		Vector3 wallEndPt = wallSide.end;
		// For side 1, the hole's start and end swap so the left and right lines pair with that
		// side's wall ends.
		Vector3 holeStartPt = whichSide == 0? GetWorldStartPt() : GetWorldEndPt();
		Vector3 holeEndPt = whichSide == 0 ? GetWorldEndPt() : GetWorldStartPt();
		float heightOffset = wall.transform.position.y + GetHeightOffset();
		Vector3 holeVertStartPt = new Vector3(center.x, heightOffset + top, center.z);
		Vector3 holeVertEndPt = new Vector3(center.x, heightOffset + bottom, center.z);

		float floorOffset = wall.transform.position.y + wall.GetFloorOffset(whichSide);
		Vector3 wallVertStartPt = new Vector3(center.x, floorOffset, center.z);
		Vector3 wallVertEndPt = new Vector3(center.x, wall.transform.position.y + wall.internalHeight, center.z);

		float height = (holeVertStartPt - holeVertEndPt).magnitude / 2;

		// All horizontal markers share one height: the centre y plus half the opening height plus
		// the offset.
		wallStartPt.y = holeStartPt.y = wallEndPt.y = holeEndPt.y = center.y + height +heightOffset;

		bool needCreation = (dimensions == null);
		if (dimensions == null)
			dimensions = new Dimension3D(CameraController.self.camDimension);

		//  Need to clamp position of markers based on left or right
		if (wallStartPt.x > wallEndPt.x)
		{
			// Hole points are clamped into the box spanned by the wall side's ends on x and z
			// separately, whichever way the side runs, so markers stay within the wall.
			holeStartPt.x = Mathf.Clamp(holeStartPt.x, wallEndPt.x, wallStartPt.x);
			holeEndPt.x = Mathf.Clamp(holeEndPt.x, wallEndPt.x, wallStartPt.x);
		}
		else
		{
			holeStartPt.x = Mathf.Clamp(holeStartPt.x, wallStartPt.x, wallEndPt.x);
			holeEndPt.x = Mathf.Clamp(holeEndPt.x, wallStartPt.x, wallEndPt.x);
		}
		if (wallStartPt.z > wallEndPt.z)
		{
			holeStartPt.z = Mathf.Clamp(holeStartPt.z, wallEndPt.z, wallStartPt.z);
			holeEndPt.z = Mathf.Clamp(holeEndPt.z, wallEndPt.z, wallStartPt.z);
		}
		else
		{
			holeStartPt.z = Mathf.Clamp(holeStartPt.z, wallStartPt.z, wallEndPt.z);
			holeEndPt.z = Mathf.Clamp(holeEndPt.z, wallStartPt.z, wallEndPt.z);
		}
		// Wall end to opening edge on the left and right, ceiling to opening top above, and floor
		// to sill only for windows.
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Left, wallStartPt, holeStartPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Right, wallEndPt, holeEndPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Top, wallVertEndPt, holeVertStartPt, null,"Bars",20);
        if (emptyOpening.isWindowOpening || window != null)
            dimensions.DrawDimensionLine(Dimension3D.LinePosition.Bottom, wallVertStartPt, holeVertEndPt, null, "Bars", 20);

		//	Create linecontainer
		if (needCreation)
		{
			// First-time setup only; later calls reuse the same object and just redraw the lines.
			dimensions.updateOnly = true;
			dimensions.SetLinesParent(dimensions.go.transform);
			dimensions.ShowDimensionLabels();
		}
	}

	public void ShowSizeOfOpening(bool show, int whichSide = 0)
	{
		if (!show || MainSystem.shared.sketchMode)
		{
			DestroyDimensions();
			return;
		}

		float heightOffset = wall.transform.position.y + GetHeightOffset();
		Vector3 center = GetCenter();
		Vector3 startPt = GetWorldStartPt();
		Vector3 endPt = GetWorldEndPt();
		startPt.y = endPt.y = center.y;

		//  Move which point to show dimension over
		Vector3 diff = endPt - startPt;
		float distance = diff.magnitude;
		// The vertical line sits 20% of the way along the opening for side 0 and 80% otherwise.
		distance = whichSide == 0 ? distance * 0.2f : distance * 0.8f;
		diff.Normalize();
		Vector3 startPtInside = (diff * distance) + startPt;

		Vector3 holeVertStartPt = new Vector3(startPtInside.x, heightOffset + top, startPtInside.z);
		Vector3 holeVertEndPt = new Vector3(startPtInside.x, heightOffset + bottom, startPtInside.z);

		diff = holeVertStartPt - holeVertEndPt;
		distance = diff.magnitude;

		distance = distance * 0.10f;
		Vector3 vertStartPtInside = (diff * distance) + holeVertEndPt;

		startPt.y = endPt.y = vertStartPtInside.y;

		bool needCreation = (dimensions == null);
		if (dimensions == null)
			dimensions = new Dimension3D(CameraController.self.camDimension);


		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Horizontal, startPt, endPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Vertical, holeVertStartPt, holeVertEndPt, null, "Bars", 20);


		if (needCreation)
		{
			dimensions.updateOnly = true;
			dimensions.SetLinesParent(dimensions.go.transform);
			dimensions.ShowDimensionLabels();
		}
	}

	public void ShowHorizontalMeasurmentLines(bool show, int whichSide = 0)
	{
		if (!show || MainSystem.shared.sketchMode)
		{
			DestroyDimensions();
			return;
		}

		float heightOffset = wall.transform.position.y + GetHeightOffset();
		WallSide side = this.GetWallSide(whichSide);
		Vector3 center = GetCenter();
		Vector3 wallStartPt = side.start;
		Vector3 wallEndPt = side.end;
		Vector3 holeStartPt = whichSide == 0 ? GetWorldStartPt() : GetWorldEndPt();
		Vector3 holeEndPt = whichSide == 0 ? GetWorldEndPt() : GetWorldStartPt();
		Vector3 holeVertStartPt = new Vector3(center.x,  heightOffset + top, center.z);
		Vector3 holeVertEndPt = new Vector3(center.x, heightOffset + bottom, center.z);

		float height = (holeVertStartPt - holeVertEndPt).magnitude / 2;

		// The left, right and width lines all sit at the centre y plus half the opening height
		// plus the offset.
		wallStartPt.y = holeStartPt.y = wallEndPt.y = holeEndPt.y = center.y + height + heightOffset;

		bool needCreation = (dimensions == null);
		if (dimensions == null)
			dimensions = new Dimension3D(CameraController.self.camDimension);

		
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Horizontal, holeStartPt, holeEndPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Left, wallStartPt, holeStartPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Right, wallEndPt, holeEndPt, null, "Bars", 20);

		if (needCreation)
		{
			dimensions.updateOnly = true;
			dimensions.SetLinesParent(dimensions.go.transform);
			dimensions.ShowDimensionLabels();
		}
	}

	public void ShowVerticalMeasurmentLines(bool show, int whichSide = 0)
	{
		if (!show || MainSystem.shared.sketchMode)
		{
			DestroyDimensions();
			return;
		}

		float heightOffset = wall.transform.position.y + GetHeightOffset();
		Vector3 center = GetCenter();
		Vector3 holeVertStartPt = new Vector3(center.x, heightOffset + top, center.z);
		Vector3 holeVertEndPt = new Vector3(center.x, heightOffset + bottom, center.z);

		float floorOffset = wall.transform.position.y + wall.GetFloorOffset(whichSide);
		Vector3 wallVertStartPt = new Vector3(center.x, floorOffset, center.z);
		Vector3 wallVertEndPt = new Vector3(center.x, wall.transform.position.y + wall.internalHeight, center.z);

		bool needCreation = (dimensions == null);
		if (dimensions == null)
			dimensions = new Dimension3D(CameraController.self.camDimension);
		// This view always rebuilds the object before drawing, so label setup runs on every call.
		DestroyDimensions();
		dimensions = new Dimension3D(CameraController.self.camDimension);
		needCreation = true;
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Top, wallVertEndPt, holeVertStartPt, null, "Bars", 20);
		dimensions.DrawDimensionLine(Dimension3D.LinePosition.Vertical, holeVertStartPt, holeVertEndPt, null, "Bars", 20);
        if (emptyOpening.isWindowOpening || window != null)
            dimensions.DrawDimensionLine(Dimension3D.LinePosition.Bottom, wallVertStartPt, holeVertEndPt, null, "Bars", 20);


		if (needCreation)
		{
			dimensions.updateOnly = true;
			dimensions.SetLinesParent(dimensions.go.transform);
			dimensions.ShowDimensionLabels();
		}
	}

	public void Write(ApexFormat io)
	{
		// The field order here defines what Read consumes: door flag (only when an object is
		// attached), span, lock mask, three trims per side, materials, then the area group ids of
		// both sides.
		if (emptyOpening != null)
			io.WriteBool(emptyOpening.isDoorOpening);
		io.WriteFloat(startDist);
		io.WriteFloat(endDist);
		io.WriteFloat(bottom);
		io.WriteFloat(top);
		// Writes a lock mask of 0 when nothing is attached.
		io.WriteInt(emptyOpening != null ? (int)emptyOpening.lockMask : 0);

		//  Write decoration blobs
		for (int i = 0; i < 2; ++i)
		{
			io.WriteSkirting(arch[i]);
			io.WriteSkirting(sill[i]);
			io.WriteSkirting(apron[i]);
		}
		io.Write(ref materialRefs);
		AreaMesh.WriteGroupIDs(io, oSides[0].areaMesh);
		AreaMesh.WriteGroupIDs(io, oSides[1].areaMesh);
	}

	public static Opening Read(ApexFormat io, short flags, EmptyOpening openingObject)
	{
		Opening opening = null;
		bool newOpening = false;

		//  If no new bit, try and find existing opening
		if (!Utils.HasBit(flags, (int)BaseFlags.Created))
		{
			if (openingObject != null)
			{
				opening = openingObject.opening;
			}
			if (Utils.HasBit(flags, (int)BaseFlags.Deleted))
			{
				opening = null;
			}
		}
		else if (io.wall != null)
		{
			opening = new Opening(io.wall);
			newOpening = true;
		}

		// Returns before reading any fields when no opening was resolved.
		if (opening == null)
			return null;

		// Older formats lack some fields: isDoorOpening exists from version 3 and the lock mask
		// from version 18.
		if (io.version >= 3 && openingObject != null)
			openingObject.isDoorOpening = io.ReadBool("isDoorOpening");

		opening.startDist = io.ReadFloat("startDist");
		opening.endDist = io.ReadFloat("endDist");
		opening.bottom = io.ReadFloat("bottom");
		opening.top = io.ReadFloat("top");

		if (io.version >= 18)
		{
			EmptyOpening.LockMask mask = (EmptyOpening.LockMask)io.ReadInt("LockMask");
			if (openingObject != null)
				openingObject.lockMask = mask;
		}

		// Only freshly created openings attach the object, and they do so without an undo step.
		if (newOpening && openingObject != null)
		{
			opening.AttachOpening(openingObject, false);
		}
		CameraController.self.InformOpeningRefresh(opening, true);
		opening.wall.NeedUpdate();

		//  Read decoration blobs
		for (int i = 0; i < 2; ++i)
		{
			io.ReadSkirting(opening.arch [i]);
			io.ReadSkirting(opening.sill [i]);
			io.ReadSkirting(opening.apron [i]);
		}
		io.Read(ref opening.materialRefs, false);
		// Group ids are read only for versions CanLoadV1 accepts and are handed to the area groups
		// for assignment.
		if (AreaGroupController.CanLoadV1(io.version))
		{
			int[] idsTop = AreaMesh.ReadGroupIDs(io);
			int[] idsBot = AreaMesh.ReadGroupIDs(io);
			MainSystem.areaGroups.RequestOpeningAssign(opening, idsTop, idsBot);
		}
		// For plain updates, a record read against a different wall moves the opening onto that
		// wall.
		if (!Utils.HasAnyBit(flags, (int)(BaseFlags.Deleted | BaseFlags.Created)))
		{
			if (io.wall != null && io.wall != opening.wall)
			{
				opening.wall.RemoveOpening(opening);
				io.wall.AddOpening(opening);
			}
		}
		// Refreshes the scale widget only while it is visible.
		if (CameraController.self.scaleWidget.gameObject.activeSelf)
		{
			CameraController.self.scaleWidget.UpdateWidget();
		}
		return opening;
	}

	public void ResizeToFit(float height, float width)
	{
		// Width 3.0 gives a span of 0.1..2.8; bottom and top are left as they are.
		startDist = 0.1f;
		endDist = width - 0.2f;
	}


	public Transform GetTransformAttachment()
	{
		GameObject go = GetAttachment();
		if(go != null)
			return go.transform;
		return null;
	}

	public GameObject GetAttachment()
	{
		// Door and window are the same object AttachOpening stores in emptyOpening, cast by type,
		// and the door is checked first.
		if (door != null)
			return door.gameObject;
		if (window != null)
			return window.gameObject;
		if (emptyOpening != null)
			return emptyOpening.gameObject;
		return null;
	}

	//  Test if a particular point is within the border of the window
	public bool IsDistanceInOpening(float dist, int sideIndex = -1)
	{
		// A strict test against the trim-padded span, so a point exactly on the border counts as
		// outside; span 1.0..2.0 with 0.1 borders accepts 0.95 but not 0.9.
		Rect openingRect = GetOpeningParametricRect (sideIndex, true);
		return (dist > openingRect.xMin) && (dist < openingRect.xMax);
	}

	public bool isHeightInOpening(float height, int sideIndex = -1)
	{
		// The same strict test on the vertical range, padded by the bottom and top trim.
		Rect openingRect = GetOpeningParametricRect (sideIndex, true);
		return (height > openingRect.yMin) && (height < openingRect.yMax);
	}
}
