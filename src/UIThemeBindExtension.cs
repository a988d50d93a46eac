/*
 * Reads colors from the default UI theme's color tree and applies them to Unity UI controls,
 * graphics and materials, using static extension methods. Each Get_ method looks up one ColorNode
 * under Theme.rootColorNode by a slash-separated path and returns its color. Each Bind_Get_
 * partner writes that color onto a Graphic. The selectable binders copy a control's ColorBlock,
 * overwrite its state colors, and assign the block back. The APEX overloads first style the base
 * Button or Toggle, then build separate icon and text ColorBlocks for AttachIconContent and
 * AttachTextContent. Colors are copied at call time, so a theme change reaches a control only when
 * it is bound again.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UIThemeBindExtension
{
    /// <summary>
    /// Evaluated on every access, so each lookup uses whatever DefaultUITheme returns at that
    /// moment.
    /// </summary>
    static ThemeReference Theme => UITheme.DefaultUITheme;
    
    /// <summary>
    /// Runs the themed APEX binding first, so the icon and text content keep their theme colors,
    /// then replaces the button's own block with a red-tinted one.
    /// </summary>
    public static void BindSelectableWarning(this APEXButton btn)
    {
        btn.BindSelectableColor();

        // Starting from defaultColorBlock rather than btn.colors resets disabledColor,
        // colorMultiplier and fadeDuration to Unity's defaults. Lerp(red, gray, 0.35) gives about
        // (0.825, 0.175, 0.175) and Lerp(red, black, 0.35) gives (0.65, 0, 0), both at alpha 1.
        var color = ColorBlock.defaultColorBlock;
        color.normalColor = Color.Lerp(Color.red, Color.gray, 0.35f);
        color.pressedColor = Color.Lerp(Color.red, Color.black, 0.35f);
        color.highlightedColor = Color.Lerp(Color.red, Color.black, 0.35f);
        color.selectedColor = Color.Lerp(Color.red, Color.black, 0.35f);
        // The color tint transition multiplies the target graphic's color by the block color, so
        // white lets the block colors show unchanged; targetGraphic must be assigned or this line
        // throws.
        btn.targetGraphic.color = Color.white;
        btn.colors = color;
    }

    /// <summary>
    /// The cast sends the call to the Button overload below; without it, overload resolution picks
    /// this APEXButton method again and recurses.
    /// </summary>
    public static void BindSelectableUsingIconColor(this APEXButton btn)
    {
        ((Button)btn).BindSelectableUsingIconColor();

        // Each content gets its own fresh block from defaultColorBlock, so only the five state
        // colors come from the theme.
        var iconColor = ColorBlock.defaultColorBlock;
        BindIconColorBlock(ref iconColor);
        APEXButton.AttachIconContent(btn, iconColor, null);

        var textColor = ColorBlock.defaultColorBlock;
        BindTextColorBlock(ref textColor);
        APEXButton.AttachTextContent(btn, textColor, null);
    }

    /// <summary>
    /// Starts from btn.colors to keep the existing multiplier and fade duration. Pressed,
    /// highlighted and selected all share icon-focus, so those three states look the same.
    /// </summary>
    public static void BindSelectableUsingIconColor(this Button btn)
    {
        var color = btn.colors;
        color.disabledColor = Get_SELECTION_IconDisable();
        color.normalColor = Get_SELECTION_IconNormal();
        color.pressedColor = Get_SELECTION_IconFocus();
        color.highlightedColor = Get_SELECTION_IconFocus();
        color.selectedColor = Get_SELECTION_IconFocus();
        btn.targetGraphic.color = Color.white;
        btn.colors = color;
    }

    /// <summary>
    /// Uses the same cast-to-Button step as above: the button tint comes from the SELECTION
    /// background entries, the icon block from BindIconColorBlock and the text block from
    /// BindTextColorBlock.
    /// </summary>
    public static void BindSelectableColor(this APEXButton btn)
    {
        ((Button)btn).BindSelectableColor();

        var iconColor = ColorBlock.defaultColorBlock;
        BindIconColorBlock(ref iconColor);
        APEXButton.AttachIconContent(btn, iconColor, null);

        var textColor = ColorBlock.defaultColorBlock;
        BindTextColorBlock(ref textColor);
        APEXButton.AttachTextContent(btn, textColor, null);
    }

    /// <summary>
    /// Reverse form: the button rests on text-normal while the icon and text content rest on
    /// bg-normal. The resting roles swap; focus and disabled states match the non-reverse binding.
    /// </summary>
    public static void BindReverseSelectableColor(this APEXButton btn)
    {
        ((Button)btn).BindReverseSelectableColor();

        var iconColor = ColorBlock.defaultColorBlock;
        BindReverseIconColorBlock(ref iconColor);
        APEXButton.AttachIconContent(btn, iconColor, null);

        var textColor = ColorBlock.defaultColorBlock;
        BindReverseTextColorBlock(ref textColor);
        APEXButton.AttachTextContent(btn, textColor, null);
    }

    /// <summary>
    /// Differs from BindSelectableColor(Button) only in normalColor, which takes text-normal
    /// instead of bg-normal.
    /// </summary>
    public static void BindReverseSelectableColor(this Button btn)
    {
        var color = btn.colors;
        color.disabledColor = Get_SELECTION_BackgroundDisable();
        color.normalColor = Get_SELECTION_TextNormal();
        color.pressedColor = Get_SELECTION_BackgroundFocus();
        color.highlightedColor = Get_SELECTION_BackgroundFocus();
        color.selectedColor = Get_SELECTION_BackgroundFocus();
        btn.targetGraphic.color = Color.white;
        btn.colors = color;
    }

    /// <summary>
    /// ColorBlock is a struct and colors returns a copy, so the edited block only takes effect when
    /// it is assigned back on the last line.
    /// </summary>
    public static void BindSelectableColor(this Button btn)
    {
        var color = btn.colors;
        color.disabledColor = Get_SELECTION_BackgroundDisable();
        color.normalColor = Get_SELECTION_BackgroundNormal();
        color.pressedColor = Get_SELECTION_BackgroundFocus();
        color.highlightedColor = Get_SELECTION_BackgroundFocus();
        color.selectedColor = Get_SELECTION_BackgroundFocus();
        btn.targetGraphic.color = Color.white;
        btn.colors = color;
    }

    /// <summary>
    /// Unlike the other binders, this reads UITheme's static color fields instead of rootColorNode
    /// paths. It sets normal to white and does not touch targetGraphic, so the slider graphic's own
    /// color still multiplies in.
    /// </summary>
    public static void BindSelectableColor(this Slider slider)
    {
        var color = slider.colors;
        color.disabledColor = UITheme.inactive_color.color;
        color.normalColor = Color.white;
        color.pressedColor = UITheme.active_color_focus.color;
        color.highlightedColor = UITheme.active_color_hover.color;
        color.selectedColor = UITheme.active_color_focus.color;
        slider.colors = color;
    }

    /// <summary>
    /// Mirrors the APEXButton binding, with the cast reaching the Toggle overload instead of
    /// recursing.
    /// </summary>
    public static void BindSelectableColor(this APEXToggle toggle)
    {
        ((Toggle)toggle).BindSelectableColor();

        var iconColor = ColorBlock.defaultColorBlock;
        BindIconColorBlock(ref iconColor);
        APEXToggle.AttachIconContent(toggle, iconColor, null);

        var textColor = ColorBlock.defaultColorBlock;
        BindTextColorBlock(ref textColor);
        APEXToggle.AttachTextContent(toggle, textColor, null);
    }

    /// <summary>
    /// Uses the same background scheme as the Button overload. The toggle's checkmark graphic, if
    /// any, is also painted bg-focus.
    /// </summary>
    public static void BindSelectableColor(this Toggle toggle)
    {
        var color = toggle.colors;
        color.disabledColor = Get_SELECTION_BackgroundDisable();
        color.normalColor = Get_SELECTION_BackgroundNormal();
        color.pressedColor = Get_SELECTION_BackgroundFocus();
        color.highlightedColor = Get_SELECTION_BackgroundFocus();
        color.selectedColor = Get_SELECTION_BackgroundFocus();
        toggle.targetGraphic.color = Color.white;
        // A Toggle may have no graphic, so this step is skipped in that case instead of throwing.
        if (toggle.graphic != null) toggle.graphic.color = Get_SELECTION_BackgroundFocus();
        toggle.colors = color;
    }

    /// <summary>
    /// Declared as a ref extension, so block.BindOutlineColorBlock() edits the caller's variable in
    /// place; it needs a variable, not the value returned by a colors property. The other block
    /// helpers take an explicit ref argument instead.
    /// </summary>
    public static void BindOutlineColorBlock(this ref ColorBlock colorblock)
    {
        colorblock.disabledColor = Get_SELECTION_OutlineDisable();
        colorblock.pressedColor = Get_SELECTION_OutlineFocus();
        colorblock.highlightedColor = Get_SELECTION_OutlineFocus();
        colorblock.selectedColor = Get_SELECTION_OutlineFocus();
        colorblock.normalColor = Get_SELECTION_OutlineNormal();
    }

    /// <summary>
    /// Only the five state colors are written; colorMultiplier and fadeDuration stay as the caller
    /// set them, which here is defaultColorBlock's values.
    /// </summary>
    public static void BindTextColorBlock(ref ColorBlock colorblock)
    {
        colorblock.disabledColor = Get_SELECTION_TextDisable();
        colorblock.pressedColor = Get_SELECTION_TextFocus();
        colorblock.highlightedColor = Get_SELECTION_TextFocus();
        colorblock.selectedColor = Get_SELECTION_TextFocus();
        colorblock.normalColor = Get_SELECTION_TextNormal();
    }

    /// <summary>
    /// Identical to BindTextColorBlock except that the resting color is bg-normal.
    /// </summary>
    public static void BindReverseTextColorBlock(ref ColorBlock colorblock)
    {
        colorblock.disabledColor = Get_SELECTION_TextDisable();
        colorblock.pressedColor = Get_SELECTION_TextFocus();
        colorblock.highlightedColor = Get_SELECTION_TextFocus();
        colorblock.selectedColor = Get_SELECTION_TextFocus();
        colorblock.normalColor = Get_SELECTION_BackgroundNormal();
    }

    /// <summary>
    /// Shared by the APEX icon content bindings. The focus states all map to icon-focus.
    /// </summary>
    public static void BindIconColorBlock(ref ColorBlock colorblock)
    {
        colorblock.disabledColor = Get_SELECTION_IconDisable();
        colorblock.pressedColor = Get_SELECTION_IconFocus();
        colorblock.highlightedColor = Get_SELECTION_IconFocus();
        colorblock.selectedColor = Get_SELECTION_IconFocus();
        colorblock.normalColor = Get_SELECTION_IconNormal();
    }

    /// <summary>
    /// Identical to BindIconColorBlock except that the resting color is bg-normal, matching the
    /// reverse button scheme.
    /// </summary>
    public static void BindReverseIconColorBlock(ref ColorBlock colorblock)
    {
        colorblock.disabledColor = Get_SELECTION_IconDisable();
        colorblock.pressedColor = Get_SELECTION_IconFocus();
        colorblock.highlightedColor = Get_SELECTION_IconFocus();
        colorblock.selectedColor = Get_SELECTION_IconFocus();
        colorblock.normalColor = Get_SELECTION_BackgroundNormal();
    }

    /// <summary>
    /// Picks a built-in sprite from whether the theme resources carry "logo" and "small-logo"
    /// children. With "logo" present, only the collapsed case without "small-logo" gets logo_small;
    /// every other case leaves the sprite untouched. Without "logo", collapsed gets logo_small and
    /// expanded gets logo.
    /// </summary>
    public static void BindToolbarLogo(this Image img, bool collapse = false)
    {
        const string logokey = "logo";
        const string smlogokey = "small-logo";

        Sprite logo = null;

        // A null resources node counts as having neither child, so the built-in sprite branch
        // runs. For example, with collapse false the image gets UITheme.Icons.logo.sprite.
        var hasLogo = Theme.resources != null && Theme.resources.HasChild<DataNode>(logokey);
        var hasSmallLogo = Theme.resources != null && Theme.resources.HasChild<DataNode>(smlogokey);

        if (hasLogo)
        {
            if (collapse)
            {
                if (hasSmallLogo) logo = null;
                else logo = UITheme.Icons.logo_small.sprite;
            }
            else logo = null;
        }
        else
        {
            if (collapse) logo = UITheme.Icons.logo_small.sprite;
            else logo = UITheme.Icons.logo.sprite;
        }

        // A null choice means keep whatever sprite the Image already has.
        if (logo != null)
            img.sprite = logo;
    }

    /// <summary>
    /// Writes onto the Material passed in, so every renderer sharing that material instance changes
    /// too.
    /// </summary>
    public static void BindMaterialSelectionBackgroundNormal(this Material material)
    {
        material.color = Get_SELECTION_BackgroundNormal();
    }
    
    public static void BindMaterialColorSelectionIconNormal(this Material material)
    {
        material.color = Get_SELECTION_IconNormal();
    }

    /// <summary>
    /// Navigation is a struct, so it is copied, edited and assigned back. Mode None stops keyboard
    /// and gamepad navigation from moving into or out of this control.
    /// </summary>
    public static void RemoveNavigationMode(this Selectable selectable)
    {
        var navigation = selectable.navigation;
        navigation.mode = Navigation.Mode.None;
        selectable.navigation = navigation;
    }

    /// <summary>
    /// Returns only the chosen sprite's name through the out parameter: multiplayer_joined when
    /// joined is true, otherwise multiplayer_left.
    /// </summary>
    public static void BindMultiplayerStatusIcon(out string icon, bool joined)
    {
        var entry = (joined) ?
            UITheme.Icons.multiplayer_joined :
            UITheme.Icons.multiplayer_left;

        icon = entry.sprite.name;
    }

    /// <summary>
    /// Every Get_ method below has this form: a fixed "SECTION/key/color" path under rootColorNode,
    /// looked up again on each call with nothing cached here. A misspelt path string is not caught
    /// at compile time.
    /// </summary>
    public static Color Get_SELECTION_BackgroundNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/bg-normal/color").color;
    }

    /// <summary>
    /// Each Bind_Get_ method is a one-shot assignment to the Graphic. Later theme changes need
    /// another call.
    /// </summary>
    public static void Bind_Get_SELECTION_BackgroundNormal(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_BackgroundNormal();
    }

    /// <summary>
    /// Read three times per selectable binding, once each for pressed, highlighted and selected, so
    /// each binding makes three separate lookups.
    /// </summary>
    public static Color Get_SELECTION_BackgroundFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/bg-focus/color").color;
    }

    public static void Bind_Get_SELECTION_BackgroundFocus(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_BackgroundFocus();
    }

    /// <summary>
    /// Supplies disabledColor for the background and reverse schemes of buttons and toggles.
    /// </summary>
    public static Color Get_SELECTION_BackgroundDisable()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/bg-disable/color").color;
    }

    public static void Bind_Get_SELECTION_BackgroundDisable(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_BackgroundDisable();
    }

    /// <summary>
    /// The outline getters are read by BindOutlineColorBlock, which needs all three outline entries
    /// present in the theme.
    /// </summary>
    public static Color Get_SELECTION_OutlineFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/outline-focus/color").color;
    }

    public static void Bind_Get_SELECTION_OutlineFocus(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_OutlineFocus();
    }

    public static Color Get_SELECTION_OutlineDisable()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/outline-disable/color").color;
    }

    public static void Bind_Get_SELECTION_OutlineDisable(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_OutlineDisable();
    }

    public static Color Get_SELECTION_OutlineNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/outline-normal/color").color;
    }

    public static void Bind_Get_SELECTION_OutlineNormal(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_OutlineNormal();
    }

    /// <summary>
    /// The text getters feed BindTextColorBlock and BindReverseTextColorBlock, and text-normal also
    /// feeds the reverse button scheme.
    /// </summary>
    public static Color Get_SELECTION_TextFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/text-focus/color").color;
    }

    public static void Bind_Get_SELECTION_TextFocus(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_TextFocus();
    }

    public static Color Get_SELECTION_TextDisable()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/text-disable/color").color;
    }

    public static void Bind_Get_SELECTION_TextDisable(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_TextDisable();
    }

    public static Color Get_SELECTION_TextNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/text-normal/color").color;
    }

    public static void Bind_Get_SELECTION_TextNormal(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_TextNormal();
    }

    /// <summary>
    /// The icon getters feed both icon block helpers and the Button icon variant.
    /// </summary>
    public static Color Get_SELECTION_IconFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/icon-focus/color").color;
    }

    public static void Bind_Get_SELECTION_IconFocus(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_IconFocus();
    }

    public static Color Get_SELECTION_IconDisable()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/icon-disable/color").color;
    }

    public static void Bind_Get_SELECTION_IconDisable(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_IconDisable();
    }

    public static Color Get_SELECTION_IconNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECTION/icon-normal/color").color;
    }

    public static void Bind_Get_SELECTION_IconNormal(this Graphic graphic)
    {
        graphic.color = Get_SELECTION_IconNormal();
    }

    /// <summary>
    /// The TOOLBAR entries use a "dd-" prefix in their paths for the names that say Dropdown.
    /// </summary>
    public static Color Get_TOOLBAR_DropdownTextNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-text-normal/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownTextNormal(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownTextNormal();
    }

    public static Color Get_TOOLBAR_DropdownTextFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-text-focus/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownTextFocus(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownTextFocus();
    }

    public static Color Get_TOOLBAR_DropdownIconNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-icon-normal/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownIconNormal(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownIconNormal();
    }

    public static Color Get_TOOLBAR_DropdownIconFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-icon-focus/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownIconFocus(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownIconFocus();
    }

    /// <summary>
    /// The method names say BG while the paths say bg, for example TOOLBAR/bg-normal.
    /// </summary>
    public static Color Get_TOOLBAR_BGNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/bg-normal/color").color;
    }

    public static void Bind_Get_TOOLBAR_BGNormal(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_BGNormal();
    }

    public static Color Get_TOOLBAR_BGFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/bg-focus/color").color;
    }

    public static void Bind_Get_TOOLBAR_BGFocus(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_BGFocus();
    }

    public static Color Get_TOOLBAR_DropdownArrowNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-arrow-normal/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownArrowNormal(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownArrowNormal();
    }

    public static Color Get_TOOLBAR_DropdownArrowFocus()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("TOOLBAR/dd-arrow-focus/color").color;
    }

    public static void Bind_Get_TOOLBAR_DropdownArrowFocus(this Graphic graphic)
    {
        graphic.color = Get_TOOLBAR_DropdownArrowFocus();
    }

    /// <summary>
    /// The MAIN entries are read from keys "bg" and "misc", not the longer method names.
    /// </summary>
    public static Color Get_MAIN_Background()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("MAIN/bg/color").color;
    }

    public static void Bind_Get_MAIN_Background(this Graphic graphic)
    {
        graphic.color = Get_MAIN_Background();
    }

    public static Color Get_MAIN_Miscellaneous()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("MAIN/misc/color").color;
    }

    public static void Bind_Get_MAIN_Miscellaneous(this Graphic graphic)
    {
        graphic.color = Get_MAIN_Miscellaneous();
    }

    /// <summary>
    /// A single minimap entry, read with the same path-lookup pattern as the others.
    /// </summary>
    public static Color Get_MINIMAP_CurrentLocation()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("MINIMAP/current-location/color").color;
    }

    public static void Bind_Get_MINIMAP_CurrentLocation(this Graphic graphic)
    {
        graphic.color = Get_MINIMAP_CurrentLocation();
    }

    /// <summary>
    /// The names and keys differ here: PageControls reads page-circle-normal-bg, and the Selected
    /// forms read page-circle-select-*. Match on the path string when adding a theme entry.
    /// </summary>
    public static Color Get_ROOM_PHOTO_PageControls()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("ROOM_PHOTO/page-circle-normal-bg/color").color;
    }

    public static void Bind_Get_ROOM_PHOTO_PageControls(this Graphic graphic)
    {
        graphic.color = Get_ROOM_PHOTO_PageControls();
    }

    public static Color Get_ROOM_PHOTO_PageControlsOutline()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("ROOM_PHOTO/page-circle-normal-outline/color").color;
    }

    public static void Bind_Get_ROOM_PHOTO_PageControlsOutline(this Graphic graphic)
    {
        graphic.color = Get_ROOM_PHOTO_PageControlsOutline();
    }

    public static Color Get_ROOM_PHOTO_PageControlsSelected()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("ROOM_PHOTO/page-circle-select-bg/color").color;
    }

    public static void Bind_Get_ROOM_PHOTO_PageControlsSelected(this Graphic graphic)
    {
        graphic.color = Get_ROOM_PHOTO_PageControlsSelected();
    }

    public static Color Get_ROOM_PHOTO_PageControlsSelectedOutline()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("ROOM_PHOTO/page-circle-select-outline/color").color;
    }

    public static void Bind_Get_ROOM_PHOTO_PageControlsSelectedOutline(this Graphic graphic)
    {
        graphic.color = Get_ROOM_PHOTO_PageControlsSelectedOutline();
    }

    /// <summary>
    /// The PLACE_OBJECT keys are category-arrow, category-normal, main-category-select and
    /// sub-category-select.
    /// </summary>
    public static Color Get_PLACE_OBJECT_DropdownCategoryArrow()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("PLACE_OBJECT/category-arrow/color").color;
    }

    public static void Bind_Get_PLACE_OBJECT_DropdownCategoryArrow(this Graphic graphic)
    {
        graphic.color = Get_PLACE_OBJECT_DropdownCategoryArrow();
    }

    public static Color Get_PLACE_OBJECT_CategoryNormal()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("PLACE_OBJECT/category-normal/color").color;
    }

    public static void Bind_Get_PLACE_OBJECT_CategoryNormal(this Graphic graphic)
    {
        graphic.color = Get_PLACE_OBJECT_CategoryNormal();
    }

    public static Color Get_PLACE_OBJECT_MainCategoriesSelected()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("PLACE_OBJECT/main-category-select/color").color;
    }

    public static void Bind_Get_PLACE_OBJECT_MainCategoriesSelected(this Graphic graphic)
    {
        graphic.color = Get_PLACE_OBJECT_MainCategoriesSelected();
    }

    public static Color Get_PLACE_OBJECT_SubCategoriesSelected()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("PLACE_OBJECT/sub-category-select/color").color;
    }

    public static void Bind_Get_PLACE_OBJECT_SubCategoriesSelected(this Graphic graphic)
    {
        graphic.color = Get_PLACE_OBJECT_SubCategoriesSelected();
    }

    /// <summary>
    /// One color serves both the scrollbar arrows and the bar.
    /// </summary>
    public static Color Get_SCROLLBAR_ArrowsandBar()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SCROLLBAR/arrow-bar/color").color;
    }

    public static void Bind_Get_SCROLLBAR_ArrowsandBar(this Graphic graphic)
    {
        graphic.color = Get_SCROLLBAR_ArrowsandBar();
    }

    /// <summary>
    /// Reads SELECT_OBJECT/header-font. It is meant for any Graphic, such as a header text
    /// component.
    /// </summary>
    public static Color Get_SELECT_OBJECT_HeaderFont()
    {
        return Theme.rootColorNode.FindChild<ColorNode>("SELECT_OBJECT/header-font/color").color;
    }

    public static void Bind_Get_SELECT_OBJECT_HeaderFont(this Graphic graphic)
    {
        graphic.color = Get_SELECT_OBJECT_HeaderFont();
    }
}
