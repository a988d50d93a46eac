/*
 * Binds a boolean variable to a slide toggle. Create checks that the value node is a BoolNode,
 * fills in the label and wraps the toggle in a ToggleViewInstance. Each direction change writes
 * the toggle state into both the BoolNode and data.boolValue, then calls UpdateView, which syncs
 * the toggle from boolValue and raises its change notification.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    class ToggleViewInstance : ViewInstance
    {
        public APEXSlideToggle toggle;

        /// <summary>
        /// Sets the toggle only when its state differs from boolValue, but the change notification
        /// is raised on every call.
        /// </summary>
        public override void UpdateView()
        {
            if (drawableVariable.boolValue != APEXSlideToggle.GetBoolFromToggleState(toggle))
            {
                APEXSlideToggle.SetToggleStateFromBool(toggle, drawableVariable.boolValue);
            }
            SafeValueChangedInvoke(toggle);
        }

        public override void ResetValue()
        {
            // Restores from the BoolNode rather than from drawableVariable.boolValue.
            BoolNode node = drawableVariable.dataValueNode as BoolNode;
            bool boolValue = node.BoolValue;
            APEXSlideToggle.SetToggleStateFromBool(toggle, boolValue);
        }

        public override bool IsFocused()
        {
            return false;
        }
    }

    public class ToggleViewTemplate : ItemViewTemplate
    {
        public override ViewInstance Create(VariableViewData data)
        {
            if (!(data.dataValueNode is BoolNode))
            {
                Utils.LogError($"Unable to Create Toggle without Default Variable Data");
                return null;
            }

            GameObject root = GameObject.Instantiate(template);
            Text textComponent = root.GetComponentInChildren<Text>() ;
            textComponent.text = data.shownName;

            ApplyTextTheme.ApplyFieldLabelTheme(textComponent);

            APEXSlideToggle toggle = root.GetComponentInChildren<APEXSlideToggle>(true);
            APEXSlideToggle.SetOptionTextColor(toggle, Color.black);

            ToggleViewInstance instance = ViewInstance.Create<ToggleViewInstance>(root, data);
            instance.toggle = toggle;

            // set to current value
            APEXSlideToggle.SetToggleStateFromBool(toggle, data.boolValue);
            toggle.onChangeDirection += ((APEXSlideToggle.Direction direction) =>
            {
                BoolNode node = data.dataValueNode as BoolNode;
                // One assignment writes the toggle's new state into both the node and the
                // variable's cached boolValue.
                data.boolValue = node.BoolValue = APEXSlideToggle.GetBoolFromToggleState(toggle);
                instance.UpdateView();
            });

            return instance;
        }
    }

}
