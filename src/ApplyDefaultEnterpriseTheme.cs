/*
 * Extension methods that apply UITheme values to UI text, buttons, toggles and input fields. The
 * text methods copy a TextEntry's size and font, with optional bold. The color methods fill Unity
 * ColorBlocks and assign them back, and the APEX overloads also build a second block for the icon,
 * border or text content and attach it through the component's static Attach method. Pressed and
 * selected share one focus color in most blocks.
 */
using UnityEngine;
using UnityEngine.UI;

public static class ApplyTextTheme {

    public static void ApplyH1(this Text text) {
        ApplyTextEntry(text, UITheme.text_h1);
    }

    public static void ApplyH2(this Text text) {
        ApplyTextEntry(text, UITheme.text_h2);
    }

    public static void ApplyH3(this Text text) {
        ApplyTextEntry(text, UITheme.text_h3);
    }

    public static void ApplyB1(this Text text) {
        ApplyTextEntry(text, UITheme.text_b1);
    }

    public static void ApplyB2(this Text text) {
        ApplyTextEntry(text, UITheme.text_b2);
    }

    public static void ApplyB3(this Text text) {
        ApplyTextEntry(text, UITheme.text_b3);
    }

    /// <summary>
    /// Bold is only ever added; passing false keeps whatever style the text already had, including
    /// bold from before.
    /// </summary>
    public static void ApplyArialH1(this Text text, bool isbold = false) {
        ApplyTextEntry(text, UITheme.text_arial_h1);
        if (isbold) { text.fontStyle = FontStyle.Bold; }
    }

    public static void ApplyArialH2(this Text text, bool isbold = false) {
        ApplyTextEntry(text, UITheme.text_arial_h2);
        if (isbold) { text.fontStyle = FontStyle.Bold; }
    }

    public static void ApplyArialH3(this Text text, bool isbold = false) {
        ApplyTextEntry(text, UITheme.text_arial_h3);
        if (isbold) { text.fontStyle = FontStyle.Bold; }
    }

    public static void ApplyArialH4(this Text text, bool isbold = false) {
        ApplyTextEntry(text, UITheme.text_arial_h4);
        if (isbold) { text.fontStyle = FontStyle.Bold; }
    }

    /// <summary>
    /// Sets size and font only; style and color stay as they are.
    /// </summary>
    public static void ApplyTextEntry(this Text text, TextEntry entry) {
        text.fontSize = entry.size;
        text.font = entry.font;
    }

    /// <summary>
    /// The TextMeshPro path sets only the size, not the font.
    /// </summary>
    public static void ApplyArialH2(this TMPro.TextMeshProUGUI text, bool isbold = false) {
        ApplyTexMeshProtEntry(text, UITheme.text_arial_h2);
        if (isbold) { text.fontStyle = TMPro.FontStyles.Bold; }
    }

    public static void ApplyTexMeshProtEntry(this TMPro.TextMeshProUGUI text, TextEntry entry) {
        text.fontSize = entry.size;
    }

    /// <summary>
    /// The style is reset to Normal first because ApplyH2 doesn't touch style.
    /// </summary>
    public static void ApplyFieldLabelTheme(this Text text) {
        text.fontStyle = FontStyle.Normal;
        text.ApplyH2();
    }

    /// <summary>
    /// Same effect as AssignTextColor below.
    /// </summary>
    public static void ApplyTextColor(this Text text) {
        text.color = UITheme.text_color.color;
    }
}



public static class ApplyButtonTheme {

    public static void ApplyDefaultToggleColor(this Toggle toggle) {
        // ColorBlock is a struct, so the copy is edited and then assigned back; without the final
        // assignment nothing changes.
        var colorblock = toggle.colors;
        colorblock.normalColor = UITheme.btn_bg_normal_color.color;
        colorblock.highlightedColor = UITheme.btn_bg_hover_color.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.btn_bg_focus_color.color;
        colorblock.disabledColor = UITheme.btn_bg_disabled_color.color;

        // With a white base color, the block's tint colors show unchanged.
        toggle.targetGraphic.color = Color.white;
        if (toggle.graphic != null) {
            toggle.graphic.color = UITheme.btn_bg_focus_color.color;
        }

        toggle.colors = colorblock;
    }

    /// <summary>
    /// Chosen over the Toggle overload when the static type is APEXToggle; it repeats the
    /// background setup and then adds the icon block.
    /// </summary>
    public static void ApplyDefaultToggleColor(this APEXToggle toggle) {
        var colorblock = toggle.colors;
        colorblock.normalColor = UITheme.btn_bg_normal_color.color;
        colorblock.highlightedColor = UITheme.btn_bg_hover_color.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.btn_bg_focus_color.color;
        colorblock.disabledColor = UITheme.btn_bg_disabled_color.color;

        toggle.targetGraphic.color = Color.white;
        if (toggle.graphic != null) {
            toggle.graphic.color = UITheme.btn_bg_focus_color.color;
        }

        toggle.colors = colorblock;

        // Starts from Unity's defaults so fields left unset, such as fade duration and color
        // multiplier, keep their standard values.
        var iconColorBlock = ColorBlock.defaultColorBlock;
        BindIconColorBlock(ref iconColorBlock);
        APEXToggle.AttachIconContent(toggle, iconColorBlock);
    }

