/*
 * Keeps a single disclaimer panel, created lazily from a prefab under the aspect-ratio rect, and
 * manages it: showing and hiding it, holding it inside the visible aspect-ratio area, and copying
 * its text and position into the preview panel on capture. Show(true) sets scale and text, and
 * positions the panel the first time only. It also subscribes to aspect-ratio changes so the panel
 * is re-clamped and rescaled until Show(false) unsubscribes. The bounds helpers return Rects whose
 * x and y hold the left and bottom edges and whose width and height hold the right and top edges,
 * not sizes, and every comparison here relies on that.
 */
using UnityEngine;
using UnityEngine.UI;
using static Walkthrough2D.Preview.SetupPropertyAreaValues;

public class DisclaimerController : MonoBehaviour
{
    /// <summary>
    /// Backing field for the lazily created instance; it stays null until the instance property is
    /// first read.
    /// </summary>
    private static DisclaimerController _instance;

    private const string RES_PATH = "UI_v2/DraggableUI/DisclaimerPanel";
    private const string DISCLAIMER_TEXT = "DisclaimerText";
    private const string DEFAULT_TEXT = "Enter disclaimer text here";

    public Transform disclaimerTransform;
    public RectTransform disclaimerPanelRect;
    public Text disclaimerText;
    Vector2 previousAreaLabelPosition;

    public DraggableInputField draggableInputField;

    public bool IsShown { get; private set; }

    /// <summary>
    /// True only while an editing field exists; DestroyDraggableInputField sets the reference back
    /// to null.
    /// </summary>
    public bool IsEditing { get { return draggableInputField != null; } }

    /// <summary>
    /// The first value is the initial vertical anchored offset used in CreateInstance; handleWidth
    /// becomes horizontal padding once multiplied by the canvas scale factor.
    /// </summary>
    float startinfPositionOffset = 15;
    float handleWidth = 11.5f;

    /// <summary>
    /// Set after the first Show(true) so that later shows keep the panel wherever it was dragged,
    /// not its default spot.
    /// </summary>
    bool initialize = false;

    /// <summary>
    /// The first read builds the panel through CreateInstance, and every later read returns the
    /// same object.
    /// </summary>
    public static DisclaimerController instance { get { _instance = _instance ?? CreateInstance(); return _instance; } }

    public static DisclaimerController CreateInstance()
    {
        GameObject newObject = Instantiate(Resources.Load<GameObject>(RES_PATH));
        DisclaimerController disclaimerController = newObject.AddComponent<DisclaimerController>();

        // Parenting under the aspect-ratio rect ties the panel to the visible area that
        // GetAspectRationBounds measures.
        disclaimerController.transform.SetParent(CameraController.self.aspectRationHandler.aspectRationRect.transform);
        disclaimerController.disclaimerTransform = disclaimerController.transform;

        disclaimerController.disclaimerPanelRect = newObject.GetComponent<RectTransform>();
        disclaimerController.disclaimerText = UIHelper.FindObject<Text>(newObject.transform, DISCLAIMER_TEXT);
        disclaimerController.disclaimerText.ApplyArialH2();
        disclaimerController.disclaimerText.text = DEFAULT_TEXT;

        disclaimerController.disclaimerPanelRect.anchoredPosition = new Vector2(0, disclaimerController.startinfPositionOffset);

        // The panel starts inactive, and IsShown stays false until Show(true).
        newObject.SetActive(false);

        Utils.SetRecursiveLayer(disclaimerController.transform, "Preview");

        return disclaimerController;
    }

    public void Hide()
    {
        Show(false);
        DestroyDraggableInputField();
    }

    #region Capture

    /// <summary>
    /// Maps the live panel into the preview canvas by dividing its anchored position by
    /// modifiedHeight / previewHeight. For example, height 1080 against a 540 preview gives 2, so
    /// (100, 30) becomes (50, 15). Passing false only hides the preview.
    /// </summary>
    public void Capture(bool isCapturing = true)
    {
        RectTransform disclaimerPreviewRect = MonoPropertyAreaUIHandler.instance.disclaimerPanelRect;
        TMPro.TextMeshProUGUI disclaimerTextPreview = MonoPropertyAreaUIHandler.instance.disclaimerText;

        if (isCapturing)
        {
            // The editing field is removed before capture so it is not left over the captured
            // state.
            DestroyDraggableInputField();

            // This only switches the preview on; an inactive live panel leaves the preview's
            // active state as it was.
            if (disclaimerTransform.gameObject.activeSelf)
                disclaimerPreviewRect.gameObject.SetActive(true);

            float targetReferenceHeight = MonoPropertyAreaUIHandler.instance.previewCanvas.GetComponent<RectTransform>().rect.height;
            float scaleDifferent = AspectRatioHandler.modifiedHeight / targetReferenceHeight;

            Vector2 temp = disclaimerPanelRect.anchoredPosition;
            float newX = temp.x / scaleDifferent;
            float newY = temp.y / scaleDifferent;
            disclaimerPreviewRect.anchoredPosition = new Vector2(newX, newY);
            disclaimerTextPreview.text = disclaimerText.text;
            disclaimerTextPreview.rectTransform.sizeDelta = disclaimerText.rectTransform.sizeDelta;
        }
        else
            disclaimerPreviewRect.gameObject.SetActive(false);
    }

