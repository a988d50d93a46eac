// Stand-in for Unity UI (UnityEngine.UI): the layout interfaces and the reading of an object's layout sizes
// (the highest-priority enabled ILayoutElement on it gives each value).
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// These interfaces and LayoutUtility are internal in this stub, while Unity declares them
    /// public, so code in another assembly cannot implement or call them here.
    /// </summary>
    internal interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    internal interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    internal interface ILayoutGroup : ILayoutController { }

    internal interface ILayoutSelfController : ILayoutController { }

    internal interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    internal static class LayoutUtility
    {
        internal static List<T> Enabled<T>(Component target) where T : class
        {
            var list = new List<T>();
            if (target == null) return list;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (!(c is T t)) continue;
                Behaviour b = c as Behaviour;
                if (b != null && !b.isActiveAndEnabled) continue;
                list.Add(t);
            }
            return list;
        }

        internal static float GetMinSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.minWidth, 0) : GetLayoutProperty(rect, e => e.minHeight, 0);
        }

        internal static float GetPreferredSize(RectTransform rect, int axis)
        {
            if (axis == 0)
                return Mathf.Max(GetLayoutProperty(rect, e => e.minWidth, 0), GetLayoutProperty(rect, e => e.preferredWidth, 0));
            return Mathf.Max(GetLayoutProperty(rect, e => e.minHeight, 0), GetLayoutProperty(rect, e => e.preferredHeight, 0));
        }

        internal static float GetFlexibleSize(RectTransform rect, int axis)
        {
            return axis == 0 ? GetLayoutProperty(rect, e => e.flexibleWidth, 0) : GetLayoutProperty(rect, e => e.flexibleHeight, 0);
        }

        internal static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null) return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (ILayoutElement layoutComp in Enabled<ILayoutElement>(rect))
            {
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority) continue;
                float prop = property(layoutComp);
                if (prop < 0) continue;
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                }
                else if (prop > min)
                {
                    min = prop;
                }
            }
            return min;
        }
    }
}
