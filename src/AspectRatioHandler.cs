/*
 * Sizes a centered preview rectangle that keeps a chosen aspect ratio inside the screen, and
 * converts positions between screen pixels and 0..1 ratios within that rectangle. A ratio is
 * picked by ID from a small built-in table, parsed from its "W:H" string, stored in the static
 * aspectRatio and applied by UpdateScreenRatio. That method computes the modified width and height
 * that every conversion and the UI layout read. CreateCanvas must run first, because it builds the
 * UI and stores the single static handler that UpdateScreenRatio calls Show on while resizing. A
 * movable property layout can be hit-tested, dragged and clamped inside the rectangle, and its
 * final position is stored unscaled.
 */
using static Walkthrough2D.Preview.SetupPropertyAreaValues;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Able to handle preview aspect ratio, but limited by screen size
/// </summary>
public class AspectRatioHandler : MonoBehaviour
{
    public const string ROOT_KEY = "ASEPCTRATIO_CONFIG";
    public const string ID_KEY = "ID";
    public const string ASPECTRATIO_KEY = "AR";

    public static int width { get { return _width; } }
    public static int height { get { return _height; } }
    public static float modifiedWidth { get { return _modifiedWidth; } }
    public static float modifiedHeight { get { return _modifiedHeight; } }

    /// <summary>
    /// Vertical gap in unscaled layout units, used in the drag shift and, scaled, in the lower
    /// clamp of MovePropertyArea.
    /// </summary>
    private float spaceOffset = 30f;
    public static Vector2 aspectRatio; // Source Aspect Ration, to lock ratio;
    public static bool isBaseOnWidth;
    public static Vector2 orthoPespectiveRatio;
    public static float preview3DOrthographicSize;
    public static Vector2 screenShotUIAreaPosition;

    public static Action OnChangeAspectRatioUpdate;
    public static Action OnChangeAspectRatio;

    public static int MIN_WIDTH = Screen.width;
    public static int MIN_HEIGHT = Screen.height;
    public static float heightOffset = 0f;

    /// <summary>
    /// Set by CreateCanvas; UpdateScreenRatio calls Show on it while resizing.
    /// </summary>
    private static AspectRatioHandler handler;

    private static int _width = 0;
    private static int _height = 0;

    /// <summary>
    /// These start at -1 so they differ from the zero size fields, which makes the first
    /// UpdateScreenRatio pass compute the base size.
    /// </summary>
    private static int _prevWidth = -1;
    private static int _prevHeight = -1;

    /// <summary>
    /// Preview size in pixels after heightOffset is taken off; the corner bounds, Show and the drag
    /// clamps all read it.
    /// </summary>
    private static float _modifiedWidth = 0f;
    private static float _modifiedHeight = 0f;
    /// <summary>
    /// Unscaled layout group height, captured at creation before Show applies any scale.
    /// </summary>
    private float areaRectHeight;

    /// <summary>
    /// Pointer minus layout position at the hit test, so during a drag the grabbed point stays
    /// under the pointer.
    /// </summary>
    private Vector2 dragPositionOffset;
    /// <summary>
    /// Hit box extents around the layout position: x left, y down, z right, w up, all in unscaled
    /// units.
    /// </summary>
    private Vector4 areaPropertySize;

    //******** Main ******* //
    public RectTransform aspectRationRect;
    public RectTransform screenRect;
    public RectTransform layoutGroupRect;
    private RectTransform areaRectBorder;

    /// <summary>
    /// Bottom-left corner in screen pixels of the preview centered on screen; e.g. a 1920x1080
    /// screen with a 1742x980 preview gives (89, 50), and the max corner below gives (1831, 1030).
    /// </summary>
    private static Vector2 _aspectRatioMin
    {
        get
        {
            return new Vector2(
               (Screen.width - _modifiedWidth) / 2,
               (Screen.height - _modifiedHeight) / 2);
        }
    }

