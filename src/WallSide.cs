using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.AreaModule;

// One face of a wall, as seen from the room it bounds.
// A wall keeps its faces in a ring (nextInWall): side 0 runs from the wall's start to its end, side 1 back again,
// and caps close the ends. A room keeps the faces around it in a ring (nextInRoom / prevInRoom), with the room
// on the right of each face's direction, so its normal (Clock90 of its direction) points into the room.
// Points are in storey space; a curved face has a radius and shares the arc centre of its wall.
public class WallSide : BaseObject, ISelectionObject
{
	const float eps = 0.001f;

	public Wall wall;
	public Vector3 start;
	public Vector3 end;
	public Vector3 dir = Vector3.right;				// chord direction, start to end
	public float radius = -1f;						// > 0 when curved
	public bool arcClockwise = true;				// clockwise faces are the inner (concave) faces of a curved wall
	public bool isCap;
	public bool discard;
	public bool discardLater;
	public ArchRoom room;
	public WallSide nextInWall;

	WallSide _nextInRoom;
	WallSide _prevInRoom;

	// Setting one link also sets the link back, as the room's ring is walked both ways.
	public WallSide nextInRoom
	{
		get { return _nextInRoom; }
		set
		{
			if (_nextInRoom == value)
				return;
			// The old next is cleared only if it still points back, so a one-sided link set
			// elsewhere is not broken.
			if (_nextInRoom != null && _nextInRoom._prevInRoom == this)
				_nextInRoom._prevInRoom = null;
			if (value != null)
			{
				// A face has one predecessor. Linking value here cuts it loose from the face that
				// led to it before, and that face is left with no next.
				if (value._prevInRoom != null && value._prevInRoom._nextInRoom == value)
					value._prevInRoom._nextInRoom = null;
				value._prevInRoom = this;
			}
			_nextInRoom = value;
		}
	}

	public WallSide prevInRoom
	{
		get { return _prevInRoom; }
		set
		{
			if (_prevInRoom == value)
				return;
			if (_prevInRoom != null && _prevInRoom._nextInRoom == this)
				_prevInRoom._nextInRoom = null;
			if (value != null)
			{
				// This mirrors nextInRoom: value's old next loses its back link, so value leads
				// only to this face.
				if (value._nextInRoom != null && value._nextInRoom._prevInRoom == value)
					value._nextInRoom._prevInRoom = null;
				value._nextInRoom = this;
			}
			_prevInRoom = value;
		}
	}

	// Curve of this face, kept in step with its end points, radius and direction of turn.
	class SideCurveUser : ICurveUser
	{
		public WallSide side;
		public Vector3 GetCurveStart() { return Flat(side.start); }
		public Vector3 GetCurveEnd() { return Flat(side.end); }
		public Vector3 GetChordDirection() { return side.ChordDir(); }
		public string GetCurveName() { return side.name; }
	}

	Curve _curve;

	AreaMesh _areaMesh;
	public AreaMesh areaMesh
	{
		get
		{
			if (_areaMesh == null)
				_areaMesh = AreaMesh.AddOrGet(gameObject).SetDependency(new WallSideAreaMesh { wallSide = this });
			return _areaMesh;
		}
	}

	public GameObject selectionObjectGO { get { return gameObject; } }

	public Skirting skirting
	{
		get { WallVec wv = GetWallVec(); return wv != null ? wv.skirting : null; }
	}

	public Skirting cornice
	{
		get { WallVec wv = GetWallVec(); return wv != null ? wv.cornice : null; }
	}

	public float startHeight { get { return WallHeightAt(WhichEnd.Start); } }
	public float endHeight { get { return WallHeightAt(WhichEnd.End); } }
	public float startCeilingHeight { get { return CeilingHeightAt(WhichEnd.Start); } }
	public float endCeilingHeight { get { return CeilingHeightAt(WhichEnd.End); } }

	public float spanLength
	{
		get
		{
			float length = 0;
			// The sum starts from the start of the span, so every face of the span gives the same
			// total.
			WallSide side = StartOfSpan(false);
			// This bounds the walk if the span ever leads back round. Spans hold only straight
			// faces, so summing chord lengths is enough.
			int safety = 1000;
			while (side != null && safety-- > 0)
			{
				length += side.Length();
				side = side.NextInSpan(false);
			}
			return length;
		}
	}

	public string description
	{
		get
		{
			string desc = Name("f2") + (isCap ? ", cap" : "") + (IsCurved() ? ", rad " + radius.ToString("f3") + (arcClockwise ? " clock" : " anticlock") : "");
			desc += ", wall " + (wall != null ? wall.name : "null") + ", room " + (room != null ? room.name : "null");
			return desc;
		}
	}

	//===================================================================
	// Creation and deletion

	public static WhichEnd OtherEnd(WhichEnd whichEnd)
	{
		if (whichEnd == WhichEnd.Start)
			return WhichEnd.End;
		if (whichEnd == WhichEnd.End)
			return WhichEnd.Start;
		// Middle maps to itself.
		return whichEnd;
	}

	// Makes a face of a wall from the wall-side prefab. copyFrom (the face a cap follows, say) passes on its room;
	// with copyGeometry its end points and curve too.
	public static WallSide Create(string name, bool isCap, Wall wall, WallSide copyFrom, bool copyGeometry, float radius, bool arcClockwise, int multId)
	{
		GameObject go = Multiplayer.Instantiate(ReadIFC.self.wallSidePrefab, name, Holder(wall));
		if (go == null)
			return null;
		// Only a non-negative multId is applied; -1 means none.
		if (multId >= 0)
			Multiplayer.SetNetId(go, multId);

		WallSide side = go.GetComponent<WallSide>();
		if (side == null)
			side = go.AddComponent<WallSide>();
		// Init clears the prefab component's values before the fields below are set.
		side.Init();
		side.name = name;
		side.wall = wall;
		side.isCap = isCap;
		side.radius = radius;
		side.arcClockwise = arcClockwise;
		if (copyFrom != null)
		{
			side.room = copyFrom.room;
			// Copied geometry overrides the radius and turn passed in.
			if (copyGeometry)
			{
				side.SetEndPoints(copyFrom.start, copyFrom.end);
				side.radius = copyFrom.radius;
				side.arcClockwise = copyFrom.arcClockwise;
			}
		}
		return side;
	}

	public static WallSide Create(string name, Vector3 start, Vector3 end, bool isCap, Wall wall, ArchRoom room, WallSide copyFrom, bool copyGeometry, float radius, bool arcClockwise)
	{
		WallSide side = Create(name, isCap, wall, copyFrom, copyGeometry, radius, arcClockwise, -1);
		if (side == null)
			return null;
		// Explicit end points replace any copied ones. A non-null room replaces the copied room.
		side.SetEndPoints(start, end);
		if (room != null)
			side.room = room;
		return side;
	}

