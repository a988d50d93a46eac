using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI lookups (children by name), RectTransform anchor and offset helpers, and the UI scale of the app:
/// screen DPI, the main canvas's scale factor and its size in canvas units, and screen resizes.
/// </summary>
public static class UIHelper
{
    /// <summary>DPI of a standard desktop screen, at which the UI has its designed size.</summary>
    const float REFERENCE_DPI = 96f;

    static Canvas _mainCanvas;
    /// <summary>
    /// -1 means no size has been recorded yet; until one is, UpdateUIScale reports no change.
    /// </summary>
    static int _lastScreenWidth = -1;
    static int _lastScreenHeight = -1;

    /// <summary>CanvasScaler of the plan preview canvas, kept at the scale of the main canvas.</summary>
    public static CanvasScaler previewCanvasScaler;

    /// <summary>The browser's devicePixelRatio, when the app runs in WebGL.</summary>
    public static float webGLPixelRatio = 1f;

    /// <summary>True DPI of the screen.</summary>
    public static float dpi { get; private set; } = REFERENCE_DPI;

    /// <summary>dpi relative to the reference DPI.</summary>
    public static float dpiRatio { get; private set; } = 1f;

    /// <summary>True on the frames whose UpdateUIScale found a new screen size.</summary>
    public static bool IsResizing { get; private set; }

    /// <summary>True on the frames whose UpdateUIScale found a new screen height.</summary>
    public static bool IsHeightChange { get; private set; }

    /// <summary>Screen pixels per canvas unit of the main canvas.</summary>
    public static float canvasScaleFactor
    {
        get
        {
            Canvas canvas = mainCanvas;
            // Falls back to dpiRatio while no main canvas is found or its factor is not positive,
            // which also keeps the width and height below from dividing by zero.
            if (canvas != null && canvas.scaleFactor > 0f)
            {
                return canvas.scaleFactor;
            }
            return dpiRatio;
        }
    }

    /// <summary>Width of the main canvas in canvas units.</summary>
    public static float canvasScalerWidth
    {
        // 1920 pixels at a scale factor of 2 gives 960 canvas units.
        get { return Screen.width / canvasScaleFactor; }
    }

    /// <summary>Height of the main canvas in canvas units.</summary>
    public static float canvasScalerHeight
    {
        get { return Screen.height / canvasScaleFactor; }
    }

    static Canvas mainCanvas
    {
        get
        {
            // Looked up lazily and cached; a destroyed canvas compares equal to null under Unity's
            // ==, so it is looked up again.
            if (_mainCanvas == null)
            {
                CameraController controller = CameraController.self;
                if (controller != null && controller.newCanvas != null)
                {
                    _mainCanvas = controller.newCanvas.GetComponent<Canvas>();
                }
            }
            return _mainCanvas;
        }
    }

    public static void Init()
    {
        // Clears the cache so the canvas of a newly loaded scene is found.
        _mainCanvas = null;
        UpdateDpi();
        // Records the current size so the next UpdateUIScale does not report a resize.
        _lastScreenWidth = Screen.width;
        _lastScreenHeight = Screen.height;
        ApplyPreviewScale();
    }

    /// <summary>
    /// Called each frame: notes a change of screen size (IsResizing, IsHeightChange) and rescales with it.
    /// </summary>
    public static void UpdateUIScale()
    {
        int width = Screen.width;
        int height = Screen.height;

        IsHeightChange = _lastScreenHeight >= 0 && height != _lastScreenHeight;
        // A height change alone also counts as a resize.
        IsResizing = _lastScreenWidth >= 0 && (width != _lastScreenWidth || IsHeightChange);

        _lastScreenWidth = width;
        _lastScreenHeight = height;

        if (IsResizing)
        {
            UpdateDpi();
            ApplyPreviewScale();
        }
    }

    /// <summary>
    /// Height in screen pixels of the app's on-screen keyboard while it shows, else 0.
    /// </summary>
    public static float GetKeyboardHeight()
    {
        CameraController controller = CameraController.self;
        if (controller == null || controller.onScreenKeyboard == null || !controller.onScreenKeyboard.isActive)
        {
            return 0f;
        }

        RectTransform keyboard = controller.onScreenKeyboard.transform as RectTransform;
        if (keyboard == null)
        {
            return 0f;
        }
        // The rect height is in canvas units, so it is turned into pixels: 300 units at a scale
        // factor of 2 gives 600 pixels.
        return keyboard.rect.height * canvasScaleFactor;
    }

