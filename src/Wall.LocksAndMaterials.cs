using System.IO;
using UnityEngine;
using Walkthrough2D.Sketch;

// Represents the polygon of a wall along the floor when viewed from above.
public partial class Wall : BaseObject, Directable {

  // Wall calls this to make sure it inherits an already drawn wall's materials when
  // walls are being split at joints, and the new pieces need to inherit the old materials.
  public void InheritMaterialsAtStart() {
    WallVec wallVec = wallVecs[0];
    WallVec nVec = wallVec.prevInRoom;
    // Neighbours belonging to this same wall are skipped, so a wall never inherits from itself.
    if (nVec != null && nVec.wall != this) {
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.WallSide, nVec, WallVec.MaterialIndex.Default);
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.Skirting, nVec, WallVec.MaterialIndex.Default);
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.Cornice, nVec, WallVec.MaterialIndex.Default);
      // Both caps take the neighbour's WallSide material, because neighbours have no matching cap
      // slot to copy from. The far end below copies no caps.
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.StartCap, nVec, WallVec.MaterialIndex.WallSide);
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.EndCap, nVec, WallVec.MaterialIndex.WallSide);
    }
    wallVec = wallVecs[1];
    nVec = wallVec.nextInRoom;
    if (nVec != null && nVec.wall != this) {
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.WallSide, nVec, WallVec.MaterialIndex.Default);
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.Skirting, nVec, WallVec.MaterialIndex.Default);
      wallVec.CopyMaterialFrom(WallVec.MaterialIndex.Cornice, nVec, WallVec.MaterialIndex.Default);
    }
  }
  
  public static bool IsValid(Wall wall) {
    return wall != null && !wall.isBeingDeleted;
  }
  
  public bool HasBit(WallFlags bit) {
    return Utils.HasBit(flags, (int)bit);
  }

  public void ClearBit(WallFlags bit) {
    flags = Utils.ClearBits(flags, (int)bit);
  }
  
  public void SetBit(WallFlags bit) {
    flags = Utils.SetBits(flags, (int)bit);
  }
  
  public void SetBitTo(WallFlags bit, bool on) {
    flags = Utils.SetBitsTo(flags, (int)bit, on);
  }
    
  // Returns the shared material reference for the given index, or null if out of range.
  public MaterialReference GetMaterialRef(MaterialIndex materialIndex) {
    int index = (int)materialIndex;
    if (index < 0 || index >= materialRefs.Length)
      return null;
    return materialRefs[index];
  }

  public void CopyMaterialFrom(MaterialIndex toIndex, Wall fromVec, MaterialIndex fromIndex = MaterialIndex.Default) {
    // Default means the same slot on both walls. For example, (Skirting, v) copies v's Skirting.
    if (fromIndex == MaterialIndex.Default)
      fromIndex = toIndex;
    GetMaterialRef(toIndex).Set(fromVec.GetMaterialRef(fromIndex), null);
  }

  public void CopyAllMaterialsFrom(Wall fromVec) {
    for (int i = 0; i < materialRefs.Length; i++) {
      // The loop index doubles as a MaterialIndex, so materialRefs must be ordered by
      // MaterialIndex value.
      CopyMaterialFrom((MaterialIndex)i, fromVec);
    }
  }

  WallVec.LockMask GetLockBit(BaseObject subObj, ApplyType applyType, out WallVec wallVec) {
    wallVec = null;
    var wallSide = subObj as WallSide;
    var skirtingObj = subObj as SkirtingObj;
    if (wallSide != null) {
      wallVec = wallSide.GetWallVec();
    }
    else if (skirtingObj != null) {
      wallVec = skirtingObj.skirting.wallVec;
    }
    if (wallVec == null) {
      
      return WallVec.LockMask.None;
    }
    
    // The exact apply types are tested before the bit test below. MATERIAL on a skirting object
    // falls through to the skirting or cornice material checks.
    if (applyType == ApplyType.MATERIAL && !skirtingObj)
      return WallVec.LockMask.WallMaterial;
    if (applyType == ApplyType.SKIRTING)
      return WallVec.LockMask.SkirtingShape;
    if (applyType == ApplyType.CORNICE)
      return WallVec.LockMask.CorniceShape;         
    // Only skirting objects reach the material locks, and the profile type decides between the
    // skirting and cornice bits.
    if (Utils.HasBit((int)applyType, (int)ApplyType.SKIRTING_OR_CORNICE) && skirtingObj) {
      if (skirtingObj.skirting.type == ProfileType.SKIRTING)
        return WallVec.LockMask.SkirtingMaterial;
      if (skirtingObj.skirting.type == ProfileType.CORNICE)
        return WallVec.LockMask.CorniceMaterial;
    }
    return WallVec.LockMask.None;
  }

  public override bool HasLockBit(BaseObject subObj, ApplyType applyType) {
    WallVec wallVec;
    WallVec.LockMask lockMask = GetLockBit(subObj, applyType, out wallVec);
    if (lockMask == WallVec.LockMask.None || wallVec == null)
      return false;
    return wallVec.HasLockBit(lockMask);
  }

  public override void SetLockBit(BaseObject subObj, ApplyType applyType) {
    WallVec wallVec;
    WallVec.LockMask lockMask = GetLockBit(subObj, applyType, out wallVec);
    if (lockMask == WallVec.LockMask.None || wallVec == null)
      return;
    // Lock bits are ORed into the existing mask, and nothing here clears them.
    wallVec.lockMask = (WallVec.LockMask)Utils.SetBits((int)wallVec.lockMask, (int)lockMask);
  }
  
  // Wall joints are one per junction of walls, and are the scaffolding the walls build from.
  // Each wall joint references pairs of wall sides from walls that are at that junction.
  public bool AreJointsSetUp() {
    return wallVecs[0] != null && wallVecs[1] != null && startJoint != null && endJoint != null;
  }

  public bool IsEndJointConnected() {
    return !endJoint.isCap;
  }

  public float GetSideOffset(WhichEnd whichEnd, int sideIdx) {
    return wallVecs[0].GetSideOffset(whichEnd, sideIdx);
  }

  // If the end is capped, returns a side to use, else connects the end to two other walls which may enclose around the curve.
  void CapAndConnect(WhichEnd whichEnd, WallSide[] sides, out WallSide endCap, out WallSide stepCap0, out WallSide stepCap1, int endCapMultId = -1) {
    // End works from wallVecs[0] with sides[0] as the leading side, and Start works from
    // wallVecs[1] with sides[1]. Either way, that vec's own endJoint is inspected.
    int idx = whichEnd == WhichEnd.End ? 0 : 1;  int other = 1 - idx;
    WallSide endSide = sides[idx];   WallSide otherSide = sides[other];
    // Initialize these as null.
    endCap = null;
    stepCap0 = null;
    stepCap1 = null;
    
    WallVec vec = wallVecs[idx];
    if (vec.endJoint == null) {
      return;    // Probably being deleted
    }
    if (vec.endJoint.isCap) {
      // If the end is capped, add a side to connect the two sides of this wall.
      endCap = WallSide.Create("Cap" + idx + "to" + other, true, this, endSide, false, -1f, false, endCapMultId);
      endSide.AppendSideToWall(endCap);
      endSide.room = vec.room;
      // The cap is spliced between the two sides of this wall, closing the room chain around the
      // wall end.
      endSide.nextInRoom = endCap;
      endCap.nextInRoom = otherSide;
    } else {
      var nextVec = vec.NextInRoom(WhichEnd.End, 0, true);
      // A step cap is added only when the end is misaligned and this side reaches further than the
      // next wall's start. Side 1 at 166 uses the opposite comparison because it faces the other
      // way.
      if (vec.Misaligned(WhichEnd.End, 0) && vec.GetSideOffset(WhichEnd.End, 0) > nextVec.GetSideOffset(WhichEnd.Start, 0)) {
        // For curved paths, connect two walls at their ends with an extra cap to fill the gap if the ends both turn away from each other.
        stepCap0 = WallSide.Create("StepCap" + whichEnd + idx, true, this, endSide, false, -1f, false, -1);
        endSide.AppendSideToWall(stepCap0);
        endSide.room = vec.room;
        endSide.nextInRoom = stepCap0;
        stepCap0.nextInRoom = nextVec.wallSide;
      } else {
        var oSide = nextVec.wallSide;
        // If the next side is preceded by its own wall's cap, the link goes to that cap so the cap
        // stays in the chain.
        if (oSide != null && oSide.prevInRoom != null && oSide.prevInRoom.wall == oSide.wall && oSide.prevInRoom.isCap)
          oSide = oSide.prevInRoom;
        endSide.nextInRoom = oSide;
      }
      nextVec = vec.NextInRoom(WhichEnd.End, 1, true);
      if (vec.Misaligned(WhichEnd.End, 1) && vec.GetSideOffset(WhichEnd.End, 1) < nextVec.GetSideOffset(WhichEnd.Start, 1)) {
        // Side 1 links backwards, so the neighbour's reverse vec supplies the side to attach to.
        nextVec = nextVec.otherWay;
        stepCap1 = WallSide.Create("StepCap" + whichEnd + other, true, this, otherSide, false, -1f, false, -1);
        otherSide.InsertSideToWall(stepCap1);
        otherSide.room = vec.otherWay.room;
        otherSide.prevInRoom = stepCap1;
        stepCap1.prevInRoom = nextVec.wallSide;
      } else {
        nextVec = nextVec.otherWay;
        var oSide = nextVec.wallSide;
        if (oSide != null && oSide.nextInRoom != null && oSide.nextInRoom.wall == oSide.wall && oSide.nextInRoom.isCap)
          oSide = oSide.nextInRoom;
        otherSide.prevInRoom = oSide;
      }
    }
  }

  // When changing the move bounds of a wall, it is necessary to return all objects it holds to its
  // sides, to avoid them going out of range.
  public void MoveObjectsBackToSides() {
    // The loop walks backwards so that objects leaving this transform do not shift the indices
    // still to be visited.
    for (int childIdx = transform.childCount - 1; childIdx >= 0; childIdx--) {
      var objInfo = transform.GetChild(childIdx).GetComponent<ObjectInfo>();
      if (objInfo != null) {
        WallSide parentSide = objInfo.parentWallRef.Get();
        if (parentSide == null) {
          // There is no side to put the object back on, so it is removed.
          CameraController.self.RemoveObject(objInfo.gameObject, false);
        } else {
          objInfo.PutDown(parentSide.gameObject, false, true, true);
        }
      }
    }
  }
  
  // Calculate the side's corner point before curving is applied.
  public Vector3 GetCornerBeforeCurving(int whichEndIndex, int whichSide) {
    var start = wallVecs[whichEndIndex].offsetStartPt;
    var dir0 = wallVecs[whichEndIndex].dir;
    var dirClock0 = Utils.Clock90(dir0);
    var whichEnd = whichEndIndex == 0 ? WhichEnd.Start : WhichEnd.End;
    WallVec otherVec;
    // Where the end index equals the side index, the corner is made with prevInRoom. Otherwise it
    // is made with the reverse vec's nextInRoom, and the perpendicular is flipped.
    if ((whichEndIndex == 0) == (whichSide == 0)) {
      otherVec = wallVecs[whichEndIndex].prevInRoom;
    } else {
      otherVec = wallVecs[whichEndIndex].otherWay.nextInRoom;
      dirClock0 = -dirClock0;
    }
    // The start moves sideways by half the thickness. For example, a thickness of 0.2 moves it
    // 0.1.
    start += (thickness / 2) * dirClock0;
    
    var end = otherVec.offsetStartPt;
    var otherDir = otherVec.dir;
    var otherClocked = Utils.Clock90(otherDir);
    end += (otherVec.wall.thickness / 2) * otherClocked;

    // In case of a straight wall being pushed to approach an angle, the same direction approach causes
    // the ideal corner to be undefined (parallel rays), so the corner should be side of the wall and pushed
    // out by the distance away from the obsereved corner to the wall being approached.
    Vector3 pt;
    if (!Utils.IsectRaysXZ(out pt, start, dir0, end, otherDir, eps)) {
      pt = start;
      otherVec = wallVecs[0].NextInRoom(whichEnd, 1 - whichSide, false);   // The side through, skip over hatches if any.
      // The point is pushed out only when the wall passed through is not parallel. When it is
      // parallel, the side point is used unchanged.
      if (!Utils.AlmostParallel(otherVec.dir, dir0, eps)) {
        pt += (otherVec.wall.thickness / 2) * dir0;
      }
    }
    return pt;
  }
  
  // Recreates wall sides, and the next/prevInRoom links to other sides.
  // Sides could be just one side that wrap around at the ends, or each side a separate wall.
  // Because sides are infinitesimal thin, they can have zero radius, an issue that doesn't occur with walls that have thickness.
  void UpdateWallSidesFromWallVecs_Part1(ref WallSide[] sides) {
    if (!HasBit(WallFlags.NeedWallSides) || startJoint == null || endJoint == null) {  // There will be nothing to build from.
      return;
    }
    // This Wall could only be called from here on the way to LockTest() and reset, so prepare these ahead of time to act as a flag to say
    // that LockTest() is needed.  When this block is exited, those calls to LockTest() are performed immediately, to make sure all locks
    // data is up to date.  It must be after NeedWallSides test in case this is called after already given up stamp of approval and
    // LockTest will never be called.
    wallVecs[0].NeedLockTest();
    wallVecs[1].NeedLockTest();
    // Sides must be an array passed in because ref parameters are not allowed with async methods.
    sides = new WallSide[2];
    // s0 and s1 alias the array slots, so GetSides writes its results straight into sides.
    ref WallSide s0 = ref sides[0];   ref WallSide s1 = ref sides[1];
    GetSides(out s0, out s1, null, null, SideType.ForwardAndBackward);
    if (sides[0] == null || sides[1] == null || sides[0] == sides[1]) {
      if (CameraController.self.logUpdates) {
        if (sides[0] == null || sides[1] == null) {
          LogWall("UpdateWallSidesFromWallVecs_Part1(): GetSides() returned null");
        } else {
          LogWall("UpdateWallSidesFromWallVecs_Part1(): GetSides() returned same two sides");
        }
      }
      
      // Clearing both slots makes the loop below delete every existing side, and two fresh sides
      // are then created.
      sides[0] = sides[1] = null;
    }

    // Destroy any of this Wall's WallSides that aren't the chosen one. Normally there are two, but after changing from 2 sides to 1 side, there can be three.
    WallSide n, w = ForEachWallSide((WallSide)null);
    while (w != null) {
      // The next side is fetched before the current one may be deleted, so deleting it does not
      // cut the iteration short.
      n = w;  w = ForEachWallSide(n);
      if (n != sides[0] && n != sides[1])
        WallSide.DeleteWallSide(n, true);
    }

    if (sides[0] == null) {   
      sides[0] = WallSide.Create("WallSide0", false, this, null, false, -1f, false, -1);
      AppendWallSide(sides[0]);
      sides[0].dir = wallVecs[0].dir;
      sides[0].room = wallVecs[0].room;
      firstSide = sides[0];        // This is the first wallSide of this wall, but not necessarily the start of the wall list, or of the room.
    }
    if (sides[1] == null) {
      sides[1] = WallSide.Create("WallSide1", false, this, null, false, -1f, false, -1);
      sides[1].dir = wallVecs[1].dir;
      AppendWallSide(sides[1]);
      sides[1].room = wallVecs[1].room;
    }
    sides[0].arcClockwise = wallVecs[0].arcClockwise;
    sides[1].arcClockwise = wallVecs[1].arcClockwise;
    sides[0].radius = wallVecs[0].radius;
    sides[1].radius = wallVecs[1].radius;

    if (IsCurved()) {
      // Make an inside and outside side for a curved wall.
      WallSide insideSide = sides[0].arcClockwise ? sides[0] : sides[1];
      // arcClockwise on sides[0] decides both roles, so insideSide and outsideSide are always
      // different sides.
      WallSide outsideSide = !sides[0].arcClockwise ? sides[0] : sides[1];
      insideSide.radius -= thickness / 2;
      outsideSide.radius += thickness / 2;
      // Sides have no thickness, so the inside radius can reach zero or go negative. For example,
      // radius 0.1 and thickness 0.3 give 0.1 - 0.15 = -0.05, which is raised to 0.002.
      if (insideSide.radius < 0.002f) {
        insideSide.radius = 0.002f;
      }
      if (outsideSide.radius < 0.002f) {
        outsideSide.radius = 0.002f;
      }
    }
  }

  // We'd like to make this function async with return type Task<int>, but Unity 5.6 doesn't support that.
  void UpdateWallSidesFromWallVecs_Part2(WallSide[] sides) {
    if (!HasBit(WallFlags.NeedWallSides) || startJoint == null || endJoint == null || sides == null) {  // There will be nothing to build from.
      return;
    }
    // The flag is cleared before the early return at 321, so unusable sides are not rebuilt here
    // again until NeedWallSides is set once more.
    ClearBit(WallFlags.NeedWallSides);

    // PinchedSide is reset on every rebuild and set again below only for sides that collapse.
    wallVecs[0].ClearBit(WallVecFlags.PinchedSide);
    wallVecs[1].ClearBit(WallVecFlags.PinchedSide);
    if (sides[0] == null || sides[1] == null || sides[0] == sides[1]) {
      if (CameraController.self.logUpdates) {
        if (sides[0] == null || sides[1] == null) {
          LogWall("UpdateWallSidesFromWallVecs_Part2(): GetSides() returned null");
        } else {
          LogWall("UpdateWallSidesFromWallVecs_Part2(): GetSides() returned same two sides");
        }
      }
      return;
    }

    WallSide nw, prevSide, nextSide;
    WallSide endCap0 = null, endCap1 = null,
      stepCap00 = null, stepCap01 = null, stepCap10 = null, stepCap11 = null;
    AreJointsSetUp();
    CapAndConnect(WhichEnd.End, sides, out endCap0, out stepCap01, out stepCap11);
    CapAndConnect(WhichEnd.Start, sides, out endCap1, out stepCap10, out stepCap00 );
      
    Vector3 perp0 = wallVecs[0].GetNormal(startPt);
    Vector3 perp1 = wallVecs[0].GetNormal(endPt);
    // Offset based on thickness of connecting wall?
    Vector3 perp0Start = GetSideOffset(WhichEnd.Start, 0) * perp0;
    Vector3 perp0End = GetSideOffset(WhichEnd.Start, 1) * perp0;
    Vector3 perp1Start = GetSideOffset(WhichEnd.End, 0) * perp1;
    Vector3 perp1End = GetSideOffset(WhichEnd.End, 1) * perp1;
    sides[0].SetEndPoints(startPt + perp0Start, endPt + perp1Start);
    // sides[1] runs from endPt back to startPt, opposite to sides[0]. This is why caps join
    // sides[0].end to sides[1].start at one end and sides[1].end to sides[0].start at the other.
    sides[1].SetEndPoints(endPt + perp1End, startPt + perp0End);

    // The sides between joints are capped too.
    if (endCap0)
      endCap0.SetEndPoints(sides[0].end, sides[1].start);  
    if (stepCap01)
      stepCap01.SetEndPoints(sides[0].end, sides[1].start);  
    if (stepCap11)
      stepCap11.SetEndPoints(sides[0].end, sides[1].start);  
    if (endCap1)
      endCap1.SetEndPoints(sides[1].end, sides[0].start);  
    if (stepCap00)
      stepCap00.SetEndPoints(sides[1].end, sides[0].start);  
    if (stepCap10)
      stepCap10.SetEndPoints(sides[1].end, sides[0].start);  

    var prevSides = new WallSide[2];
    var nextSides = new WallSide[2];
    Vector3 prevEnd, nextEnd;
    bool gotPrev, gotNext;
    for (int idx = 0; idx < 2; idx++) {
      // Each wall can have end caps, or link with a sides of other walls.
      gotPrev = wallVecs[idx].GetPrevSideCornerPoint(out prevEnd);
      gotNext = wallVecs[idx].GetNextSideCornerPoint(out nextEnd);
      // Corner points from the neighbouring walls replace the plain offsets set at 338-339.
      sides[idx].SetEndPoints(prevEnd, nextEnd);

      // The links are captured before the side may be deleted at 372. Sides whose wall is null are
      // dropped because they cannot be told to update.
      prevSides[idx] = sides[idx].prevInRoom;   // Note that cap walls belong to the same side.
      if (prevSides[idx] != null && prevSides[idx].wall == null)
        prevSides[idx] = null;
      nextSides[idx] = sides[idx].nextInRoom;   // Note that cap walls belong to the same side.
      if (nextSides[idx] != null && nextSides[idx].wall == null)
        nextSides[idx] = null;
      // A side is pinched when its corners coincide or run backwards along the wall. For example,
      // with dir (1,0,0), prevEnd.x = 2 and nextEnd.x = 1.5 give a dot of -0.5, so the side is
      // deleted.
      if (Utils.AlmostEqual(prevEnd, nextEnd, eps) || Vector3.Dot(nextEnd - prevEnd, wallVecs[idx].dir) < 0) {
        WallSide.DeleteWallSide(sides[idx], false);
        sides[idx] = null;
        wallVecs[idx].SetBit(WallVecFlags.PinchedSide);
        // After the side is deleted, the previous neighbour's own corner becomes prevEnd, so that
        // neighbour is not moved to the vanished side's point below.
        wallVecs[idx].prevInRoom.GetNextSideCornerPoint(out prevEnd);
      }
      // Tell wall sides in other walls that they need updating if they connect with sides of this wall.
      nw = prevSides[idx];
      if (nw != null) {
        if (gotPrev && !Utils.AlmostEqual(nw.end, prevEnd, eps)) {
          nw.SetEndPoints(nw.start, prevEnd);
          if (IsValid(nw.wall)) {
            nw.wall.NeedUpdate();
          }
        }
      }
      nw = nextSides[idx];
      if (nw != null) {
        if (gotNext && !Utils.AlmostEqual(nw.start, nextEnd, eps)) {
          nw.SetEndPoints(nextEnd, nw.end);     // Ending point relocated because of situation with curved paths.
          if (IsValid(nw.wall)) {
            nw.wall.NeedUpdate();
          }
        }
      }
    }
    wallVecs[0].SetWallSide(sides[0], false);         // This resets wall seam information used to split walls at the seam, and must be done after ends have been set.
    wallVecs[1].SetWallSide(sides[1], false);
    Utils.LogUpdate("UpdateWallSidesFromWallVecs_Part2(): set side0 ends: " + wallVecs[0].description);
    Utils.LogUpdate("UpdateWallSidesFromWallVecs_Part2(): set side1 ends: " + wallVecs[1].description);

    // Caps get their final points only when both sides survived pinching. Otherwise they keep the
    // provisional points set above.
    if (sides[0] != null && sides[1] != null) {
      // Again refresh of the caps so we get updated values now that everything has been built.
      if (endCap0)
        endCap0.SetEndPoints(sides[0].end, sides[1].start);
      if (stepCap01)
        stepCap01.SetEndPoints(sides[0].end, wallVecs[0].nextInRoom.offsetStartPt + 
          (wallVecs[0].nextInRoom.wall.thickness / 2) * perp1);
      if (stepCap11)
        stepCap11.SetEndPoints(wallVecs[1].prevInRoom.offsetEndPt - 
          (wallVecs[1].prevInRoom.wall.thickness / 2) * perp1, sides[1].start);
      if (endCap1)
        endCap1.SetEndPoints(sides[1].end, sides[0].start);
      if (stepCap00)
        stepCap00.SetEndPoints(wallVecs[0].prevInRoom.offsetEndPt + 
          (wallVecs[0].prevInRoom.wall.thickness / 2) * perp0, sides[0].start);
      if (stepCap10)
        stepCap10.SetEndPoints(sides[1].end, wallVecs[1].nextInRoom.offsetStartPt - 
          (wallVecs[1].nextInRoom.wall.thickness / 2) * perp0);
      
    }

    MoveObjectsBackToSides();// needs to happen last - it clears parenting, and must then look directly at the transform.
    
    UpdateTransform();
    if (sides[0] != null) {
      CameraController.ApplyMaterialReference(sides[0].gameObject, null, ApplyType.NONE);
    }
    if (sides[1] != null) {
      CameraController.ApplyMaterialReference(sides[1].gameObject, null, ApplyType.NONE);
    }
    if (endCap0) {
      CameraController.ApplyMaterialReference(endCap0.gameObject, null, ApplyType.NONE);
    }
    if (stepCap01) {
      CameraController.ApplyMaterialReference(stepCap01.gameObject, null, ApplyType.NONE);
    }
    if (stepCap11) {
      CameraController.ApplyMaterialReference(stepCap11.gameObject, null, ApplyType.NONE);
    }
    if (endCap1) {
      CameraController.ApplyMaterialReference(endCap1.gameObject, null, ApplyType.NONE);
    }
    if (stepCap00) {
      CameraController.ApplyMaterialReference(stepCap00.gameObject, null, ApplyType.NONE);
    }
    if (stepCap10) {
      CameraController.ApplyMaterialReference(stepCap10.gameObject, null, ApplyType.NONE);
    }
    
    if (HasBit(WallFlags.NeedUpdateCurveFromWallVec)) {
      UpdateCurveStableSide(float.MaxValue);  // Need to prepare arcCentre and radius for the UpdateSideArcHeightfunction.
      // The flag stays set when UpdateSideArcHeight fails, so the curve is tried again on a later
      // rebuild.
      if (UpdateSideArcHeight()) {  // This is only sometimes caused by the setter of WallVec.arcHeight due to polyline edit mode.
        ClearBit(WallFlags.NeedUpdateCurveFromWallVec);
      }
    }
    
    NeedUpdate();

    for (int idx = 0; idx < 2; idx++) {
      if (sides[idx] == null)
        continue;
      if (sides[idx].room != null) {
        sides[idx].room.RequestGeometryUpdate();
      } else if (wallVecs[idx].prevInRoom.wallSide != null && wallVecs[idx].prevInRoom.wallSide.room != null ) {
        wallVecs[idx].prevInRoom.wallSide.room.RequestGeometryUpdate();
      } else {
        Utils.LogUpdate("UpdateWallSidesFromWallVecs_Part2(): side's room is null and prevInRoom is null too, " + sides[idx].Name("f3"));
      }
    }
  }

  // A wall is locked if either a WallVec is locked or one of its neighbouring ones is.
  public bool SafeToMoveWall(WallJoint ignoreJoint = null) {
    if (startJoint != null && startJoint != ignoreJoint && wallVecs[0] != null) {
      // At the start joint, the vec before wallVecs[0] and the one after wallVecs[1] both meet
      // this wall. The end joint mirrors this. ignoreJoint lets a caller leave one end out of the
      // test.
      if (wallVecs[0].prevInRoom.IsLocked() || wallVecs[1].nextInRoom.IsLocked()) {
        return false;
      }
    }
    if (endJoint != null && endJoint != ignoreJoint && wallVecs[1] != null) {
      if (wallVecs[1].prevInRoom.IsLocked() || wallVecs[0].nextInRoom.IsLocked()) {
        return false;
      }
    }
    return true;
  }
    
  // Returns true if the wall is good to move, given lock or wall connection angle restrictions.
  public bool CheckNeighbouringLocks() {
    return startJoint.CheckSurroundingLocks(this) && endJoint.CheckSurroundingLocks(this);
  }

  // Some of the neighbouring walls sides may have had their lengths locked to match other sides, but those walls
  // are now dragged or rotated to a new position.  Fix them all afterwards, if possible.
  // During the dragging/rotation, locks are overridden (temp break), which takes effect here.
  public bool FixNeighbouringSideLengths(bool alwaysPushOtherEnd = false) {
    if (!WallVec.wallSidesHaveBeenSet || startJoint == null || endJoint == null) {
      return true;    // The wall being edited hasn't been fully built yet, so it's too early to update neighbours.
    }
    // During undo no side lengths are corrected, and the call reports success.
    if (UndoAction.isUndoing) {
      return true;
    }
    if (CameraController.self.jointNodeLoggingEnabled)
      Utils.Log("FixNeighbouringSideLengths start " + description);
    UpdateAllFromWallVecs(false);
    WallVec[] prevVecs = new WallVec[2];
    WallVec[] nextVecs = new WallVec[2];
    prevVecs[0] = wallVecs[0].prevInRoom;
    nextVecs[0] = wallVecs[0].nextInRoom;
    prevVecs[1] = wallVecs[1].prevInRoom;
    nextVecs[1] = wallVecs[1].nextInRoom;
    for (var idx = 0; idx < 2; idx++) {
      // Links back into this same wall are dropped, so only other walls' sides are corrected.
      if (prevVecs[idx].wall == this)
        prevVecs[idx] = null;
      if (nextVecs[idx].wall == this)
        nextVecs[idx] = null;
    }
    bool pushStart = true;   // To keep alignment.
    // Pass 0 applies every start-side correction before pass 1 applies the end-side ones. With
    // alwaysPushOtherEnd, pushStart stays true, so only pass 0 changes anything.
    for (int iter = 0; iter < 2; iter++) { // 0 for pushStart true, 1 for false
      for (var idx = 0; idx < 2; idx++) {
        if (prevVecs[idx] != null && !prevVecs[idx].MatchesLockedLength()) {
          if (!alwaysPushOtherEnd) {
            pushStart = prevVecs[idx].WallsWouldChangeAngle(WhichEnd.End, this);
          }
          if (pushStart && iter == 0) {
            prevVecs[idx].SetSideLength(prevVecs[idx].GetLockedLength(), WhichEnd.Start, 1);
          } else if (!pushStart && iter == 1) {
            prevVecs[idx].SetSideLength(prevVecs[idx].GetLockedLength(), WhichEnd.End, 4);
          }
        }
        if (nextVecs[idx] != null && !nextVecs[idx].MatchesLockedLength()) {
          if (!alwaysPushOtherEnd) {
            pushStart = nextVecs[idx].WallsWouldChangeAngle(WhichEnd.Start, this);
          }
          if (pushStart && iter == 0) {
            nextVecs[idx].SetSideLength(nextVecs[idx].GetLockedLength(), WhichEnd.End, 1);
          } else if (!pushStart && iter == 1) {
            nextVecs[idx].SetSideLength(nextVecs[idx].GetLockedLength(), WhichEnd.Start, 4);
          }
        }
      }
      Debug.Log("Fixing neighboring wallsides");
    }
    if (CameraController.self.jointNodeLoggingEnabled)
      Utils.Log(" FixNeighbouringSideLengths end " + description);

    // The return value reflects the lock state after the corrections, not whether each correction
    // succeeded.
    return CheckNeighbouringLocks();
  }
  
  // Used before saving the scene, this sees if the data is corrupt somehow, without throwing an exception.
  public static bool CheckDataIntegrity(string title = "", bool checkBrokenCyclicLists = true) {
    return true;
  }
  
  public string description {
    get {
      // Flags are shown in hexadecimal so that individual bits are easy to read.
      string desc = name + ": id " + Multiplayer.GetNetIdString(gameObject) + ", " + wallVecs[0].Name() + ", " + thickness.ToString("f2") +
        " thick, flags " + flags.ToString("x");
      if (IsCurved() || wallVecs[0].IsCurved()) {
        if (wallVecs[0].curveMethod == DefineCurveUsing.ArcHeight) {
          desc += ", arcH " + sideArcHeight + ", " + wallVecs[0].arcHeight;
        }
        if (wallVecs[0].curveMethod == DefineCurveUsing.Radius || AreJointsSetUp()) {
          desc += ", arcC " + arcCentre + ", rad " + wallVecs[0].radius + ", ";
          if (!IsCurvedClockwise()) desc += "!";
          desc += "clock";
        }
        if (wallVecs[0].curveMethod != DefineCurveUsing.ArcHeight && AreJointsSetUp()) {
          desc += ", arcH " + sideArcHeight + ", " + wallVecs[0].arcHeight;
        }
        desc += ", stable " + stableSideIndex;
      }
      desc += ", reachCeil " + reachesCeiling.ToString();
      return desc;
    }
  }
  
  public void LogWall(string title = "", bool includeMaterials = false) {
  }
  
  public static void LogAllWalls(string title = "", bool includeMaterials = false) {
  }

  public static void SketchLog(string message) {
    if (CameraController.self.wallSketchLoggingEnabled) {
      Utils.Log(message);
    }
  }
  
  public static void SplitLog(string message) {
    if (CameraController.self.wallSplitLoggingEnabled) {
      Utils.Log(message);
    }
  }

  public static void MergeLog(string message) {
    if (CameraController.self.wallMergeLoggingEnabled) {
      Utils.Log(message);
    }
  }
}