	// Resets a face made from the prefab.
	public void Init()
	{
		radius = -1f;
		arcClockwise = true;
		isCap = false;
		discard = false;
		discardLater = false;
		nextInWall = null;
		// The backing fields are reset directly. The setters would also clear links on whatever
		// faces these fields held.
		_nextInRoom = null;
		_prevInRoom = null;
		room = null;
		dir = Vector3.right;
		gameObject.tag = "WallSide";
	}

	// Removes a face from its wall and room and destroys it. Objects it holds go back to the wall, which puts
	// them on its remaining faces. With relinkRoom the faces before and after it in the room are joined.
	public static void DeleteWallSide(WallSide side, bool relinkRoom)
	{
		if (side == null)
			return;

		Wall owner = side.wall;
		if (owner != null)
		{
			// The loop runs backwards because each reparented child leaves this list, and a
			// forward index would skip the child after it.
			for (int i = side.transform.childCount - 1; i >= 0; i--)
			{
				Transform child = side.transform.GetChild(i);
				if (child.GetComponent<ObjectInfo>() != null)
					child.SetParent(owner.transform, true);
			}
			if (owner.wallVecs != null)
			{
				for (int i = 0; i < owner.wallVecs.Length; i++)
				{
					// No vector may keep pointing at a face that is about to be destroyed.
					if (owner.wallVecs[i] != null && owner.wallVecs[i].wallSide == side)
						owner.wallVecs[i].SetWallSide(null);
				}
			}
		}

		// The neighbours are read before RemoveFromLists unlinks them both ways, since relinking
		// afterwards needs them.
		WallSide prev = side.prevInRoom;
		WallSide next = side.nextInRoom;
		side.RemoveFromLists();
		// A face alone in its room links to itself, so there is nothing to rejoin.
		if (relinkRoom && prev != null && next != null && prev != side && next != side)
			prev.nextInRoom = next;

		Utils.DestroyObject(side.gameObject);
	}

	// Takes this face out of its wall's ring and its room's ring.
	public void RemoveFromLists()
	{
		if (wall != null && nextInWall != null)
		{
			WallSide prev = PrevInWall();
			// Either the face is the only one in the ring, or the ring does not lead back to it.
			// In both cases the wall loses its first face rather than keeping a removed one.
			if (nextInWall == this || prev == null)
			{
				if (wall.firstSide == this)
					wall.firstSide = null;
			}
			else
			{
				prev.nextInWall = nextInWall;
				if (wall.firstSide == this)
					wall.firstSide = nextInWall;
			}
		}
		// This also covers a face that is the wall's first face but was never linked into a ring.
		if (wall != null && wall.firstSide == this)
			wall.firstSide = null;
		nextInWall = null;

		// These are read before the links are cleared. The room's first face moves on to the next
		// face, or to null when this face was alone.
		WallSide prevRoom = _prevInRoom;
		WallSide nextRoom = _nextInRoom;
		if (room != null && room.firstSide == this)
			room.firstSide = (nextRoom != null && nextRoom != this) ? nextRoom : null;
		// Clearing goes through the setters, so both neighbours lose their links to this face too.
		// They are not joined to each other here.
		nextInRoom = null;
		prevInRoom = null;
	}

	public void SetEndPoints(Vector3 newStart, Vector3 newEnd)
	{
		start = newStart;
		end = newEnd;
		Vector3 chord = Flat(newEnd - newStart);
		// When the ends coincide to within eps, dir keeps its last value. A zero-length face still
		// has a direction for normals and spans.
		if (chord.magnitude > eps)
			dir = chord.normalized;

		// The stable face's end points are the ones lengths are locked and spread from; they follow the face,
		// except while a curve edit holds them (Wall.lockStableCurveSides).
		WallVec wallVec = GetWallVec();
		// Caps never feed the stable points.
		if (!isCap && wallVec != null && wallVec.isStableSide && Wall.lockStableCurveSides == LockStableSide.Off)
			UpdateStableSidePoints();
	}

	public void SetRoom(ArchRoom newRoom)
	{
		room = newRoom;
		if (newRoom != null && newRoom.firstSide == null)
			newRoom.firstSide = this;
	}

	public void SetNextInRoom(WallSide next)
	{
		nextInRoom = next;
	}

	// Called when the wall vector of this face changed its connections.
	public void OnUpdateWallVec()
	{
		WallVec wallVec = GetWallVec();
		if (wallVec != null && !isCap)
			room = wallVec.room;
		// A mesh made later is bound in the getter, so only an existing mesh is re-pointed here.
		if (_areaMesh != null)
			_areaMesh.SetDependency(new WallSideAreaMesh { wallSide = this });
	}

	//===================================================================
	// The wall's ring of faces

	public void PreAdd()
	{
		if (wall != null && nextInWall != null)
			RemoveFromWall();
	}