    private static Vector2 _aspectRatioMax
    {
        get
        {
            return new Vector2(
               (Screen.width + _modifiedWidth) / 2,
               (Screen.height + _modifiedHeight) / 2);
        }
    }

    private static Vector3 _aspectRationMin_WorldPos(Camera cam)
    {
        return cam.ScreenToWorldPoint(_aspectRatioMin);
    }
    private static Vector3 _aspectRationMax_WorldPos(Camera cam)
    {
        return cam.ScreenToWorldPoint(_aspectRatioMax);
    }
    /// <summary>
    /// Layout group scale last applied by Show.
    /// </summary>
    public float scale { get; private set; }

    #region Layouting
    /// <summary>
    /// Builds a new table on every read, so changes made to the returned node are not kept.
    /// </summary>
    public static DataNode AspectRatioData
    {
        get { return CreateAPData(); }
    }
    #endregion

    /// <summary>
    /// Loads the prefab, stretches it over its parent, attaches this component and wires its child
    /// rects by name; the canvas starts hidden and the orthographic-to-perspective ratio is set to
    /// (1, 1.74).
    /// </summary>
    public static AspectRatioHandler CreateCanvas()
    {
        var handlerPrefab = UnityEngine.Resources.Load<GameObject>("UI_v2/DraggableUI/RoomLabelSetting/AspectRatioCanvas");
        var handler = UnityEngine.Object.Instantiate(handlerPrefab);
        var handlerRect = handler.GetComponent<RectTransform>();

        UIHelper.ChangeAnchor(handlerRect, UIAnchor.ALLSTRETCH, Vector2.one * 0.5f);
        UIHelper.SetRectOffsetMax(handlerRect);
        UIHelper.SetRectOffsetMin(handlerRect);
        handler.transform.localScale = Vector3.one;

        var script = handler.AddComponent<AspectRatioHandler>();
        script.aspectRationRect = UIHelper.FindObject<RectTransform>(handler.transform, "PreviewSize");
        script.screenRect = UIHelper.FindObject<RectTransform>(handler.transform, "ScreenSize");
        script.layoutGroupRect = UIHelper.FindObject<RectTransform>(handler.transform, "LayoutGroup");
        script.areaRectBorder = UIHelper.FindObject<RectTransform>(handler.transform, "Border");
        script.aspectRationRect.anchoredPosition = Vector2.zero;
        script.screenRect.anchoredPosition = Vector2.zero;
        script.areaRectHeight = script.layoutGroupRect.rect.height;
        script.areaPropertySize = new Vector4(200f, 50f, 110f, 50f); // Left, Top, Right, Bottom
        // The selection border starts hidden; SelectAreaProperty toggles it.
        script.areaRectBorder.gameObject.SetActive(false);

        orthoPespectiveRatio = new Vector2(1f, 1.74f);

        handler.gameObject.SetActive(false);
        AspectRatioHandler.handler = script;
        return script;
    }

    /// <summary>
    /// Does nothing until CreateCanvas has wired the rects; otherwise it activates the canvas and
    /// sizes the full-screen rect and the preview rect from the current modified size.
    /// </summary>
    public void Show()
    {
        if (aspectRationRect != null)
        {
            if (!gameObject.activeSelf) {
                gameObject.SetActive(true);
            }
            
            var canvasRect = CameraController.self.newCanvas.GetComponent<RectTransform>().sizeDelta;
            screenRect.sizeDelta = new Vector2(Screen.width, Screen.height);
            aspectRationRect.sizeDelta = new Vector2(_modifiedWidth, _modifiedHeight); ;

            #region New Calculation
            float topAutoPositionOffset = (Screen.height - modifiedHeight) / Screen.height * UIHelper.canvasScaleFactor; // Could be negative or positive
            float bottomAutoPositionOffset = UIHelper.canvasScaleFactor - topAutoPositionOffset;
            float heightDivide = Walkthrough2D.Preview.SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.previewCanvas.GetComponent<RectTransform>().rect.height;

            // Gives the property layout the same share of the preview that it has of the full
            // canvas height; e.g. a 980 pixel preview over a 1080 unit canvas gives 0.907.
            // MoveAreaPropertyEnd divides by this same factor.
            float screenshotScale = modifiedHeight / heightDivide;
            layoutGroupRect.localScale = Vector3.one * screenshotScale;
            scale = screenshotScale;
            #endregion
        }
    }