    /// <summary>
    /// Highlighted uses the hover color; pressed and selected both use the focus color.
    /// </summary>
    public static void BindIconColorBlock(ref ColorBlock colorblock) {
        colorblock.normalColor = UITheme.icon_normal_color.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.icon_focus_color.color;
        colorblock.highlightedColor = UITheme.icon_hover_color.color;
        colorblock.disabledColor = UITheme.icon_disable_color.color;
    }

    public static void ApplyButtonColor(this Button btn) {

        var colorblock = btn.colors;
        colorblock.normalColor = UITheme.btn_bg_normal_color.color;
        colorblock.highlightedColor = UITheme.btn_bg_hover_color.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.btn_bg_focus_color.color;
        colorblock.disabledColor = UITheme.btn_bg_disabled_color.color;
        btn.targetGraphic.color = Color.white;

        btn.colors = colorblock;
    }

    public static void ApplyButtonColor(this APEXButton btn) {

        var colorblock = btn.colors;
        colorblock.normalColor = UITheme.btn_bg_normal_color.color;
        colorblock.highlightedColor = UITheme.btn_bg_hover_color.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.btn_bg_focus_color.color;
        colorblock.disabledColor = UITheme.btn_bg_disabled_color.color;
        btn.targetGraphic.color = Color.white;

        btn.colors = colorblock;

        var iconColorBlock = ColorBlock.defaultColorBlock;
        BindIconColorBlock(ref iconColorBlock);
        APEXButton.AttachIconContent(btn, iconColorBlock);
    }

    /// <summary>
    /// Unlike ApplyDefaultToggleColor, this leaves targetGraphic and graphic colors alone.
    /// </summary>
    public static void ApplyTabToggleColor(this Toggle toggle) {

        var colorblock = toggle.colors;
        colorblock.normalColor = UITheme.tab_bg.color;
        colorblock.highlightedColor = UITheme.tab_bg_hover.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.tab_bg_focus.color;
        colorblock.disabledColor = UITheme.tab_bg_disabled.color;

        toggle.colors = colorblock;
    }

    public static void ApplyTabToggleColor(this APEXToggle toggle) {

        // The cast picks the Toggle overload; without it the call would resolve to this method and
        // recurse.
        ApplyTabToggleColor((Toggle)toggle);
        var iconColorBlock = ColorBlock.defaultColorBlock;
        iconColorBlock.normalColor = UITheme.tab_icon.color;
        iconColorBlock.highlightedColor = UITheme.tab_icon_hover.color;
        iconColorBlock.pressedColor = iconColorBlock.selectedColor = UITheme.tab_icon_focus.color;
        iconColorBlock.disabledColor = UITheme.tab_icon_disabled.color;
        APEXToggle.AttachIconContent(toggle, iconColorBlock);
    }

    /// <summary>
    /// Sets background, selection highlight, border and text blocks in that order, then forces
    /// Normal so the new colors show right away instead of at the next state change.
    /// </summary>
    public static void ApplyInputFieldColor(this EInputField inputField) {

        var colorblock = inputField.colors;
        colorblock.normalColor = UITheme.field_bg.color;
        colorblock.highlightedColor = UITheme.field_bg_hover.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.field_bg_focus.color;
        colorblock.disabledColor = UITheme.field_bg_disabled.color;

        inputField.colors = colorblock;
        inputField.selectionColor = UITheme.field_text_bg_focus.color;

        var borderColorBlock = ColorBlock.defaultColorBlock;
        BindBorderColorBlock(ref borderColorBlock);
        EInputField.AttachBorderContent(inputField, borderColorBlock);
        var textFieldColorBlock = ColorBlock.defaultColorBlock;
        BindTextFieldColorBlock(ref textFieldColorBlock);
        EInputField.AttachTextContent(inputField, textFieldColorBlock);
        inputField.ForceStateUpdate(APEXSelectState.Normal);
    }

    public static void BindBorderColorBlock( ref ColorBlock colorblock) {
        colorblock.normalColor = UITheme.field_outline.color;
        colorblock.pressedColor = colorblock.selectedColor = UITheme.field_outline_focus.color;
        colorblock.highlightedColor = UITheme.field_outline_hover.color;
        colorblock.disabledColor = UITheme.field_outline_disabled.color;
    }

    /// <summary>
    /// Unlike the other blocks, pressed uses the hover color while highlighted and selected share
    /// the focus color.
    /// </summary>
    public static void BindTextFieldColorBlock( ref ColorBlock colorblock) {
        colorblock.normalColor = UITheme.field_text.color;
        colorblock.pressedColor = UITheme.field_text_hover.color;
        colorblock.highlightedColor = colorblock.selectedColor = UITheme.field_text_focus.color;
        colorblock.disabledColor = UITheme.field_text_disabled.color;
    }

    /// <summary>
    /// Same effect as ApplyTextColor above.
    /// </summary>
    public static void AssignTextColor(this Text text) {
        text.color = UITheme.text_color.color;
    }

    /// <summary>
    /// Leaves selectedColor unchanged.
    /// </summary>
    static void AssignColorBlock(ref ColorBlock colorBlock, ColorEntry normal, ColorEntry pressed, ColorEntry highlighted, ColorEntry disabled) {
        colorBlock.normalColor = normal.color;
        colorBlock.pressedColor = pressed.color;
        colorBlock.highlightedColor = highlighted.color;
        colorBlock.disabledColor = disabled.color;
    }
}
