
/*
 * Drops rooms whose floor is hidden, walking backward so RemoveAt does not shift entries not yet
 * checked.
 */
namespace Walkthrough2D.AreaModule {
 public class RemoveInvalidRooms : IGenerateWalkthrough2D {
  void IGenerateWalkthrough2D.Generate(W2DStructure structure) {
   for (var i = structure.rooms.Count - 1; i >= 0; i--) {
    var wRoom = structure.rooms[i];
    if (wRoom.archRoom.IsFloorHidden())
     structure.rooms.RemoveAt(i);
   }
  }
 }
}
