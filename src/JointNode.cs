/*
 * Moves wall joints so that locked wall lengths are kept after an edit. Each JointNode pairs a
 * WallJoint with a proposed offset. The shared static list `nodes` grows outward from one or two
 * seed joints, spreading along walls. Locked spans pass a length correction on to the next joint.
 * Unlocked spans can absorb movement through a free direction, and nodes that share a free
 * direction form a group identified by `rootOfFreedom`. SpreadToFixLocks runs Initialise, then
 * SpreadOverLocksFirst, then replays any deferred alignment walls. On success, Finalise writes the
 * offsets to the joints. Cancel clears the visited flags and the static state.
 */
using System.Collections.Generic;
using UnityEngine;

public class JointNode {
	// Spreading to fix locks and collisions

	// Each call to SpreadToFixLocks starts from a seed WallJoint, at a certain offset,
	// or from two seed WallJoints, which will be moved to new offsets (seedVector and seedVector2)
	// There may be optional alignment offsets at first, second joint of seedWallVec which forcibly
	// align this wall's side after the move.

	// The search for locked or unlocked walls uses SpreadAlongWall iteratively to spread from existing JointNodes
	// to all their neighbours. If a neighbour is not a node, a new node is created. Neighbours reached along
	//   locked walls get an offset that matches the wall's locked length.
	// Walls spread from an aligned node are stored in alignmentVecs and spread from after the other walls.
	// Each node's previous offset is kept in oldOffset whenever its offset is changed.

	public static List<WallVec> alignmentVecs = null; // these record walls orthogonal to seedWallVec
	/// <summary>
	/// Parallel to alignmentVecs: entry i holds the whichSide (0 or 1) used when alignmentVecs[i]
	/// was deferred in SpreadAlongWall.
	/// </summary>
	public static List<int> alignmentSides = null;    //    so they can be spread from after other locked walls
	/// <summary>
	/// Filled by SpreadAlongWall only when IgnoreLocksCompletely is set, one entry per locked span
	/// it treated as unlocked; SpreadToFixLocks reads it after applying the spread and then sets it
	/// back to null.
	/// </summary>
	public static List<WallVec> wallsNeedingRepair = null;
	/// <summary>
	/// Parallel to wallsNeedingRepair, holding the span end to pass to the WallVec overload of
	/// SpreadToFixLocks.
	/// </summary>
	public static List<WhichEnd> endToRepair = null;
	/// <summary>
	/// Diagnostic text only; SpreadAlongWall rebuilds `context` from this at every step.
	/// </summary>
	public static string origContext = "";
	public static string context = "";
	/// <summary>
	/// Counts calls for the whole run and is never reset here, so recorded steps are cleared only
	/// on the first call.
	/// </summary>
	public static int spreadCount = 0;
	/// <summary>
	/// Set while SetOffsetForNodesWithFreedom spreads from a group, so nested calls only report
	/// whether an offset is acceptable instead of moving groups again.
	/// </summary>
	private static bool busySettingOffsets = false;

	/// <summary>
	/// Compared against distances measured along a wall's stableSideDir, in HasShortWalls and in
	/// SpreadAlongWall.
	/// </summary>
	private const float shortestWall = 0.3f; // minimum length of straight wall allowed when crossing unlocked wall

	public WallJoint joint;
	/// <summary>
	/// Displacement to add to joint.pt in Finalise; the joint itself is not moved until then.
	/// </summary>
	public Vector3 offset;
	public Vector3 oldOffset;
	/// <summary>
	/// Direction in which this node's group may still slide; zero means the node is fixed.
	/// </summary>
	public Vector3 freeDir;
	/// <summary>
	/// Node this one was spread from; null for the first seed.
	/// </summary>
	public JointNode parent;
	/// <summary>
	/// Node whose identity marks this node's freedom group; a new node is its own root until
	/// SpreadAlongWall or ChangeRootOfFreedom reassigns it.
	/// </summary>
	public JointNode rootOfFreedom;

	// Spreading state
	public static List<JointNode> nodes;
	public static WallVec seedWallVec; // This is one wall side that doesn't need to move, the one from which to spread
	public static float alignmentOffset; // this is the amount along seedWallVec of the spread wall from the seed joint
	public static float alignmentOffset2; //   and seed2, which is moved to the given offset

	/// <summary>
	/// Marks the joint HaveVisited unless recording is set, and FindNode relies on that flag, so a
	/// recording node is never found by FindNode.
	/// </summary>
	public JointNode(WallJoint _joint, Vector3 _offset, JointNode _parent = null, int _parentSide = 0, bool recording = false) {
		joint = _joint;
		offset = _offset;
		oldOffset = _offset;
		freeDir = Vector3.zero;
		parent = _parent;
		rootOfFreedom = this;
		if (!recording) {
			joint.SetBit(JointFlags.HaveVisited);
		}
	}

	/// <summary>
	/// Puts the seed at nodes[0] and the optional second seed at nodes[1], with the first seed as
	/// its parent. IsDependentOn and SpreadAlongWall rely on this order. seedWallVec is cleared
	/// here and set afterwards by the caller.
	/// </summary>
	static void Initialise(WallJoint seed, WallJoint seed2 = null, Vector3 seedVector = new Vector3(), Vector3 seedVector2 = new Vector3()) {
		seedWallVec = null;
		alignmentOffset = 0f;
		alignmentOffset2 = 0f;
		nodes = new List<JointNode>();
		nodes.Add(new JointNode(seed, seedVector, null, 0));
		if (seed2 != null) {
			nodes.Add(new JointNode(seed2, seedVector2, nodes[0], 0));
		}
	}

	public static void Log(string message) {
		if (CameraController.self.jointNodeLoggingEnabled) {
			Utils.Log(message);
		}
	}

	/// <summary>
	/// True when any bit of `bit` is set in options.
	/// </summary>
	public static bool HasOption(SpreadFlags options, SpreadFlags bit) {
		return ((options & bit) != 0);
	}

