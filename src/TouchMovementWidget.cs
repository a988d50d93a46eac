using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Sketch;

/// <summary>
/// Touch test of a widget that is dragged to move something: touched where a ray through the click hits the
/// widget's collider, while the widget is shown. <see cref="distance"/> is how far, on screen, the click is from
/// the widget, so the nearest of overlapping widgets can be taken.
/// </summary>
public sealed class TouchMovementWidget : ITouchable
{
    private readonly Camera _cam;
    private readonly Widget _widget;
    private readonly Collider _collider;

    public float distance { get; private set; }

    public TouchMovementWidget(Camera cam, Widget widget, Collider collider)
    {
        _cam = cam;
        _widget = widget;
        _collider = collider;
    }

    public bool IsTouched(Vector3 worldClick)
    {
        // Reset first, so a failed test leaves float.MaxValue, which never wins a nearest-widget
        // comparison.
        distance = float.MaxValue;

        if (_collider == null || _widget == null || _widget.go == null || !_widget.go.activeInHierarchy)
            return false;

        // The world click is turned back into a screen point to cast a ray from the camera through
        // it.
        Vector3 screenPos = _cam.WorldToScreenPoint(worldClick);
        Ray ray = _cam.ScreenPointToRay(screenPos);
        RaycastHit hit;
        if (!_collider.Raycast(ray, out hit, float.PositiveInfinity))
            return false;

        Vector3 widgetScreenPos = _cam.WorldToScreenPoint(_widget.go.transform.position);
        // Depth is zeroed so the distance is measured in screen pixels only.
        widgetScreenPos.z = screenPos.z = 0f;
        distance = Vector3.Distance(widgetScreenPos, screenPos);

        // A widget takes the selection as it is touched, so that a drag moves it alone.
        _widget.GetSelectable().select.Show();
        return true;
    }
}
