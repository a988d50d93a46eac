/*
 * Tracks whether the pointer is over this object, set by pointer enter and cleared by pointer
 * exit. The flag is also writable from outside, so a caller can clear it when the object is
 * hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class OnPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
{
    private bool _mouseEnter;

    public bool mouseEnter
    {
        get { return _mouseEnter; }
        set { _mouseEnter = value; }
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        _mouseEnter = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _mouseEnter = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {

    }

    public void OnPointerDown(PointerEventData eventData)
    {

    }
}
