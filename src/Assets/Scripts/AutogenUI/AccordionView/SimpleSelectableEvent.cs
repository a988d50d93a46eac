using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace AccordionUI
{
    /// <summary>
    /// Raises onClick when its graphic is clicked, e.g. an accordion section header.
    /// </summary>
    public class SimpleSelectableEvent : MonoBehaviour, IPointerClickHandler
    {
        public event Action onClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick();
            }
        }
    }
}
