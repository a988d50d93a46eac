/*
 * Models one face of a wall as a directed edge between two WallJoints, holding the links,
 * geometry, room ownership, materials, mouldings and length locks for that face. CreatePair gives
 * each Wall two sibling faces, reached from one another through otherWay and running in opposite
 * directions, so this face's end joint is its sibling's start joint. Faces meeting at a joint form
 * a doubly linked ring through nextInJoint and prevInJoint, and nextInRoom is derived as
 * otherWay.nextInJoint, so following nextInRoom traces the closed outline of a room. Edits such as
 * ConnectionChanged, NeedInteriorExterior, NeedLockTest and NeedSkirting only set a flag and join
 * a static pending list. Later batch passes (CheckChangedConnections, UpdateAllInteriorExterior,
 * UpdateAutoThicknesses, PerformLockTests, UpdateAllSkirting) drain those lists, and Write and
 * Read save and restore each face.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.AreaModule;

//		---------------
//		ConnectionStart
//	---------A----------
//			 x sideIdx 0  >>>
//	<<<  wallSide  <<<
//			  x endIdx 1
//	---------B----------
//		---------------
//		   ConnectionEnd
public class WallVec : ICurveUser {
	// Each Wall stores two WallVec objects in wall.wallVecs; each represents one edge of the wall.



	// The Wall has a chain of links on each side.
	// This WallVec's links are called 'next' and 'prev'.
	// Earlier in the chain, when the walls are orientated anticlockwise, means nextInJoint.prevInJoint = this;
	public WallVec nextInJoint {
		// Returns the backing field directly; the setter below keeps both directions of the link
		// consistent.
		get { return _nextInJoint; }
		// Keeps the ring symmetric. Example: with A.next = B and C.next = D, setting A.nextInJoint
		// = D clears B's back link, clears C's forward link and makes D.prev = A, so D never has
		// two predecessors.
		set {
			// The old successor must stop pointing back here, or it would keep a stale predecessor
			// after the link moves.
			if (_nextInJoint != null) {
				_nextInJoint._prevInJoint = null;
			}
			if (value != null) {
				// The new successor may already follow another WallVec; that WallVec's forward
				// link is cleared so only this one leads to it.
				if (value._prevInJoint != null) {
					value._prevInJoint._nextInJoint = null;
				}
				value._prevInJoint = this;
			}
			_nextInJoint = value;
		}
	}
	/// <summary>
	/// Mirror image of nextInJoint: assigning a predecessor also sets its forward link to this and
	/// detaches any previous partners on both sides.
	/// </summary>
	public WallVec prevInJoint {
		get { return _prevInJoint; }
		set {
			if (_prevInJoint != null) {
				_prevInJoint._nextInJoint = null;
			}
			if (value != null) {
				if (value._nextInJoint != null) {
					value._nextInJoint._prevInJoint = null;
				}
				value._nextInJoint = this;
			}
			_prevInJoint = value;
		}
	}
	/// <summary>
	/// The sibling starts at this face's end joint, so the sibling's successor in that joint's ring
	/// is the next face around the room. The result is null when the sibling is not linked into a
	/// ring.
	/// </summary>
	public WallVec nextInRoom {
		get { return otherWay.nextInJoint; }
	}
	/// <summary>
	/// Reverse of nextInRoom: step back round the start joint's ring, then cross to that wall's
	/// other face. Returns null when this face has no predecessor, for example after
	/// RemoveFromJoint.
	/// </summary>
	public WallVec prevInRoom {
		get {
			if (prevInJoint == null) return null;
			return prevInJoint.otherWay;
		}
	}
	/// <summary>
	/// Looks the sibling up in the owning wall's two-element array, so wall.wallVecs must be filled
	/// (see CreatePair) before anything that uses otherWay runs.
	/// </summary>
	public WallVec otherWay {
		get {
			if (wall.wallVecs[0] == this) return wall.wallVecs[1];
			return wall.wallVecs[0];
		}
	}



	// The Wall object belonging to this WallVec.
	public Wall wall;
	// The WallJoint at the start of this WallVec.
	public WallJoint startJoint = null;
	/// <summary>
	/// Changed through the room property, whose setter also runs the old room's deletion test and
	/// copies the value to the wall side; SetWallSide writes this field directly.
	/// </summary>
	public ArchRoom _room = null;							// Don't touch this directly; use .room (property).

	// Flags
	public int flags;
	/// <summary>
	/// Bit values for lockMask; HasLockBit tests them one at a time.
	/// </summary>
	[System.Flags]
	public enum LockMask {							// Specifies which fixed elements stored in lockData[] mismatch default settings.
		None            = 0x00000000,				// If (wallVec.viewId >= 0 && lockMask == 0) there is no fixed lockData, so the material/size are the defaults.
		WallMaterial    = 0x00000001,
		SkirtingMaterial= 0x00000002,
		SkirtingShape   = 0x00000004,
		CorniceMaterial = 0x00000008,
		CorniceShape    = 0x00000010,
	}
	/// <summary>
	/// Read from files of version 18 or later; when WallMaterial is set,
	/// UpdateMaterialsFromRoomType leaves this face's materials alone.
	/// </summary>
	public LockMask lockMask = 0;
	/// <summary>
	/// Stays -1 until SetWallSide inherits the network view id from its WallSide.
	/// </summary>
	public int viewId = -1;



	/// <summary>
	/// Backing fields for the joint ring; only the nextInJoint and prevInJoint setters should
	/// change them, so that both directions stay paired.
	/// </summary>
	WallVec _nextInJoint = null;
	WallVec _prevInJoint = null;
	float _alignmentOffset = 0.0f;					// Don't touch this directly; use .alignmentOffset (property).

	/// <summary>
	/// Shifts a straight face's working line sideways along its normal (see offsetStartPt) and
	/// feeds into sideOffset, UpdateDirection and the alignment snaps in MoveWall.
	/// </summary>
	public float alignmentOffset {
		get { return _alignmentOffset; }
		set {
			if (_alignmentOffset != value) {
				// The wall is recorded for undo only once per open action, before its first
				// change, so undo restores the value held before the action began.
				if (UndoAction.isOpen && !wall.HasBit(BaseFlags.AddedToUndo)) {
					UndoAction.Log("Set alignmentOffset " + value + " <- " + _alignmentOffset + ": " + wall.description);
					UndoAction.Add(UndoType.WallAlignment, wall.gameObject);
				}
				_alignmentOffset = value;
			}
		}
	}

	// SketchUp mode
	public DefineCurveUsing curveMethod { get { return curve.method; }
		// Both faces share one curve method, so this setter writes the same value to the sibling's
		// curve.
		set {										//	... smart enough to update both WallVec's so you only need to call it once.
			curve.method = value;
			otherWay.curve.method = value;
		}
	}
	public float radius {
		get { return curve.radius; }
		// Setting the same radius again does nothing; a new value is copied to the sibling and a
		// curve rebuild is queued.
		set {										// Final radius if ArcRadius.
			if (curve.radius != value) {
				curve.radius = value;
				otherWay.curve.radius = value;
				wall.NeedCurveUpdate();
			}
		}
	}
	public bool arcClockwise {
		get { return curve.arcClockwise; }
		set {
			// The sibling walks the same arc in the opposite direction, so it stores the opposite
			// sense. The second test also fires when the sibling holds the same value, so
			// assigning the current value repairs a pair that has fallen out of step.
			if (curve.arcClockwise != value || otherWay.curve.arcClockwise == value) {
				curve.arcClockwise = value;
				otherWay.curve.arcClockwise = !value;
				wall.NeedCurveUpdate();
			}
		}
	}
	public Vector3 arcCentre {									// Final centre if ArcCentre.
		get { return curve.arcCentre; }
		// Arcs live in the XZ plane, so any height in the given centre is dropped before both
		// faces store it.
		set { value.y = 0.0f;
			curve.arcCentre = value;
			otherWay.curve.arcCentre = value;
			wall.NeedCurveUpdate();
		}
	}
	public float arcHeight {
		get { return curve.arcHeight; }
		set {										// Final arcHeight if ArcHeight.
			if (value != curve.arcHeight) {
				curve.arcHeight = value;
				// Seen from the reversed sibling the bulge is on the other side, so it stores the
				// negated height. Example: setting 0.3 here leaves -0.3 on the sibling.
				otherWay.curve.arcHeight = -value;
				wall.NeedCurveUpdate();
			}
		}
	}
	/// <summary>
	/// Holds this face's arc parameters; most geometry queries below delegate to it.
	/// </summary>
	public Curve curve;

	/// <summary>
	/// Point at this face's start on the wall's stable side; the matching end point lives in the
	/// sibling's field (see stableSideEndPt).
	/// </summary>
	public Vector3 stableSidePt = Vector3.zero;

	/// <summary>
	/// Skirting board settings for this face; the constructor loads its profile, while the cornice
	/// is created without one.
	/// </summary>
	public Skirting skirting;
	public Skirting cornice;
	/// <summary>
	/// Scene objects for the mouldings; nothing in this class assigns them.
	/// </summary>
	public GameObject skirtingObj = null;
	public GameObject corniceObj = null;

	// 3D model side/cap assignments
	public enum WallSideType : int {
		/// <summary>
		/// Main is 0, and GetWallSide returns the face's own WallSide for it directly.
		/// </summary>
		Main,
		StartCap,
		EndCap,
		Count
	}
	/// <summary>
	/// Slots of materialRefs; Count sizes the array and Default (-1) means 'same slot as the
	/// target' in CopyMaterialFrom.
	/// </summary>
	public enum MaterialIndex : int {
		WallSide,
		StartCap,
		EndCap,
		Skirting,
		Cornice,
		Count,
		Default = -1,
	}
	/// <summary>
	/// One reference per MaterialIndex from WallSide to Cornice, created in the constructor,
	/// replaced on Read.
	/// </summary>
	public MaterialReference[] materialRefs = null;
	/// <summary>
	/// Set only through SetWallSide; many rendering and length methods return early or skip work
	/// when it is null.
	/// </summary>
	public WallSide wallSide { get; private set; }
	public int sideIndex {											// This WallVec's index in its Wall.wallVecs[], and its side in its WallSide.
		get {
			// Anything other than wallVecs[0] reports 1, so a WallVec not in its wall's array
			// would also report 1.
			if (wall.wallVecs[0] != this) return 1;
			else return 0;
		}
	}

	// Locking to uniform lengths (i.e. each Length() takes into account the side thicknesses)
	float lockedSideLength = -1.0f;
	/// <summary>
	/// Shared by every face in a span; PerformLockTests compares it with the live span end to spot
	/// a span that has grown or shrunk.
	/// </summary>
	public WallVec endOfLockedSpan = null;							// Which WallVec ends the locked span that this WallVec participates in.

	// Setting geometric properties
	public WallJoint endJoint {
		// The sibling starts where this face ends, so no separate end joint is stored.
		get { return otherWay.startJoint; }
	}
	public Vector3 dir { get; private set; }							// Precalculated averaged direction.  Call UpdateDirection() to set this.
	/// <summary>
	/// The wall keeps one stable-side direction; the non-stable face sees it reversed.
	/// </summary>
	public Vector3 stableSideDir {										// Brother WallVec's stableSidePt is always kept in sync.
		get { return isStableSide ? wall.stableSideDir : -wall.stableSideDir; }
	}
	/// <summary>
	/// Stored on the sibling as its stableSidePt, which keeps the two faces sharing a single pair
	/// of points.
	/// </summary>
	public Vector3 stableSideEndPt {
		get { return otherWay.stableSidePt; }
		set { otherWay.stableSidePt = value; }
	}
	/// <summary>
	/// True for the face whose index matches the wall's stableSideIndex.
	/// </summary>
	public bool isStableSide {
		get { return sideIndex == wall.stableSideIndex; }
	}

	/// <summary>
	/// A face with no room yet counts as neither known interior nor known exterior.
	/// </summary>
	public bool isKnownInterior {
		get { return room != null && room.isInterior; }
	}
	public bool isKnownExterior {
		get { return room != null && !room.isInterior; }
	}
	/// <summary>
	/// Same as isKnownInterior, so a face with no room is treated as not interior.
	/// </summary>
	public bool isInterior {
		get { return isKnownInterior; }
	}
	/// <summary>
	/// Uses apparentRoom, so an exterior face inside a parent room takes the parent's indoor or
	/// outdoor setting.
	/// </summary>
	public bool isIndoor {
		get { return apparentRoom != null && apparentRoom.isIndoor; }
	}
	public bool isOutdoor {
		get { return apparentRoom != null && apparentRoom.isOutdoor; }
	}

	// Internal positions, used by outside world only through the Walls member functions
	public Vector3 startPt {
		// The error names the wall before startJoint.pt is read, so a missing joint can be traced
		// in the log.
		get {
			if (startJoint == null) {
				Utils.LogError(wall.description + ": WallVec.startJoint == null");
			}
			return startJoint.pt;
		}
	}
	public Vector3 endPt {
		get {
			// The log includes the first side's name and whether the wall is being deleted.
			if (endJoint == null) {
				Utils.LogError(wall.name + ", " + (wall.firstSide == null ? "no sides" : wall.firstSide.name) + ": WallVec.endJoint == null" + (wall.isBeingDeleted ? "isBeingDeleted" : ""));
			}
			return endJoint.pt;
		}
	}
	public Vector3 offsetStartPt {
		get {
			// Only straight faces are shifted. Example: startPt (0,0,0), normal (0,0,1),
			// alignmentOffset 0.05 gives (0,0,0.05); a curved face returns the joint point
			// unchanged.
			if (!IsCurved() && alignmentOffset != 0.0f) {
				return startPt + alignmentOffset * GetNormal(startPt);
			}
			return startPt;
		}
	}
	public Vector3 offsetEndPt {
		get {
			// The sibling's offset start uses its own alignment and its reversed normal, which
			// gives this face's offset end.
			return otherWay.offsetStartPt;
		}
	}
	public Vector3 offsetMidPt {
		get {
			// Midpoint of the straight chord between the offset ends; for a curved face use
			// arcMidPt to get a point on the arc.
			return (offsetStartPt + offsetEndPt) / 2.0f;
		}
	}
	public Vector3 arcMidPt {
		get {
			// Point halfway along the curve, by ratio, as computed by the curve's GetPtAtRatio.
			return GetPtAtRatio(0.5f);
		}
	}




	/// <summary>
	/// Private: faces come only in pairs through CreatePair. Relies on ReadIFC.self and its
	/// skirting asset existing to load the default skirting profile.
	/// </summary>
	WallVec(Wall _wall, DefineCurveUsing _curveMethod = DefineCurveUsing.ArcHeight) {
		wall = _wall;
		flags = 0;
		dir = Vector3.zero;
		// Goes through the property setter, but the value is already 0, so no undo entry is made.
		alignmentOffset = 0.0f;
		lockedSideLength = -1.0f;
		endOfLockedSpan = null;
		curve = new Curve(this, _curveMethod);
		stableSidePt = Vector3.zero;
		skirting = new Skirting(this, ProfileType.SKIRTING, false, 1.0f);
		skirting.SetProfile("Profiles/Skirting/" + ReadIFC.self.skirtingAsset.name, ReadIFC.self.profileScale, UndoType.Unknown, null, false);
		cornice = new Skirting(this, ProfileType.CORNICE, true, 1.0f);
		materialRefs = MaterialReference.CreateArray((int)MaterialIndex.Count);
	}
	/// <summary>
	/// Replaces the wall's array with two new faces without joints, links or room; callers must add
	/// them to joints before using endJoint, nextInRoom or geometry.
	/// </summary>
	public static void CreatePair(Wall _wall, DefineCurveUsing _curveMethod = DefineCurveUsing.ArcHeight) {
		_wall.wallVecs = new WallVec[2];
		_wall.wallVecs[0] = new WallVec(_wall, _curveMethod);
		_wall.wallVecs[1] = new WallVec(_wall, _curveMethod);
	}
	public static void SketchLog(string message) {
		Wall.SketchLog(message);
	}

	/// <summary>
	/// Thin wrappers over Utils bit helpers acting on flags with WallVecFlags values.
	/// </summary>
	public void SetBit(WallVecFlags bit) { Utils.SetBits(ref flags, (int)bit); }
	public void ClearBit(WallVecFlags bit) { Utils.ClearBits(ref flags, (int)bit); }
	public bool HasBit(WallVecFlags bit) { return Utils.HasBit(flags, (int)bit); }
	public void SetBitTo(WallVecFlags bit, bool on) { Utils.SetBitsTo(ref flags, (int)bit, on); }

	/// <summary>
	/// None is rejected up front so a request for no bits reports false rather than depending on
	/// how a zero mask is tested.
	/// </summary>
	public bool HasLockBit(LockMask lockBit) {
		if (lockBit == LockMask.None) return false;
		return Utils.HasBit((int)lockMask, (int)lockBit);
	}

	/// <summary>
	/// Main returns the face's own side. StartCap takes the previous side in the room if it is a
	/// cap not itself preceded by a side of this same wall. EndCap takes the next side if it is a
	/// cap. Anything else, or a face without a side, returns null.
	/// </summary>
	public WallSide GetWallSide(WallSideType type) {
		if (type == 0 || wallSide == null) {
			return wallSide;
		}
		if (type == WallSideType.StartCap) {
			WallSide prevSide = wallSide.prevInRoom;
			if (prevSide != null && prevSide.isCap) {
				// A cap preceded by one of this wall's own sides is not taken as this face's start
				// cap.
				if (prevSide.prevInRoom.wall != wall) {
					return prevSide;					// Connects backwards through a node, or is a corner cap.
				}
			}
		} else if (type == WallSideType.EndCap) {
			// Connects forwards through a node.
			WallSide nextSide = wallSide.nextInRoom;
			if (nextSide != null && nextSide.isCap) {
				return nextSide;
			}
		}
		return null;
	}

	/// <summary>
	/// Out-of-range indices, including Default (-1) and Count, return null instead of throwing.
	/// </summary>
	public MaterialReference GetMaterialRef(MaterialIndex materialIndex) {
		int intIndex = (int)materialIndex;
		if (intIndex < 0 || intIndex >= materialRefs.Length) {
			return null;
		}
		return materialRefs[intIndex];
	}
	/// <summary>
	/// Does nothing without a WallSide. Side and cap materials go to slot 0 of the matching game
	/// object, and a missing cap is skipped. Skirting and cornice hand the reference to their
	/// Skirting objects.
	/// </summary>
	public void ApplyMaterial(MaterialIndex materialIndex) {
		if (wallSide == null) return;
		MaterialReference matRef = GetMaterialRef(materialIndex);
		if (materialIndex == MaterialIndex.WallSide) {
			matRef.ApplyMaterial(wallSide.gameObject, 0);
			return;
		} else if (materialIndex == WallVec.MaterialIndex.StartCap) {
			WallSide startCap = GetWallSide(WallVec.WallSideType.StartCap);
			if (startCap != null) {
				matRef.ApplyMaterial(startCap.gameObject, 0);
				return;
			}
		} else if (materialIndex == WallVec.MaterialIndex.EndCap) {
			WallSide endCap = GetWallSide(WallVec.WallSideType.EndCap);
			if (endCap != null) {
				matRef.ApplyMaterial(endCap.gameObject, 0);
				return;
			}
		} else if (materialIndex == WallVec.MaterialIndex.Skirting) {
			skirting.ApplyMaterial(matRef);
		} else if (materialIndex == WallVec.MaterialIndex.Cornice) {
			cornice.ApplyMaterial(matRef);
		}
	}
	public void ApplyAllMaterials() {
		// Walks every real slot from WallSide to Cornice, so each is reapplied once.
		for (int i = 0; i < (int)MaterialIndex.Count; i++) {
			ApplyMaterial((MaterialIndex)i);
		}
	}

	/// <summary>
	/// Default copies between the same slot on both faces; a different fromIndex lets, for example,
	/// a start cap take another face's end-cap material.
	/// </summary>
	public void CopyMaterialFrom(MaterialIndex toIndex, WallVec fromVec, MaterialIndex fromIndex = MaterialIndex.Default) {
		if (fromIndex == MaterialIndex.Default) fromIndex = toIndex;
		GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex), null);
	}
	public void CopyAllMaterialsFrom(WallVec fromVec) {
		// Copies slot for slot using this face's array length, so both faces must have arrays of
		// the same size.
		for (int i = 0; i < materialRefs.Length; i++) {
			CopyMaterialFrom((MaterialIndex)i, fromVec, MaterialIndex.Default);
		}
	}

	/// <summary>
	/// Links a WallSide to this face. Without inheriting, this face's room is pushed onto the side.
	/// With inheriting, room, network id, arc sense and radius are pulled from the side, the radius
	/// moved by half the wall's thickness. Example: side radius 3, thickness 0.2 gives 2.9 when
	/// convex and 3.1 otherwise.
	/// </summary>
	public void SetWallSide(WallSide side, bool inheritToWallVec = false) {
		wallSide = side;						// Assign to wall.
		if (side == null) {
			return;
		}
		if (!inheritToWallVec) {
			if (_room != null) {
				// If this face is its room's first WallVec, the room's first side is moved to the
				// new side.
				side.room = _room;					// Both WallSide and underlying WallVec will in future get room from wallSide.
				if (_room.firstWallVec == this) {
					_room.firstSide = side;
				}
			}
		} else {
			if (side.room != null) {
				// The face adopts the side's room directly, bypassing the room setter, so no
				// deletion test runs on an old room.
				_room = side.room;
				if (_room.firstSide == side) {
					_room.firstWallVec = this;
				}
			}
			viewId = side.GetComponent<PhotonView>().viewID;
			arcClockwise = side.arcClockwise;
			// A negative side radius means straight and is stored as -1 rather than adjusted for
			// thickness.
			if (side.radius < 0) {
				radius = -1.0f;
			} else {
				// The property setter writes both faces and queues a curve update before the
				// thickness correction is applied below.
				radius = side.radius;
				float thicknessOffset = side.wall.thickness / 2.0f;
				if (thicknessOffset > radius) {
					Utils.LogError("WallVec.SetWallSide(): thickness too great for radius");
					// Clamps the shift so the radius stays positive. Example: radius 0.05 and
					// thickness 0.2 give a shift of 0.1, cut to 0.045.
					thicknessOffset = radius * 0.9f;
				}
				if (IsCurvedConvex()) {
					radius -= thicknessOffset;
				} else {
					radius += thicknessOffset;
				}
			}
		}
	}
	/// <summary>
	/// Returns null for a face that has lost its wall.
	/// </summary>
	public Storey GetStorey() {
		if (wall == null) {
			return null;
		}
		return wall.storey;
	}





	/// <summary>
	/// Builds a debug string. "S" gives just the joint indices such as "3-7"; "" adds offset end
	/// points, flags in hex and indoor/outdoor/exterior; "L" adds span name, span length, lock
	/// length and wall name. A missing joint forces "L".
	/// </summary>
	public string ToString(string format = "") {
		if (descriptionBusy) return "";
		// The flag is static, so while one description is being built any nested call for any
		// WallVec returns an empty string.
		descriptionBusy = true;							// Racey, but gets around circular reference at interior/exterior stage, if all calls get made in same thread.
		string str = "";
		if (format != "S") {
			str = "WallVec: ";
		}
		WallJoint wjEnd = null;
		// The end joint is read only when a sibling exists.
		if (otherWay != null) wjEnd = endJoint;
		int iStart = startJoint != null ? startJoint.index : -1;
		int iEnd = wjEnd != null ? wjEnd.index : -1;
		str += (iStart) + "-" + (iEnd);
		if (startJoint == null || wjEnd == null) format = "L";
		if (format != "S") {
			if (startJoint != null && wjEnd != null) {
				str += ", "+Utils.To2D(offsetStartPt).ToString("f3")+" - "+Utils.To2D(offsetEndPt).ToString("f3");
			} else {
				str += ", nullStartOrEnd";
			}
			str += ", 0x"+flags.ToString("x");
			// Faces whose apparent room is neither indoor nor outdoor, including faces with no
			// room, are labelled exterior.
			str += ", "+(isIndoor ? "indoor" : (isOutdoor ? "outdoor" : "exterior"));
		}
		if (format == "L" && otherWay != null) {
			str += ", "+spanName+" "+spanLength+", ";
			if (IsLocked()) str += "lock "+GetLockedLength()+", ";
			if (wall != null) {
				str += "wall " + wall.name;
				if (wall.isBeingDeleted) str += ": WALL DELETED";
			} else {
				str += "wall null";
			}
		}
		descriptionBusy = false;
		return str;
	}
	static bool descriptionBusy = false;
	/// <summary>
	/// Long form, the same as LongName.
	/// </summary>
	public string description {
		get { return ToString("L"); }
	}
	/// <summary>
	/// Accepts null and returns "null", for use in log lines.
	/// </summary>
	public static string SafeDescription(WallVec wallVec) {
		if (wallVec == null) return "null";
		return wallVec.description;
	}
	public string ShortName() {
		return ToString("S");
	}
	/// <summary>
	/// Joint indices at the two ends of the straight, aligned run this face belongs to; -1 stands
	/// for a missing joint.
	/// </summary>
	public string spanName {
		get {
			WallVec startOfSpan = StartOfSpan();
			WallVec endOfSpan = EndOfSpan();
			return "Span " + (startOfSpan.startJoint != null ? startOfSpan.startJoint.index : -1) + "-" + (endOfSpan.endJoint != null ? endOfSpan.endJoint.index : -1);
		}
	}
	public string Name() {
		return ToString("");
	}
	public string LongName() {
		return ToString("L");
	}





	/// <summary>
	/// Only records the joint; the ring links are changed by the nextInJoint and prevInJoint
	/// setters.
	/// </summary>
	public void SetStartJoint(WallJoint joint) {
		startJoint = joint;
	}
	/// <summary>
	/// Takes this face out of its start joint's ring and leaves it with no joint and no links.
	/// Neighbours are flagged for room recalculation, the joint's first wall is handed on, and an
	/// emptied joint may be deleted.
	/// </summary>
	public void RemoveFromJoint(bool deleteEmptyJoint = true) {
		if (startJoint == null) return;
		Utils.LogAssert(nextInJoint != null);			// Every WallVec should have a nextInJoint, unless dead (2D maps only).
		Utils.LogAssert(prevInJoint != null);
		
		if (UndoAction.isOpen && !wall.HasBit(BaseFlags.AddedToUndo)) {
			UndoAction.Log("RemoveFromJoint: " + wall.description);
			UndoAction.Add(UndoType.RemoveFromJoint, wall.gameObject);
		}

		// The offset is cleared through the property, so a non-zero value is also logged for undo.
		alignmentOffset = 0.0f;
		startJoint.NeedUpdate();
		if (nextInJoint != this && nextInJoint != null) {
			// The successor gets a new predecessor once this face leaves, so its room must be
			// recomputed.
			nextInJoint.ConnectionChanged();
		}
		// If this face was the joint's entry point, the next one takes over; if that is this same
		// face, the joint had no other member and is emptied.
		if (startJoint.firstWall == this) {
			startJoint.firstWall = nextInJoint;
			if (startJoint.firstWall == this) {
				startJoint.firstWall = null;
				if (deleteEmptyJoint) {
					startJoint.DeleteJoint();
				}
			}
		}
		if (prevInJoint != null) {
			// Splices the ring: the setter also makes the successor point back to the predecessor.
			prevInJoint.nextInJoint = nextInJoint;
		}
		// Clearing through the setters also clears any neighbour that still points here.
		nextInJoint = null;
		prevInJoint = null;
		startJoint = null;
	}





	/// <summary>
	/// Keeps the sibling's direction as the exact negation of this one.
	/// </summary>
	public void SetDirection(Vector3 _dir) {
		dir = _dir;
		otherWay.dir = -dir;
	}
	/// <summary>
	/// Locks or unlocks both faces together and returns the previous state; unlocking recomputes
	/// the direction straight away.
	/// </summary>
	public bool LockDirection(bool lockDir) {
		bool returnPrevious = HasBit(WallVecFlags.DirectionLocked);
		SetBitTo(WallVecFlags.DirectionLocked, lockDir);
		otherWay.SetBitTo(WallVecFlags.DirectionLocked, lockDir);
		if (!lockDir) {
			UpdateDirection();
		}
		return returnPrevious;
	}
	/// <summary>
	/// Finds the direction of the line through both offset points. The joint-to-joint chord is
	/// treated as a hypotenuse whose side opposite the turn is the sum of both alignment offsets.
	/// Example: chord (4,0), offsets 0.1 and 0.1 give sin -0.05, cos about 0.99875, and a direction
	/// of about (0.99875, 0.05).
	/// </summary>
	public void UpdateDirection() {
		if (startJoint == null || endJoint == null) return;
		// A locked direction is held until LockDirection(false) releases it.
		if (HasBit(WallVecFlags.DirectionLocked)) return;
		Vector2 dirStart = Utils.To2D(endPt - startPt);
		float chordLength = dirStart.magnitude;
		float sinStart = -(otherWay.alignmentOffset + alignmentOffset) / chordLength;
		// If the offsets add up to more than the chord, the cosine is clamped to 0 rather than
		// taking the square root of a negative.
		float cosStart = 1.0f - (sinStart * sinStart); cosStart = (cosStart <= 0.0f) ? 0.0f : Mathf.Sqrt(cosStart);
		Vector2 newDir = new Vector2((dirStart.x * cosStart + dirStart.y * sinStart), (-dirStart.x * sinStart + dirStart.y * cosStart));
		newDir.Normalize();
		SetDirection(Utils.To3D(newDir));
	}
	/// <summary>
	/// Angle of the direction at the start point from Atan2. Results within half a degree above -π
	/// are moved up by 2π, so a wall pointing almost exactly along -x reports about +π instead of
	/// flipping between the two signs.
	/// </summary>
	public float GetAngle() {
		if (startJoint == null || endJoint == null) return 0.0f;
		Vector2 normPastStart = GetDirection(Utils.To2D(startPt));		// Determines angle of wall from startPt.
		float wallAngle = Mathf.Atan2(normPastStart.y, normPastStart.x);
		if (wallAngle < -Mathf.PI + Utils.DegToRad(0.5f)) {
			wallAngle += Mathf.PI * 2;
		}
		return wallAngle;
	}





	/// <summary>
	/// These methods pass straight through to the curve, so they work for straight and curved faces
	/// alike.
	/// </summary>
	public float Dist(Vector3 pt) {
		return curve.ChordDist(pt);
	}
	public float Length() {
		return curve.ChordLength();
	}
	public bool IsCurved() {
		return curve.IsCurved();
	}
	public bool IsCurvedConvex() {			// Mirrored for each WallVec, so output is correct for each side independently.
		return curve.IsCurvedConvex();
	}
	/// <summary>
	/// This face copies the curve as given (flag false) and the sibling copies it with the flag
	/// set.
	/// </summary>
	public void SetCurve(Curve curve2) {
		curve.Set(curve2, false);					// Symmetry is handled in the Curve class.
		otherWay.curve.Set(curve2, true);
	}
	public float ArcAngle(Vector3 pt) {
		return curve.ArcAngle(pt);
	}
	public float ArcAngle() {
		return curve.ArcAngle();
	}
	public float ArcDist(Vector3 pt) {
		return curve.ArcDist(pt);
	}
	public float ArcLength() {
		return curve.ArcLength();
	}
	public float Ratio(Vector3 pt) {
		return curve.ChordRatio(pt);
	}
	public float ArcRatio(Vector3 pt) {
		return curve.ArcRatio(pt);
	}
	public Vector3 GetPtAtDist(float dist) {
		return curve.GetPtAtDist(dist, 0.0f);
	}
	public Vector3 GetPtAtRatio(float ratio) {
		return curve.GetPtAtRatio(ratio, 0.0f, true);
	}

	/// <summary>
	/// Normals and directions below also delegate to the curve, passing true in its second
	/// argument.
	/// </summary>
	public Vector2 GetNormalUncurved2D() {
		return curve.GetNormalUncurved2D();
	}
	public Vector3 GetNormalUncurved3D() {
		return curve.GetNormalUncurved3D();
	}
	public Vector2 GetNormal(Vector2 pt) {
		return curve.GetNormal(pt, true);
	}
	public Vector3 GetNormal(Vector3 pt) {
		return curve.GetNormal(pt, true);
	}





	public Vector2 GetDirection(Vector2 pt, SubdivisionType subDiv = SubdivisionType.Smooth) {
		return curve.GetDirection(pt, true, subDiv);
	}
	public Vector3 GetDirection(Vector3 pt, SubdivisionType subDiv = SubdivisionType.Smooth) {
		return curve.GetDirection(pt, true, subDiv);
	}
	/// <summary>
	/// Any joint other than the start joint, including one not on this wall, is reported as End.
	/// </summary>
	public WhichEnd GetWhichEnd(WallJoint joint) {
		if (joint == startJoint) {
			return WhichEnd.Start;
		} else {
			return WhichEnd.End;
		}
	}
	/// <summary>
	/// End is read from the sibling's start joint.
	/// </summary>
	public WallJoint GetJoint(WhichEnd whichEnd) {
		if (whichEnd == WhichEnd.Start) {
			return startJoint;
		} else {
			return endJoint;
		}
	}
	/// <summary>
	/// A joint that is neither end returns the start joint.
	/// </summary>
	public WallJoint GetOtherJoint(WallJoint joint) {
		if (joint != startJoint) {
			return startJoint;
		} else {
			return endJoint;
		}
	}
	/// <summary>
	/// Start is tested first, so if both ends are shared (two walls between the same joints) the
	/// start joint is returned.
	/// </summary>
	public WallJoint FindSharedJoint(WallVec wallVec) {
		if (wallVec == null) {
			return null;
		} else if (startJoint == wallVec.startJoint || startJoint == wallVec.endJoint) {
			return startJoint;
		} else if (endJoint == wallVec.startJoint || endJoint == wallVec.endJoint) {
			return endJoint;
		} else {
			return null;
		}
	}
	/// <summary>
	/// Offset end point on the chosen end, matching offsetStartPt or offsetEndPt.
	/// </summary>
	public Vector3 GetOffsetEndpoint(WhichEnd whichEnd) {
		if (whichEnd == WhichEnd.Start) {
			return offsetStartPt;
		} else {
			return offsetEndPt;
		}
	}
	/// <summary>
	/// Treats a wall's two faces as one entry: finding either counts.
	/// </summary>
	public bool ContainedBy(List<WallVec> list) {
		return list.Contains(this) || list.Contains(otherWay);
	}
	/// <summary>
	/// Removes at most one copy of each face from the list.
	/// </summary>
	public void RemoveFrom(List<WallVec> list) {
		int index = list.IndexOf(this);
		if (index >= 0) list.RemoveAt(index);
		index = list.IndexOf(otherWay);
		if (index >= 0) list.RemoveAt(index);
	}
	/// <summary>
	/// True if any pair of end joints match, which includes this face itself and its sibling.
	/// </summary>
	public bool IsNeighbour(WallVec wallVec) {
		return (wallVec.startJoint == startJoint || wallVec.startJoint == endJoint ||
				wallVec.endJoint == startJoint   || wallVec.endJoint == endJoint);
	}
	/// <summary>
	/// Chooses the ring direction with a flag, as MoveWall uses to step towards or away from its
	/// travel.
	/// </summary>
	public WallVec NextInJoint(bool getNext) {
		if (!getNext) return prevInJoint;
		return nextInJoint;
	}
	/// <summary>
	/// sideIdx 0 walks this face's room; sideIdx 1 walks the room on the sibling's side but returns
	/// faces turned to run the same way as this one. With skipPinchedSides, PinchedSide faces are
	/// passed over until a normal one or this face is reached.
	/// </summary>
	public WallVec NextInRoom(WhichEnd whichEnd, int sideIdx = 0, bool skipPinchedSides = false) {
		if (skipPinchedSides) {
			WallVec nextVec = NextInRoom(whichEnd, sideIdx, false);
			// The pinch flag is tested on the face of the chosen side, which for sideIdx 1 is the
			// sibling of the candidate.
			while (nextVec != null && nextVec != this && (sideIdx == 0 ? nextVec : nextVec.otherWay).HasBit(WallVecFlags.PinchedSide)) {
				nextVec = nextVec.NextInRoom(whichEnd, sideIdx, false);
			}
			return nextVec;
		} else {
			if (whichEnd == WhichEnd.End) {
				if (sideIdx == 0) {
					return nextInRoom;
				} else {
					return otherWay.prevInRoom.otherWay;
				}
			} else {
				if (sideIdx == 0) {
					return prevInRoom;
				} else {
					return otherWay.nextInRoom.otherWay;
				}
			}
		}
	}





	/// <summary>
	/// Corner of the faces of this wall and the next one, each offset by half its wall's thickness,
	/// skipping pinched sides.
	/// </summary>
	public bool GetNextSideCornerPoint(out Vector3 isectPt) {
		WallVec nextVec = NextInRoom(WhichEnd.End, 0, true);
		return GetNextCornerPoint(out isectPt, nextVec, wall.thickness / 2.0f, nextVec.wall.thickness / 2.0f);
	}
	public bool GetPrevSideCornerPoint(out Vector3 isectPt) {
		WallVec prevVec = NextInRoom(WhichEnd.Start, 0, true);
		return GetPrevCornerPoint(out isectPt, prevVec, wall.thickness / 2.0f, prevVec.wall.thickness / 2.0f);
	}

	/// <summary>
	/// Without a neighbour this intersects with nextInRoom, allowing both lines to extend.
	/// </summary>
	public bool GetNextCornerPoint(out Vector3 isectPt, WallVec nextVec = null, float offset = 0.0f, float offset2 = 0.0f) {
		if (nextVec == null) {
			nextVec = nextInRoom;
		}
		return GetIntersectionPt(out isectPt, WhichEnd.End, nextVec, null, MayExtend.Both, offset, offset2);
	}
	public bool GetPrevCornerPoint(out Vector3 isectPt, WallVec prevVec = null, float offset = 0.0f, float offset2 = 0.0f) {
		if (prevVec == null) {
			prevVec = prevInRoom;
		}
		return GetIntersectionPt(out isectPt, WhichEnd.Start, prevVec, null, MayExtend.Both, offset, offset2);
	}

	/// <summary>
	/// Intersects this face with a line or arc given as raw points. With wholeSpan, the whole
	/// aligned run's end points stand in for this wall's joints. Returns false when either joint is
	/// missing.
	/// </summary>
	public bool GetIntersectionPt(out Vector3 isectPt, WhichEnd whichEnd, Vector3 startPt2, Vector3 endPt2, Vector3 dir2,
		Vector3 arcCentre2 = new Vector3(), float radius2 = -1, bool clockwise2 = true, Vector3? keepPt = null, MayExtend mayExtend = MayExtend.Neither, float offset = 0.0f, float offset2 = 0.0f, Vector3? nearIsect = null, bool wholeSpan = false) {
		isectPt = Vector3.zero;
		if (startJoint == null || endJoint == null) {
			return false;
		}
		Vector3 startPt1 = startPt;
		Vector3 endPt1 = endPt;
		if (wholeSpan) {
			startPt1 = StartOfSpan().startPt;
			endPt1 = EndOfSpan().endPt;
		}
		return curve.GetIntersectionPt(out isectPt, whichEnd, startPt2, endPt2, dir2, arcCentre2, radius2, clockwise2, keepPt, mayExtend, offset, offset2, null, null, nearIsect, startPt1, endPt1, null, null, "curve2");
	}
	public bool GetIntersectionPt(out Vector3 isectPt, WhichEnd whichEnd, WallVec wallVec, Vector3? keepPt, MayExtend mayExtend, float offset = 0.0f, float offset2 = 0.0f) {
		isectPt = Vector3.zero;
		if (startJoint == null || endJoint == null) {
			return false;
		}
		Curve curve2 = null;
		// Passing the sibling or null sends a null second curve to the curve intersection.
		if (wallVec != null && wallVec != otherWay) {
			if (wallVec.startJoint == null || wallVec.endJoint == null) {
				return false;
			}
			curve2 = wallVec.curve;
		}
		return curve.GetIntersectionPt(out isectPt, whichEnd, curve2, keepPt, mayExtend, offset, offset2, null, null);
	}





	/// <summary>
	/// Tests whether a closed 2D outline crosses this face's whole span, given an offset. Edges are
	/// walked from the last vertex round to the first, and a hit at an edge's start is ignored. A
	/// hit exactly on an edge's end vertex counts only if the vertices before and after lie on
	/// opposite sides of the face, so an outline that only touches the wall is not reported.
	/// </summary>
	public bool OutlineStraddlesWall(ref Vector2[] outline, float offset = 0.0f) {
		Vector3 newEndPt;
		Vector3 startPt = Utils.To3D(outline[outline.Length - 1]);
		for (int i = 0; i < outline.Length; i++) {
			Vector3 endPt  = Utils.To3D(outline[i]);
			Vector3 offsetDir = (endPt - startPt).normalized;
			if (GetIntersectionPt(out newEndPt, WhichEnd.Start, startPt, endPt, offsetDir, Vector3.zero, -1, true, null, MayExtend.Neither, offset, 0, null, true) && !Utils.AlmostEqual(newEndPt, startPt)) {
				if (Utils.AlmostEqual(newEndPt, endPt)) {
					Vector3 normPastEnd = GetNormal(endPt);
					float lastDist = Vector3.Dot(startPt - endPt, normPastEnd);
					// Side test for the vertex after endPt, wrapping to the start of the outline.
					float thisDist = Vector3.Dot(Utils.To3D(outline[Utils.IncMod(i,outline.Length)]) - endPt, normPastEnd);
					if (lastDist * thisDist < 0.0f) {
						return true;
					}
				} else {
					return true;
				}
			}
			startPt = endPt;
		}
		return false;
	}




	/// <summary>
	/// Distance from the joint line to this face. Example: thickness 0.2 with offset 0.05 gives
	/// 0.15, and otherSideOffset gives -0.05.
	/// </summary>
	public float sideOffset {
		get { return wall.thickness / 2.0f + alignmentOffset; }
	}
	public float otherSideOffset {
		get { return sideOffset - wall.thickness; }
	}
	/// <summary>
	/// At the end, values are taken from the sibling and negated because its normal points the
	/// other way. Example: thickness 0.2 with offsets 0.05 here and -0.05 on the sibling gives 0.15
	/// at both ends for side 0.
	/// </summary>
	public float GetSideOffset(WhichEnd whichEnd, int sideIdx = 0) {
		if (whichEnd == WhichEnd.Start) {
			if (sideIdx == 0) {
				return sideOffset;
			} else {
				return otherSideOffset;
			}
		} else {
			if (sideIdx == 0) {
				return -otherWay.otherSideOffset;
			} else {
				return -otherWay.sideOffset;
			}
		}
	}
	/// <summary>
	/// Only two straight faces can be parallel; a null partner returns false.
	/// </summary>
	public bool IsParallel(WallVec wallVec) {
		return (wallVec != null && !IsCurved() && !wallVec.IsCurved() && Utils.AlmostParallel(this.dir, wallVec.dir));
	}
	/// <summary>
	/// True when the next face starts at this face's end, lies on another wall, is parallel, runs
	/// the same way and its side 0 meets this face's side 0 without a step.
	/// </summary>
	public bool IsAligned(WallVec nextVec) {
		if (nextVec == null || nextVec.wall == wall || endJoint != nextVec.startJoint ||
			!IsParallel(nextVec) || Vector3.Dot(dir, nextVec.dir) < 0.0f) return false;		// ... so that nested rooms don't follow other sides for alignment.
		return Utils.AlmostEqual(GetSideOffset(WhichEnd.End, 0), nextVec.GetSideOffset(WhichEnd.Start, 0));
	}
	/// <summary>
	/// True when the neighbour at the chosen end is parallel but its face is offset from this one;
	/// neighbours on the same wall never count.
	/// </summary>
	public bool Misaligned(WhichEnd whichEnd, int sideIdx = 0) {
		// This is the exact opposite of the above function, used for Interior/Exterior calc.
		WallVec actualNextVec = NextInRoom(whichEnd, sideIdx);
		if (actualNextVec == null || actualNextVec.wall == wall) return false;
		WhichEnd otherEnd = WallSide.OtherEnd(whichEnd);
		return (Utils.AlmostParallel(dir, actualNextVec.dir) &&
				!Utils.AlmostEqual(GetSideOffset(whichEnd, sideIdx), actualNextVec.GetSideOffset(otherEnd, sideIdx)));
	}
	/// <summary>
	/// Moves the whole wall sideways by the step to the neighbour, measured along the normal at the
	/// offset midpoint. Example: this face's end offset 0.10 against the next face's 0.15 moves it
	/// 0.05.
	/// </summary>
	public void Align(WhichEnd whichEnd) {
		if (!Misaligned(whichEnd)) return;
		WhichEnd otherEnd = WallSide.OtherEnd(whichEnd);
		float distToMove = (whichEnd == WhichEnd.End) ? nextInRoom.GetSideOffset(otherEnd) - GetSideOffset(whichEnd) :
														prevInRoom.GetSideOffset(otherEnd) - GetSideOffset(whichEnd);
		Vector3 pt = offsetMidPt;
		wall.MoveWall(pt + (distToMove * GetNormal(pt)), pt, 0.001f, false);
	}
	/// <summary>
	/// Predicts the change in thickness when a face that was not interior now sits against an
	/// interior sibling. Example: inner setting 0.1 and thickness 0.3 give -0.2; otherwise, or with
	/// a locked thickness, it returns 0.
	/// </summary>
	public float PredictSnappedSideOffset() {
		if (wall.isThicknessLocked) return 0.0f;
		float newDistToMove = 0;
		if (!HasBit(WallVecFlags.WasInterior) && otherWay.HasBit(WallVecFlags.WasInterior)) {	// New external wall being made internal.
			newDistToMove = CameraController.self.settings.innerWallThickness.GetBaseUnitValue() - wall.thickness;
		}
		return newDistToMove;
	}





	/// <summary>
	/// Continues a span only through a straight neighbour on another wall that runs the same way
	/// and is not misaligned; curved faces end a span.
	/// </summary>
	public WallVec NextInSpan(WhichEnd whichEnd = WhichEnd.End) {
		if (IsCurved()) return null;
		WallVec nextVec = NextInRoom(whichEnd);
		if (nextVec == null || nextVec.wall == wall || nextVec.IsCurved()) return null;
		if (!Utils.AlmostParallel(dir, nextVec.dir)) return null;
		// Directions less than about 0.001 apart in the forward sense, or opposed, end the span
		// here.
		if (Vector3.Dot(dir, nextVec.dir) <= 0.001f) return null;
		if (Misaligned(whichEnd)) return null;
		return nextVec;
	}
	public WallVec PrevInSpan() {
		return NextInSpan(WhichEnd.Start);
	}
	/// <summary>
	/// True when nothing continues the span past the chosen end.
	/// </summary>
	public bool IsStartOfSpan(WhichEnd whichEnd = WhichEnd.Start) {
		return (NextInSpan(whichEnd) == null);
	}
	public WallVec StartOfSpan() {
		return EndOfSpan(WhichEnd.Start);
	}
	/// <summary>
	/// Follows NextInSpan until it runs out and returns the last face reached. With stop joints
	/// given, the walk also halts at the first face whose chosen end is one of them.
	/// </summary>
	public WallVec EndOfSpan(WhichEnd whichEnd = WhichEnd.End, WallJoint stopJoint1 = null, WallJoint stopJoint2 = null) {
		WallVec endOfSpan = null;
		WallVec wallVec = this;
		while (wallVec != null) {
			endOfSpan = wallVec;
			if (stopJoint1 != null) {
				if (endOfSpan.GetJoint(whichEnd) == stopJoint1 ||
					endOfSpan.GetJoint(whichEnd) == stopJoint2) {
					break;
				}
			}
			wallVec = wallVec.NextInSpan(whichEnd);
		}
		return endOfSpan;
	}
	/// <summary>
	/// Adds the WallSide lengths of every face from the span's start to its end; faces without a
	/// side add nothing.
	/// </summary>
	public float spanLength {
		get {
			WallVec wallVec = StartOfSpan();
			float length = 0.0f;
			while (wallVec != null) {
				if (wallVec.wallSide != null) {
					length += wallVec.wallSide.Length();
				}
				wallVec = wallVec.NextInSpan();
			}
			return length;
		}
	}
	/// <summary>
	/// True when this face links to at least one neighbour in a span.
	/// </summary>
	public bool isSpan {
		get {
			return (NextInSpan(WhichEnd.End) != null || PrevInSpan() != null);
		}
	}
	/// <summary>
	/// Pulls pt back so it does not pass beyond the start joint's footprint. The limit is the
	/// furthest side start along the backward direction among the joint's faces, tightened by where
	/// pt's ray meets that face's line and the line of the side before it.
	/// </summary>
	public Vector3 ClampPointToJoint(Vector3 pt) {
		Vector3 sidePt = wallSide.start;
		Vector3 dir = -GetDirection(sidePt);
		float forwardness, limit = float.MinValue, tmp;
		WallVec wallVec = null, wallVecWithLimit = null;
		// ForEachWallVec is given the previous result and returns the next face at the joint,
		// ending with null.
		while ((wallVec = startJoint.ForEachWallVec(wallVec)) != null) {
			if (wallVec.wallSide == null) continue;
			tmp = Vector3.Dot(wallVec.wallSide.start, dir);
			if (tmp > limit) {
				limit = tmp;
				wallVecWithLimit = wallVec;
			}
		}
		if (wallVecWithLimit == null) return pt;
		sidePt = wallVecWithLimit.wallSide.start;
		Vector3 pastEnd = wallVecWithLimit.GetDirection(sidePt);
		Vector3 isectPt;
		if (wallVecWithLimit.wall != wall && Utils.IsectRaysXZ(out isectPt, pt, dir, sidePt, pastEnd)) {
			forwardness = Vector3.Dot(isectPt, dir);
			// An intersection nearer than the furthest side start becomes the new limit.
			if (forwardness < limit) {					// If the best limit is actually from the side of the wall.
				limit = forwardness;
			}
		}
		wallVec = wallVecWithLimit.prevInRoom;
		if (wallVec != null && wallVec.wallSide != null && wallVec.wall != wall) {
			sidePt = wallVec.wallSide.end;
			pastEnd = wallVec.GetDirection(sidePt);
			if (Utils.IsectRaysXZ(out isectPt, pt, dir, sidePt, pastEnd)) {
				forwardness = Vector3.Dot(isectPt, dir);
				if (forwardness < limit) {
					limit = forwardness;
				}
			}
		}
		forwardness = Vector3.Dot(pt, dir);
		// Only points past the limit are moved, straight back along dir by the overshoot.
		if (forwardness > limit) {
			pt -= (forwardness - limit) * dir;
		}
		return pt;
	}
	/// <summary>
	/// For a side end meeting taller walls, finds the tallest face round that end's joint (ties
	/// within 1mm keep the first found). Where its side line crosses this side's outward ray, the
	/// projection of that point on the ray direction is returned if larger than minLen; otherwise
	/// minLen.
	/// </summary>
	public float GetDistanceToExtendHighStub(WhichEnd whichEnd, bool towardsNext, float minLen) {
		WallVec me = this;
		// At the end, the sibling is used because the joint there is the sibling's start joint.
		if (whichEnd == WhichEnd.End) {
			me = otherWay;
		}
		WallVec wallVec = me.NextInJoint(towardsNext);
		WallVec wallVecWithLimit = null;
		float maxHeight = float.MinValue;
		while (wallVec != null && wallVec != me) {
			float height = wallVec.GetHeight(WhichEnd.Start);
			if (height > maxHeight + 0.001f) {
				wallVecWithLimit = wallVec;
				maxHeight = height;
			}
			wallVec = wallVec.NextInJoint(towardsNext);
		}
		if (wallVecWithLimit == null) return minLen;

		if (whichEnd == WhichEnd.Start) {
			wallVecWithLimit = wallVecWithLimit.otherWay;
		}
		Vector3 myEnd = wallSide.GetEndpoint(whichEnd);
		Vector3 myEndPastEnd = GetDirection(myEnd);
		if (whichEnd == WhichEnd.Start) {
			myEndPastEnd = -myEndPastEnd;
		}
		Vector3 refEnd = wallVecWithLimit.wallSide.GetEndpoint(WallSide.OtherEnd(whichEnd));
		Vector3 refEndPastEnd = wallVecWithLimit.GetDirection(refEnd);
		Vector3 isectPt;
		if (!Utils.IsectRaysXZ(out isectPt, myEnd, myEndPastEnd, refEnd, refEndPastEnd)) {
			return minLen;
		} else {
			float dist = Vector3.Dot(isectPt, myEndPastEnd);
			return minLen < dist ? dist : minLen;
		}
	}
	public ArchRoom room {
		get { return _room; }
		// Leaving a room triggers that room's deletion test and clears it as first face, so an
		// emptied room can be removed later. The new value is mirrored onto the WallSide.
		private set {
			if (_room != null && _room != value) {				// 'this' is leaving old room, due to a connection change.
				_room.RequestDeletionTest();
				if (_room.firstWallVec == this) {
					_room.firstWallVec = null;
				}
			}
			_room = value;
			if (wallSide != null) {
				wallSide.room = value;
			}
		}
	}
	public ArchRoom apparentRoom {										// Used e.g. to set preferred height or skirting direction.
		get {															// Use 'room' to group outside walls with exterior, so the area is made up from exactly the aperture of walls.
			// Exterior faces report their room's parent room when one exists; interior faces and
			// faces without a parent report their own room.
			if (isInterior || _room == null || _room.parentRoom == null) {
				return _room;
			} else {
				return _room.parentRoom;
			}
		}
	}
	/// <summary>
	/// Walks the room loop from here and counts each room met. Returns the most frequent, with ties
	/// going to the first seen. With preferInterior, interior rooms are tried first and any room
	/// afterwards. Example: faces in rooms A, A, B give A.
	/// </summary>
	public ArchRoom FindMostCommonRoom(bool preferInterior = false) {
		List<ArchRoom> rooms = new List<ArchRoom>();
		List<int> counts = new List<int>();
		int i;
		WallVec curVec = this;
		do {
			if (curVec.room != null) {
				i = rooms.IndexOf(curVec.room);
				if (i < 0) {
					rooms.Add(curVec.room);
					counts.Add(1);
				} else {
					counts[i]++;
				}
			}
			// A successor whose predecessor is not this face means the loop is broken, so counting
			// stops there.
			if (curVec.nextInRoom == null ||
				curVec.nextInRoom.prevInRoom != curVec) {
					break;
			}
			curVec = curVec.nextInRoom;
		} while (curVec != null && curVec != this);
		int mostCommon = -1;
		int mostCount = 0;
		for (int pass = 0; pass < 2; pass++) {
			for (i = 0; i < counts.Count; i++) {
				if (counts[i] > mostCount) {
					if (preferInterior && !rooms[i].isInterior) {
						continue;
					}
					mostCount = counts[i];
					mostCommon = i;
				}
			}
			// The second pass runs only when interior rooms were asked for and none was found.
			if (mostCommon >= 0 || !preferInterior) {
				break;
			}
			preferInterior = false;
		}
		if (mostCommon >= 0) {
			return rooms[mostCommon];
		}
		return null;
	}





	// If lostRooms is null, a new list is created.
	// Each lostRoom will be a room object that has been freed up after the update,
	// i.e. it will be deleted by PerformRoomDeletionTests() unless the module reclaims it.
	public ArchRoom CreateRoom(ArchRoom inheritFrom = null, List<ArchRoom> lostRooms = null, List<ArchRoom> badRooms = null) {
		// A face linked on neither side cannot be the start of a closed room loop.
		if (nextInRoom == null && prevInRoom == null) return null;
		bool deleteBadRooms = false;
		if (badRooms == null) {
			badRooms = new List<ArchRoom>();
			deleteBadRooms = true;
		}
		if (lostRooms == null) {
			lostRooms = new List<ArchRoom>();
		}
		CameraController csc = CameraController.self;
		string roomName = "Room";
		// Inheriting settings from the face's own room would copy a room onto itself, so it is
		// dropped.
		if (inheritFrom == room) {
			inheritFrom = null;
		}

		WallVec wallVec;
		ArchRoom newRoom = room;
		// The face's current room is reused when it has one, otherwise the storey makes a new one.
		if (newRoom == null) newRoom = GetStorey().CreateRoomObject(roomName);
		newRoom.firstWallVec = this;
		wallVec = this;
		// Claims every face on the loop for the room. Any other room they held is added to
		// lostRooms once, and their connectivity flags are cleared.
		do {
			if (wallVec.room != null && wallVec.room != newRoom && !lostRooms.Contains(wallVec.room)) {
				lostRooms.Add(wallVec.room);
			}
			wallVec.room = newRoom;
			wallVec.ClearBit(WallVecFlags.ConnectivityChanged);
			wallVec = wallVec.nextInRoom;
		} while (wallVec != this && wallVec != null);
		// A null successor means the walk fell off an open chain, so no room is formed and the
		// room is listed as bad.
		if (wallVec == null) {
			Utils.LogError("WallVec.CreateRoom(): " + Name() + " failed to close room");
			if (!badRooms.Contains(newRoom)) {
				badRooms.Add(newRoom);
			}
			return null;
		}

		wallVec = newRoom.firstWallVec;
		// The first face can be cleared while faces leave rooms during the walk; the room is then
		// listed as bad.
		if (wallVec == null) {
			if (!badRooms.Contains(newRoom)) {
				badRooms.Add(newRoom);
			}
			return null;
		}
		// Bad rooms are deleted here only when the list was created in this call; a caller's list
		// is left for the caller.
		if (deleteBadRooms) {
			foreach (ArchRoom badRoom in badRooms) {
				badRoom.DeleteRoom();
			}
		}
		// Settings are copied from inheritFrom when given; otherwise the room's geometry is
		// rebuilt.
		if (inheritFrom != null) {
			newRoom.InheritFrom(inheritFrom);
		} else {
			newRoom.RequestGeometryUpdate();
		}
		return newRoom;
	}





	/// <summary>
	/// Delegates to the room; a face with no room is never an island.
	/// </summary>
	public bool IsIsland() {
		return room != null && room.IsIsland();
	}
	public bool HasExteriorSide() {
		// True when either face lacks an interior room.
		return !isInterior || !otherWay.isInterior;
	}
	public bool HasTrueExteriorSide() {
		return HasExteriorSide() && !IsIsland();
	}
	/// <summary>
	/// Thickness this face asks for. Locked walls keep their own. A non-interior face against an
	/// interior one asks for 0, and both exterior gives the outer setting. An interior outdoor room
	/// uses its own preferred thickness. Otherwise a true exterior side or outdoor neighbour gives
	/// the outer setting, else the inner one.
	/// </summary>
	public float GetPreferredThickness() {
		if (wall.isThicknessLocked) return wall.thickness;
		SettingsController settings = CameraController.self.settings;
		ArchRoom myRoom = apparentRoom;
		ArchRoom otherRoom = otherWay.apparentRoom;
		if (myRoom == null || !myRoom.isInterior) {
			if (otherRoom != null && otherRoom.isInterior) {
				return 0.0f;
			}
			return settings.outerWallThickness.GetBaseUnitValue();						// Both sides exterior: use same thickness for all (would be odd to have a different inner thickness).
		}
		if (isOutdoor) {
			return myRoom.preferredWallThickness;
		}
		ArchRoom neighbourRoom = otherRoom;
		if (HasTrueExteriorSide() || neighbourRoom == null || neighbourRoom.isOutdoor)
		{
			return settings.outerWallThickness.GetBaseUnitValue();						// Exterior face.
		} else {
			return settings.innerWallThickness.GetBaseUnitValue();						// Interior face.
		}
	}
	/// <summary>
	/// Locked height is kept; an exterior face against an interior face asks for 0; two exterior
	/// faces keep the wall's internal height; an interior face takes its apparent room's preferred
	/// height.
	/// </summary>
	public float GetPreferredHeight() {
		if (wall.isHeightLocked) return wall.internalHeight;
		if (!isInterior) {
			if (otherWay.isInterior) {
				return 0.0f;
			}
			return wall.internalHeight;
		}
		return apparentRoom.preferredWallHeight;
	}
	/// <summary>
	/// Picks the wall material from the room type, else the interior or exterior default. An
	/// outdoor face backing onto an indoor one is forced to the exterior default, and an empty id
	/// falls back to the basic default material. Only the side and cap slots are changed, and only
	/// those that differ are reapplied.
	/// </summary>
	public void UpdateMaterialsFromRoomType() {
		// A locked wall material keeps all three slots as they are.
		if (HasLockBit(LockMask.WallMaterial)) return;

		ArchRoom rm = apparentRoom;
		RoomType roomType = (rm != null) ? rm.roomType : null;
		string defaultMat;
		Color32 defaultMatCol;
		if (roomType != null) {
			defaultMat = roomType.wallMaterial;
			defaultMatCol = roomType.wallMaterialColor;
		} else if (rm != null && rm.isInterior) {
			defaultMat = MainSystem.userPrefs.defaultInteriorWallMaterial;
			defaultMatCol = MainSystem.userPrefs.defaultInteriorWallColor;
		} else {
			defaultMat = MainSystem.userPrefs.defaultExteriorWallMaterial;
			defaultMatCol = MainSystem.userPrefs.defaultExteriorWallColor;
		}
		if (isOutdoor && otherWay.isIndoor) {
			defaultMat = MainSystem.userPrefs.defaultExteriorWallMaterial;
			defaultMatCol = MainSystem.userPrefs.defaultExteriorWallColor;
		}
		if (string.IsNullOrEmpty(defaultMat)) {
			defaultMat = BasicMaterial.GetDefault().id;
		}
		MaterialReference matRef;

		matRef = GetMaterialRef(MaterialIndex.WallSide);
		if (matRef != null && !matRef.Equals(defaultMat, defaultMatCol)) {
			matRef.Set(defaultMat, defaultMatCol, null);
			ApplyMaterial(MaterialIndex.WallSide);
		}
		matRef = GetMaterialRef(MaterialIndex.StartCap);
		if (matRef != null && !matRef.Equals(defaultMat, defaultMatCol)) {
			matRef.Set(defaultMat, defaultMatCol, null);
			ApplyMaterial(MaterialIndex.StartCap);
		}
		matRef = GetMaterialRef(MaterialIndex.EndCap);
		if (matRef != null && !matRef.Equals(defaultMat, defaultMatCol)) {
			matRef.Set(defaultMat, defaultMatCol, null);
			ApplyMaterial(MaterialIndex.EndCap);
		}
	}




	// Delayed updates

	public void NeedInteriorExterior() {
		// The flag stops repeat queuing; both faces are queued together when this face is not
		// already flagged.
		if (!HasBit(WallVecFlags.NeedInteriorExterior)) {
			SetBit(WallVecFlags.NeedInteriorExterior);
			pendingInteriorExterior.Add(this);
			otherWay.SetBit(WallVecFlags.NeedInteriorExterior);
			pendingInteriorExterior.Add(otherWay);
		}
	}
	/// <summary>
	/// Rebuilds the room's rough outline once, then clears the flag on every face of the loop so
	/// later entries for the same room are skipped in UpdateAllInteriorExterior.
	/// </summary>
	void UpdateInteriorExterior() {
		if (!Wall.IsValid(wall) || room == null || startJoint == null || endJoint == null) return;
		room.UpdateRoughOutline();
		WallVec wallVec = this;
		do {
			wallVec.ClearBit(WallVecFlags.NeedInteriorExterior);
			WallVec nextVec = wallVec.nextInRoom;
			// Stops at a broken link rather than walking an inconsistent ring forever.
			if (nextVec == null || nextVec.prevInRoom != wallVec) break;
			wallVec = nextVec;
		} while (wallVec != this);
	}





	// Walls can repeatedly be removed from and added to joins during a move - especially a tee.
	// We shouldn't calculate the room in the middle of a move, because the logic would then have to cope with each intermediate state as well as the finished state.
	// Instead, for the moment we just leave all 'room' information as it was before the move, until the flag is reset in a subsequent CheckChangedConnections() call.
	// We accept for now that the 'room' information can be a little inaccurate while a wall or joint is active/moving - e.g. if a wall is dragged beyond one room's boundary,
	// its WallVec.room will still refer to the old room until the move is complete and the ConnectionChange notification is sent out.
	public void ConnectionChanged() {
		// Only this face joins the queue; the sibling is flagged so PostConnectionChange handles
		// both from the one entry.
		if (!HasBit(WallVecFlags.ConnectivityChanged)) {
			SetBit(WallVecFlags.ConnectivityChanged);
			otherWay.SetBit(WallVecFlags.ConnectivityChanged);
			pendingConnectivityChanges.Add(this);
		}
		// A connection change also needs interior/exterior recalculated for both faces.
		NeedInteriorExterior();
	}
	/// <summary>
	/// Rebuilds room ownership after links change. Each flagged face first takes the most common
	/// room on its loop, dropping it if that room does not list the face. When both faces changed
	/// to different rooms, an interior face and then the larger interior room are processed first.
	/// CreateRoom then runs for each, lost rooms that nobody reclaimed are deleted, and walls and
	/// rooms are queued for update.
	/// </summary>
	void PostConnectionChange() {
		// If one or both new WallVecs need a new room, then WallVec.CreateRoom() will be called.
		// The lostRooms will be destroyed later on unless they are reclaimed.
		WallVec minVec = this;
		WallVec maxVec = otherWay;
		List<ArchRoom> lostRooms = new List<ArchRoom>();
		ArchRoom oldMinUsage = null;
		ArchRoom oldMaxUsage = null;
		int i;
		for (i = 0; i < 2; i++) {
			WallVec thisVec = (i == 0) ? minVec : maxVec;
			if (thisVec.HasBit(WallVecFlags.ConnectivityChanged)) {
				ArchRoom oldRoom = thisVec.room;
				ArchRoom newRoom = thisVec.FindMostCommonRoom();
				if (i == 0) {
					oldMinUsage = newRoom;
				} else {
					oldMaxUsage = newRoom;
				}
				thisVec.room = newRoom;
				// A borrowed room must already contain this face; otherwise the face starts with
				// no room and CreateRoom decides.
				if (thisVec.room != null && !thisVec.room.HasWallVec(thisVec)) {		// Test all walls that are still in doubt.
					thisVec.room = null;
				}
				if (thisVec.room != oldRoom && oldRoom != null && !lostRooms.Contains(oldRoom)) {
					lostRooms.Add(oldRoom);
				}
			}
		}
		if (minVec.HasBit(WallVecFlags.ConnectivityChanged) && maxVec.HasBit(WallVecFlags.ConnectivityChanged)) {
			if (minVec.room != maxVec.room) {
				// Swaps whenever the first face has no room or is not interior.
				if (minVec.room == null || !minVec.isInterior) {
					Utils.Swap<WallVec>(ref minVec, ref maxVec);
					Utils.Swap<ArchRoom>(ref oldMinUsage, ref oldMaxUsage);
				} else if (maxVec.room != null && maxVec.isInterior) {
					// The larger interior room goes first. Example: areas 10 and 25 swap so the 25
					// room is handled first.
					if (maxVec.room.area > minVec.room.area) {
						Utils.Swap<WallVec>(ref minVec, ref maxVec);
						Utils.Swap<ArchRoom>(ref oldMinUsage, ref oldMaxUsage);
					}
				}
			}
		}
		ArchRoom preferenceRoom = null;
		// The first face's earlier most-common room is offered as a preference only when it ended
		// up with no room.
		if (minVec.room == null) {
			preferenceRoom = oldMinUsage;
		}
		if (minVec.HasBit(WallVecFlags.ConnectivityChanged)) {
			minVec.CreateRoom(preferenceRoom, lostRooms);
		}
		if (maxVec.room != minVec.room && maxVec.HasBit(WallVecFlags.ConnectivityChanged)) {
			// The second face prefers its own room, then its earlier most-common room, then the
			// first face's room.
			preferenceRoom = maxVec.room;
			if (preferenceRoom == null) preferenceRoom = oldMaxUsage;
			if (preferenceRoom == null) preferenceRoom = minVec.room;
			maxVec.CreateRoom(preferenceRoom, lostRooms);
		}
		ArchRoom.CheckDuplicateRoomNames();
		Toolbar.NeedRoomUpdate();
		foreach (ArchRoom lostRoom in lostRooms) {
			if (lostRoom.firstWallVec == null || lostRoom.firstWallVec.room != lostRoom) {	// Wasn't reclaimed.
				lostRoom.DeleteRoom();
			}
		}

		CameraController.self.sketch.AddUpdatedWalls(wall);
		if (wallSide != null) {
			wallSide.OnUpdateWallVec();
		}
		wall.NeedUpdate();
		// Both joint neighbours' walls are refreshed, so this face must still be linked;
		// CheckChangedConnections only calls this when both joints exist.
		prevInJoint.wall.NeedUpdate();
		nextInJoint.wall.NeedUpdate();

		if (room != null) {
			room.RequestGeometryUpdate();
			MainSystem.recentUpdatedArea.TryAddRoom(room);
		}
		if (otherWay.room != null) {
			otherWay.room.RequestGeometryUpdate();
			MainSystem.recentUpdatedArea.TryAddRoom(otherWay.room);
		}
	}
	/// <summary>
	/// Drops all queued connection changes without recomputing rooms, clearing the flag on both
	/// faces of each entry.
	/// </summary>
	public static void CancelPendingConnectionChanges() {
		int i;
		WallVec wallVec;
		for (i = 0; i < pendingConnectivityChanges.Count; i++) {
			wallVec = pendingConnectivityChanges[i];
			if (wallVec == null) continue;
			wallVec.ClearBit(WallVecFlags.ConnectivityChanged);
			wallVec.otherWay.ClearBit(WallVecFlags.ConnectivityChanged);
		}
		pendingConnectivityChanges.Clear();
	}






	/// <summary>
	/// The first neighbour at the chosen end is always refreshed; later ones only while they are
	/// pinched sides.
	/// </summary>
	public void NeedNeighbouringWallSideUpdate(WhichEnd whichEnd) {
		WallVec nextVec = NextInRoom(whichEnd, 0, false);
		while (nextVec != null && nextVec != this) {
			nextVec.wall.NeedUpdateFromWallVecs();
			nextVec = nextVec.NextInRoom(whichEnd, 0, false);
			if (nextVec == null || !nextVec.HasBit(WallVecFlags.PinchedSide)) {
				break;
			}
		}
	}





	////////////////////////
	// Automatic outline walls
	private static List<WallVec> pendingConnectivityChanges = new List<WallVec>();
	/// <summary>
	/// Pending queues drained by the static update passes below; each entry has a matching flag on
	/// the face to prevent duplicates.
	/// </summary>
	private static List<WallVec> pendingInteriorExterior = new List<WallVec>();
	private static List<WallVec> pendingLockTests = new List<WallVec>();
	private static List<WallVec> pendingSkirtUpdates = new List<WallVec>();
	/// <summary>
	/// When set, broken locks found in the next PerformLockTests are still marked but not reported;
	/// reset at the end of that pass.
	/// </summary>
	public static bool clearPendingLockTests = false;
	/// <summary>
	/// When set, the next PerformLockTests unlocks broken spans instead of marking them; reset at
	/// the end of that pass.
	/// </summary>
	public static bool unlockPendingFailedLocks = false;
	/// <summary>
	/// Kept in step with wallThicknesses: entry i holds the target thickness for wall i.
	/// </summary>
	private static List<Wall> wallThicknessesToChange = new List<Wall>();
	private static List<float> wallThicknesses = new List<float>();
	/// <summary>
	/// While set, UpdateAllInteriorExterior updates rooms but schedules no thickness changes.
	/// </summary>
	public static bool blockAutoWallThicknessForOneFrame = false;
	public static bool wallSidesHaveBeenSet = false;
	/// <summary>
	/// Lock tests and skirting updates are not counted here.
	/// </summary>
	public static bool DoesNeedUpdate() {
		return (pendingInteriorExterior.Count > 0 || pendingConnectivityChanges.Count > 0 || wallThicknessesToChange.Count > 0);
	}
	/// <summary>
	/// For each queued face still needing it, updates its room outline and notes its storey, then
	/// rebuilds each noted storey's room tree. Unless blocked, every unlocked wall on those storeys
	/// whose preferred thickness differs is then queued once for UpdateAutoThicknesses.
	/// </summary>
	public static void UpdateAllInteriorExterior() {
		if (pendingInteriorExterior.Count == 0) {
			return;
		}
		List<Storey> storeys = new List<Storey>();
		Storey storey;
		try {
			Utils.LogUpdateOverview("UpdateAllInteriorExterior: "+pendingInteriorExterior.Count+" WallVecs");
			for (int i = 0; i < pendingInteriorExterior.Count; i++) {
				WallVec wallVec = pendingInteriorExterior[i];
				// Entries already cleared by a loop walk in UpdateInteriorExterior are skipped.
				if (wallVec == null || !Wall.IsValid(wallVec.wall) || !wallVec.HasBit(WallVecFlags.NeedInteriorExterior)) continue;
				Utils.LogUpdate(" Pending "+wallVec.description);
				wallVec.UpdateInteriorExterior();
				storey = wallVec.GetStorey();
				if (storey != null && !storeys.Contains(storey)) {
					storeys.Add(storey);
				}
			}
		} catch (System.Exception e) {
			Utils.LogError("WallVec.UpdateAllInteriorExterior: "+e);
		}
		// The queue is emptied even after an exception, so faces not reached wait for their next
		// request.
		pendingInteriorExterior.Clear();
		if (storeys.Count == 0) {
			return;
		}
		Utils.LogUpdateOverview("UpdateRoomTree for "+storeys.Count+" storeys");
		for (int i = 0; i < storeys.Count; i++) {
			storey = storeys[i];
			ArchRoom.UpdateRoomTree(storey);
		}

		CameraController csc = CameraController.self;
		if (blockAutoWallThicknessForOneFrame || !csc.enableAutoWallThickness) {
			return;
		}
		SettingsController settings = csc.settings;
		float outerThickness = settings.outerWallThickness.FloatValue;
		float innerThickness = settings.innerWallThickness.FloatValue;
		float preferredThickness;
		for (int i = 0; i < storeys.Count; i++) {
			storey = storeys[i];
			for (Wall wall = storey.firstWall; wall != null; wall = wall.nextWall) {
				if (wall.isThicknessLocked) continue;
				preferredThickness = wall.GetPreferredThickness();
				if (Utils.AlmostEqual(preferredThickness, wall.thickness)) continue;
				if (!wallThicknessesToChange.Contains(wall)) {
					wallThicknessesToChange.Add(wall);
					wallThicknesses.Add(preferredThickness);
				}
			}
		}
		if (CameraController.self.logUpdates && wallThicknessesToChange.Count > 0) {
			string str = "wallThicknessesToChange:";
			for (int i = 0; i < wallThicknessesToChange.Count; i++) {
				WallVec wallVec = wallThicknessesToChange[i].wallVecs[0];
				str += " "+wallVec.ShortName()+" "+wallThicknesses[i].ToString("f2")+",";
			}
			Utils.LogUpdate(str);
		}
	}
	/// <summary>
	/// Applies queued thicknesses in chains of parallel walls so neighbours stay flush. For each
	/// wall, its chain is traced both ways to the ends, starting from an end next to an unchanged
	/// wall when there is one. Pass 0 records each wall's best anchor side and whether it was
	/// aligned with the previous wall; pass 1 applies thickness and any shift. At most
	/// maxAutoThicknessWalls walls change per call.
	/// </summary>
	public static void UpdateAutoThicknesses() {		// This is very likely to set a neighbour's thickness again, which will result in both being set, but neither is very often)...
		// Nothing is applied while a room is being moved; the queue waits for a later call.
		if (wallThicknessesToChange.Count == 0 || MovingRoom.IsMoving()) return;
		try {
			CameraController csc = CameraController.self;
			SettingsController settings = csc.settings;
			Utils.LogUpdateOverview("UpdateAutoThicknesses: "+wallThicknessesToChange.Count+" walls");
			int endAfter = csc.maxAutoThicknessWalls;
			int paraIdx = 0;
			WallVec wallVec, paraVec;
			for (int wallIdx = 0; wallIdx < wallThicknessesToChange.Count && endAfter > 0; wallIdx++) {
				Wall wall = wallThicknessesToChange[wallIdx];
				// Walls already at their target, possibly set earlier in another wall's chain, are
				// skipped.
				if (!Wall.IsValid(wall) || Utils.AlmostEqual(wall.thickness, wallThicknesses[wallIdx])) {
					continue;
				}
				WallVec[] lastVecs = new WallVec[2];
				bool[] hasUnchangingNeighbour = new bool[2];
				wallVec = wall.wallVecs[0];
				for (int j = 0; j < 2; j++) {
					lastVecs[j] = null;
					hasUnchangingNeighbour[j] = false;
					int loopCount = 0;
					while (true) {
						// The j = 0 pass walks from side 0 through end joints; j = 1 repeats from
						// side 1, the other way.
						paraVec = wallVec.endJoint.FindParallelWallVec(wallVec.dir, wallVec.otherWay);
						// The 200-step cap stops the search from looping forever on a malformed
						// ring.
						if (loopCount++ > 200) {
							Utils.Log("UpdateAutoThicknesses: stuck in infinite loop");
							Utils.Log(" paraVec "+(paraVec == null ? "null" : paraVec.description));
							Utils.Log(" wallVec "+wallVec.description);
							Utils.Log(" wallVecs[0] "+wall.wallVecs[0].description);
							WallJoint.LogJoints("Stuck in UpdateAutoThicknesses");
							break;
						}
						// Arriving back at the starting face means the chain is a closed loop with
						// no end.
						if (paraVec == wallVec || paraVec == wall.wallVecs[0]) break;	// Side that we started on, obviously is in the list.
						if (paraVec == null) {
							// No parallel continuation: this face is the chain's end in this
							// direction.
							lastVecs[j] = wallVec;
							break;
						}
						if (!wallThicknessesToChange.Contains(paraVec.wall)) {
							lastVecs[j] = wallVec;
							hasUnchangingNeighbour[j] = true;
							break;
						}
						wallVec = paraVec;
					}
					wallVec = wall.wallVecs[1];
				}
				wallVec = lastVecs[0];
				if (hasUnchangingNeighbour[1]) wallVec = lastVecs[1];	// Start on the end that has an unchanging neighbour (breaks the infinite loop).
				// The chain end is flipped so that walking forward from it runs back along the
				// chain.
				if (wallVec != null) wallVec = wallVec.otherWay;
				Utils.LogUpdate(" UpdateAutoThicknesses: Wall "+wall.description);
				Utils.LogUpdate("  lastVecs[0] "+(lastVecs[0] == null ? "null" : lastVecs[0].description));
				Utils.LogUpdate("  lastVecs[1] "+(lastVecs[1] == null ? "null" : lastVecs[1].description));
				Utils.LogUpdate("  hasUnchangingNeighbour: "+hasUnchangingNeighbour[0]+", "+hasUnchangingNeighbour[1]);
				Utils.LogUpdate("  Start at "+(wallVec == null ? "null" : wallVec.description));

				// We want to pass along the lastWallVec, or a WallVec from an un-updated neighbour, if there is one.
				WallVec startVec = wallVec, lastWallVec;
				List<AnchorSide> preferredAnchors = new List<AnchorSide>();
				List<bool> preferredClose = new List<bool>();
				paraIdx = 0;
				int whichPass;
				for (whichPass = 0; whichPass < 2; whichPass++) {
					int fixIntersectionIndex = 0;
					lastWallVec = null;
					wallVec = startVec;
					while (wallVec != null && Wall.IsValid(wallVec.wall)) {
						paraVec = null;
						if (wallVec.endJoint != null) {
							paraVec = wallVec.endJoint.FindParallelWallVec(wallVec.dir, wallVec.otherWay);
						}
						// Parallel walls not being changed end the chain, so they are never
						// thickened here.
						if (paraVec != null && !wallThicknessesToChange.Contains(paraVec.wall)) {
							paraVec = null;
						}
						int index = wallThicknessesToChange.IndexOf(wallVec.wall);
						if (index >= 0) {
							WallJoint favourJoint = null;
							// Walls that have a neighbour in the chain favour their start joint
							// when anchoring.
							if (lastWallVec != null || paraVec != null) {
								favourJoint = wallVec.startJoint;
							}
							if (whichPass == 0) {						// Collecting preferred faces.
								AnchorSide anchor = wallVec.wall.GetBestAnchorSide(wallThicknesses[index], favourJoint);
								preferredAnchors.Add(anchor);
								bool close = false;
								if (lastWallVec != null && anchor != AnchorSide.Middle) {
									// Compares the anchor side with this face's index to choose
									// which pair of faces is checked for alignment with the
									// previous wall.
									if ((anchor == AnchorSide.Side0) == (wallVec.sideIndex == 0)) {
										close = lastWallVec.IsAligned(wallVec);
									} else {
										close = wallVec.otherWay.IsAligned(lastWallVec.otherWay);
									}
								}
								preferredClose.Add(close);
							} else {									// Assigning to calculated faces.
								Utils.LogUpdate("  paraIdx "+(paraIdx++)+", Wall "+wallVec.ShortName()+": thickness "+wallThicknesses[index]+" <- "+wallVec.wall.thickness+", favourJoint "+(favourJoint == null ? -1 : favourJoint.index));
								AnchorSide anchor = AnchorSide.Auto;
								float spaceToMove = 0;
								if (fixIntersectionIndex < preferredAnchors.Count) {
									anchor = preferredAnchors[fixIntersectionIndex];
									if (preferredClose[fixIntersectionIndex] == true) {
										// Shift needed to keep the anchored face flush with the
										// previous wall. Example: previous end offset 0.15 and
										// current start offset 0.10 give 0.05, negated on side 1
										// faces.
										if ((anchor == AnchorSide.Side0) == (wallVec.sideIndex == 0)) {
											spaceToMove = lastWallVec.GetSideOffset(WhichEnd.End, 0) - wallVec.GetSideOffset(WhichEnd.Start, 0);
										} else {
											spaceToMove = lastWallVec.GetSideOffset(WhichEnd.End, 1) - wallVec.GetSideOffset(WhichEnd.Start, 1);
										}
										if (wallVec.sideIndex != 0) {
											spaceToMove = -spaceToMove;
										}
									}
								}
								wallVec.wall.SetThickness(wallThicknesses[index], anchor, false, false, favourJoint, true, spaceToMove);
								// Each thickness applied uses one unit of the per-call budget.
								if (--endAfter <= 0) break;
							}
							fixIntersectionIndex++;
						}
						lastWallVec = wallVec;
						wallVec = paraVec;
					}
					if (endAfter <= 0) break;
				}
			}
			// Now we need to look at WallVecs that weren't updated, but whose neighbour was changed.
			for (int wallIdx = 0; wallIdx < wallThicknessesToChange.Count; wallIdx++) {
				Wall wallIn = wallThicknessesToChange[wallIdx];
				if (!Wall.IsValid(wallIn)) continue;
				for (int j = 0; j < 2; j++) {
					wallVec = wallIn.wallVecs[j];
					WallVec neighbour = wallVec.nextInRoom;
					if (neighbour.wall != wallIn && !wallThicknessesToChange.Contains(neighbour.wall)) {
						wallVec.ConsiderMerging(neighbour, true, false, false, false);
					}
				}
			}
		} catch (System.Exception e) {
			Utils.LogError("WallVec.UpdateAutoThicknesses: "+e);
		}
		// The queue is cleared even if the budget ran out, so walls not reached are left as they
		// are.
		wallThicknessesToChange.Clear();
		wallThicknesses.Clear();
	}
	/// <summary>
	/// Runs PostConnectionChange once per queued face whose pair is still flagged, then clears both
	/// flags. On an exception the remaining changes are cancelled. Room deletion tests run
	/// afterwards.
	/// </summary>
	public static void CheckChangedConnections() {
		if (pendingConnectivityChanges.Count == 0) {
			return;
		}
		try {
			Utils.LogUpdateOverview("CheckChangedConnections: "+pendingConnectivityChanges.Count+" WallVecs pending");
			for (int i = 0; i < pendingConnectivityChanges.Count; i++) {
				WallVec wallVec = pendingConnectivityChanges[i];
				// Faces without both joints cannot be walked round their room, so they are
				// skipped.
				if (wallVec == null || !Wall.IsValid(wallVec.wall) || wallVec.startJoint == null || wallVec.endJoint == null) continue;
				if (!wallVec.HasBit(WallVecFlags.ConnectivityChanged) &&
					!wallVec.otherWay.HasBit(WallVecFlags.ConnectivityChanged)) continue;
				Utils.LogUpdate(" Pending "+wallVec.description);
				wallVec.PostConnectionChange();
				wallVec.ClearBit(WallVecFlags.ConnectivityChanged);
				wallVec.otherWay.ClearBit(WallVecFlags.ConnectivityChanged);
			}
		} catch (System.Exception e) {
			Utils.LogError("WallVec.CheckChangedConnections: "+e);
			CancelPendingConnectionChanges();
		}
		pendingConnectivityChanges.Clear();
		// We delay the deletion of lost rooms for 2 reasons:
		// 1) To give a module a chance to reclaim them cheaply, before deleting and re-creating them.
		// 2) If we don't do a PerformRoomDeletionTests() run now, they will be around in a properly finalised form for WallJoint.CheckConnectionSafety() etc.
		ArchRoom.PerformAllDeletionTests();
	}

	////////////////////////
	// Lock tests

	public void NeedLockTest() {
		// The flag stops a face being queued twice in one pass.
		if (!HasBit(WallVecFlags.NeedLockTest)) {
			SetBit(WallVecFlags.NeedLockTest);
			pendingLockTests.Add(this);
		}
	}
	/// <summary>
	/// Only sets a request; it takes effect during the next PerformLockTests.
	/// </summary>
	public static void ClearLockTests() {
		clearPendingLockTests = true;
	}
	public static void UnlockPendingFailedLocks() {
		unlockPendingFailedLocks = true;
	}
	/// <summary>
	/// Checks the lock on the span of each queued face. A newly broken lock is either unlocked or
	/// marked LockAlreadyBroken so it is reported only once. Returns true when a break should be
	/// reported.
	/// </summary>
	public static bool PerformLockTests() {
		if (pendingLockTests.Count == 0) {
			clearPendingLockTests = false;
			unlockPendingFailedLocks = false;
			return false;
		}
		bool alreadyReportedBrokenLock = false;
		try {
			Utils.LogUpdateOverview("PerformLockTests: "+pendingLockTests.Count+" WallVecs");
			for (int i = 0; i < pendingLockTests.Count; i++) {
				WallVec wallVec = pendingLockTests[i];
				if (wallVec == null || !Wall.IsValid(wallVec.wall)) {
					continue;
				}
				Utils.LogUpdate(" PerformLockTests: "+wallVec.description);
				wallVec.ClearBit(WallVecFlags.NeedLockTest);
				bool hasBroken = false;
				WallVec startOfSpan = wallVec.StartOfSpan();
				// LockBroke is set by UnlockLength(true); it is reported unless the span was
				// already known to be broken.
				if (startOfSpan.HasBit(WallVecFlags.LockBroke)) {
					startOfSpan.ClearBit(WallVecFlags.LockBroke);
					if (!startOfSpan.HasBit(WallVecFlags.LockAlreadyBroken)) {
						Utils.LogUpdate(" LockBroke: "+wallVec.description);
						hasBroken = true;
					}
				}
				if (!hasBroken) {
					// An unlocked span clears the already-broken mark, so a future lock can report
					// again.
					if (!startOfSpan.IsLocked()) {
						startOfSpan.ClearBit(WallVecFlags.LockAlreadyBroken);
						continue;
					} else if (startOfSpan.endOfLockedSpan != null && wallVec.EndOfSpan() != startOfSpan.endOfLockedSpan) {
						if (!startOfSpan.HasBit(WallVecFlags.LockAlreadyBroken)) {
							Utils.LogUpdate(" Span changed: "+wallVec.description+", oldEndOfSpan "+startOfSpan.endOfLockedSpan.ShortName());
							hasBroken = true;
						}
						startOfSpan.UnlockLength();
					} else if (!startOfSpan.MatchesLockedLength()) {
						if (!startOfSpan.HasBit(WallVecFlags.LockAlreadyBroken)) {
							Utils.LogUpdate(" Lock mismatch: "+wallVec.description);
							hasBroken = true;
						}
					} else {
						startOfSpan.ClearBit(WallVecFlags.LockAlreadyBroken);
						continue;
					}
				}
				if (hasBroken) {
					if (unlockPendingFailedLocks) {
						startOfSpan.UnlockLength();
					} else {
						startOfSpan.SetBit(WallVecFlags.LockAlreadyBroken);
						if (!clearPendingLockTests) {
							alreadyReportedBrokenLock = true;
						}
					}
				}
			}
		} catch (System.Exception e) {				// An exception may still leave junk lying around in the list.
			Utils.LogError("WallVec.PerformLockTests: "+e);
			// After an exception, the test flags are cleared so those faces can be queued again.
			for (int i = 0; i < pendingLockTests.Count; i++) {
				WallVec wallVec = pendingLockTests[i];
				if (wallVec == null || !Wall.IsValid(wallVec.wall)) {
					continue;
				}
				wallVec.ClearBit(WallVecFlags.NeedLockTest);
			}
		}
		pendingLockTests.Clear();
		clearPendingLockTests = false;
		unlockPendingFailedLocks = false;
		return alreadyReportedBrokenLock;
	}

	////////////////////////
	// Skirting
	PolyMesh PrepareSkirtingMesh(PolyMesh polyMesh, int startIndex, Vector3 sideStart, Vector3 sideEnd, Vector3 origin,
									Vector3 sideDir, Vector3 startSideDir, Vector3 endSideDir, Vector3 worldNextDir, Vector3 worldPrevDir,
									int numSubdivs, bool trimStart, bool trimEnd) {

		// Normals are generated, then the mesh is cut at numSubdivs-1 even points along the side.
		// Example: 4 subdivisions cut at 1/4, 1/2 and 3/4, so a curved side can bend it.
		if (polyMesh != null) polyMesh.GenerateNormals();
		PolyMesh thisMesh = polyMesh;
		if (thisMesh != null) {
			for (int i = 1; i < numSubdivs; i++) {
				thisMesh = thisMesh.Subdivide(Utils.Interp(sideStart, sideEnd, (float)i / (float)numSubdivs), sideDir, 0.001f);
			}
		}
		Wall wall = wallSide.wall;
		// Moves the mesh from the wall's parametric frame into storey space.
		wall.ParametricToStoreySpace(thisMesh);
		if (wallSide.IsCurved()) {
			if (trimStart && thisMesh != null) {
				// Start cut for curved sides: a plane through the side start, its normal the
				// normalised sum of the reversed start direction and reversed previous direction.
				Vector3 cuttingPerpN = -startSideDir - worldPrevDir; cuttingPerpN.Normalize();
				Vector4 cuttingPlane = Utils.CalcPlaneEqn(wallSide.start, cuttingPerpN);
				float fTmp = Utils.ApplyPlaneEqn(wall.arcCentre, cuttingPlane);
				// Radius squared minus the squared plane value at the arc centre. Example: radius
				// 3 and value 1 give 8.
				float radSquared = wallSide.radius * wallSide.radius - fTmp * fTmp;
				Vector3 point = wallSide.start; point.y += origin.y;
				thisMesh = thisMesh.Trim(cuttingPlane, 0.001f, point, radSquared);
			}
			if (trimEnd && thisMesh != null) {
				Vector3 cuttingPerpN = endSideDir + worldNextDir; cuttingPerpN.Normalize();
				Vector4 cuttingPlane = Utils.CalcPlaneEqn(wallSide.end, cuttingPerpN);
				float fTmp = Utils.ApplyPlaneEqn(wall.arcCentre, cuttingPlane);
				float radSquared = wallSide.radius * wallSide.radius - fTmp * fTmp;
				Vector3 point = wallSide.end; point.y += origin.y;
				thisMesh = thisMesh.Trim(cuttingPlane, 0.001f, point, radSquared);
			}
		}
		return thisMesh;
	}
	/// <summary>
	/// Processes only meshes from startIndex on, so meshes already prepared earlier in the list are
	/// not transformed twice.
	/// </summary>
	void PrepareSkirtingMeshes(List<PolyMesh> meshes, int startIndex, Vector3 sideStart, Vector3 sideEnd, Vector3 origin,
										Vector3 sideDir, Vector3 startSideDir, Vector3 endSideDir, Vector3 worldNextDir, Vector3 worldPrevDir,
										int numSubdivs, bool trimStart, bool trimEnd) {
		for (int i = startIndex; i < meshes.Count; i++) {
			meshes[i] = PrepareSkirtingMesh(meshes[i], startIndex, sideStart, sideEnd, origin, sideDir, startSideDir, endSideDir, worldNextDir, worldPrevDir, numSubdivs, trimStart, trimEnd);
		}
	}
	/// <summary>
	/// Puts a finished mesh on the skirting's game object, or empties the mesh when none was built,
	/// names it, and registers the object back on the skirting. The name and type arguments come
	/// from the caller.
	/// </summary>
	void FinaliseSkirtingMesh(PolyMesh polyMesh, string name, ReadIFC.GeometryType type, Skirting skirting) {
		if (skirting == null) return;
		ReadIFC.self.currentStorey = GetStorey();
		GameObject go = skirting.GetGameObject(true);
		if (go == null) return;
		Mesh mesh = Utils.GetObjectMesh(go);
		// Triangulates into the existing mesh when there is one; without a mesh, an empty one is
		// made or the old one cleared.
		if (polyMesh != null) {
			mesh = polyMesh.Triangulate(mesh, 0.001f);
		} else {
			if (mesh == null) {
				mesh = new Mesh();
			}
			mesh.Clear();
		}
		mesh.name = name;
		Utils.SetObjectMesh(go, mesh, null, 0.0f, true);
		go.name = mesh.name;

		SkirtingObj skirtingObj = go.GetComponent<SkirtingObj>();
		// Remove any highlight meshes.
		CameraController.sceneHighlighter.RemoveHighlight(go);
		if (skirtingObj != null) {
			skirtingObj.skirting = skirting;									// Used by GetSkirting().
			skirting.AddSkirtingObject(go);
			if (skirting.IsArchitrave()) {
				CameraController.ApplyMaterialReference(go, null, ApplyType.NONE);
			}
		}
	}
	/// <summary>
	/// Rebuilds this face's skirting (or cornice) and its openings' architraves, sills and aprons.
	/// Non-interior faces only have their meshes cleared. Interior faces process the main side and
	/// any caps: ends are carried past junctions whose neighbours lack mouldings, and each side is
	/// cut into board segments between openings. Trim around each opening is built, and all board
	/// segments are merged into one mesh.
	/// </summary>
	void CreateSkirtingBoards(bool isCornice = false) {
		Skirting skirting;
		if (isCornice) {
			skirting = cornice;
		} else {
			skirting = this.skirting;
		}
		// Non-interior faces get no mouldings; old meshes are cleared.
		if (!isInterior) {
			if (skirting != null) {
				skirting.ClearMesh();
			}
			WallSide side;
			for (int i = 0; i < (int)WallSideType.Count; i++) {
				side = GetWallSide((WallSideType)i);
				if (side == null) continue;
				// Sides with no board of this kind are skipped, except in the skirting pass when
				// they still have architraves or sills to clear.
				if (!side.HasSkirtingBoard(isCornice) && (isCornice || (!side.HasArchs() && !side.HasSill()))) continue;
				int sideIndex = side.GetSideIndex();
				Wall sideWall = side.wall;
				Opening opening;
				for (int openingIndex = 0; openingIndex < sideWall.openings.Count; openingIndex++) {
					opening = sideWall.openings[openingIndex];
					if (opening.arch[sideIndex] != null) {
						opening.arch[sideIndex].ClearMesh();
					}
					if (opening.sill[sideIndex] != null) {
						opening.sill[sideIndex].ClearMesh();
					}
					if (opening.apron[sideIndex] != null) {
						opening.apron[sideIndex].ClearMesh();
					}
				}
			}
			return;
		}
		// Aprons use the architrave profile and go into the architrave mesh.
		bool replaceApronWithArch = true;
		ReadIFC.self.currentStorey = GetStorey();
		float profileHeight, archProfileHeight = 0.0f, archProfileDepth = 0.0f, sillProfileHeight = 0.0f;
		Vector2[] profile = null, archProfile = null, sillProfile = null, apronProfile = null;
		int startSubSegmentIdx;
		string skirtingName = "Skirt";
		ReadIFC.GeometryType skirtingType = ReadIFC.GeometryType.SKIRTING;
		if (isCornice) {
			skirtingName = "Cornice";
			skirtingType = ReadIFC.GeometryType.CORNICE;
		}
		
		List<PolyMesh> isoMeshes = new List<PolyMesh>();
		if (skirting != null) {
			// The list is rebuilt as FinaliseSkirtingMesh re-adds objects.
			skirting.GetSkirtingObjects.Clear();
		}
		profile = Skirting.GetProfile(skirting);
		profileHeight = Utils.GetProfileHeight(profile);
		Vector3[] archCapPoints = new Vector3[3];
		Vector3[] archCapDirs = new Vector3[3];

		for (int i = 0; i < (int)WallSideType.Count; i++) {
			WallSide side = GetWallSide((WallSideType)i);
			if (side == null) continue;
			if (!side.HasSkirtingBoard(isCornice) && (isCornice || (!side.HasArchs() && !side.HasSill()))) continue;
			Wall sideWall = side.wall;
			int sideIndex = side.GetSideIndex();
			bool capStart = false;
			bool capEnd = false;
			Vector3 alongWall = Vector3.right;
			// Side 1 faces run against the wall's parametric direction, so output is reversed;
			// cornices flip the profile again because they hang from the ceiling.
			bool reversed = sideIndex != 0;
			bool flipProfile = reversed;
			if (isCornice) {
				flipProfile = !flipProfile;
			}
			Vector3 sideStart = side.start, sideEnd = side.end;
			WallSide prevSide = side.prevInRoom;
			WallSide nextSide = side.nextInRoom;
			// An open side has no corner to join to and is skipped.
			if (prevSide == null || nextSide == null) continue;
			Vector3 prevDir = prevSide.GetDirection(WhichEnd.End, isCornice);
			Vector3 nextDir = nextSide.GetDirection(WhichEnd.Start, isCornice);
			Vector3 startSideDir = side.GetDirection(WhichEnd.Start, isCornice);
			Vector3 endSideDir = side.GetDirection(WhichEnd.End, isCornice);
			Vector3 worldUp = new Vector3(0.0f, 1.0f, 0.0f);
			if (isCornice) {
				worldUp = -worldUp;
			}
			Vector3 worldDir, intoWall;
			// When the previous side has no board and this side is straight, steps back through
			// junctions to the nearest side that has one. The start is extended to meet its line,
			// or set to the gap's midpoint when the two run the same way, or the corner direction
			// becomes the gap's direction.
			if (!prevSide.HasSkirtingBoard(isCornice) && !side.IsCurved()) {		// Merge rule for walls coming into this one
				WallSide newPrev = prevSide;
				do {
					newPrev = newPrev.PrevEnteringJunction();
				} while (newPrev != null && newPrev != prevSide && !newPrev.HasSkirtingBoard(isCornice));
				if (newPrev != null && newPrev != prevSide) {
					prevSide = newPrev;
					prevDir = prevSide.GetDirection(WhichEnd.End, isCornice);
					if (Utils.IsectRaysXZ(out Vector3 newPt, side.start, side.dir, prevSide.start, prevDir)) {
						sideStart = newPt;
					} else if (Vector2.Dot(Utils.To2D(side.dir), Utils.To2D(prevDir)) > 0) {
						sideStart = (side.start + prevSide.end) / 2;
					} else {
						prevDir = side.start - prevSide.end;
						prevDir.Normalize();
					}
				}
			}
			Vector3 origPrevDir = prevDir;
			Vector3 origNextDir = nextDir;
			// Same rule at the end. For opposed directions, a separate board is also built across
			// the gap between this side and the next.
			if (!nextSide.HasSkirtingBoard(isCornice) && !side.IsCurved()) {		// Merge rule for walls leaving this one
				WallSide newNext = nextSide;
				do {
					newNext = newNext.NextLeavingJunction();
				} while (newNext != null && newNext != nextSide && !newNext.HasSkirtingBoard(isCornice));
				if (newNext != null && newNext != nextSide) {
					nextSide = newNext;
					nextDir = nextSide.GetDirection(WhichEnd.Start, isCornice);
					if (Utils.IsectRaysXZ(out Vector3 newPt, side.start, side.dir, nextSide.start, nextDir)) {
						sideEnd = newPt;
					} else if (Vector2.Dot(Utils.To2D(side.dir), Utils.To2D(nextDir)) > 0) {
						sideEnd = (side.end + nextSide.start) / 2;
					} else {
						nextDir = nextSide.start - side.end;
						nextDir.Normalize();
						Vector3 gapStart = side.end;
						Vector3 gapEnd = nextSide.start;
						if (isCornice) {
							gapStart.y = side.endCeilingHeight;
							gapEnd.y = nextSide.startCeilingHeight;
						}
						gapStart = sideWall.StoreySpaceToParametric(gapStart);
						gapEnd = sideWall.StoreySpaceToParametric(gapEnd);
						intoWall = gapEnd - gapStart;
						// The (z, 0, -x) turn of the gap direction points into the wall, the same
						// rule as at the intoWall comment below.
						intoWall = new Vector3(intoWall.z, 0, -intoWall.x);
						intoWall.Normalize();
						worldDir = sideWall.StoreySpaceToParametricUnitVec(gapStart, side.dir);
						Vector3 gapEndDir = sideWall.StoreySpaceToParametricUnitVec(gapEnd, nextSide.dir);
						startSubSegmentIdx = isoMeshes.Count;
						Utils.CreateSkirtingBoard(isoMeshes, "", skirtingType, profile, gapStart, gapEnd, worldDir, gapEndDir, worldUp, intoWall, true, false, skirting, 0.0f, null, null);
						// The bridging board is prepared on its own, with one subdivision and no
						// trimming.
						PrepareSkirtingMeshes(isoMeshes, startSubSegmentIdx, sideStart, sideEnd, Vector3.zero, worldDir, startSideDir, endSideDir, origNextDir, origPrevDir, 1 /*numSubdivs*/, false, false);
					}
				}
			}
			// Corner directions are turned into the wall's parametric frame to match the board
			// points.
			prevDir = sideWall.StoreySpaceToParametricUnitVec(sideStart, prevDir);
			nextDir = sideWall.StoreySpaceToParametricUnitVec(sideEnd, nextDir);
			// For curved sides each corner direction is pushed one unit along x or z according to
			// its quadrant, then renormalised. Example: prevDir (0.5, 0, -0.8) has z < 0 and 0.5 <
			// 0.8, so x becomes -0.5.
			if (side.IsCurved()) {
				// Front-side
				if (prevDir.z < 0f && prevDir.x < -prevDir.z) {
					prevDir.x--;
				} else if (prevDir.z > 0f && prevDir.x < prevDir.z) {
					prevDir.x++;
				} else {
					prevDir.z--;
				}
				prevDir.Normalize();
				// Back-side
				if (nextDir.z > 0f && nextDir.x < nextDir.z) {
					nextDir.x--;
				} else if (nextDir.z < 0f && nextDir.x < -nextDir.z) {
					nextDir.x++;
				} else {
					nextDir.z++;
				}
				nextDir.Normalize();
			}
			// Reversed sides also swap the two corner directions, so each stays at the matching
			// end of the board.
			if (reversed) {
				prevDir = -prevDir;
				nextDir = -nextDir;
				Utils.Swap(ref prevDir, ref nextDir);
			}
			Vector3 finalNextDir = nextDir;

			int numSubdivs = side.NumSubdivs();

			// Cornices sit at each end's ceiling height and skirting at the room's floor offset.
			if (isCornice) {
				sideStart.y = side.startCeilingHeight;
				sideEnd.y = side.endCeilingHeight;
			} else if (room != null) {
				sideStart.y = room.floorHeightOffset;
				sideEnd.y = room.floorHeightOffset;
			}
			sideStart = sideWall.StoreySpaceToParametric(sideStart);
			sideEnd = sideWall.StoreySpaceToParametric(sideEnd);
			worldDir = sideEnd - sideStart;

			float sideLength = Utils.To2D(worldDir).magnitude;
			// Divides by horizontal length, so the vertical part of worldDir is scaled by the same
			// factor.
			worldDir /= sideLength;

			intoWall = new Vector3(worldDir.z, 0, -worldDir.x);			// This vector always goes into the wall for correct profile handedness.
			if (isCornice) {
				worldUp = Vector3.Cross(intoWall, worldDir).normalized;		// Turn this into a ceiling vector, facing into the room.
			}
			// Flattened after the cornice up-vector is found, so that cross product used the true
			// slope.
			worldDir.y = 0.0f;

			if (reversed) {				// Reverse handedness of output
				Utils.Swap(ref sideStart, ref sideEnd);
				worldDir = -worldDir;
			}
			// In the parametric frame the wall runs along +x, so along-wall distances are just x
			// coordinates.
			float leftDist = Vector3.Dot(sideStart, alongWall);
			float rightDist = Vector3.Dot(sideEnd, alongWall);
			float segStartDist = leftDist;
			Vector3 segStart = sideStart;
			Vector3 origin = Vector3.zero;
			// origin keeps sideStart's into-wall part, height and z, so origin + d * alongWall
			// lies on the face at wall distance d.
			origin += Vector3.Dot(sideStart - origin, intoWall) * intoWall;
			origin.z = sideStart.z;
			origin.y = sideStart.y;
			bool firstSegment = true;
			// Runs one more time than there are openings; the final pass closes the segment to the
			// side's end.
			for (int openingIdx = 0; openingIdx <= sideWall.openings.Count; openingIdx++) {
				Opening opening = null;
				bool replaceSkirt = false;
				bool wantArchitrave = false;
				float segEndDist;
				Vector3 segEnd;
				if (openingIdx >= sideWall.openings.Count) {
					segEndDist = rightDist;
					segEnd = sideEnd;
					nextDir = finalNextDir;
				} else {
					opening = sideWall.openings[openingIdx];
					// Openings starting before this side's left edge belong to another part of the
					// wall.
					if (opening.startDist < leftDist - 0.001f) continue;

					archProfile = Skirting.GetProfile(opening.arch[sideIndex]);
					sillProfile = Skirting.GetProfile(opening.sill[sideIndex]);
					if (replaceApronWithArch) {
						apronProfile = archProfile;
					} else {
						apronProfile = Skirting.GetProfile(opening.apron[sideIndex]);
					}
					// An apron with the same profile as the sill would repeat it, so it is
					// dropped.
					if (sillProfile == apronProfile) {
						apronProfile = null;
					}
					archProfileDepth = Utils.GetProfileDepth(archProfile);
					archProfileHeight = Utils.GetProfileHeight(archProfile);
					sillProfileHeight = Utils.GetProfileHeight(sillProfile);
					bool hasSill = false;
					if (sillProfile != null || (!replaceApronWithArch && apronProfile != null && !Skirting.Same(opening.apron[sideIndex], opening.arch[sideIndex]))) {
						hasSill = true;
					}
					string architraveName;
					if (opening.door != null) {
						architraveName = "DoorArch";
					} else if (opening.window != null) {
						architraveName = "WinArch";
					} else {
						architraveName = "OpArch";
					}
					// BreakSkirting decides whether the board stops at this opening, given the
					// board and architrave heights.
					replaceSkirt = opening.BreakSkirting(profileHeight, archProfileHeight, isCornice);
					segEndDist = opening.startDist;
					wantArchitrave = opening.WantArchitrave(sideIndex);
					nextDir = alongWall;
					// Openings outside the side get no architrave. Otherwise a broken board ends
					// one architrave width short; with no architrave beside it, the board end is
					// capped, facing out of the wall.
					if (opening.startDist > rightDist - 0.001f || opening.endDist < leftDist + 0.001f) {
						wantArchitrave = false;
					} else if (!isCornice && wantArchitrave && replaceSkirt) {
						segEndDist -= archProfileHeight;
					} else if (replaceSkirt) {
						capEnd = true;
						segEndDist -= archProfileHeight;
						nextDir = -intoWall;
					}
					if (!isCornice) {
						List<PolyMesh> archMeshes = new List<PolyMesh>();
						List<PolyMesh> sillMeshes = new List<PolyMesh>();
						List<PolyMesh> apronMeshes = new List<PolyMesh>();
						List<PolyMesh> apronTarget;
						if (replaceApronWithArch) {
							apronTarget = archMeshes;
						} else {
							apronTarget = apronMeshes;
						}
						if (opening.arch[sideIndex] != null) {
							opening.arch[sideIndex].GetSkirtingObjects.Clear();
						}
						if (opening.sill[sideIndex] != null && opening.sill[sideIndex].GetSkirtingObjects != null) {
							opening.sill[sideIndex].GetSkirtingObjects.Clear();
						}
						if (opening.apron[sideIndex] != null && opening.apron[sideIndex].GetSkirtingObjects != null) {
							opening.apron[sideIndex].GetSkirtingObjects.Clear();
						}
						// Three limit points with outward directions: the side's left end, right
						// end, and the top of the wall at internal height.
						archCapPoints[0] = origin + leftDist * alongWall;
						archCapDirs[0] = -alongWall;
						archCapPoints[1] = origin + rightDist * alongWall;
						archCapDirs[1] = alongWall;
						archCapPoints[2] = segStart + sideWall.internalHeight * worldUp;
						archCapDirs[2] = worldUp;
						// Architrave legs turn down at the bottom for doors, floor-level openings
						// or openings with a sill, and run along the wall otherwise.
						bool outputApronEnds = opening.window == null || opening.bottom <= 0f || hasSill;
						// Shifts the trim by the opening's height offset relative to the board
						// origin. The bottom moves only when above 1mm. Example: offset 0.1 at
						// origin 0 raises a top of 2.0 to 2.1, while a floor-level bottom stays at
						// 0.
						float deltaAll = opening.GetHeightOffset() - origin.y;
						float archTop = opening.top + deltaAll;
						float archBottom = opening.bottom;
						if (archBottom > 0.001f) {
							archBottom += deltaAll;
						}
						Vector3 localStart = origin + opening.startDist * alongWall;
						Vector3 localEnd = localStart + archTop * worldUp;
						localStart += archBottom * worldUp;
						// Left leg, built from top to bottom.
						Utils.CreateSkirtingBoard(archMeshes, "", ReadIFC.GeometryType.ARCHITRAVE, archProfile, localEnd, localStart, -alongWall, outputApronEnds ? -worldUp : alongWall, -alongWall, intoWall, flipProfile, true, opening.arch[sideIndex], 0.0f, archCapPoints, archCapDirs);
						localEnd = origin + opening.endDist * alongWall;
						localStart = localEnd + archTop * worldUp;
						localEnd += archBottom * worldUp;
						// Right leg, built from bottom to top.
						Utils.CreateSkirtingBoard(archMeshes, "", ReadIFC.GeometryType.ARCHITRAVE, archProfile, localEnd, localStart, outputApronEnds ? worldUp : alongWall, -alongWall, alongWall, intoWall, flipProfile, true, opening.arch[sideIndex], 0.0f, archCapPoints, archCapDirs);
						localEnd = origin + opening.endDist * alongWall + archTop * worldUp;
						localStart = origin + opening.startDist * alongWall + archTop * worldUp;
						// Head across the top between the two legs.
						Utils.CreateSkirtingBoard(archMeshes, "", ReadIFC.GeometryType.ARCHITRAVE, archProfile, localEnd, localStart, worldUp, -worldUp, worldUp, intoWall, flipProfile, true, opening.arch[sideIndex], 0.0f, archCapPoints, archCapDirs);
						// An opening with neither door nor window, which may get an apron under
						// it.
						bool isOpenedOpening = opening.window == null && opening.door == null;
						if ((opening.window != null || isOpenedOpening) && archBottom > 0f) {
							hasSill = opening.window != null || isOpenedOpening;
							Vector3 sillStart = origin + opening.startDist * alongWall;
							sillStart += archBottom * worldUp;
							Vector3 sillEnd = origin + opening.endDist * alongWall;
							sillEnd += archBottom * worldUp;
							if (hasSill) {
								// The sill reaches past each leg by the architrave width; only
								// windows get the sill board itself.
								sillStart -= archProfileHeight * alongWall;
								sillEnd += archProfileHeight * alongWall;
								if (!isOpenedOpening) {
									Utils.CreateSkirtingWithTurnedEnds(sillMeshes, "", ReadIFC.GeometryType.ARCHITRAVE, sillProfile, sillStart, sillEnd, -worldUp, intoWall, !flipProfile, !hasSill, opening.sill[sideIndex], archCapPoints, archCapDirs);
								}
								if (apronProfile != null) {
									if (isOpenedOpening) {		// e.g. suitable for a fireplace, which is the only time we'd like to see the apron
										sillProfileHeight = 0;
									}
									// The apron is set in by the architrave depth and lowered by
									// the sill height, which is 0 for plain openings.
									sillStart += archProfileDepth * alongWall;
									sillEnd -= archProfileDepth * alongWall;
									sillStart -= sillProfileHeight * worldUp;
									sillEnd -= sillProfileHeight * worldUp;
									Utils.CreateSkirtingWithTurnedEnds(apronTarget, "", ReadIFC.GeometryType.ARCHITRAVE, apronProfile, sillStart, sillEnd, -worldUp, intoWall, !flipProfile, !hasSill, opening.apron[sideIndex], archCapPoints, archCapDirs);
								}
							} else {
								Utils.CreateSkirtingBoard(apronTarget, "", ReadIFC.GeometryType.ARCHITRAVE, apronProfile, sillStart, sillEnd, -worldUp, worldUp, -worldUp, intoWall, flipProfile, !hasSill, opening.apron[sideIndex], 0.0f, archCapPoints, archCapDirs);
							}
						}

						PrepareSkirtingMeshes(archMeshes, 0, sideStart, sideEnd, origin, worldDir, startSideDir, endSideDir, origNextDir, origPrevDir, numSubdivs, false, false);
						PrepareSkirtingMeshes(sillMeshes, 0, sideStart, sideEnd, origin, worldDir, startSideDir, endSideDir, origNextDir, origPrevDir, numSubdivs, false, false);
						PrepareSkirtingMeshes(apronMeshes, 0, sideStart, sideEnd, origin, worldDir, startSideDir, endSideDir, origNextDir, origPrevDir, numSubdivs, false, false);
						FinaliseSkirtingMesh(PolyMesh.MergeMeshes(archMeshes), architraveName, ReadIFC.GeometryType.ARCHITRAVE, opening.arch[sideIndex]);
						FinaliseSkirtingMesh(PolyMesh.MergeMeshes(sillMeshes), "Sill", ReadIFC.GeometryType.ARCHITRAVE, opening.sill[sideIndex]);
						FinaliseSkirtingMesh(PolyMesh.MergeMeshes(apronMeshes), "Apron", ReadIFC.GeometryType.ARCHITRAVE, opening.apron[sideIndex]);
					}
					// An opening that does not break the board adds trim only; the current segment
					// carries on past it.
					if (!replaceSkirt) continue;
					if (segEndDist > rightDist) {
						segEndDist = rightDist;
					}
					segEnd = origin + segEndDist * alongWall;
					if (isCornice) {
						segEnd.y = side.GetHeightAtWallDist(segEndDist);
					}
				}
				if (segStartDist < segEndDist - 0.001f || side.isCap) {	// Ensure zero length segments are not created.
					// A jump in ceiling height between this and the previous side larger than the
					// profile caps the board end instead of mitring it; a reversed side's start
					// corner is in nextDir.
					if (firstSegment && Mathf.Abs(prevSide.endCeilingHeight - side.startCeilingHeight) > profileHeight) {
						if (reversed) {
							nextDir = Utils.CapSkirtingAndShorten;
						} else {
							prevDir = Utils.CapSkirtingAndShorten;
						}
					}
					if (openingIdx == sideWall.openings.Count && Mathf.Abs(nextSide.startCeilingHeight - side.endCeilingHeight) > profileHeight) {
						if (reversed) {
							prevDir = Utils.CapSkirtingAndShorten;
						} else {
							nextDir = Utils.CapSkirtingAndShorten;
						}
					}
					if (capStart) {
						prevDir = Utils.CapSkirtingAndShorten;
					}
					if (capEnd) {
						nextDir = Utils.CapSkirtingAndShorten;
					}
					startSubSegmentIdx = isoMeshes.Count;
					Utils.CreateSkirtingBoard(isoMeshes, "", skirtingType, profile, segStart, segEnd, prevDir, nextDir, worldUp, intoWall, flipProfile, false, skirting, 0.0f, null, null);
					// Only the side's first segment start and last segment end are trimmed at the
					// corners.
					PrepareSkirtingMeshes(isoMeshes, startSubSegmentIdx, sideStart, sideEnd, origin, worldDir, startSideDir, endSideDir, origNextDir, origPrevDir, numSubdivs, openingIdx == 0, openingIdx == sideWall.openings.Count);
					capStart = false;
					capEnd = false;
				}
				firstSegment = false;
				
				// After the last opening, or one starting beyond this side, the side is finished.
				if (opening == null || opening.startDist >= rightDist) {
					break;
				}
				// The next segment starts one architrave width after the opening; beside an
				// architrave it butts square, otherwise it is capped into the wall.
				segStartDist = opening.endDist;
				if (!isCornice && wantArchitrave && replaceSkirt) {
					segStartDist += archProfileHeight;
					prevDir = alongWall;
				} else {
					capStart = true;
					segStartDist += archProfileHeight;
					prevDir = intoWall;
				}
				segStart = origin + segStartDist * alongWall;
				if (isCornice) {
					segStart.y = side.GetHeightAtWallDist(segStartDist);
				}
			}
		}
		// All board segments from every side processed here are merged into one mesh under this
		// face's skirting.
		FinaliseSkirtingMesh(PolyMesh.MergeMeshes(isoMeshes), skirtingName, skirtingType, skirting);
		MaterialReference matRef = skirting.GetMaterialRef();
		if (matRef != null) {
			skirting.SetMaterial(matRef);
		}
	}
	public void NeedSkirting(bool isCornice = false) {
		// Both moulding kinds share one queue entry; the face is queued only when neither flag is
		// already set.
		if (((int)flags & ((int)WallVecFlags.NeedSkirting | (int)WallVecFlags.NeedCornice)) == 0) {
			pendingSkirtUpdates.Add(this);
		}
		if (isCornice) {
			SetBit(WallVecFlags.NeedCornice);
		} else {
			SetBit(WallVecFlags.NeedSkirting);
		}
	}
	/// <summary>
	/// Rebuilds whichever moulding kinds are flagged, clearing each flag first. Afterwards objects
	/// snapped to this face that do not ignore mouldings are asked to re-snap.
	/// </summary>
	public void UpdateSkirting() {
		bool hasSkirting = false;
		Utils.LogUpdate(" Update "+(HasBit(WallVecFlags.NeedSkirting) ? "skirting, " : "")+(HasBit(WallVecFlags.NeedCornice) ? "cornice, " : "")+description);
		if (HasBit(WallVecFlags.NeedSkirting)) {
			ClearBit(WallVecFlags.NeedSkirting);
			CreateSkirtingBoards();
			hasSkirting = true;
		}
		if (HasBit(WallVecFlags.NeedCornice)) {
			ClearBit(WallVecFlags.NeedCornice);
			CreateSkirtingBoards(isCornice: true);
			hasSkirting = true;
		}
		if (hasSkirting) {
			// Refresh any objects that have been snapped to this side
			ObjectInfo oi = GetStorey().firstObject;
			while (oi != null) {
				if (!oi.ignoreMouldings && oi.snappedWall != null &&  oi.snappedWall.GetWallVec() == this) {
					oi.NeedSnapUpdate();
				}
				oi = oi.nextInStorey;
			}
		}
	}
	/// <summary>
	/// Runs UpdateSkirting for every queued face whose wall is still valid, then empties the queue.
	/// </summary>
	public static void UpdateAllSkirting() {
		if (pendingSkirtUpdates.Count == 0) {
			return;
		}
		try {
			Utils.LogUpdateOverview("UpdateAllSkirting: "+pendingSkirtUpdates.Count+" WallVecs");
			for (int i = 0; i < pendingSkirtUpdates.Count; i++) {
				WallVec wallVec = pendingSkirtUpdates[i];
				if (wallVec == null || !Wall.IsValid(wallVec.wall)) continue;
				wallVec.UpdateSkirting();
			}
		} catch (System.Exception e) {
			Utils.LogError("WallVec.UpdateAllSkirting: "+e);
			for (int i = 0; i < pendingSkirtUpdates.Count; i++) {
				WallVec wallVec = pendingSkirtUpdates[i];
				if (wallVec == null || !Wall.IsValid(wallVec.wall)) continue;
				wallVec.ClearBit(WallVecFlags.NeedSkirting);
			}
		}
		pendingSkirtUpdates.Clear();
	}
	/// <summary>
	/// True when this face and the next can become one wall. Both must be distinct walls meeting at
	/// this end joint (with only two faces there unless told otherwise), both straight and parallel
	/// or both curved with the same centre and radius. They also need equal thickness and matching
	/// alignment, the same height at the joint and the same height slope.
	/// </summary>
	public bool ShouldMerge(WallVec wallVec2 = null, bool checkOnlyTwoWalls = true) {
		if (wallVec2 == null) {
			wallVec2 = nextInRoom;
		}
		if (wallVec2 == this || wallVec2 == otherWay) {
			return false;
		}
		WallJoint joint = endJoint;
		// A neighbour not starting at this face's end joint means the links are not set up; this
		// is logged and treated as no merge.
		if (joint == null || joint != wallVec2.startJoint) {
			Utils.LogError("ConsiderMerging: WallVec not set up: "+Name()+", being deleted: "+wall.isBeingDeleted.ToString());
			return false;
		}
		if (checkOnlyTwoWalls && joint.GetNumWallVecs() != 2) {
			return false;
		}
		if (IsCurved() != wallVec2.IsCurved()) {
			return false;
		}
		Wall wall2 = wallVec2.wall;
		if (IsCurved()) {
			if (!Utils.AlmostEqual(arcCentre, wallVec2.arcCentre)) {
				return false;
			}
			if (!Utils.AlmostEqual(radius, wallVec2.radius)) {
				return false;
			}
		} else {
			if (!Utils.AlmostParallel(dir, wallVec2.dir)) {
				return false;
			}
		}
		if (!Utils.AlmostEqual(wall.thickness, wall2.thickness)) {
			return false;
		}
		// The sibling's offset, negated, must equal the neighbour's, so the face lines continue
		// without a step.
		if (!Utils.AlmostEqual(-otherWay.alignmentOffset, wallVec2.alignmentOffset)) {	// Allows for different centres on each side.
			return false;
		}
		// Heights - existence of openings would be enough to stop it, anyway
		float startHeight = GetHeight(WhichEnd.End);
		float endHeight = wallVec2.GetHeight(WhichEnd.Start);
		if (!Utils.AlmostEqual(startHeight, endHeight)) {
			return false;
		}
		float startHeight2 = GetHeight(WhichEnd.Start);
		float endHeight2 = wallVec2.GetHeight(WhichEnd.End);
		// Height change per unit length on each wall. Example: 2.4 to 2.6 over 4 and 2.6 to 2.8
		// over 4 both give 0.05, so the slope continues.
		float heightPerLength = (startHeight - startHeight2) / Length();
		float heightPerLength2 = (endHeight2 - endHeight) / wallVec2.Length();
		if (!Utils.AlmostEqual(heightPerLength, heightPerLength2)) {
			return false;
		}
		return true;
	}
	/// <summary>
	/// Absorbs the next wall into this one. After the checks, rooms are pointed away from faces
	/// that will vanish, and the sibling is reattached at the neighbour's far joint. Then openings,
	/// child objects, snapped objects, the end height and materials are moved across, and the
	/// neighbour wall is deleted. force skips ShouldMerge, for use during drags.
	/// </summary>
	public bool ConsiderMerging(WallVec wallVec2 = null, bool checkOnlyTwoWalls = true, bool force = false, bool unlockThisSideIfAligned = true, bool unlockOtherSideIfAligned = false) {
		if (wallVec2 == null) {
			wallVec2 = nextInRoom;
		}
		if (!force && !ShouldMerge(wallVec2, checkOnlyTwoWalls)) {
			return false;
		}

		Wall wall2 = wallVec2.wall;
		if (UndoAction.isOpen) {
			if (!wall.HasBit(BaseFlags.AddedToUndo)) {
				UndoAction.Log("Merge wall A: "+wall.description);
				UndoAction.Add(UndoType.MergeWalls, wall.gameObject);
			}
			if (!wall2.HasBit(BaseFlags.AddedToUndo)) {
				UndoAction.Log("Merge wall B: "+wall2.description);
				UndoAction.Add(UndoType.MergeWalls, wall2.gameObject);
			}
		}
		if (unlockThisSideIfAligned && !MatchesLockedLength()) {
			UnlockLength();
		}
		if (unlockOtherSideIfAligned && !otherWay.MatchesLockedLength()) {
			otherWay.UnlockLength();
		}
		if (IsCurved()) {
			// The curve is held by radius while the end moves and is switched back to ArcHeight
			// after the merge.
			curveMethod = DefineCurveUsing.Radius;
		}
		// Rooms whose first face is one of the four faces involved are repointed to a neighbour
		// outside the merge, so they keep a valid entry point.
		if (room != null && room.firstWallVec == this && this.prevInRoom != null) {
			room.firstWallVec = prevInRoom;
			room.firstSide = prevInRoom.wallSide;
		}
		ArchRoom tmpRoom = wallVec2.room;
		WallVec tmpWallVec;
		if (tmpRoom != null && tmpRoom.firstWallVec == wallVec2) {
			tmpWallVec = wallVec2.nextInRoom;
			if (tmpWallVec != null) {
				tmpRoom.firstWallVec = tmpWallVec;
				tmpRoom.firstSide = tmpWallVec.wallSide;
			}
		}
		tmpRoom = otherWay.room;
		if (tmpRoom != null && tmpRoom.firstWallVec == otherWay) {
			tmpWallVec = otherWay.nextInRoom;
			if (tmpWallVec != null) {
				tmpRoom.firstWallVec = tmpWallVec;
				tmpRoom.firstSide = tmpWallVec.wallSide;
			}
		}
		tmpRoom = wallVec2.otherWay.room;
		if (tmpRoom != null && tmpRoom.firstWallVec == wallVec2.otherWay) {
			tmpWallVec = wallVec2.otherWay.prevInRoom;
			if (tmpWallVec != null) {
				tmpRoom.firstWallVec = tmpWallVec;
				tmpRoom.firstSide = tmpWallVec.wallSide;
			}
		}

		// Read before the joints change; when forced with mismatched thickness or alignment, it is
		// replaced by the measured perpendicular gap between this offset end and the neighbour's
		// end.
		float alignmentOffset1 = wallVec2.otherWay.alignmentOffset;							// Calculate this before joint removal.
		if (force) {																		// e.g. under a drag, before it's final
			if (!Utils.AlmostEqual(wall.thickness, wall2.thickness) ||
				!Utils.AlmostEqual(-otherWay.alignmentOffset, wallVec2.alignmentOffset)) {
				Vector3 normal = otherWay.GetNormalUncurved3D();
				float poissonOffset = Vector3.Dot(this.offsetEndPt - wallVec2.endPt, normal);
				alignmentOffset1 = poissonOffset;
			}
		}
		// On side 1, merging extends the wall at its parametric start, so existing openings are
		// shifted by the preceding wall's arc length.
		float arcLength1 = 0.0f;
		if (sideIndex != 0) {
			if (wall.wallVecs[0].prevInRoom != null) {
				arcLength1 = wall.wallVecs[0].prevInRoom.ArcLength();
			} else if (wall.firstSide != null && wall.firstSide.prevInRoom != null) {
				arcLength1 = wall.firstSide.prevInRoom.ArcLength();
			}
			for (int i = 0; i < wall.openings.Count; i++) {
				Opening opening = wall.openings[i];
				opening.startDist += arcLength1;
				opening.endDist += arcLength1;
			}
		}
		// Detaches both faces at the shared joint, then attaches the sibling to the neighbour's
		// far joint, so this wall spans both.
		wallVec2.RemoveFromJoint();
		otherWay.RemoveFromJoint();
		otherWay.alignmentOffset = alignmentOffset1;
		wallVec2.endJoint.AddWall(otherWay);
		// The neighbour sibling's locked length is kept, and spans are re-marked for both faces.
		otherWay.SetLockLength(wallVec2.otherWay.lockedSideLength);
		otherWay.SetEndOfSpan();
		SetEndOfSpan();

		ConnectionChanged();
		CopyMaterialFrom(MaterialIndex.EndCap, wallVec2, MaterialIndex.Default);
		otherWay.CopyMaterialFrom(MaterialIndex.StartCap, wallVec2.otherWay, MaterialIndex.Default);
		wall.UpdateTransform();
		Vector3 wOpeningDist1, wOpeningDist2;
		// Openings are moved across from the end of the list back, their distances recomputed from
		// world end points.
		for (int i = wall2.openings.Count - 1; i >= 0; i--) {
			Opening opening = wall2.openings[i];
			opening.GetWorldEndPoints(out wOpeningDist1, out wOpeningDist2);
			wall2.openings.Remove(opening);
			opening.startDist = wall.GetDistanceFromWorldPt(wOpeningDist1);
			opening.endDist = wall.GetDistanceFromWorldPt(wOpeningDist2);
			wall.AddOpening(opening);
		}
		
		for (int i = 0; i < 2; i++) {
			WallSide outerSide, mergeSide;
			if (i == 0) {
				outerSide = wallSide;
				mergeSide = wallVec2.wallSide;
			} else {
				outerSide = otherWay.wallSide;
				mergeSide = wallVec2.otherWay.wallSide;
			}
			if (outerSide == null || mergeSide == null) {
				continue;
			}
			ObjectInfo object2;
			// Child objects on the absorbed wall's sides are picked up and put down onto the
			// matching surviving side.
			for (int i2 = mergeSide.transform.childCount - 1; i2 >= 0; i2--) {
				object2 = mergeSide.transform.GetChild(i2).GetComponent<ObjectInfo>();
				if (object2 != null) {
					object2.PickUp(false, true, false, true);
					object2.PutDown(outerSide.gameObject, true, true, false);
				}
			}
		}

		// Objects snapped to the absorbed wall are re-snapped to the matching face of this wall;
		// snaps to other sides are left as they are.
		for (ObjectInfo obj = GetStorey().firstObject; obj != null; obj = obj.nextInStorey) {
			int whichWallGettingMergedTo = -1;
			WallSide[] wallSides = new WallSide[3];
			wallSides[0] = obj.snappedWall;
			wallSides[1] = obj.snappedWall2;
			wallSides[2] = obj.snappedWall3;
			if (obj.snappedWall != null && obj.snappedWall.wall == wall2) {
				whichWallGettingMergedTo = 0;
			}
			if (obj.snappedWall2 != null && obj.snappedWall2.wall == wall2) {
				whichWallGettingMergedTo = 1;
			}
			if (obj.snappedWall3 != null && obj.snappedWall3.wall == wall2) {
				whichWallGettingMergedTo = 2;
			}
			if (whichWallGettingMergedTo >= 0) {
				WallSide snappedSide = wallSides[whichWallGettingMergedTo];
				if (snappedSide == wallVec2.wallSide) {
					snappedSide = wallSide;
				} else if (snappedSide == wallVec2.otherWay.wallSide) {
					snappedSide = otherWay.wallSide;
				} else continue;
				wallSides[whichWallGettingMergedTo] = snappedSide;
				obj.SnapToWall(wallSides[0], wallSides[1], wallSides[2]);
			}
		}

		// The far end takes the absorbed wall's height before it is deleted; empty joints are
		// kept.
		SetHeight(WhichEnd.End, wallVec2.GetHeight(WhichEnd.End), false, false);
		Wall.DeleteWall(wall2, false /*deleteEmptyJoints*/);
		if (IsCurved()) {
			curveMethod = DefineCurveUsing.ArcHeight;
		}
		wall.NeedUpdate();
		return true;
	}
	/// <summary>
	/// Tries a merge first. Otherwise an aligned neighbour on either face has its lock cleared
	/// together with this one, and any face whose length no longer matches its lock is set back to
	/// the locked length.
	/// </summary>
	public void ConsiderMergingOrFixLocks(bool unlockThisSideIfAligned = true, bool unlockOtherSideIfAligned = false) {
		// Exit early if anything can be merged.
		if (ConsiderMerging(null, true, false, unlockThisSideIfAligned, unlockOtherSideIfAligned)) {
			return;
		}

		// Couldn't merge this wall to neighbours.
		// Check if aligning neighbours fixes the problem.
		WallVec neighVec = nextInRoom;
		if (unlockThisSideIfAligned && IsAligned(neighVec)) {
			UnlockLength();
			neighVec.UnlockLength();
		}
		WallVec neighVec2 = this.otherWay.prevInRoom;
		if (unlockOtherSideIfAligned && neighVec2.IsAligned(this.otherWay)) {
			this.otherWay.UnlockLength();
			neighVec2.UnlockLength();
		}
		// If a side length no longer matches its lock, reset the length to the locked length.
		if (unlockThisSideIfAligned) {
			// Wall sides are brought up to date first, so lengths are measured from current
			// geometry.
			Wall.UpdateAllFromWallVecs();
			if (!MatchesLockedLength()) {
				SetSideLength(GetLockedLength(), WhichEnd.End, DefaultSetLengthOptions);
			}
			if (!neighVec.MatchesLockedLength()) {
				neighVec.SetSideLength(neighVec.GetLockedLength(), WhichEnd.Start, DefaultSetLengthOptions);
			}
		}
		if (unlockOtherSideIfAligned) {
			Wall.UpdateAllFromWallVecs();
			if (!this.otherWay.MatchesLockedLength()) {
				this.otherWay.SetSideLength(this.otherWay.GetLockedLength(), WhichEnd.Start, DefaultSetLengthOptions);
			}
			if (!neighVec2.MatchesLockedLength()) {
				neighVec2.SetSideLength(neighVec2.GetLockedLength(), WhichEnd.End, DefaultSetLengthOptions);
			}
		}
	}
	/// <summary>
	/// Finds the face at the joint that is parallel to this one and turns it to run the same way.
	/// Distances along this face's normal are then measured between newPt's two faces or centre and
	/// that face's two faces or centre. Example: thickness 0.2 with both at projection 1.0 gives
	/// zero for all three.
	/// </summary>
	public WallVec GetAlignmentDistances(Vector3 newPt, WallJoint joint, out float distToSide0, out float distToSide1, out float distToCentre) {
		distToSide0 = 0.0f;
		distToSide1 = 0.0f;
		distToCentre = 0.0f;
		WallVec paraVec = joint.FindParallelWallVec(dir, this);
		if (paraVec != null) {
			WhichEnd otherEnd = WhichEnd.Start;
			if (Vector3.Dot(paraVec.dir, dir) < 0.0f) {
				paraVec = paraVec.otherWay;
				otherEnd = WhichEnd.End;
			}
			Vector3 normal = GetNormalUncurved3D();
			float centrePos0 = Vector3.Dot(newPt + (wall.thickness / 2.0f) * normal, normal);
			float otherCentre0 = Vector3.Dot(joint.pt + paraVec.GetSideOffset(otherEnd, 0) * normal, normal);
			distToSide0 = centrePos0 - otherCentre0;
			float centrePos1 = Vector3.Dot(newPt - (wall.thickness / 2.0f) * normal, normal);
			float otherCentre1 = Vector3.Dot(joint.pt + paraVec.GetSideOffset(otherEnd, 1) * normal, normal);
			distToSide1 = centrePos1 - otherCentre1;
			distToCentre = (centrePos0 + centrePos1) / 2.0f - (otherCentre0 + otherCentre1) / 2.0f;
		}
		return paraVec;
	}
	/// <summary>
	/// With a parallel face at the joint, snaps when the two walls' face bands overlap within
	/// snapDist. Otherwise snaps when the joint is within snapDist along the travel, and narrows
	/// snapDist to that gap (at least 1mm) so later candidates must be closer.
	/// </summary>
	public WallJoint SnapToJoint(Vector3 newPt, WallJoint joint, Vector3 travelDir, out float dot, float newDot, ref float snapDist) {
		WallJoint returnJoint = null;
		dot = Vector3.Dot(joint.pt, travelDir);
		float distToSide0, distToSide1, distToCentre;
		if (GetAlignmentDistances(newPt, joint, out distToSide0, out distToSide1, out distToCentre) != null) {
			if (distToSide0 <= snapDist && distToSide1 >= -snapDist ||
				distToSide0 >= -snapDist && distToSide1 <= snapDist) {
				returnJoint = joint;
			}
		} else if (Utils.AlmostEqual(dot, newDot, snapDist)) {
			snapDist = Mathf.Abs(newDot - dot);
			if (snapDist < 0.001f) snapDist = 0.001f;
			returnJoint = joint;
		}
		return returnJoint;
	}
	/// <summary>
	/// Makes a T-junction by meeting this face's line through pt with the target face's offset line
	/// and splitting the target there. If no split happens, this face joins the nearer end joint
	/// instead. After a split, the new joint holds three walls and the new faces take this wall's
	/// interior rooms.
	/// </summary>
	public Wall TeeToOtherWall(out Vector3 isectPt, WallVec wallVec, Vector3 pt) {
		Wall wall2;
		if (!Utils.IsectRaysXZ(out isectPt, wallVec.offsetStartPt, wallVec.dir, pt, dir)) {
			Utils.LogError("TeeToOtherWall: Couldn't split, no intersection");
			Utils.LogError(" at "+pt.ToString("f3")+", dir "+dir.ToString("f3"));
			Utils.LogError(" "+description);
			Utils.LogError(" "+wallVec.description);
			isectPt = pt;
			return null;
		}
		pt = isectPt;
		SketchLog(" Truncate to wallVec "+wallVec.Name()+", split at "+pt.ToString("f2"));
		bool deleteEmptyJoints = false;
		bool joinAux1 = false, joinAux2 = false;
		// The split's auxiliary join flags are chosen by which side of the target wall this face's
		// end lies on.
		if (wallVec.wall.WhichSideIsPointOn(endPt, wallVec.startPt) == 0) {
			joinAux1 = true;
		} else {
			joinAux2 = true;
		}
		wall2 = wallVec.wall.Split(pt, deleteEmptyJoints, joinAux1, joinAux2);
		if (wall2 == null) {			// No split performed: We're at the end of the wall.
			WallJoint newJoint = wallVec.startJoint;
			WallJoint joint2 = wallVec.endJoint;
			// Picks whichever end joint of the target is nearer the meeting point.
			if ((joint2.pt - pt).sqrMagnitude < (newJoint.pt - pt).sqrMagnitude) {
				newJoint = joint2;
			}
			float foldBackDist = Vector3.Dot(newJoint.pt - pt, dir);
			SketchLog(" Failed to split "+wallVec.Name()+", snapping to joint "+newJoint.index+" instead, dist "+foldBackDist);
			// Reports when the nearest end is more than 0.1 from the meeting point along this
			// face's direction.
			if (!Utils.AlmostZero(foldBackDist, 0.1f)) {
				Utils.LogError("TeeToOtherWall: Couldn't split "+wallVec.Name()+" at "+pt+", but nearest end is "+foldBackDist+" away");
			}
			isectPt = newJoint.pt;
			RemoveFromJoint();
			newJoint.AddWall(this);
			SketchLog("*Added to joint TeeA: "+Name());
			return null;
		} else {
			if (startJoint == null) {
				WallJoint newJoint = new WallJoint(pt, GetStorey());
				newJoint.AddWall(this);
				SketchLog("*Added to joint TeeB: "+Name());
			} else {
				startJoint.SetPt(pt);
			}
			SketchLog(" this "+Name());
			SketchLog("  wallVec "+wallVec.wall.wallVecs[1].Name());
			SketchLog("  wallVec2 "+wall2.wallVecs[0].Name());
			// Make the new junction joint at the 'wall' in front of the joint.
			startJoint.AddWall(wallVec.wall.wallVecs[1]);
			startJoint.AddWall(wall2.wallVecs[0]);
			wallVec.curveMethod = DefineCurveUsing.ArcHeight;
			wall2.wallVecs[0].curveMethod = DefineCurveUsing.ArcHeight;
			// Set the rooms on the new WallVecs to the room that the incoming new wall lies in.
			WallVec wallVec1 = wallVec.wall.wallVecs[0];	// These two are the wallVecs we want to update the rooms on.
			WallVec wallVec2 = wall2.wallVecs[0];
			// Chooses which pair of new faces lies on this face's side according to whether the
			// two walls point the same way.
			if (Utils.DotNorm(dir, wallVec1.dir) > 0) {		// If we're connecting to the front or the back.
				wallVec1 = wall2.wallVecs[1];
				wallVec2 = wallVec.wall.wallVecs[1];
			}
			if (room != null && room.isInterior) {
				wallVec1.room = room;
			}
			if (otherWay.room != null && otherWay.room.isInterior) {
				wallVec2.room = otherWay.room;
			}
		}
		return wall2;
	}
	/// <summary>
	/// Called when a dragged wall reaches the end of its room to slide along. If a face further
	/// along ends more than 0.1 beyond the target, that face is returned so dragging continues.
	/// Otherwise this wall is deleted, after deleting the neighbour or teeing it to the wall hit
	/// when only two walls meet at the end joint. Returns null when this wall was deleted.
	/// </summary>
	WallVec CheckIfRanOutOfSpace(Vector3 newPt, Vector3 oldPt, WallVec slideAlongVec, bool towardsNext, Vector3 travelDir) {
		WallVec neighVec = towardsNext ? otherWay.prevInRoom : nextInRoom.otherWay;
		if (neighVec.startJoint == null) {				// NeighVec is a dead WallVec (2D maps only) so delete this wall.
			Wall.DeleteWall(wall);
			return null;
		}
		Vector3 hitWallDir = neighVec.dir;
		Vector3 hitWallNorm = neighVec.GetNormalUncurved3D();
		// Both directions are turned to face the travel and away from this wall, so the dot
		// products below increase in the direction that counts.
		if (Vector3.Dot(hitWallDir, travelDir) < 0.0f) {
			hitWallDir = -hitWallDir;
		}
		if (Vector3.Dot(hitWallNorm, dir) < 0.0f) {		// Make hitWallNorm point away from this wall
			hitWallNorm = -hitWallNorm;
		}
		float finalDirDot, startDirDot;
		finalDirDot = Vector3.Dot(newPt, hitWallDir);
		startDirDot = Vector3.Dot(oldPt, hitWallDir);
		float finalNormDot = Vector3.Dot(neighVec.offsetStartPt, hitWallNorm);
		int sideToMergeToNeighbour = towardsNext ? 0:1;
		SketchLog("  CheckIfRanOutOfSpace: "+Name());
		SketchLog("   neighVec: "+neighVec.Name());
		SketchLog("   slideAlong "+slideAlongVec.Name());
		SketchLog("   neighDir: "+hitWallDir+", neighNorm "+hitWallNorm+", finalDirDot "+finalDirDot+", startDirDot "+startDirDot+", finalNormDot "+finalNormDot);
		WallVec hitWallVec = slideAlongVec;
		while (hitWallVec != null && hitWallVec != neighVec) {
			SketchLog("   Try hitWall: "+hitWallVec.endPt.ToString("f3")+", "+hitWallVec.ShortName());
			if (Vector3.Dot(hitWallVec.endPt, hitWallDir) > finalDirDot + 0.1f) {
				SketchLog("   Keep dragging other end");
				return hitWallVec;
			}
			// The face hit is the first whose end is level with or beyond the neighbour's face and
			// past the starting point along the travel.
			if (Vector3.Dot(hitWallVec.endPt, hitWallNorm) >= finalNormDot - 0.001f && Vector3.Dot(hitWallVec.endPt, hitWallDir) > startDirDot) {
				break;
			}
			hitWallVec = hitWallVec.NextInRoom(WhichEnd.End, sideToMergeToNeighbour);
		}
		// If this joint will drop below two walls after moveWall is finished.
		if (endJoint.GetNumWallVecs() == 2) {
			if (Vector3.Dot(neighVec.dir, travelDir) < 0.0f) {
				SketchLog("   Delete neighbour "+neighVec.ShortName());
				Wall.DeleteWall(neighVec.wall);									// Delete neighbour wall.
			} else {
				otherWay.RemoveFromJoint();
				SketchLog("   Tee hitWall "+hitWallVec.Name());
				SketchLog("    Across neigh "+neighVec.otherWay.Name());
				SketchLog("    neighVec.startPt "+neighVec.startPt.ToString("f3"));
				SketchLog("    neighVec.offsetStartPt "+neighVec.offsetStartPt.ToString("f3"));
				neighVec.otherWay.TeeToOtherWall(out Vector3 isectPt, hitWallVec, neighVec.offsetStartPt);
				SketchLog("    Tee at pt "+isectPt.ToString("f3"));
			}
		}
		Wall.DeleteWall(wall);												// Delete this wall.
		return null;
	}
	/// <summary>
	/// Drags this face's start joint sideways by the horizontal part of newPt - oldPt. A free end
	/// just moves. A two-wall corner slides along the previous neighbour, removing neighbours it
	/// passes. Other joints detach and slide along nearby walls, snapping to joints, alignments or
	/// a T-junction. Returns the joint's displacement plus any alignment shift, or null if the wall
	/// was deleted.
	/// </summary>
	public Vector3? MoveWall(Vector3 newPt, Vector3 oldPt, ref float snapDist) {
		// Cosine of 80 degrees, about 0.174; faces turning more sharply than this are treated as
		// folding back.
		float checkTurnAngle = Mathf.Cos(Utils.DegToRad(80.0f));

		float oldSnapDist = snapDist;
		Vector3 offsetVec = newPt - oldPt;
		Vector3 isectPt;
		Vector3 alignmentVector = Vector3.zero;
		offsetVec.y = 0.0f;
		// Motion is measured from the offset start point and kept horizontal.
		oldPt = offsetStartPt;
		newPt = oldPt + offsetVec;
		Vector3 normal = GetNormalUncurved3D();
		float oldDot = Vector3.Dot(oldPt, normal);
		float newDot = Vector3.Dot(newPt, normal);
		float jointDot;
		bool slideAlongWalls = false;
		bool addToJoint = false;
		bool didMerge = false;
		bool hasSnappedAngle = false;
		bool hasBreakLoop = false;
		bool useInfoFromPreviousWallVec = false;
		bool tryJointSnap = true;
		WallJoint originalJoint = startJoint;
		WallJoint snapJoint = null;
		WallVec newVec = null;
		WallVec oldVec, wsVec, reportWallVec;
		Vector3 travelDir = normal;
		// When moving against the normal, the dots are negated so a larger newDot always means
		// further along the travel.
		bool towardsNext = (newDot < oldDot);
		int sideToMergeToNeighbour = towardsNext ? 0 : 1;
		if (towardsNext) {
			travelDir = -travelDir;									// WallVec normals point to the left, so this means travel to the right
			oldDot = -oldDot;
			newDot = -newDot;
		}

		Wall.CheckForBadJoints("Pre MoveWall");

		int oldSDist = startJoint.GetNumWallVecs();
		Wall dragWall = null;
		bool destroyDraggedWall = false;
		SketchLog("");
		SketchLog("MoveWall "+Name()+": dir "+dir+", norm "+normal);
		SketchLog(" origOldPt "+offsetStartPt.ToString("f3"));
		SketchLog(" oldPt "+oldPt.ToString("f3")+", newPt"+oldPt.ToString("f3"));
		SketchLog(" oldDot "+oldDot+", newDot "+newDot+", towardsNext "+towardsNext.ToString()+", vec "+offsetVec+", "+oldSDist+" walls, travelDir "+travelDir);
		// One wall or fewer at the joint: nothing constrains the end, so it moves freely.
		if (oldSDist <= 1) {
			newPt = startPt + offsetVec;									// Dead wall.
		} else if (oldSDist == 2 && !IsParallel(nextInJoint)) {		// 2-way corner, but not after folding back over itself
			// At a plain corner the end slides along the previous wall's line, staying
			// perpendicular to both neighbours.
			Utils.IsectRaysXZ(out isectPt, prevInJoint.offsetEndPt, prevInJoint.dir, newPt, dir);	// Move perpendicular to both neighbour walls
			newPt = isectPt;
			useInfoFromPreviousWallVec = true;
			wsVec = (towardsNext) ? nextInJoint : prevInJoint;
			while (true) {
				reportWallVec = wsVec;
				float pSD = snapDist;
				snapJoint = SnapToJoint(newPt, wsVec.endJoint, travelDir, out jointDot, newDot, ref pSD);
				if (snapJoint != null) {
					if (dragWall != null) {
						Wall.DeleteWall(dragWall, false);
					}
					dragWall = reportWallVec.wall;
					destroyDraggedWall = true;
					SketchLog(" SnapJoint: Delete neighbour wall "+reportWallVec.Name());
					newVec = wsVec;
					slideAlongWalls = true;
					tryJointSnap = false;
					useInfoFromPreviousWallVec = false;
					break;
				}
				// Stops once the target is not past this joint or the next wall turns back against
				// the travel.
				if (newDot <= jointDot || Vector3.Dot(wsVec.dir, travelDir) <= 0.0f) {
					break;
				}
				wsVec = wsVec.NextInRoom(WhichEnd.End, sideToMergeToNeighbour);
				newVec = wsVec;
				useInfoFromPreviousWallVec = false;
				// Each neighbour passed is deleted, one step behind, so it stays available for one
				// more test.
				if (dragWall != null) {
					Wall.DeleteWall(dragWall, false);
				}
				dragWall = reportWallVec.wall;
				destroyDraggedWall = true;
				SketchLog(" PassJoint: Delete neighbour wall "+reportWallVec.Name());
				// Reaching a joint with two or more faces, or a parallel face, switches to sliding
				// along walls.
				if (wsVec.startJoint != null && (wsVec.startJoint.GetNumWallVecs() >= 2 || IsParallel(wsVec))) {
					slideAlongWalls = true;
					break;
				}
			}
		} else {
			// Joints of three or more walls: the face leaves its joint and slides from the
			// neighbour in the travel direction.
			newVec = NextInJoint(towardsNext);
			SketchLog("*RemoveFromJoint A: "+Name());
			RemoveFromJoint();
			SketchLog(" ConsiderMerging "+newVec.Name()+", didMerge "+didMerge.ToString());
			slideAlongWalls = true;
			useInfoFromPreviousWallVec = true;
		}

		if (slideAlongWalls && tryJointSnap) {
			if (!didMerge) {
				hasSnappedAngle = true;
			}
			snapJoint = SnapToJoint(newPt, newVec.startJoint, travelDir, out jointDot, newDot, ref snapDist);
			if (snapJoint != null) {
				SketchLog(" slideAlongWalls: snapVec "+newVec.Name()+", dot "+jointDot);
				SketchLog("  snapJoint "+snapJoint.index+" at end");
				slideAlongWalls = false;
			} else if (!didMerge && !destroyDraggedWall && originalJoint.CanMoveSafely(this, out Vector3 intersectionCross, false)) {
				addToJoint = true;
			}
		}
		if (slideAlongWalls) {
			while (true) {
				snapJoint = SnapToJoint(newPt, newVec.endJoint, travelDir, out jointDot, newDot, ref snapDist);
				SketchLog(" slideAlongWalls: snapVec "+newVec.Name()+", dot "+jointDot);
				// Once the slide passes the neighbour's end, rejoining the original joint is
				// dropped and parallel walls there are force-merged.
				if ((snapJoint != null || newDot > jointDot) && addToJoint && newVec != null) {
					addToJoint = false;
					originalJoint = null;
					wsVec = newVec.startJoint.FindParallelWallVec(newVec.dir, newVec, true);
					if (wsVec != null) {
						wsVec = wsVec.otherWay;
						wsVec.ConsiderMerging(newVec, true, true, false, false);
						newVec = wsVec;
					}
				}
				if (snapJoint != null) {
					SketchLog("  snapJoint "+snapJoint.index+" at start");
					wsVec = newVec.NextInRoom(WhichEnd.End, sideToMergeToNeighbour);		// Check other end of newVec
					// A snapped joint whose next wall goes on with the travel ends the slide.
					if (Vector3.Dot(wsVec.dir, travelDir) > checkTurnAngle) {
						break;
					}
					Vector3 cross = Vector3.Cross(wsVec.dir, -newVec.dir);			// See if the angle is reflex
					if (towardsNext) cross = -cross;
					// A non-reflex corner ends the slide; a reflex one means the wall has run out
					// of space.
					if (cross.y >= -0.001f) {
						break;
					}
					oldVec = newVec;
					newPt = snapJoint.pt;
					newVec = CheckIfRanOutOfSpace(newPt, oldPt, newVec, towardsNext, travelDir);
					if (newVec == null) {
						PostMoveWall(newPt, useInfoFromPreviousWallVec, dragWall, true);
						return null;												// Exit early if wall was deleted in CheckIfRanOutOfSpace().
					}
					wsVec = newVec.NextInRoom(WhichEnd.Start, sideToMergeToNeighbour);
					if (wsVec != oldVec) {
						newVec = wsVec;
					}
					snapDist = oldSnapDist;
				} else {
					if (newDot <= jointDot) {
						break;
					}
					if (hasSnappedAngle) {
						newVec = newVec.NextInRoom(WhichEnd.Start, sideToMergeToNeighbour);
						hasSnappedAngle = false;
					}
					wsVec = newVec.NextInRoom(WhichEnd.End, sideToMergeToNeighbour);
					// The next wall folds back against the travel; a non-reflex turn ends the
					// slide with a new wall made below.
					if (Vector3.Dot(wsVec.dir, travelDir) <= checkTurnAngle) {				// If they are back to back
						SketchLog("  Next snapVec folded back: "+wsVec.Name());
						Vector3 cross = Vector3.Cross(wsVec.dir, -newVec.dir);			// See if the angle is reflex.
						if (towardsNext) cross = -cross;
						if (cross.y > -0.001f) {
							hasBreakLoop = true;
							break;
						}
						newVec = wsVec;
						newVec = CheckIfRanOutOfSpace(newPt, oldPt, newVec, towardsNext, travelDir);
						if (newVec != null) {
							continue;
						}
						PostMoveWall(newPt, useInfoFromPreviousWallVec, dragWall, true);
						return null;
					}
					newVec = wsVec;
					SketchLog("  snapVec "+newVec.Name());
				}
			}
		}
		// Closes the gap left by a fold-back with a new wall from the neighbour's end to the
		// meeting point, offset to keep the faces lined up.
		if (hasBreakLoop && newVec != null) {
			bool useOldDirection = true;
			Vector3 newDir = newVec.dir;
			if (IsParallel(newVec)) {
				newDir = GetNormalUncurved3D();
				useOldDirection = false;
			}
			Utils.IsectRaysXZ(out isectPt, newVec.endPt, newDir, newPt, dir);
			newPt = isectPt;
			SketchLog(" Creating new wall: newPt "+newPt.ToString("f3")+" to end of "+newVec.description);
			SketchLog(" joint "+newVec.endPt.ToString("f3")+" snapVec alignment "+newVec.otherWay.alignmentOffset);
			Wall newWall = Wall.CreateWall(newVec.endPt, newPt, wall.thickness, wall.internalHeight, GetStorey());
			MainSystem.recentUpdatedArea.AddWall(newWall);
			MainSystem.recentUpdatedArea.AddWall(wall);
			if (useOldDirection) {
				Vector3 cross = Vector3.Cross(dir, newVec.dir);
				SketchLog(" cross "+cross+", "+dir+" x "+newVec.dir);
				// Half the thickness difference, signed by which way the walls turn, minus the
				// neighbour's own alignment.
				float alignment = (newWall.thickness - newVec.wall.thickness) / 2;
				if (cross.y < 0) {
					alignment = -alignment;
				}
				alignment -= newVec.otherWay.alignmentOffset;
				newWall.wallVecs[0].alignmentOffset = alignment;
				newPt += alignment * newWall.wallVecs[0].GetNormal(newWall.endPt);
				newWall.endJoint.SetPt(newPt);
			}
			newVec = null;
			snapJoint = newWall.endJoint;
			SketchLog(" Created new wall "+newWall.wallVecs[0].Name());
		}
		if (snapJoint != null) {
			SketchLog(" Do snapJoint "+snapJoint.index+", "+snapJoint.pt.ToString("f3"));
			SketchLog("*RemoveFromJoint B: "+Name());
			RemoveFromJoint();
			snapJoint.AddWall(this);
			SketchLog("*Added to joint B: "+Name());
			wsVec = GetAlignmentDistances(newPt, snapJoint, out float distToSide0, out float distToSide1, out float distToCentre);
			if (wsVec != null) {
				// Snapping onto a parallel face starting at the joint means this wall has been
				// overtaken, so it runs out of space and is removed.
				if (wsVec.startJoint == snapJoint) {
					newVec = NextInJoint(towardsNext);
					CheckIfRanOutOfSpace(newPt, oldPt, newVec, towardsNext, travelDir);
					PostMoveWall(newPt, useInfoFromPreviousWallVec, dragWall, true);
					return null;
				}
				float absSide0 = Mathf.Abs(distToSide0);
				float absSide1 = Mathf.Abs(distToSide1);
				float absCentre = Mathf.Abs(distToCentre);
				// Snaps to whichever of side 0, side 1 or centre alignment is nearest and within
				// snapDist, and changes alignmentOffset to match.
				if (absSide0 < absCentre && absSide0 < absSide1 && absSide0 < snapDist) {
					snapDist = absSide0;
					alignmentOffset += wsVec.GetSideOffset(WhichEnd.End, 0) - GetSideOffset(WhichEnd.Start, 0);
				} else if (absSide1 < absCentre && absSide1 < absSide0 && absSide1 < snapDist) {
					snapDist = absSide1;
					alignmentOffset += wsVec.GetSideOffset(WhichEnd.End, 1) - GetSideOffset(WhichEnd.Start, 1);
				} else if (absCentre < snapDist) {
					snapDist = absCentre;
					alignmentOffset = (wsVec.GetSideOffset(WhichEnd.End, 0) + wsVec.GetSideOffset(WhichEnd.End, 1)) / 2.0f;
				}
				if (snapDist < 0.001f) snapDist = 0.001f;
				alignmentVector = alignmentOffset * normal;
				snapJoint.NeedUpdate();
				ConnectionChanged();
			}
			newPt = snapJoint.pt;
		} else if (addToJoint && newVec != null) {
			// Rejoins the original joint where this face's line meets the neighbour's line.
			Utils.IsectRaysXZ(out isectPt, newVec.startPt, newVec.dir, newPt, dir);
			newPt = isectPt;
			SketchLog(" Adding "+Name()+" to joint B: "+originalJoint.description);
			SketchLog("  snapVec "+newVec.Name()+", isectPt "+isectPt.ToString("f3"));
			originalJoint.AddWall(this);
			SketchLog(" Added to joint B: "+Name());
		} else if (newVec != null) {															// Join a different wall, if there's one right there.
			// Otherwise makes a T-junction with the wall slid onto; if not still sliding, one of
			// the two walls is deleted.
			Wall newWall = TeeToOtherWall(out isectPt, newVec, newPt);
			newPt = isectPt;
			SketchLog(" Do snapVec "+newVec.Name()+", split at "+newPt.ToString("f2"));
			if (newWall != null && !slideAlongWalls) {
				if (newVec.startJoint == startJoint) {		// Delete neighbour.
					Wall.DeleteWall(newWall);
				} else {									// Delete this wall.
					Wall.DeleteWall(newVec.wall);
				}
			}
		}
		SketchLog(" Finally, joint "+startJoint.index+" went from "+oldSDist+" walls to "+startJoint.GetNumWallVecs()+", from "+oldPt+" to "+newPt+"\n");
		PostMoveWall(newPt, useInfoFromPreviousWallVec, dragWall, false);
		startJoint.SetPt(newPt);
		return newPt+alignmentVector-oldPt;
	}
	/// <summary>
	/// Deletes the wall left over from the drag, then, if the joint still has two or more walls,
	/// moves the openings of a joint neighbour starting there by the joint's shift.
	/// </summary>
	private void PostMoveWall(Vector3 newPt, bool adjustNeighbouringOpenings, Wall wallToDelete, bool deletedDraggedWall) {
		if (wallToDelete != null) {
			Wall.DeleteWall(wallToDelete, deletedDraggedWall);
		}
		Wall.CheckForBadJoints("PostMoveWall");
		if (adjustNeighbouringOpenings && startJoint.GetNumWallVecs() >= 2) {
			WallVec nextVec = nextInJoint;
			WallVec prevVec = prevInJoint;
			// Only a neighbour that is its wall's side 0 face starting at this joint is adjusted.
			if (nextVec != null && nextVec.wall.openings.Count > 0 && nextVec == nextVec.wall.wallVecs[0]) {
				AdjustOpeningDistance(newPt, nextVec);
			} else if (prevVec != null && prevVec.wall.openings.Count > 0 && prevVec == prevVec.wall.wallVecs[0]) {
				AdjustOpeningDistance(newPt, prevVec);
			}
		}
	}
	/// <summary>
	/// Shifts all openings by the joint's movement along the neighbour's direction. Example:
	/// projections 2.0 before and 1.5 after give +0.5.
	/// </summary>
	private void AdjustOpeningDistance(Vector3 newPt, WallVec wallVec) {
		float distToMove = Vector3.Dot(startPt, wallVec.dir) - Vector3.Dot(newPt, wallVec.dir);
		for (int i = 0; i < wallVec.wall.openings.Count; i++) {
			Opening opening = wallVec.wall.openings[i];
			opening.startDist += distToMove;
			opening.endDist += distToMove;
		}
	}





	// Split this WallVec in half, returning both parts.
	public bool Split(WallJoint joint, out WallVec firstPart, out WallVec secondPart) {
		// Splits the wall at the joint and reports which faces come before and after it along this
		// face's direction; false leaves firstPart as this face.
		firstPart = this;
		secondPart = null;
		bool isSecondSide = (this != wall.wallVecs[0]);
		Wall originalWall = wall;
		Wall newWall = wall.Split(joint);
		if (newWall == null) {
			return false;
		}
		// For side 1 the new wall's face comes first, because this face runs opposite to the
		// wall's split order.
		if (isSecondSide) {
			firstPart = newWall.wallVecs[1];
			secondPart = originalWall.wallVecs[1];
		} else {
			firstPart = originalWall.wallVecs[0];
			secondPart = newWall.wallVecs[0];
		}
		return true;
	}
	// This is the WallVec that will be polled on setting a length on any side of all the walls that touch in the span.
	public void SetEndOfSpan(WallVec endOfSpan = null) {
		// Walks the span from its end back to its start, marking every face with the same end; an
		// explicit endOfSpan overrides the live end.
		WallVec endVec = EndOfSpan();
		if (endOfSpan == null) {
			endOfSpan = endVec;
		}

		for (WallVec wallVec = endVec; wallVec != null; wallVec = wallVec.PrevInSpan()) {
			wallVec.endOfLockedSpan = endOfSpan;
		}
	}
	// This is the follow-on function for deletions and tees, so we don't have to re-locate the WallVec that provides the length definition.
	public void UpdateLockedSpan() {
		// Only re-marks when no end is recorded.
		if (endOfLockedSpan == null) {
			SetEndOfSpan();
		}
	}
	/// <summary>
	/// This face's own stored value; only the span's start face holds the real lock.
	/// </summary>
	public float GetPrivateLockedLength() {
		return lockedSideLength;
	}
	/// <summary>
	/// The lock belongs to the span and lives on its start face.
	/// </summary>
	public float GetLockedLength() {
		WallVec startOfSpan = StartOfSpan();
		return startOfSpan.lockedSideLength;
	}
	public void SetLockLength(float lockedLength) {		// Used on merge.
		lockedSideLength = lockedLength;
		endOfLockedSpan = null;
		NeedLockTest();
	}
	/// <summary>
	/// Locks this face's span. If the sibling's span covers exactly the same walls, that lock is
	/// removed so only one face holds it. A negative length locks the current span length, measured
	/// after updating the wall sides.
	/// </summary>
	public void LockLength(float length = -1) {
		if (wallSide == null) return;
		WallVec startOfSpan = StartOfSpan();
		WallVec endOfSpan = EndOfSpan();
		if (startOfSpan.otherWay == otherWay.EndOfSpan() && endOfSpan.otherWay == otherWay.StartOfSpan()) {
			otherWay.UnlockLength();
		}
		if (length < 0) {
			Wall.UpdateAllFromWallVecs();
			length = startOfSpan.spanLength;
		}
		startOfSpan.lockedSideLength = length;
		SetEndOfSpan();
		startOfSpan.NeedLockTest();
	}
	/// <summary>
	/// Clears the lock on every face of the span. With flagAsBroken, faces not already marked get
	/// LockBroke so the next lock test reports it.
	/// </summary>
	public void UnlockLength(bool flagAsBroken = false) {
		WallVec wallVec = StartOfSpan();
		while (wallVec != null) {
			// Undo records each wall that actually loses a lock.
			if (wallVec.lockedSideLength >= 0f && UndoAction.isOpen) {
				UndoAction.Add(UndoType.UnlockWall, wallVec.wall.gameObject);
			}
			wallVec.lockedSideLength = -1;
			wallVec.endOfLockedSpan = null;
			if (flagAsBroken && !wallVec.HasBit(WallVecFlags.LockAlreadyBroken)) {
				wallVec.SetBit(WallVecFlags.LockBroke);		// Tag it as broken, so warning dialogs will be posted when the info becomes stable in the lock test.
			}
			wallVec.ClearBit(WallVecFlags.LockAlreadyBroken);
			wallVec = wallVec.NextInSpan();
		}
	}
	public bool IsLocked() {
		WallVec startOfSpan = StartOfSpan();
		return startOfSpan.lockedSideLength >= 0f;
	}
	public bool MatchesLockedLength() {
		// Unlocked faces and faces without a side count as matching.
		if (!IsLocked() || wallSide == null) return true;
		return Utils.AlmostEqual(GetLockedLength(), spanLength);
	}
	/// <summary>
	/// Unlocks every locked span longer than one face across all rooms.
	/// </summary>
	public static void FixOldLocks() {
		ArchRoom curRoom = null;
		while ((curRoom = CameraController.self.ForEachRoom(curRoom, true)) != null) {
			WallVec curVec = null;
			while ((curVec = curRoom.ForEachWallVec(curVec)) != null) {
				if (curVec.IsLocked() && curVec.StartOfSpan() != curVec.EndOfSpan()) {
					curVec.UnlockLength();
				}
			}
		}
	}
	public bool IsStartConnected() {
		// A face whose previous face is its own sibling wraps round a free end, so its start is
		// unconnected.
		return (prevInRoom != otherWay);
	}
	public bool IsEndConnected() {
		return (nextInRoom != otherWay);
	}
	/// <summary>
	/// Floods outward from joint, moving every reached joint by offset, but not past stopJoint,
	/// which moves only when asked. Each wall touched is merged into the scene. Skipped while
	/// undoing.
	/// </summary>
	static bool PushConnectedJoints(Vector3 offset, WallJoint joint, WallJoint stopJoint, bool moveStopJoint) {
		if (UndoAction.isUndoing) {
			return true;
		}
		List<WallJoint> pushedJoints = new List<WallJoint>();
		if (moveStopJoint) {
			stopJoint.SetPt(stopJoint.pt + offset);
		}
		pushedJoints.Add(joint);
		List<Wall> pushedWalls = new List<Wall>();
		for (int i = 0; i < pushedJoints.Count; i++) {
			joint = pushedJoints[i];
			joint.SetPt(joint.pt + offset);
			WallVec wallVec = null;
			while ((wallVec = joint.ForEachWallVec(wallVec)) != null) {
				WallJoint otherJoint = wallVec.GetOtherJoint(joint);
				if (otherJoint != stopJoint && !pushedJoints.Contains(otherJoint)) {
					pushedJoints.Add(otherJoint);
				}
				if (!pushedWalls.Contains(wallVec.wall)) {
					pushedWalls.Add(wallVec.wall);
				}
			}
		}
		for (int i = 0; i < pushedWalls.Count; i++) {
			if (Wall.IsValid(pushedWalls[i])) {
				pushedWalls[i].MergeIntoScene();
			}
		}
		return true;
	}
	/// <summary>
	/// Pushes everything connected at the chosen end, holding the other end fixed.
	/// </summary>
	bool PushConnectedWalls(Vector3 offset, WhichEnd whichEnd) {
		WallJoint joint = GetJoint(whichEnd);
		WallJoint stopJoint = GetOtherJoint(joint);
		return PushConnectedJoints(offset, joint, stopJoint, false);
	}
	/// <summary>
	/// Moves the end joint, the start joint and everything connected at the end.
	/// </summary>
	bool PushConnectedWallsFromStart(Vector3 offset) {
		return PushConnectedJoints(offset, endJoint, startJoint, true);
	}
	/// <summary>
	/// For a locked neighbour at right angles, or at an angle if allowed, returns the shift of this
	/// face that would restore that neighbour's locked length and which side to shift. Example:
	/// locked 3.0, current 2.8, square corner gives 0.2 plus extraOffset.
	/// </summary>
	public bool ShouldNeighbourLockBeFixed(WallVec neighbour, float extraOffset, out float finalOffset, out int whichSideToOffset, bool fixAngledWalls = false) {
		finalOffset = 0;
		whichSideToOffset = 0;
		if (IsCurved() || neighbour == null || neighbour.IsCurved() || neighbour.wall == wall || IsParallel(neighbour) || !neighbour.IsLocked()) return false;
		Vector3 normal = GetNormalUncurved3D(); 
		if (!fixAngledWalls && !Utils.AlmostParallel(normal, neighbour.dir)) return false;
		if (neighbour == nextInRoom) {
			if (Vector3.Dot(neighbour.dir, normal) < 0) {
				whichSideToOffset = 1;
			}
		} else {
			if (Vector3.Dot(neighbour.dir, normal) > 0) {
				whichSideToOffset = 1;
			}
		}
		finalOffset = neighbour.GetLockedLength() - neighbour.spanLength;
		float dot = Mathf.Abs(Vector3.Dot(neighbour.dir, normal));
		finalOffset *= dot;
		if (whichSideToOffset == 1) {
			finalOffset = -finalOffset;
		}
		finalOffset += extraOffset / dot;
		return true;
	}
	/// <summary>
	/// True when any other face at that joint, apart from one wall that can be ignored, is not
	/// parallel to this one.
	/// </summary>
	public bool WallsWouldChangeAngle(WhichEnd whichEnd, Wall ignoreWall = null) {
		WallJoint joint = GetJoint(whichEnd);
		WallVec wallVec = null;
		while ((wallVec = joint.ForEachWallVec(wallVec)) != null) {
			if (wallVec == this || wallVec.wall == ignoreWall) continue;
			if (!Utils.AlmostParallel(wallVec.dir, dir)) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Logs stable-side data and checks that the stable points line up with the stable direction
	/// and that the centre lies square to their midpoint.
	/// </summary>
	public void LogStableInfo(string title) {
		Utils.Log(title+": "+ShortName()+" method "+curveMethod+", sideArcH "+wall.sideArcHeight+", arcH "+arcHeight+", arcC "+arcCentre.ToString("f3")+", rad "+radius+", stable "+stableSidePt.ToString("f3")+", "+stableSideEndPt.ToString("f3"));
		Vector3 stableMidPt = (stableSidePt + stableSideEndPt) / 2.0f;
		if (!Utils.AlmostParallel(stableSideEndPt - stableSidePt, wall.stableSideDir)) {
			Utils.Log(" ERROR: stableSideDir wrong: "+wall.stableSideDir.ToString("f3"));
		}
		if (!Utils.AlmostParallel(stableMidPt - arcCentre, Utils.Clock90(wall.stableSideDir))) {
			Utils.Log(" ERROR: centre out of alignment");
		}
		Utils.Log(" stabRad "+(stableSidePt-arcCentre).magnitude+", "+(stableSideEndPt-arcCentre).magnitude+", distCentToChord "+(stableMidPt-arcCentre).magnitude+", centRad "+(startPt-arcCentre).magnitude+", "+(endPt-arcCentre).magnitude);
	}
	/// <summary>
	/// Sets one stable point; the end point is stored on the sibling.
	/// </summary>
	public void SetStableSidePt(WhichEnd whichEnd, Vector3 pt, bool updateDir) {
		if (whichEnd == WhichEnd.Start) {
			stableSidePt = pt;
		} else {
			stableSideEndPt = pt;
		}
		if (updateDir) {		// Will be true for pure end point updates, not true when the whole joint is being moved (e.g. run & rise).
			wall.stableSideDir = (stableSideEndPt - stableSidePt).normalized;
		}
	}

	/// <summary>
	/// Moves this side's end to newEnd. The joint across the neighbouring wall is counted for walls
	/// and locks to choose what stays fixed. A locked neighbour keeps its side, or the far side,
	/// fixed; otherwise, or when overdefined, the middle is kept. The joints are then placed so
	/// faces meet the constraint line.
	/// </summary>
	public bool SetSideEndPoint(Vector3 newEnd, WhichEnd whichEnd) {
		Wall.UpdateAllFromWallVecs();

		WallVec wallVec = this;
		WallVec startOfProject = nextInRoom;
		if (whichEnd == WhichEnd.Start) {
			wallVec = otherWay;
			// At the start end the neighbour taken is the previous face's sibling, so it runs away
			// from this wall.
			startOfProject = prevInRoom.otherWay;		// Not prevInRoom.
		}
		WallVec stopAtVec = startOfProject.otherWay;
		WallVec wsVec = stopAtVec.nextInJoint;
		WallVec lockProject = null;
		int wallCount = 1;
		int lockCount = 0;
		while (wsVec != stopAtVec) {
			if (wsVec.IsLocked()) {
				lockProject = wsVec;
				lockCount++;
			}
			if (wsVec.otherWay.IsLocked()) {
				lockProject = wsVec.otherWay;
				lockCount++;
			}
			wallCount++;
			wsVec = wsVec.nextInJoint;
		}

		WallVec nextWallVec, nextLeftOverVec;
		nextWallVec = startOfProject.nextInRoom;
		nextLeftOverVec = startOfProject.otherWay.prevInRoom;
		if (whichEnd == WhichEnd.Start) Utils.Swap(ref nextWallVec, ref nextLeftOverVec);
		// Three walls where the two continuing walls are parallel act like a plain corner.
		if (wallCount == 3 && Utils.AlmostParallel(nextWallVec.dir, nextLeftOverVec.dir)) {
			wallCount = 2;
		}

		KeepWhich chosenProject;
		// Two or more locks win over the user's choice, and the middle is kept.
		if (lockCount > 1) {	// Two neighbour walls are set, so they win, no matter what is selected.
			chosenProject = KeepWhich.Middle;
		} else if (lockCount == 0 && wallCount > 2) {
			chosenProject = KeepWhich.Middle;		// Overdefined, so the middle point is more intuitive.
		} else if (wallCount > 1 && (lockCount == 0 || lockProject == nextWallVec)) {
			lockProject = nextWallVec;
			chosenProject = KeepWhich.SameSide;
		} else if (lockProject == nextLeftOverVec) {
			chosenProject = KeepWhich.OtherSide;
		} else {
			chosenProject = KeepWhich.Middle;
		}

		Vector3 baseSlidePt;
		float  slideAmount;
		WhichEnd otherEnd = WallSide.OtherEnd(whichEnd);
		if (chosenProject == KeepWhich.SameSide) {
			// When a neighbour wall is locked.
			baseSlidePt = nextWallVec.wallSide.GetEndpoint(otherEnd);
			slideAmount = 0;
			if (nextWallVec.IsLocked()) {
				if (nextWallVec.NextInSpan(otherEnd) != null) {
					nextWallVec.UnlockLength(true);		// Flag locked warning, since this lock has been proactively auto removed.
				} else {
					Vector3 useDir = nextWallVec.dir;
					if (otherEnd == WhichEnd.Start) useDir = -useDir;
					// Moves the base point by the neighbour's missing locked length. Example:
					// locked 3.0 and current 2.8 move it 0.2 along that wall.
					baseSlidePt += (nextWallVec.GetLockedLength() - nextWallVec.spanLength) * useDir;
				}
			}
		} else if (chosenProject == KeepWhich.OtherSide) {
			baseSlidePt = nextLeftOverVec.wallSide.GetEndpoint(whichEnd);
			slideAmount = startOfProject.wall.thickness;
			if (nextLeftOverVec.IsLocked()) {
				if (nextLeftOverVec.NextInSpan(whichEnd) != null) {
					nextLeftOverVec.UnlockLength(true);
				} else {
					Vector3 useDir = nextLeftOverVec.dir;
					if (whichEnd == WhichEnd.Start) useDir = -useDir;
					baseSlidePt += (nextLeftOverVec.GetLockedLength() - nextLeftOverVec.spanLength) * useDir;
				}
			}
		} else {
			baseSlidePt = startOfProject.endPt;
			slideAmount = startOfProject.wall.thickness / 2;
		}

		
		Vector3 targetDelta = newEnd - baseSlidePt;
		float targetLength = targetDelta.magnitude;
		if (chosenProject != KeepWhich.SameSide) {
			// Turns the target direction so a line offset by slideAmount still passes the base
			// point. Example: 0.1 over 2 gives about 2.87 degrees.
			float relAngle = Utils.RadToDeg(Mathf.Asin(slideAmount / targetLength));
			if (whichEnd == WhichEnd.Start) relAngle = -relAngle;
			targetDelta = Quaternion.Euler(0f, relAngle, 0f) * targetDelta;
		}
		targetDelta = targetDelta / targetLength;

		// Constrained wall 
		Vector3 constrainEnd = startOfProject.endPt;
		Vector3 constrainStart = constrainEnd;
		if (chosenProject != KeepWhich.Middle && lockProject != null) {
			Vector3 oldNorm = Utils.Clock90(targetDelta);
			if (whichEnd == WhichEnd.Start) {
				oldNorm = -oldNorm;
			}
			constrainEnd = newEnd + (startOfProject.wall.thickness / 2) * oldNorm;
			// Fails if the locked wall's line and the target line do not meet.
			if (!Utils.IsectRaysXZ(out constrainStart, lockProject.offsetStartPt, lockProject.dir, constrainEnd, targetDelta)) {
				return false;
			}
		}

		// Auto-adjusting wall.
		Vector3 refPt = wallSide.GetEndpoint(otherEnd);
		Vector3 normDir = (newEnd - refPt).normalized;
		Vector3 perpDir = Utils.CounterClock90(normDir);
		if (whichEnd == WhichEnd.Start) {
			perpDir = -perpDir;
		}
		Vector3 slideBase = refPt + perpDir * wall.thickness / 2;
		Vector3 autoSlideEnd;
		// Without an intersection, the end falls back to newEnd offset by half the thickness.
		if (!Utils.IsectRaysXZ(out autoSlideEnd, slideBase, normDir, constrainEnd, targetDelta)) {
			autoSlideEnd = newEnd + perpDir * wall.thickness / 2;
		}
		Wall.LockStableCurveSides(LockStableSide.UntilLateUpdate);
		if (!Utils.AlmostEqual(normDir, wallVec.dir)) {
			WallVec neighVec = whichEnd == WhichEnd.End ? prevInRoom : nextInRoom;
			Vector3 neighDir = neighVec.dir;
			if (Utils.IsectRaysXZ(out Vector3 constSlideStart, slideBase, normDir, wallVec.offsetStartPt, neighDir)) {
				wallVec.startJoint.SetPt(constSlideStart);
				// A curved neighbour on its stable side is given the new point so its curve stays
				// stable.
				if (neighVec.IsCurved() && neighVec.isStableSide) {												// Keep the curve stable.
					neighVec.SetStableSidePt(whichEnd, wallSide.GetEndpoint(otherEnd), true);
					neighVec.wall.NeedCurveUpdate();
				}
			}
		}
		if (constrainStart != constrainEnd) {
			startOfProject.endJoint.SetPt(constrainStart);
		}
		wallVec.endJoint.SetPt(autoSlideEnd);
		WallVec eccentricVec = (whichEnd == WhichEnd.End) ? nextInRoom : prevInRoom;
		if (eccentricVec.IsCurved() && eccentricVec.isStableSide) {
			eccentricVec.SetStableSidePt(otherEnd, newEnd, true);
			eccentricVec.wall.NeedCurveUpdate();
		}

		return true;
	}
	/// <summary>
	/// Sets the span length by moving the chosen end. Middle moves the start to half the change,
	/// then the end to the full length. Example: 4 to 5 sets the start to 4.5, then the end to 5.
	/// Curved faces and faces without a side are refused.
	/// </summary>
	private bool SetSideLengthPrivate(float length, WhichEnd whichEnd, int options = DefaultSetLengthOptions) {
		if (wallSide == null) return false;
		if (IsCurved()) {
			return false;
		}

		bool justMoveNeighbourWall = Utils.HasBit(options, JustMoveNeighbourWall);
		bool moveNeighbourWallIfSafe = Utils.HasBit(options, MoveNeighbourWallIfSafe);

		Wall.UpdateAllFromWallVecs();
		float oldLength = spanLength;
		if (whichEnd == WhichEnd.Middle) {
			bool retStart = SetSideLengthPrivate((oldLength + length) / 2, WhichEnd.Start, options);
			bool retEnd = SetSideLengthPrivate(length, WhichEnd.End, options);
			retStart &= retEnd;
			return retStart;
		}
		float diff = length - oldLength;
		// At the start end, a longer span means moving backwards.
		if (whichEnd == WhichEnd.Start) {
			diff = -diff;
		}
		WallVec spanStart = EndOfSpan(whichEnd, null);		// Move the group connected by the end we're considering, but the other end will be adjusted by connecting walls to keep it in place.

		Vector3 piv, pos;
		if (justMoveNeighbourWall || moveNeighbourWallIfSafe) {
			WallVec neighVec = spanStart.NextInRoom(whichEnd);
			// Prefers moving a crossing wall at the end; parallel neighbours on either side are
			// passed over.
			if (neighVec.wall != wall && Utils.AlmostParallel(dir, neighVec.dir)) {
				neighVec = spanStart.NextInRoom(whichEnd, 1);
				if (neighVec.wall != wall && Utils.AlmostParallel(dir, neighVec.dir)) {
					neighVec = null;
				}
			}
			if (moveNeighbourWallIfSafe && neighVec != null && !neighVec.wall.SafeToMoveWall(spanStart.GetJoint(whichEnd))) {
				neighVec = null;
			}
			if (neighVec != null) {
				piv = neighVec.wall.midpoint;
				pos = piv + dir * diff;
				neighVec.wall.MoveWall(pos, piv, 0.001f, false);
				return true;
			}
		}
		// When we have to, we do a push-around operation.
		if (room == otherWay.room) {
			Vector3 tmp = diff * dir;
			return spanStart.PushConnectedWalls(tmp, whichEnd);
		}
		// When a wall is disconnected on one end, the disconnected side should be made to grow.
		Vector3 anchor = spanStart.wallSide.end;
		WallVec anchorVec = spanStart;
		WallVec projectVec = anchorVec.NextInRoom(whichEnd);
		if (whichEnd == WhichEnd.Start) {
			anchor = spanStart.wallSide.start;
			anchorVec = anchorVec.otherWay;
			projectVec = projectVec.otherWay;
		}
		// If the wall beyond has the same room on both faces, it and everything connected are
		// pushed from its start.
		if (projectVec.room == projectVec.otherWay.room) {
			Vector3 tmpOffset = diff * dir;
			return projectVec.PushConnectedWallsFromStart(tmpOffset);
		}
		// When it's an L or T that's overspecified, we can keep the angle constant.
		if (Utils.AlmostParallel(dir, projectVec.dir)) {
			pos = anchorVec.endPt + diff * dir;
			anchorVec.endJoint.SetPt(pos);
			return true;
		} else if (anchorVec.endJoint.GetNumWallVecs() == 3 && Utils.AlmostParallel(projectVec.prevInJoint.dir, projectVec.nextInJoint.dir) && projectVec.room == projectVec.otherWay.room) {
			return projectVec.PushConnectedWallsFromStart(dir * diff);
		}

		Vector3 newEnd = anchor + diff * dir;
		return spanStart.SetSideEndPoint(newEnd, whichEnd);
	}
	/// <summary>
	/// With AutoLock, locks the new length first; JointNode.SpreadToFixLocks then does the work,
	/// and the older method runs only when it fails and fallbackOldLocking is set.
	/// </summary>
	public bool SetSideLength(float length, WhichEnd whichEnd, int options = DefaultSetLengthOptions) {
		if (Utils.HasBit(options, AutoLock)) {
			LockLength(length);
		}
		bool found = JointNode.SpreadToFixLocks("SetSideLength "+length+": "+ShortName(), this, whichEnd);
		if (!found && CameraController.self.fallbackOldLocking) {
			found = SetSideLengthPrivate(length, whichEnd, options);
		}
		return found;
	}





	/// <summary>
	/// Sets the wall's x or z extent. For Run coordinate 0 (x) changes, for Rise coordinate 2 (z),
	/// in the sign of the wall's direction. Example: side (0,0,0) to (3,0,4), Run 5 gives an end of
	/// (5,0,4). Walls lying along an axis are refused because a direction sign is 0.
	/// </summary>
	bool SetRiseOrRunPrivate(float length, RiseOrRun riseOrRun, WhichEnd whichEnd) {
		if (wallSide == null) return false;
		if (IsCurved()) {
			return false;
		}

		int rise = 0;
		int run = 2;
		if (riseOrRun == RiseOrRun.Rise) {
			Utils.Swap<int>(ref rise, ref run);
		}

		Wall.UpdateAllFromWallVecs();
		// Calculate how much the wall has to be adjusted by.
		Vector3 pt1 = wallSide.start;
		Vector3 pt2 = wallSide.end;
		Vector3 origin = new Vector3(Utils.Sign(dir.x), 0, Utils.Sign(dir.z));
		if (origin.x == 0 || origin.z == 0) {
			return false;
		}
		pt2[rise] = pt1[rise] + length * origin[rise];
		Vector3 wallDir = pt2 - pt1;
		float distance = wallDir.magnitude;
		wallDir /= distance;
		WhichEnd otherEnd = WallSide.OtherEnd(whichEnd);
		Vector3 normalVec = Utils.CounterClock90(wallDir);
		WallVec tmpVec = prevInRoom;
		Vector3 tmpNormal = Utils.CounterClock90(tmpVec.dir);
		// Finds where the changed face line meets each neighbour's face line; diffBase is how far
		// the corners must move compared with the current joints.
		Vector3 startOffset = pt1 + (wall.thickness / 2) * normalVec;
		Vector3 tmpOffset = pt1 + (tmpVec.wall.thickness / 2) * tmpNormal;
		Vector3 sidePt1;
		if (tmpVec.wall == wall || !Utils.IsectRaysXZ(out sidePt1, startOffset, wallDir, tmpOffset, tmpVec.dir)) {
			sidePt1 = startOffset;
		}
		tmpVec = nextInRoom;
		tmpNormal = Utils.CounterClock90(tmpVec.dir);
		startOffset = pt2 + (wall.thickness / 2) * normalVec;
		tmpOffset = pt2 + (tmpVec.wall.thickness / 2) * tmpNormal;
		Vector3 sidePt2;
		if (tmpVec.wall == wall || !Utils.IsectRaysXZ(out sidePt2, startOffset, wallDir, tmpOffset, tmpVec.dir)) {
			sidePt2 = startOffset;
		}

		Vector3 diffBase = sidePt2 - sidePt1 - (endPt - startPt);

		Vector3 cornerA = Vector3.zero;
		Vector3 cornerB = Vector3.zero;
		// The whole move goes to the chosen end; Middle splits it half and half.
		if (whichEnd == WhichEnd.End) {
			cornerB = diffBase;
		} else if (whichEnd == WhichEnd.Start) {
			cornerA = -diffBase;
		} else {
			cornerA = -diffBase / 2;
			cornerB = diffBase / 2;
		}

		// Both faces are unlocked so the spread can move them; the lock is put back at the new
		// length afterwards.
		otherWay.UnlockLength();
		bool wasLocked = IsLocked();
		UnlockLength();
		if (JointNode.SpreadToFixLocks("RiseOrRun: "+ShortName(), startJoint, endJoint, cornerA, cornerB, SpreadFlags.Default, null, 0, 0)) {
			if (wasLocked || !Utils.AlmostZero(length, 0.001f)) {	// Restore the lock.
				LockLength(distance);
			}
			Wall.UpdateAllFromWallVecs();
			wall.UpdateStableSidePoints();
			ConsiderMergingOrFixLocks(true, true);
			otherWay.ConsiderMergingOrFixLocks(true, true);
			return true;
		} else if (!CameraController.self.fallbackOldLocking) {
			return false;
		}
		// Adjust the wall to make it the desired length.
		Vector3 newStart, newEnd;
		pt1 = wallSide.start;
		pt2 = wallSide.end;
		// The older method runs Middle as start to half the change, then end to full.
		if (whichEnd == WhichEnd.Middle) {
			float curLength = Mathf.Abs(pt2[rise] - pt1[rise]);
			bool returnVec = SetRiseOrRunPrivate((curLength + length) / 2, riseOrRun, WhichEnd.Start);
			returnVec = SetRiseOrRunPrivate(length, riseOrRun, WhichEnd.End) && returnVec;
			return returnVec;
		}
		if (whichEnd == WhichEnd.Start) {
			pt1[rise] = pt2[rise] - length * origin[rise];
			newStart = pt1;
			newEnd = pt2;
		} else {
			pt2[rise] = pt1[rise] + length * origin[rise];
			newStart = pt2;
			newEnd = pt1;
		}

		// Move other walls that connect to this wall, predicting where they will go.
		if (room == otherWay.room) {
			tmpOffset = newStart + (wall.thickness / 2) * normalVec;
			WallVec nextVec = nextInRoom;
			WallVec prevVec = prevInRoom;
			if (whichEnd == WhichEnd.Start) {
				Utils.Swap(ref nextVec, ref prevVec);
			}
			Vector3 nextOffset = newStart - (nextVec.wall.thickness / 2) * nextVec.GetNormalUncurved3D();
			Vector3 sidePt;
			if (nextVec.wall == wall || !Utils.IsectRaysXZ(out sidePt, tmpOffset, wallDir, nextOffset, nextVec.dir)) {
				sidePt = tmpOffset;
			}
			diffBase = sidePt - GetOffsetEndpoint(whichEnd);
			nextOffset = newEnd - (prevVec.wall.thickness / 2) * prevVec.GetNormalUncurved3D();
			if (prevVec.wall == wall || !Utils.IsectRaysXZ(out sidePt, tmpOffset, wallDir, nextOffset, prevVec.dir)) {
				sidePt = newEnd + (wall.thickness / 2) * normalVec;
			}
			diffBase -= sidePt - GetOffsetEndpoint(otherEnd);
			if (!PushConnectedWalls(diffBase, whichEnd)) {
				return false;
			}
		} else {
			if (!SetSideEndPoint(newStart, whichEnd)) {
				return false;
			}
		}
		if (wasLocked || !Utils.AlmostZero(length, 0.001f)) {	// Restore the lock.
			LockLength((pt2-pt1).magnitude);
		}
		ConsiderMergingOrFixLocks(true, true);
		otherWay.ConsiderMergingOrFixLocks(true, true);
		return true;
	}
	public bool SetRiseOrRun(float length, RiseOrRun riseOrRun, WhichEnd whichEnd) {
		// Checked here too so nothing is added to undo for a call that will be refused.
		if (wallSide == null) return false;
		if (IsCurved()) {
			return false;
		}
		UndoAction.Add(UndoType.WallRiseOrRun, wall.gameObject);
		return SetRiseOrRunPrivate(length, riseOrRun, whichEnd);
	}
	public bool CanAdjustEnd(bool lockedIsOK) {
		// Checks that at most one locked wall at the end joint needs to be fixed.
		int jointVecCount = endJoint.GetNumWallVecs();
		if (jointVecCount > 3) return false;							// End is on a 4-or-more-way corner - can't move it.
		// A three-way end can move only if the two walls beyond it are parallel.
		if (jointVecCount == 3 && !Utils.AlmostParallel(nextInRoom.dir, otherWay.prevInRoom.dir)) {
			return false;
		}
		int lockedWalls = 0;
		// Counts locks on both faces of every other wall round the end joint.
		for (WallVec wallVec = nextInRoom; wallVec != otherWay; wallVec = wallVec.nextInJoint) {
			if (wallVec.IsLocked()) {
				lockedWalls++;
			}
			if (wallVec.otherWay.IsLocked()) {
				lockedWalls++;
			}
		}
		if (lockedWalls > 1) return false;
		if (!lockedIsOK && lockedWalls > 0) return false;
		return true;
	}
	public bool CanAdjustStart(bool lockedIsOK) {
		return otherWay.CanAdjustEnd(lockedIsOK);
	}
	/// <summary>
	/// UI default: keep the side whose neighbour is locked, otherwise the middle.
	/// </summary>
	public KeepWhich KeepWhichAtStart() {										// Used for UI default.
		if (!CanAdjustStart(true)) return KeepWhich.Middle;
		if (prevInRoom.IsLocked()) {
			return KeepWhich.SameSide;
		}
		if (otherWay.nextInRoom.IsLocked()) {
			return KeepWhich.OtherSide;
		}
		return KeepWhich.Middle;
	}
	/// <summary>
	/// Moves the end so the chord runs along keepDir, shifting by the start-to-end gap measured
	/// square to it, through SpreadToFixLocks.
	/// </summary>
	public bool AdjustEndToKeepAngle(Vector3 keepDir) {
		Wall.UpdateAllFromWallVecs();
		if (Vector3.Dot(keepDir, dir) < 0) {
			keepDir = -keepDir;
		}
		Vector3 norm = Utils.CounterClock90(keepDir);
		Vector3 offset = Vector3.Dot(offsetStartPt - offsetEndPt, norm) * norm;
		return JointNode.SpreadToFixLocks("AdjustEndToKeepAngle: "+ShortName(), startJoint, endJoint, Vector3.zero, offset, SpreadFlags.ChangingAngleMask, this, 0, 0);
	}





	// Height functions
	public float GetHeight(WhichEnd whichEnd) {
		// Side 0's start is the wall's start; side 1's start is the wall's end.
		if (((whichEnd == WhichEnd.Start) == (sideIndex == 0))) {
			return wall.startHeight;
		} else {
			return wall.endHeight;
		}
	}
	public void SetHeight(WhichEnd whichEnd, float height, bool adjustStoreyHeight = false, bool updateUndo = false) {
		// Uses the same mapping as GetHeight, so each face sets its own end.
		if (((whichEnd == WhichEnd.Start) == (sideIndex == 0))) {
			wall.SetStartHeight(height, adjustStoreyHeight, updateUndo);
		} else {
			wall.SetEndHeight(height, adjustStoreyHeight, updateUndo);
		}
	}
	/// <summary>
	/// Walks back round the start joint, skipping auto-ceiling walls; returns the first manual wall
	/// that reaches the ceiling, otherwise the first manual one found, or null.
	/// </summary>
	public WallVec FindPrevManualCeilingReacher() {
		WallVec alternative = null;
		for (WallVec wallVec = prevInJoint; wallVec != null && wallVec != this; wallVec = wallVec.prevInJoint) {
			if (wallVec.wall.autoReachCeiling) continue;					// Use the nearest wall with a manual control setting.
			if (wallVec.wall.reachesCeiling == true) {
				return wallVec;
			}
			if (alternative == null) {
				alternative = wallVec;
			}
		}
		return alternative;
	}
	public WallVec FindNextManualCeilingReacher() {
		WallVec alternative = null;
		for (WallVec wallVec = nextInJoint; wallVec != null && wallVec != this; wallVec = wallVec.nextInJoint) {
			if (wallVec.wall.autoReachCeiling) continue;					// Use the nearest wall with a manual control setting.
			if (wallVec.wall.reachesCeiling == true) {
				return wallVec;
			}
			if (alternative == null) {
				alternative = wallVec;
			}
		}
		return alternative;
	}
	/// <summary>
	/// First face round the start joint whose start is more than 1mm higher than this face's start.
	/// </summary>
	public WallVec FindPrevStepUp() {
		float startHeight = GetHeight(WhichEnd.Start);
		for (WallVec wallVec = prevInJoint; wallVec != null && wallVec != this; wallVec = wallVec.prevInJoint) {
			if (wallVec.GetHeight(WhichEnd.Start) > startHeight + 0.001f) {
				return wallVec;
			}
		}
		return null;
	}
	public WallVec FindNextStepUp() {
		float startHeight = GetHeight(WhichEnd.Start);
		for (WallVec wallVec = nextInJoint; wallVec != null && wallVec != this; wallVec = wallVec.nextInJoint) {
			if (wallVec.GetHeight(WhichEnd.Start) > startHeight + 0.001f) {
				return wallVec;
			}
		}
		return null;
	}
	// ICurveUser methods.
	public Vector3 GetCurveStart() {
		// Curve input uses the offset points and stored direction, so the curve follows the
		// aligned face line.
		return offsetStartPt;
	}
	public Vector3 GetCurveEnd() {
		return offsetEndPt;
	}
	public Vector3 GetChordDirection() {
		return dir;
	}
	public string GetCurveName() {
		return Name();
	}
	/// <summary>
	/// Bit options for SetSideLength; the default only locks the new length.
	/// </summary>
	public const int JustMoveNeighbourWall = 1;
	public const int MoveNeighbourWallIfSafe = 2;
	public const int AutoLock = 4;
	public const int DefaultSetLengthOptions = AutoLock;





	/// <summary>
	/// Field order must match Read: side index, start point, alignment, locked length, lock mask,
	/// optional flags, skirting, cornice, materials and area group ids.
	/// </summary>
	public void Write(ApexFormat io, short ioFlags = 2048) {
		io.WriteToken(Token.WallVec, ioFlags);
		io.WriteByte((byte)sideIndex);
		io.WriteVector3(this.startPt, true);
		io.WriteFloat(this.alignmentOffset);
		io.WriteFloat(this.GetPrivateLockedLength());
		io.WriteInt((int)this.lockMask);
		// Flags are saved only when the format asks for them, matching the check in Read.
		if (io.saveAndLoadInteriorFlags) {
			io.WriteInt(this.flags);
		}
		io.WriteSkirting(skirting);
		io.WriteSkirting(cornice);
		io.Write(ref materialRefs);

		AreaMesh areaMesh = wallSide != null ? wallSide.areaMesh : null;
		AreaMesh.WriteGroupIDs(io, areaMesh);
	}

	/// <summary>
	/// Loads into the face already owned by io.wall rather than making a new one. The joint within
	/// 1mm of the saved start point is reused or created, and the face moves to it if needed. The
	/// remaining fields are read in Write's order, with some depending on the file version.
	/// </summary>
	public static WallVec Read(ApexFormat io, short ioFlags = 2048) {
		if (io.wall == null) {
			Utils.LogError("WallVec.Read(): not called within a Token.CurrentWall group");
			return null;
		}
		int whichSide = io.ReadByte();
		WallVec oldWallVec;
		oldWallVec = io.wall.wallVecs[whichSide];
		// The read offset moves loaded points, for example when placing data at another position.
		Vector3 startPt = io.ReadVector3("WallVec.startPt", true) + io.readOffset;
		WallJoint wallJoint;
		wallJoint = WallJoint.Find(io.storey, startPt, 0.001f);
		if (wallJoint == null) {
			wallJoint = new WallJoint(startPt, io.storey);
		}
		if (oldWallVec.startJoint != wallJoint) {
			if (oldWallVec.startJoint != null) {
				oldWallVec.RemoveFromJoint();
			}
			wallJoint.AddWall(oldWallVec);
		}
		wallJoint.NeedUpdate();
		oldWallVec.alignmentOffset = io.ReadFloat("alignmentOffset");
		oldWallVec.UpdateDirection();
		// The lock is stored raw and the span is re-marked later through NeedLockTest.
		oldWallVec.SetLockLength(io.ReadFloat("lockedSideLength"));
		// Version 11 and earlier stored radius and sense per face.
		if (io.version < 12) {
			oldWallVec.radius = io.ReadFloat("radius");
			oldWallVec.arcClockwise = io.ReadBool("arcClockwise");
		}
		if (io.version >= 18) {
			oldWallVec.lockMask = (LockMask)io.ReadInt("LockMask");
		}
		if (io.saveAndLoadInteriorFlags) {
			int interiorFlags = io.ReadInt("InteriorFlags");
			// Only the WasInterior bit is restored from saved flags.
			if (Utils.HasBit(interiorFlags, (int)WallVecFlags.WasInterior)) {
				oldWallVec.SetBit(WallVecFlags.WasInterior);
			}
		}

		// We load the skirtings here, not in the Wall class, so that they can keep their lock over an undo.
		io.ReadSkirting(oldWallVec.skirting);
		io.ReadSkirting(oldWallVec.cornice);
		io.Read(ref oldWallVec.materialRefs, false);
		// Materials are applied straight away so loaded sides show their saved look.
		oldWallVec.ApplyAllMaterials();

		// Side 1 is set to ArcHeight and the wall's curve is rebuilt from it.
		if (whichSide > 0) {
			oldWallVec.curveMethod = DefineCurveUsing.ArcHeight;
			oldWallVec.wall.NeedUpdateCurveFromWallVec();
			if (io.debug > 0) {
				io.Log("  -> "+oldWallVec.wall.description);
			}
		}

		// Group ids are read only for versions that support them and are assigned later.
		if (AreaGroupController.CanLoadV1(io.version)) {
			MainSystem.areaGroups.RequestWallVecAssign(oldWallVec, AreaMesh.ReadGroupIDs(io));
		}
		return oldWallVec;
	}
}
