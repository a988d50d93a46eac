using UnityEngine;
using UnityEngine.EventSystems;

namespace Walkthrough2D
{
    public class SetInputState : IUpdateWalkthrough2D
    {
        InputState state;
        
        public void Update(W2DStructure structure)
        {
            var isOverUI = CameraController.self.IsOverUI();
            // While pinching, nothing is updated, so the input keeps last frame's values.
            if (structure.zoomPanState.onPinch)
                return;

            // Always update.
            state = structure.input;
            state.rawMouseScroll = Input.GetAxis("Mouse ScrollWheel");

            // If our pointer is null, initialize it.
            if (state.pointer == null) state.pointer = new PointerEventData(EventSystem.current);

            // If we are no longer in the cycle, we reset all clicking/dragging from last time.
            if (!state.clickCycleActive)
            {
                state.didDrag = false;
                state.wasClickStartOverUI = false;
            }
            state.wasClickDownOverUI = false;
            state.wasClickUpOverUI = false;

            // Set the normal click flags.
            state.clickStart = ApexTouch.touchBegan; 
            state.clickEnd = ApexTouch.touchEnded;
            state.clickDown = ApexTouch.isTouching;
            state.clickCurrentScreenPosition = ApexTouch.touchPos;

            // If we started clicking, we want to make note of the time actual click start and the initial world position.
            // We also want to note if the click started over UI or not to avoid false positive situations.
            // Note: This may proove false in certain edge-cases, but have not found one yet.
            if (ApexTouch.touchBegan)
            {
                // Reset to 0 here. If the touch is still down, the block below adds this frame's
                // delta at once.
                state.clickDownTime = 0f;
                state.wasClickStartOverUI = isOverUI; // So we know if we started clicking over UI.
                // Saved at click start so OverrideClickOverUI can look at what the press hit.
                state.clickStartRaycastResults = EventSystem.current.RaycastAll();
                state.clickStartScreenPosition = ApexTouch.prevTouchPos;
            }

            // If we click down or we are holding our mouse on a point, we want to update the current stuff.
            if (ApexTouch.isTouching)
            {
                state.clickDownTime += Time.deltaTime;
                state.wasClickDownOverUI = isOverUI;
                state.deltaScreenPosition = ApexTouch.deltaPos;

                state.clickCurrentWorldPosition = structure.GetWorldClickPosition(state.clickCurrentScreenPosition);
                state.deltaWorldPosition = state.clickCurrentWorldPosition -
                    structure.GetWorldClickPosition(ApexTouch.prevTouchPos);

                // Input was not considered a drag before
                state.didDrag |= state.isDragging || state.isDeltaFromStartDrag;
            }

            // We release our click or click up.
            if (ApexTouch.touchEnded)
            {
                state.wasClickUpOverUI = isOverUI;
                state.clickUpScreenPosition = ApexTouch.touchPos;
            }

            // Multi-select modifier keys.
            state.onMultiSelectKey = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift));

            
        }


    }
}
