/*
 * Holds a UI theme as fourteen group objects of typed entries (ColorEntry, TextEntry,
 * FontSizeEntry, FloatEntry, IntEntry, BoolEntry and IconEntry values) and flattens them on
 * request into one dictionary keyed by string. The nested group classes only declare public entry
 * fields. LoadAll reads every group and pairs each entry with a fixed key, so the key a caller
 * looks up is written in LoadAll and is not taken from the field name. All groups must be set
 * before LoadAll runs, because it reads them without null checks. Each call builds a new
 * dictionary, and the model keeps no other state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When Unity serializes this model, the Serializable mark and the public fields let its serializer
/// read and write them. The same attribute sits on every nested group class. Unity only serializes
/// a field of a custom class type when that class is marked, so removing the attribute from a group
/// would leave that group's field unfilled.
/// </summary>
[Serializable]
public class UIThemeModel
{
    /// <summary>
    /// LoadAll dereferences this field and each of the other thirteen group fields with no null
    /// check, so a model with a missing group throws NullReferenceException there instead of
    /// returning a partial dictionary. Under Unity serialization, data is matched to these fields
    /// by name. Renaming a field therefore changes what data it receives, while its dictionary
    /// keys, which are string literals in LoadAll, stay the same.
    /// </summary>
    public BUTTON_AND_ICONS button_and_icons;
    public TEXT text;
    public TOOLBAR toolbar;
    public SCENE_COLORS scene_colors;
    public MODALS modals;
    public SUB_NAVIGATION sub_navigation;
    public FIELDS fields;
    public TABS_PANEL tabs_panel;
    public SLIDER_BARS_AND_OTHER_ELEMENTS slider_bars_and_other_elements;
    public WIDGETS widgets;
    public DEFAULT_SETTINGS_VALUE default_settings_value;
    public HIDE_UNHIDE_BUTTONS hide_unhide_buttons;
    public ARIAL_TEXT arial_text;
    /// <summary>
    /// LoadAll reads this group last. If it is null, the exception comes only after every other
    /// group has been read, and still no dictionary is returned.
    /// </summary>
    public DEFAULT_ICONS default_icons;

    /// <summary>
    /// Builds the lookup table by reading one entry from one group for each key. Every value must
    /// convert implicitly to ThemeEntry for this to compile, which is how the seven entry types
    /// share one dictionary. Entries are stored exactly as read, with no checks, so a caller gets
    /// whatever the group field holds. A new field in a group reaches callers only after a matching
    /// key and value pair is added here.
    /// </summary>
    public Dictionary<string, ThemeEntry> LoadAll()
    {
        // A new dictionary is made on each call. Callers may add, remove or replace keys in it
        // without touching this model's fields, but calling LoadAll repeatedly rebuilds the whole
        // table every time. The initializer calls Add for each pair, and Add throws
        // ArgumentException on a key that is already present, so a new key must differ from all
        // the others across all groups. The default string comparer is case-sensitive: a lookup of
        // "locked" would not find "Locked".
        return new Dictionary<string, ThemeEntry>
        {
            // BUTTON_AND_ICONS
            { "btn-bg-normal-color", button_and_icons.btn_bg_normal_color },
            { "btn-bg-hover-color", button_and_icons.btn_bg_hover_color },
            { "btn-bg-focus-color", button_and_icons.btn_bg_focus_color },
            { "btn-bg-disabled-color", button_and_icons.btn_bg_disabled_color },
            { "icon-focus-color", button_and_icons.icon_focus_color },
            { "icon-disable-color", button_and_icons.icon_disable_color },
            { "icon-normal-color", button_and_icons.icon_normal_color },
            { "icon-hover-color", button_and_icons.icon_hover_color },

            // TEXT
            { "text-color", text.text_color },
            { "text-h1", text.text_h1 },
            { "text-h2", text.text_h2 },
            { "text-h3", text.text_h3 },
            { "text-b1", text.text_b1 },
            { "text-b2", text.text_b2 },
            { "text-b3", text.text_b3 },

            // TOOLBAR
            { "toolbar-bg-color", toolbar.toolbar_bg_color },
            { "toolbar-icon-color", toolbar.toolbar_icon_color },
            { "toolbar-sample2-color", toolbar.toolbar_sample2_color },
            { "toolbar-text-color", toolbar.toolbar_text_color },

            // SCENE_COLORS
            { "element-selected", scene_colors.element_selected },
            { "scene-widgets", scene_colors.scene_widgets },
            { "help-lines", scene_colors.help_lines },
            { "circle-help-lines", scene_colors.circle_help_lines },
            { "error-color", scene_colors.error_color },

            // MODALS
            { "modal-top-bg", modals.modal_top_bg },
            { "modal-content-bg", modals.modal_content_bg },
            { "modal-top-text", modals.modal_top_text },
            { "modal-divider", modals.modal_divider },
            { "modal-top-icon", modals.modal_top_icon },
            { "modal-top-icon-hover", modals.modal_top_icon_hover },
            { "modal-top-icon-focus", modals.modal_top_icon_focus },
            { "modal-top-icon-disabled", modals.modal_top_icon_disabled },
            { "modal-top-dropdown", modals.modal_top_dropdown },
            { "modal-top-dropdown-hover", modals.modal_top_dropdown_hover },
            { "modal-top-dropdown-focus", modals.modal_top_dropdown_focus },
            { "modal-top-dropdown-disabled", modals.modal_top_dropdown_disabled },
            { "modal-confirmation", modals.modal_confirmation },
            { "modal-confirmation-hover", modals.modal_confirmation_hover },
            { "modal-confirmation-focus", modals.modal_confirmation_focus },
            { "modal-confirmation-disabled", modals.modal_confirmation_disabled },
            { "modal-confirmation-txt", modals.modal_confirmation_txt },
            { "modal-confirmation-txt-hover", modals.modal_confirmation_txt_hover },
            { "modal-confirmation-txt-focus", modals.modal_confirmation_txt_focus },
            { "modal-confirmation-txt-disabled", modals.modal_confirmation_txt_disabled },
            { "modal-cancel", modals.modal_cancel },
            { "modal-cancel-hover", modals.modal_cancel_hover },
            { "modal-cancel-focus", modals.modal_cancel_focus },
            { "modal-cancel-disabled", modals.modal_cancel_disabled },
            { "modal-cancel-txt", modals.modal_cancel_txt },
            { "modal-cancel-txt-hover", modals.modal_cancel_txt_hover },
            { "modal-cancel-txt-focus", modals.modal_cancel_txt_focus },
            { "modal-cancel-txt-disabled", modals.modal_cancel_txt_disabled },
            { "modal-list-icon", modals.modal_list_icon },
            { "top-bar-sub-option", modals.top_bar_sub_option },
            { "top-bar-sub-option-hover", modals.top_bar_sub_option_hover },
            { "top-bar-sub-option-focus", modals.top_bar_sub_option_focus },
            { "top-bar-sub-option-disabled", modals.top_bar_sub_option_disabled },
            { "top-bar-sub-option-txt", modals.top_bar_sub_option_txt },
            { "top-bar-sub-option-txt-hover", modals.top_bar_sub_option_txt_hover },
            { "top-bar-sub-option-txt-focus", modals.top_bar_sub_option_txt_focus },
            { "top-bar-sub-option-txt-disabled", modals.top_bar_sub_option_txt_disabled },

            // SUB_NAVIGATION
            { "sub-nav-border", sub_navigation.sub_nav_border },
            { "sub-nav-border-hover", sub_navigation.sub_nav_border_hover },
            { "sub-nav-border-focus", sub_navigation.sub_nav_border_focus },
            { "sub-nav-border-disabled", sub_navigation.sub_nav_border_disabled },
            { "sub-nav-bg", sub_navigation.sub_nav_bg },
            { "sub-nav-bg-hover", sub_navigation.sub_nav_bg_hover },
            { "sub-nav-bg-focus", sub_navigation.sub_nav_bg_focus },
            { "sub-nav-bg-disabled", sub_navigation.sub_nav_bg_disabled },
            { "sub-nav-icon", sub_navigation.sub_nav_icon },
            { "sub-nav-icon-hover", sub_navigation.sub_nav_icon_hover },
            { "sub-nav-icon-focus", sub_navigation.sub_nav_icon_focus },
            { "sub-nav-icon-disabled", sub_navigation.sub_nav_icon_disabled },
            { "sub-nav-text", sub_navigation.sub_nav_text },
            { "sub-nav-text-hover", sub_navigation.sub_nav_text_hover },
            { "sub-nav-text-focus", sub_navigation.sub_nav_text_focus },
            { "sub-nav-text-disabled", sub_navigation.sub_nav_text_disabled },

            // FIELDS
            { "field-outline", fields.field_outline },
            { "field-outline-hover", fields.field_outline_hover },
            { "field-outline-focus", fields.field_outline_focus },
            { "field-outline-disabled", fields.field_outline_disabled },
            { "field-bg", fields.field_bg },
            { "field-bg-hover", fields.field_bg_hover },
            { "field-bg-focus", fields.field_bg_focus },
            { "field-bg-disabled", fields.field_bg_disabled },
            { "field-text", fields.field_text },
            { "field-text-hover", fields.field_text_hover },
            { "field-text-focus", fields.field_text_focus },
            { "field-text-disabled", fields.field_text_disabled },
            { "field-text-bg-focus", fields.field_text_bg_focus },

            // TABS_PANEL
            { "panel-border", tabs_panel.panel_border },
            { "panel-text", tabs_panel.panel_text },
            { "panel-bg", tabs_panel.panel_bg },
            { "tab-icon", tabs_panel.tab_icon },
            { "tab-icon-hover", tabs_panel.tab_icon_hover },
            { "tab-icon-focus", tabs_panel.tab_icon_focus },
            { "tab-icon-disabled", tabs_panel.tab_icon_disabled },
            { "tab-bg", tabs_panel.tab_bg },
            { "tab-bg-hover", tabs_panel.tab_bg_hover },
            { "tab-bg-focus", tabs_panel.tab_bg_focus },
            { "tab-bg-disabled", tabs_panel.tab_bg_disabled },
            { "move-widget", tabs_panel.move_widget },
            { "move-widget-hover", tabs_panel.move_widget_hover },
            { "move-widget-focus", tabs_panel.move_widget_focus },
            { "move-widget-disabled", tabs_panel.move_widget_disabled },
            { "move-widget-icon", tabs_panel.move_widget_icon },
            { "move-widget-icon-hover", tabs_panel.move_widget_icon_hover },
            { "move-widget-icon-focus", tabs_panel.move_widget_icon_focus },
            { "move-widget-icon-disabled", tabs_panel.move_widget_icon_disabled },
            { "resize-widget", tabs_panel.resize_widget },
            { "resize-widget-hover", tabs_panel.resize_widget_hover },
            { "resize-widget-focus", tabs_panel.resize_widget_focus },
            { "resize-widget-disabled", tabs_panel.resize_widget_disabled },
            { "thumbnail-bg", tabs_panel.thumbnail_bg },
            { "thumbnail-bg-hover", tabs_panel.thumbnail_bg_hover },
            { "thumbnail-bg-focus", tabs_panel.thumbnail_bg_focus },
            { "thumbnail-bg-disabled", tabs_panel.thumbnail_bg_disabled },

            // SLIDER_BARS_AND_OTHER_ELEMENTS
            { "inactive-color", slider_bars_and_other_elements.inactive_color },
            { "active-color", slider_bars_and_other_elements.active_color },
            { "active-color-hover", slider_bars_and_other_elements.active_color_hover },
            { "active-color-focus", slider_bars_and_other_elements.active_color_focus },
            { "active-color-disabled", slider_bars_and_other_elements.active_color_disabled },

            // WIDGETS
            { "wall-height-indicator", widgets.wall_height_indicator },

            // DEFAULT_SETTINGS_VALUE
            { "GRAPHICS_QUALITY_VAR_KEY", default_settings_value.GRAPHICS_QUALITY_VAR_KEY },
            { "AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY", default_settings_value.AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY },
            { "CUT_WALL_HEIGHT_VAR_KEY", default_settings_value.CUT_WALL_HEIGHT_VAR_KEY },
            { "MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY", default_settings_value.MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY },
            { "VR_WALK_SPD_FWD_VAR_KEY", default_settings_value.VR_WALK_SPD_FWD_VAR_KEY },
            { "VR_WALK_GO_TRIGGER_TIME_VAR_KEY", default_settings_value.VR_WALK_GO_TRIGGER_TIME_VAR_KEY },
            { "VR_WALK_STOP_TRIGGER_TIME_VAR_KEY", default_settings_value.VR_WALK_STOP_TRIGGER_TIME_VAR_KEY },
            { "VR_CHAR_HEIGHT_VAR_KEY", default_settings_value.VR_CHAR_HEIGHT_VAR_KEY },
            { "WALK_SPD_FORWARD_VAR_KEY", default_settings_value.WALK_SPD_FORWARD_VAR_KEY },
            { "WALK_SPD_BACKWARD_VAR_KEY", default_settings_value.WALK_SPD_BACKWARD_VAR_KEY },
            { "STRAFE_SPD_VAR_KEY", default_settings_value.STRAFE_SPD_VAR_KEY },
            { "HEAD_HEIGHT_VAR_KEY", default_settings_value.HEAD_HEIGHT_VAR_KEY },
            { "CAMERA_DEFAULT_ANGLE_VAR_KEY", default_settings_value.CAMERA_DEFAULT_ANGLE_VAR_KEY },
            { "ANGLE_TURN_SPD_VAR_KEY", default_settings_value.ANGLE_TURN_SPD_VAR_KEY },
            { "DOWNLIGHT_BRIGHTNESS_VAR_KEY", default_settings_value.DOWNLIGHT_BRIGHTNESS_VAR_KEY },
            { "SUNLIGHT_BRIGHTNESS_VAR_KEY", default_settings_value.SUNLIGHT_BRIGHTNESS_VAR_KEY },
            { "AMBIENT_BRIGHTNESS_VAR_KEY", default_settings_value.AMBIENT_BRIGHTNESS_VAR_KEY },
            { "SHOW_USER_SETTING_VAR_KEY", default_settings_value.SHOW_USER_SETTING_VAR_KEY },
            { "MOUSE_SPD_WHEEL_VAR_KEY", default_settings_value.MOUSE_SPD_WHEEL_VAR_KEY },
            { "CAMERA_ANGLE_LEVEL_VAR_KEY", default_settings_value.CAMERA_ANGLE_LEVEL_VAR_KEY },
            { "ALLOW_CAMERA_AUTO_LEVEL", default_settings_value.ALLOW_CAMERA_AUTO_LEVEL },
            { "CAMERA_AUTO_LEVEL_TIME_VAR_KEY", default_settings_value.CAMERA_AUTO_LEVEL_TIME_VAR_KEY },
            { "INDOOR_WALL_THICKNESS_VAR_KEY", default_settings_value.INDOOR_WALL_THICKNESS_VAR_KEY },
            { "OUTDOOR_WALL_THICKNESS_VAR_KEY", default_settings_value.OUTDOOR_WALL_THICKNESS_VAR_KEY },
            { "SHOWN_ENVIRONMENT_VAR_KEY", default_settings_value.SHOWN_ENVIRONMENT_VAR_KEY },
            { "SHOWN_ASPECTRATIO_VAR_KEY", default_settings_value.SHOWN_ASPECTRATIO_VAR_KEY },
            { "SHOWN_UNITMEASUREMENT_VAR_KEY", default_settings_value.SHOWN_UNITMEASUREMENT_VAR_KEY },
            { "SHOWN_DECIMALPLACES_VAR_KEY", default_settings_value.SHOWN_DECIMALPLACES_VAR_KEY },

            // HIDE_UNHIDE_BUTTONS
            { "hide-unhide-bg-normal-color", hide_unhide_buttons.hide_unhide_bg_normal_color },
            { "hide-unhide-hover-color", hide_unhide_buttons.hide_unhide_hover_color },
            { "hide-unhide-focus-color", hide_unhide_buttons.hide_unhide_focus_color },

            // ARIAL_TEXT
            { "text-arial-h1", arial_text.text_arial_h1 },
            { "text-arial-h2", arial_text.text_arial_h2 },
            { "text-arial-h3", arial_text.text_arial_h3 },
            { "text-arial-h4", arial_text.text_arial_h4 },
            { "text-arial-h5", arial_text.text_arial_h5 },

            // DEFAULT_ICONS
            { "addfloor", default_icons.addfloor },
            { "advancedsettings", default_icons.advancedsettings },
            { "aerialview", default_icons.aerialview },
            { "area_mode", default_icons.area_mode },
            { "bathroom", default_icons.bathroom },
            { "bed", default_icons.bed },
            { "bed2", default_icons.bed2 },
            { "bluetooth", default_icons.bluetooth },
            { "build", default_icons.build },
            { "carousel", default_icons.carousel },
            { "checkmark", default_icons.checkmark },
            { "close-icon", default_icons.close_icon },
            { "close-icon_outline", default_icons.close_icon_outline },
            { "close_icon_small", default_icons.close_icon_small },
            { "columns", default_icons.columns },
            { "copy", default_icons.copy },
            { "decoration", default_icons.decoration },
            { "dimensions", default_icons.dimensions },
            { "door", default_icons.door },
            { "dropdown", default_icons.dropdown },
            { "electricals", default_icons.electricals },
            { "expand", default_icons.expand },
            { "export", default_icons.export },
            { "eyehide", default_icons.eyehide },
            { "eyeshow", default_icons.eyeshow },
            { "fridge", default_icons.fridge },
            { "furniture", default_icons.furniture },
            { "gotofloor", default_icons.gotofloor },
            { "gotoroom", default_icons.gotoroom },
            { "gotoroom_2", default_icons.gotoroom_2 },
            { "hideCeiling", default_icons.hideCeiling },
            { "hideceiling_2", default_icons.hideceiling_2 },
            { "hideFloor", default_icons.hideFloor },
            { "hidefloor_2", default_icons.hidefloor_2 },
            { "hidewalls_2", default_icons.hidewalls_2 },
            { "home", default_icons.home },
            { "icon_360", default_icons.icon_360 },
            { "icon_add", default_icons.icon_add },
            { "icon_add_door", default_icons.icon_add_door },
            { "icon_add_window", default_icons.icon_add_window },
            { "icon_architrave", default_icons.icon_architrave },
            { "icon_colours", default_icons.icon_colours },
            { "icon_coving", default_icons.icon_coving },
            { "icon_delete", default_icons.icon_delete },
            { "icon_door", default_icons.icon_door },
            { "icon_drag", default_icons.icon_drag },
            { "icon_drag2", default_icons.icon_drag2 },
            { "icon_edit", default_icons.icon_edit },
            { "icon_filter", default_icons.icon_filter },
            { "icon_front", default_icons.icon_front },
            { "icon_grab", default_icons.icon_grab },
            { "icon_hinge", default_icons.icon_hinge },
            { "icon_info", default_icons.icon_info },
            { "icon_move", default_icons.icon_move },
            { "icon_resize", default_icons.icon_resize },
            { "icon_rotate", default_icons.icon_rotate },
            { "icon_search", default_icons.icon_search },
            { "icon_sill", default_icons.icon_sill },
            { "icon_skirting", default_icons.icon_skirting },
            { "icon_stairs_reverse", default_icons.icon_stairs_reverse },
            { "icon_swing", default_icons.icon_swing },
            { "icon_tick", default_icons.icon_tick },
            { "icon_wall_curving", default_icons.icon_wall_curving },
            { "icon_wall_length_1", default_icons.icon_wall_length_1 },
            { "icon_wall_length_2", default_icons.icon_wall_length_2 },
            { "icon_wall_length_centre", default_icons.icon_wall_length_centre },
            { "icon_wall_thickness_1", default_icons.icon_wall_thickness_1 },
            { "icon_wall_thickness_2", default_icons.icon_wall_thickness_2 },
            { "icon_wall_thickness_centre", default_icons.icon_wall_thickness_centre },
            { "icon_window", default_icons.icon_window },
            { "icon_window_arch", default_icons.icon_window_arch },
            { "icon_worktop", default_icons.icon_worktop },
            { "image", default_icons.image },
            { "imperial", default_icons.imperial },
            { "left_arrow", default_icons.left_arrow },
            { "lights", default_icons.lights },
            { "loader", default_icons.loader },
            { "loadingcircle", default_icons.loadingcircle },
            { "loadingCircle_transparent", default_icons.loadingCircle_transparent },
            { "Locked", default_icons.Locked },
            { "logo", default_icons.logo },
            { "logo_small", default_icons.logo_small },
            { "made", default_icons.made },
            { "manage-floors", default_icons.manage_floors },
            { "maximise", default_icons.maximise },
            { "metric", default_icons.metric },
            { "minimap", default_icons.minimap },
            { "minimise", default_icons.minimise },
            { "minus", default_icons.minus },
            { "more", default_icons.more },
            { "multiplayer", default_icons.multiplayer },
            { "multiplayer_joined", default_icons.multiplayer_joined },
            { "multiplayer_left", default_icons.multiplayer_left },
            { "newIcon", default_icons.newIcon },
            { "open", default_icons.open },
            { "other", default_icons.other },
            { "paste", default_icons.paste },
            { "photos", default_icons.photos },
            { "placeobjects", default_icons.placeobjects },
            { "preview", default_icons.preview },
            { "profile", default_icons.profile },
            { "redo_icon", default_icons.redo_icon },
            { "right_arrow", default_icons.right_arrow },
            { "riser", default_icons.riser },
            { "roomlabel", default_icons.roomlabel },
            { "save", default_icons.save },
            { "scrollmenudown", default_icons.scrollmenudown },
            { "scrollmenuup", default_icons.scrollmenuup },
            { "setting", default_icons.setting },
            { "shrink", default_icons.shrink },
            { "sketch", default_icons.sketch },
            { "sofa", default_icons.sofa },
            { "stairs", default_icons.stairs },
            { "support", default_icons.support },
            { "table", default_icons.table },
            { "tick", default_icons.tick },
            { "tick2", default_icons.tick2 },
            { "tread", default_icons.tread },
            { "undo_icon", default_icons.undo_icon },
            { "unhideceiling_2", default_icons.unhideceiling_2 },
            { "unhidefloor_2", default_icons.unhidefloor_2 },
            { "viewmode", default_icons.viewmode },
            { "vr", default_icons.vr },
            { "walkmode", default_icons.walkmode },
            { "walk_front", default_icons.walk_front },
            { "walk_left", default_icons.walk_left },
            { "walk_right", default_icons.walk_right },
            { "warning", default_icons.warning },
            { "window", default_icons.window },
            { "x_mark", default_icons.x_mark }
        };
    }

    /// <summary>
    /// Button backgrounds and icons, each in normal, hover, focus and disabled forms, all as
    /// ColorEntry. LoadAll publishes each one under its field name with underscores turned into
    /// hyphens; for example, btn_bg_hover_color becomes "btn-bg-hover-color".
    /// </summary>
    [Serializable]
    public class BUTTON_AND_ICONS
    {
        public ColorEntry btn_bg_normal_color;
        public ColorEntry btn_bg_hover_color;
        public ColorEntry btn_bg_focus_color;
        public ColorEntry btn_bg_disabled_color;
        public ColorEntry icon_focus_color;
        public ColorEntry icon_disable_color;
        public ColorEntry icon_normal_color;
        public ColorEntry icon_hover_color;
    }


    /// <summary>
    /// One ColorEntry, text_color, followed by TextEntry fields for three h levels and three b
    /// levels. A caller reading "text-color" therefore gets a different entry type from one reading
    /// "text-h1", and must handle the type key by key.
    /// </summary>
    [Serializable]
    public class TEXT
    {
        public ColorEntry text_color;
        public TextEntry text_h1;
        public TextEntry text_h2;
        public TextEntry text_h3;
        public TextEntry text_b1;
        public TextEntry text_b2;
        public TextEntry text_b3;
    }


    /// <summary>
    /// Four toolbar entries: three ColorEntry and one FontSizeEntry. Keys follow the
    /// underscore-to-hyphen pattern, so toolbar_bg_color is published as "toolbar-bg-color".
    /// </summary>
    [Serializable]
    public class TOOLBAR
    {
        public ColorEntry toolbar_bg_color;
        /// <summary>
        /// Typed FontSizeEntry even though its key "toolbar-icon-color" reads like the colour keys
        /// around it. Code fetching that key from the dictionary receives a FontSizeEntry.
        /// </summary>
        public FontSizeEntry toolbar_icon_color;
        public ColorEntry toolbar_sample2_color;
        public ColorEntry toolbar_text_color;
    }


    /// <summary>
    /// Five ColorEntry fields whose keys carry no group prefix: element_selected is published as
    /// "element-selected" and error_color as "error-color". An entry added to another group must
    /// avoid these bare names, or Add in LoadAll will throw.
    /// </summary>
    [Serializable]
    public class SCENE_COLORS
    {
        public ColorEntry element_selected;
        public ColorEntry scene_widgets;
        public ColorEntry help_lines;
        public ColorEntry circle_help_lines;
        public ColorEntry error_color;
    }


    /// <summary>
    /// Most modal parts come in base, hover, focus and disabled variants. modal_top_bg,
    /// modal_content_bg, modal_top_text, modal_divider and modal_list_icon have a single entry
    /// each. Keys are the field names with hyphens, such as "modal-top-dropdown-focus".
    /// </summary>
    [Serializable]
    public class MODALS
    {
        public ColorEntry modal_top_bg;
        public ColorEntry modal_content_bg;
        public ColorEntry modal_top_text;
        public ColorEntry modal_divider;
        public ColorEntry modal_top_icon;
        public ColorEntry modal_top_icon_hover;
        public ColorEntry modal_top_icon_focus;
        public ColorEntry modal_top_icon_disabled;
        public ColorEntry modal_top_dropdown;
        public ColorEntry modal_top_dropdown_hover;
        public ColorEntry modal_top_dropdown_focus;
        public ColorEntry modal_top_dropdown_disabled;
        /// <summary>
        /// The confirmation and cancel families each pair a background set with a _txt set. The
        /// background and the text of one button in one state are two separate keys, for example
        /// "modal-confirmation-hover" and "modal-confirmation-txt-hover".
        /// </summary>
        public ColorEntry modal_confirmation;
        public ColorEntry modal_confirmation_hover;
        public ColorEntry modal_confirmation_focus;
        public ColorEntry modal_confirmation_disabled;
        public ColorEntry modal_confirmation_txt;
        public ColorEntry modal_confirmation_txt_hover;
        public ColorEntry modal_confirmation_txt_focus;
        public ColorEntry modal_confirmation_txt_disabled;
        public ColorEntry modal_cancel;
        public ColorEntry modal_cancel_hover;
        public ColorEntry modal_cancel_focus;
        public ColorEntry modal_cancel_disabled;
        public ColorEntry modal_cancel_txt;
        public ColorEntry modal_cancel_txt_hover;
        public ColorEntry modal_cancel_txt_focus;
        public ColorEntry modal_cancel_txt_disabled;
        public ColorEntry modal_list_icon;
        /// <summary>
        /// Although it is declared in this group, its key "top-bar-sub-option" and those of its
        /// variants have no "modal-" prefix. Filtering keys by "modal-" would miss this family.
        /// </summary>
        public ColorEntry top_bar_sub_option;
        public ColorEntry top_bar_sub_option_hover;
        public ColorEntry top_bar_sub_option_focus;
        public ColorEntry top_bar_sub_option_disabled;
        public ColorEntry top_bar_sub_option_txt;
        public ColorEntry top_bar_sub_option_txt_hover;
        public ColorEntry top_bar_sub_option_txt_focus;
        public ColorEntry top_bar_sub_option_txt_disabled;
    }


    /// <summary>
    /// Sixteen ColorEntry fields: border, bg, icon and text, each in base, hover, focus and
    /// disabled forms. They are published with hyphens, so sub_nav_icon_focus becomes
    /// "sub-nav-icon-focus".
    /// </summary>
    [Serializable]
    public class SUB_NAVIGATION
    {
        public ColorEntry sub_nav_border;
        public ColorEntry sub_nav_border_hover;
        public ColorEntry sub_nav_border_focus;
        public ColorEntry sub_nav_border_disabled;
        public ColorEntry sub_nav_bg;
        public ColorEntry sub_nav_bg_hover;
        public ColorEntry sub_nav_bg_focus;
        public ColorEntry sub_nav_bg_disabled;
        public ColorEntry sub_nav_icon;
        public ColorEntry sub_nav_icon_hover;
        public ColorEntry sub_nav_icon_focus;
        public ColorEntry sub_nav_icon_disabled;
        public ColorEntry sub_nav_text;
        public ColorEntry sub_nav_text_hover;
        public ColorEntry sub_nav_text_focus;
        public ColorEntry sub_nav_text_disabled;
    }


    /// <summary>
    /// Outline, background and text of input fields, each in base, hover, focus and disabled forms,
    /// published as keys such as "field-outline-hover".
    /// </summary>
    [Serializable]
    public class FIELDS
    {
        public ColorEntry field_outline;
        public ColorEntry field_outline_hover;
        public ColorEntry field_outline_focus;
        public ColorEntry field_outline_disabled;
        public ColorEntry field_bg;
        public ColorEntry field_bg_hover;
        public ColorEntry field_bg_focus;
        public ColorEntry field_bg_disabled;
        public ColorEntry field_text;
        public ColorEntry field_text_hover;
        public ColorEntry field_text_focus;
        public ColorEntry field_text_disabled;
        /// <summary>
        /// The only entry in this group with a focus form alone. It is published as
        /// "field-text-bg-focus", separate from "field-bg-focus".
        /// </summary>
        public ColorEntry field_text_bg_focus;
    }


    /// <summary>
    /// Panel border, text and background have one entry each. Tab icons, tab backgrounds and the
    /// widget and thumbnail families come in base, hover, focus and disabled forms. Keys are the
    /// field names with hyphens, such as "tab-bg-disabled".
    /// </summary>
    [Serializable]
    public class TABS_PANEL
    {
        public ColorEntry panel_border;
        public ColorEntry panel_text;
        public ColorEntry panel_bg;
        public ColorEntry tab_icon;
        public ColorEntry tab_icon_hover;
        public ColorEntry tab_icon_focus;
        public ColorEntry tab_icon_disabled;
        public ColorEntry tab_bg;
        public ColorEntry tab_bg_hover;
        public ColorEntry tab_bg_focus;
        public ColorEntry tab_bg_disabled;
        /// <summary>
        /// The move_widget family has both a background set and a _icon set, eight keys in all.
        /// resize_widget has only the background set of four.
        /// </summary>
        public ColorEntry move_widget;
        public ColorEntry move_widget_hover;
        public ColorEntry move_widget_focus;
        public ColorEntry move_widget_disabled;
        public ColorEntry move_widget_icon;
        public ColorEntry move_widget_icon_hover;
        public ColorEntry move_widget_icon_focus;
        public ColorEntry move_widget_icon_disabled;
        public ColorEntry resize_widget;
        public ColorEntry resize_widget_hover;
        public ColorEntry resize_widget_focus;
        public ColorEntry resize_widget_disabled;
        public ColorEntry thumbnail_bg;
        public ColorEntry thumbnail_bg_hover;
        public ColorEntry thumbnail_bg_focus;
        public ColorEntry thumbnail_bg_disabled;
    }


    /// <summary>
    /// An inactive colour with no state variants, and an active colour in base, hover, focus and
    /// disabled forms. Keys are the field names with hyphens, so active_color_focus becomes
    /// "active-color-focus".
    /// </summary>
    [Serializable]
    public class SLIDER_BARS_AND_OTHER_ELEMENTS
    {
        public ColorEntry inactive_color;
        public ColorEntry active_color;
        public ColorEntry active_color_hover;
        public ColorEntry active_color_focus;
        public ColorEntry active_color_disabled;
    }


    /// <summary>
    /// A single ColorEntry, published by LoadAll as "wall-height-indicator".
    /// </summary>
    [Serializable]
    public class WIDGETS
    {
        public ColorEntry wall_height_indicator;
    }


    /// <summary>
    /// Holds FloatEntry, BoolEntry and IntEntry values rather than colours. LoadAll uses each field
    /// name verbatim as its key, upper case with underscores, so "CUT_WALL_HEIGHT_VAR_KEY" is both
    /// the field and the lookup key. Nothing enforces that match; it holds only because each
    /// literal in LoadAll is spelled the same way.
    /// </summary>
    [Serializable]
    public class DEFAULT_SETTINGS_VALUE
    {
        public FloatEntry GRAPHICS_QUALITY_VAR_KEY;
        public FloatEntry AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY;
        public FloatEntry CUT_WALL_HEIGHT_VAR_KEY;
        public FloatEntry MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY;
        public FloatEntry VR_WALK_SPD_FWD_VAR_KEY;
        public FloatEntry VR_WALK_GO_TRIGGER_TIME_VAR_KEY;
        public FloatEntry VR_WALK_STOP_TRIGGER_TIME_VAR_KEY;
        public FloatEntry VR_CHAR_HEIGHT_VAR_KEY;
        public FloatEntry WALK_SPD_FORWARD_VAR_KEY;
        public FloatEntry WALK_SPD_BACKWARD_VAR_KEY;
        public FloatEntry STRAFE_SPD_VAR_KEY;
        public FloatEntry HEAD_HEIGHT_VAR_KEY;
        public FloatEntry CAMERA_DEFAULT_ANGLE_VAR_KEY;
        public FloatEntry ANGLE_TURN_SPD_VAR_KEY;
        public FloatEntry DOWNLIGHT_BRIGHTNESS_VAR_KEY;
        public FloatEntry SUNLIGHT_BRIGHTNESS_VAR_KEY;
        public FloatEntry AMBIENT_BRIGHTNESS_VAR_KEY;
        public FloatEntry SHOW_USER_SETTING_VAR_KEY;
        public FloatEntry MOUSE_SPD_WHEEL_VAR_KEY;
        public FloatEntry CAMERA_ANGLE_LEVEL_VAR_KEY;
        /// <summary>
        /// The only BoolEntry in the model and the only field here without the _VAR_KEY suffix. Its
        /// key "ALLOW_CAMERA_AUTO_LEVEL" keeps that shorter form.
        /// </summary>
        public BoolEntry ALLOW_CAMERA_AUTO_LEVEL;
        public FloatEntry CAMERA_AUTO_LEVEL_TIME_VAR_KEY;
        public FloatEntry INDOOR_WALL_THICKNESS_VAR_KEY;
        public FloatEntry OUTDOOR_WALL_THICKNESS_VAR_KEY;
        /// <summary>
        /// This field and the three after it are IntEntry, while every field above except
        /// ALLOW_CAMERA_AUTO_LEVEL is FloatEntry. A reader of any SHOWN_ key must expect the
        /// integer entry type.
        /// </summary>
        public IntEntry SHOWN_ENVIRONMENT_VAR_KEY;
        public IntEntry SHOWN_ASPECTRATIO_VAR_KEY;
        public IntEntry SHOWN_UNITMEASUREMENT_VAR_KEY;
        public IntEntry SHOWN_DECIMALPLACES_VAR_KEY;
    }


    /// <summary>
    /// Three ColorEntry states (normal, hover and focus) with no disabled entry. Keys follow the
    /// hyphen pattern, so hide_unhide_focus_color becomes "hide-unhide-focus-color".
    /// </summary>
    [Serializable]
    public class HIDE_UNHIDE_BUTTONS
    {
        public ColorEntry hide_unhide_bg_normal_color;
        public ColorEntry hide_unhide_hover_color;
        public ColorEntry hide_unhide_focus_color;
    }


    /// <summary>
    /// Five TextEntry fields whose keys run from "text-arial-h1" through "text-arial-h5". They sit
    /// beside the TEXT group's "text-h1" keys without colliding, because of the extra "arial"
    /// segment.
    /// </summary>
    [Serializable]
    public class ARIAL_TEXT
    {
        public TextEntry text_arial_h1;
        public TextEntry text_arial_h2;
        public TextEntry text_arial_h3;
        public TextEntry text_arial_h4;
        public TextEntry text_arial_h5;
    }


    /// <summary>
    /// IconEntry fields whose keys in LoadAll are mostly the field names unchanged, keeping
    /// underscores and capitals such as "hideCeiling", "loadingCircle_transparent" and "Locked".
    /// The hyphenated exceptions are close_icon, close_icon_outline and manage_floors.
    /// </summary>
    [Serializable]
    public class DEFAULT_ICONS
    {
        public IconEntry addfloor;
        public IconEntry advancedsettings;
        public IconEntry aerialview;
        public IconEntry area_mode;
        public IconEntry bathroom;
        public IconEntry bed;
        public IconEntry bed2;
        public IconEntry bluetooth;
        public IconEntry build;
        public IconEntry carousel;
        public IconEntry checkmark;
        /// <summary>
        /// Published as "close-icon" with a hyphen, while close_icon_small below keeps its
        /// underscores as "close_icon_small".
        /// </summary>
        public IconEntry close_icon;
        /// <summary>
        /// Published as "close-icon_outline", with a hyphen first and an underscore after. A caller
        /// has to spell the key exactly that way to find it.
        /// </summary>
        public IconEntry close_icon_outline;
        public IconEntry close_icon_small;
        public IconEntry columns;
        public IconEntry copy;
        public IconEntry decoration;
        public IconEntry dimensions;
        public IconEntry door;
        public IconEntry dropdown;
        public IconEntry electricals;
        public IconEntry expand;
        public IconEntry export;
        public IconEntry eyehide;
        public IconEntry eyeshow;
        public IconEntry fridge;
        public IconEntry furniture;
        public IconEntry gotofloor;
        public IconEntry gotoroom;
        public IconEntry gotoroom_2;
        /// <summary>
        /// The key "hideCeiling" keeps the capital C, while hideceiling_2 below is all lower case.
        /// Because lookups are case-sensitive, a lookup of "hideceiling" finds neither of them.
        /// </summary>
        public IconEntry hideCeiling;
        public IconEntry hideceiling_2;
        public IconEntry hideFloor;
        public IconEntry hidefloor_2;
        public IconEntry hidewalls_2;
        public IconEntry home;
        public IconEntry icon_360;
        public IconEntry icon_add;
        public IconEntry icon_add_door;
        public IconEntry icon_add_window;
        public IconEntry icon_architrave;
        public IconEntry icon_colours;
        public IconEntry icon_coving;
        public IconEntry icon_delete;
        public IconEntry icon_door;
        public IconEntry icon_drag;
        public IconEntry icon_drag2;
        public IconEntry icon_edit;
        public IconEntry icon_filter;
        public IconEntry icon_front;
        public IconEntry icon_grab;
        public IconEntry icon_hinge;
        public IconEntry icon_info;
        public IconEntry icon_move;
        public IconEntry icon_resize;
        public IconEntry icon_rotate;
        public IconEntry icon_search;
        public IconEntry icon_sill;
        public IconEntry icon_skirting;
        public IconEntry icon_stairs_reverse;
        public IconEntry icon_swing;
        public IconEntry icon_tick;
        public IconEntry icon_wall_curving;
        public IconEntry icon_wall_length_1;
        public IconEntry icon_wall_length_2;
        public IconEntry icon_wall_length_centre;
        public IconEntry icon_wall_thickness_1;
        public IconEntry icon_wall_thickness_2;
        public IconEntry icon_wall_thickness_centre;
        public IconEntry icon_window;
        public IconEntry icon_window_arch;
        public IconEntry icon_worktop;
        public IconEntry image;
        public IconEntry imperial;
        public IconEntry left_arrow;
        public IconEntry lights;
        public IconEntry loader;
        public IconEntry loadingcircle;
        public IconEntry loadingCircle_transparent;
        /// <summary>
        /// The only icon field starting with a capital letter. Its key is "Locked", so a lookup of
        /// "locked" finds nothing.
        /// </summary>
        public IconEntry Locked;
        public IconEntry logo;
        public IconEntry logo_small;
        public IconEntry made;
        /// <summary>
        /// Published as "manage-floors" with a hyphen, one of the few icon keys that differ from
        /// the field name.
        /// </summary>
        public IconEntry manage_floors;
        public IconEntry maximise;
        public IconEntry metric;
        public IconEntry minimap;
        public IconEntry minimise;
        public IconEntry minus;
        public IconEntry more;
        public IconEntry multiplayer;
        public IconEntry multiplayer_joined;
        public IconEntry multiplayer_left;
        public IconEntry newIcon;
        public IconEntry open;
        public IconEntry other;
        public IconEntry paste;
        public IconEntry photos;
        public IconEntry placeobjects;
        public IconEntry preview;
        public IconEntry profile;
        public IconEntry redo_icon;
        public IconEntry right_arrow;
        public IconEntry riser;
        public IconEntry roomlabel;
        public IconEntry save;
        public IconEntry scrollmenudown;
        public IconEntry scrollmenuup;
        public IconEntry setting;
        public IconEntry shrink;
        public IconEntry sketch;
        public IconEntry sofa;
        public IconEntry stairs;
        public IconEntry support;
        public IconEntry table;
        public IconEntry tick;
        public IconEntry tick2;
        public IconEntry tread;
        public IconEntry undo_icon;
        public IconEntry unhideceiling_2;
        public IconEntry unhidefloor_2;
        public IconEntry viewmode;
        public IconEntry vr;
        public IconEntry walkmode;
        public IconEntry walk_front;
        public IconEntry walk_left;
        public IconEntry walk_right;
        public IconEntry warning;
        public IconEntry window;
        /// <summary>
        /// The last entry LoadAll reads. Adding an icon needs both a field here and a matching pair
        /// in LoadAll; otherwise the field is never placed in the dictionary.
        /// </summary>
        public IconEntry x_mark;
    }
}
