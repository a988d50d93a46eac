/*
 * Records whether a pointer is currently held on this UI object, using EventSystem down and up
 * events. BottomUIController polls this value every frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ContinuousButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
    public bool isPressing { get; private set; }

    public void OnPointerDown(PointerEventData eventData) {
        isPressing = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        isPressing = false;
    }
}
