/*
 * Exposes one shared theme database through static accessors, and separately chooses between a
 * server-supplied theme reference and one built locally. The first read of UIDatabase loads an
 * EntryDatabase asset from Resources and fills its entries from the model; that read can be direct
 * or through model, Icons, Colors, FindSprite or any named property. Later reads reuse the cached
 * instance. Every named property below reads one field of one group on that same model, so they
 * all share the single load. DefaultUITheme returns serverTheme whenever it is set, and otherwise
 * a theme it builds from resources once and keeps.
 */
using UnityEngine;

public static class UITheme
{
    /// <summary>
    /// Fallback theme reference. It stays null until DefaultUITheme is read while serverTheme is
    /// null, and once built it is kept even if serverTheme is later set and then cleared again.
    /// </summary>
    private static ThemeReference _defaultTheme = null;
    /// <summary>
    /// Public and writable from any code. Assigning a non-null value makes every later read of
    /// DefaultUITheme return it, and setting it back to null makes DefaultUITheme fall back to the
    /// locally built theme. It has no effect on UIDatabase, which always loads the same resource
    /// asset whatever this holds.
    /// </summary>
    public static ThemeReference serverTheme;

    /// <summary>
    /// Cache for the loaded database, where null means not loaded yet. UIDatabase is the only code
    /// here that assigns it, and nothing here clears it, so the first loaded asset stays in use for
    /// as long as the static state lives.
    /// </summary>
    [System.NonSerialized]
    private static EntryDatabase _current;

    /// <summary>
    /// Lazy accessor at the root of every other lookup in this class. The asset path is fixed, so
    /// the result never depends on serverTheme. An EntryDatabase asset must exist at
    /// UI_Data/DefaultTheme under a Resources folder. Resources.Load returns null when none is
    /// found, and the next line then has no object to read.
    /// </summary>
    public static EntryDatabase UIDatabase
    {
        get
        {
            // No lock guards this check, and Resources.Load is a Unity API for the main thread.
            // The first access to anything in this class therefore has to come from the main
            // thread, or two threads could both see null and load twice.
            if (_current == null)
            {
                _current = Resources.Load<EntryDatabase>("UI_Data/DefaultTheme");
                // Runs once, right after the asset is assigned and before it is returned. It
                // replaces whatever entries held with the result of model.LoadAll(), so FindSprite
                // sees the data LoadAll builds. If this step moved after the return path, name
                // lookups would see the asset's prior entries instead.
                _current.entries = _current.model.LoadAll();
            }
            return _current;
        }
    }

    /// <summary>
    /// Shortcut that nearly all accessors below go through. Each call reads UIDatabase again, which
    /// after the first load is only a null check and a field read, so repeated property access does
    /// not reload the asset.
    /// </summary>
    public static UIThemeModel model { get { return UIDatabase.model; } }

    /// <summary>
    /// Returns the whole default_icons group in one object. The icon properties near the end of
    /// this class read fields of this same group one at a time.
    /// </summary>
    public static UIThemeModel.DEFAULT_ICONS Icons { get { return UIDatabase.model.default_icons; } }

