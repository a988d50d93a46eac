/*
 * Final generation step. It links each room to the walls and registers it as a selectable with the
 * minimap camera and the shared highlight material, then marks the structure active.
 */
using UnityEngine;
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    public class PostMinimapCreation : IGenerateWalkthrough2D {
        public void Generate(W2DStructure structure) {
            var values = structure as MinimapStructure;
            var cam = structure.camera.unityCamera;

            // Assigned before the loop because each AddSelectable call receives it.
            structure.roomhighlightMaterial = RoomReference.highlightMaterial;

            foreach (var rr in structure.rooms) {
                rr.SetRelatedWalls(values.walls);
                rr.AddSelectable(structure.selectables, cam, structure.roomhighlightMaterial);
            }
            values.isActive = true;
        }
    }
}