	// Faces are kept under their storey's wall-side holder, so that their storey-space meshes sit in place.
	public void PostAdd()
	{
		Transform holder = Holder(wall);
		// Only an unparented face is moved, since Create already places faces under the holder.
		if (holder != null && transform.parent == null)
		{
			transform.SetParent(holder, false);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
	}

	static Transform Holder(Wall wall)
	{
		if (wall == null)
			return null;
		if (wall.storey != null && wall.storey.wallSides != null)
			return wall.storey.wallSides;
		return wall.transform.parent;
	}

	void RemoveFromWall()
	{
		WallSide prev = PrevInWall();
		if (prev != null && prev != this)
			prev.nextInWall = nextInWall;
		if (wall.firstSide == this)
			wall.firstSide = (nextInWall != null && nextInWall != this) ? nextInWall : null;
		nextInWall = null;
	}

	public WallSide PrevInWall()
	{
		if (nextInWall == null)
			return null;
		WallSide side = this;
		int safety = 1000;
		// The walk goes forward round the ring, at most 1000 steps, to the face that points at
		// this one. It gives null if the ring never comes back.
		while (side.nextInWall != null && side.nextInWall != this && safety-- > 0)
			side = side.nextInWall;
		return side.nextInWall == this ? side : null;
	}

	// Puts side into this face's wall just before this face.
	public void InsertSideToWall(WallSide side)
	{
		if (side == null || side == this)
			return;
		// Side leaves its old ring first. This matters when side is in this ring, because
		// PrevInWall could otherwise return side itself.
		side.PreAdd();
		// A face with no ring is its own predecessor, so the two faces form a two-face ring.
		WallSide prev = PrevInWall() ?? this;
		prev.nextInWall = side;
		side.nextInWall = this;
		if (nextInWall == null)
			nextInWall = side;
		side.wall = wall;
		side.PostAdd();
	}

	// Puts side into this face's wall just after this face.
	public void AppendSideToWall(WallSide side)
	{
		if (side == null || side == this)
			return;
		side.PreAdd();
		// For a lone face, side points back to it, making a two-face ring.
		side.nextInWall = nextInWall ?? this;
		nextInWall = side;
		side.wall = wall;
		side.PostAdd();
	}

	//===================================================================
	// The room's ring of faces

	// Puts side into this face's room just before this face.
	public void InsertSideToRoom(WallSide side)
	{
		if (side == null || side == this)
			return;
		WallSide prev = prevInRoom;
		// With no back link, the predecessor is found by walking forward. In an open chain that is
		// the chain's last face, so the insert closes the chain into a ring.
		if (prev == null)
		{
			prev = this;
			int safety = 1000;
			while (prev.nextInRoom != null && prev.nextInRoom != this && safety-- > 0)
				prev = prev.nextInRoom;
		}
		// This setter clears this face's back link to prev. The next line sets it again, to side.
		prev.nextInRoom = side;
		side.nextInRoom = this;
		side.room = room;
	}

	// Puts side into this face's room just after this face.
	public void AppendSideToRoom(WallSide side)
	{
		if (side == null || side == this)
			return;
		// The old next is read first: the setter below clears its back link, and side then takes
		// it over.
		WallSide next = nextInRoom;
		nextInRoom = side;
		side.nextInRoom = next;
		side.room = room;
		if (room != null && room.firstSide == null)
			room.firstSide = this;
	}

	bool IsHidden()
	{
		return wall != null && wall.internalHeight <= eps;
	}

	public WallSide NextInRoom(bool skipHidden = false, bool skipCaps = false)
	{
		WallSide side = nextInRoom;
		int safety = 1000;
		// If every other face is skipped, the walk comes back round and returns this face.
		while (side != null && side != this && ((skipCaps && side.isCap) || (skipHidden && side.IsHidden())) && safety-- > 0)
			side = side.nextInRoom;
		return side;
	}

	public WallSide PrevInRoom(bool skipHidden = false, bool skipCaps = false)
	{
		WallSide side = prevInRoom;
		int safety = 1000;
		while (side != null && side != this && ((skipCaps && side.isCap) || (skipHidden && side.IsHidden())) && safety-- > 0)
			side = side.prevInRoom;
		return side;
	}

	// Walks round the room from the face into a junction to the next face with a skirting line;
	// PrevEnteringJunction goes the other way.
	public WallSide NextLeavingJunction()
	{
		return NextInRoom(false, true);
	}

	public WallSide PrevEnteringJunction()
	{
		return PrevInRoom(false, true);
	}

	// The next face round the room if it runs the same way (and, if asked, along the same line).
	public WallSide ParallelNextInRoom(bool mustBeCollinear)
	{
		WallSide next = NextInRoom(false, true);
		if (next == null || next == this || IsCurved() || next.IsCurved())
			return null;
		// AlmostParallel does not tell opposite directions apart, so the dot product keeps only
		// faces running the same way.
		if (!Utils.AlmostParallel(dir, next.dir) || Vector3.Dot(dir, next.dir) <= 0)
			return null;
		// The offset of next's start from this face's end, measured along the normal, must be
		// within eps for both to lie on one line.
		if (mustBeCollinear && Mathf.Abs(Vector3.Dot(Flat(next.start - end), GetNormal(end))) > eps)
			return null;
		return next;
	}

	public bool IsNeighbour(WallSide other)
	{
		if (other == null || other == this)
			return false;
		return nextInRoom == other || prevInRoom == other || NextInRoom(false, true) == other || PrevInRoom(false, true) == other;
	}

	// Whether the face runs on past the joint at the given end into another wall's face.
	public bool IsConnected(WhichEnd whichEnd)
	{
		if (whichEnd == WhichEnd.Middle)
		{
			WallVec wallVec = GetWallVec();
			return wallVec != null && wallVec.isSpan;
		}
		WallSide other = whichEnd == WhichEnd.Start ? prevInRoom : nextInRoom;
		// The neighbour at that end must belong to another wall; a cap or face of the same wall
		// does not count.
		return other != null && other.wall != wall;
	}

	// Corners where the wall turns away from the room, so that the corner juts into it.
	public bool IsJoinConvex(WallSide next)
	{
		if (next == null)
			return false;
		Vector2 d0 = Utils.To2D(GetDirection(WhichEnd.End));
		Vector2 d1 = Utils.To2D(next.GetDirection(WhichEnd.Start));
		// Nearly straight joins, with a cross product within eps, count as not convex.
		return Utils.Cross(d0, d1) > eps;
	}

	public bool IsNextJoinConvex()
	{
		return IsJoinConvex(NextInRoom(false, true));
	}

	public bool IsPrevJoinConvex()
	{
		WallSide prev = PrevInRoom(false, true);
		return prev != null && prev.IsJoinConvex(this);
	}

	//===================================================================
	// Spans: runs of straight faces along one line

	public WallSide NextInSpan(bool skipHidden)
	{
		return SpanNeighbour(true, skipHidden);
	}

	WallSide SpanNeighbour(bool forwards, bool skipHidden)
	{
		if (isCap || IsCurved())
			return null;
		WallSide other = forwards ? NextInRoom(skipHidden, false) : PrevInRoom(skipHidden, false);
		if (other == null || other == this || other.isCap || other.IsCurved())
			return null;
		// A span needs faces running the same way, with the gap across them (along the straight
		// normal) within eps.
		if (!Utils.AlmostParallel(dir, other.dir) || Vector3.Dot(dir, other.dir) <= eps)
			return null;
		Vector3 gap = forwards ? Flat(other.start - end) : Flat(start - other.end);
		if (Mathf.Abs(Vector3.Dot(gap, GetNormal(start))) > eps)
			return null;
		return other;
	}

	public WallSide StartOfSpan(bool skipHidden)
	{
		WallSide side = this;
		int safety = 1000;
		WallSide prev;
		// The check prev != this stops a span that leads back to this face.
		while ((prev = side.SpanNeighbour(false, skipHidden)) != null && prev != this && safety-- > 0)
			side = prev;
		return side;
	}

	public WallSide EndOfSpan(bool skipHidden, WhichEnd whichEnd = WhichEnd.End)
	{
		if (whichEnd == WhichEnd.Start)
			return StartOfSpan(skipHidden);
		WallSide side = this;
		int safety = 1000;
		WallSide next;
		while ((next = side.SpanNeighbour(true, skipHidden)) != null && next != this && safety-- > 0)
			side = next;
		return side;
	}

	public bool IsSameSpan(WallSide other, bool skipHidden)
	{
		if (other == null)
			return false;
		return StartOfSpan(skipHidden) == other.StartOfSpan(skipHidden);
	}

	//===================================================================
	// Links to the wall's model

	// The wall vector this face belongs to; a cap belongs to the vector whose face it follows or leads.
	public WallVec GetWallVec()
	{
		if (wall == null || wall.wallVecs == null)
			return null;
		WallVec[] vecs = wall.wallVecs;
		for (int i = 0; i < vecs.Length; i++)
		{
			if (vecs[i] != null && vecs[i].wallSide == this)
				return vecs[i];
		}
		// A cap has no vector of its own. It takes the vector of the face before it in the room
		// (the cap sits at that face's end), or else of the face after it.
		if (isCap)
		{
			for (int i = 0; i < vecs.Length; i++)
			{
				if (vecs[i] != null && vecs[i].wallSide != null && vecs[i].wallSide == _prevInRoom)
					return vecs[i];
			}
			for (int i = 0; i < vecs.Length; i++)
			{
				if (vecs[i] != null && vecs[i].wallSide != null && vecs[i].wallSide == _nextInRoom)
					return vecs[i];
			}
			return null;
		}
		// A face that no vector names takes the vector of its geometric side. The index is 0 or 1
		// and is checked against the array length.
		int index = GeometricSideIndex();
		return index < vecs.Length ? vecs[index] : null;
	}

	// Side 0 runs along the wall from its start to its end, side 1 runs back.
	public int GetSideIndex()
	{
		if (wall != null && wall.wallVecs != null)
		{
			for (int i = 0; i < wall.wallVecs.Length; i++)
			{
				if (wall.wallVecs[i] != null && wall.wallVecs[i].wallSide == this)
					return i;
			}
			if (isCap)
			{
				WallVec wallVec = GetWallVec();
				if (wallVec != null)
					return wallVec.sideIndex;
			}
		}
		return GeometricSideIndex();
	}

	int GeometricSideIndex()
	{
		if (wall == null)
			return 0;
		Vector3 along = wall.transform.right;
		WallVec[] vecs = wall.wallVecs;
		if (vecs != null && vecs.Length > 1 && vecs[0] != null && vecs[1] != null && vecs[0].startJoint != null && vecs[1].startJoint != null)
		{
			// Side 1 runs back, so its start joint is at the wall's end and this chord runs the
			// wall's way. transform.right is used only when the joints are missing or coincide.
			Vector3 chord = Flat(vecs[1].startJoint.pt - vecs[0].startJoint.pt);
			if (chord.magnitude > eps)
				along = chord;
		}
		// For example, on a wall along +x, a face chord of (-1, 0, 0) gives a dot of -1, so the
		// face is side 1. A face across the wall (dot 0) counts as side 0.
		return Vector3.Dot(ChordDir(), Flat(along)) >= 0 ? 0 : 1;
	}

	public int GetIndexWithinWall()
	{
		return new WallSideRef(this).GetIndexWithinWall();
	}

	public WallJoint GetJoint(WhichEnd whichEnd)
	{
		WallVec wallVec = GetWallVec();
		if (wallVec == null)
			return null;
		if (isCap)
			return IsEndCapOf(wallVec) ? wallVec.endJoint : wallVec.startJoint;
		return whichEnd == WhichEnd.Start ? wallVec.startJoint : wallVec.endJoint;
	}

	bool IsEndCapOf(WallVec wallVec)
	{
		// A cap that follows the vector's face sits at that vector's end; any other cap sits at
		// its start.
		return wallVec.wallSide != null && wallVec.wallSide == _prevInRoom;
	}

	public Storey GetStorey()
	{
		return wall != null ? wall.storey : null;
	}

	public bool IsInterior()
	{
		return room != null && room.isInterior;
	}

	public bool IsLocked()
	{
		WallVec wallVec = GetWallVec();
		return wallVec != null && wallVec.IsLocked();
	}

	public bool MatchesLockedLength()
	{
		WallVec wallVec = GetWallVec();
		return wallVec == null || wallVec.MatchesLockedLength();
	}

	public void UnlockLength()
	{
		WallVec wallVec = GetWallVec();
		if (wallVec != null)
			wallVec.UnlockLength();
	}

	public float PredictSnappedSideOffset()
	{
		WallVec wallVec = GetWallVec();
		return wallVec != null ? wallVec.PredictSnappedSideOffset() : 0f;
	}

	// Sets this face's length by moving the given end (see WallVec.SetSideLength).
	public bool SetLength(float length, WhichEnd whichEnd, int options = WallVec.DefaultSetLengthOptions)
	{
		WallVec wallVec = GetWallVec();
		if (wallVec == null || isCap)
			return false;
		return wallVec.SetSideLength(length, whichEnd, options);
	}

	// Sets the rise (the z extent) or the run (the x extent) of a diagonal face by moving the given end.
	public bool SetRiseOrRun(float value, RiseOrRun riseOrRun, WhichEnd whichEnd)
	{
		WallVec wallVec = GetWallVec();
		if (wallVec == null || isCap)
			return false;
		return wallVec.SetRiseOrRun(value, riseOrRun, whichEnd);
	}

	// The run goes along x from the start to the corner below the end, the rise along z from there to the end.
	public void GetRisePoints(out Vector3 riseStart, out Vector3 riseEnd)
	{
		riseStart = new Vector3(end.x, start.y, start.z);
		riseEnd = end;
	}

	public void GetRunPoints(out Vector3 runStart, out Vector3 runEnd)
	{
		runStart = start;
		runEnd = new Vector3(end.x, start.y, start.z);
	}

	public void UpdateStableSidePoints()
	{
		WallVec wallVec = GetWallVec();
		if (wallVec == null)
			return;
		wallVec.SetStableSidePt(WhichEnd.Start, start, false);
		wallVec.SetStableSidePt(WhichEnd.End, end, true);
	}

	//===================================================================
	// Mouldings and openings

	public bool HasSkirtingBoard(bool isCornice)
	{
		Skirting s = isCornice ? cornice : skirting;
		return s != null && s.isEnabled && !IsHidden();
	}

	public bool HasArchs()
	{
		if (isCap || wall == null || wall.openings == null)
			return false;
		int index = GetSideIndex();
		foreach (Opening opening in wall.openings)
		{
			if (opening.arch != null && index < opening.arch.Length && opening.arch[index] != null && opening.arch[index].isEnabled)
				return true;
		}
		return false;
	}

	public bool HasSill()
	{
		if (isCap || wall == null || wall.openings == null)
			return false;
		int index = GetSideIndex();
		foreach (Opening opening in wall.openings)
		{
			if (opening.sill != null && index < opening.sill.Length && opening.sill[index] != null && opening.sill[index].isEnabled)
				return true;
		}
		return false;
	}

	public float GetSkirtingHeight()
	{
		Skirting s = skirting;
		return s != null ? s.GetHeight() : 0f;
	}

	public float GetCorniceHeight()
	{
		Skirting s = cornice;
		return s != null ? s.GetHeight() : 0f;
	}

	// How far the mouldings stand out from the face between two distances along it and two heights.
	public float MaxMouldingDepth(float startDist, float endDist, float bottomY, float topY, bool ignoreMouldings)
	{
		if (ignoreMouldings)
			return 0f;
		float arcLength = ArcLength();
		// A range is skipped only when it lies wholly off the face; a range partly on it counts.
		if (Mathf.Max(startDist, endDist) < -eps || Mathf.Min(startDist, endDist) > arcLength + eps)
			return 0f;

		// The heights given are in world space: measure them from the floor of this face's storey.
		Storey storey = GetStorey();
		float floorY = storey != null ? storey.GetElevation() : 0f;
		float bottom = bottomY - floorY;
		float top = topY - floorY;

		float depth = 0f;
		// The skirting top is raised by the room's floorHeightOffset.
		float skirtingTop = (room != null ? room.floorHeightOffset : 0f) + GetSkirtingHeight();
		if (HasSkirtingBoard(false) && bottom < skirtingTop)
			depth = Mathf.Max(depth, skirting.GetDepth());
		if (HasSkirtingBoard(true))
		{
			// The lower ceiling end decides where the cornice begins along the whole face.
			float ceiling = Mathf.Min(startCeilingHeight, endCeilingHeight);
			if (top > ceiling - GetCorniceHeight())
				depth = Mathf.Max(depth, cornice.GetDepth());
		}
		return depth;
	}

	// Whether an opening is wider than this face.
	public bool IsShorterThanOpening(Opening opening)
	{
		if (opening == null)
			return false;
		// Lengths within eps of each other count as not shorter.
		return ArcLength() < opening.ArcWidth() - eps;
	}

	//===================================================================
	// Heights

	float WallHeightAt(WhichEnd whichEnd)
	{
		WallVec wallVec = GetWallVec();
		if (wallVec == null)
			return wall != null ? wall.internalHeight : 0f;
		if (isCap)
			return wallVec.GetHeight(IsEndCapOf(wallVec) ? WhichEnd.End : WhichEnd.Start);
		return wallVec.GetHeight(whichEnd);
	}

	float CeilingHeightAt(WhichEnd whichEnd)
	{
		WallJoint joint = GetJoint(whichEnd);
		// Only a positive joint ceiling height overrides. Zero or less falls through to the
		// storey, then to the wall height.
		if (joint != null && joint.ceilingHeight > 0f)
			return joint.ceilingHeight;
		Storey storey = GetStorey();
		if (storey != null)
			return storey.GetCeilingHeight();
		return WallHeightAt(whichEnd);
	}

	public float GetHeight(WhichEnd whichEnd, bool ceilingHeight = false)
	{
		return ceilingHeight ? CeilingHeightAt(whichEnd) : WallHeightAt(whichEnd);
	}

	public float GetStartHeight(bool withWallHeight, bool withCeilingHeight)
	{
		if (withWallHeight)
			return startHeight;
		if (withCeilingHeight)
			return startCeilingHeight;
		return 0f;
	}

	public float GetEndHeight(bool withWallHeight, bool withCeilingHeight)
	{
		if (withWallHeight)
			return endHeight;
		if (withCeilingHeight)
			return endCeilingHeight;
		return 0f;
	}

	public Vector3 GetPtWithHeight(Vector3 pt, WhichEnd whichEnd, bool withWallHeight, bool withCeilingHeight)
	{
		pt.y = whichEnd == WhichEnd.Start ? GetStartHeight(withWallHeight, withCeilingHeight) : GetEndHeight(withWallHeight, withCeilingHeight);
		return pt;
	}

	// Wall height at a distance along the wall (from the wall's start, in its parametric space).
	public float GetHeightAtWallDist(float wallDist)
	{
		if (wall == null)
			return 0f;
		return wall.GetHeightAtDist(wallDist);
	}

	// Ceiling height above a point along the face.
	public float GetCeilingHeight(Vector3 pos)
	{
		// The ratio is clamped, so points beyond the ends take the end heights.
		float ratio = Mathf.Clamp01(ArcRatio(pos));
		return Mathf.Lerp(startCeilingHeight, endCeilingHeight, ratio);
	}

	//===================================================================
	// Geometry

	static Vector3 Flat(Vector3 v)
	{
		v.y = 0;
		return v;
	}

	Vector3 ChordDir()
	{
		Vector3 chord = Flat(end - start);
		if (chord.magnitude > eps)
			return chord.normalized;
		// A degenerate chord falls back to the kept dir.
		return Flat(dir).normalized;
	}

	public bool IsCurved()
	{
		// A cap counts as straight even when it has a radius.
		return !isCap && radius > 0f;
	}

	public bool IsCurvedConvex()
	{
		return !arcClockwise;
	}

	public bool IsDiagonal()
	{
		if (isCap || IsCurved())
			return false;
		Vector3 d = ChordDir();
		// The tolerance applies to the unit-vector components. (0.995, 0, 0.0998) is diagonal,
		// while (0.99996, 0, 0.009) is not.
		return !Utils.AlmostZero(d.x, 0.01f) && !Utils.AlmostZero(d.z, 0.01f);
	}

	// Centre of a curved face: its wall's arc centre, or, for a face on its own, the centre that its chord,
	// radius and direction of turn give.
	Vector3 ArcCentre()
	{
		if (wall != null && wall.wallVecs != null && wall.wallVecs[0] != null && wall.wallVecs[0].startJoint != null
			&& wall.wallVecs[1] != null && wall.wallVecs[1].startJoint != null && wall.wallVecs[0].IsCurved())
			return Flat(wall.arcCentre);

		Vector3 a = Flat(start), b = Flat(end);
		float half = (b - a).magnitude / 2;
		// A radius shorter than half the chord cannot reach both ends, so half the chord is used
		// and the centre lands on the chord's midpoint (h = 0). For example, chord 4 and radius
		// 2.5 give half 2 and h = 1.5.
		float r = Mathf.Max(radius, half);
		float h = Mathf.Sqrt(Mathf.Max(0f, r * r - half * half));
		// Clock90 of the direction points into the room. Clockwise (concave) faces therefore have
		// their centre on the room side, and anticlockwise faces have it behind the wall.
		Vector3 towardsCentre = Utils.Clock90(ChordDir());
		if (!arcClockwise)
			towardsCentre = -towardsCentre;
		return (a + b) / 2 + towardsCentre * h;
	}

	public Curve GetCurve()
	{
		// The curve reads the end points live, but the centre and radius are refreshed only here,
		// so go through GetCurve rather than _curve.
		if (_curve == null)
			_curve = new Curve(new SideCurveUser { side = this }, DefineCurveUsing.Radius);
		if (IsCurved())
		{
			_curve.arcCentre = ArcCentre();
			_curve.radius = radius;
			_curve.arcClockwise = arcClockwise;
		}
		else
		{
			_curve.radius = -1f;
			_curve.arcClockwise = arcClockwise;
		}
		return _curve;
	}

	public float Length()
	{
		return Vector3.Dot(Flat(end - start), ChordDir());
	}

	// Distance of a point along the chord from the start.
	public float Dist(Vector3 pt)
	{
		return Vector3.Dot(Flat(pt - start), ChordDir());
	}

	public float ArcDist(Vector3 pt)
	{
		return GetCurve().ArcDist(Flat(pt));
	}

	public float ArcLength()
	{
		return IsCurved() ? GetCurve().ArcLength() : Length();
	}

	public float ArcRatio(Vector3 pt)
	{
		float length = ArcLength();
		if (Utils.AlmostZero(length, eps))
			return 0f;
		return IsCurved() ? GetCurve().ArcRatio(Flat(pt)) : Dist(pt) / length;
	}

	public float GetArcHeight()
	{
		return IsCurved() ? GetCurve().arcHeight : 0f;
	}

	// The distance of the face from its wall's reference line (straight, or flattened), or its radius.
	public float RadiusOrNormDist(bool flattened)
	{
		if (IsCurved() && !flattened)
			return radius;
		if (wall == null)
			return 0f;
		return wall.StoreyToWallSpace((start + end) / 2).z;
	}

	public Vector3 GetEndpoint(WhichEnd whichEnd)
	{
		if (whichEnd == WhichEnd.Middle)
			return GetPtAtRatio(0.5f);
		return whichEnd == WhichEnd.Start ? start : end;
	}

	public Vector3 GetPtAtRatio(float ratio, bool modified = true)
	{
		if (!IsCurved())
			return Vector3.Lerp(start, end, ratio);
		Vector3 pt = GetCurve().GetPtAtRatio(ratio, 0f, modified);
		// The curve lies flat, so the height is spread linearly between the ends.
		pt.y = Mathf.Lerp(start.y, end.y, ratio);
		return pt;
	}

	// The point a distance along the face; withWallHeight puts it at the top of the wall there.
	public Vector3 GetPtAtDist(float dist, bool withWallHeight = false)
	{
		float length = ArcLength();
		// For example, arc length 4 and dist 1 give a ratio of 0.25. A zero-length face maps every
		// distance to its start.
		float ratio = Utils.AlmostZero(length, eps) ? 0f : dist / length;
		Vector3 pt = GetPtAtRatio(ratio, false);
		if (withWallHeight)
			pt.y = Mathf.Lerp(startHeight, endHeight, Mathf.Clamp01(ratio));
		return pt;
	}

	public float DistAlongWallFromCentre(Vector3 pt)
	{
		// This is zero at the middle: on a face 4 long, a point 3 along gives 1.
		return ArcDist(pt) - ArcLength() / 2;
	}

	public Vector3 GetPtAtDistFromCentre(float dist, float y)
	{
		Vector3 pt = GetPtAtDist(ArcLength() / 2 + dist);
		pt.y = y;
		return pt;
	}

	// Distances of the face's ends along its wall.
	public void GetDistancesAlongWall(out float wallStart, out float wallEnd)
	{
		if (wall == null)
		{
			wallStart = 0f;
			wallEnd = ArcLength();
			return;
		}
		wallStart = wall.GetDistanceFromWorldPt(start, true);
		wallEnd = wall.GetDistanceFromWorldPt(end, true);
	}

	// The face as a rectangle in its wall's parametric space: along the wall, and from the floor (or the top of
	// the skirting) to the lower ceiling height (or the bottom of the cornice).
	public Rect GetParametricRect(bool withMouldings)
	{
		GetDistancesAlongWall(out float a, out float b);
		// Side 1 runs back along the wall, so its start lies further along than its end.
		if (a > b)
			Utils.Swap(ref a, ref b);
		float bottom = 0f;
		// The top is the lower ceiling end, and never above the wall.
		float top = Mathf.Min(startCeilingHeight, endCeilingHeight);
		if (wall != null)
			top = Mathf.Min(top, wall.internalHeight);
		if (withMouldings)
		{
			bottom += GetSkirtingHeight();
			top -= GetCorniceHeight();
		}
		return Rect.MinMaxRect(a, bottom, b, top);
	}

	// Normal at a point of the face, pointing away from the wall into the room.
	public Vector3 GetNormal(Vector3 pt)
	{
		if (!IsCurved())
			return Utils.Clock90(ChordDir());
		return GetCurve().GetNormal(Flat(pt), false);
	}

	public Vector3 GetDirection(Vector3 pt)
	{
		if (!IsCurved())
			return ChordDir();
		return GetCurve().GetDirection(Flat(pt), false);
	}

	// Direction of the face at one end (the tangent there, for a curved face).
	public Vector3 GetDirection(WhichEnd whichEnd, bool isCornice = false)
	{
		if (!IsCurved())
			return ChordDir();
		return GetDirection(GetEndpoint(whichEnd));
	}

	// Angle (degrees about y) that an object facing out of the face at pos has.
	public float GetAngle(Vector3 pos)
	{
		Vector3 normal = GetNormal(pos);
		// Atan2(x, z) means a normal along +z gives 0 and a normal along +x gives 90.
		return Mathf.Atan2(normal.x, normal.z) * Mathf.Rad2Deg;
	}

	// Signed distance of a point in front of the face (negative behind it, inside the wall).
	public float DistFromWall(Vector3 pt)
	{
		if (!IsCurved())
			return Vector3.Dot(Flat(pt - start), GetNormal(pt));
		return -GetCurve().RadialOffset(Flat(pt));
	}

	public Vector3 GetNearestPt(Vector3 pt)
	{
		Vector3 result;
		if (!IsCurved())
		{
			Vector3 normal = GetNormal(pt);
			result = pt - Vector3.Dot(Flat(pt - start), normal) * normal;
		}
		else
		{
			Vector3 c = ArcCentre();
			Vector3 radial = Flat(pt - c);
			// A point at the centre has no radial direction, so the start's direction is used and
			// a zero vector is never normalized.
			if (radial.magnitude < eps)
				radial = Flat(start - c);
			result = c + radial.normalized * radius;
		}
		// Only xz is projected; the height of pt is kept.
		result.y = pt.y;
		return result;
	}

	public Vector3 GetNearestPtClamped(Vector3 pt)
	{
		Vector3 nearest = GetNearestPt(pt);
		float ratio = ArcRatio(nearest);
		// Outside the face, the nearest end is taken instead, still at pt's height.
		if (ratio < 0f || ratio > 1f)
		{
			nearest = GetPtAtRatio(Mathf.Clamp01(ratio), false);
			nearest.y = pt.y;
		}
		return nearest;
	}

	// The corner with the next face round the room, each face moved into the room by its offset.
	public void GetNextCornerPoint(out Vector3 pt, float offset, float nextOffset)
	{
		WallSide next = NextInRoom(false, true);
		Vector3 p0 = end + GetNormal(end) * offset;
		Vector3 d0 = GetDirection(WhichEnd.End);
		if (next == null)
		{
			pt = p0;
			return;
		}
		Vector3 p1 = next.start + next.GetNormal(next.start) * nextOffset;
		Vector3 d1 = next.GetDirection(WhichEnd.Start);
		if (!Utils.IsectRaysXZ(out pt, p0, d0, p1, d1))
			pt = (p0 + p1) / 2;
		pt.y = end.y;
	}

	// Intersection of the lines (or arcs) of two faces, extended as mayExtend allows.
	public bool GetIntersectionPt(out Vector3 isectPt, WhichEnd whichEnd, WallSide other, Vector3? keepPt = null,
		MayExtend mayExtend = MayExtend.Both, float offset = 0f, float otherOffset = 0f)
	{
		if (other == null)
		{
			isectPt = GetEndpoint(whichEnd);
			return false;
		}
		// A cap runs across the end of its wall: the wall's thickness gives it no offset.
		return GetCurve().GetIntersectionPt(out isectPt, whichEnd, other.GetCurve(), keepPt, mayExtend,
			isCap ? 0f : offset, other.isCap ? 0f : otherOffset);
	}

	// Splits this face at a point: this face keeps the part up to the point, the new face (after it in the wall
	// and the room) takes the rest.
	public WallSide Split(Vector3 pt)
	{
		// copyFrom passes on only the room here, since the new face covers just the part after pt.
		WallSide newSide = Create(name + "_split", isCap, wall, this, false, radius, arcClockwise, -1);
		if (newSide == null)
			return null;
		// The old end is kept before SetEndPoints shortens this face.
		Vector3 oldEnd = end;
		newSide.SetEndPoints(pt, oldEnd);
		// Dir is copied so a split at the very end, giving a zero-length new face, still has a
		// direction.
		newSide.dir = dir;
		SetEndPoints(start, pt);
		newSide.discard = discard;
		newSide.discardLater = discardLater;
		if (wall != null)
			AppendSideToWall(newSide);
		// Setting nextInRoom clears the old next's back link, and the following line restores it
		// from newSide.
		WallSide next = nextInRoom;
		nextInRoom = newSide;
		newSide.nextInRoom = next;
		newSide.room = room;
		return newSide;
	}

	// From a face leaving a junction, the face whose next in the room is the next wall face leaving it: the face
	// of the same wall that comes into the junction (the other side of the wall), or, where that face is followed
	// by caps (a free end), the last of them.
	public WallSide FindSideEndingAt(ref Vector3 endPt, ref bool overlapT)
	{
		// This is always false here, and endPt is set only when a face is found.
		overlapT = false;
		WallSide side = PrevInWall();
		int safety = 1000;
		// The walk goes backwards round the wall past caps and discarded faces. The single counter
		// bounds both walks together.
		while (side != null && side != this && (side.isCap || side.discard) && safety-- > 0)
			side = side.PrevInWall();
		if (side == null || side == this)
			return null;
		// It then moves forward through any caps that follow in the room, ending on the last one.
		while (side.nextInRoom != null && side.nextInRoom != this && side.nextInRoom.isCap && safety-- > 0)
			side = side.nextInRoom;
		endPt = side.end;
		return side;
	}

	// Number of straight pieces the face is drawn with.
	public int NumSubdivs()
	{
		if (!IsCurved())
			return 1;
		Vector3 c = ArcCentre();
		// The angles come out of the call but are not needed.
		return Utils.ArcNumSubdivs(out float a0, out float a1, Flat(start) - c, Flat(end) - c, arcClockwise);
	}

	// Whether an object outline (in xz) lies across the face's line, partly in front and partly behind.
	public bool OutlineStraddlesWall(ref Vector2[] outline)
	{
		if (outline == null || outline.Length == 0)
			return false;
		bool inFront = false, behind = false;
		for (int i = 0; i < outline.Length; i++)
		{
			Vector3 p = Utils.To3D(outline[i], 0f);
			float ratio = ArcRatio(p);
			// Outline points beyond the face's ends are ignored. Points within eps of the line
			// count as neither in front nor behind.
			if (ratio < -eps || ratio > 1 + eps)
				continue;
			float d = DistFromWall(p);
			if (d > eps)
				inFront = true;
			else if (d < -eps)
				behind = true;
		}
		return inFront && behind;
	}

	// The point of the wall span (from spanStart to spanEnd) nearest to an object outline, limited to where the
	// neighbouring faces leave the span. Returns whether the object faces the span (its nearest point lies in
	// front of it).
	public static bool GetNearestPtConstrainedByNeighbours(ref Vector2[] outline, WallSide spanStart, WallSide spanEnd, out Vector3 wallPt, out int outlineIndex)
	{
		wallPt = spanStart != null ? spanStart.start : Vector3.zero;
		outlineIndex = 0;
		if (outline == null || outline.Length == 0 || spanStart == null)
			return false;
		// With no end given, only spanStart is searched.
		if (spanEnd == null)
			spanEnd = spanStart;

		float bestDist = float.MaxValue;
		bool facing = false;
		int safety = 1000;
		WallSide side = spanStart;
		while (side != null && safety-- > 0)
		{
			for (int i = 0; i < outline.Length; i++)
			{
				Vector3 p = Utils.To3D(outline[i], 0f);
				Vector3 onWall = side.GetNearestPtClamped(p);
				float d = Flat(p - onWall).magnitude;
				if (d < bestDist)
				{
					bestDist = d;
					wallPt = onWall;
					outlineIndex = i;
					float ratio = side.ArcRatio(side.GetNearestPt(p));
					// facing describes the nearest outline point: its projection must fall on the
					// face and must not lie behind it.
					facing = ratio >= -eps && ratio <= 1 + eps && side.DistFromWall(p) >= -eps;
				}
			}
			// The walk runs until spanEnd, or until the span ends if spanEnd is not in it.
			if (side == spanEnd)
				break;
			side = side.NextInSpan(false);
		}
		wallPt.y = 0f;
		return facing;
	}

	//===================================================================
	// Outlines

	// Points along the face from its start (the end point only if asked), at floor, wall or ceiling height.
	public List<Vector3> GetOutline(bool trimCaps, bool withWallHeight, bool withCeilingHeight, bool includeEnd = false)
	{
		var pts = new List<Vector3>();
		if (trimCaps && isCap)
			return pts;
		float startY = GetStartHeight(withWallHeight, withCeilingHeight);
		float endY = GetEndHeight(withWallHeight, withCeilingHeight);
		AddOutline(pts, startY, endY, includeEnd);
		return pts;
	}

	void AddOutline(List<Vector3> pts, float startY, float endY, bool includeEnd)
	{
		if (IsCurved())
		{
			// Only the first end is included, because the end point starts the next face's
			// outline.
			GetCurve().GetOutline(pts, includeEnd ? IncludeEnds.Both : IncludeEnds.First, 0f, 0, 0f, 1f, startY, endY);
			return;
		}
		pts.Add(new Vector3(start.x, startY, start.z));
		if (includeEnd)
			pts.Add(new Vector3(end.x, endY, end.z));
	}

	// This face's part of its room's outline (all but its end point, which starts the next face). With
	// IncludeOpenings the floor outline steps into the doorways on the face, and the openings are listed.
	// withHeight puts the points at ceiling height; withJointHeight adds the end point at this face's height
	// where the next face meets the ceiling at another height.
	public List<Vector3> GetOutline(OutlineType type, ref List<Opening> openings, bool withJointHeight, bool trimCaps, bool withHeight, bool includeEnd)
	{
		var pts = new List<Vector3>();
		if (trimCaps && isCap)
			return pts;
		float startY = withHeight ? startCeilingHeight : 0f;
		float endY = withHeight ? endCeilingHeight : 0f;

		if (type == OutlineType.IncludeOpenings && !isCap && !IsCurved() && wall != null && wall.openings != null)
		{
			var doorways = new List<KeyValuePair<float, Opening>>();
			foreach (Opening opening in wall.openings)
			{
				// Only openings reaching the floor change the floor outline.
				if (opening.bottom > eps)
					continue;
				opening.GetWorldEndPoints(out Vector3 a, out Vector3 b);
				float da = Dist(a), db = Dist(b);
				if (da > db)
					Utils.Swap(ref da, ref db);
				// Doorways lying wholly before the start or past the end of the face are left out.
				if (db < eps || da > Length() - eps)
					continue;
				doorways.Add(new KeyValuePair<float, Opening>(da, opening));
			}
			// Doorways are sorted by their near edge, so the outline runs from start to end.
			doorways.Sort((x, y) => x.Key.CompareTo(y.Key));

			pts.Add(new Vector3(start.x, startY, start.z));
			// Minus the normal points into the wall, so the outline steps back by the wall's
			// thickness across each doorway.
			Vector3 into = -GetNormal(start) * wall.thickness;
			foreach (var doorway in doorways)
			{
				doorway.Value.GetWorldEndPoints(out Vector3 a, out Vector3 b);
				// The distances are clamped to the face, so a doorway running past an end is cut
				// there.
				float da = Mathf.Max(0f, Mathf.Min(Dist(a), Dist(b)));
				float db = Mathf.Min(Length(), Mathf.Max(Dist(a), Dist(b)));
				Vector3 p0 = Vector3.Lerp(start, end, da / Length());
				Vector3 p1 = Vector3.Lerp(start, end, db / Length());
				float y0 = Mathf.Lerp(startY, endY, da / Length());
				float y1 = Mathf.Lerp(startY, endY, db / Length());
				// Each doorway adds four points: on the face, back into the wall, along, and out
				// again. For a face 4 long, a doorway from 1 to 2 and thickness 0.2, they are
				// (1,0), (1,-0.2), (2,-0.2) and (2,0) as (along, out).
				pts.Add(new Vector3(p0.x, y0, p0.z));
				pts.Add(new Vector3(p0.x + into.x, y0, p0.z + into.z));
				pts.Add(new Vector3(p1.x + into.x, y1, p1.z + into.z));
				pts.Add(new Vector3(p1.x, y1, p1.z));
				if (openings == null)
					openings = new List<Opening>();
				// A doorway is listed once, even when several faces or calls add it.
				if (!openings.Contains(doorway.Value))
					openings.Add(doorway.Value);
			}
			if (includeEnd || withJointHeight)
				pts.Add(new Vector3(end.x, endY, end.z));
			return pts;
		}

		AddOutline(pts, startY, endY, includeEnd || withJointHeight);
		return pts;
	}

	//===================================================================
	// Rooms

	// Makes a room from the ring of faces through this one (following nextInRoom). A ring with a positive
	// directed area (the room on the right of each face, as ArchRoom.CreateGeometry reckons it) bounds an interior
	// room; the other way round it is the outside of a group of walls. Rooms that could not be closed are added to tempRooms for the caller to remove.
	public ArchRoom CreateRoom(ArchRoom preferredRoom, string roomName, List<ArchRoom> tempRooms, bool nameRoom)
	{
		var ring = new List<WallSide>();
		WallSide side = this;
		int safety = 10000;
		do
		{
			// A face already in another room stops the walk before any room is made, so one ring
			// is claimed by one room only. Faces with no room or with the preferred room may join.
			if (side.room != null && side.room != preferredRoom)
				return null;
			ring.Add(side);
			side = side.nextInRoom;
		}
		while (side != null && side != this && safety-- > 0);

		Storey storey = GetStorey();
		if (storey == null)
			return null;

		ArchRoom newRoom = preferredRoom;
		if (newRoom == null)
			newRoom = storey.CreateRoomObject(string.IsNullOrEmpty(roomName) ? "Room" : roomName);
		if (newRoom == null)
			return null;

		// The walk stops without returning to this face when a face has no next link or the count
		// of 10000 runs out. Both cases count as an open ring.
		if (side != this)
		{
			// The ring is not closed: the room is only used while processing.
			if (tempRooms != null)
				tempRooms.Add(newRoom);
			// The faces keep pointing at the temporary room, so a later CreateRoom through them
			// returns null unless it is given this room.
			foreach (WallSide s in ring)
				s.room = newRoom;
			return null;
		}

		var outline = new List<Vector3>();
		foreach (WallSide s in ring)
			outline.Add(Flat(s.start));
		// The ring's start points, in order, give the directed area. A positive y marks an
		// interior room.
		float area = Utils.GetDirectedArea(outline.ToArray()).y;

		newRoom.firstWallVec = GetWallVec();
		newRoom.firstSide = this;
		foreach (WallSide s in ring)
			s.room = newRoom;
		newRoom.isInterior = area > 0f;
		// The exterior name is given only when asked, and only when no name was passed in.
		if (nameRoom && !newRoom.isInterior && string.IsNullOrEmpty(roomName))
			newRoom.name = "Ext.Room";
		return newRoom;
	}

	//===================================================================
	// Names

	public string Name(string format = "")
	{
		return name + " " + start.ToString(format) + "-" + end.ToString(format);
	}

	public string ShortName()
	{
		return (wall != null ? wall.name : "?") + "." + GetSideIndex() + (isCap ? "c" : "") + ":" + name;
	}
}
