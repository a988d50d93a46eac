using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class UIHelperExtensions
{
    /// <summary>
    /// Every UI object under the pointer, front to back. Without a pointer event, the mouse position is used.
    /// </summary>
    public static List<RaycastResult> RaycastAll(EventSystem eventSystem, PointerEventData pointer)
    {
        var results = new List<RaycastResult>();
        if (eventSystem == null)
        {
            return results;
        }

        if (pointer == null)
        {
            pointer = new PointerEventData(eventSystem);
            pointer.position = Input.mousePosition;
        }

        eventSystem.RaycastAll(pointer, results);
        return results;
    }
}