	/// <summary>
	/// Clears HaveVisited on every node's joint so the next spread starts with no joints found.
	/// Because nodes is set to null, a second call returns at once. seedWallVec, the alignment
	/// offsets and the repair lists are left as they are.
	/// </summary>
	static void Cancel(bool succeeded = false) {
		if (nodes == null) {
			return;
		}
		LogNodes(succeeded ? "JointNode successful" : "JointNode failed");
		for (int i = 0; i < nodes.Count; i++) {
			nodes[i].joint.ClearBit(JointFlags.HaveVisited);
		}
		alignmentVecs = null;
		alignmentSides = null;
		nodes = null;
	}

	/// <summary>
	/// Applies the spread by adding each node's offset to its joint point. It also shifts the
	/// stable-side point of each curved wall side at that joint by the same amount. Each affected
	/// curved wall is collected once, and a curve update is requested unless KeepCentralArc is set.
	/// </summary>
	static void Finalise() {
		Wall.LockStableCurveSides(LockStableSide.UntilLateUpdate);
		List<Wall> walls = new List<Wall>();
		for (int i = 0; i < nodes.Count; i++) {
			WallJoint joint = nodes[i].joint;
			joint.SetPt(joint.pt + nodes[i].offset);
			WallVec wallVec = null;
			while ((wallVec = joint.ForEachWallVec(wallVec)) != null) {
				if (wallVec.IsCurved()) {
					wallVec.stableSidePt += nodes[i].offset;
					if (!walls.Contains(wallVec.wall)) {
						walls.Add(wallVec.wall);
					}
				}
			}
		}
		for (int i = 0; i < walls.Count; i++) {
			if (!walls[i].HasBit(WallFlags.KeepCentralArc)) {
				walls[i].NeedCurveUpdate();
			}
		}
		Cancel(true);
	}

