/*
 * Moves a transform with the pointer during a drag, keeping the gap between them fixed from the
 * start of the drag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Dragging this object moves its target (by default its parent) with the pointer.
/// </summary>
public class FlexibleDraggableObject : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    public GameObject Target;

    private Vector3 pointerOffset;

    private Transform targetTransform
    {
        get
        {
            if (Target != null)
            {
                return Target.transform;
            }
            return transform.parent != null ? transform.parent : transform;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Transform target = targetTransform;
        // Screen-space gap taken at the start of the drag: a target at (100,50) and a pointer at
        // (90,40) give (10,10), so the target doesn't jump to the pointer.
        pointerOffset = target.position - (Vector3)eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Transform target = targetTransform;
        Vector3 position = (Vector3)eventData.position + pointerOffset;
        // Only x and y follow the pointer; the target's depth stays.
        position.z = target.position.z;
        target.position = position;
    }
}
