/*
 * Builds a mesh of a room's unusable space around columns. Columns on the storey that are related
 * to the room are collected. Each column's unusable-area outline, limited to the room, is placed
 * at y 0.5, and nearby qualifying columns' outlines are cut from it as holes. All pieces go into
 * one chunk and are triangulated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 using Chunk = PolyMesh;
 using Polygons = List<List<Vector2>>;
 using Loops = LinkedList<PolygonPt>;

 public sealed class UnusableRoomSpace : AreaMeshBase {
  public ArchRoom archRoom;

  /// <summary>
  /// Static scratch set shared by every instance. It is filled and emptied within each CreateMesh
  /// and holds each column once.
  /// </summary>
  static readonly HashSet<ObjectInfo> columns = new HashSet<ObjectInfo>();

  public override Mesh CreateMesh() {
   var storey = GetStorey();
   var room = GetRoom();

   if (storey == null)
    return null;
   if (room == null)
    return null;

   var space = new Chunk();

   // Keeps column objects whose related rooms include this room, stopping at the first match.
   for (var obj = storey.firstObject; obj != null; obj = obj.nextInStorey) {
    if (obj.GetColumn() == null)
     continue;

    var objRooms = obj.relatedRoom.FindRooms();
    foreach (var objRoom in objRooms) {
     if (objRoom != room)
      continue;

     columns.Add(obj);
     break;
    }
   }

   foreach (var obj in columns) {
    var objOutlines = obj.GetUnusableAreaOutline(MainSystem.unusableAreaThreshold, null, room, false);
    if (objOutlines == null)
     continue;
    // Outlines are placed at y 0.5, not at y 0 as in the floor meshes.
    var polygons = ConvertPolygonsToPolyList(objOutlines, 0.5f);
    CutOtherColumns(obj, columns, polygons);
    space.AddPolygons(polygons);
   }
   // Emptied so the next build, for any room, starts with no columns.
   columns.Clear();

   return space.Triangulate(new Mesh(), 0.001f);
  }

  List<Loops> ConvertPolygonsToPolyList(Polygons polygons, float yPos) {
   var polyList = new List<Loops>();
   foreach (var polygon in polygons) {
    var polygon3D = polygon.To3D(yPos);
    polyList.Add(polygon3D.ToPolygonPtLinkedList());
   }
   return polyList;
  }

  void CutOtherColumns(ObjectInfo target, IEnumerable<ObjectInfo> allColumns, List<Loops> polygons) {
   foreach (var source in allColumns) {
    if (target == source)
     continue;
    // A source is cut when it is in this room and not sunk, or when it is sunk into this room. Any
    // other source is skipped.
    if ((source.IsSunk() || source.GetRoom() != archRoom) && !source.IsObjectSunkInRoom(archRoom))
     continue;
    if (!AreColumnEffectOverlapping(target, source))
     continue;
    CutColumnFromSpace(source.GetColumn(), polygons);
   }
  }

  /// <summary>
  /// A coarse overlap test on axis-aligned squares around each column rather than on exact
  /// outlines.
  /// </summary>
  static bool AreColumnEffectOverlapping(ObjectInfo target, ObjectInfo other) {
   var targetRect = GetColumnXZEffectRect(target);
   var otherRect  = GetColumnXZEffectRect(other);
   return targetRect.Overlaps(otherRect);
  }

  static Rect GetColumnXZEffectRect(ObjectInfo objInfo) {
   var dims2D   = objInfo.dimensions.To2D();
   var majorLen = dims2D[dims2D.GetMajorAxis()];
   // The side is the larger horizontal dimension plus the threshold on both sides. For example,
   // 0.4 by 0.3 with a threshold of 0.5 gives a 1.4 square.
   var len      = majorLen + MainSystem.unusableAreaThreshold * 2;
   var area     = new Rect {
    center = objInfo.transform.position.To2D(),
    size   = new Vector2(len, len),
   };
   return area;
  }

  void CutColumnFromSpace(Column column, List<Loops> polyList) {
   var columnOutline = column.GetOutline(false, true);
   // Reverses the outline array in place before it is inserted as a hole.
   Array.Reverse(columnOutline);
   Utils.InsertHole(polyList, columnOutline.ToPolygonPtArray());
  }

  public override Storey GetStorey() {
   // No null check, so archRoom must be set before this is called.
   return archRoom.storey;
  }

  public override ArchRoom GetRoom() {
   return archRoom;
  }
 }
}
