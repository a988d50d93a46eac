/*
 * Creates the minimap's local user reference from the camera controller's game object;
 * TrackMinimapUsers gives it an icon whenever its view is missing.
 */
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    public class GetUserReference : IGenerateWalkthrough2D {
        public void Generate(W2DStructure structure) {
            (structure as MinimapStructure).user = UserReference.Create(CameraController.self.gameObject);
        }
    }
}
