using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Walkthrough2D
{
    /// <summary>
    /// The pointer's click cycle in a 2D view (start, held down, end), filled by <see cref="SetInputState"/> every frame.
    /// </summary>
    public class InputState
    {
        /// <summary>Pixels the pointer must travel from the click start before the click counts as a drag.</summary>
        public const float DRAG_THRESHOLD = 10f;

        /// <summary>Seconds the pointer must stay down before the click counts as a long hold.</summary>
        public const float LONG_HOLD_TIME = 0.5f;

        public PointerEventData pointer;
        public float rawMouseScroll;

        // Click flags of this frame
        public bool clickStart;
        public bool clickDown;
        public bool clickEnd;

        // Over UI flags
        public bool wasClickStartOverUI;
        public bool wasClickDownOverUI;
        public bool wasClickUpOverUI;

        public bool didDrag;
        public bool onMultiSelectKey;
        /// <summary>
        /// Seconds, compared directly against LONG_HOLD_TIME.
        /// </summary>
        public float clickDownTime;

        public List<RaycastResult> clickStartRaycastResults;

        // Screen positions
        public Vector3 clickStartScreenPosition;
        public Vector3 clickCurrentScreenPosition;
        public Vector3 clickUpScreenPosition;
        public Vector3 clickStartPasteScreenPosition;
        public Vector2 deltaScreenPosition;

        // World positions
        public Vector3 clickCurrentWorldPosition;
        public Vector3 deltaWorldPosition;

        /// <summary>From the frame the click starts to the frame it ends.</summary>
        public bool clickCycleActive
        {
            get { return clickStart || clickDown || clickEnd; }
        }

        public bool clickCycleOverUI
        {
            // Only the start and release are considered; wasClickDownOverUI plays no part.
            get { return clickCycleActive && (wasClickStartOverUI || wasClickUpOverUI); }
        }

        public bool isNonUIClickStart
        {
            get { return clickStart && !wasClickStartOverUI; }
        }

        /// <summary>The pointer has moved further than <see cref="DRAG_THRESHOLD"/> from where the click started.</summary>
        public bool isDeltaFromStartDrag
        {
            get
            {
                if (!clickCycleActive)
                    return false;
                var delta = clickCurrentScreenPosition - clickStartScreenPosition;
                // Depth is dropped so only on-screen distance counts. A move of 6 px right and 8
                // px down is exactly 10 px, which does not exceed the threshold.
                delta.z = 0f;
                return delta.magnitude > DRAG_THRESHOLD;
            }
        }

        public bool isDragging
        {
            // Once didDrag is set, the click stays a drag even if the pointer returns within the
            // threshold, until Reset.
            get { return clickDown && (didDrag || isDeltaFromStartDrag); }
        }

        public bool isLongHold
        {
            get { return IsLongHold(LONG_HOLD_TIME); }
        }

        /// <summary>A click released this frame without dragging.</summary>
        public bool hasLegitimateClick
        {
            // Only didDrag is checked, not the distance threshold.
            get { return clickEnd && !didDrag; }
        }

        public bool IsLongHold(float holdTime)
        {
            // Requires the pointer to be held down, so a long hold ends on the frame it is
            // released.
            return clickDown && clickDownTime >= holdTime;
        }

        /// <summary>
        /// Cancels the click cycle.
        /// </summary>
        public void Reset()
        {
            // Screen positions, pointer, scroll and onMultiSelectKey are kept; only the click
            // cycle is cleared.
            clickStart = false;
            clickDown = false;
            clickEnd = false;
            wasClickStartOverUI = false;
            wasClickDownOverUI = false;
            wasClickUpOverUI = false;
            didDrag = false;
            clickDownTime = 0f;
            clickStartRaycastResults = null;
            deltaScreenPosition = Vector2.zero;
            deltaWorldPosition = Vector3.zero;
        }

        /// <summary>
        /// Starts a new click cycle where the pointer is now, as if it had just been pressed.
        /// </summary>
        public void ForceStart()
        {
            Reset();
            clickStart = true;
            // The held-down state follows the current touch, so forcing a start with nothing
            // touching gives a start with no hold.
            clickDown = ApexTouch.isTouching;
            // Start and current are set equal so the drag distance begins at zero.
            clickStartScreenPosition = clickCurrentScreenPosition = ApexTouch.touchPos;
        }
    }
}
