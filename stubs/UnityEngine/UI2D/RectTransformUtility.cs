// Stand-in for the Unity engine (UnityEngine): RectTransformUtility. A rect under a canvas that isn't in world
// space lies in screen pixels (see Canvas), so the camera only matters for world-space canvases.
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        static bool InScreenSpace(Transform t)
        {
            Canvas c = t.GetComponentInParent<Canvas>();
            return c == null || c.rootCanvas.renderMode != RenderMode.WorldSpace;
        }

        /// <summary>
        /// A camera passed here is ignored when the rect has no parent canvas or its root canvas is
        /// not world space, unlike Unity, which casts the ray through any non-null camera.
        /// </summary>
        static Ray ScreenRay(Transform t, Camera cam, Vector2 screenPoint) =>
            cam == null || InScreenSpace(t)
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100000f), Vector3.forward)
                : cam.ScreenPointToRay(screenPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Ray ray = ScreenRay(rect, cam, screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            if (!plane.Raycast(ray, out float enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector3 scale = rect.lossyScale;   // a rect scaled to nothing (a closed popup) covers no point
            if (scale.x == 0f || scale.y == 0f) return false;
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) =>
            cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
    }
}
