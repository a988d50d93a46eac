using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

// A linear or curved wall
public partial class Wall : BaseObject, Directable {

	/// <summary>
	/// Returns 0 for a clockwise arc height and 1 otherwise. Before the wall sides exist, the
	/// current index is returned unchanged.
	/// </summary>
	public int PredictStableSideIndex(float newArcHeight) {		// Prefer to use stable index so dragging a joint doesn't flip it. Prefer 'inside' wall
		if (!WallVec.wallSidesHaveBeenSet)								// When initial loading the wall sides haven't yet been set up.
			return stableSideIndex;

		int wallIx = 0;													// inside
		if (!Utils.IsArcHeightClockwise(newArcHeight))					// outside
			wallIx = 1;
			
		return wallIx;
	}

	/// <summary>
	/// float.MaxValue as the default means no predicted arc height. The current side arc height is
	/// used instead, or wallVecs[0].arcHeight while a wall-vec curve update is pending.
	/// </summary>
	public void UpdateCurveStableSide(float newArcHeight = float.MaxValue) {
		if (!WallVec.wallSidesHaveBeenSet)								// When initial loading the wall sides haven't yet been set up.
			return;

		if (newArcHeight == float.MaxValue) {								// Magic number meaning don't predict
			newArcHeight = sideArcHeight;
			if (HasBit(WallFlags.NeedUpdateCurveFromWallVec))
				newArcHeight = wallVecs[0].arcHeight;
		}

		int wallIx = PredictStableSideIndex(newArcHeight);

		SetCurveStableSide(wallIx);
	}

	/// <summary>
	/// Index 1 sets the other-side flag and any other value clears it. Stable side points are
	/// recomputed only on an actual change, and the previous index is returned so a caller can
	/// restore it.
	/// </summary>
	public int SetCurveStableSide(int sideIndex) {
		int oldStableSideIndex = stableSideIndex;
		SetBitTo(WallFlags.CurveStableOtherSide, sideIndex == 1);
		if (sideIndex != oldStableSideIndex)
			UpdateStableSidePoints();
		return oldStableSideIndex;
	}

	/// <summary>
	/// Re-entry is refused while busy, so a nested call made during the joint and object updates
	/// below returns at once. The catch swallows every exception, so the busy flag is always reset.
	/// </summary>
	public void NeedCurveUpdate() {

		if (startJoint == null || endJoint == null)									// Still setting up, perhaps
			return;
		if (!WallVec.wallSidesHaveBeenSet)															// When initially loading the wall sides haven't yet been set up.
			return;
		if (needCurveUpdateBusy)
			return;
		needCurveUpdateBusy = true;

		try {
			if (lockStableCurveSides != LockStableSide.Off)											// Adjust endpoints until we end up with correct arcHeight
				AdjustJointsToKeepStableSide();
			else
				UpdateCurveStableSide();												// Curve has stopped moving now (here) so right time to update

			for (int ix = 0; ix < 2; ix++) {
				WallSide cylinderSide = wallVecs[ix].wallSide;
				if (cylinderSide != null) {
					cylinderSide.arcClockwise = wallVecs[ix].arcClockwise;
					cylinderSide.radius = wallVecs[ix].radius;
					// Each face sits half a thickness off the centre arc: convex faces grow and
					// concave faces shrink. Radius 1 with thickness 0.2 gives 1.1 and 0.9.
					if (IsCurved()) {
						if (wallVecs[ix].IsCurvedConvex()) 
							cylinderSide.radius += thickness/2f;	// Fix for problem with anticlockwise, outer side. Thicker door frame.
						else {
							cylinderSide.radius -= thickness/2f;
							// A wall thicker than twice its radius would give a zero or negative
							// concave radius, so it is held at 0.002 instead.
							if (cylinderSide.radius < 0.002f)
								cylinderSide.radius = 0.002f;
						}

					}
				}
				if (wallVecs[ix].startJoint != null)
					wallVecs[ix].startJoint.NeedUpdate();
			}
			RequestObjectUpdate();
		} catch (System.Exception ex) {
			Utils.LogError("NeedCurveUpdate exception: " + ex);
		}

		needCurveUpdateBusy = false;
	}

	public void NeedUpdateCurveFromWallVec() {
		SetBit(WallFlags.NeedUpdateCurveFromWallVec);
		needUpdateCurvesFromWallVecs = true;
	}

