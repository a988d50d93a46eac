using UnityEngine;

namespace Walkthrough2D 
{

    /// <summary>
    /// This class is responsible for searching the structure target for meshes that refers to a wall or a floor, if none is found, nothing is created.
    /// </summary>
    public class GetSurfaceReferences : IGenerateWalkthrough2D
    {
        /// <summary>
        /// Nothing is added when the target is gone. The wall check comes first, so a renderer that
        /// passes both checks becomes a wall only.
        /// </summary>
        public void Generate(W2DStructure structure)
        {
			// HACK cathcing a wrongly destroyed target 
			if (structure.target == null) return;
			
			MeshRenderer[] renderers = structure.target.GetComponentsInChildren<MeshRenderer>();
			foreach(MeshRenderer rndr in renderers)
			{
				// check if this is a wall
				if (WallReference.IsValidWall(rndr.gameObject))
				{
					WallReference wallref = WallReference.Create(rndr);
					
					// A null WallReference is skipped; rooms are added without this check.
					if (wallref != null)
						structure.walls.Add(wallref);
				}
				// check if this is a floor 
				else if (RoomReference.IsValidFloor(rndr.gameObject))
				{
					RoomReference roomRef = RoomReference.Create(
						                       rndr);
					structure.rooms.Add(roomRef);
				}
			}
        }
    }
}
