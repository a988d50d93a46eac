/*
 * Builds a room's floor mesh on y 0. The room's cached polygon is flattened, low-ceiling regions
 * are inserted as holes, and then stairs floor holes, column outlines and their unusable margins
 * are cut out for each object on the storey. With no storey or no cached polygon, an empty mesh
 * named "Floor" is returned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 using Loops = List<LinkedList<PolygonPt>>;
 public sealed class FloorAreaMesh : AreaMeshBase {
  public  ArchRoom room;
  public override Mesh CreateMesh() {
   var archRoom = room;
   var storey   = GetStorey();
   var mesh     = new Mesh { name = "Floor" };
   if (storey == null || archRoom.cachedPolygon == null)
    return mesh;

   var polygons = archRoom.cachedPolygon.CopyPolygons();
   // Every loop is put on y 0 so that the holes and the final mesh lie in one plane.
   polygons.BatchSetY(0);

   var lowExcludedSpace = room.CreateLowCeilingPolygons(MainSystem.lowHeadHeight, true, false, false);
   if (lowExcludedSpace != null) {
    for (var i = 0; i < lowExcludedSpace.Count; i++)
     Utils.InsertHole(polygons, lowExcludedSpace[i].ToArray().ToPolygonPtArray());
   }

   CutOutObjectAreas(polygons, storey);

   return polygons.CreatePolygons(mesh: mesh);
  }

  public static void CutOutObjectAreas(Loops polygons, Storey storey) {
   // With no polygons there is nothing to cut, so the storey is never read.
   if (polygons == null || polygons.Count == 0)
    return;

   // Every object on the storey is visited through its linked list, not only the objects in this
   // room.
   for (var obj = storey.firstObject; obj != null; obj = obj.nextInStorey) {
    var stairs = obj.GetStairs();
    if (stairs != null) {
     var hole = stairs.GetFloorHole();
     Utils.InsertHole(polygons, hole.ToPolygonPtArray());
    }

    // Stairs were handled above. Only columns go on to the outline cuts.
    var column = obj.GetColumn();
    if (column == null)
     continue;

    var columnOutline = column.GetOutline(false, true);
    CutOutArea(polygons, columnOutline);

    var columnOutlines = obj.GetUnusableAreaOutline(MainSystem.unusableAreaThreshold, null, null, false);
    if (columnOutlines == null)
     continue;
    foreach (var columnOutline2D in columnOutlines) {
     var columnOutline3D = columnOutline2D.To3D(0).ToArray();
     CutOutArea(polygons, columnOutline3D);
    }
   }
  }

  static void CutOutArea(Loops polygons, Vector3[] area) {
   // Reverses the caller's array in place before it is inserted as a hole.
   Array.Reverse(area);
   Utils.InsertHole(polygons, area.ToPolygonPtArray());
  }

  public override Storey GetStorey() {
   if (room == null)
    return null;
   return room.storey;
  }

  public override ArchRoom GetRoom() {
   return room;
  }
 }
}