	// When moving joint for a curved wall, we might change which end of the cylinder the arc bulges towards. Correct for this to keep the curve 'stable'.
	public void AdjustJointsToKeepStableSide() {
		if (lockStableCurveSides == LockStableSide.Off)
			return;

		int stableIx = stableSideIndex;													// This wall is continually getting shorter as we pull the joint around
		WallVec stableVec = wallVecs[stableIx];
		Vector3 newCentre;
		bool newClockwise;
		float newRadius;

		float useArcHeight = sideArcHeight;
		// Side 1 runs the opposite way, so its arc height has the opposite sign.
		if (stableIx == 1)
			useArcHeight = -useArcHeight;
		Utils.ArcHeightToCentreAndRadius(useArcHeight, stableVec.stableSidePt, stableVec.stableSideEndPt, out newCentre, out newRadius, out newClockwise);

		float halfThickness = thickness/2f;
		float useRadius = newRadius;									// Radius of other side of wall (stable side) won't change, should we be able to produce it from the centre arc loc
		if (newRadius > 0f) {											// Curved the way we want?
			if (newClockwise) 
				useRadius += halfThickness;
			else
				useRadius -= halfThickness;
		}

		arcCentre = newCentre;
		stableVec.radius = useRadius;
		stableVec.arcClockwise = newClockwise;

		WallVec currVec = stableVec.prevInRoom;
		WhichEnd currJointEnd = WhichEnd.End;
		// Two passes. The first handles the stable vec's start joint; after switching to otherWay,
		// the second handles the joint at the far end. The neighbour vec and the end used switch
		// along with it.
		for (int ix = 0; ix < 2; ix++) {
			Vector3 newPt;
			if (stableVec.startJoint.CanMoveSafely(stableVec, out newPt, false)) {
				if (currVec.wall == this) {											// A self loop
					if (newRadius > 0f) {
						// Scales the point out from the centre by useRadius/newRadius. With
						// newRadius 2 and useRadius 2.1, the point moves 5% further out.
						Vector3 vec = stableVec.stableSidePt - newCentre;
						newPt = newCentre + vec*(useRadius/newRadius);
					} else {																// Wall thicker than twice the radius
						Vector3 right = Utils.CounterClock90(stableSideDir);
						newPt = stableVec.stableSidePt + halfThickness*right;						
					}
					stableVec.startJoint.SetPt(newPt);
				} else {
					float offset = currVec.alignmentOffset;
					// At the End joint the neighbour is met from its other direction, so that
					// direction's offset is used with the sign flipped.
					if (currJointEnd == WhichEnd.End)
						offset = -currVec.otherWay.alignmentOffset;
					if (currVec.GetIntersectionPt(out newPt, currJointEnd, stableVec.stableSidePt, stableVec.stableSideEndPt, stableSideDir, newCentre, newRadius, newClockwise, null, MayExtend.Both, -offset, -halfThickness, stableVec.stableSidePt))
						stableVec.startJoint.SetPt(newPt);
				}
				currVec = stableVec.nextInRoom;
				currJointEnd = WhichEnd.Start;
				stableVec = stableVec.otherWay;
			}
		}
		wallVecs[0].curveMethod = DefineCurveUsing.ArcHeight;							// Adjusting joint can effectively redefine what we want and we don't want to keep recalculating
	}

	public static void UpdateAllCurves() {												// Do this at start of Update() to ensure the walls are stable
		// Nothing happens while a wall-vec curve update is pending or while no lock is on.
		if (needUpdateCurvesFromWallVecs || lockStableCurveSides == LockStableSide.Off)
			return;
		// With this lock the update waits until no touch and no left mouse button remain, so
		// curves settle only when the drag ends.
		if (lockStableCurveSides == LockStableSide.UntilEndOfOperation) {
			if (Input.touchCount != 0 || Input.GetMouseButton(0))
				return;
		}
		// The lock is switched off before the loop so that NeedCurveUpdate takes its
		// UpdateCurveStableSide branch instead of moving the joints again.
		lockStableCurveSides = LockStableSide.Off;
							
		CameraController cc = CameraController.self;
		Wall wall = null;
		while ((wall = cc.ForEachWall(wall)) != null) {
			if (wall.IsCurved())
				wall.NeedCurveUpdate();
			// KeepCentralArc is cleared on every wall, whether curved or not.
			wall.ClearBit(WallFlags.KeepCentralArc);
		}
	}

