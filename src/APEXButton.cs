/*
 * Extends the Unity Button so that each selection-state change also tints several child graphics.
 * These are the icon, the legacy text, the TextMeshPro text, a sub graphic and a sub text, each
 * using its own ColorBlock. After tinting, it reports the new state to subscribers. The static
 * helpers put outlines and other graphics on that same event, so they follow the button's state
 * without subclassing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;

public class APEXButton : Button
{
    public Graphic iconContent;
    public Text textContent;
    public TextMeshProUGUI tmpTextContent;
    public Graphic subContent;
    public Text subTextContent;
    public ColorBlock iconColorBlk = ColorBlock.defaultColorBlock;
    public ColorBlock textColorBlk = ColorBlock.defaultColorBlock;
    public ColorBlock subColorBlk = ColorBlock.defaultColorBlock;

    /// <summary>
    /// Last state applied by DoStateTransition; it stays unchanged when a transition is skipped.
    /// </summary>
    APEXSelectState _currentState;

    public APEXSelectState currentState
    {
        get
        {
            return _currentState;
        }
    }

    private event Action<APEXSelectState> onChangeStateEvent;

    public static APEXButton CreateInstance(Transform parent, string text = null, Sprite icon = null)
    {
        // Each call loads the "UI/APEX Button" prefab and instantiates a new copy from it.
        APEXButton inst = Instantiate(Resources.Load<GameObject>("UI/APEX Button")).GetComponent<APEXButton>();
        // Passing false keeps the prefab's local layout instead of preserving its world position
        // under the new parent.
        if (parent != null) inst.transform.SetParent(parent, false);
        inst.BindSelectableColor();
        if (text != null) inst.textContent.text = text;
        // The icon sprite is set only when iconContent is an Image; other Graphic types ignore the
        // icon argument.
        if (icon != null)
        {
            Image image = inst.iconContent as Image;
            if (image != null)
            {
                image.sprite = icon;
            }
        }
        return inst;
    }

    public static void ListenButtonStateForGraphics(APEXButton apexButton, ColorBlock colorBlock, Graphic graphic)
    {
        // Each call adds one more subscriber, so calling twice for the same graphic fades it twice
        // per state change.
        apexButton.AddListener((APEXSelectState state) =>
        {

            Color? color = SelectableHelper.GetColorFromState(state, colorBlock);

            // States for which GetColorFromState returns null leave the graphic's current color
            // untouched.
            if (color.HasValue)
            {
                graphic.CrossFadeColor(color.Value, colorBlock.fadeDuration, true, true);
            }
        }
        );
    }

    public static void ListenButtonStateForOutline(APEXButton apexButton, ColorBlock colorBlock, NicerOutline outline)
    {
        apexButton.AddListener((APEXSelectState state) =>
        {

            Color? color = SelectableHelper.GetColorFromState(state, colorBlock);

            if (color.HasValue)
            {
                // The outline colour is set at once, with no fade, unlike the cross-faded
                // graphics.
                outline.effectColor = color.Value;
            }
        }
        );
    }

    public static void AttachIconContent(APEXButton button,ColorBlock? colorblock, Graphic icon = null)
    {
        // A null colorblock or null icon keeps the existing value, so either one can be replaced
        // on its own.
        button.iconColorBlk = colorblock.HasValue ? colorblock.Value : button.iconColorBlk;
        button.iconContent = icon != null ? icon : button.iconContent;
    }

    public static void AttachTextContent(APEXButton button, ColorBlock? colorblock, Text text = null)
    {
        button.textColorBlk = colorblock.HasValue ? colorblock.Value : button.textColorBlk;
        button.textContent = text != null ? text : button.textContent;
    }

    public static void AttachSubContent(APEXButton button, ColorBlock? colorblock, Graphic icon = null)
    {
        button.subColorBlk = colorblock.HasValue ? colorblock.Value : button.subColorBlk;
        button.subContent = icon != null ? icon : button.subContent;
    }

    public void AddListener(Action<APEXSelectState> state)
    {
        onChangeStateEvent += state;
    }

    public void ClearListener()
    {
        // Drops every subscriber, including those added by the ListenButtonState helpers.
        onChangeStateEvent = null;
    }

    public void ForceStateUpdate(APEXSelectState state)
    {
        // Relies on APEXSelectState and SelectionState sharing numeric values, the same assumption
        // SelectionStateToAPEXState makes in reverse.
        DoStateTransition((SelectionState)state, false);
    }

    static APEXSelectState SelectionStateToAPEXState(Selectable.SelectionState state)
    {
        return (APEXSelectState)state;
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // Inactive buttons skip everything, so neither the colours, _currentState nor subscribers
        // are updated.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        DragAndDropUI dr = gameObject.GetComponent<DragAndDropUI>();
        // While a DragAndDropUI on the same object reports itself selected, a return to Normal is
        // ignored, so the dragged button keeps its non-normal look.
        if (dr != null && dr.isSeleceted && state == SelectionState.Normal)
        {
            return;
        }

        base.DoStateTransition(state, instant);
        APEXSelectState apexState = SelectionStateToAPEXState(state);
        _currentState = apexState;

        Color? iconTransitionColor = SelectableHelper.GetColorFromState(
            apexState,
            iconColorBlk);
        Color? textTransitionColor = SelectableHelper.GetColorFromState(
            apexState,
            textColorBlk);
        Color? subTransitionColor = SelectableHelper.GetColorFromState(
            apexState,
            subColorBlk);

        SelectableHelper.ApplyGraphicColor(
            iconTransitionColor,
            iconContent,
            iconColorBlk.fadeDuration);

         SelectableHelper.ApplyGraphicColor(
            textTransitionColor,
            textContent,
            iconColorBlk.fadeDuration);

        SelectableHelper.ApplyGraphicColor(
            textTransitionColor,
            tmpTextContent,
            textColorBlk.fadeDuration);

        if (subContent != null)
        {
            SelectableHelper.ApplyGraphicColor(
            subTransitionColor,
            subContent,
            iconColorBlk.fadeDuration);
        }

        if (subTextContent != null)
        {
            SelectableHelper.ApplyGraphicColor(
            textTransitionColor,
            subTextContent,
            iconColorBlk.fadeDuration);
        }
        // Subscribers run only after all child graphics have received their colours.
        if (onChangeStateEvent != null)
        {
            onChangeStateEvent(SelectionStateToAPEXState(state));
        }

    }

    public void SetIconColor(Color32 targetColor)
    {
        UIHelper.FindObject<Image>(transform, "ImgIcon").color = targetColor;
    }
}
