/*
 * Holds string constants, each naming a reusable view GameObject, so every place that refers to
 * one of these views uses the same value; the static class has no state.
 */
using UnityEngine;

namespace AccordionUI
{
    /// <summary>
    /// Constant list of reused gameObject names for views
    /// </summary>
    public static class VariableViews
    {
        public const string SLIDER_NORMAL = "slider_normal";
        public const string SLIDER_SIDE_TEXT = "slider_side_text";
        public const string SLIDER_SIDE_ICON = "slider_side_icon";
        public const string DROPDOWN_NORMAL = "dropdown_normal";
        public const string TOGGLE_NORMAL = "toggle_normal";
        public const string RADIO_BUTTONS_INPUT_FIELD = "radio_buttons_input_field";
        public const string INPUT_FIELD_NORMAL = "input_field_normal";
        public const string CHECKBOX_BUTTONS = "checkbox_buttons";
    }
}
