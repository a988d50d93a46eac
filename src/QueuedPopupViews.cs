using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The popup layer: a full-screen layer on top of the main canvas holding the popups, and a dimming
/// background behind the current one. Popups stack: ShowTarget puts a popup on top, CloseCurrent closes
/// the top one and the one below becomes current again; CloseAll closes them all.
/// </summary>
public class QueuedPopupViews : MonoBehaviour
{
    /// <summary>
    /// Half-transparent black, dimming whatever lies behind the current popup.
    /// </summary>
    static readonly Color BACKGROUND_COLOR = new Color(0f, 0f, 0f, 0.5f);

    struct Entry
    {
        public PopupView view;
        public bool showBackground;
    }

    static QueuedPopupViews _instance;

    readonly List<Entry> _views = new List<Entry>();
    GameObject _background;

    public static QueuedPopupViews instance
    {
        get
        {
            if (_instance == null)
            {
                Create();
            }
            return _instance;
        }
    }

    public static bool isInitialized
    {
        get { return _instance != null; }
    }

    /// <summary>
    /// The layer draws inside CameraController's newCanvas when one exists. Otherwise it gets its
    /// own overlay canvas and a raycaster so its buttons receive clicks.
    /// </summary>
    static void Create()
    {
        var go = new GameObject("QueuedPopupViews");
        RectTransform rect = go.AddComponent<RectTransform>();

        CameraController controller = CameraController.self;
        if (controller != null && controller.newCanvas != null)
        {
            rect.SetParent(controller.newCanvas.transform, false);
        }
        else
        {
            Canvas canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            go.AddComponent<GraphicRaycaster>();
        }
        Stretch(rect);

        _instance = go.AddComponent<QueuedPopupViews>();

        var background = new GameObject("Background");
        RectTransform backgroundRect = background.AddComponent<RectTransform>();
        backgroundRect.SetParent(rect, false);
        Stretch(backgroundRect);
        background.AddComponent<Image>().color = BACKGROUND_COLOR;
        background.SetActive(false);
        _instance._background = background;
    }

    static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.offsetMin = rect.offsetMax = Vector2.zero;
        rect.localScale = Vector3.one;
    }

    /// <summary>
    /// Shows the popup on top of the others, with or without the dimming background behind it.
    /// </summary>
    public static void ShowTarget(PopupView view, bool showBackground = true)
    {
        if (view == null)
        {
            return;
        }

        QueuedPopupViews layer = instance;
        layer.gameObject.SetActive(true);
        // Keeps the layer above its siblings in the parent canvas.
        layer.transform.SetAsLastSibling();

        // A view shown again moves to the top instead of getting a second entry. PopupUtility
        // relies on this when it reshows itself from its queue.
        layer.Remove(view);
        layer._views.Add(new Entry { view = view, showBackground = showBackground });

        if (view.transform.parent != layer.transform)
        {
            SetChild(view.transform);
        }
        view.transform.SetAsLastSibling();
        layer.UpdateBackground();

        view.Show();
    }

    /// <summary>The current popup, or null when none is open.</summary>
    public static PopupView Peak()
    {
        if (_instance == null)
        {
            return null;
        }
        // A destroyed view compares equal to null in Unity and is pruned here before reading the
        // top.
        _instance.RemoveDestroyed();
        int count = _instance._views.Count;
        return count > 0 ? _instance._views[count - 1].view : null;
    }

    /// <summary>Closes the current popup; the one below it becomes current.</summary>
    public static void CloseCurrent()
    {
        if (_instance == null)
        {
            return;
        }
        _instance.RemoveDestroyed();
        List<Entry> views = _instance._views;
        if (views.Count == 0)
        {
            return;
        }

        PopupView view = views[views.Count - 1].view;
        // Popped before Close, so close handlers that call Peak already see the popup below.
        views.RemoveAt(views.Count - 1);
        _instance.UpdateBackground();
        view.Close(false);
    }

    public static void CloseAll()
    {
        if (_instance == null)
        {
            return;
        }
        _instance.RemoveDestroyed();
        // Ends because each CloseCurrent removes one entry.
        while (_instance._views.Count > 0)
        {
            CloseCurrent();
        }
    }

    /// <summary>Shows or hides the dimming background behind the current popup.</summary>
    public static void SetBackgroundActive(bool active)
    {
        QueuedPopupViews layer = instance;
        int count = layer._views.Count;
        if (count > 0)
        {
            Entry top = layer._views[count - 1];
            // Stored in the top entry so a later UpdateBackground keeps the choice. With no popups
            // open, only the background object changes.
            top.showBackground = active;
            layer._views[count - 1] = top;
        }
        layer._background.SetActive(active);
    }

    /// <summary>Shows or hides the whole popup layer.</summary>
    public static void SetActive(bool active)
    {
        instance.gameObject.SetActive(active);
    }

    /// <summary>
    /// Puts a view into the popup layer, on top, or at the given sibling index.
    /// </summary>
    public static void SetChild(Transform child, int siblingIndex = -1)
    {
        // SetParent puts the child last, so -1 leaves it on top.
        child.SetParent(instance.transform, false);
        if (siblingIndex >= 0)
        {
            child.SetSiblingIndex(siblingIndex);
        }
    }

    void Remove(PopupView view)
    {
        for (int i = _views.Count - 1; i >= 0; i--)
        {
            if (_views[i].view == view)
            {
                _views.RemoveAt(i);
            }
        }
    }

    void RemoveDestroyed()
    {
        for (int i = _views.Count - 1; i >= 0; i--)
        {
            if (_views[i].view == null)
            {
                _views.RemoveAt(i);
            }
        }
    }

    void UpdateBackground()
    {
        RemoveDestroyed();
        if (_views.Count == 0)
        {
            _background.SetActive(false);
            return;
        }

        Entry top = _views[_views.Count - 1];
        _background.SetActive(top.showBackground);

        // The background goes right behind the current popup.
        Transform topTransform = top.view.transform;
        Transform backgroundTransform = _background.transform;
        // A top view parented elsewhere leaves the background last in this layer.
        if (topTransform.parent != transform)
        {
            backgroundTransform.SetAsLastSibling();
            return;
        }
        int topIndex = topTransform.GetSiblingIndex();
        int backgroundIndex = backgroundTransform.GetSiblingIndex();
        // Removing the background shifts later children down by one. With the background at 1 and
        // the top at 4, index 3 puts it right before the top, which stays at 4. With the
        // background at 5 and the top at 2, index 2 pushes the top to 3.
        backgroundTransform.SetSiblingIndex(backgroundIndex < topIndex ? topIndex - 1 : topIndex);
    }
}