	/// <summary>
	/// Reuses the child tagged CutShort; otherwise instantiates the cut prefab under obj with the
	/// name suffix -cut.
	/// </summary>
	public static GameObject GetCutObj(GameObject obj) {
		GameObject childObj = Utils.FindChildWithTag(obj, "CutShort");
		if (childObj == null) {
			childObj = GameObject.Instantiate(CameraController.self.prefabCutGeom, obj.transform);
			childObj.name = obj.name + "-cut";
		}
		return childObj;
	}

	/// <summary>
	/// Places the wall origin and yaw from explicit endpoints, else from the joints, else from the
	/// first side. With none of these, the transform is left untouched.
	/// </summary>
	public void UpdateTransform(Vector3? start = null, Vector3? end = null) {
		Vector3 startPt, dir;
		bool oldTransformMode = isTransformBasedOnWallVecs;
		if (start != null && end != null) {
			startPt = start.Value;
			dir = (end.Value - start.Value).normalized;
			isTransformBasedOnWallVecs = true;
		} else if (AreJointsSetUp()) {
			startPt = this.startPt; 
			dir = wallVecs[0].dir;
			isTransformBasedOnWallVecs = true;
		} else if (firstSide != null) {
			startPt = firstSide.start; 
			dir = firstSide.dir;
			isTransformBasedOnWallVecs = false;
		} else 
			return;
		if (isTransformBasedOnWallVecs != oldTransformMode) {								// When going from one mode to the other offset coordinates of openings
			float offset = Vector3.Dot(startPt - transform.localPosition, dir);				// The openings are coded in the way that there is NO possible solution if the openings are (even slightly) misaligned
			if (openings.Count > 0 && !Utils.AlmostZero(offset, eps)) {						// Openings are refreshed when walls updated.
				for (int ix = 0; ix < openings.Count; ix++) {
					Opening op = this.openings[ix];
					// Shifting by the projected change of origin keeps each opening at the same
					// place on the wall. If the new origin lies 0.5 further along dir, an opening
					// at 2.0 moves to 1.5.
					op.startDist -= offset;
					op.endDist -= offset;
				}
				NeedUpdate();
			}
		}

		// The wall origin always sits at y 0 in its parent's space.
		startPt.y = 0f;
		// This must come after the opening shift, which measures against the old position.
		transform.localPosition = startPt;

		Vector3 angles = Vector3.zero;
		// Yaw is taken from the XZ direction: dir (1,0,0) gives 0 degrees and dir (0,0,1) gives
		// -90.
		angles.y = Utils.RadToDeg(Mathf.Atan2(-dir.z, dir.x));
		transform.localEulerAngles = angles;
	}
	
	public static void UpdateWallTransforms() {
		Wall wall = null;
		while ((wall = CameraController.self.ForEachWall(wall)) != null) {
			wall.UpdateTransform();
			wall.NeedUpdate();
		}
	}
	
