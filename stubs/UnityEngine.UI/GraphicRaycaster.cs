// Stand-in for Unity UI (UnityEngine.UI): GraphicRaycaster. Finds the raycast-target Graphics of its canvas
// whose rectangle holds the pointer (and that CanvasGroups and masks let through), topmost first.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas m_Canvas;

        Canvas canvas
        {
            get { return m_Canvas != null ? m_Canvas : (m_Canvas = GetComponent<Canvas>()); }
        }

        // A nested canvas sorts with its root unless it overrides the sorting.
        static int SortingOrderOf(Canvas c)
        {
            return c.isRootCanvas || c.overrideSorting ? c.sortingOrder : c.rootCanvas.sortingOrder;
        }

        public override int sortOrderPriority
        {
            get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? SortingOrderOf(canvas) : base.sortOrderPriority; }
        }

        public override int renderOrderPriority
        {
            get { return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.rootCanvas.renderOrder : base.renderOrderPriority; }
        }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                    return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        // The canvas a graphic draws on: its nearest enabled Canvas.
        static Canvas CanvasOf(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.isActiveAndEnabled) return c;
            }
            return null;
        }

        // The graphics of this canvas with their drawing order under the root canvas (depth-first, parents
        // before children, earlier siblings first).
        void CollectGraphics(Transform t, List<KeyValuePair<Graphic, int>> graphics, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Graphic g in t.GetComponents<Graphic>())
            {
                if (!g.isActiveAndEnabled) continue;
                depth++;
                if (CanvasOf(g.transform) == canvas) graphics.Add(new KeyValuePair<Graphic, int>(g, depth));
            }
            for (int i = 0; i < t.childCount; i++) CollectGraphics(t.GetChild(i), graphics, ref depth);
        }

        /// <summary>
        /// Unity's GraphicRaycaster also drops hits outside the event camera's viewport or on
        /// another display, graphics facing away (ignoreReversedGraphics) and graphics behind
        /// blocking 2D or 3D objects, and this stub makes none of these checks.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;

            Camera currentEventCamera = eventCamera;
            Vector2 pointerPosition = eventData.position;

            var graphics = new List<KeyValuePair<Graphic, int>>();
            int depth = 0;
            CollectGraphics(c.rootCanvas.transform, graphics, ref depth);

            var hits = new List<KeyValuePair<Graphic, int>>();
            foreach (KeyValuePair<Graphic, int> entry in graphics)
            {
                Graphic graphic = entry.Key;
                // Unity also skips a graphic whose CanvasRenderer is culled or whose depth is -1,
                // and this stub makes no such skip.
                if (!graphic.raycastTarget || graphic.rectTransform == null) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, currentEventCamera)) continue;
                if (graphic.Raycast(pointerPosition, currentEventCamera)) hits.Add(entry);
            }

            hits.Sort((a, b) => b.Value.CompareTo(a.Value));

            foreach (KeyValuePair<Graphic, int> hit in hits)
            {
                GameObject go = hit.Key.gameObject;
                Transform trans = go.transform;
                float distance = 0;
                if (currentEventCamera != null && c.renderMode != RenderMode.ScreenSpaceOverlay)
                {
                    Vector3 transForward = trans.forward;
                    distance = Vector3.Dot(transForward, trans.position - currentEventCamera.transform.position) / Vector3.Dot(transForward, currentEventCamera.transform.forward);
                    if (distance < 0) continue;
                }
                // Here depth is the count from CollectGraphics, while Unity uses the graphic's
                // depth, which comes from its CanvasRenderer's absolute depth.
                var castResult = new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = pointerPosition,
                    worldPosition = trans.position,
                    index = resultAppendList.Count,
                    depth = hit.Value,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = SortingOrderOf(c)
                };
                resultAppendList.Add(castResult);
            }
        }
    }
}