    #endregion Capture

    public void Show(bool show)
    {
        IsShown = show;
        disclaimerPanelRect.gameObject.SetActive(show);
        if (show)
        {
            // Scale is reapplied on every show because the aspect-ratio scale may have changed
            // while the panel was hidden.
            disclaimerPanelRect.transform.localScale = Vector3.one * CameraController.self.aspectRationHandler.scale;

            // A null text on the camera controller falls back to the placeholder text.
            if (CameraController.self.disclaimerText == null)
                disclaimerText.text = DEFAULT_TEXT;
            else
                disclaimerText.text = CameraController.self.disclaimerText;

            if (!initialize)
            {
                DisclaimerInitialPosition();
                initialize = true;
            }
        }

        // While shown, aspect-ratio changes call UpdateDisclaimer; hiding removes that handler.
        if (show)
            AspectRatioHandler.OnChangeAspectRatioUpdate += UpdateDisclaimer;
        else
            AspectRatioHandler.OnChangeAspectRatioUpdate -= UpdateDisclaimer;
    }

    /// <summary>
    /// Uses strict comparisons against the min and max edges, so a point exactly on an edge counts
    /// as outside.
    /// </summary>
    public bool IsOverDisclaimerBounds(Vector2 delta)
    {
        Rect disclaimerBounds = GetDisclaimerBound(disclaimerPanelRect.transform.position, disclaimerText.rectTransform.sizeDelta);
        if (delta.x > disclaimerBounds.x && delta.x < disclaimerBounds.width &&
            delta.y > disclaimerBounds.y && delta.y < disclaimerBounds.height)
            return true;

        return false;
    }

    public bool IsDisclaimerOutOfBounds(Vector3 position, Vector2 sizeDelta, bool hasScale = true)
    {
        Rect disclaimerRect = GetDisclaimerBound(position, sizeDelta, hasScale);
        Rect aspectRationRect = GetAspectRationBounds();

        // For example, a canvas scale factor of 2 gives 11.5 × 2 = 23 pixels. The left-edge test
        // is the only one that subtracts this padding.
        float padding = handleWidth * UIHelper.canvasScaleFactor;

        if (disclaimerRect.x - padding < aspectRationRect.x || disclaimerRect.width > aspectRationRect.width ||
            disclaimerRect.y < aspectRationRect.y || disclaimerRect.height > aspectRationRect.height)
        {
            return true;
        }

        return false;
    }

    public void UpdateDisclaimerTextPosition()
    {
        // Replaces the panel position with the clamped one from GetUpdatePosition; an in-bounds
        // panel does not move.
        disclaimerPanelRect.transform.position = GetUpdatePosition(disclaimerPanelRect.transform, disclaimerText.rectTransform.sizeDelta);
    }

    void UpdateDisclaimerTextScale()
    {
        disclaimerPanelRect.transform.localScale = Vector3.one * CameraController.self.aspectRationHandler.scale;
    }

    /// <summary>
    /// GetDisclaimerBound treats the position as the panel centre, so adding the half-height plus
    /// padding to the area bottom puts the panel's lower edge padding above it. For an area
    /// spanning x 0 to 1920, x = 1920 − 1920/6 = 1600.
    /// </summary>
    void DisclaimerInitialPosition()
    {
        Rect aspectRationRect = GetAspectRationBounds();
        Vector2 size = GetDisclaimerSize();

        float padding = 15 * UIHelper.canvasScaleFactor;

        float x = aspectRationRect.width - ((aspectRationRect.width) - aspectRationRect.x) / 6;
        float y = aspectRationRect.y + size.y + padding;

        disclaimerTransform.position = new Vector3(x, y, 0);
    }

    #region Draggable Field

    /// <summary>
    /// The field's own CreateDraggableInputField builds its objects; from then on IsEditing is
    /// true.
    /// </summary>
    public void CreateDraggableInputField()
    {
        draggableInputField = new DraggableInputField();
        draggableInputField.CreateDraggableInputField();
    }