    /// <summary>
    /// Hides the canvas and drops every OnChangeAspectRatioUpdate subscriber, so listeners must
    /// subscribe again before the next show.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
        if(OnChangeAspectRatioUpdate != null)
        {
            OnChangeAspectRatioUpdate = null;
        }
    }

    /// <summary>
    /// Must be called at drag start, because besides testing the pointer against the property area
    /// it records dragPositionOffset for the MovePropertyArea calls that follow.
    /// </summary>
    public bool IsOverAreaProperty(Vector2 delta)
    {
        // Shifts the test point down by a quarter of layout height plus gap; MovePropertyArea
        // applies the same shift so the two offsets match.
        delta.y -= (areaRectHeight + spaceOffset) / 4f;
        Vector2 propertyAreaPosition = layoutGroupRect.position;
        dragPositionOffset = delta - propertyAreaPosition;
        float scale = layoutGroupRect.localScale.x;
        Vector4 areaPropertyScaledSize = areaPropertySize * scale;
        // The box extents are scaled; at scale 0.5 it reaches 100 left, 55 right, 25 down and 25
        // up.
        if (delta.x > propertyAreaPosition.x - areaPropertyScaledSize.x && 
            delta.x < propertyAreaPosition.x + areaPropertyScaledSize.z &&
            delta.y > propertyAreaPosition.y - areaPropertyScaledSize.y &&
            delta.y < propertyAreaPosition.y + areaPropertyScaledSize.w)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Toggles the selection border and returns whether it is now shown.
    /// </summary>
    public bool SelectAreaProperty()
    {
        if (!areaRectBorder.gameObject.activeSelf)
        {
            areaRectBorder.gameObject.SetActive(true);
        }
        else {
            areaRectBorder.gameObject.SetActive(false);
        }
        return areaRectBorder.gameObject.activeSelf;
    }

    /// <summary>
    /// Places the layout so the grabbed point follows the pointer, then clamps its anchored
    /// position inside the preview with a padding of 20 scaled units.
    /// </summary>
    public void MovePropertyArea(Vector2 delta)
    {
        var scale = layoutGroupRect.localScale.x;
        var padding = 20f * scale;
        var left = areaPropertySize.x * scale;
        var right = areaPropertySize.z * scale;
        var height = areaRectHeight * scale;
        var spaceX = spaceOffset * scale;
        delta.y -= (areaRectHeight + spaceOffset) / 4f;
        layoutGroupRect.position = delta - dragPositionOffset;
        Vector2 pos = layoutGroupRect.anchoredPosition;

        // X stays within half the preview width, less the scaled side extent and padding; e.g.
        // width 1742 at scale 0.9 keeps x between -673 and 754.
        pos.x = Mathf.Clamp(pos.x, -_modifiedWidth / 2 + (left + padding), _modifiedWidth / 2 - (right + padding));
        // Y runs from slightly below the anchor, by the scaled gap less the padding, up to the
        // preview height less the scaled layout height and padding.
        pos.y = Mathf.Clamp(pos.y, -(spaceX - padding), _modifiedHeight - (height + padding));
        layoutGroupRect.anchoredPosition = pos;
    }

    /// <summary>
    /// Stores the final layout position divided by the Show scale, giving unscaled canvas units;
    /// e.g. (90, 45) at scale 0.9 becomes (100, 50).
    /// </summary>
    public void MoveAreaPropertyEnd()
    {
        var canvasRect = MonoPropertyAreaUIHandler.instance.previewCanvas.GetComponent<RectTransform>();
        Vector2 pos = layoutGroupRect.anchoredPosition;
        var heightDivide = canvasRect.rect.height;
        var scale = modifiedHeight / heightDivide;
        var X = pos.x/scale;
        var Y = pos.y/scale;
        screenShotUIAreaPosition = new Vector2(X, Y);
    }

    /// <summary>
    /// Parses a "W:H" entry, e.g. "16:9" into (16, 9), sets it on the camera controller and here,
    /// forces a size update and then fires both change events; an entry without the AR child is
    /// ignored.
    /// </summary>
    private static void AssignAspectRation(DataNode data)
    {
        if (data.HasChild<DataNode>(ASPECTRATIO_KEY))
        {
            // A string without a colon yields a single part, and reading ratioParts[1] then
            // throws.
            var ratioParts = data.FindChild<StringNode>(ASPECTRATIO_KEY).StrValue.Split(':');
            var ratioX = Utils.ReadFloat(ratioParts[0]);
            var ratioY = Utils.ReadFloat(ratioParts[1]);
            var newRatio = new Vector2(ratioX, ratioY);
            CameraController.self.screenCaptureAspectRatio = newRatio;
            aspectRatio = newRatio;
            UpdateScreenRatio(true);

            if (OnChangeAspectRatioUpdate != null)
                OnChangeAspectRatioUpdate.Invoke();
            if (OnChangeAspectRatio != null)
                OnChangeAspectRatio.Invoke();
        }
    }

    /// <summary>
    /// Takes the first table entry whose ID matches; when none matches, an error is logged and the
    /// current ratio is kept.
    /// </summary>
    public static void AssignAspectRation(int id)
    {
        var AR_Datas = AspectRatioData.ChildrenEnumberable();
        foreach (var data in AR_Datas)
        {
            if (data.FindChild<IntNode>(ID_KEY).IntValue == id)
            {
                AssignAspectRation(data);
                return;
            }
        }
        Utils.LogError($"Unable to Acquire Skybox Data from ID, Skybox will use default setup");
    }

    /// <summary>
    /// IDs 0 to 4 map to 5:4, 4:3, 3:2, 16:9 and 16:10 in that order.
    /// </summary>
    public static DataNode CreateAPData()
    {
        // Override with your own id and aspectratio
        var root = DataNode.Create(ROOT_KEY);
        root.AddChild(CreateAspectRatio(0, "5:4"));
        root.AddChild(CreateAspectRatio(1, "4:3"));
        root.AddChild(CreateAspectRatio(2, "3:2"));
        root.AddChild(CreateAspectRatio(3, "16:9"));
        root.AddChild(CreateAspectRatio(4, "16:10"));
        return root;
    }

    /// <summary>
    /// Each entry is a node named by its ratio string, holding an ID int child and an AR string
    /// child with that same string.
    /// </summary>
    private static DataNode CreateAspectRatio(int id, string name)
    {
        var root = DataNode.Create(name);
        IntNode idNode = IntNode.CreateIntNode(ID_KEY, id);
        root.AddChild(idNode);
        StringNode aspectRatioNode = StringNode.CreateStringNode(ASPECTRATIO_KEY, name);
        root.AddChild(aspectRatioNode);
        return root;
    }

    /// <summary>
    /// Takes the base size from the screen along one axis and the ratio, then the modified size by
    /// removing heightOffset on that axis; nothing happens until a ratio has been assigned.
    /// </summary>
    public static void UpdateScreenRatio(bool forceUpdate = false)
    {
        if (aspectRatio == Vector2.zero)
        {
            return;
        }
        // Portrait screens use width as the base; landscape and square screens use height.
        isBaseOnWidth = Screen.height > Screen.width;
        var safeArea = 30f;
        // Leaves room for twice the toolbar height plus a 30 pixel margin, in canvas scale.
        heightOffset = (Toolbar.self.toolBarHeight * 2 + safeArea) * UIHelper.canvasScaleFactor;
        if (isBaseOnWidth)
        {
            // Recomputed when forced, while resizing, or when the other branch has changed the
            // stored width since the last pass.
            if (_prevWidth != _width || forceUpdate || UIHelper.IsResizing) // <- need to tons of calling here
            {
                _width = Screen.width;
                // Integer math: a 1080 wide screen at 16:9 gives 1080 / 16 = 67, then 67 * 9 =
                // 603.
                _height = (((_width) / (int)aspectRatio.x * (int)aspectRatio.y));
                _prevWidth = _width;
            }
        }
        else
        {
            if (_prevHeight != _height || forceUpdate || UIHelper.IsResizing) // <- need to tons of calling here
            {
                _height = Screen.height;
                // Integer math: 1080 high at 16:9 gives 1080 / 9 = 120, then times 16 = 1920.
                _width = (((_height) / (int)aspectRatio.y * (int)aspectRatio.x));
                _prevHeight = _height;
            }
        }


        if (isBaseOnWidth)
        {
            _modifiedWidth = _width - heightOffset;
            _modifiedHeight = modifiedWidth / (int)aspectRatio.x * (int)aspectRatio.y;
        }
        else
        {
            // The offset shrinks the base axis and the other axis follows the ratio in float math;
            // e.g. 1080 less an offset of 100 gives 980, and 980 / 9 * 16 = 1742.2.
            _modifiedHeight = _height - heightOffset;
            _modifiedWidth = _modifiedHeight / (int)aspectRatio.y * (int)aspectRatio.x;
        }
        


        // Disallow to do update to much, this might be pain in ass on low end device :(
        if(UIHelper.IsResizing && CameraController.self.preview.isActive) {
            // Only while resizing with the preview active does this refresh the UI and notify
            // listeners; a forced update from AssignAspectRation fires its own events instead.
            handler.Show();
            if(OnChangeAspectRatioUpdate != null)
            {
                OnChangeAspectRatioUpdate.Invoke();
            }
        }
    }

    /// <summary>
    /// Maps a 0..1 ratio into the preview rectangle in screen pixels; since the edge vectors are
    /// axis aligned this equals min + ratio * size, so (0.5, 0.5) gives the screen center.
    /// </summary>
    internal static Vector2 RatioToScreenPosition(Vector2 ratioPosition)
    {
        Vector2 screenPosition = _aspectRatioMin;
        var Min = new Vector2(_aspectRatioMax.x, _aspectRatioMin.y);
        var maxOffset = Min - _aspectRatioMin;
        var x = ratioPosition.x * maxOffset.magnitude;
        screenPosition.x = ((maxOffset.normalized * x) + _aspectRatioMin).x;

        Min = new Vector2(_aspectRatioMin.x, _aspectRatioMax.y);
        maxOffset = Min - _aspectRatioMin;
        x = ratioPosition.y * maxOffset.magnitude;
        screenPosition.y = ((maxOffset.normalized * x) + _aspectRatioMin).y;

        return screenPosition;
    }

    /// <summary>
    /// Inverse of RatioToScreenPosition: the distance from the min corner on each axis divided by
    /// the preview size. Because magnitudes are used the result is never negative, and points past
    /// the max edge give values above 1.
    /// </summary>
    internal static Vector2 ScreenPositionToRatio(Vector3 screenPos)
    {
        Vector2 screenPosition = Vector2.zero;

        var Min = new Vector2(_aspectRatioMax.x, _aspectRatioMin.y);
        var maxOffset = Min - _aspectRatioMin;
        var screenOffset = new Vector2(screenPos.x, _aspectRatioMin.y) - _aspectRatioMin;
        screenPosition.x = screenOffset.magnitude / maxOffset.magnitude;

        Min = new Vector2(_aspectRatioMin.x, _aspectRatioMax.y);
        maxOffset = Min - _aspectRatioMin;
        screenOffset = new Vector2(_aspectRatioMin.x, screenPos.y) - _aspectRatioMin;
        screenPosition.y = screenOffset.magnitude / maxOffset.magnitude;

        return screenPosition;
    }
}