	// Fill in wall top above a shorter wall that we have joined to. Or at ends of the wall, alongside longer walls.
	// Assume the adjoining wall is not the other way of this wall.
	// Logic here should mirror some of WallVec.SubdivideJoint() , that is, how we decide about whether or not to trim a wall at a joint
	// Our section is between two polygons: bounded [wallDPos,wallEnd), and the irregular sequence  [wallDPos..i]
	public bool FillGapAboveShortWalls(PolyMesh sideMesh, PolyMesh topMesh, WallSide side, WhichEnd whichEnd) {
		if (side.isCap)
			return false;
		
		WallVec wallVec = side.GetWallVec();
		WallVec sWall = wallVec;
		if (wallVec == null)
			return false;
		
		// At the End the joint is reached through the other direction, whose start is that joint.
		if (whichEnd == WhichEnd.End)
			sWall = wallVec.otherWay;

		float wHeight = sWall.GetHeight(WhichEnd.Start);
		float wallDPos = wHeight;

		float botHeight = float.MaxValue;
		bool useIt = false;
		// Walks the walls around the joint, tracking the lowest one shorter than this wall, and
		// stops at the first one at least as tall within eps. With no shorter wall, or no taller
		// wall to stop at, there is no gap to fill.
		WallVec aWalk = sWall.NextInJoint(whichEnd == WhichEnd.End);
		for (; aWalk != null; aWalk = aWalk.NextInJoint(whichEnd == WhichEnd.End)) {
			wallDPos = aWalk.GetHeight(WhichEnd.Start);
			
			if (wallDPos >= wHeight - eps)			// Finish at taller wall
				break;
			useIt = true;							// Some wall is shorter
			if (wallDPos < botHeight)
				botHeight = wallDPos;
		}
		if (!useIt || aWalk == null)
			return false;
		
		WallVec nextWall = aWalk;
		
		Vector3 sidePt, cutPt, cutPtOther;
		Vector3 nwEndPos = side.end;
		if (whichEnd == WhichEnd.Start) {
			sidePt = side.start;
			aWalk = aWalk.otherWay;										// We are at the part of the tall wall that is closest to the wall end
			if (aWalk.wallSide == null)
				return false;
			nwEndPos = aWalk.wallSide.end;
		} else {
			sidePt = side.end;
			if (aWalk.wallSide == null)
				return false;
			nwEndPos = aWalk.wallSide.start;
		}

		if (aWalk.wallSide == null)
			return false;

		WallJoint joint = sWall.startJoint;
		
		// Direction back along the current wall towards the joint
		Vector3 dirBack = wallVec.GetDirection(sidePt, SubdivisionType.Smooth);
		if (whichEnd == WhichEnd.Start)
			dirBack = -dirBack;
		
		// Unit vector towards the end of the other wall
		Vector3 otherWallDir = aWalk.GetDirection(nwEndPos, SubdivisionType.Smooth);
		
		if (wallVec.wall != aWalk.wall && Utils.IsectRaysXZ(out cutPt, sidePt, dirBack, nwEndPos, otherWallDir, eps)) {
			cutPtOther = cutPt;
		} else {			                                                       // Fallback, not yet perfected logic
			// Fallback: move sidePt along dirBack to the joint's projection on that line. With
			// sidePt at 3.0 and the joint at 3.4 along dirBack, cutPt lies 0.4 beyond sidePt.
			float dist = Vector3.Dot(joint.pt, dirBack);
			if (aWalk.wall == this) {										// Self-spur. Parts of the join are transposed.
				bool wantExtend = whichEnd == WhichEnd.End;
				// For a self-spur the cut goes past the farther of the two stubs, plus eps.
				float dist1 = wallVec.GetDistanceToExtendHighStub(whichEnd, wantExtend, dist);
				float dist2 = wallVec.otherWay.GetDistanceToExtendHighStub(WallSide.OtherEnd(whichEnd), !wantExtend, dist);
				dist = Mathf.Max(dist1, dist2);
				dist += eps;
			}
			dist -= Vector3.Dot(sidePt, dirBack);
			cutPt = sidePt + dist*dirBack;										// Ignoring the y position of the point
			if (!Utils.IsectRaysXZ(out cutPtOther, cutPt, Utils.Clock90(dirBack), nwEndPos, otherWallDir, eps))		// A possibility that the other way is just plain bad.
				cutPtOther = cutPt;
		}

		cutPt = sWall.ClampPointToJoint(cutPt);
		cutPtOther = nextWall.ClampPointToJoint(cutPtOther);
		
		cutPt.y = wHeight;
		cutPtOther.y = wHeight;

		// After all that, for the shorter wall, we are sure that there is no join with another wall in the quad [side.start, cutPt, cutPtOther, side.end]
		// Is the sVec the same wall as side/sVec? If so we space the quad for joining to a taller wall to the quad for joining to a shorter wall by height (y)

		Vector3[] vertsD = new Vector3[4];
		vertsD[0] = Utils.SetY(sidePt, botHeight);
		vertsD[1] = Utils.SetY(cutPt, botHeight);;
		vertsD[2] = cutPt;
		vertsD[3] = Utils.SetY(sidePt, wHeight);
		// At the End the cut lies on the other side of sidePt along the wall, so both pairs are
		// swapped to reverse the quad's winding.
		if (whichEnd == WhichEnd.End) {
			Utils.Swap(ref vertsD[0], ref vertsD[1]);
			Utils.Swap(ref vertsD[2], ref vertsD[3]);
		}

		Vector2[] uvsD = new Vector2[4];
		// u is the distance along the wall and v is the height.
		float uStart = StoreySpaceToParametric(vertsD[0]).x;
		float uEnd = StoreySpaceToParametric(vertsD[1]).x;
		uvsD[0] = new Vector2(uStart, botHeight);
		uvsD[1] = new Vector2(uEnd, botHeight);
		uvsD[2] = new Vector2(uEnd, wHeight);
		uvsD[3] = new Vector2(uStart, wHeight);

		sideMesh.AddPolygon(vertsD, uvsD);
		
		List<Vector3> topVerts = null;
		// A top cap is built when the taller wall's height differs from this one, and always at
		// the End.
		if (!Utils.AlmostEqual(wHeight, wallDPos, eps) || whichEnd == WhichEnd.End) {
			topVerts = new List<Vector3>();
			topVerts.Add(Utils.SetY(nwEndPos, wHeight));
			// Where more than two wall vecs meet, the cap also passes through the joint point.
			if (joint.GetNumWallVecs() > 2)
				topVerts.Add(Utils.SetY(joint.pt, wHeight));
			topVerts.Add(Utils.SetY(sidePt, wHeight));
			topVerts.Add(cutPt);
		}

		bool addedOtherWay = false;
		if (!Utils.AlmostEqual(cutPtOther, cutPt, eps)) {
			if (topVerts != null)
				topVerts.Add(cutPtOther);
			
			if (!Utils.AlmostEqual(wHeight, wallDPos, eps)) {			// Don't add this edge if the walls at same height, since we're using the tops of the walls to describe the base shape
				addedOtherWay = true;
			} else {
				if (wallVec.isInterior != aWalk.isInterior)				// Add this edge if we've already decided it matters - there's a definite (possibly) lower wall
					addedOtherWay = wallVec.isInterior;
				else {
					if (whichEnd == WhichEnd.End)						// but for wallEnd == 0 we might not need it
						addedOtherWay = true;
				}
			}
		}
		if (addedOtherWay) {
			vertsD[0] = Utils.SetY(cutPt, botHeight);;
			vertsD[1] = Utils.SetY(cutPtOther, botHeight);
			vertsD[2] = cutPtOther;
			vertsD[3] = cutPt;
			if (whichEnd == WhichEnd.End) {
				Utils.Swap(ref vertsD[0], ref vertsD[1]);
				Utils.Swap(ref vertsD[2], ref vertsD[3]);
			}
			
			// This quad lies across the wall, so u is measured along the perpendicular of dirBack.
			Vector3 parV = Utils.Clock90(dirBack);
			uStart = Vector3.Dot(vertsD[0], parV);
			uEnd = Vector3.Dot(vertsD[1], parV);
			uvsD[0] = new Vector2(uStart, botHeight);
			uvsD[1] = new Vector2(uEnd, botHeight);
			uvsD[2] = new Vector2(uEnd, wHeight);
			uvsD[3] = new Vector2(uStart, wHeight);
			
			sideMesh.AddPolygon(vertsD, uvsD);
		}

		if (topVerts != null) {
			Vector3[] topV = new Vector3[topVerts.Count];
			for (int ix = 0; ix < topVerts.Count; ix++) {
				// At the End the cap vertices are stored in reverse order, matching the swapped
				// side quads.
				int rIx = ix;
				if (whichEnd == WhichEnd.End)
					rIx = topVerts.Count - 1 - ix;
				topV[rIx] = StoreyToWallSpace(topVerts[ix]);
			}
			topMesh.AddPolygon(topV);
		}
		return true;
	}

