/*
 * Builds a flat mesh for a bay opening from the internal-side endpoints of its panels, wound one
 * way and triangulated as a single polygon. The storey comes from the opening's wall.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
 public sealed class FloatingbayMesh : AreaMeshBase {
  public Opening opening;

  public override Mesh CreateMesh() {
   if (opening.bay == null)
    return null;

   var convexOutline = new List<Vector3>();
   // Each panel adds its start and end in panel order, so 3 panels give 6 points.
   foreach (var subPanel in opening.bay.areaPanel) {
    convexOutline.Add(subPanel.noWallInternalSide.startPt);
    convexOutline.Add(subPanel.noWallInternalSide.endPt);
   }
   var outlineArea = Utils.GetDirectedArea(convexOutline.ToArray());
   if (outlineArea.y < 0) {
    // area on xz is negative, flip about vertex order
    convexOutline.Reverse();
   }

   // Y is set to 0 only after the winding test, which uses the area's y component.
   convexOutline.BatchSetY(0);
   var mesh = Utils.CreatePolygon(convexOutline.ToArray());
   return mesh;
  }

  public override Storey GetStorey() {
   if (opening == null)
    return null;
   return opening.wall.storey;
  }
 }
}
