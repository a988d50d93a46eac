/*
 * Builds a flat mesh for a stairwell's ceiling opening: the outline goes from stairs space to
 * world space, Y is set to 0, the order is reversed, and the result is triangulated. The storey
 * and room come from the ceiling hole's room.
 */
using System;

namespace Walkthrough2D.AreaModule {
 using Chunk = PolyMesh;

 public sealed class HoleAreaMesh : AreaMeshBase {
  public Stairs stairs;

  public override UnityEngine.Mesh CreateMesh() {
   var outline = stairs.GetCeilingHole();

   if (outline == null)
    return null;

   for (var i = 0; i < outline.Length; i++)
    outline[i] = stairs.transform.TransformPoint(outline[i]);

   Utils.BatchSetY(ref outline, 0); // Planarizing only on the vertex of outline, y-axis isn't the same until here

   var hole = new Chunk("Hole");
   Array.Reverse(outline);
   hole.AddPolygon(outline);
   var mesh = hole.Triangulate();
   return mesh;
  }

  public override Storey GetStorey() {
   // Without a ceiling hole there is no room to take the storey from, so null is returned.
   if (stairs == null || stairs.ceilingHole == null)
    return null;
   return stairs.ceilingHole.archRoom.storey;
  }

  public override ArchRoom GetRoom() {
   if (stairs == null || stairs.ceilingHole == null)
    return null;
   return stairs.ceilingHole.archRoom;
  }
 }
}