	/// <summary>
	/// The flag test avoids a list search for joints outside this spread. The search runs from the
	/// newest node back to the oldest.
	/// </summary>
	static JointNode FindNode(WallJoint _joint) {
		if (!_joint.HasBit(JointFlags.HaveVisited)) {
			return null;
		}
		for (int i = nodes.Count - 1; i >= 0; i--) {
			if (nodes[i].joint == _joint) {
				return nodes[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Walks from this node's root up through each parent's root. It returns false as soon as a
	/// root without freedom is met. It returns true only when the walk reaches the effector's root
	/// and the two free directions cross. Example: this group slides along x, its parent group is
	/// the effector's group sliding along z, so this returns true.
	/// </summary>
	bool IsDependentOn(JointNode effector, SpreadFlags options) {
		// returns true if this node's freedom direction crosses the effector root node's freedom
		if (effector == null || effector.freeDir == Vector3.zero) {
			return false;
		}
		effector = effector.rootOfFreedom;
		if (rootOfFreedom == effector) {
			return false;
		}
		JointNode psp = rootOfFreedom;
		while (psp != null) {
			// With two seeds, the link from nodes[1] back to nodes[0] does not count, so moving
			// the first seed never drags the second seed's group.
			if (HasOption(options,SpreadFlags.DontSpreadFromFirstToSecondNode) && effector == nodes[0] && psp == nodes[1]) {
				return false;
			}
			psp = psp.parent;
			if (psp != null) {
				psp = psp.rootOfFreedom;
			}
			if (psp == null || psp.freeDir == Vector3.zero) {
				return false;
			}
			if (psp == effector) {
				return !Utils.AlmostParallel(effector.freeDir, freeDir);
			}
		}
		return false;
	}

	/// <summary>
	/// Merges two freedom groups. Every node rooted at the old root gets the new root and adds
	/// newRootOffset to its offset.
	/// </summary>
	void ChangeRootOfFreedom(JointNode newRootOfFreedom, Vector3 newRootOffset) {
		if (newRootOfFreedom == null) {
			return;
		}
		JointNode oldRootNode = rootOfFreedom;
		int i;
		// Whichever root comes earlier in nodes survives. If this node's own root is found first,
		// the roles swap and the offset is negated. Example: old root at index 2, new root at
		// index 5; the loop meets index 2 first, so the group of index 5 moves under index 2 by
		// −newRootOffset.
		for (i = 0; i < nodes.Count; i++) {
			if (nodes[i] == newRootOfFreedom) {
				break;
			}
			if (nodes[i] == oldRootNode) {
				oldRootNode = newRootOfFreedom;
				newRootOfFreedom = rootOfFreedom;
				newRootOffset = -newRootOffset;
				break;
			}
		}
		for (i = 0; i < nodes.Count; i++) {
			JointNode node = nodes[i];
			if (node.rootOfFreedom == oldRootNode) {
				node.rootOfFreedom = newRootOfFreedom;
				node.offset += newRootOffset;
			}
		}
	}

	bool SpreadToDiscardedNeighbours(SpreadFlags options, out string str) {
		// cancels freedom of this node and spreads from its joint along adjacent wall-vecs that are in the discard direction
		//   returns false if spread was stopped by an already-visited node
		str = "Spread from " + joint.index + " along: ";
		// LockedOnly and UnlockedOnly are removed so that both locked and unlocked walls are
		// followed from here.
		SpreadFlags spreadOptions = options & ~(SpreadFlags.LockedOnly | SpreadFlags.UnlockedOnly);
		WallVec wv = null;
		while ((wv = joint.ForEachWallVec(wv)) != null) {
			// Only walls along which this node previously moved are followed, or every wall when
			// the previous offset is about zero.
			if (Utils.AlmostZero(oldOffset,0.001f) || Utils.AlmostParallel(wv.stableSideDir, oldOffset)) {
				for (int j = 0; j < 2; j++) {
					WallJoint nextJoint;
					if (j == 0) {
						// j = 0 reaches the far end of this span; j = 1 reaches the start of the
						// opposite side's span. Joints that already have nodes are skipped.
						nextJoint = wv.EndOfSpan(WhichEnd.End, null, null).endJoint;
					} else {
						nextJoint = wv.otherWay.StartOfSpan().startJoint;
					}
					if (FindNode(nextJoint) == null) {
						Log("SpreadToDiscardedNeighbours: spread from " + nodes.IndexOf(this) + " J" + joint.index + " to J" + nextJoint.index );
						str += joint.index + "-" + nextJoint.index + ", ";
						Vector3 savedFreeDir = freeDir;
						// Freedom is zeroed during the call so SpreadAlongWall treats this node as
						// fixed and cannot absorb the move by sliding; freedom and context are
						// then restored.
						freeDir = Vector3.zero;
						string savedContext = context;
						bool success = SpreadAlongWall(wv, j, spreadOptions);
						freeDir = savedFreeDir;
						context = savedContext;
						if (!success) {
							return false;
						}
					}
				}
			}
		}
		str += " offset " + offset.ToString("f3") + " was " + oldOffset.ToString("f3");
		return true;
	}

	/// <summary>
	/// Moves this node's freedom group by diff = newOffset − offset and gives the group newFreeDir.
	/// Nodes in other groups that IsDependentOn reports are shifted by the same diff. Each group
	/// member then spreads to neighbours not yet visited, and the group is finally merged into
	/// newRootOfFreedom, on failure as well.
	/// </summary>
	bool SetOffsetForNodesWithFreedom(Vector3 newOffset, Vector3 newFreeDir, 
			SpreadFlags options = SpreadFlags.Default, string label = "", JointNode newRootOfFreedom = null, Vector3 newRootOffset = new Vector3()) {
		if (busySettingOffsets) {
			// Nested call made during spreading: nothing moves, and the offset is accepted if the
			// caller leaves freedom or the offset does not change.
			return newFreeDir != Vector3.zero || Utils.AlmostEqual(newOffset, offset);
		}
		if (rootOfFreedom == null) {
			return true;
		}
		int i;
		string startContext = "";
		Vector3 diff = newOffset - offset;
		// First loop moves all nodes that depend on this node's freedom
		for (i = 0; i < nodes.Count; i++) {
			JointNode psp = nodes[i];
			// Members of this group are left out here so they are shifted only once, in the next
			// loop.
			if (psp.rootOfFreedom != rootOfFreedom && psp.IsDependentOn(this, options)) {
				psp.oldOffset = psp.offset;
				psp.offset += diff;
			}
		}
		// Second loop sets new freedom and offset for this freedom group
		for (i = 0; i < nodes.Count; i++) {
			JointNode psp = nodes[i];
			if (psp.rootOfFreedom == rootOfFreedom) {
				// oldOffset keeps the pre-move offset, which SpreadToDiscardedNeighbours uses to
				// choose which walls to follow.
				psp.oldOffset = psp.offset;
				psp.offset += diff;
				psp.freeDir = newFreeDir;
			}
		}
		RecordedJointNodes.Record("Post " + startContext);
		startContext += "\nSpread along: ";
		// Set only after both loops, so that any SpreadAlongWall reaching back here during the
		// spread cannot move a group again.
		busySettingOffsets = true;

		// Last Loop spreads from nodes in this freedom group
		for (i = 0; i < nodes.Count; i++) {
			JointNode pspParent = nodes[i];
			if (pspParent.rootOfFreedom == rootOfFreedom) {
				string str;
				bool ok = pspParent.SpreadToDiscardedNeighbours(options, out str);
				startContext += "\n" + str;
				if (!ok) {
					busySettingOffsets = false;
					ChangeRootOfFreedom(newRootOfFreedom, newRootOffset);
					RecordedJointNodes.Record("Spread failed: " + startContext);
					return false;
				}
			}
		}
		busySettingOffsets = false;
		ChangeRootOfFreedom(newRootOfFreedom, newRootOffset);
		return true;
	}

	/// <summary>
	/// Measures each wall from this joint along its stable-side direction after the move. The far
	/// end counts as moved by newOffset if it is in this group, by its own offset if it is another
	/// node, and not at all otherwise. Example: original 0.5 moving to 0.2 gives true; original 0.1
	/// growing to 0.15 gives false, because it did not get shorter.
	/// </summary>
	bool HasShortWalls(Vector3 newOffset) {
		Vector3 newPt = joint.pt + newOffset;
		WallVec wv = null;
		while ((wv = joint.ForEachWallVec(wv)) != null) {
			Vector3 otherPt = wv.endPt;
			JointNode otherNode = FindNode(wv.endJoint);
			if (otherNode != null) {
				if (otherNode.rootOfFreedom == rootOfFreedom && rootOfFreedom != null) {
					otherPt += newOffset;
				} else {
					otherPt += otherNode.offset;
				}
			}
			float otherDist = Vector3.Dot(otherPt - newPt, wv.stableSideDir);
			if (otherDist < shortestWall) {
				float origDist = Vector3.Dot(wv.endPt - joint.pt, wv.stableSideDir); // allow already-short walls, but no changes to them
				if (otherDist < origDist) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Finds the sides adjoining both ends of seedWallVec on both of its faces and drops those
	/// parallel to it. Returns true if the wall or its span end is one of the remaining sides, the
	/// only walls along which alignment offsets are applied.
	/// </summary>
	public static bool IsOnAlignmentSide(WallVec wallVec, WallVec endOfSpan) {
		if (seedWallVec == null) {
			return false;
		}
		WallVec before = seedWallVec.NextInRoom(WhichEnd.Start, 0, true);
		WallVec after = seedWallVec.NextInRoom(WhichEnd.End, 0, true);
		WallVec otherBefore = seedWallVec.otherWay.NextInRoom(WhichEnd.Start, 0, true);
		WallVec otherAfter = seedWallVec.otherWay.NextInRoom(WhichEnd.End, 0, true);
		// Don't consider walls parallel to the alignment wallVec as being on alignment side
		if (Utils.AlmostParallel(before.stableSideDir, seedWallVec.stableSideDir)) {
			before = null;
		}
		if (Utils.AlmostParallel(after.stableSideDir, seedWallVec.stableSideDir)) {
			after = null;
		}
		if (Utils.AlmostParallel(otherBefore.stableSideDir, seedWallVec.stableSideDir)) {
			otherBefore = null;
		}
		if (Utils.AlmostParallel(otherAfter.stableSideDir, seedWallVec.stableSideDir)) {
			otherAfter = null;
		}
		return wallVec == before || wallVec == after || wallVec == otherBefore || wallVec == otherAfter
			|| endOfSpan == before || endOfSpan == after || endOfSpan == otherBefore || endOfSpan == otherAfter;
	}

	/// <summary>
	/// Steps from this node along wallVec (whichSide 0) or its reverse (1) to the joint at the end
	/// of the span. It then creates a node there with a derived offset and freedom, accepts an
	/// existing node whose offset agrees, or returns false. It also returns true when the step is
	/// skipped: a return to the parent, the two seeds, a lock filter, a deferred alignment wall, or
	/// no movement.
	/// </summary>
	bool SpreadAlongWall(WallVec wallVec, int whichSide, SpreadFlags options = SpreadFlags.Default) {
		WallVec wallVec2 = (whichSide == 0 ? wallVec : wallVec.otherWay);
		WhichEnd startEnd = (whichSide == 0) ? WhichEnd.Start : WhichEnd.End;
		WhichEnd endEnd = WallSide.OtherEnd(startEnd);
		WallJoint seedWallStartJoint = null;
		WallJoint seedWallEndJoint = null;
		// With BreakSpanAtStart, a span parallel to the seed wall stops at the seed wall's joints,
		// so the seed wall is not merged into a longer span.
		if (HasOption(options, SpreadFlags.BreakSpanAtStart) && seedWallVec != null
				&& Utils.AlmostParallel(wallVec.stableSideDir, seedWallVec.stableSideDir)) {
			seedWallStartJoint = seedWallVec.startJoint;
			seedWallEndJoint = seedWallVec.endJoint;
		}
		WallVec span = wallVec2.EndOfSpan(endEnd, seedWallStartJoint, seedWallEndJoint);

		WallJoint nextJoint = span.GetJoint(endEnd);
		if (parent != null && nextJoint == parent.joint) {
			return true;
		}
		JointNode nextNode = FindNode(nextJoint);
		if (HasOption(options, SpreadFlags.DontSpreadFromFirstToSecondNode) && this == nodes[0] && nextNode == nodes[1]) {
			return true;
		}

		bool isStartOfSpan = wallVec2.IsStartOfSpan(startEnd);
		// Only a side that starts its span carries the span's lock.
		bool locked = isStartOfSpan && wallVec2.IsLocked();
		if (locked && HasOption(options, SpreadFlags.IgnoreLocksCompletely)) {
			// remember locked walls so they can be repaired after this spread
			locked = false;
			if (wallsNeedingRepair == null) {
				wallsNeedingRepair = new List<WallVec>();
				endToRepair = new List<WhichEnd>();
			}
			// The lock is ignored for this spread but remembered, so SpreadToFixLocks can re-fix
			// the span from endEnd afterwards.
			wallsNeedingRepair.Add(wallVec2);
			endToRepair.Add(endEnd);
		}
		if (!HasOption(options, SpreadFlags.IgnoreLocksCompletely)) {
			locked = isStartOfSpan && wallVec2.IsLocked();
		}
		if (HasOption(options, SpreadFlags.LockedOnly) && !locked) {
			return true;
		}
		if (HasOption(options, SpreadFlags.UnlockedOnly) && locked) {
			return true;
		}

		// Proposed offset for this joint before alignment; alignment may add to it below.
		Vector3 start = offset;
		Vector3 extraOffset = Vector3.zero;
		Vector3 alignOffset = Vector3.zero;
		Vector3 projAlign = Vector3.zero;
		bool alignThis = false;
		bool alignOther = false;
		bool stopAligningThis = false;
		bool stopAligningOther = false;
		if (seedWallVec != null) {
			float align = 0f;
			// The first seed, or a step reaching the seed wall's start joint, is aligned
			// perpendicular (clockwise) to the seed wall by alignmentOffset. The second seed, or
			// the seed wall's end joint, uses the counter-clockwise perpendicular and
			// alignmentOffset2.
			if (HasOption(options, SpreadFlags.UseAlignmentAtFirstNode)) {
				if (this == nodes[0]) {
					alignThis = true;
					alignOffset = Utils.Clock90(seedWallVec.stableSideDir);
					align = alignmentOffset;
				}
				if (nextJoint == seedWallVec.startJoint) {
					alignOther = true;
					alignOffset = Utils.Clock90(seedWallVec.stableSideDir);
					align = alignmentOffset;
				}
			}
			if (HasOption(options, SpreadFlags.UseAlignmentAtSecondNode)) {
				if (this == nodes[1]) {
					alignThis = true;
					alignOffset = Utils.CounterClock90(seedWallVec.stableSideDir);
					align = alignmentOffset2;
				}
				if (nextJoint == seedWallVec.endJoint) {
					alignOther = true;
					alignOffset = Utils.CounterClock90(seedWallVec.stableSideDir);
					align = alignmentOffset2;
				}
			}
			if (alignOffset != Vector3.zero) {
				Vector3 alignDir = wallVec.stableSideDir;
				if (Utils.AlmostParallel(alignDir, seedWallVec.stableSideDir)) {
					alignDir = alignOffset;
				}
				// Scales the move along alignDir so its component along alignOffset equals align.
				// Example: align 0.2 with alignDir at 60° to alignOffset gives a dot product of
				// 0.5, so projAlign has length 0.4 along alignDir.
				projAlign = align / Vector3.Dot(alignOffset, alignDir) * alignDir;
			}
			if (alignThis || alignOther) {
				// Sides that are not adjoining the seed wall get no alignment. The stop flags let
				// a later revisit of a seed joint take its actual offset instead.
				if (!IsOnAlignmentSide(wallVec2, span)) {
					if (alignThis) {
						stopAligningThis = true;
					}
					if (alignOther) {
						stopAligningOther = true;
					}
					alignThis = false;
					alignOther = false;
				}
				if (alignThis) {
					// On the first pass, aligned walls are deferred into alignmentVecs, once per
					// wall and side, and skipped. SpreadToFixLocks replays them with
					// SpreadFromAlignmentNodes after all other walls.
					if (!HasOption(options, SpreadFlags.SpreadFromAlignmentNodes) && alignmentVecs != null) {
						int alignIndex = alignmentVecs.IndexOf(wallVec);
						// will allow second alignment of the other end
						if (alignIndex < 0 || alignmentSides[alignIndex] != whichSide) {
							alignmentVecs.Add(wallVec);
							alignmentSides.Add(whichSide);
						}
						return true;
					}
					else {
						start += projAlign;
					}
				}
				if (alignOther) {
					// The far joint is an aligned seed joint, so its expected offset includes the
					// alignment move.
					extraOffset += projAlign;
				}
			}
		}

		bool otherLocked = false;
		if (!HasOption(options, SpreadFlags.IgnoreLocksCompletely)) {
			// True when the opposite side starts a locked span at this end.
			otherLocked = wallVec2.otherWay.IsStartOfSpan(endEnd) && (wallVec2.otherWay.IsLocked()); // only do for end joint of locked wall
		}
		if (!locked) {
			if (otherLocked || whichSide == 1) {
				// The other side of wallVec2 is locked, we shouldn't spread along the unlocked wall to this unlocked span
				if (wallVec2.otherWay.EndOfSpan(startEnd, seedWallStartJoint, seedWallEndJoint) == span.otherWay) {
					return true;
				}
			}
		}

		// A satisfied lock, or an unlocked wall, with no movement has nothing to pass on, so no
		// node is created for the far joint.
		bool matchesLocked = !locked || wallVec2.MatchesLockedLength();
		if (matchesLocked && Utils.AlmostZero(start, 0.001f)) {
			return true;
		}

		// Debug hook for a configured pair of joint indices.
		if (joint.index == CameraController.self.breakWhenSpreadFrom && nextJoint.index == CameraController.self.breakWhenSpreadTo) {
			Utils.Log("Put breakpoint here");
		}
		context = origContext;
		if (busySettingOffsets) {
			context += ", busySettingOffsets";
		}
		context += "\nSpread " + joint.index + " -> " + nextJoint.index + ", " + (locked ? "locked" : "unlocked") + ", along wallVec2 " + wallVec2.spanName + ", options 0x" + ((int)options).ToString("x") + " " + options;
		if (seedWallVec != null) {
			if (alignThis) {
				context += ", alignThis";
			}
			if (alignOther) {
				context += ", alignOther";
			}
			if (stopAligningThis) {
				context += ", wrongSideToAlignThis";
			}
			if (stopAligningOther) {
				context += ", wrongSideToAlignOther";
			}
			if (alignThis || alignOther) {
				context += " " + projAlign.ToString("f2");
			}
		}

		// Part of this node's move that lies along the wall; for whichSide 0 it is subtracted from
		// the wall length to find what would remain.
		float detectExtra = Vector3.Dot(wallVec.stableSideDir, start);

		bool otherStraight = Utils.AlmostParallel(wallVec2.stableSideDir, start);
		// An unlocked wall moved along its own direction only changes length, so the far joint
		// need not move. This holds if the far joint is already a node or at least shortestWall
		// remains. Example: length 1.0, move 0.5 along it, 0.5 remains, so no node is made.
		if (otherStraight && !locked) {
			if (nextNode != null || wallVec2.Length() - detectExtra >= shortestWall) {
				context += "\n Can move joint or slide along span of walls (offset parallel to wall)";
				Log(context);
				if (CameraController.self.recordJointNodesEveryStep) {
					RecordedJointNodes.Record("");
				}
				return true;
			}
		}
		// Expected position of the far joint: its existing offset plus any alignment move for it.
		Vector3 newExtraOffset = extraOffset;
		if (nextNode != null) {
			newExtraOffset += nextNode.offset;
		}

		Vector3 newOffset = start;
		Vector3 newFreeDir = freeDir;
		bool newRootOne = false;
		// A locked span of the wrong length pushes the far joint along the wall by the error.
		// Example: locked 3.0, span 2.8, so the error is 0.2 and the far joint gets start + 0.2 ×
		// direction. With IgnoreLockValues it just moves rigidly.
		if (locked && !matchesLocked && !HasOption(options, SpreadFlags.IgnoreLockValues)) {
			float error = wallVec2.GetLockedLength() - wallVec2.spanLength;
			newOffset += error * wallVec.stableSideDir;
		}
		else if (!locked && !Utils.AlmostZero(start, 0.001f)) {
			Vector3 otherNodePt = nextJoint.pt + newExtraOffset;
			// A fixed node crossing an unlocked wall: if the move keeps at least shortestWall, the
			// far joint may slide along the wall and starts its own freedom group.
			if (freeDir == Vector3.zero) {
				if (Vector3.Dot(otherNodePt - (joint.pt + start), wallVec.stableSideDir) >= shortestWall) {
					newFreeDir = wallVec.stableSideDir;
					newRootOne = true;
				}
			}
			else {
				// This node can slide, so its free-direction ray is intersected with the wall line
				// through the far joint's expected point. If no walls of either group get too
				// short, this group moves to that meeting point instead of creating a node.
				if (Utils.IsectRaysXZ(out Vector3 newNewOffset, nextJoint.pt + start, freeDir, otherNodePt, wallVec.stableSideDir)) {
					Vector3 newOffsetExtra = newNewOffset - nextJoint.pt;
					if (!HasShortWalls(newOffsetExtra) && (rootOfFreedom == null ||
								rootOfFreedom == this || !rootOfFreedom.HasShortWalls(newOffsetExtra))) {
						newOffset = newOffsetExtra;
						JointNode newRootOfFreedom = null;
						Vector3 newRootOffset = Vector3.zero;
						// An existing far node that is fixed, or free across this direction, ends
						// this group's freedom; a parallel one has its group merged with this one.
						if (nextNode != null) {
							if (nextNode.freeDir == Vector3.zero) {
								freeDir = Vector3.zero;
							} else if (Utils.AlmostParallel(nextNode.freeDir, freeDir)) {
								newRootOfFreedom = nextNode.rootOfFreedom;
							} else {
								freeDir = Vector3.zero;
								if (!nextNode.SetOffsetForNodesWithFreedom(nextNode.offset, Vector3.zero, options, "Removing freedom crossing unlocked wall to existing node")) {
									return false;
								}
							}
						}
						return SetOffsetForNodesWithFreedom(newOffset, freeDir, options,
								"Absorb freedom at unlocked wall: " + wallVec2.spanName + ", node " + nextJoint.index + " " + (nextNode == null ? "is new" : "already exists"),
								newRootOfFreedom, newRootOffset);
					}
				}
				else {
					// Parallel rays cannot meet, so the far joint starts its own freedom group.
					newRootOne = true;
				}
			}
		}

		// Both sides still have freedom, so the two free rays are intersected to find one offset
		// shared by the far node and this step. The new offset is used only if no wall in either
		// group gets too short.
		if (newFreeDir != Vector3.zero && nextNode != null && nextNode.freeDir != Vector3.zero && !Utils.AlmostZero(start, 0.001f)) {
			Vector3 nextNodePt = nextJoint.pt + newExtraOffset;
			if (Utils.IsectRaysXZ(out Vector3 newNewOffset, nextNodePt, nextNode.freeDir, nextJoint.pt + newOffset, newFreeDir)) {
				Vector3 newExtra = newNewOffset - nextJoint.pt;
                if ( !nextNode.HasShortWalls( newExtra ) && (nextNode.rootOfFreedom == null || nextNode.rootOfFreedom == nextNode || !nextNode.rootOfFreedom.HasShortWalls( newExtra ))) {
                    if (rootOfFreedom == null || (!HasShortWalls( newExtra ) && (rootOfFreedom == this || !rootOfFreedom.HasShortWalls( newExtra )))) {
                        Vector3 diff = newOffset - start;
						newOffset = newExtra;
						Vector3 nextNodeNewFreeDir = nextNode.freeDir;
						// Freedom survives only on an unlocked wall and only along the wall
						// direction.
						if (locked || !Utils.AlmostParallel(nextNodeNewFreeDir, wallVec.stableSideDir)) {
							nextNodeNewFreeDir = Vector3.zero;
						}
						if (!nextNode.SetOffsetForNodesWithFreedom(newOffset, nextNodeNewFreeDir, options, "Crossing unlocked wall to previous joint: " + wallVec2.spanName)) {
							return false;
						}   // above will set offsets and call Spread on all nodes in the group
						if (freeDir != Vector3.zero) {
							if (locked || !Utils.AlmostParallel(freeDir, wallVec.stableSideDir)) {
								freeDir = Vector3.zero;
							}
							// This group moves by the same amount, keeping the gap diff that the
							// wall needs between the two joints.
							start = newOffset - diff;
							if (!SetOffsetForNodesWithFreedom(start, freeDir, options, "Crossing unlocked wall to previous joint B: " + wallVec2.spanName)) {
								return false;
							}
						}
					}
				}
			}
		}

		if (nextNode != null) {
			// The far joint is a seed joint whose alignment was dropped. Its perpendicular shift
			// is taken out of the seed wall's alignment offsets, and it is moved to newOffset and
			// spread from again.
			if (stopAligningOther) {
				WallVec alignedWallVec = seedWallVec;
				if (alignedWallVec.startJoint != nextJoint) {
					alignedWallVec = alignedWallVec.otherWay;
				}
				if (alignedWallVec.startJoint != nextJoint) {
					Utils.LogError("SpreadAlongWall: seed wall joint mismatch");
				}
				float delta = Vector3.Dot(newOffset - nextNode.offset, alignOffset);
				alignedWallVec.alignmentOffset -= delta;
				nextNode.oldOffset = nextNode.offset;
				nextNode.offset = newOffset;
				if (seedWallVec.startJoint == nextJoint) {
					alignmentOffset -= delta;
				} else {
					alignmentOffset2 -= delta;
				}
				string str;
				if (!nextNode.SpreadToDiscardedNeighbours(options, out str)) {
					RecordedJointNodes.Record("Spread opposite aligned node failed: " + str);
					return false;
				}
			}
			Vector3 otherNodePt = nextNode.offset + extraOffset;
			// Compatible when the offsets are equal, or when their difference lies along either
			// free direction and so can be taken up by sliding.
			if (Utils.AlmostEqual(otherNodePt, newOffset)
					|| (newFreeDir != Vector3.zero && Utils.AlmostZero(Vector3.Dot(newOffset - otherNodePt, Utils.Clock90(newFreeDir)))
					|| nextNode.freeDir != Vector3.zero && Utils.AlmostZero(Vector3.Dot(newOffset - otherNodePt, Utils.Clock90(nextNode.freeDir))))) {
				if (nextNode.freeDir != Vector3.zero) {
					// Free directions that cross cannot both be kept, so the existing node is
					// fixed at newOffset.
					if (newFreeDir == Vector3.zero || !Utils.AlmostParallel(newFreeDir, nextNode.freeDir)) {
						if (!nextNode.SetOffsetForNodesWithFreedom(newOffset, Vector3.zero, options,
								"Hit previous joint, remove its freedom: " + wallVec2.spanName + ", newOffset " + newOffset.ToString("f3") + ", otherOffset " + otherNodePt.ToString("f3"))) {
							return false;
						}
					} else if (locked && (nextNode.rootOfFreedom != rootOfFreedom)) {
						// Parallel freedom across a locked wall: the far group merges into this
						// group, offset by the lock error.
						Vector3 errorOffset = (wallVec2.GetLockedLength() - wallVec2.spanLength) * wallVec.stableSideDir;
						if (!nextNode.SetOffsetForNodesWithFreedom(newOffset, nextNode.freeDir, options,
								"Hit previous joint with parallel freedom: J" + joint.index + "-" + nextJoint.index + ", wallVec2 " + wallVec2.spanName,
								rootOfFreedom, errorOffset)) {
							return false;
						}
					}
				}
				Log( context + "\n Revisiting node: matches, nothing else to do" );
				if (CameraController.self.recordJointNodesEveryStep) {
					RecordedJointNodes.Record("Spread successfully to existing node");
				}
				return true;
			}
			if (CameraController.self.jointNodeLoggingEnabled) {
				Log( "JointNode.SpreadAlongWall() failed at joint " + nextJoint.index + ", spread from " + joint.index + ", originally spread from " + (nextNode.parent != null ? nextNode.parent.joint.index.ToString() : "null") +
					", whichSide " + whichSide );
				Log( " New vec " + newOffset.ToString("f3") + " != old vec " + nextNode.offset.ToString("f3") + ", extra " + extraOffset.ToString("f3") + ", newFreeDir " + newFreeDir.ToString("f2") + ", freeDir " + freeDir.ToString("f2"));
			}
			// Conflicts with the first seed are tolerated when IgnoreConflictWithFirstNode is set.
			if (HasOption(options, SpreadFlags.IgnoreConflictWithFirstNode) && nextNode == nodes[0]) {
				Log( context + "\n Ignore conflict with first node" );
				return true;
			}
			context = context + "\nFailed: movement doesn't match" + 
				"\nnewOffset " + newOffset.ToString("f3") + ", otherOffset " + nextNode.offset.ToString("f3")
				+ ", otherExtraOffset " + extraOffset.ToString("f3") + ", newFreeDir " + newFreeDir.ToString("f3") ;
			return false;
		}

		// Appended to nodes, so the loops in SpreadOverLocksFirst and SetOffsetForNodesWithFreedom
		// will spread from it later.
		nodes.Add(new JointNode(nextJoint, newOffset, this, whichSide));
		JointNode newNode = nodes[nodes.Count - 1];
		newNode.freeDir = newFreeDir;
		// The new node keeps this node's group unless a fresh free direction was found above.
		newNode.rootOfFreedom = (newRootOne ? newNode : rootOfFreedom);
		context = context + "\n Created new node: offset " + newOffset.ToString("f3") + ", freeDir " + freeDir.ToString("f3");
		Log( context );
		if (CameraController.self.recordJointNodesEveryStep) {
			RecordedJointNodes.Record("");
		}
		return true;
	}

	/// <summary>
	/// Tries every wall side at this joint in both directions and stops at the first failure.
	/// </summary>
	bool Spread(SpreadFlags options = SpreadFlags.Default) {
		WallVec wallVec = null;
		while ((wallVec = joint.ForEachWallVec(wallVec)) != null) {
			for (int ws = 0; ws < 2; ws++) {
				if (!SpreadAlongWall(wallVec, ws, options)) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Uses two cursors over the growing nodes list. All pending nodes, including ones appended
	/// meanwhile, spread over locked walls first. Only then does one node spread over unlocked
	/// walls, after which new nodes again get locked spreads. Example: A locked adds B; B locked
	/// adds nothing; A unlocked adds C; C then spreads locked before B spreads unlocked.
	/// </summary>
	static bool SpreadOverLocksFirst(int firstNodeIndex, SpreadFlags options) {
		bool success = true;
		// spread all locked first
		int nextLocked = firstNodeIndex;
		for (int nextUnlocked = firstNodeIndex; nextUnlocked < nodes.Count;) {
			// Spreads from new nodes continue to the end of this loop
			if (nextLocked < nodes.Count) {
				options &= ~SpreadFlags.UnlockedOnly;
				options |= SpreadFlags.LockedOnly;
				success = nodes[nextLocked++].Spread(options);
				if (!success) {
					break;
				}
			} else {
				options &= ~SpreadFlags.LockedOnly;
				options |= SpreadFlags.UnlockedOnly;
				success = nodes[nextUnlocked++].Spread(options);
				if (!success) {
					break;
				}
			}
		}
		options &= ~(SpreadFlags.LockedOnly | SpreadFlags.UnlockedOnly);
		return success;
	}	// SpreadOverLocksFirst

	/// <summary>
	/// Sets up one spread, runs it, and writes offsets to joints on success or discards them on
	/// failure. It then re-fixes any spans whose locks were ignored, by calling itself again.
	/// </summary>
	public static bool SpreadToFixLocks(string _context, WallJoint seed, WallJoint seed2 = null, Vector3 seedVector = new Vector3(), Vector3 seedVector2 = new Vector3(),
			SpreadFlags options = SpreadFlags.Default, WallVec _seedWallVec = null, float _alignmentOffset = 0f, float _alignmentOffset2 = 0f) {
		if (!CameraController.self.enableNewLocking) {
			return false;
		}
		origContext = _context;
		context = _context;
		if (spreadCount++ == 0) {
			RecordedJointNodes.Clear();
		}
		Wall.UpdateAllFromWallVecs(false);
		Initialise(seed, seed2, seedVector, seedVector2);
		seedWallVec = _seedWallVec;
		alignmentOffset = _alignmentOffset;
		alignmentOffset2 = _alignmentOffset2;
		// An unlocked seed wall lets the second seed slide along it. This reads nodes[1], so it
		// expects seed2 whenever _seedWallVec is given.
		if (seedWallVec != null && !seedWallVec.IsLocked()) {
			nodes[1].freeDir = seedWallVec.stableSideDir;
		}
		if (seed2 != null) {
			// Two seeds already have their own offsets and must not be spread into each other.
			options |= SpreadFlags.DontSpreadFromFirstToSecondNode;
		}
		bool success = true;

		alignmentVecs = new List<WallVec>();
		alignmentSides = new List<int>();
		// DontSpreadFromFirstNode leaves nodes[0] in place as a target without spreading from it.
		int startFrom = HasOption(options,SpreadFlags.DontSpreadFromFirstNode)? 1 : 0;
		success = SpreadOverLocksFirst(startFrom, options);
		if (success && alignmentSides != null && alignmentVecs.Count > 0) {
			// Nodes already present have finished spreading, so after the alignment replay only
			// nodes added by the replay are spread from.
			int nextNode = nodes.Count;
			options |= SpreadFlags.SpreadFromAlignmentNodes;
			for (int i = 0; i < alignmentVecs.Count; i++) {
				JointNode alignNode = FindNode(alignmentVecs[i].startJoint);
				if (alignNode != null) {
					success = alignNode.SpreadAlongWall(alignmentVecs[i], alignmentSides[i], options);
					if (!success) {
						break;
					}
				}
			}
			success = success && SpreadOverLocksFirst(nextNode, options);
		}

		RecordedJointNodes.Record(success ? "Finished" : "Cancelled");

		// Applies the spread even when it failed.
		if (CameraController.self.useFailedNewLocking) {
			success = true;
		}

		if (success) {
			Finalise(); // calls cancel and resets all globals
		} else {
			Cancel();
		}

		if (wallsNeedingRepair != null && HasOption(options, SpreadFlags.IgnoreLocksCompletely)) {
			// spread again to fix walls that changed locks
			bool needUpdateReset = true;
			// UpdateAllFromWallVecs runs before the first check and again after each repair,
			// because a repair moves joints and changes span lengths.
			for (int i = 0; i < wallsNeedingRepair.Count; i++) {
				if (needUpdateReset) {
					Wall.UpdateAllFromWallVecs(false);
					needUpdateReset = false;
				}
				WallVec wallVec = wallsNeedingRepair[i];
				if (!wallVec.MatchesLockedLength()) {
					WhichEnd end = endToRepair[i];
					SpreadToFixLocks(_context + ": Repairing[" + i + "] " + wallVec.ShortName(), wallVec, end);
					needUpdateReset = true;
				}
			}
			wallsNeedingRepair = null;
			endToRepair = null;
		}

		return success;
	}   // spreadToFixLocks


	/// <summary>
	/// Middle splits the lock error in half and moves the two span ends in opposite directions.
	/// Example: locked 4.0, span 3.6 gives drag 0.2, so the start joint moves −0.2 and the end
	/// +0.2. Otherwise the joint at the opposite end is the seed with zero offset, so the
	/// locked-length correction moves the whichEnd joint.
	/// </summary>
	public static bool SpreadToFixLocks(string _context, WallVec wallVec, WhichEnd whichEnd) {
		if (!CameraController.self.enableNewLocking) {
			return false;
		}
		bool success;
		if (whichEnd == WhichEnd.Middle) {
			Wall.UpdateAllFromWallVecs(false);
			// for drag center, use the offset range -(lockError/2) to +(lockError/2) and spread from both ends
			Vector3 drag = ((wallVec.GetLockedLength() - wallVec.spanLength) / 2) * wallVec.stableSideDir;
			WallVec start = wallVec.StartOfSpan();
			WallVec end = wallVec.EndOfSpan(WhichEnd.End, null, null);
			success = SpreadToFixLocks(_context, start.startJoint, end.endJoint, -drag, drag);
		} else {
			WhichEnd endOfE = WallSide.OtherEnd(whichEnd);
			WallVec endSpan = wallVec.EndOfSpan(endOfE, null, null);
			success = SpreadToFixLocks(_context, endSpan.GetJoint(endOfE));
		}
		return success;
	}

	public static void DrawNodes(List<JointNode> _nodes, string label, float duration = 5f, WallVec _seedWallVec = null, float _alignmentOffset = 0f, float _alignmentOffset2 = 0f) {
	}

	/// <summary>
	/// Joint index of this node followed by every joint index in its freedom group.
	/// </summary>
	private string FreedomGroupDescription() {
		string str = joint.index + ":";
		for (int i = 0; i < nodes.Count; i++) {
			if (nodes[i].rootOfFreedom == rootOfFreedom) {
				str += nodes[i].joint.index + ",";
			}
		}
		return str;
	}

	/// <summary>
	/// Logs each node's offset and free direction, plus parent and root as list index and joint
	/// index, only when logging is enabled.
	/// </summary>
	private static void LogNodes(string title = "") {
		if (!CameraController.self.jointNodeLoggingEnabled) {
			return;
		}
		if (title != "") {
			title += ": ";
		}
		title = context + ": " + title;
		if (nodes == null) {
			Utils.Log(title + "No JointNodes");
			return;
		}
		Utils.Log(title + nodes.Count + " JointNodes:");
		for (int i = 0; i < nodes.Count; i++) {
			JointNode node = nodes[i];
			string parentIndex = "null";
			if (node.parent != null) {
				parentIndex = nodes.IndexOf(node.parent) + " J" + node.parent.joint.index;
			}
			string rootIndex = "null";
			if (node.rootOfFreedom != null) {
				rootIndex = nodes.IndexOf(node.rootOfFreedom) + " J" + node.rootOfFreedom.joint.index;
			}
			Utils.Log(" " + i + ": joint " + node.joint.description + ", offset " + node.offset.ToString("f3") + ", free " + node.freeDir.ToString("f2") + ", parent " + parentIndex + ", root " + rootIndex);
		}
	}
}
