/*
 * Finds the point a new wall is drawn from and the existing wall directions it is measured
 * against. Search fills relativeWalls, pointerPosition and nearestJoint, which are read
 * afterwards. It tries, in order, the wall being drawn, then a joint within the snap distance,
 * then the nearest wall on the current storey. Each Search clears the previous results.
 */
namespace Walkthrough2D.Sketch {
using System.Collections.Generic;
using UnityEngine;

sealed class FromWalls {
  List<WallVec> _relativeWalls;
  List<Directable> _invalidDirections;
  NearWallEvaluator _nearWall;

  public IList<WallVec> relativeWalls { get { return _relativeWalls; } }
  public Vector3 pointerPosition { get; private set; }
  public WallJoint nearestJoint { get; private set; }

  DrawThresholds _threshold;
  W2DStructure _structure;

  float snapDistance { get { return _threshold.snap.inWorld; } }
  Storey storey { get { return camController.currentStorey; } }
  CameraController camController { get { return CameraController.self; } }

  public FromWalls(DrawThresholds threshold) {
    _threshold = threshold;

    _invalidDirections = new List<Directable>();
    _relativeWalls = new List<WallVec>();
    _nearWall = new NearWallEvaluator();
  }

  public void Search(Vector3 point, W2DStructure target, Wall currentDrawnWall) {
    _relativeWalls.Clear();
    pointerPosition = point;
    nearestJoint = null;
    _structure = target;

    if (currentDrawnWall != null) {
      _relativeWalls.Add(currentDrawnWall.wallVecs[0]);
      pointerPosition = currentDrawnWall.endPt;
      nearestJoint = currentDrawnWall.endJoint;
      return;
    }

    nearestJoint = WallJoint.Find(storey, point, snapDistance);
    if (nearestJoint != null) {
      WallVec nextWallVec = null;
      // ForEachWallVec is given the previous vector and returns the next one, or null after the
      // last, so every wall vector at the joint is collected.
      while ((nextWallVec = nearestJoint.ForEachWallVec(nextWallVec)) != null) {
        _relativeWalls.Add(nextWallVec);
      }
      pointerPosition = nearestJoint.pt;
      return;
    }
    // In this case pointerPosition stays at the searched point, and with no wall near,
    // relativeWalls stays empty.
    var nearestWall = FindNearestWallOnStorey(pointerPosition);
    if (nearestWall != null) {
      _relativeWalls.Add(nearestWall.wallVecs[0]);
      return;
    }
  }


  Wall FindNearestWallOnStorey(Vector3 pt) {
    if (storey == null)
      return null;
    _nearWall.Reset(pt, snapDistance);
    for (var wall = storey.firstWall; wall != null; wall = wall.nextWall) {
      _nearWall.Check(wall);
    }
    return _nearWall.nearestWall;
  }
}
}
