/*
 * A two-state slide switch: a click, or a mostly horizontal drag, moves a handle to the left or
 * right edge and the label to the other edge, then recolors the label, background and handle from
 * the chosen option. Awake fills both options' colors from theme getters, and the static setters
 * can overwrite them or the texts; those values take effect only on the next SetOption call.
 * Switch, OnEndDrag and SetDirection all share currentDir and do the same three steps in order:
 * tween positions, apply the option, then raise onChangeDirection.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class APEXSlideToggle : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler {
    #region public

    /// <summary>
    /// LEFT is 0 and RIGHT is 1; GetBoolFromToggleState and SetToggleStateFromBool treat RIGHT as
    /// true and LEFT as false.
    /// </summary>
    public enum Direction {
        LEFT = 0,
        RIGHT
    }

    public Direction CurrentDirection {
        get { return currentDir; }
    }

    /// <summary>
    /// Raised after a click, a decisive drag, or SetDirection when its invoke flag is true; the
    /// argument is the new direction.
    /// </summary>
    public event Action<Direction> onChangeDirection = null;

    #endregion

    #region private

    /// <summary>
    /// Awake only stores option colors; it doesn't position or recolor anything, so the serialized
    /// currentDir is not shown until Switch, a drag or SetDirection runs. The left background is
    /// the midpoint of the normal and disabled backgrounds, and the right one is the normal
    /// background.
    /// </summary>
    void Awake() {
        var selected = UIThemeBindExtension.Get_SELECTION_BackgroundNormal();
        Color disabled = UIThemeBindExtension.Get_SELECTION_BackgroundDisable();
        SetOptionBgColor(this, (selected + disabled) / 2f, selected);

        var text_selected = UIThemeBindExtension.Get_SELECTION_TextNormal();
        Color text_disabled = UIThemeBindExtension.Get_SELECTION_TextDisable();
        SetOptionTextColor(this, text_disabled, text_selected);

        var icon_selected = UIThemeBindExtension.Get_SELECTION_IconNormal();
        Color icon_disabled = UIThemeBindExtension.Get_SELECTION_IconDisable();
        SetOptionHandleColor(this, icon_disabled, icon_selected);
       
    }

    public void OnPointerClick(PointerEventData eventData) {
        Switch();
    }

    public void OnBeginDrag(PointerEventData eventData) {
        //nothing
    }

    public void OnDrag(PointerEventData eventData) {
        //nothing
    }

    public void OnEndDrag(PointerEventData eventData) {

        // The drag vector is normalized, so only its angle counts: a drag of (30, 40) gives x =
        // 0.6 and picks RIGHT, while (10, 40) gives about 0.24 and keeps the current side.
        Vector3 dragDirection = (eventData.position - eventData.pressPosition).normalized;
        Direction dragDir = (dragDirection.x > 0.5f) ? Direction.RIGHT : (dragDirection.x < -0.5f) ? Direction.LEFT : currentDir;
        // A drag toward the side already shown changes nothing and raises no event.
        if (dragDir == currentDir) { return; }
        currentDir = dragDir;
        SetPositions(dragDir);
        SetOption(dragDir);
        if (onChangeDirection != null) { onChangeDirection(currentDir); }
    }

    #endregion

    #region unity gameobject
    [SerializeField]
    private RectTransform handle;
    [SerializeField]
    private RectTransform label;
    [SerializeField]
    private Image background;

    [SerializeField]
    private Option leftOption;
    [SerializeField]
    private Option rightOption;

    [SerializeField]
    private Direction currentDir = Direction.LEFT;

    #endregion

    #region statics

    [Serializable]
    private class Option {
        public string text;
        public Color bgColor = Color.white;
        public Color textColor = Color.white;
        public Color handleColor = Color.white;
    }

    static readonly Vector2 RIGHT_MIN_ANCHOR = new Vector2(1, 0);
    static readonly Vector2 RIGHT_MAX_ANCHOR = new Vector2(1, 1);
    static readonly float RIGHT_X_PIVOT = 1;

    static readonly Vector2 LEFT_MIN_ANCHOR = new Vector2(0, 0);
    static readonly Vector2 LEFT_MAX_ANCHOR = new Vector2(0, 1);
    static readonly float LEFT_X_PIVOT = 0;

    static readonly float COLOR_TRANSITION_DURATION = .15f;

    /// <summary>
    /// Places a rect against the left or right edge purely through anchors and pivot. With
    /// timeScale above zero it tweens anchors and pivot x over 0.25 × timeScale seconds; at zero or
    /// below it sets them at once.
    /// </summary>
    private static void PositionRectTransform(RectTransform target, Vector2 minAnchor, Vector2 maxAnchor, float xPivot, float timeScale = 1f) {

        // Clearing the x offset first makes the anchors and pivot alone decide where the rect
        // sits.
        Vector2 anchor = target.anchoredPosition;
        anchor.x = 0f;
        target.anchoredPosition = anchor;

        if (timeScale > 0) {
            Ease ease = Ease.InOutQuad;
            // Kills any running tweens on this rect so a quick second switch doesn't fight the
            // first one.
            target.DOKill();
            target.DOAnchorMin(minAnchor, .25f * timeScale).SetEase(ease);
            target.DOAnchorMax(maxAnchor, .25f * timeScale).SetEase(ease);
            target.DOPivotX(xPivot, .25f * timeScale).SetEase(ease);
        } else {
            target.anchorMin = minAnchor;
            target.anchorMax = maxAnchor;

            Vector2 pivot = target.pivot;
            pivot.x = xPivot;
            target.pivot = pivot;
        }
    }

    #region local

    /// <summary>
    /// The label text changes at once; the text and background colors fade over 0.15 s after a 0.1
    /// s delay, and the handle color fades without delay. The instant path sets only the text and
    /// background colors.
    /// </summary>
    private void SetOption(Direction dir, bool instant = false) {
        var option = (dir == Direction.RIGHT) ? rightOption : (dir == Direction.LEFT) ? leftOption : null;
        var labelText = label.GetComponent<Text>();
        labelText.text = option.text;
        // Passing true also finds inactive graphics; the search includes the handle object itself.
        var handleImage = handle.GetComponentInChildren<Graphic>(true);

        if (!instant) {// others
            float smoothTime = COLOR_TRANSITION_DURATION;
            labelText.DOColor(option.textColor, smoothTime).SetDelay(0.1f);
            background.DOColor(option.bgColor, smoothTime).SetDelay(0.1f);
            if (handleImage) { handleImage.DOColor(option.handleColor, smoothTime); }
        } else {// ON START
            labelText.color = option.textColor;
            background.color = option.bgColor;
        }
    }

    private void SetPositions(Direction dir, bool instant = false) {

        // Animated moves take 0.25 s for the handle and 0.125 s for the label (scale 1 and 0.5);
        // instant moves pass 0 to both.
        float xPivotCorrection = instant ? 0f : 1f;
        float corrector = 0.5f * xPivotCorrection;

        if (dir == Direction.RIGHT) {
            PositionRectTransform(handle, RIGHT_MIN_ANCHOR, RIGHT_MAX_ANCHOR, RIGHT_X_PIVOT, xPivotCorrection);
            PositionRectTransform(label, LEFT_MIN_ANCHOR, LEFT_MAX_ANCHOR, LEFT_X_PIVOT, corrector);
        } else if (dir == Direction.LEFT) {
            PositionRectTransform(handle, LEFT_MIN_ANCHOR, LEFT_MAX_ANCHOR, LEFT_X_PIVOT, xPivotCorrection);
            PositionRectTransform(label, RIGHT_MIN_ANCHOR, RIGHT_MAX_ANCHOR, RIGHT_X_PIVOT, corrector);
        }
    }

    private void Switch() {

        // Any value other than RIGHT flips to RIGHT.
        currentDir = (currentDir == Direction.RIGHT) ? Direction.LEFT : Direction.RIGHT;

        SetPositions(currentDir);
        SetOption(currentDir);
        if (onChangeDirection != null) { onChangeDirection(currentDir); }
    }

    public static void SetOptionText(APEXSlideToggle slideToggle, string leftOption, string rightOption) {
        slideToggle.rightOption.text = rightOption;
        slideToggle.leftOption.text = leftOption;
    }

    public static void SetOptionBgColor(APEXSlideToggle slideToggle, Color leftOption, Color rightOption) {
        slideToggle.rightOption.bgColor = rightOption;
        slideToggle.leftOption.bgColor = leftOption;
    }

    public static void SetOptionTextColor(APEXSlideToggle slideToggle, Color? leftOption, Color? rightOption = null) {
        if (rightOption.HasValue) { slideToggle.rightOption.textColor = rightOption.Value; }
        if (leftOption.HasValue) { slideToggle.leftOption.textColor = leftOption.Value; }
    }
    public static void SetOptionHandleColor(APEXSlideToggle slideToggle, Color leftOption, Color rightOption) {
        slideToggle.rightOption.handleColor = rightOption;
        slideToggle.leftOption.handleColor = leftOption;
    }

    /// <summary>
    /// Unlike a drag, this doesn't compare with the current side, so it re-applies the layout and
    /// raises the event even when dir is unchanged.
    /// </summary>
    public static void SetDirection(APEXSlideToggle slideToggle, Direction dir, bool instant = false, bool invokeChangeDirectionDelegate = true) {

        slideToggle.currentDir = dir;
        slideToggle.SetPositions(dir, instant);
        slideToggle.SetOption(dir, instant);
        if (invokeChangeDirectionDelegate && slideToggle.onChangeDirection != null) { slideToggle.onChangeDirection(dir); }
    }

    public static bool GetBoolFromToggleState(APEXSlideToggle slideToggle) {
        return slideToggle.CurrentDirection == Direction.RIGHT;
    }

    /// <summary>
    /// Always animates and always raises onChangeDirection.
    /// </summary>
    public static void SetToggleStateFromBool(APEXSlideToggle slideToggle, bool state) {
        var direction = state ? Direction.RIGHT : Direction.LEFT;
        SetDirection(slideToggle, direction);
    }

    #endregion

    #endregion
}
