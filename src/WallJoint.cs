/*
 * Keeps the corner points (joints) where wall direction vectors (WallVec) meet on a storey, and
 * moves, snaps and aligns them. Each joint holds its WallVecs in a circular linked ring
 * (firstWall, nextInJoint, prevInJoint) that should run in ascending angle order. NeedUpdate and
 * NeedOptimise put joints on static queues, and UpdateAll and OptimiseRequiredPositions later work
 * through those queues in batches. CreateJointStructure builds every joint from wall sides. An
 * interactive drag runs StartMove, then repeated Move calls, then EndMove, and these share the
 * static moving and snapped-to fields. FindUnknownJointHeights fills in missing ceiling heights by
 * flood fill.
 */
using UnityEngine;
using System.Collections.Generic;

public class WallJoint
{
	/// <summary>
	/// Joints waiting for OptimisePosition. The NeedOptimise flag bit keeps a joint from being
	/// queued twice, and OptimiseRequiredPositions empties the list.
	/// </summary>
	private static List<WallJoint> toBeOptimised = new List<WallJoint>();
	/// <summary>
	/// Joints waiting for UpdateAll. The NeedUpdate flag bit keeps a joint from being queued twice.
	/// </summary>
	private static List<WallJoint> toBeUpdated = new List<WallJoint>();
	/// <summary>
	/// Non-null only between StartMove and EndMove, which is what isMoving and MovePrivate test.
	/// Holds one snapshot per WallVec that started at the moving joint when the move began.
	/// </summary>
	private static List<MovingWallInfo> movingWallInfos = null;
	/// <summary>
	/// Walls attached to the moving joint. MovePrivate uses this set to leave them out of snap
	/// candidates, and it decides which walls go back to their old joint when unsnapping.
	/// </summary>
	private static HashSet<Wall> movingWalls = null;
	/// <summary>
	/// Joint the moving joint currently sits on after the last MovePrivate step. Its walls have
	/// been moved onto the moving joint, and EndMove deletes it.
	/// </summary>
	private static WallJoint snappedToJoint = null;
	/// <summary>
	/// With snappedToWallVec2, the two halves of a wall that was split so the moving joint could
	/// sit on it. This one is the original half and the other comes from Wall.Split.
	/// </summary>
	private static WallVec snappedToWallVec = null;
	private static WallVec snappedToWallVec2 = null;
	/// <summary>
	/// Result of the latest MovePrivate step, which Move returns.
	/// </summary>
	private static bool movingJointPosOK = true;
	/// <summary>
	/// Set while Move runs, so that a nested Move call only sets the point.
	/// </summary>
	private static bool isMoveBusy = false;
	public static bool allowOptimise = true;			// Disabled when moving joints

	/// <summary>
	/// Position at the last UpdateAll. An x of float.MaxValue means the joint has never been
	/// updated, which makes UpdateAll refresh its neighbours' wall order.
	/// </summary>
	private Vector3 prevPt;
	private Vector3 __pt;
	public WallVec firstWall;
	public float ceilingHeight;
	private Storey storey;
	/// <summary>
	/// JointFlags bits. NeedOptimise and NeedUpdate mark membership of the static queues.
	/// </summary>
	private int flags;

	public static bool isMoving { get { return movingWallInfos != null; } }

	public Vector3 pt
	{
		get { return __pt; }
		// When an undo action is open and the point really changes, each attached wall not yet
		// flagged AddedToUndo is recorded before the value changes, so undo restores the old
		// corner. The setter does not flatten y; callers zero it first.
		private set 
		{
			if (UndoAction.isOpen && __pt != value)
			{
				WallVec wallVec = null;
				while ((wallVec = ForEachWallVec(wallVec)) != null)
				{
					Wall wall = wallVec.wall;
					if (!wall.HasBit(BaseFlags.AddedToUndo))
					{
						UndoAction.Log("Moved joint at start of wall: " + wallVec.description);
						UndoAction.Add(UndoType.MoveCorner, wall.gameObject);
					}
				}
			}
			__pt = value;
		}
	}

	/// <summary>
	/// True when the ring has exactly one WallVec, which links to itself. Needs firstWall to be
	/// non-null.
	/// </summary>
	public bool isCap { get { return firstWall.nextInJoint == firstWall; } }

	public int index
	{
		get
		{
			if (storey == null)
				return -1;
			// Linear search of the storey's joint list. Returns -1 once DeleteJoint has cleared
			// storey, so the index shifts whenever earlier joints are removed.
			return storey.joints.IndexOf(this);
		}
	}

	public string description
	{
		get
		{
			// Debug text: index, flattened position to three decimals, then for each WallVec in
			// ring order the index of its other joint (-1 for a cap end).
			string d = index.ToString() + " " + Utils.To2D(pt).ToString("f3") + ", neighs";
			WallVec wallVec = firstWall;
			do
			{
				if (wallVec == null)
				{
					d += " NULL";
					break;
				}
				WallJoint otherJoint = wallVec.GetOtherJoint(this);
				d += " ";
				if (otherJoint == null)
					d += "-1";
				else
					d += otherJoint.index.ToString();
				d += ",";
				// Stops when a forward link's back pointer disagrees, so a broken ring prints BAD
				// LIST instead of looping forever.
				if (wallVec.nextInJoint != null && wallVec.nextInJoint.prevInJoint != wallVec)
				{
					d += " BAD LIST";
					break;
				}
				wallVec = wallVec.nextInJoint;
			}
			while (wallVec != firstWall);
			return d;
		}
	}


	/// <summary>
	/// Writes only when joint logging is switched on in the camera controller.
	/// </summary>
	public static void Log(string message)
	{
		if (CameraController.self.jointLoggingEnabled)
			Utils.Log(message);
	}

	public static void SketchLog(string message)
	{
		Wall.SketchLog(message);
	}

	/// <summary>
	/// A null storey falls back to the current storey. Assigning pt here records no undo, because
	/// the ring is still empty and ForEachWallVec(null) returns null.
	/// </summary>
	public WallJoint(Vector3 _pt, Storey _storey)
	{
		if (_storey == null)
			_storey = CameraController.self.currentStorey;
		_pt.y = 0;
		pt = _pt;
		// Sentinel value read by UpdateAll as "never updated".
		prevPt = new Vector3(float.MaxValue, 0, 0);
		firstWall = null;
		storey = _storey;
		storey.joints.Add(this);
	}

	~WallJoint()
	{
		DeleteJoint();
	}

	// Removes all joints, but doesn't fix the Walls or Rooms
	public static void DeleteAllJoints()
	{
		for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
		{
			storey.joints.Clear();
		}
	}

	// Removes this joint, but doesn't fix the Walls or Rooms
	public void DeleteJoint()
	{
		// Clearing storey also makes IsValid return false. The WallVecs still point at this joint.
		if( storey != null )
			storey.joints.Remove(this);
		storey = null;
	}

	/// <summary>
	/// Re-registers the joint on a storey with an empty ring, so its walls must be attached again
	/// with AddWall.
	/// </summary>
	public void Undelete(Storey _storey)
	{
		storey = _storey;
		storey.joints.Add(this);
		firstWall = null;
	}

