/*
 * Builds a radio-button style item view from a template. Create instantiates the view, titles it
 * and seeds an enable flag in the data node, then wires the input field, the icon toggles and
 * their listeners, in that order. Each icon name stored under the view node produces one toggle
 * inside the instance's toggle group. Pressing a toggle records its index in the data node, raises
 * a value-change notification and refreshes the view. The toggle is then turned straight back off,
 * so the toggles act like momentary buttons rather than staying selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI {

    public class RadioButtonsTemplate : ItemViewTemplate
    {

        public const string TITLE_TEXT           = "TitleText";
        public const string INPUT_FIELD          = "InputField";
        public const string TOGGLE_GROUP         = "ToggleGroup" ;
        public const string TOGGLE_PREFAB        = "UI_v2/SelectionObject/ToggleButton";
        public const string GRID_ITEM_ICONS      = "grid_item_icons";
        public const string INPUT_FIELD_VALUE    = "input_field_value";
        public const string RADIO_BUTTON_INDEX   = "radio_button_index";
        public const string ENABLE_INPUTFIELD_VALUE = "enable_inputfield_value";

        public override ViewInstance Create(VariableViewData drawableItem)
        {
            GameObject viewObj = Object.Instantiate(template);

            RadioButtonsViewInstance instance = ViewInstance.Create<RadioButtonsViewInstance>(viewObj, drawableItem);

            ToggleGroup toggleGroup = Utils.GetComponentInChildren<ToggleGroup>(viewObj.transform, TOGGLE_GROUP);
            // The enable flag starts true at creation; OnToggleOpened sets it true again, or adds
            // it if it is absent.
            drawableItem.dataValueNode.AddChild(DataNode<bool>.CreateDataNode(ENABLE_INPUTFIELD_VALUE, true));

            Text textRef = Utils.GetComponentInChildren<Text>(viewObj.transform, TITLE_TEXT);
            textRef.text = drawableItem.shownName;
            ApplyTextTheme.ApplyFieldLabelTheme(textRef);

            SetupInputField(instance);
            SetupToggles(instance);
            SetupDelegates(instance);
            return instance;
        }

        private void SetupInputField(RadioButtonsViewInstance instance)
        {
            InputField input = Utils.GetComponentInChildren<InputField>(instance.view.transform, INPUT_FIELD);
            
            // Binds the field found under INPUT_FIELD to the scene view node under the
            // "input_field" key. The keyboard type and content type are then applied from the
            // instance.
            InputFieldTemplate.SetInputFieldToDataNode("input_field", input, instance.sceneViewNode);
            InputFieldTemplate.ApplyTouchScreenKeyboardType(instance);
            InputFieldTemplate.ApplyInputFieldContentType(instance);
        }

        private void SetupToggles(RadioButtonsViewInstance instance)
        {
            GameObject togglePrefab = Resources.Load(TOGGLE_PREFAB) as GameObject;

            VariableViewData drawableVariable   = instance.drawableVariable;
            ToggleGroup toggleGroup             = instance.toggleGroup;

            // One toggle is built per icon name, in array order, so three names give three toggles
            // and an empty array gives none.
            string[] iconNames = drawableVariable.viewNode.FindChild<DataNode<string[]>>(GRID_ITEM_ICONS).Value;
            int len = iconNames.Length;

            for (int i = 0; i < len; i++)
            {
                string iconName = iconNames[i];

                GameObject toggleObject = Object.Instantiate(togglePrefab);
                APEXToggle toggle = toggleObject.GetComponentInChildren<APEXToggle>();

                SetToggleIconAndParent(iconName, toggle, toggleGroup);
            }
        }

        private void SetToggleIconAndParent(string iconName, APEXToggle toggle, ToggleGroup toggleGroup)
        {
            ApplyButtonTheme.ApplyDefaultToggleColor(toggle);

            ColorBlock colorBlock = ColorBlock.defaultColorBlock;
            UIThemeBindExtension.BindIconColorBlock(ref colorBlock);

            APEXToggle.AttachIconContent(toggle, colorBlock, null);
            ((Image)toggle.iconContent).sprite = UITheme.FindSprite(iconName);
            // SetParent keeps the world transform by default, which can leave an odd local scale
            // under the group. Resetting the scale to one keeps each toggle at its prefab size.
            toggle.transform.SetParent(toggleGroup.transform);
            toggle.transform.localScale = Vector3.one;
            toggle.group = toggleGroup;
            // Switch-off lets the group hold no active toggle. Without it, Unity's ToggleGroup
            // would force the last active toggle back on when the listener in SetupDelegates sets
            // isOn to false.
            toggleGroup.allowSwitchOff = true;
        }

        private void SetupDelegates(RadioButtonsViewInstance instance)
        {
            APEXToggle[] toggles = instance.toggles;
            VariableViewData drawableVariable = instance.drawableVariable;
            InputField inputField = instance.inputField;

            if (toggles != null)
            {
                int len = toggles.Length;
                for (int i = 0; i < len; i++)
                {
                    APEXToggle toggle = toggles[i];
                    // Clearing first means a repeated setup leaves a single listener per toggle.
                    toggle.onValueChanged.RemoveAllListeners();
                    // A for-loop variable is shared by every closure, so the index is copied here.
                    // Without the copy, each listener would see the final value of i.
                    int index = i;
                    toggle.onValueChanged.AddListener((bool flag) =>
                    {
                        if (flag)
                        {
                            OnToggleOpened(instance, index);
                            // Resetting to off fires onValueChanged with false, which the flag
                            // check ignores, so each press runs OnToggleOpened once.
                            toggle.isOn = false;
                        }
                    });
                }
            }
            InputFieldTemplate.SetInputFieldDelegateWithUnits(instance, true);
        }

        /// <summary>
        /// Stores the chosen index both as intValue and under RADIO_BUTTON_INDEX, creating either
        /// child node when missing, and sets the input field flag back to true. For index 2, both
        /// values become 2. Pass updateView as false to skip the refresh.
        /// </summary>
        public static void OnToggleOpened(RadioButtonsViewInstance instance, int index, bool updateView = true)
        {
            VariableViewData drawableVariable = instance.drawableVariable;

            drawableVariable.intValue   = index;

            bool enableState = true;

            if (!drawableVariable.dataValueNode.HasChild<DataNode<bool>>(ENABLE_INPUTFIELD_VALUE))
            {
                drawableVariable.dataValueNode.AddChild(BoolNode.CreateBoolNode(ENABLE_INPUTFIELD_VALUE, enableState));
            }
            else
            {
                drawableVariable.dataValueNode
                                .FindChild<DataNode<bool>>(ENABLE_INPUTFIELD_VALUE).Value = enableState; 
            }
            
            if (!drawableVariable.dataValueNode.HasChild<DataNode<int>>(RADIO_BUTTON_INDEX))
            {
                drawableVariable.dataValueNode.AddChild(DataNode<int>.CreateDataNode(RADIO_BUTTON_INDEX, index));
            }
            else
            {
                drawableVariable.dataValueNode
                    .FindChild<DataNode<int>>(RADIO_BUTTON_INDEX).Value = index;
            }

            // The notification goes through the toggle at the given index, so index must lie
            // within the toggles array.
            instance.SafeValueChangedInvoke(instance.toggles[index]);

            if (updateView)
                instance.UpdateView();
        }
    }
}
