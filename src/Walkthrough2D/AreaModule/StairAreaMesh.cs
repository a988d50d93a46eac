
/*
 * Builds the stairs footprint mesh from its top-view polygon, set to y 0 and triangulated. The
 * storey comes from the stairs and the room from its object info.
 */
namespace Walkthrough2D.AreaModule {
 using Chunk = PolyMesh;
 public sealed class StairAreaMesh : AreaMeshBase {
  public Stairs stairs;

  public override UnityEngine.Mesh CreateMesh() {
   var topProjection = stairs.GetTopViewPolygon();
   Utils.BatchSetY(ref topProjection, 0);
   var chunk = new Chunk("Stairs");
   chunk.AddPolygon(topProjection);
   var mesh = chunk.Triangulate();
   return mesh;
  }

  public override Storey GetStorey() {
   if (stairs == null)
    return null;
   return stairs.GetStorey();
  }

  public override ArchRoom GetRoom() {
   if (stairs == null)
    return null;
   return stairs.GetObjectInfo().GetRoom();
  }
 }
}
