/*
 * Extends InputField with events that carry the current text when selection changes. It also keeps
 * per-state colours for a border graphic and for the text component. SelectableHelper applies
 * those colours each time the base selectable changes state.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// An InputField that raises onSelect / onDeselect with its text, and colours its border and text by
/// state (like APEXButton does its icon and text).
/// </summary>
public class EInputField : InputField
{
    [System.Serializable]
    public class SelectionEvent : UnityEvent<string> { }

    public SelectionEvent onSelect = new SelectionEvent();
    public SelectionEvent onDeselect = new SelectionEvent();

    public Graphic borderContent;
    public ColorBlock borderColorBlk = ColorBlock.defaultColorBlock;
    public ColorBlock textColorBlk = ColorBlock.defaultColorBlock;

    /// <summary>
    /// A null colour block keeps the current block and a null border keeps the current border, so
    /// either one can be set alone.
    /// </summary>
    public static void AttachBorderContent(EInputField inputField, ColorBlock? colorblock, Graphic border = null)
    {
        inputField.borderColorBlk = colorblock.HasValue ? colorblock.Value : inputField.borderColorBlk;
        inputField.borderContent = border != null ? border : inputField.borderContent;
    }

    public static void AttachTextContent(EInputField inputField, ColorBlock? colorblock, Text text = null)
    {
        inputField.textColorBlk = colorblock.HasValue ? colorblock.Value : inputField.textColorBlk;
        // The text component is replaced only when one is given, so passing only a block recolours
        // the existing text.
        if (text != null)
        {
            inputField.textComponent = text;
        }
    }

    /// <summary>
    /// Casts the APEX state to SelectionState by value, so the first five states map one to one;
    /// instant is false, so the colours fade.
    /// </summary>
    public void ForceStateUpdate(APEXSelectState state)
    {
        DoStateTransition((SelectionState)state, false);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        // The base runs first so the field's own selection handling is done before listeners get
        // the text.
        base.OnSelect(eventData);
        onSelect.Invoke(text);
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        onDeselect.Invoke(text);
    }

    protected override void DoStateTransition(SelectionState state, bool instant)
    {
        // The base tints the target graphic; the border and the text are then coloured from their
        // own blocks, each with its own fade time.
        base.DoStateTransition(state, instant);

        APEXSelectState apexState = (APEXSelectState)state;
        Color? borderColor = SelectableHelper.GetColorFromState(apexState, borderColorBlk);
        Color? textColor = SelectableHelper.GetColorFromState(apexState, textColorBlk);
        SelectableHelper.ApplyGraphicColor(borderColor, borderContent, borderColorBlk.fadeDuration);
        SelectableHelper.ApplyGraphicColor(textColor, textComponent, textColorBlk.fadeDuration);
    }
}