    /// <summary>
    /// Finds an entry by its string key in the dictionary built by LoadAll and returns that entry's
    /// sprite. An unknown key gives null rather than an exception, so callers must handle a null
    /// result. For example, a name that LoadAll never produced skips the lookup and returns null.
    /// </summary>
    public static Sprite FindSprite(string name)
    {
        if (UIDatabase.entries.ContainsKey(name))
        {
            // The cast to object first lets the as operator apply whatever value type entries
            // declares. The as operator yields null instead of throwing when the stored entry is
            // not an IconEntry, so the key passed in must name an icon entry for the sprite read
            // to succeed.
            return ((object)UIDatabase.entries[name] as IconEntry).sprite;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Returns the whole scene_colors group. The element_selected through error_color properties
    /// further down read fields of this same object, so Colors.error_color and error_color give the
    /// same entry.
    /// </summary>
    public static UIThemeModel.SCENE_COLORS Colors { get { return UIDatabase.model.scene_colors; } }


    /// <summary>
    /// Chooses the active theme reference. Trace with serverTheme null on the first read:
    /// RequestFromResources runs, its result goes into _defaultTheme and is returned. A second read
    /// with serverTheme still null returns that cache without loading again. If serverTheme is set
    /// before any read, the fallback is never built. If RequestFromResources returns null, the
    /// check passes again on the next read, so the build is retried each time.
    /// </summary>
    public static ThemeReference DefaultUITheme
    {
        get
        {
            // Both conditions matter. Testing serverTheme skips building the fallback while a
            // server theme exists, and testing _defaultTheme limits the build to the first time it
            // is needed.
            if(serverTheme == null && _defaultTheme == null){
                _defaultTheme = CSVTheme.RequestFromResources();
            }

            // Priority order: a set server theme always wins over the cached fallback, even when
            // the fallback was built earlier in the session.
            if (serverTheme == null) return _defaultTheme;
            return serverTheme;
        }
    }

    //Color Palette
    //Button and Icons
    public static ColorEntry btn_bg_normal_color { get { return model.button_and_icons.btn_bg_normal_color; } }
    /// <summary>
    /// These accessors, like every named property to the end of the class, follow one pattern:
    /// model, then a group field, then one entry. They add no caching and no checks, so each
    /// returns exactly what the loaded model holds at the moment of the call. Whichever of them is
    /// read first triggers the database load.
    /// </summary>
    public static ColorEntry btn_bg_hover_color { get { return model.button_and_icons.btn_bg_hover_color; } }
    public static ColorEntry btn_bg_focus_color { get { return model.button_and_icons.btn_bg_focus_color; } }
    public static ColorEntry btn_bg_disabled_color { get { return model.button_and_icons.btn_bg_disabled_color; } }
    /// <summary>
    /// The four icon colours live in the same button_and_icons group as the button backgrounds. A
    /// theme that edits that group therefore changes buttons and their icons together.
    /// </summary>
    public static ColorEntry icon_focus_color { get { return model.button_and_icons.icon_focus_color; } }
    public static ColorEntry icon_disable_color { get { return model.button_and_icons.icon_disable_color; } }
    public static ColorEntry icon_normal_color { get { return model.button_and_icons.icon_normal_color; } }
    public static ColorEntry icon_hover_color { get { return model.button_and_icons.icon_hover_color; } }
    //Text
    public static ColorEntry text_color { get { return model.text.text_color; } }
    /// <summary>
    /// text_h1 through text_b3 return TextEntry objects rather than colours. text_color above is
    /// the only ColorEntry in model.text exposed here.
    /// </summary>
    public static TextEntry text_h1 { get { return model.text.text_h1; } }
    public static TextEntry text_h2 { get { return model.text.text_h2; } }
    public static TextEntry text_h3 { get { return model.text.text_h3; } }
    public static TextEntry text_b1 { get { return model.text.text_b1; } }
    public static TextEntry text_b2 { get { return model.text.text_b2; } }
    public static TextEntry text_b3 { get { return model.text.text_b3; } }
    //New Arial Text
    public static TextEntry text_arial_h1 { get { return model.arial_text.text_arial_h1; } }
    /// <summary>
    /// These come from model.arial_text, a group separate from model.text. text_arial_h1 to
    /// text_arial_h3 can therefore hold different entries from text_h1 to text_h3 even though the
    /// suffixes match.
    /// </summary>
    public static TextEntry text_arial_h2 { get { return model.arial_text.text_arial_h2; } }
    public static TextEntry text_arial_h3 { get { return model.arial_text.text_arial_h3; } }
    public static TextEntry text_arial_h4 { get { return model.arial_text.text_arial_h4; } }
    public static TextEntry text_arial_h5 { get { return model.arial_text.text_arial_h5; } }
    //Toolbar
    public static ColorEntry toolbar_bg_color { get { return model.toolbar.toolbar_bg_color; } }
    public static FontSizeEntry toolbar_icon_color { get { return model.toolbar.toolbar_icon_color; } }
    public static ColorEntry toolbar_sample2_color { get { return model.toolbar.toolbar_sample2_color; } }
    /// <summary>
    /// Read from model.toolbar, together with the three toolbar accessors just above. Changing the
    /// toolbar group in the asset affects only these four properties.
    /// </summary>
    public static ColorEntry toolbar_text_color { get { return model.toolbar.toolbar_text_color; } }
    //Scene Colors
    public static ColorEntry element_selected { get { return model.scene_colors.element_selected; } }
    /// <summary>
    /// Same scene_colors object that Colors returns. Reading through either path gives the same
    /// entry, and both trigger the same single database load.
    /// </summary>
    public static ColorEntry scene_widgets { get { return model.scene_colors.scene_widgets; } }
    public static ColorEntry help_lines { get { return model.scene_colors.help_lines; } }
    public static ColorEntry circle_help_lines { get { return model.scene_colors.circle_help_lines; } }
    public static ColorEntry error_color { get { return model.scene_colors.error_color; } }
    //Modals
    public static ColorEntry modal_top_bg { get { return model.modals.modal_top_bg; } }
    /// <summary>
    /// Each modal element comes as a base entry plus _hover, _focus and _disabled variants, all
    /// held as separate fields in model.modals. Nothing here derives one state's colour from
    /// another, so each state must be set in the asset on its own.
    /// </summary>
    public static ColorEntry modal_content_bg { get { return model.modals.modal_content_bg; } }
    public static ColorEntry modal_top_text { get { return model.modals.modal_top_text; } }
    public static ColorEntry modal_divider { get { return model.modals.modal_divider; } }
    public static ColorEntry modal_top_icon { get { return model.modals.modal_top_icon; } }
    public static ColorEntry modal_top_icon_hover { get { return model.modals.modal_top_icon_hover; } }
    public static ColorEntry modal_top_icon_focus { get { return model.modals.modal_top_icon_focus; } }
    public static ColorEntry modal_top_icon_disabled { get { return model.modals.modal_top_icon_disabled; } }
    public static ColorEntry modal_top_dropdown { get { return model.modals.modal_top_dropdown; } }
    public static ColorEntry modal_top_dropdown_hover { get { return model.modals.modal_top_dropdown_hover; } }
    public static ColorEntry modal_top_dropdown_focus { get { return model.modals.modal_top_dropdown_focus; } }
    public static ColorEntry modal_top_dropdown_disabled { get { return model.modals.modal_top_dropdown_disabled; } }
    public static ColorEntry modal_confirmation { get { return model.modals.modal_confirmation; } }
    public static ColorEntry modal_confirmation_hover { get { return model.modals.modal_confirmation_hover; } }
    public static ColorEntry modal_confirmation_focus { get { return model.modals.modal_confirmation_focus; } }
    public static ColorEntry modal_confirmation_disabled { get { return model.modals.modal_confirmation_disabled; } }
    public static ColorEntry modal_confirmation_txt { get { return model.modals.modal_confirmation_txt; } }
    public static ColorEntry modal_confirmation_txt_hover { get { return model.modals.modal_confirmation_txt_hover; } }
    public static ColorEntry modal_confirmation_txt_focus { get { return model.modals.modal_confirmation_txt_focus; } }
    public static ColorEntry modal_confirmation_txt_disabled { get { return model.modals.modal_confirmation_txt_disabled; } }
    public static ColorEntry modal_cancel { get { return model.modals.modal_cancel; } }
    public static ColorEntry modal_cancel_hover { get { return model.modals.modal_cancel_hover; } }
    public static ColorEntry modal_cancel_focus { get { return model.modals.modal_cancel_focus; } }
    public static ColorEntry modal_cancel_disabled { get { return model.modals.modal_cancel_disabled; } }
    public static ColorEntry modal_cancel_txt { get { return model.modals.modal_cancel_txt; } }
    public static ColorEntry modal_cancel_txt_hover { get { return model.modals.modal_cancel_txt_hover; } }
    public static ColorEntry modal_cancel_txt_focus { get { return model.modals.modal_cancel_txt_focus; } }
    public static ColorEntry modal_cancel_txt_disabled { get { return model.modals.modal_cancel_txt_disabled; } }
    public static ColorEntry modal_list_icon { get { return model.modals.modal_list_icon; } }
    //Top bar sub options
    public static ColorEntry top_bar_sub_option { get { return model.modals.top_bar_sub_option; } }
    /// <summary>
    /// The top bar sub option entries are read from model.modals, not from a group of their own.
    /// They therefore live alongside the modal button entries in the asset and change when that
    /// group changes.
    /// </summary>
    public static ColorEntry top_bar_sub_option_hover { get { return model.modals.top_bar_sub_option_hover; } }
    public static ColorEntry top_bar_sub_option_focus { get { return model.modals.top_bar_sub_option_focus; } }
    public static ColorEntry top_bar_sub_option_disabled { get { return model.modals.top_bar_sub_option_disabled; } }
    public static ColorEntry top_bar_sub_option_txt { get { return model.modals.top_bar_sub_option_txt; } }
    public static ColorEntry top_bar_sub_option_txt_hover { get { return model.modals.top_bar_sub_option_txt_hover; } }
    public static ColorEntry top_bar_sub_option_txt_focus { get { return model.modals.top_bar_sub_option_txt_focus; } }
    public static ColorEntry top_bar_sub_option_txt_disabled { get { return model.modals.top_bar_sub_option_txt_disabled; } }
    //Modal settings sub navigation
    public static ColorEntry sub_nav_border { get { return model.sub_navigation.sub_nav_border; } }
    /// <summary>
    /// Read from model.sub_navigation. Border, background, icon and text each have base, hover,
    /// focus and disabled variants, sixteen entries in total.
    /// </summary>
    public static ColorEntry sub_nav_border_hover { get { return model.sub_navigation.sub_nav_border_hover; } }
    public static ColorEntry sub_nav_border_focus { get { return model.sub_navigation.sub_nav_border_focus; } }
    public static ColorEntry sub_nav_border_disabled { get { return model.sub_navigation.sub_nav_border_disabled; } }
    public static ColorEntry sub_nav_bg { get { return model.sub_navigation.sub_nav_bg; } }
    public static ColorEntry sub_nav_bg_hover { get { return model.sub_navigation.sub_nav_bg_hover; } }
    public static ColorEntry sub_nav_bg_focus { get { return model.sub_navigation.sub_nav_bg_focus; } }
    public static ColorEntry sub_nav_bg_disabled { get { return model.sub_navigation.sub_nav_bg_disabled; } }
    public static ColorEntry sub_nav_icon { get { return model.sub_navigation.sub_nav_icon; } }
    public static ColorEntry sub_nav_icon_hover { get { return model.sub_navigation.sub_nav_icon_hover; } }
    public static ColorEntry sub_nav_icon_focus { get { return model.sub_navigation.sub_nav_icon_focus; } }
    public static ColorEntry sub_nav_icon_disabled { get { return model.sub_navigation.sub_nav_icon_disabled; } }
    public static ColorEntry sub_nav_text { get { return model.sub_navigation.sub_nav_text; } }
    public static ColorEntry sub_nav_text_hover { get { return model.sub_navigation.sub_nav_text_hover; } }
    public static ColorEntry sub_nav_text_focus { get { return model.sub_navigation.sub_nav_text_focus; } }
    public static ColorEntry sub_nav_text_disabled { get { return model.sub_navigation.sub_nav_text_disabled; } }
    //Fields
    public static ColorEntry field_outline { get { return model.fields.field_outline; } }
    /// <summary>
    /// Read from model.fields. Outline, background and text follow the same four-state pattern as
    /// the modal and sub navigation groups.
    /// </summary>
    public static ColorEntry field_outline_hover { get { return model.fields.field_outline_hover; } }
    public static ColorEntry field_outline_focus { get { return model.fields.field_outline_focus; } }
    public static ColorEntry field_outline_disabled { get { return model.fields.field_outline_disabled; } }
    public static ColorEntry field_bg { get { return model.fields.field_bg; } }
    public static ColorEntry field_bg_hover { get { return model.fields.field_bg_hover; } }
    public static ColorEntry field_bg_focus { get { return model.fields.field_bg_focus; } }
    public static ColorEntry field_bg_disabled { get { return model.fields.field_bg_disabled; } }
    public static ColorEntry field_text { get { return model.fields.field_text; } }
    public static ColorEntry field_text_hover { get { return model.fields.field_text_hover; } }
    public static ColorEntry field_text_focus { get { return model.fields.field_text_focus; } }
    public static ColorEntry field_text_disabled { get { return model.fields.field_text_disabled; } }
    /// <summary>
    /// Not part of the four-state sets above. The fields group exposes it only in its focus form
    /// here, with no base, hover or disabled partner.
    /// </summary>
    public static ColorEntry field_text_bg_focus { get { return model.fields.field_text_bg_focus; } }
    //Tabs and panels
    public static ColorEntry panel_border { get { return model.tabs_panel.panel_border; } }
    /// <summary>
    /// Read from model.tabs_panel. The three panel entries have a single state each, while the tab,
    /// move_widget, resize_widget and thumbnail entries each carry hover, focus and disabled
    /// variants.
    /// </summary>
    public static ColorEntry panel_text { get { return model.tabs_panel.panel_text; } }
    public static ColorEntry panel_bg { get { return model.tabs_panel.panel_bg; } }
    public static ColorEntry tab_icon { get { return model.tabs_panel.tab_icon; } }
    public static ColorEntry tab_icon_hover { get { return model.tabs_panel.tab_icon_hover; } }
    public static ColorEntry tab_icon_focus { get { return model.tabs_panel.tab_icon_focus; } }
    public static ColorEntry tab_icon_disabled { get { return model.tabs_panel.tab_icon_disabled; } }
    public static ColorEntry tab_bg { get { return model.tabs_panel.tab_bg; } }
    public static ColorEntry tab_bg_hover { get { return model.tabs_panel.tab_bg_hover; } }
    public static ColorEntry tab_bg_focus { get { return model.tabs_panel.tab_bg_focus; } }
    public static ColorEntry tab_bg_disabled { get { return model.tabs_panel.tab_bg_disabled; } }
    public static ColorEntry move_widget { get { return model.tabs_panel.move_widget; } }
    public static ColorEntry move_widget_hover { get { return model.tabs_panel.move_widget_hover; } }
    public static ColorEntry move_widget_focus { get { return model.tabs_panel.move_widget_focus; } }
    public static ColorEntry move_widget_disabled { get { return model.tabs_panel.move_widget_disabled; } }
    public static ColorEntry move_widget_icon { get { return model.tabs_panel.move_widget_icon; } }
    public static ColorEntry move_widget_icon_hover { get { return model.tabs_panel.move_widget_icon_hover; } }
    public static ColorEntry move_widget_icon_focus { get { return model.tabs_panel.move_widget_icon_focus; } }
    public static ColorEntry move_widget_icon_disabled { get { return model.tabs_panel.move_widget_icon_disabled; } }
    public static ColorEntry resize_widget { get { return model.tabs_panel.resize_widget; } }
    public static ColorEntry resize_widget_hover { get { return model.tabs_panel.resize_widget_hover; } }
    public static ColorEntry resize_widget_focus { get { return model.tabs_panel.resize_widget_focus; } }
    public static ColorEntry resize_widget_disabled { get { return model.tabs_panel.resize_widget_disabled; } }
    public static ColorEntry thumbnail_bg { get { return model.tabs_panel.thumbnail_bg; } }
    public static ColorEntry thumbnail_bg_hover { get { return model.tabs_panel.thumbnail_bg_hover; } }
    public static ColorEntry thumbnail_bg_focus { get { return model.tabs_panel.thumbnail_bg_focus; } }
    public static ColorEntry thumbnail_bg_disabled { get { return model.tabs_panel.thumbnail_bg_disabled; } }
    //Sliders colours
    public static ColorEntry inactive_color { get { return model.slider_bars_and_other_elements.inactive_color; } }
    /// <summary>
    /// All come from slider_bars_and_other_elements. inactive_color is a single entry, while
    /// active_color has hover, focus and disabled variants next to its base value.
    /// </summary>
    public static ColorEntry active_color { get { return model.slider_bars_and_other_elements.active_color; } }
    public static ColorEntry active_color_hover { get { return model.slider_bars_and_other_elements.active_color_hover; } }
    public static ColorEntry active_color_focus { get { return model.slider_bars_and_other_elements.active_color_focus; } }
    public static ColorEntry active_color_disabled { get { return model.slider_bars_and_other_elements.active_color_disabled; } }
    //Widgets
    public static ColorEntry wall_height_indicator { get { return model.widgets.wall_height_indicator; } }

    //Default settings
    public static FloatEntry GRAPHICS_QUALITY_VAR_KEY { get { return model.default_settings_value.GRAPHICS_QUALITY_VAR_KEY; } }
    /// <summary>
    /// These return entry objects held in model.default_settings_value, not key strings, despite
    /// the _VAR_KEY names. A caller gets a FloatEntry, BoolEntry or IntEntry from the loaded asset
    /// and reads its value from there.
    /// </summary>
    public static FloatEntry AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY { get { return model.default_settings_value.AERIAL_CAMERA_HEIGHT_SCALE_VAR_KEY; } }
    public static FloatEntry CUT_WALL_HEIGHT_VAR_KEY { get { return model.default_settings_value.CUT_WALL_HEIGHT_VAR_KEY; } }
    public static FloatEntry MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY { get { return model.default_settings_value.MIN_SIGNIFICANT_ROOM_AREA_VAR_KEY; } }
    public static FloatEntry VR_WALK_SPD_FWD_VAR_KEY { get { return model.default_settings_value.VR_WALK_SPD_FWD_VAR_KEY; } }
    public static FloatEntry VR_WALK_GO_TRIGGER_TIME_VAR_KEY { get { return model.default_settings_value.VR_WALK_GO_TRIGGER_TIME_VAR_KEY; } }
    public static FloatEntry VR_WALK_STOP_TRIGGER_TIME_VAR_KEY { get { return model.default_settings_value.VR_WALK_STOP_TRIGGER_TIME_VAR_KEY; } }
    public static FloatEntry VR_CHAR_HEIGHT_VAR_KEY { get { return model.default_settings_value.VR_CHAR_HEIGHT_VAR_KEY; } }
    public static FloatEntry WALK_SPD_FORWARD_VAR_KEY { get { return model.default_settings_value.WALK_SPD_FORWARD_VAR_KEY; } }
    public static FloatEntry WALK_SPD_BACKWARD_VAR_KEY { get { return model.default_settings_value.WALK_SPD_BACKWARD_VAR_KEY; } }
    public static FloatEntry STRAFE_SPD_VAR_KEY { get { return model.default_settings_value.STRAFE_SPD_VAR_KEY; } }
    public static FloatEntry HEAD_HEIGHT_VAR_KEY { get { return model.default_settings_value.HEAD_HEIGHT_VAR_KEY; } }
    public static FloatEntry CAMERA_DEFAULT_ANGLE_VAR_KEY { get { return model.default_settings_value.CAMERA_DEFAULT_ANGLE_VAR_KEY; } }
    public static FloatEntry ANGLE_TURN_SPD_VAR_KEY { get { return model.default_settings_value.ANGLE_TURN_SPD_VAR_KEY; } }
    public static FloatEntry DOWNLIGHT_BRIGHTNESS_VAR_KEY { get { return model.default_settings_value.DOWNLIGHT_BRIGHTNESS_VAR_KEY; } }
    public static FloatEntry SUNLIGHT_BRIGHTNESS_VAR_KEY { get { return model.default_settings_value.SUNLIGHT_BRIGHTNESS_VAR_KEY; } }
    public static FloatEntry AMBIENT_BRIGHTNESS_VAR_KEY { get { return model.default_settings_value.AMBIENT_BRIGHTNESS_VAR_KEY; } }
    public static FloatEntry SHOW_USER_SETTING_VAR_KEY { get { return model.default_settings_value.SHOW_USER_SETTING_VAR_KEY; } }
    public static FloatEntry MOUSE_SPD_WHEEL_VAR_KEY { get { return model.default_settings_value.MOUSE_SPD_WHEEL_VAR_KEY; } }
    public static FloatEntry CAMERA_ANGLE_LEVEL_VAR_KEY { get { return model.default_settings_value.CAMERA_ANGLE_LEVEL_VAR_KEY; } }
    /// <summary>
    /// ALLOW_CAMERA_AUTO_LEVEL is the one BoolEntry among these settings and the only one without a
    /// _VAR_KEY suffix. Its name must match the model's field exactly.
    /// </summary>
    public static BoolEntry ALLOW_CAMERA_AUTO_LEVEL { get { return model.default_settings_value.ALLOW_CAMERA_AUTO_LEVEL; } }
    public static FloatEntry CAMERA_AUTO_LEVEL_TIME_VAR_KEY { get { return model.default_settings_value.CAMERA_AUTO_LEVEL_TIME_VAR_KEY; } }
    public static FloatEntry INDOOR_WALL_THICKNESS_VAR_KEY { get { return model.default_settings_value.INDOOR_WALL_THICKNESS_VAR_KEY; } }
    public static FloatEntry OUTDOOR_WALL_THICKNESS_VAR_KEY { get { return model.default_settings_value.OUTDOOR_WALL_THICKNESS_VAR_KEY; } }
    /// <summary>
    /// This and the three settings after it return IntEntry rather than FloatEntry, read from the
    /// same default_settings_value group.
    /// </summary>
    public static IntEntry SHOWN_ENVIRONMENT_VAR_KEY { get { return model.default_settings_value.SHOWN_ENVIRONMENT_VAR_KEY; } }
    public static IntEntry SHOWN_ASPECTRATIO_VAR_KEY { get { return model.default_settings_value.SHOWN_ASPECTRATIO_VAR_KEY; } }
    public static IntEntry SHOWN_UNITMEASUREMENT_VAR_KEY { get { return model.default_settings_value.SHOWN_UNITMEASUREMENT_VAR_KEY; } }
    public static IntEntry SHOWN_DECIMALPLACES_VAR_KEY { get { return model.default_settings_value.SHOWN_DECIMALPLACES_VAR_KEY; } }

    //Button colours
    //Hide / Unhide buttons
    public static ColorEntry hide_unhide_bg_normal_color { get { return model.hide_unhide_buttons.hide_unhide_bg_normal_color; } }
    /// <summary>
    /// Read from model.hide_unhide_buttons. The group offers normal background, hover and focus
    /// entries only, with no disabled variant exposed here.
    /// </summary>
    public static ColorEntry hide_unhide_hover_color { get { return model.hide_unhide_buttons.hide_unhide_hover_color; } }
    public static ColorEntry hide_unhide_focus_color { get { return model.hide_unhide_buttons.hide_unhide_focus_color; } }
    //Art work
    //Icons
    public static IconEntry addfloor { get { return model.default_icons.addfloor; } }
    /// <summary>
    /// Icon accessors return the IconEntry object from default_icons, not a Sprite. Getting a
    /// Sprite by a string key instead goes through FindSprite and the entries that LoadAll built.
    /// Whether both routes give the same sprite for one icon depends on how LoadAll keys its
    /// entries.
    /// </summary>
    public static IconEntry advancedsettings { get { return model.default_icons.advancedsettings; } }
    public static IconEntry aerialview { get { return model.default_icons.aerialview; } }
    public static IconEntry area_mode { get { return model.default_icons.area_mode; } }
    public static IconEntry bathroom { get { return model.default_icons.bathroom; } }
    public static IconEntry bed { get { return model.default_icons.bed; } }
    public static IconEntry bed2 { get { return model.default_icons.bed2; } }
    public static IconEntry bluetooth { get { return model.default_icons.bluetooth; } }
    public static IconEntry build { get { return model.default_icons.build; } }
    public static IconEntry carousel { get { return model.default_icons.carousel; } }
    public static IconEntry checkmark { get { return model.default_icons.checkmark; } }
    public static IconEntry close_icon { get { return model.default_icons.close_icon; } }
    public static IconEntry close_icon_outline { get { return model.default_icons.close_icon_outline; } }
    public static IconEntry close_icon_small { get { return model.default_icons.close_icon_small; } }
    public static IconEntry columns { get { return model.default_icons.columns; } }
    public static IconEntry copy { get { return model.default_icons.copy; } }
    public static IconEntry decoration { get { return model.default_icons.decoration; } }
    public static IconEntry dimensions { get { return model.default_icons.dimensions; } }
    public static IconEntry door { get { return model.default_icons.door; } }
    public static IconEntry dropdown { get { return model.default_icons.dropdown; } }
    public static IconEntry electricals { get { return model.default_icons.electricals; } }
    public static IconEntry expand { get { return model.default_icons.expand; } }
    public static IconEntry export { get { return model.default_icons.export; } }
    public static IconEntry eyehide { get { return model.default_icons.eyehide; } }
    public static IconEntry eyeshow { get { return model.default_icons.eyeshow; } }
    public static IconEntry fridge { get { return model.default_icons.fridge; } }
    public static IconEntry furniture { get { return model.default_icons.furniture; } }
    public static IconEntry gotofloor { get { return model.default_icons.gotofloor; } }
    public static IconEntry gotoroom { get { return model.default_icons.gotoroom; } }
    public static IconEntry gotoroom_2 { get { return model.default_icons.gotoroom_2; } }
    /// <summary>
    /// Property names copy the model's field names exactly, including their mixed case. hideCeiling
    /// and hideceiling_2 are distinct fields, so each must exist under that exact spelling in the
    /// model.
    /// </summary>
    public static IconEntry hideCeiling { get { return model.default_icons.hideCeiling; } }
    public static IconEntry hideceiling_2 { get { return model.default_icons.hideceiling_2; } }
    public static IconEntry hideFloor { get { return model.default_icons.hideFloor; } }
    public static IconEntry hidefloor_2 { get { return model.default_icons.hidefloor_2; } }
    public static IconEntry hidewalls_2 { get { return model.default_icons.hidewalls_2; } }
    public static IconEntry home { get { return model.default_icons.home; } }
    public static IconEntry icon_360 { get { return model.default_icons.icon_360; } }
    public static IconEntry icon_add { get { return model.default_icons.icon_add; } }
    public static IconEntry icon_add_door { get { return model.default_icons.icon_add_door; } }
    public static IconEntry icon_add_window { get { return model.default_icons.icon_add_window; } }
    public static IconEntry icon_architrave { get { return model.default_icons.icon_architrave; } }
    public static IconEntry icon_colours { get { return model.default_icons.icon_colours; } }
    public static IconEntry icon_coving { get { return model.default_icons.icon_coving; } }
    public static IconEntry icon_delete { get { return model.default_icons.icon_delete; } }
    public static IconEntry icon_door { get { return model.default_icons.icon_door; } }
    public static IconEntry icon_drag { get { return model.default_icons.icon_drag; } }
    public static IconEntry icon_drag2 { get { return model.default_icons.icon_drag2; } }
    public static IconEntry icon_edit { get { return model.default_icons.icon_edit; } }
    public static IconEntry icon_filter { get { return model.default_icons.icon_filter; } }
    public static IconEntry icon_front { get { return model.default_icons.icon_front; } }
    public static IconEntry icon_grab { get { return model.default_icons.icon_grab; } }
    public static IconEntry icon_hinge { get { return model.default_icons.icon_hinge; } }
    public static IconEntry icon_info { get { return model.default_icons.icon_info; } }
    public static IconEntry icon_move { get { return model.default_icons.icon_move; } }
    public static IconEntry icon_resize { get { return model.default_icons.icon_resize; } }
    public static IconEntry icon_rotate { get { return model.default_icons.icon_rotate; } }
    public static IconEntry icon_search { get { return model.default_icons.icon_search; } }
    public static IconEntry icon_sill { get { return model.default_icons.icon_sill; } }
    public static IconEntry icon_skirting { get { return model.default_icons.icon_skirting; } }
    public static IconEntry icon_stairs_reverse { get { return model.default_icons.icon_stairs_reverse; } }
    public static IconEntry icon_swing { get { return model.default_icons.icon_swing; } }
    public static IconEntry icon_tick { get { return model.default_icons.icon_tick; } }
    public static IconEntry icon_wall_curving { get { return model.default_icons.icon_wall_curving; } }
    public static IconEntry icon_wall_length_1 { get { return model.default_icons.icon_wall_length_1; } }
    public static IconEntry icon_wall_length_2 { get { return model.default_icons.icon_wall_length_2; } }
    public static IconEntry icon_wall_length_centre { get { return model.default_icons.icon_wall_length_centre; } }
    public static IconEntry icon_wall_thickness_1 { get { return model.default_icons.icon_wall_thickness_1; } }
    public static IconEntry icon_wall_thickness_2 { get { return model.default_icons.icon_wall_thickness_2; } }
    public static IconEntry icon_wall_thickness_centre { get { return model.default_icons.icon_wall_thickness_centre; } }
    public static IconEntry icon_window { get { return model.default_icons.icon_window; } }
    public static IconEntry icon_window_arch { get { return model.default_icons.icon_window_arch; } }
    public static IconEntry icon_worktop { get { return model.default_icons.icon_worktop; } }
    public static IconEntry image { get { return model.default_icons.image; } }
    public static IconEntry imperial { get { return model.default_icons.imperial; } }
    public static IconEntry left_arrow { get { return model.default_icons.left_arrow; } }
    public static IconEntry lights { get { return model.default_icons.lights; } }
    public static IconEntry loader { get { return model.default_icons.loader; } }
    public static IconEntry loadingcircle { get { return model.default_icons.loadingcircle; } }
    /// <summary>
    /// loadingcircle and loadingCircle_transparent are separate fields that differ in case as well
    /// as suffix. Each one reads its own entry from default_icons.
    /// </summary>
    public static IconEntry loadingCircle_transparent { get { return model.default_icons.loadingCircle_transparent; } }
    /// <summary>
    /// Locked keeps its leading capital because it mirrors the model field name. Renaming either
    /// side alone breaks the mapping between them.
    /// </summary>
    public static IconEntry Locked { get { return model.default_icons.Locked; } }
    public static IconEntry logo { get { return model.default_icons.logo; } }
    public static IconEntry logo_small { get { return model.default_icons.logo_small; } }
    public static IconEntry made { get { return model.default_icons.made; } }
    public static IconEntry manage_floors { get { return model.default_icons.manage_floors; } }
    public static IconEntry maximise { get { return model.default_icons.maximise; } }
    public static IconEntry metric { get { return model.default_icons.metric; } }
    public static IconEntry minimap { get { return model.default_icons.minimap; } }
    public static IconEntry minimise { get { return model.default_icons.minimise; } }
    public static IconEntry minus { get { return model.default_icons.minus; } }
    public static IconEntry more { get { return model.default_icons.more; } }
    public static IconEntry multiplayer { get { return model.default_icons.multiplayer; } }
    public static IconEntry multiplayer_joined { get { return model.default_icons.multiplayer_joined; } }
    public static IconEntry multiplayer_left { get { return model.default_icons.multiplayer_left; } }
    /// <summary>
    /// newIcon is read from the model's newIcon field like every other icon here, with no fallback
    /// when the asset leaves that entry empty.
    /// </summary>
    public static IconEntry newIcon { get { return model.default_icons.newIcon; } }
    public static IconEntry open { get { return model.default_icons.open; } }
    public static IconEntry other { get { return model.default_icons.other; } }
    public static IconEntry paste { get { return model.default_icons.paste; } }
    public static IconEntry photos { get { return model.default_icons.photos; } }
    public static IconEntry placeobjects { get { return model.default_icons.placeobjects; } }
    public static IconEntry preview { get { return model.default_icons.preview; } }
    public static IconEntry profile { get { return model.default_icons.profile; } }
    public static IconEntry redo_icon { get { return model.default_icons.redo_icon; } }
    public static IconEntry right_arrow { get { return model.default_icons.right_arrow; } }
    public static IconEntry riser { get { return model.default_icons.riser; } }
    public static IconEntry roomlabel { get { return model.default_icons.roomlabel; } }
    public static IconEntry save { get { return model.default_icons.save; } }
    public static IconEntry scrollmenudown { get { return model.default_icons.scrollmenudown; } }
    public static IconEntry scrollmenuup { get { return model.default_icons.scrollmenuup; } }
    public static IconEntry setting { get { return model.default_icons.setting; } }
    public static IconEntry shrink { get { return model.default_icons.shrink; } }
    public static IconEntry sketch { get { return model.default_icons.sketch; } }
    public static IconEntry sofa { get { return model.default_icons.sofa; } }
    public static IconEntry stairs { get { return model.default_icons.stairs; } }
    public static IconEntry support { get { return model.default_icons.support; } }
    public static IconEntry table { get { return model.default_icons.table; } }
    public static IconEntry tick { get { return model.default_icons.tick; } }
    public static IconEntry tick2 { get { return model.default_icons.tick2; } }
    public static IconEntry tread { get { return model.default_icons.tread; } }
    public static IconEntry undo_icon { get { return model.default_icons.undo_icon; } }
    public static IconEntry unhideceiling_2 { get { return model.default_icons.unhideceiling_2; } }
    public static IconEntry unhidefloor_2 { get { return model.default_icons.unhidefloor_2; } }
    public static IconEntry viewmode { get { return model.default_icons.viewmode; } }
    public static IconEntry vr { get { return model.default_icons.vr; } }
    public static IconEntry walkmode { get { return model.default_icons.walkmode; } }
    public static IconEntry walk_front { get { return model.default_icons.walk_front; } }
    public static IconEntry walk_left { get { return model.default_icons.walk_left; } }
    public static IconEntry walk_right { get { return model.default_icons.walk_right; } }
    public static IconEntry warning { get { return model.default_icons.warning; } }
    public static IconEntry window { get { return model.default_icons.window; } }
    /// <summary>
    /// Last of the icon accessors. Adding an icon means adding a field to default_icons and a
    /// matching property in this same pattern. LoadAll decides separately whether FindSprite can
    /// also find it by name.
    /// </summary>
    public static IconEntry x_mark { get { return model.default_icons.x_mark; } }
}