    static void UpdateDpi()
    {
        // Screen.dpi is 0 when unknown; then the reference DPI is used and dpiRatio is 1.
        float screenDpi = Screen.dpi > 0f ? Screen.dpi : REFERENCE_DPI;
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            // In WebGL Screen.dpi is ignored and the pixel ratio sets the DPI, never below 96: a
            // ratio of 2 gives 192, so dpiRatio is 2.
            screenDpi = REFERENCE_DPI * Mathf.Max(1f, webGLPixelRatio);
        }
        dpi = screenDpi;
        dpiRatio = dpi / REFERENCE_DPI;
    }

    static void ApplyPreviewScale()
    {
        if (previewCanvasScaler == null)
        {
            return;
        }
        // Constant pixel size with the main canvas's factor keeps the preview at the same scale as
        // the main canvas.
        previewCanvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ConstantPixelSize;
        previewCanvasScaler.scaleFactor = canvasScaleFactor;
    }

    #region Lookups

    /// <summary>
    /// The first T on the parent or a descendant (inactive ones too) whose GameObject has the given name.
    /// </summary>
    public static T FindObject<T>(this Transform parent, string name) where T : Component
    {
        if (parent == null)
        {
            return null;
        }

        // Includes the parent itself and inactive children. A name match without a T is skipped
        // and the search goes on.
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
        {
            if (child.name != name)
            {
                continue;
            }
            T component = child.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    /// <summary>
    /// The first T among the given transforms whose GameObject has the given name.
    /// </summary>
    public static T GetObject<T>(this IEnumerable<Transform> transforms, string name) where T : Component
    {
        if (transforms == null)
        {
            return null;
        }

        foreach (Transform t in transforms)
        {
            if (t == null || t.name != name)
            {
                continue;
            }
            T component = t.GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    /// <summary>
    /// Every T on the parent and its descendants, inactive ones too.
    /// </summary>
    public static List<T> GetChild<T>(this Transform parent) where T : Component
    {
        // Throws on a null parent, unlike FindObject.
        return new List<T>(parent.GetComponentsInChildren<T>(true));
    }

    public static T AddOrGet<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component == null)
        {
            component = go.AddComponent<T>();
        }
        return component;
    }

    #endregion

    #region RectTransform

    /// <summary>
    /// Sets the anchors of the rect to one of the anchor presets, and its pivot.
    /// </summary>
    public static void ChangeAnchor(this RectTransform rect, UIAnchor anchor, Vector2 pivot)
    {
        Vector2 min;
        Vector2 max;
        switch (anchor)
        {
            case UIAnchor.TOPLEFT: min = max = new Vector2(0f, 1f); break;
            case UIAnchor.TOPCENTER: min = max = new Vector2(0.5f, 1f); break;
            case UIAnchor.TOPRIGHT: min = max = new Vector2(1f, 1f); break;
            case UIAnchor.MIDLEFT: min = max = new Vector2(0f, 0.5f); break;
            case UIAnchor.MIDCENTER: min = max = new Vector2(0.5f, 0.5f); break;
            case UIAnchor.MIDRIGHT: min = max = new Vector2(1f, 0.5f); break;
            case UIAnchor.BOTTOMLEFT: min = max = new Vector2(0f, 0f); break;
            case UIAnchor.BOTTOMCENTER: min = max = new Vector2(0.5f, 0f); break;
            case UIAnchor.BOTTOMRIGHT: min = max = new Vector2(1f, 0f); break;
            case UIAnchor.LEFTSTRETCH: min = new Vector2(0f, 0f); max = new Vector2(0f, 1f); break;
            case UIAnchor.CENTERSTRETCH: min = new Vector2(0.5f, 0f); max = new Vector2(0.5f, 1f); break;
            case UIAnchor.RIGHTSTRETCH: min = new Vector2(1f, 0f); max = new Vector2(1f, 1f); break;
            case UIAnchor.BOTTOMSTRETCH: min = new Vector2(0f, 0f); max = new Vector2(1f, 0f); break;
            case UIAnchor.MIDSTRETCH: min = new Vector2(0f, 0.5f); max = new Vector2(1f, 0.5f); break;
            case UIAnchor.TOPSTRETCH: min = new Vector2(0f, 1f); max = new Vector2(1f, 1f); break;
            // Any other preset stretches over the whole parent.
            default: min = new Vector2(0f, 0f); max = new Vector2(1f, 1f); break;
        }

        rect.anchorMin = min;
        rect.anchorMax = max;
        rect.pivot = pivot;
    }

    /// <summary>
    /// Sets offsetMax (upper right corner relative to the upper right anchor); with rebuildLayout the
    /// rect's layout is rebuilt at once.
    /// </summary>
    public static void SetRectOffsetMax(RectTransform rect, Vector2 offset = default(Vector2), bool rebuildLayout = true)
    {
        rect.offsetMax = offset;
        if (rebuildLayout)
        {
            // Rebuilt at once so sizes read right after this call are current; pass false when
            // setting several values so the rebuild is done once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    /// <summary>
    /// Sets offsetMin (lower left corner relative to the lower left anchor); with rebuildLayout the
    /// rect's layout is rebuilt at once.
    /// </summary>
    public static void SetRectOffsetMin(RectTransform rect, Vector2 offset = default(Vector2), bool rebuildLayout = true)
    {
        rect.offsetMin = offset;
        if (rebuildLayout)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rect);
        }
    }

    /// <summary>
    /// Makes the rect fill its anchors.
    /// </summary>
    public static void ResetOffset(this RectTransform rect)
    {
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Sets the anchored position of a RectTransform.
    /// </summary>
    public static void SetAnchorPosition(this Transform transform, Vector2 position)
    {
        RectTransform rect = transform as RectTransform;
        if (rect != null)
        {
            // Anything that is not a RectTransform is left unchanged.
            rect.anchoredPosition = position;
        }
    }

    #endregion

    public static void SetNavigationMode(this Selectable selectable, Navigation.Mode mode)
    {
        // Navigation is a struct returned by value, so it is changed on a copy and assigned back.
        Navigation navigation = selectable.navigation;
        navigation.mode = mode;
        selectable.navigation = navigation;
    }
}
