using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Extension helpers for UI raycasts against an EventSystem.
/// </summary>
public static class UIHelperExtensions
{
    /// <summary>
    /// Every UI object under the pointer, front to back. Without a pointer event, the mouse position is used.
    /// </summary>
    public static List<RaycastResult> RaycastAll(this EventSystem eventSystem, PointerEventData pointer = null)
    {
        var results = new List<RaycastResult>();
        // A missing event system gives an empty list rather than null, so callers can always
        // iterate the result.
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

    /// <summary>
    /// Whether a T is on one of the hit objects or on one of their parents.
    /// </summary>
    public static bool HasComponent<T>(this List<RaycastResult> results) where T : Component
    {
        // GetComponentInParent also checks the hit object itself. Hits whose object is gone are
        // skipped.
        if (results == null)
        {
            return false;
        }
        foreach (RaycastResult result in results)
        {
            if (result.gameObject != null && result.gameObject.GetComponentInParent<T>() != null)
            {
                return true;
            }
        }
        return false;
    }
}
