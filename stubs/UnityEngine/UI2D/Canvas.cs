// Stand-in for the Unity engine (UnityEngine): Canvas, CanvasGroup, CanvasRenderer, RenderMode.
using System;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    // A canvas that is not in world space covers the screen in pixels (its world space is screen space),
    // also in ScreenSpaceCamera mode: what it shows lies on the screen where its rects are.
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        float m_ScaleFactor = 1f;

        public static event Action willRenderCanvases;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;

        public float scaleFactor
        {
            get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor;
            set => m_ScaleFactor = value <= 0f ? 1f : value;
        }

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) return false;
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                    if (t.GetComponent<Canvas>() is Canvas c && c.enabled) root = c;
                return root;
            }
        }

        public int renderOrder => sortingOrder;

        public static void ForceUpdateCanvases() => willRenderCanvases?.Invoke();
        public static Material GetDefaultCanvasMaterial() => Material.DefaultMaterial;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
