/*
 * Clears isDirty on each view in minimapObjects, so a flag raised in one update reaches only the
 * runners ordered before this step.
 */
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    class RemoveDirtyFlag : IUpdateWalkthrough2D {
        public void Update(W2DStructure w2dStructure) {
            var structure = w2dStructure as MinimapStructure;
            var count = structure.minimapObjects.Count;

            for (int i = 0; i < count; i++) {
                var v = structure.minimapObjects[i];
                v.isDirty = false;
            }
        }
    }
}
