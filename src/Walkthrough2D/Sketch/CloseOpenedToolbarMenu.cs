/*
 * Each frame, a click that starts outside the UI closes every toolbar menu except the
 * place-objects menu, and a newly tracked selection closes all menus.
 */
using UnityEngine;
using Walkthrough2D;

namespace Walkthrough2D.Sketch
{
    public class CloseOpenedToolbarMenu : IUpdateWalkthrough2D
    {
        public void Update(W2DStructure structure) {
            InputState inputState = structure.input;
            if (inputState.clickStart && !inputState.wasClickStartOverUI) {
                Toolbar.self.CloseAllMenusExcept(Toolbar.placeObjectsMenu);
            }
            if (structure.selectedTracker.HasNewItem()) {
                Toolbar.self.CloseAllMenus(null);
            }
        }
    }
}
