using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    /// <summary>
    /// Runs every update, so views follow their 3D references continuously.
    /// </summary>
    class Follow3DReference : IUpdateWalkthrough2D {
        public void Update(W2DStructure wStructure) {
            var structure = wStructure as MinimapStructure;
            // The count is read once, so the list must not change while the loop runs.
            var count = structure.followingViews.Count;
            for (var i = 0; i < count; i++) {
                var v = structure.followingViews[i];
                // X and Z come from the referenced core's local position.
                var corePos = v.reference.core.transform.localPosition;
                //sync y of view to corePos y in case the view is moved by sketch
                corePos.y = v.GetTransform().localPosition.y;
                v.GetTransform().localPosition = corePos;
            }
        }
    }
}