    /// <summary>
    /// Does nothing when not editing; otherwise it destroys the field's GameObject and clears the
    /// reference.
    /// </summary>
    public void DestroyDraggableInputField()
    {
        if (IsEditing)
        {
            Destroy(draggableInputField.draggableTransform.gameObject);
            draggableInputField = null;
        }
    }

    public void UpdateDraggabeInputFieldPosition()
    {
        // Requires IsEditing. Passing false sizes the bounds with the canvas scale factor instead
        // of the panel's own scale.
        draggableInputField.draggableTransform.position = GetUpdatePosition(draggableInputField.draggableTransform, draggableInputField.draggableInputFieldRect.sizeDelta, false);
    }

    /// <summary>
    /// Returns the current position unchanged when in bounds. Otherwise x and y shifts are chosen
    /// separately: left overflow is checked before right, and bottom before top. For example, a
    /// bottom edge of −10 over an area bottom of 0 gives yPos = 10, and a top edge of 1090 under a
    /// top of 1080 gives yPos = −10.
    /// </summary>
    Vector3 GetUpdatePosition(Transform transform, Vector3 size, bool hasScale = true)
    {
        bool isOutOfBounds = IsDisclaimerOutOfBounds(transform.position, size, hasScale);
        Vector3 updatedPosition = transform.position;

        if (isOutOfBounds)
        {
            var disclaimerRect = GetDisclaimerBound(transform.position, size, hasScale);
            var aspectRatioRect = GetAspectRationBounds();

            float padding = handleWidth * UIHelper.canvasScaleFactor;

            float xPos = 0;
            float yPos = 0;

            if (disclaimerRect.x - padding < aspectRatioRect.x)
                xPos = aspectRatioRect.x - disclaimerRect.x - padding;
            else if (disclaimerRect.width > aspectRatioRect.width)
                xPos = -(disclaimerRect.width - aspectRatioRect.width - padding);

            if (disclaimerRect.y < aspectRatioRect.y)
                yPos = aspectRatioRect.y - disclaimerRect.y;
            else if (disclaimerRect.height > aspectRatioRect.height)
                yPos = -(disclaimerRect.height - aspectRatioRect.height);


            updatedPosition.x += xPos;
            updatedPosition.y += yPos;
        }

        return updatedPosition;
    }

    /// <summary>
    /// Position (500, 300), sizeDelta (200, 50) and scale 1 give half-size (100, 25) and Rect(400,
    /// 275, 600, 325), which are left, bottom, right and top. hasScale chooses the panel's x scale
    /// or the canvas scale factor.
    /// </summary>
    Rect GetDisclaimerBound(Vector3 position, Vector2 sizeDelta, bool hasScale = true)
    {
        float scale = hasScale ? disclaimerPanelRect.localScale.x : UIHelper.canvasScaleFactor;
        Vector2 vector = position;
        Vector2 size = sizeDelta * scale / 2f;
        float x = vector.x - size.x;
        float width = vector.x + size.x;
        float y = vector.y - size.y;
        float height = vector.y + size.y;
        return new Rect(x, y, width, height);
    }

    /// <summary>
    /// Returns half the scaled size, which is why DisclaimerInitialPosition adds it directly as an
    /// offset from the centre.
    /// </summary>
    Vector2 GetDisclaimerSize(bool hasScale = true)
    {
        float scale = hasScale ? disclaimerPanelRect.localScale.x : UIHelper.canvasScaleFactor;
        return disclaimerText.rectTransform.sizeDelta * scale / 2f;
    }

    #endregion Draggable Field


    /// <summary>
    /// Centres the modified area on screen. For example, a 1920×1080 screen with a 1440×1080 area
    /// gives left 240, bottom 0, right 1680 and top 1080.
    /// </summary>
    Rect GetAspectRationBounds()
    {
        float height = Screen.height - AspectRatioHandler.modifiedHeight;
        float width = Screen.width - AspectRatioHandler.modifiedWidth;

        float y = height / 2;
        float finalHeight = AspectRatioHandler.modifiedHeight + y;

        float x = width / 2;
        float finalWidth = AspectRatioHandler.modifiedWidth + x;
        return new Rect(x, y, finalWidth, finalHeight);
    }

    /// <summary>
    /// Event handler added by Show(true): it clamps first, then rescales.
    /// </summary>
    private void UpdateDisclaimer()
    {
        UpdateDisclaimerTextPosition();
        UpdateDisclaimerTextScale();
    }
}
