using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AccordionUI
{
    /// <summary>
    /// Raises onDown, onUp and onClick for the pointer on its graphic, e.g. an accordion section header
    /// or a slider.
    /// </summary>
    public class SimpleSelectableEvent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        /// <summary>
        /// Each event is raised only when it has subscribers. The PointerEventData is not passed
        /// on.
        /// </summary>
        public event Action onDown;
        public event Action onUp;
        public event Action onClick;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (onDown != null)
            {
                onDown();
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (onUp != null)
            {
                onUp();
            }
        }

        /// <summary>
        /// The EventSystem sends a click only after OnPointerUp, and only when press and release
        /// land on this object.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick();
            }
        }
    }
}
