/*
 * Builds a check-box group view from a template. It clones the template, titles it with the
 * variable's shown name, instantiates one toggle prefab per label under checkbox_label in the view
 * node, and wires each toggle to OnToggleOpened. OnToggleOpened is the shared path for user clicks
 * and for CheckBoxButtonsViewInstance.SetToggleIndex: it highlights the chosen toggle and stores
 * its index and on-state on the variable. It also mirrors them into the checkbox_button_index and
 * checkbox_button_on children of the data value node. SetupToggles must run before SetupDelegates,
 * because the instance fills its toggles array lazily from the group's children on first read.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    public class CheckBoxButtonsTemplate : ItemViewTemplate
    {
        public const string TITLE_TEXT = "TitleText";
        public const string TOGGLE_GROUP = "ToggleGroup";
        /// <summary>
        /// Resources path of the prefab cloned once per label.
        /// </summary>
        public const string TOGGLE_PREFAB = "UI_v2/SelectionObject/ToggleCheckBox";

        //Node For DataView
        public const string CHECKBOX_LABEL = "checkbox_label";

        //Node For DataValue
        public const string CHECKBOX_BUTTON_INDEX = "checkbox_button_index";
        /// <summary>
        /// Keys written under dataValueNode by OnToggleOpened.
        /// </summary>
        public const string CHECKBOX_BUTTON_ON = "checkbox_button_on";

        public override ViewInstance Create(VariableViewData drawableItem)
        {
            GameObject duplicate = GameObject.Instantiate(template);
            CheckBoxButtonsViewInstance instance = ViewInstance.Create<CheckBoxButtonsViewInstance>(duplicate, drawableItem);

            ToggleGroup toggleGroup = Utils.GetComponentInChildren<ToggleGroup>(duplicate.transform, TOGGLE_GROUP);

            //Change Texts
            Text titleText = Utils.GetComponentInChildren<Text>(duplicate.transform, TITLE_TEXT);
            titleText.text = drawableItem.shownName;

            ApplyTextTheme.ApplyFieldLabelTheme(titleText);

            SetupToggles(instance);

            SetupDelegates(instance);

            return instance;
        }

        private void SetupToggles(CheckBoxButtonsViewInstance instance)
        {
            // Loaded again on every Create call; if nothing is found at the path, the cast gives
            // null.
            GameObject togglePrefab = Resources.Load(TOGGLE_PREFAB) as GameObject;
            VariableViewData data = instance.drawableVariable;
            ToggleGroup toggleGroup = instance.toggleGroup;
            // The label count sets the toggle count: three labels give three toggles, indexed 0 to
            // 2 in creation order.
            string[] labels = data.viewNode.FindChild<DataNode<string[]>>(CHECKBOX_LABEL).Value;
            for (int i = 0, length = labels.Length; i < length; i++)
            {
                string sLabel = labels[i];
                GameObject toggle = GameObject.Instantiate(togglePrefab);
                APEXToggle apexToggle = toggle.GetComponentInChildren<APEXToggle>();
                toggle.GetComponentInChildren<Text>().text = sLabel;
                SetToggleThemeAndParent(apexToggle, toggleGroup);
            }
        }

        private void SetToggleThemeAndParent(APEXToggle toggle, ToggleGroup toggleGroup)
        {
            // The APEXToggle sits one level below the prefab root, so the root (the toggle's
            // parent) is moved under the group. The scale is then reset so the clone keeps unit
            // size after reparenting.
            toggle.transform.parent.SetParent(toggleGroup.transform);
            toggle.transform.parent.localScale = Vector3.one;
            toggle.group = toggleGroup;
        }

        private void SetupDelegates(CheckBoxButtonsViewInstance instance)
        {
            APEXToggle[] toggles = instance.toggles;
            VariableViewData vvData = instance.drawableVariable;

            if(toggles != null)
            {
                for (int i = 0, length = toggles.Length; i < length; i++)
                {
                    APEXToggle toggle = toggles[i];
                    // Clearing listeners first means a second run on the same instance does not
                    // stack duplicate handlers.
                    toggle.onValueChanged.RemoveAllListeners();
                    // Copying the loop variable gives each lambda its own index rather than the
                    // last value of i.
                    int index = i;
                    toggle.onValueChanged.AddListener((bool flag) => { OnToggleOpened(instance, index, true, flag); });
                }
            }
        }

        /// <summary>
        /// User clicks pass updateView true; SetToggleIndex passes its own flag.
        /// </summary>
        public static void OnToggleOpened(CheckBoxButtonsViewInstance instance, int index, bool updateView, bool ison)
        {
            // The visual state changes before the data, so handlers reached through
            // SafeValueChangedInvoke below see the highlighted toggle.
            SetToggleTheme(instance.toggles, index);
            VariableViewData vvData = instance.drawableVariable;

            vvData.intValue = index;
            vvData.boolValue = ison;

            // The node is created on the first selection and updated in place afterwards, so this
            // method never adds a second child with the same key.
            if (!vvData.dataValueNode.HasChild<DataNode<int>>(CHECKBOX_BUTTON_INDEX))
            {
                vvData.dataValueNode.AddChild(DataNode<int>.CreateDataNode(CHECKBOX_BUTTON_INDEX, index));
            }
            else
            {
                vvData.dataValueNode.FindChild<DataNode<int>>(CHECKBOX_BUTTON_INDEX).Value = index;
            }

            if (!vvData.dataValueNode.HasChild<DataNode<bool>>(CHECKBOX_BUTTON_ON))
            {
                vvData.dataValueNode.AddChild(DataNode<bool>.CreateDataNode(CHECKBOX_BUTTON_ON, ison));
            }
            else
            {
                vvData.dataValueNode.FindChild<DataNode<bool>>(CHECKBOX_BUTTON_ON).Value = ison;
            }

            instance.SafeValueChangedInvoke(instance.toggles[index]);

            if(updateView)
            {
                instance.UpdateView();
            }
        }

        private static void SetToggleTheme(APEXToggle[] toggles, int index)
        {
            for (int i = 0; i < toggles.Length; i++)
            {
                Component toggleComponent = toggles[i];
                bool active = i == index;
                // The selected toggle gets the theme's active color and shows its first child; the
                // others turn white and hide it. For index 1 of 3, toggles 0 and 2 are white and
                // toggle 1 is colored.
                toggleComponent.GetComponent<Image>().color = active ? UITheme.active_color.color : Color.white;
                toggleComponent.transform.GetChild(0).gameObject.SetActive(active);
            }
        }

        public override bool IsValidTemplate()
        {
            return true;
        }
    }
}