	/// <summary>
	/// True when either side is interior and its room's ceiling is shown.
	/// </summary>
	public bool HasCeilingStrip() {
		return (wallVecs[0].isInterior && !wallVecs[0].room.IsCeilingHidden()) || (wallVecs[1].isInterior && !wallVecs[1].room.IsCeilingHidden());		
	}
	
	// We generate for all openings, and openings can be concave, so may require more than 1 polygon
	public List<List<Vector3>> CreateWallTopPolygons(float finalHeight, bool isFullHeight, bool wantCutDown, bool useCeilingHeight, bool alwaysBreakForOpenings, int whichSide = -1) {
		List<List<Vector3>> results = new List<List<Vector3>>();
		List<Vector3> outline = GetOutline(!useCeilingHeight, useCeilingHeight, whichSide);
		if (outline == null || outline.Count < 3)
			return results;
		
		// Starting at float.MinValue makes the first stretch begin at the wall start.
		float lastEndDist = float.MinValue;
		float startDist, endDist, endDistDummy;
		float startHeight, endHeight;
		if (useCeilingHeight) {
			startHeight = this.startJoint.ceilingHeight;
			endHeight = this.endJoint.ceilingHeight;
		} else {
			startHeight = this.startHeight;
			endHeight = this.endHeight;		
		}
		float topStartHeight = startHeight, topEndHeight = endHeight;				// When no opening
		float openingStartHeight = topStartHeight;
		float openingEndHeight = topEndHeight;
			
		// Quad for wall without opening
		
		float length;
		float alpha;
		float minU = 5f;														// Should never be used - made visible to aid debug.
		// minU is the wall length used to turn opening distances into fractions.
		if (startJoint != null && endJoint != null) {
			minU = wallVecs[0].ArcLength();
		} else if (firstSide != null) {
			minU = GetDistanceFromWorldPt(firstSide.end, true);
		}
		
		for (int ix = 0; ix <= openings.Count; ix++) {											// <= intentional - allow 'no opening' case first
			Vector3 curr;

			Opening opening = null;
			
			if (ix < openings.Count) {
				opening = openings[ix];
				// Heights at an opening are interpolated by position. With start 2.4, end 3.0 and
				// an opening at 2 on a 4 m wall, the height is 2.7.
				length = opening.startDist/minU;
				openingStartHeight = Mathf.Lerp(startHeight, endHeight, length);
				length = opening.endDist/minU;
				openingEndHeight = Mathf.Lerp(startHeight, endHeight, length);
				if (!alwaysBreakForOpenings && (Mathf.Max(openingStartHeight, openingEndHeight) <= opening.bottom || Mathf.Min(openingStartHeight, openingEndHeight) > opening.top + eps))		// We clip the top of the opening which can produce Min(start,end) > opening.top
					continue;

				// A skipped opening leaves lastEndDist alone, so the next stretch spans across it.
				startDist = opening.startDist;
				topStartHeight = openingStartHeight;									// Sloping wall
			} else {
				opening = null;
				startDist = float.MaxValue;
				topStartHeight = endHeight;
			}
			
			List<Vector3> vertsT = new List<Vector3>();
			float prev = 0f;
			for (int jx = 0; jx <= outline.Count && outline.Count > 0; jx++) {					// <= also intentional - complete polygon
				int jc = jx%outline.Count;
				Vector3 param = StoreySpaceToParametric(outline[jc]);
				alpha = param.x;
				curr = param;
				if (jx == 0)
					prev = alpha;
				
				if (alpha > lastEndDist && prev <= lastEndDist)									// Cross previous opening
				{
					curr.x = lastEndDist;
					curr.y = startHeight;
					vertsT.Add(ParametricToStoreySpace(curr));
				}

				if (alpha > startDist && prev <= startDist || alpha < startDist && prev >= startDist)	// Cross current opening
				{
					curr.x = startDist;
					curr.y = topStartHeight;
					vertsT.Add(ParametricToStoreySpace(curr));
				}

				if (alpha < lastEndDist && prev >= lastEndDist)									// Previous opening past end of previous wall
				{
					curr.x = lastEndDist;
					curr.y = startHeight;
					vertsT.Add(ParametricToStoreySpace(curr));
				}

				// Only original outline points strictly inside the stretch are kept. The
				// wrap-around pass at jx == outline.Count adds crossings only.
				if (alpha > lastEndDist && alpha < startDist && jx < outline.Count)
					vertsT.Add(outline[jc]);
				prev = alpha;
			}
			for (int jx = 0; jx < vertsT.Count; jx++) {
				curr = InverseTransformPoint(vertsT[jx]);
				// Cut-down tops are flattened to finalHeight. Full-height walls with no interior
				// side sit eps below it.
				if (wantCutDown)
					curr.y = finalHeight;
				else if (isFullHeight && !wallVecs[0].isInterior && !wallVecs[1].isInterior)
					curr.y = finalHeight - eps;
				vertsT[jx] = curr;
			}
			results.Add(vertsT);
			
			// The next stretch starts where this opening ends, at the wall-top height there.
			if (opening != null) {
				lastEndDist = opening.endDist;
				startHeight = openingEndHeight;
			}
		}
		return results;
	}
	
	public void CreateWallTopMesh(PolyMesh wallTopMesh, float finalHeight, bool isFullHeight, bool wantCutDown, bool useCeilingHeight, bool alwaysBreakForOpenings, int whichSide = -1) {
		
		List<List<Vector3>> polys = CreateWallTopPolygons(finalHeight, isFullHeight, wantCutDown, useCeilingHeight, alwaysBreakForOpenings, whichSide);
		
		for (int ix = 0; ix < polys.Count; ix++)
			wallTopMesh.AddPolygon(polys[ix].ToArray());
	}

	public void CheckOpeningOrder() {
		// The transform goes first because a change of transform mode shifts opening distances,
		// and the sort must see the shifted values.
		UpdateTransform();
		openings.Sort();
	}

}
