/*
 * Shows the current room target's highlight once per change: it acts only while isRoomTargetDirty
 * is set and then clears it. The null check skips a target without a selectable.
 */
using Walkthrough2D.Minimap;

namespace Walkthrough2D.Minimap {
    class UpdateRoomHighlight : IUpdateWalkthrough2D {
       
        public void Update(W2DStructure wStructure) {
            var structure = wStructure as MinimapStructure;
            if (!structure.isRoomTargetDirty) {
                return;
            }
            var trr = structure.currentRoomTarget;
            trr.GetSelectable()?.highlight.Show();
            structure.isRoomTargetDirty = false;
        }
    }
}
