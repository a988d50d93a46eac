// Stand-in for Unity UI (UnityEngine.UI): LayoutRebuilder. A rebuild computes the sizes bottom-up and places
// the children top-down, horizontally first, then vertically. Every layout root is rebuilt whenever the
// canvases update (Canvas.willRenderCanvases); ForceRebuildLayoutImmediate does one subtree at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        static readonly List<Component> s_Controllers = new List<Component>();

        static LayoutRebuilder()
        {
            // In this stub every layout root is rebuilt at every canvas update, whether or not
            // anything changed. Unity rebuilds only layouts marked dirty through
            // MarkLayoutForRebuild, and it climbs to the root through parents with an enabled
            // ILayoutGroup rather than through any layout controller.
            Canvas.willRenderCanvases += RebuildAllRoots;
        }

        internal static void Register(Component controller)
        {
            if (!s_Controllers.Contains(controller)) s_Controllers.Add(controller);
        }

        internal static void Unregister(Component controller)
        {
            s_Controllers.Remove(controller);
        }

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            Rebuild(layoutRoot);
        }

        static bool HasController(Transform t)
        {
            return t != null && LayoutUtility.Enabled<ILayoutController>(t).Count > 0;
        }

        // A root is a controlled rect whose parent is not controlled (a controlled parent reaches it).
        static void RebuildAllRoots()
        {
            var roots = new List<RectTransform>();
            foreach (Component c in s_Controllers.ToArray())
            {
                if (c == null) continue;
                RectTransform rect = c.transform as RectTransform;
                if (rect == null || roots.Contains(rect) || HasController(rect.parent)) continue;
                roots.Add(rect);
            }
            foreach (RectTransform root in roots) Rebuild(root);
        }

        static void Rebuild(RectTransform root)
        {
            if (root == null) return;
            PerformLayoutCalculation(root, e => e.CalculateLayoutInputHorizontal());
            PerformLayoutControl(root, e => e.SetLayoutHorizontal());
            PerformLayoutCalculation(root, e => e.CalculateLayoutInputVertical());
            PerformLayoutControl(root, e => e.SetLayoutVertical());
        }

        static void PerformLayoutCalculation(RectTransform rect, Action<ILayoutElement> action)
        {
            if (rect == null) return;
            List<ILayoutElement> components = LayoutUtility.Enabled<ILayoutElement>(rect);
            if (components.Count == 0 && LayoutUtility.Enabled<ILayoutGroup>(rect).Count == 0) return;
            for (int i = 0; i < rect.childCount; i++)
                PerformLayoutCalculation(rect.GetChild(i) as RectTransform, action);
            foreach (ILayoutElement e in components) action(e);
        }

        static void PerformLayoutControl(RectTransform rect, Action<ILayoutController> action)
        {
            if (rect == null) return;
            List<ILayoutController> components = LayoutUtility.Enabled<ILayoutController>(rect);
            if (components.Count == 0) return;
            foreach (ILayoutController c in components)
                if (c is ILayoutSelfController) action(c);
            foreach (ILayoutController c in components)
                if (!(c is ILayoutSelfController)) action(c);
            for (int i = 0; i < rect.childCount; i++)
                PerformLayoutControl(rect.GetChild(i) as RectTransform, action);
        }
    }
}