	/// <summary>
	/// Moves the joint and refreshes what depends on it. Spans in both directions are flagged for
	/// lock tests before the point changes. After the move each WallVec's direction is recomputed,
	/// the joint is queued for update, and the parent of an exterior room (found on a WallVec that
	/// is not interior) is asked to rebuild its geometry.
	/// </summary>
	public void SetPt(Vector3 _pt)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			wallVec.StartOfSpan().NeedLockTest();
			wallVec.otherWay.StartOfSpan().NeedLockTest();
		}
		_pt.y = 0;
		pt = _pt;
		ArchRoom exteriorRoom = null;
		wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			wallVec.UpdateDirection();
			if (!wallVec.isInterior && wallVec.room != null)
				exteriorRoom = wallVec.room;
		}
		NeedUpdate();
		if (exteriorRoom != null && exteriorRoom.parentRoom != null)
		{
			exteriorRoom.parentRoom.RequestGeometryUpdate();
		}
	}

	/// <summary>
	/// Deleted joints keep their object but have a null storey.
	/// </summary>
	public static bool IsValid(WallJoint joint)
	{
		return joint != null && joint.storey != null;
	}

	public bool HasBit(JointFlags bit)
	{
		return Utils.HasBit(flags, (int)bit);
	}

	public void ClearBit(JointFlags bit)
	{
		Utils.ClearBits(ref flags, (int)bit);
	}

	public void SetBit(JointFlags bit)
	{
		Utils.SetBits(ref flags, (int)bit);
	}

	/// <summary>
	/// Ring iterator used as while ((v = ForEachWallVec(v)) != null). Null starts at firstWall. It
	/// returns null after a full lap, at a null link, or when the next element's prevInJoint does
	/// not point back, which is logged as a possible infinite loop. Callers that detach walls copy
	/// the ring to a list first.
	/// </summary>
	public WallVec ForEachWallVec(WallVec wallVec)
	{
		if (wallVec == null)
			return firstWall;
		WallVec nextVec = wallVec.nextInJoint;
		if (nextVec == firstWall || nextVec == null)
			return null;
		if(nextVec.prevInJoint != wallVec)
		{
			Utils.LogError("ForEachWallVec: found possible infinite loop");
			return null;
		}
		return nextVec;
	}

	public void OnEachWallVec(UnityEngine.Events.UnityAction<WallVec> OnEach)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
			OnEach(wallVec);
	}

	/// <summary>
	/// Largest thickness among walls at this joint other than wall, or 0 if there are none. Uses
	/// the shared static _walls set to drop duplicates without allocating, so a nested call would
	/// clear it.
	/// </summary>
	public float GetThickestAdjacent(Wall wall)
	{
		float thickest = 0;
		_walls.Clear();
		WallVec wallVecC = null;
		while ((wallVecC = ForEachWallVec(wallVecC)) != null)
		{
			if (wallVecC.wall != wall)
				_walls.Add(wallVecC.wall);
		}
		if (_walls.Count > 0)
		{
			foreach (Wall wallB in _walls)
			{
				if (wallB.thickness > thickest)
					thickest = wallB.thickness;
			}
		}
		return thickest;
	}

	public int GetNumWallVecs()
	{
		int count = 0;
		OnEachWallVec((WallVec each) => { count++; });
		return count;
	}

	public bool HasWall(Wall wall)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec.wall == wall)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Attaches wallVec as starting at this joint. It expects wallVec to be detached (no start
	/// joint, no ring links); a violation is logged but the method still goes on. DontUpdate skips
	/// NeedUpdate and ConnectionChanged, which lets CreateJointStructure add many walls and sort
	/// them later.
	/// </summary>
	public void AddWall(WallVec wallVec, UpdateOptions updateOption = UpdateOptions.Now)
	{
		if(wallVec.startJoint != null)
			Utils.LogError("AddWall: startJoint " + wallVec.startJoint.index + " should be null. " + wallVec.Name());
		Utils.LogAssert(wallVec.nextInJoint == null, "AddWall: nextInJoint != null");
		Utils.LogAssert(wallVec.prevInJoint == null, "AddWall: prevInJoint != null");
		Wall wall = wallVec.wall;
		if (UndoAction.isOpen && !wall.HasBit(BaseFlags.AddedToUndo))
		{
			UndoAction.Log("WallJoint.AddWall: " + wallVec.description);
			UndoAction.Add(UndoType.AddToJoint, wall.gameObject);
		}

		wallVec.SetStartJoint(this);
		wallVec.UpdateDirection();
		// The first wall forms a one-element ring that links to itself.
		if (firstWall == null)
		{
			firstWall = wallVec;
			wallVec.nextInJoint = wallVec;
		}
		else
		{
			// Sorted insertion before the first wall whose angle exceeds the new one. Example:
			// ring angles 0.5, 2.0, 4.0 and new angle 3.0 gives site = the 4.0 wall, so the new
			// wall goes between 2.0 and 4.0.
			if (updateOption == UpdateOptions.Now && wall.AreJointsSetUp())
			{
				float newAngle = wallVec.GetAngle();
				WallVec site;
				for (site = null; (site = ForEachWallVec(site)) != null;)
				{
					if (!site.wall.AreJointsSetUp())
					{
						// A wall that is not set up makes its angle unusable, so the new wall is
						// appended at the end of the ring instead.
						site = null;
						break;
					}
					if (site.GetAngle() > newAngle)
						break;
				}
				// A new smallest angle lands before firstWall and becomes the new start of the
				// ring. Example: new 0.2 against 0.5, 2.0, 4.0.
				if (site == firstWall)
					firstWall = wallVec;
				else if (site == null)
					site = firstWall;
				Utils.LogAssert(site.prevInJoint.nextInJoint == site);
				site.prevInJoint.nextInJoint = wallVec;
				wallVec.nextInJoint = site;
			}
			else
			{
				// Without sorting, the new wall is appended just before firstWall, at the end of
				// the ring.
				Utils.LogAssert(firstWall.prevInJoint.nextInJoint == firstWall);
				firstWall.prevInJoint.nextInJoint = wallVec;
				wallVec.nextInJoint = firstWall;
			}
		}
		if (updateOption != UpdateOptions.DontUpdate)
		{
			NeedUpdate();
			wallVec.ConnectionChanged();
		}
	}

	/// <summary>
	/// Returns the WallVec reached by turning counter-clockwise from dir by the smallest angle in
	/// [0, 2π), or null if none is set up. Example: dir at 1.0 rad with walls at 0.5 and 2.0 gives
	/// candidates 2π−0.5≈5.78 and 1.0, so the 2.0 wall wins. A wall exactly along dir scores 0 and
	/// wins.
	/// </summary>
	public WallVec GetNextWall(Vector3 dir)
	{
		WallVec newWallVec = null;
		WallVec wallVec = null;
		float newAngle = Mathf.Atan2(dir.z, dir.x);
		float candidate;
		float candidateAngle = float.MaxValue;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			// Remember the counter-clockwise order of walls at a joint. Find the next one
			// after the angle we approach this joint at.
			if (!wallVec.wall.AreJointsSetUp())
				continue;
			// Angle measured counter-clockwise from the incoming direction, wrapped into [0, 2π).
			candidate = wallVec.GetAngle() - newAngle;
			if (candidate < 0)
				candidate += Mathf.PI * 2;
			if (candidate < candidateAngle)
			{
				newWallVec = wallVec;
				candidateAngle = candidate;
			}
		}
		return newWallVec;
	}

	// Return true if the order of walls is counter-clockwise
	public bool IsWallOrderCorrect()
	{
		float wallAngle = float.MinValue;
		float prevWallAngle;
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			prevWallAngle = wallAngle;
			if (!wallVec.wall.AreJointsSetUp())
				return false;
			wallAngle = wallVec.GetAngle();
			if (wallAngle < prevWallAngle)
				return false;
		}
		return true;
	}

	public void FixWallOrder()
	{
		// Empty and single-wall rings are already ordered.
		if (firstWall == null || firstWall.nextInJoint == firstWall)
			return;
		// Use insertion sort, since walls will most likely only have moved a little bit
		float prevWallAngle = float.MinValue;
		// Caps the walk at about 51 steps, so a damaged ring cannot hang.
		int safety = 50;
		WallVec startVec = firstWall;
		do
		{
			WallVec nextVec = startVec.nextInJoint;
			if (nextVec.prevInJoint != startVec)
			{
				Utils.LogError("FixWallOrder: break from infinite loop (A)");
				break;
			}
			// Every visited WallVec is told its connection changed, whether or not it moves.
			startVec.ConnectionChanged();
			// We may not have updated certain walls yet.
			if (!startVec.wall.AreJointsSetUp())
			{
				Utils.LogError("FixWallOrder: WallVec not set up: " + startVec.Name());
			}
			else
			{
				float wallAngle = startVec.GetAngle();
				// Out of order: the angle is below the largest in-order angle so far. The element
				// is moved before the first earlier wall with a larger angle, and prevWallAngle
				// stays unchanged.
				if (wallAngle < prevWallAngle)
				{
					WallVec candidateVec = firstWall;
					for (; candidateVec != startVec; candidateVec = candidateVec.nextInJoint)
					{
						if (candidateVec.GetAngle() > wallAngle)
							break;
						if (candidateVec.nextInJoint.prevInJoint != candidateVec)
						{
							Utils.LogError("FixWallOrder: break from infinite loop (B)");
							break;
						}
					}
					// A larger angle must exist before startVec, because prevWallAngle came from
					// one of those walls.
					Utils.LogAssert(candidateVec != startVec);
					startVec.prevInJoint.nextInJoint = startVec.nextInJoint;
					Utils.LogAssert(candidateVec.prevInJoint.nextInJoint == candidateVec);
					candidateVec.prevInJoint.nextInJoint = startVec;
					startVec.nextInJoint = candidateVec;
					if (candidateVec == firstWall)
					{
						firstWall = startVec;
						// nextVec equals the old firstWall only when startVec was the last
						// element. Without this break the walk would continue from the old start
						// and lap the ring again.
						if (nextVec == candidateVec)
							// That was the only thing out of place, so we're done
							break;
					}
				}
				else
					prevWallAngle = wallAngle;
			}
			startVec = nextVec;
			// The walk ends on returning to firstWall, which may have changed during the sort.
			if (startVec == null || startVec == firstWall)
				break;
		}
		while (safety-- > 0);
	}

	/// <summary>
	/// Recomputes directions of all WallVecs on every storey. FixAllWallOrders depends on those
	/// angles.
	/// </summary>
	public static void UpdateAllWallVecDirections()
	{
		for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
		{
			for (int i = 0; i < storey.joints.Count; i++)
			{
				WallJoint wallJoint = storey.joints[i];
				WallVec wallVec = null;
				while ((wallVec = wallJoint.ForEachWallVec(wallVec)) != null)
				{
					wallVec.UpdateDirection();
				}
			}
		}
	}

	public static void FixAllWallOrders()
	{
		for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
		{
			for (int i = 0; i < storey.joints.Count; i++)
			{
				storey.joints[i].FixWallOrder();
			}
		}
	}

	// Convert a collection of wall corner points into a joint structure, and set the alignments
	public static void CreateJointStructure()
	{
		Wall.SetAllWallVecSides();
		WallVec.wallSidesHaveBeenSet = true;

		CameraController controller = CameraController.self;
		
		Log("\nCreateJointStructure() - " + controller.sceneName);

		Wall wall = null;
		while ((wall = controller.ForEachWall(wall)) != null)
		{
			Storey storey = wall.storey;
			
			Log("\n DoingWall " + wall.name + ", storey " + storey.GetElevation());
			
			WallSide side = null;
			WallSide nextSide = wall.ForEachWallSide(side);
			while (nextSide != null)
			{
				side = nextSide;
				nextSide = wall.ForEachWallSide(side);
				// Cap and discarded sides get no joint. A side whose WallVec already has a start
				// joint was handled during an earlier walk.
				if (side.isCap || side.discard || side.discardLater ||side.GetWallVec().startJoint != null)
					continue;

				Log("\n Doing " + side.Name());

				Vector3 joint = Vector3.zero, intersect;
				Vector3 prevIntersect = Vector3.zero;
				bool overlapT = false;
				int count = 0;
				int safety = 50;
				List<WallSide> ends = new List<WallSide>();

				WallSide other = side, prev;
				WallSide teeSide = null;
				WallSide xSide = null;
				Vector3 endP = Vector3.zero;
				do
				{
					// Advances to the next side that ends at the same corner. overlapT flags a
					// side that passes over the corner rather than ending there.
					other = other.FindSideEndingAt(ref endP, ref overlapT);
					if (other == null || other == side)
						break;

					prev = other;
					if (overlapT)
					{
						// That side becomes the T top: it is not an end, and it is split at the
						// joint later.
						Utils.LogAssert(teeSide == null, "More than one T-top, how?");
						teeSide = other;
						Log( " Bypassing " + other.Name());
						Log("  That's " + other.GetWallVec().Name());
					}
					else
					{
						other = other.NextInRoom();
						if (other == null)
							break;

						// Detect a side that carries straight on through the joint (X-intersection)
						if(Vector3.Dot(other.PrevInWall().dir, other.dir) > 0)
							xSide = other;

						prev.GetIntersectionPt(out intersect, WhichEnd.End, other, null, MayExtend.Both, -prev.wall.thickness / 2, -other.wall.thickness / 2);
						// Intersections from the same corner should agree within 0.05. For example
						// (1,0,2) and (1.1,0,2) differ by 0.1, which is logged.
						if (count > 0 && !Utils.AlmostEqual(intersect, prevIntersect, 0.05f))
							Utils.LogError("Intersections don't match: "
								+ prev.name + " and " + other.name + ": "
								+ prevIntersect.ToString("f3") + " != " + intersect.ToString("f3") + ", Scene " + controller.sceneName);
						prevIntersect = intersect;
						joint += intersect;
						count++;
						Log( " Adding " + other.Name());
						Log("  That's " + other.GetWallVec().Name());
						ends.Add(other);
					}
					if (other == side)
						break;
				}
				while (safety-- > 0);

				Utils.LogAssert(count > 0, "numPts == 0");
				if (count > 0)
				{
					// Averaging the intersections. Example: (1,0,2) and (1.02,0,2) give a joint at
					// (1.01,0,2).
					joint /= count;
					Log("  " + side.Name() + ": " + count + " pts, joint " + joint.ToString("f2"));
					Log("   tee " + (teeSide != null ? teeSide.Name() : "null"));

					if (teeSide != null)
					{
						// After the tee wall is split at the joint, the side that follows teeSide
						// in its room is added as one more end.
						if (teeSide.wall.Split(joint, true, true, true) != null)
						{
							teeSide = teeSide.nextInRoom;
							Log("  Adding tee " + teeSide.Name());
							ends.Add(teeSide);
						}
						else
							Utils.LogError("  Split failed " + teeSide.Name());
					}
					else if (xSide != null)
					{
						Log("  X-intersection: " + xSide.Name());
						if (xSide.wall.Split(joint, true, true, true) == null)
							Utils.LogError("  X-intersection Split failed " + xSide.Name());
 					}

					joint.y = 0;
					WallJoint newJoint = new WallJoint(joint, storey);
					if (controller.jointLoggingEnabled)
					{
						Log("WallVecs at joint, pre:");
						for (int i = 0; i < ends.Count; i++)
						{
							Log(" " + i + ": " + ends[i].GetWallVec().LongName());
						}
					}
					for (int i = 0; i < ends.Count; i++)
					{
						// Added without updates. Order and directions are settled for all joints
						// at the end of this method.
						newJoint.AddWall(ends[i].GetWallVec(), UpdateOptions.DontUpdate);
					}
					// Computed after all ends are attached, because it compares every pair of
					// WallVecs at the joint.
					newJoint.SetAlignmentOffsets();
					if (controller.jointLoggingEnabled)
					{
						Log("WallVecs at joint, post:");
						for (int i = 0; i < ends.Count; i++)
						{
							Log(" " + i + ": " + ends[i].GetWallVec().LongName());
						}
					}
				}
			}
		}
		ArchRoom room = null;
		while((room = controller.ForEachRoom(room)) != null)
		{
			// Walls may have been split and created above.
			if(room.firstSide != null)
				room.firstWallVec = room.firstSide.GetWallVec();
		}
		// Order matters: directions must exist before sorting by angle, and transforms follow the
		// final geometry. Connection changes queued during construction are dropped.
		UpdateAllWallVecDirections();
		FixAllWallOrders();
		Wall.UpdateWallTransforms();
		WallVec.CancelPendingConnectionChanges();
	}

	/// <summary>
	/// Nearest joint on the storey whose walls put _pt within reach, or null. With maxDist at most
	/// 0.001 only the plain distance to the joint is tested. Otherwise a joint qualifies when _pt
	/// is within maxDist of the faces of two non-parallel walls there, or of one wall and within
	/// maxDist of the joint along that wall's direction. Qualifying joints are ranked by squared
	/// distance.
	/// </summary>
	public static WallJoint Find(Storey storey, Vector3 _pt, float maxDist, WallJoint ignoreJoint = null)
	{
		_pt.y = 0;
		if (storey == null)
			storey = CameraController.self.currentStorey;
		if (storey == null || storey.joints == null)
			return null;
		
		float maxDistSq = maxDist * maxDist;
		float distSq, perpDist;
		float closestDistSq = float.MaxValue;
		Vector3 normal;
		WallJoint joint;
		WallJoint closestJoint = null;
		for (int i = 0; i < storey.joints.Count; i++)
		{
			joint = storey.joints[i];
			if(ignoreJoint == joint)
				continue;

			WallVec wallVec = null;
			WallVec bestWallVec = null;
			distSq = float.MaxValue;
			// Example: an L corner with _pt 0.1 off each wall face and maxDist 0.5 qualifies
			// through the two-wall rule.
			if (maxDist > 0.001f)
			{
				// Look for a wall within maxDist.
				Vector3 lastNormal = Vector3.zero;
				while ((wallVec = joint.ForEachWallVec(wallVec)) != null)
				{
					// Ignore cap ends.
					if(wallVec.startJoint == null || wallVec.endJoint == null)
						continue;
					normal = wallVec.GetNormal(_pt);
					// Skips walls nearly parallel (|dot| > 0.9) to the first accepted wall, so
					// collinear walls do not count as two.
					if (bestWallVec != null && Mathf.Abs(Vector3.Dot(normal, lastNormal)) > 0.9f)
						continue;
					// Perpendicular distance to the wall's centreline less half its thickness, so
					// it is measured from the face and clamped at 0 inside the wall.
					perpDist = Mathf.Abs(Vector3.Dot(_pt - wallVec.offsetStartPt, normal));
					perpDist -= wallVec.wall.thickness / 2;
					if (perpDist < 0) // could happen if the other wall is thicker than us.
						perpDist = 0;
					if (perpDist <= maxDist)
					{
						if (bestWallVec != null)
						{
							// The new point is within maxDist of two walls.
							break;
						}
						bestWallVec = wallVec;
						lastNormal = normal;
					}
				}
				if (bestWallVec == null)
					continue;
				
				// The loop ran out without finding a second wall, so the one-wall rule applies:
				// the offset from the joint along that wall must also be within maxDist.
				if (wallVec == null)
				{
					normal = bestWallVec.GetDirection(_pt, SubdivisionType.Smooth);
					perpDist = Mathf.Abs(Vector3.Dot(_pt - joint.pt, normal));
					if (perpDist <= maxDist)
						wallVec = bestWallVec;
				}

				if (wallVec != null)
					distSq = (_pt - joint.pt).sqrMagnitude;

			}
			else
			{
				distSq = (_pt - joint.pt).sqrMagnitude;
				if (distSq > maxDistSq)
					continue;
			}
			
			if (distSq < closestDistSq)
			{
				closestDistSq = distSq;
				closestJoint = joint;
			}
		}		
		return closestJoint;
	}

	public WallVec FindWallVec(WallJoint endJoint)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec.endJoint == endJoint)
				return wallVec;
		}
		return null;
	}

	/// <summary>
	/// First other WallVec at this joint almost parallel to dir. Curved walls are excluded, and a
	/// curved sourceVec returns null, unless treatCurvesAsStraight is set.
	/// </summary>
	public WallVec FindParallelWallVec(Vector3 dir, WallVec sourceVec = null, bool treatCurvesAsStraight=false)
	{
		if(!treatCurvesAsStraight && sourceVec != null && sourceVec.IsCurved())
			return null;
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec != sourceVec)
			{
				if (Utils.AlmostParallel(wallVec.dir, dir))
				{
					if (treatCurvesAsStraight || !wallVec.IsCurved())
						return wallVec;
				}
			}
		}
		return null;
	}

	public bool IsNeighbour(WallJoint joint)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if(joint == wallVec.endJoint)
				return true;
		}
		return false;
	}

	/// <summary>
	/// True when this joint is the far end of any moving wall. MovePrivate uses it to ignore walls
	/// joined to the moving walls' other ends.
	/// </summary>
	public bool IsNeighbour(List<MovingWallInfo> wallInfos)
	{
		if (wallInfos == null)
			return false;
		
		for (int i = 0; i < wallInfos.Count; i++)
		{
			if (this == wallInfos[i].wallVec.endJoint)
				return true;
		}
		return false;
	}

	// Set wallVec.alignmentOffset
	public void SetAlignmentOffsets()
	{
		WallVec wallVec = null;
		WallVec wallVecB;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			WallSide side = wallVec.wallSide;
			if( side == null )
				continue;
			wallVecB = null;
			while ((wallVecB = ForEachWallVec(wallVecB)) != null)
			{
				if (wallVecB == wallVec)
					continue;
				WallSide otherSide = wallVecB.wallSide;
				if( otherSide == null )
					continue;

				// Only walls aligned to ours count.
				if(!Utils.AlmostParallel(otherSide.dir, side.dir, 0.001f))
					continue;
				if(wallVec.otherWay.wallSide == null)
					continue;

				Vector3 normal = side.GetNormal(pt);
				Vector3 avg = (side.start + wallVec.otherWay.wallSide.end) / 2;
				wallVec.alignmentOffset = Vector3.Dot(avg - pt, normal);
				break;
			}
		}
	}

	// Set Vector3 pt for optimal alignment between adjacent walls
	public void OptimisePosition()
	{
		if (!CameraController.self.enableOptimiseJoints)
			return;
		List<List<WallVec>> parallelWalls = new List<List<WallVec>>();
		int j, k;
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			for (j = 0; j < parallelWalls.Count; j++)
				if (wallVec.curve.AlmostParallel(parallelWalls[j][0].curve))
					break;
			if (j >= parallelWalls.Count)
				parallelWalls.Add(new List<WallVec>());
			parallelWalls[j].Add(wallVec);
		}
		
		float d;
		Vector3 normal, avg;
		WallVec firstWallVec = null;
		WallVec secondWallVec = null;
		Vector3 firstAnchor = Vector3.zero;
		Vector3 secondAnchor = Vector3.zero;
		// Prefer two mutually perpendicular, axis-aligned walls that have no parallel counterpart.
		for (j = 0; j < parallelWalls.Count; j++)
		{
			// First preference: two straight, axis-aligned, mutually perpendicular walls that each
			// have no parallel partner. Their start offset points are the anchors.
			if (parallelWalls[j].Count == 1)
			{
				wallVec = parallelWalls[j][0];
				if (!wallVec.IsCurved() &&
					(Utils.AlmostParallel(wallVec.dir, Vector3.right)
					|| Utils.AlmostParallel(wallVec.dir, Vector3.forward)))
				{
					if(firstWallVec == null)
					{
						firstWallVec = wallVec;
						firstAnchor = wallVec.offsetStartPt;
					}
					else if (Utils.AlmostZero(Vector3.Dot(wallVec.dir, firstWallVec.dir), 0.5f))
					{
						secondWallVec = wallVec;
						secondAnchor = wallVec.offsetStartPt;
						break;
					}
				}
			}
		}
		
		if (secondWallVec == null)
		{
			// Second pass: the first single or curved wall, plus the one whose |dot| with it is
			// smallest and below 0.99. Example: first along x with candidates at 45° (0.71) and
			// 80° (0.17) picks the 80° wall.
			float closestDot = 0.99f, dot;
			for (j = 0; j < parallelWalls.Count; j++)
			{
				wallVec = parallelWalls[j][0];
				if (wallVec == firstWallVec)
					continue;
				// Groups of straight parallel walls are left for the third pass.
				if (parallelWalls[j].Count > 1 && !wallVec.IsCurved())
					continue;
				if (firstWallVec == null)
				{
					firstWallVec = wallVec;
					firstAnchor = wallVec.offsetStartPt;
					continue;
				}
				dot = Mathf.Abs(Vector3.Dot(wallVec.dir, firstWallVec.dir));
				if (dot >= closestDot)
					continue;
				closestDot = dot;
				secondWallVec = wallVec;
				secondAnchor = wallVec.offsetStartPt;
			}
		}

		if (secondWallVec == null)
		{
			for (j = 0; j < parallelWalls.Count; j++)
			{
				wallVec = parallelWalls[j][0];
				if (parallelWalls[j].Count == 1 || wallVec.IsCurved())
					continue;
				normal = wallVec.GetNormal(pt);
				float end1, end2;
				// Third pass anchor for a group of parallel straight walls: avgEnd1 takes the
				// highest lower face and avgEnd2 the lowest upper face along the normal, giving
				// the band shared by all of them.
				float avgEnd1 = float.MinValue;
				float avgEnd2 = float.MaxValue;
				for (k = 0; k < parallelWalls[j].Count; k++)
				{
					wallVec = parallelWalls[j][k];
					d = Vector3.Dot(wallVec.offsetStartPt, normal);
					end1 = d - wallVec.wall.thickness / 2;
					end2 = d + wallVec.wall.thickness / 2;
					if (end1 > avgEnd1)
						avgEnd1 = end1;
					if (end2 < avgEnd2)
						avgEnd2 = end2;
				}
				// Middle of the shared band. Example: walls centred at 0 with thickness 0.2 and at
				// 0.05 with thickness 0.1 give the band 0 to 0.1, so the anchor is 0.05 along the
				// normal.
				avg = (avgEnd1 + avgEnd2) / 2 * normal;			
				wallVec = parallelWalls[j][0];
				// Adds pt's position along the wall so the anchor sits level with the joint.
				avg += Vector3.Dot(pt, wallVec.dir) * wallVec.dir;
				if (firstWallVec == null)
				{
					firstWallVec = wallVec;
					firstAnchor = avg;
				}
				else
				{
					secondWallVec = wallVec;
					secondAnchor = avg;
					break;
				}
			}
		}
		if (firstWallVec == null)
			return;
	
		Vector3 newPtPos = Vector3.zero;
		if (secondWallVec == null)
		{
			// With a single anchor the joint moves straight onto it.
			newPtPos = firstAnchor;
		}
		else
		{
			float firstOffset = -firstWallVec.curve.RadialOffset(firstAnchor);
			float secondOffset = -secondWallVec.curve.RadialOffset(secondAnchor);
			// Intersection of the two anchor curves, each shifted by the negated RadialOffset of
			// its anchor. With no intersection the joint and offsets stay as they are.
			if (!firstWallVec.curve.GetIntersectionPt(out newPtPos, WhichEnd.Start, secondWallVec.curve, null, MayExtend.Both, firstOffset, secondOffset))
				return;
		}

		if (CameraController.self.logJointOptimise)
		{
			Utils.Log("OptimisePosition " + index + ": " + pt.ToString("f3") + " -> " + newPtPos.ToString("f3") + ", " + description);
			Utils.Log(" firstVec " + firstWallVec.Name() + ", dir " + firstWallVec.dir.ToString("f3"));
			Utils.Log(" firstPt " + firstAnchor.ToString("f3"));
			if (secondWallVec != null)
			{
				Utils.Log(" secondVec " + secondWallVec.Name() + ", dir " + secondWallVec.dir.ToString("f3"));
				Utils.Log(" secondPt " + secondAnchor.ToString("f3"));
			}
			for (j = 0; j < parallelWalls.Count; j++)
			{
				Utils.Log("  parallelWalls[" + j + "], " + parallelWalls[j].Count + " walls");
				for (k = 0; k < parallelWalls[j].Count; k++)
				{
					wallVec = parallelWalls[j][k];
					Utils.Log("   " + k + ": " + parallelWalls[j][k].Name());
				}
			}
		}
		
		wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			// Is wall collinear with another wall?
			// If not, then set its alignment to zero.
			if (FindParallelWallVec(wallVec.dir, wallVec) == null)
			{
				wallVec.alignmentOffset = 0;
				continue;
			}
			// Takes the joint's movement along the wall normal off the offset so the face stays
			// put. Example: offset 0.05 with the joint moving 0.05 along the normal gives 0, and
			// results under 0.001 are snapped to exactly 0.
			float newOffset = wallVec.alignmentOffset - Vector3.Dot(newPtPos - pt, wallVec.GetNormal(pt));
			if (Utils.AlmostZero(newOffset, 0.001f))
				newOffset = 0;
			if (CameraController.self.logJointOptimise)
				Utils.Log("  " + wallVec.Name() + ": alignment " + wallVec.alignmentOffset + " -> " + newOffset);
			wallVec.alignmentOffset = newOffset;
		}

		pt = newPtPos;
	}

	/// <summary>
	/// Only queues the joints. OptimiseRequiredPositions does the work.
	/// </summary>
	public static void OptimiseAllPositions()
	{
		for (Storey storey = Storey.lowest; storey != null; storey = storey.nextAbove)
		{
			for (int i = 0; i < storey.joints.Count; i++)
			{
				storey.joints[i].NeedOptimise();
			}
		}
	}

	/// <summary>
	/// True when every wall other than ignoreVec runs in one direction, so the joint can slide
	/// along it. safeDir returns that direction, or zero if there are no such walls. A wall
	/// parallel to ignoreVec makes the result false unless allowParallelWalls is set, in which case
	/// it is skipped.
	/// </summary>
	public bool CanMoveSafely(WallVec ignoreVec, out Vector3 safeDir, bool allowParallelWalls = false)
	{
		safeDir = Vector3.zero;
		bool got = false;
		WallVec wallVec = null;

		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec == ignoreVec)
				continue;
			if (ignoreVec != null && Utils.AlmostParallel(wallVec.dir, ignoreVec.dir))
			{
				if (!allowParallelWalls)
					return false;
			}
			else if (!got)
			{
				got = true;
				safeDir = wallVec.dir;
			}
			else if (!Utils.AlmostParallel(wallVec.dir, safeDir))
			{
				// Walls in different directions, so we can't move along both.
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Opens a move. For each WallVec here it snapshots the length and direction, the objects
	/// parented to the wall's sides, and the storey objects snapped to the wall, each with its
	/// distance along the wall, so PostProcessMove can reposition them. Optimising is paused and
	/// snap state is reset until EndMove.
	/// </summary>
	public void StartMove(bool updateUndo = false)
	{
		if (updateUndo)
		{
			UndoAction.Log("WallJoint.StartMove: " + pt);
			UndoAction.StartLongAction();
			UndoAction.Open(UndoType.MoveCorner);
		}
		allowOptimise = false;
		movingWallInfos = new List<MovingWallInfo>();
		movingWalls = new HashSet<Wall>();
	
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			MovingWallInfo info = new MovingWallInfo();
		
			info.wallVec = wallVec;
			info.origLength = wallVec.Length();
			info.prevLength = info.origLength;

			info.origDir = wallVec.dir;
			info.dir = wallVec.dir;

			info.mountedObjs = new List<MovingWallObject>();
			info.snappedObjs = new List<MovingWallObject>();
			
			Wall wall = wallVec.wall;
			ObjectInfo objInfo;
			WallSide side = null;
			while ((side = wall.ForEachWallSide(side)) != null)
			{
				for (int j = 0; j < side.transform.childCount; j++)
				{
					Transform transform = side.transform.GetChild(j);
					objInfo = transform.GetComponent<ObjectInfo>();
					if (objInfo != null)
					{
						MovingWallObject wallObj = new MovingWallObject();
						wallObj.objInfo = objInfo;
						wallObj.dist = wall.GetDistanceFromWorldPt(transform.position);
						info.mountedObjs.Add(wallObj);
					}
				}
			}

			objInfo = wall.storey.firstObject;
			while (objInfo != null)
			{
				if (objInfo.IsSnappedToWall(wall))
				{
					MovingWallObject wallObj = new MovingWallObject();
					wallObj.objInfo = objInfo;
					wallObj.dist = wall.GetDistanceFromWorldPt(objInfo.transform.position);
					info.snappedObjs.Add(wallObj);
				}
				objInfo = objInfo.nextInStorey;
			}
			
			movingWallInfos.Add(info);
			movingWalls.Add(wall);
		}

		snappedToJoint = null;
		snappedToWallVec = null;
		snappedToWallVec2 = null;
		movingJointPosOK = true;
		
		SketchLog("\nStartMove() joint " + index + " " + pt);
	}

	/// <summary>
	/// Closes a move. A joint snapped onto is deleted, since its walls now hang off the moving
	/// joint, and moving walls left without a joint or with zero length are deleted. Surviving
	/// walls may be merged with neighbours. All move state is then cleared and optimising
	/// re-enabled.
	/// </summary>
	public static void EndMove(bool considerMerging = true)
	{
		int i;
		if (snappedToJoint != null)
		{
			snappedToJoint.DeleteJoint();
			for (i = 0; i < movingWallInfos.Count; i++)
			{
				WallVec wallVec = movingWallInfos[i].wallVec;
				if (wallVec != null && (wallVec.startJoint == null || wallVec.endJoint == null || wallVec.startPt == wallVec.endPt))
					Wall.DeleteWall(wallVec.wall, false, false);
			}
		}

		if (considerMerging && movingWallInfos != null)
		{
			// Now that lengths are locked, might be able to merge the walls together
			for (i = 0; i < movingWallInfos.Count; i++)
			{
				WallVec wallVec = movingWallInfos[i].wallVec;
				if (wallVec != null && Wall.IsValid(wallVec.wall))
				{
					wallVec.wall.FixNeighbouringSideLengths(false);
					wallVec.otherWay.ConsiderMerging(null);
					wallVec.ConsiderMerging(null);
				}
			}
		}
		allowOptimise = true;
		movingWallInfos = null;
		movingWalls = null;
		snappedToJoint = null;
		snappedToWallVec = null;
		snappedToWallVec2 = null;
		SnapItems.Clear();
	}

	/// <summary>
	/// One step of a move. It searches for a joint or wall to snap to, and keeps an existing snap
	/// while still close. It undoes the previous snap when the target changes, then snaps: onto a
	/// joint by taking over its walls, or onto a wall by splitting it. Otherwise it moves freely
	/// onto guide lines. Called outside StartMove/EndMove, it wraps a single non-interactive step
	/// in its own move.
	/// </summary>
	private bool MovePrivate(Vector3 newPt, bool doSnap = true,
		Wall keepAngleWall = null, bool considerMerging = true, float snapDist = 0.5f, bool interactive = true)
	{
		// Not part of a continuous move, so start and end one here
		if (movingWallInfos == null)
		{
			StartMove();
			movingJointPosOK = MovePrivate(newPt, doSnap, keepAngleWall, considerMerging, snapDist, false);
			EndMove(considerMerging);
			return movingJointPosOK;
		}

		SketchLog("\n Move() " + index + " " + pt + " to " + newPt + ", doSnap " + doSnap + ", keepAngleWall " + (keepAngleWall ? keepAngleWall.wallVecs[0].ShortName() : "null"));
		Vector3 oldPt = pt;
		// The joint moves only in the horizontal plane.
		newPt.y = pt.y;
		// Guide lines are gathered within three times the snap distance, e.g. 1.5 for the default
		// 0.5.
		float snapOffset = snapDist * 3;
		
		// **** Look for closest wall or joint to snap to
		SnapItems.Clear();
		int i;
		int j;
		WallVec wallVec;
		WallVec otherVec;
		WallVec newWallVec = null;
		WallJoint newJoint = null;
		if (doSnap)
		{
			float closestDist = float.MaxValue;
			Vector3 diff;
			// Sticky snap: while within snapDist of the joint already snapped to, the point stays
			// on it.
			if(snappedToJoint != null)
			{
				diff = (newPt - snappedToJoint.pt);
				float dd = diff.magnitude;	
				if (dd < snapDist)
				{
					newPt = snappedToJoint.pt;
					closestDist = dd;
					newJoint = snappedToJoint;
					SketchLog("  Still close to snap point " + newJoint.index);
				}
			}
			
			// Provisional position, so the wall directions below follow the cursor.
			pt = newPt;
			MovingWallInfo info;
			for (i = 0; i < movingWallInfos.Count; i++)
			{
				info = movingWallInfos[i];
				
				// Skip end caps and zero-length walls
				wallVec = info.wallVec;
				if (wallVec.startJoint == null || wallVec.endJoint == null || wallVec.startPt == wallVec.endPt)
					continue;

				wallVec.UpdateDirection();
				
				// newDir points along the wall from its far end toward this joint. The variable
				// named normal holds the far end's offset point, to holds this end's offset point,
				// and dist is the wall's current length along newDir.
				Vector3 newDir = -wallVec.dir;
				Vector3 normal = wallVec.offsetEndPt;
				Vector3 to = wallVec.offsetStartPt;
				Vector3 normalA = Utils.CounterClock90(newDir);

				Vector3 intersection;
				float d, d2;
				float dist = Vector3.Dot(to - normal, newDir);

				// Guide lines along the wall's original direction and along both world axes.
				SnapItems.AddLine(SnapLineType.AlongWall, to, normal, info.origDir, snapOffset, snapDist);
				SnapItems.AddLine(SnapLineType.AxisAligned, to, normal, Vector3.right, snapOffset, snapDist);
				SnapItems.AddLine(SnapLineType.AxisAligned, to, normal, Vector3.forward, snapOffset, snapDist);

				// Other end
				d = Mathf.Abs(Vector3.Dot(to - normal, newDir));
				if (d < snapDist && d < closestDist)
				{
					closestDist = d;
					newJoint = wallVec.endJoint;
					newWallVec = null;
				}
				
				// Any other wall
				for (Wall wall = storey.firstWall; wall != null; wall = wall.nextWall)
				{
					if (!movingWalls.Contains(wall))
					{
						otherVec = wall.wallVecs[0];
						WallJoint oStart = otherVec.startJoint;
						WallJoint oEnd = otherVec.endJoint;
						// While snapped to a joint, walls taken over from it are not snap targets.
						if (snappedToJoint != null && newJoint == snappedToJoint && (oStart == this || oEnd == this))
							continue;
						
						// Walls touching the far ends of the moving walls are skipped.
						if (oStart != null && oEnd != null
							&& !otherVec.startJoint.IsNeighbour(movingWallInfos)
							&& !otherVec.endJoint.IsNeighbour(movingWallInfos))
						{
							Vector3 otherStart = otherVec.offsetStartPt;
							Vector3 otherEnd = otherVec.offsetEndPt;
							// A wall at this joint that is not moving was adopted by the current
							// snap. Its ends are measured against the snapped joint, or the whole
							// split wall (start of snappedToWallVec to end of snappedToWallVec2),
							// as they stood before the snap.
							if (oStart == this || oEnd == this)
							{
								if (snappedToJoint != null)
								{
									if (oStart == this)
									{
										oStart = snappedToJoint;
										otherStart = snappedToJoint.pt;
									}
									else
									{
										oEnd = snappedToJoint;
										otherEnd = snappedToJoint.pt;
									}
								}
								else if (snappedToWallVec != null)
								{
									oStart = snappedToWallVec.startJoint;
									oEnd = snappedToWallVec2.endJoint;
									otherStart = snappedToWallVec.offsetStartPt;
									otherEnd = snappedToWallVec2.offsetEndPt;
								}
								else
									continue;
							}
							diff = otherEnd - otherStart;
							Vector3 otherDir = diff.normalized;
							bool isCurved = wallVec.IsCurved() || otherVec.IsCurved();

							// Intersection
							if ((!isCurved && Utils.IsectRaysXZ(out intersection, normal, newDir, otherStart, otherDir))
								|| (isCurved && wallVec.GetIntersectionPt(out intersection, WhichEnd.Start, otherVec, null, MayExtend.Self, 0, 0)))
							{
								// The intersection has to be on the path of our movement.
								d = Vector3.Dot(intersection - normal, newDir);
								// Only intersections ahead of the far end, along the movement
								// path, count.
								if (d >= 0.001f)
								{
									float otherLength;
									string msg;

									if (!isCurved)
									{
										float halfDiff = (otherVec.wall.thickness - wallVec.wall.thickness) / 2;
										d2 = Mathf.Abs(d - dist - halfDiff);
										if (d2 < snapOffset)
											SnapItems.AddLine(SnapLineType.AlongWall, intersection - halfDiff * newDir, otherDir, Utils.Ratio(d2, snapOffset, snapDist), false);
										if (!Utils.AlmostZero(halfDiff, 0.001f))
										{
											d2 = Mathf.Abs(d - dist + halfDiff);
											if (d2 < snapOffset)
												SnapItems.AddLine(SnapLineType.AlongWall, intersection + halfDiff * newDir, otherDir, Utils.Ratio(d2, snapOffset, snapDist), false);
										}
									}

									// Is the intersection within reach of where we're moving to?
									d = Mathf.Abs(d - dist);
									if (d <= otherVec.wall.thickness/2 + snapDist)
									{
										otherLength = Vector3.Dot(otherEnd - otherStart, otherDir);
										if (isCurved)
										{
											// For curves the hit counts as mid-wall unless it is
											// near an end, which yields a parameter outside or
											// close to that end.
											d2 = otherLength / 2;
											if (Utils.AlmostEqual(intersection, otherStart, snapDist))
												d2 = (intersection - otherStart).magnitude;
											else if (Utils.AlmostEqual(intersection, otherEnd, snapDist))
												d2 = otherLength + (intersection - otherEnd).magnitude;
										}
										else
										{
											// Position of the hit along the other wall. Hits more
											// than snapDist past either end are ignored.
											d2 = Vector3.Dot(intersection - otherStart, otherDir);
											if (d2 < -snapDist || d2 > otherLength + snapDist)
												continue;
										}

										// Beyond an end, the distance is measured from this joint
										// to that end instead.
										if (d2 < 0)
											d = (to - otherVec.startPt).magnitude;
										if (d2 > otherLength)
											d = (to - otherVec.endPt).magnitude;
										
										if (d < closestDist && d < snapDist)
										{
											newPt = intersection;
											closestDist = d;
											newWallVec = otherVec;
											newJoint = null;
											msg = "  Hit " + newWallVec.Name() + ", newPt " + newPt;
											// A hit within snapDist of an end joint snaps to that
											// joint rather than splitting the wall.
											if (d2 < snapDist)
											{
												msg += ", near start";
												if (oStart != this)
												{
													newJoint = oStart;
													newPt = newJoint.pt;
													msg += ", joint " + newJoint.index;
												}
											}
											else if (d2 > otherLength - snapDist)
											{
												msg += ", near end";
												if (oEnd != this)
												{
													newJoint = oEnd;
													newPt = newJoint.pt;
													msg += ", joint " + newJoint.index;
												}
											}
											msg = msg + ", d " + d.ToString("f2") + ", len " + dist.ToString("f2")
												+ ", d2 " + d2.ToString("f2") + ", len2 " + otherLength.ToString("f2");
											SketchLog(msg);
										}
									}
								}
							}
							else if (!isCurved)
							{
								// There is no intersection, so the lines are parallel.
								// Snap end-to-end if we're within their path.

								Vector3 thisStart = wallVec.offsetMidPt;
								Vector3 otherStart2 = otherVec.offsetMidPt;

								// Ignore lines behind us
								if (Vector3.Dot(otherStart2 - normal, newDir) < 0)
									continue;

								// Turns the other wall to point the same way as the path, so its
								// start is the end met first.
								if (Vector3.Dot(otherDir, newDir) < 0)
								{
									otherVec = otherVec.otherWay;
									oStart = otherVec.startJoint;
									oEnd = otherVec.endJoint;
									Utils.Swap(ref otherStart, ref otherEnd);
									otherDir = -otherDir;
								}

								d = Vector3.Dot(thisStart, normalA);
								d2 = Vector3.Dot(otherStart2, normalA);
								float cornerWidth = wallVec.wall.thickness / 2;
								float otherHalfThickness = otherVec.wall.thickness / 2;
								// Lateral overlap test: the walls' bands across the path must come
								// within snapDist of each other.
								if (d2 - otherHalfThickness > d + cornerWidth + snapDist)
									continue;
								if (d2 + otherHalfThickness < d - cornerWidth - snapDist)
									continue;
								
								d = Vector3.Dot(otherStart - to, newDir);
								if (d > snapDist)
									continue;
								// Snaps end to end onto the other wall's start joint when it is no
								// more than snapDist ahead of this joint.
								newPt = otherStart;
								closestDist = Mathf.Max(d, 0);
								newWallVec = otherVec;
								newJoint = oStart;
								SketchLog("Snapped end-to-end");
							}
						}
					}
				}

				// Snap lines through other joints ahead of us, perpendicular to our movement
				if (Utils.AlmostParallel(info.dir, info.origDir))
				{
					newDir = -info.dir;
					normalA = Utils.Clock90(newDir);
					for (j = 0; j < storey.joints.Count; j++)
					{
						WallJoint joint = storey.joints[j];
						if(joint == this)
							continue;
						d = Vector3.Dot(joint.pt - normal, newDir);
						if (d < 0.001f)
							continue;
						if (joint.FindParallelWallVec(normalA) != null)
						{
							int k;
							for (k = 0; k < movingWallInfos.Count; k++)
							{
								if (joint == movingWallInfos[k].wallVec.endJoint)
									break;
							}
							if (k >= movingWallInfos.Count)
								continue;
						}

						SnapItems.AddLine(SnapLineType.PerpToWall, to, joint.pt, normalA, snapOffset, snapDist);
					}
				}

			}
			SketchLog("  New joint " + (newJoint != null ? newJoint.index : -1) + ", old joint " + (snappedToJoint != null ? snappedToJoint.index : -1));
			SketchLog("  New vec " + (newWallVec != null ? newWallVec.ShortName() : "null") + ", old vec " + (snappedToWallVec != null ? snappedToWallVec.ShortName() : "null"));
			

			// Same joint as before: stay on it and only refresh the moving walls.
			if(newJoint != null && newJoint == snappedToJoint)
			{
				SketchLog("   Already snapped to joint, stay snapped");
				pt = snappedToJoint.pt;
				PostProcessMove();
				return movingJointPosOK;
			}

			// Hitting the second half of a split wall counts as hitting the original wall.
			if (newWallVec != null && newWallVec == snappedToWallVec2)
				newWallVec = snappedToWallVec;

			// Still on the same split wall: slide along it using its guide lines, with no
			// re-split.
			if (newWallVec != null && newWallVec == snappedToWallVec && newJoint == null && snappedToJoint == null)
			{
				SketchLog("   Already snapped to WallVec, stay snapped and slide along");
				movingJointPosOK = true;
				SnapItems.FindSnapAlongLine(out newPt, newPt, newWallVec.offsetStartPt, newWallVec.dir, snapDist);
				SetPt(newPt);
				PostProcessMove();
				return movingJointPosOK;
			}
		}
		
		WallVec keepWallVec = null;
		Vector3 keepAngle = Vector3.zero;
		if (keepAngleWall != null)
		{
			// The keep-angle wall's WallVec that ends at this joint. Its current direction is the
			// angle to preserve.
			keepWallVec = keepAngleWall.wallVecs[0];
			if (keepWallVec.endJoint != this)
				keepWallVec = keepWallVec.otherWay;
			keepAngle = keepWallVec.dir;
		}
		
		// **** Unsnap, because it's time to move to a new position.
		if (snappedToJoint != null)
		{
			SketchLog("  Unsnap from " + snappedToJoint.description);
			List<WallVec> removeF = new List<WallVec>();
			wallVec = null;
			while ((wallVec = ForEachWallVec(wallVec)) != null)
				removeF.Add(wallVec);
			for (i = 0; i < removeF.Count; i++)
			{
				wallVec = removeF[i];
				if (!movingWalls.Contains(wallVec.wall))
				{
					float align = wallVec.alignmentOffset;
					wallVec.RemoveFromJoint(true);
					snappedToJoint.AddWall(wallVec, UpdateOptions.Now);
					wallVec.alignmentOffset = align;
				}
				if (keepWallVec != null)
				{
					keepWallVec.otherWay.alignmentOffset = 0;
					keepWallVec.UpdateDirection();
				}
			}
			snappedToJoint.SetPt(snappedToJoint.pt);
			for (i = 0; i < movingWallInfos.Count; i++)
			{
				wallVec = movingWallInfos[i].wallVec;
				if (wallVec == null)
					continue;
				if (wallVec.startJoint == null || wallVec.endJoint == null || wallVec.startPt == wallVec.endPt)
				{
					float align = wallVec.alignmentOffset;
					wallVec.RemoveFromJoint(true);
					AddWall(wallVec, UpdateOptions.Now);
					wallVec.alignmentOffset = align;
				}
			}
		}
		else if (snappedToWallVec != null)
		{
			SketchLog("  Unsnap from " + snappedToWallVec.description + " and " + snappedToWallVec2.description);
			// Leaving a split wall: the old point is restored and the two halves may merge back
			// together.
			pt = oldPt;
			snappedToWallVec.ConsiderMerging(snappedToWallVec2, false);
		}


		// *** Apply the movement to this joint, and the attached joints
		WallVec wallVecC = movingWallInfos[0].wallVec;
		WallVec paraVec = null;
		snappedToWallVec2 = null;

		// *** snap to newJoint
		if (newJoint != null)
		{
			SketchLog("  Snap to " + newJoint.description);
			newPt = newJoint.pt;

			bool wasLocked = wallVecC.LockDirection(true);
			Vector3 adjNormal = wallVecC.GetNormalUncurved3D();
			Vector3 avg = wallVecC.offsetEndPt;

			paraVec = newJoint.FindParallelWallVec(wallVecC.dir, wallVecC);
			Vector3 paraDir = Vector3.zero;
			bool canMove = false;
			if (paraVec == null)
				canMove = newJoint.CanMoveSafely(null, out paraDir);
			newJoint.FixWallOrder();

			wallVec = null;
			while ((wallVec = newJoint.ForEachWallVec(wallVec)) != null)
			{
				// A locked wall at the target is unlocked when any of our walls reaches to the
				// side its normal faces.
				if (wallVec.PrevInSpan() != null && wallVec.IsLocked())
				{
					Vector3 normal = wallVec.GetNormal(newPt);
					WallVec ourVec = null;
					while ((ourVec = ForEachWallVec(ourVec)) != null)
					{
						// Being in the direction of the normal means we're on the inside.
						if (Vector3.Dot(ourVec.endPt - newPt, normal) > 0)
						{
							wallVec.UnlockLength(false);
							break;
						}
					}
				}
			}

			List<WallVec> removeF = new List<WallVec>();
			wallVec = null;
			while ((wallVec = newJoint.ForEachWallVec(wallVec)) != null)
				removeF.Add(wallVec);
			for (i = 0; i < removeF.Count; i++)
			{
				wallVec = removeF[i];
				float align = wallVec.alignmentOffset;
				// A wall joining the two joints ends up with both ends on newJoint, so EndMove
				// deletes it as zero length. Every other wall moves onto this joint.
				if (wallVec.endJoint == this)
				{
					wallVec.otherWay.RemoveFromJoint(false);
					newJoint.AddWall(wallVec.otherWay, UpdateOptions.Now);
				}
				else
				{
					wallVec.RemoveFromJoint(false);
					AddWall(wallVec, UpdateOptions.Now);
				}
				wallVec.alignmentOffset = align;
			}
			SetPt(newPt);
			if (keepAngleWall != null)
			{
				if (paraVec != null)
				{
					// Keep walls flush
					newPt += Vector3.Dot(avg - newPt, adjNormal) * adjNormal;
					FixWallOrder();
					int form = -1;
					// Chooses which face continues straight: by whether paraVec is next or
					// previous in the ring, or else by which side is interior. Offset is half the
					// thickness difference, e.g. 0.3 and 0.1 give ±0.1.
					if ((wallVecC.nextInJoint == paraVec) != (wallVecC.prevInJoint == paraVec))
						form = ((wallVecC.nextInJoint == paraVec) ? 1 : 0);
					else if (paraVec.room != null && paraVec.otherWay.room != null && paraVec.isInterior != paraVec.otherWay.isInterior)
						form = (paraVec.isInterior ? 1 : 0);
					if (form >= 0)
					{
						wallVecC.alignmentOffset = (paraVec.wall.thickness - wallVecC.wall.thickness) / 2;
						if (form == 1)
							wallVecC.alignmentOffset = -wallVecC.alignmentOffset;
						newPt -= wallVecC.alignmentOffset * adjNormal;
					}
					else
						wallVecC.alignmentOffset = 0;
				}
				else
				{
					Vector3 newPtCorrect;
					// With no collinear wall, slide along the target's common wall direction to
					// where wallVecC's line keeps its angle.
					if (canMove && Utils.IsectRaysXZ(out newPtCorrect, avg, wallVecC.dir, newPt, paraDir))
						newPt = newPtCorrect;
				}
			}
			FixWallOrder();
			WallVec prevInRoom = wallVecC.prevInRoom;
			WallVec nextInRoom = wallVecC.otherWay.nextInRoom;
			// Aligned neighbours in the room will change length, so their locks are released.
			if (prevInRoom != null && prevInRoom.IsAligned(wallVecC))
				prevInRoom.UnlockLength(false);
			if (wallVecC.otherWay.IsAligned(nextInRoom))
				nextInRoom.UnlockLength(false);
			wallVecC.LockDirection(wasLocked);
		}

		// *** snap to newWallVec
		else if (newWallVec != null)
		{
			SketchLog(" Split wall: " + newWallVec.description + " at " + newPt);
			// Snapping onto a wall: slide to the nearest guide point along it, move there, then
			// split the wall at this joint. If the split fails, no wall snap is recorded.
			SnapItems.FindSnapAlongLine(out newPt, newPt, newWallVec.offsetStartPt, newWallVec.dir, snapDist);
			SetPt(newPt);
			Wall newWall = newWallVec.wall.Split(this);
			SketchLog("  Result: " + (newWall != null ? newWall.name : "null"));

			if (newWall == null)
				newWallVec = null;
			else
				snappedToWallVec2 = newWall.wallVecs[0];
		}
		else if (interactive)
		{
			Vector3 newPtSnap;
			bool StopSnap = true;
			// Free move: snap to the best guide line collected above, near this joint.
			if (SnapItems.FindSnapPoint(out newPtSnap, wallVecC.startJoint.pt, snapDist, StopSnap))
				newPt = newPtSnap;
		}

		movingJointPosOK = true;
		// SetPt is skipped only when the snapped joint has a collinear wall known exterior on
		// either side and JointNode.SpreadToFixLocks returns true for the displacement.
		if (paraVec == null
			|| (!paraVec.isKnownExterior && !paraVec.otherWay.isKnownExterior)
			|| !JointNode.SpreadToFixLocks("WallJoint.MovePrivate-paraVec", wallVecC.startJoint, wallVecC.endJoint, Vector3.zero, wallVecC.startJoint.pt - newPt, SpreadFlags.ChangingAngleMask, null, 0f, 0f))
			SetPt(newPt);

		// If keeping the angle from the new end fails, the other end is tried. If the direction is
		// still off, the far-end alignment is cleared and then the near-end alignment.
		if (keepWallVec != null && newJoint != null && !keepWallVec.AdjustEndToKeepAngle(keepAngle))
		{
			keepWallVec.otherWay.AdjustEndToKeepAngle(keepAngle);
			if (!Utils.AlmostParallel(wallVecC.dir, keepAngle))
			{
				wallVecC.otherWay.alignmentOffset = 0;
				wallVecC.endJoint.NeedUpdate();
				wallVecC.UpdateDirection();
				if (!Utils.AlmostParallel(wallVecC.dir, keepAngle))
				{
					wallVecC.alignmentOffset = 0;
					wallVecC.startJoint.NeedUpdate();
					wallVecC.UpdateDirection();
				}
			}
		}

		// Connection changes are reported only when the snap target changed.
		if (newJoint != snappedToJoint || newWallVec != snappedToWallVec)
		{
			wallVec = null;
			while ((wallVec = ForEachWallVec(wallVec)) != null)
				wallVec.ConnectionChanged();
		}
		snappedToJoint = newJoint;
		snappedToWallVec = newWallVec;
		PostProcessMove();
		return movingJointPosOK;
	}

	/// <summary>
	/// Public entry for moving a joint. It guards against reentry, logs exceptions instead of
	/// throwing, and draws the snap guides. After a real move, any lock length no longer matched by
	/// a wall in either direction is released.
	/// </summary>
	public bool Move(Vector3 newPt,
		bool doSnap = true, Wall keepAngleWall = null, bool considerMerging = true, float snapDist = 0.5f)
	{
		// Make sure we don't recurse
		if (isMoveBusy)
		{
			// A nested call just sets the point and reports success.
			Utils.LogError("Move joint " + index + ", called recursively");
			SetPt(newPt);
			return true;
		}
		isMoveBusy = true;
		
		Vector3 prevPt = pt;
		bool ret = false;
		try
		{
			ret = MovePrivate(newPt, doSnap, keepAngleWall, considerMerging, snapDist);
			SnapItems.self.Draw(storey);
		}
		catch (System.Exception e)
		{
			Utils.LogError("WallJoint.Move: " + e);
		}
		isMoveBusy = false;

		if (pt != prevPt)
		{
			WallVec wallVec = null;
			while ((wallVec = ForEachWallVec(wallVec)) != null)
			{
				if (!wallVec.MatchesLockedLength())
					wallVec.UnlockLength(false);
				if (!wallVec.otherWay.MatchesLockedLength())
					wallVec.otherWay.UnlockLength(false);
			}
		}

		return ret;
	}

	/// <summary>
	/// Applies the new wall lengths to things on the moving walls after each step. For side 0
	/// WallVecs, openings shift by the length change since the previous step. Example: growing from
	/// 4.0 to 4.25 moves every opening by +0.25. Objects use the change since StartMove, because
	/// their distances were recorded then.
	/// </summary>
	private void PostProcessMove()
	{
		Wall wallB;
		for (int j = 0; j < movingWallInfos.Count; j++)
		{
			MovingWallInfo info = movingWallInfos[j];
			WallVec wallVec = info.wallVec;
			if(wallVec == null)
				continue;
			Wall wall = wallVec.wall;

			if (!Wall.IsValid(wall))
				continue;

			if (!wall.AreJointsSetUp())
				continue;

			CameraController.self.sketch.AddUpdatedWalls( wall );
			
			float newLength = wallVec.Length();
			float originShift = 0;
			if (wallVec.sideIndex == 0)
				originShift = (newLength - info.prevLength);
			info.prevLength = newLength;
			int k;
			if (wall.openings.Count > 0 && originShift != 0)
			{
				for (k = 0; k < wall.openings.Count; k++)
				{
					Opening opening = wall.openings[k];
					opening.startDist += originShift;
					opening.endDist += originShift;
				}
			}
			wall.UpdateTransform();

			if (wallVec.sideIndex == 0)
				originShift = (newLength - info.origLength);

			MovingWallObject wallObj;
			ObjectInfo objInfo;
			for (k = 0; k < info.mountedObjs.Count; k++)
			{
				wallObj = info.mountedObjs[k];
				objInfo = wallObj.objInfo;
				WallSide side = objInfo.transform.parent.GetComponent<WallSide>();
				if (side != null)
				{
					int sideIndex = side.GetSideIndex();
					// Mounted object placed at its original distance plus the shift, at the side's
					// offset from the wall centre.
					Vector3 newPos = new Vector3(wallObj.dist + originShift, objInfo.transform.localPosition.y, -wall.GetSideOffset(WhichEnd.Start, sideIndex));
					newPos = wall.ParametricToStoreySpace(newPos);
					objInfo.transform.localPosition = newPos;
					objInfo.transform.localRotation = wall.transform.localRotation;
					// Objects on side 1 face the other way, turned 180 degrees about y.
					if (sideIndex != 0)
					{
						// Place object on the back side of the wall
						Vector3 angle = objInfo.transform.localEulerAngles;
						angle.y += 180;
						objInfo.transform.localEulerAngles = angle;
					}
				}
			}

			for (k = 0; k < info.snappedObjs.Count; k++)
			{
				wallObj = info.snappedObjs[k];
				objInfo = wallObj.objInfo;
				WallSide wallSide = objInfo.snappedWall;
				if (wallSide != null)
				{
					wallB = wallSide.wall;
					// Objects also snapped to a second wall keep their position. Only their
					// rotation and snap are refreshed.
					if(objInfo.snappedWall2 == null)
					{
						Vector3 newPos = new Vector3(wallObj.dist + originShift, objInfo.transform.localPosition.y, 0);
						newPos = wallB.ParametricToStoreySpace(newPos);
						objInfo.transform.localPosition = newPos;
					}

					objInfo.transform.localRotation = wallB.transform.localRotation;
					if (wallSide.GetSideIndex() != 0)
					{
						// Place object on the back side of the wall
						Vector3 angle = objInfo.transform.localEulerAngles;
						angle.y += 180;
						objInfo.transform.localEulerAngles = angle;
					}
					objInfo.SnapToWall(wallSide, objInfo.snappedWall2, objInfo.snappedWall3, true);
				}
			}
			// Current direction, checked by MovePrivate before adding perpendicular guide lines.
			info.dir = wallVec.dir;
		}
	}

	/// <summary>
	/// True when any wall here other than ignoreWall has a lock in either direction.
	/// </summary>
	public bool HasLockedWalls(Wall ignoreWall = null)
	{
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec.wall == ignoreWall)
				continue;
			if (wallVec.IsLocked() || wallVec.otherWay.IsLocked())
				return true;
		}
		return false;
	}
	public bool CheckSurroundingLocks(Wall ignoreWall = null)
	{
		// Lock checks are skipped during undo.
		if (UndoAction.isUndoing)
			return true;
		WallVec wallVec = null;
		while ((wallVec = ForEachWallVec(wallVec)) != null)
		{
			if (wallVec.wall == ignoreWall)
				continue;
			if (!wallVec.MatchesLockedLength() || !wallVec.otherWay.MatchesLockedLength())
				return false;
		}
		return true;
	}

	public void NeedOptimise()
	{
		if (!HasBit(JointFlags.NeedOptimise))
		{
			SetBit(JointFlags.NeedOptimise);
			toBeOptimised.Add(this);
		}
	}

	/// <summary>
	/// An update also queues an optimise. Queuing during LateUpdate is logged because the work may
	/// spill into the next frame.
	/// </summary>
	public void NeedUpdate()
	{
		if (!HasBit(JointFlags.NeedUpdate))
		{
			if (CameraController.self.isInLateUpdate)
				Utils.LogUpdateOverview(" WallJoint.NeedUpdate() called during LateUpdate(). May propagate updates across multiple frames");

			NeedOptimise();
			SetBit(JointFlags.NeedUpdate);
			toBeUpdated.Add(this);
		}
	}

	public static bool DoesNeedUpdate()
	{
		return toBeOptimised.Count > 0 || toBeUpdated.Count > 0;
	}

	public static void OptimiseRequiredPositions()
	{
		// Does nothing while a move has optimising switched off. The queue is kept until it is
		// allowed again.
		if (toBeOptimised.Count == 0 || !allowOptimise)
			return;
		try
		{
			for (int i = 0; i < toBeOptimised.Count; i++)
			{
				WallJoint joint = toBeOptimised[i];
				joint.ClearBit(JointFlags.NeedOptimise);
				joint.OptimisePosition();
			}
		}
		catch (System.Exception e)
		{
			Utils.LogError("WallJoint.OptimiseRequiredPositions: " + e);
		}
		toBeOptimised.Clear();
	}

	// Update internal variables based on data of this Joint's WallVecs
	public static void UpdateAll()
	{
		if (toBeUpdated.Count == 0)
			return;
		Utils.LogUpdateOverview("Fix order around " + toBeUpdated.Count + " joints");
		try
		{
			WallJoint joint;
			WallJoint neighbourJoint;
			List<WallJoint> neighbours = new List<WallJoint>();
			int i;
			for (i = 0; i < toBeUpdated.Count; i++)
			{
				joint = toBeUpdated[i];
				joint.FixWallOrder();
				Utils.LogUpdate(" Update joint " + joint.description);

				WallVec wallVec = null;
				while ((wallVec = joint.ForEachWallVec(wallVec)) != null)
				{
					neighbourJoint = wallVec.endJoint;
					// Queued joints are skipped since they are sorted anyway. The neighbours list
					// is checked to avoid duplicates.
					if (neighbourJoint != null && !neighbourJoint.HasBit(JointFlags.NeedUpdate) && !neighbours.Contains(neighbourJoint))
					{
						// IE. if the angle or position changed meaningfully...
						if (joint.prevPt.x == float.MaxValue || neighbourJoint.prevPt.x == float.MaxValue ||
							(!Utils.AlmostEqual(joint.pt, joint.prevPt, 0.0001f) && !Utils.AlmostParallel(joint.pt - joint.prevPt, wallVec.dir)))
						{
							neighbours.Add(neighbourJoint);
						}
					}
				}
			}
			for (i = 0; i < neighbours.Count; i++)
			{
				neighbours[i].FixWallOrder();
				Utils.LogUpdate(" Update neighbour joint " + neighbours[i].index);
			}
			for (i = 0; i < toBeUpdated.Count; i++)
			{
				joint = toBeUpdated[i];
				WallVec wallVec = null;
				while ((wallVec = joint.ForEachWallVec(wallVec)) != null)
				{
					wallVec.wall.NeedUpdateFromWallVecs();
				}
			}
		}
		catch (System.Exception e)
		{
			Utils.LogError("WallJoint.UpdateAll: " + e);
		}
		for (int i = 0; i < toBeUpdated.Count; i++)
		{
			WallJoint wallJoint = toBeUpdated[i];
			if (wallJoint != null)
			{
				wallJoint.ClearBit(JointFlags.NeedUpdate);
				wallJoint.prevPt = wallJoint.pt;
			}
		}
		
		toBeUpdated.Clear();
	}

	/// <summary>
	/// A height is known when any wall here reaches the ceiling.
	/// </summary>
	public bool IsHeightKnown()
	{
		WallVec site = null;
		while ((site = ForEachWallVec(site)) != null)
		{
			if (site.wall.reachesCeiling)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Greatest end height among ceiling-reaching walls, or the storey's ceiling height when there
	/// are none (high stays -1). The result is stored in ceilingHeight.
	/// </summary>
	public float CalculateCeilingHeight()
	{
		float high = -1;
		WallVec site = null;
		while ((site = ForEachWallVec(site)) != null)
		{
			if (site.wall.reachesCeiling)
			{
				float h = site.GetHeight(site.GetWhichEnd(this));
				if (h > high)
					high = h;
			}
		}
		if (high < 0)
			high = storey.GetCeilingHeight();
		ceilingHeight = high;
		return high;
	}

	// Special-case floodfill to fix unknown joint ceilingHeights
	public static void FindUnknownJointHeights(List<WallJoint> joints)
	{
		if (joints == null)
			return;
		
		WallJoint joint, adjoining;
		WallVec site;
		int i, j;
		int count = joints.Count;
		for (i = 0; i < count; i++)
		{
			if (joints[i].IsHeightKnown())
			{
				joints[i].CalculateCeilingHeight();

				site = null;
				while ((site = joints[i].ForEachWallVec(site)) != null)
				{
					adjoining = site.GetOtherJoint(joints[i]);
					if (adjoining != null)
					{
						// Appended beyond count, so the first pass never visits them. They are
						// left for the flood fill.
						if (!adjoining.IsHeightKnown() && !joints.Contains(adjoining))
							joints.Add(adjoining);
						var room = site.room;
						if (room != null)
							room.RequestGeometryUpdate();
					}
				}
				joints.Remove(joints[i]);
				// Steps back to recheck the slot the removal shifted down.
				i--;
				count--;
			}
		}
		List<WallJoint> queue = new List<WallJoint>();
		while (joints.Count > 0)
		{
			// Seeds a new group from the last remaining unknown joint. Members found by the flood
			// are removed from joints so each group is filled once.
			i = joints.Count - 1;
			joint = joints[i];
			joints.RemoveAt(i);
			queue.Clear();
			queue.Add(joint);
			float top = -1;
			for (j = 0; j < queue.Count; j++)
			{
				joint = queue[j];
				site = null;
				while ((site = joint.ForEachWallVec(site)) != null)
				{
					adjoining = site.GetOtherJoint(joint);
					if (adjoining != null)
					{
						if (adjoining.IsHeightKnown())
						{
							if( adjoining.ceilingHeight > top)
								top = adjoining.ceilingHeight;
						}
						else
						{
							i = joints.IndexOf(adjoining);
							if(i >= 0)
								joints.RemoveAt(i);
							if (!queue.Contains(adjoining))
								queue.Add(adjoining);  // Will floodfill from this neighbour
						}
					}
					var room = site.room;
					if (room != null)
					{
						// Rooms next to affected joints re-place ceiling objects and rebuild
						// geometry.
						room.SetBit(RoomFlags.FixCeilingObjectHeights);
						room.RequestGeometryUpdate();
					}
				}
			}
			// Sets entirely unknown corners to height of their storey
			if (top < 0)
			    top = queue[0].storey.GetCeilingHeight();
			for (i = 0; i < queue.Count; i++)
			{
				queue[i].ceilingHeight = top;
			}
		}
	}
	
	public void LogJoint(string title = null)
	{
	}

	public static void LogJoints(string title = null, Storey storey = null)
	{
	}

	private void DrawJoint(float duration = 0)
	{
	}

	public static void DrawJoints(float duration = 0)
	{
	}

	/// <summary>
	/// Shared scratch set for GetThickestAdjacent, reused to save allocations.
	/// </summary>
	static HashSet<Wall> _walls = new HashSet<Wall>(); // to save GC allocs
}
