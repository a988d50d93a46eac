/*
 * Builds the set of directions a new wall may snap to and picks the one closest to the pointer.
 * PopulateDirectables must run first. It fills the list with evenly spaced directions around the
 * world X axis and around the relative walls, removes duplicates, then drops directions that are
 * too close to, or outside, the walls bounding the pointer. GetClosestDirection and
 * enumerableDirectables read that list until the next populate.
 */
namespace Walkthrough2D.Sketch {
using System.Collections.Generic;
using UnityEngine;

internal sealed class WallDirectionOptions {
  public bool allowRelative = true;
  public bool allowWorld = true;
  List<Directable> _directables = new List<Directable>();
  IList<WallVec> _relativeWalls;
  FromWalls _fromWalls;
  int _intervals;

  public WallDirectionOptions(FromWalls fromWall) {
    _fromWalls = fromWall;
  }

  public Directable GetClosestDirection(Directable target) {
    float closestAngle = float.PositiveInfinity;
    Directable closestWallVector = null;
    foreach (var wallVec in _directables) {
      // Vector3.Angle gives an unsigned angle in degrees. On a tie the first smallest angle wins,
      // and an empty list returns null.
      var angle = Mathf.Abs(Vector3.Angle(target.direction, wallVec.direction));
      if (angle < closestAngle) {
        closestWallVector = wallVec;
        closestAngle = angle;
      }
    }
    return closestWallVector;
  }

  public void PopulateDirectables(int intervals, IList<WallVec> relativeWalls, Vector3 guidePos, Vector3 rawDirection, bool isAtJoint) {
    _directables.Clear();
    // intervals is the step in degrees: 45 gives 8 directions per base, and 90 gives 4.
    if(360 % intervals != 0) { throw new System.Exception("Invalid Angled Interval, not divisible for 360deg"); }
    _relativeWalls = new List<WallVec>(relativeWalls);
    _intervals = intervals;
    if(allowWorld) {
      PopulateFromWorld();
    }
    if(allowRelative) {
      var containingWallVecs = FindWallVecsContaining(rawDirection);
      if (containingWallVecs != null) {
        PopulateFromRelative(containingWallVecs[0].dir);
        PopulateFromRelative(containingWallVecs[1].dir);
      } else if (_relativeWalls.Count == 1) {
        PopulateFromRelative(_relativeWalls[0].dir);
      }
    }
    RemoveOverlappingWall();
    RemoveIrrelevantWalls(guidePos, rawDirection, isAtJoint);
  }

  void PopulateFromRelative(Vector3 direction) {
    // Directions are spaced from the base's angle on the XZ plane. For example, base (0,0,1) is at
    // 90°, and intervals 90 gives 90°, 180°, 270° and 360°.
    var directionAngle = Mathf.Atan2(direction.z, direction.x);
    for (int i = 0; i < 360; i += _intervals) {
      var angleRad = i * Mathf.Deg2Rad + directionAngle;
      var vecDir = new VectorDirectable(new Vector3(Mathf.Cos(angleRad), 0f, Mathf.Sin(angleRad)));
      _directables.Add(vecDir);
    }
  }

  void PopulateFromWorld() {
    PopulateFromRelative(Vector3.right);
  }

  void RemoveOverlappingWall() {
    // Walks back from the end and drops any direction within 0.001 of an earlier one, so the first
    // copy is the one kept.
    for (int i = _directables.Count - 1; i >= 0; i--) {
      var wallVector = _directables[i];
      for (int j = i - 1; j >= 0; j--) {
        if (Utils.AlmostEqual(_directables[j].direction, wallVector.direction, 0.001f)) {
          _directables.RemoveAt(i);
          break;
        }
      }
    }
  }

  void RemoveIrrelevantWalls(Vector3 guidePos, Vector3 rawDirection, bool isAtJoint) {
    if (_relativeWalls.Count == 0) return;
    var containing = FindWallVecsContaining(rawDirection);
    for (int i = _directables.Count - 1; i >= 0; i--) {
      var wallVector = _directables[i].direction;
      // With two bounding walls, this keeps only the directions between them that are at least 10°
      // from both.
      if (containing != null) {
        var containingWallDir1 = containing[0].GetDirection(guidePos, SubdivisionType.Smooth);
        var containingWallDir2 = containing[1].GetDirection(guidePos, SubdivisionType.Smooth);
        if (!Utils.IsDirectionBetween(wallVector, containingWallDir1, containingWallDir2, false) ||
            Vector3.Angle(containingWallDir1, wallVector) < 10f ||
            Vector3.Angle(containingWallDir2, wallVector) < 10f) {
          _directables.RemoveAt(i);
        }
      } else {
        var angleToWall = Vector3.Angle(_relativeWalls[0].GetDirection(guidePos, SubdivisionType.Smooth), wallVector);
        if(angleToWall < 10f || (!isAtJoint && angleToWall > 170f)) {
          _directables.RemoveAt(i);
        }
      }
    }
  }

  // Finds the walls doc the raw pointer wall that's between the wall before and after it.
  // e.g. [wall A (before relative wall), wall B (the raw line), wall C (after relative wall)]
  WallVec[] FindWallVecsContaining(Vector3 direction) {
    var wallCount = _relativeWalls.Count;
    if (wallCount < 2) return null;
    var w = wallCount - 1;
    // Checks adjacent pairs starting from the end. If no pair contains the direction, the loop
    // ends with w at 0, and the pair is built from index 0 and the index Utils.DecMod gives for
    // it.
    for (; w >= 1; w--) {
      var wallVecBefore = _relativeWalls[w - 1];
      var wallVecAfter = _relativeWalls[w];

      var wallVectorBetween = Utils.IsDirectionBetween(direction, wallVecBefore.dir, wallVecAfter.dir, false);
      if (wallVectorBetween) break;
    }

    var containingWalls = new[] { _relativeWalls[Utils.DecMod(w, wallCount)], _relativeWalls[w] };
    return containingWalls;
  }

  public IEnumerable<Directable> enumerableDirectables { get { return _directables; } }
}
}
