using UnityEngine;
using UnityEngine.EventSystems;

namespace Walkthrough2D
{
    /// <summary>
    /// This update is a hack (an override), which allows the user to interact with selected objects, such as
    /// Walls, Dimensions, and so on, which are UI dependent. Unity UI's locks the user to do some certain actions if the clicks are over UI elements.
    ///  You can disable this by checking "IsOver" checker, but it puts an obvious constraint on what a User can and cannot interact with even though they want to.
    ///  This hack removes that constraint by looking at the UI elements hit when the click started.
    /// </summary>
    public class OverrideClickOverUI : IUpdateWalkthrough2D
    {
        public void Update(W2DStructure structure)
        {
            var inputState = structure.input;
            var sketcher = structure as Sketch.SketchStructure;
            // Only sketch structures have a dimension group, so any other structure keeps the flag
            // as it is.
            if (sketcher == null) return;

            if (inputState.wasClickStartOverUI)
            {
                var toolbarTr = Toolbar.self.transform;
                var settingsController = CameraController.self.settings;
                var onScreenKeyboard = CameraController.self.onScreenKeyboard;

                var rsResults = inputState.clickStartRaycastResults;

                // Hits are checked in the order the event system returned them. The first
                // keyboard, toolbar or open-settings hit stops the scan, so a dimension under one
                // of those still counts as a UI click.
                foreach (var res in rsResults)
                {
                    if (res.gameObject == null)
                        continue;

                    var tr = res.gameObject.transform;
                    var isOSK = tr.IsChildOf(onScreenKeyboard.transform);
                    var isToolbar = tr.IsChildOf(toolbarTr);
                    var isSettings = settingsController.isOpen && tr.IsChildOf(settingsController.viewTransform);

                    if (isOSK || isToolbar || isSettings)
                        break;

                    if (sketcher.dimensionGroup.IsDimension(res.gameObject))
                    {
                        // Clearing the flag lets later runners treat this click as a scene click
                        // on the dimension.
                        inputState.wasClickStartOverUI = false;
                        return;
                    }
                }
            }

        }

    }
}
