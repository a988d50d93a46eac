/*
 * Copies the camera controller's current room into the minimap during generation, so the room
 * highlight can appear once the runners start. Without a current room, nothing happens.
 */
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    public class SetCurrentRoom : IGenerateWalkthrough2D {
        public void Generate(W2DStructure structure) {
            var cc = CameraController.self;
            var minimap = structure.controller as MinimapController;
            if (cc.currentRoom != null) {       
                minimap.UpdateCurrentRoom( cc.currentRoom);
            }
        }
    }
}
