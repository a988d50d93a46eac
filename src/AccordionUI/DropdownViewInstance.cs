/*
 * Keeps a Unity Dropdown in step with the integer in the variable's data value node, and reports
 * whether the dropdown or anything nested under it holds the EventSystem selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AccordionUI
{
    class DropdownViewInstance : ViewInstance
    {
        public Dropdown dropdown;

        public override void UpdateView()
        {
            // Assumes dataValueNode is an IntNode, which DropdownViewTemplate.Create checks; the
            // dropdown is assigned only when its value differs.
            int data = (drawableVariable.dataValueNode as IntNode).IntValue;
            if (data != dropdown.value)
            {
                dropdown.value = data;
            }

            // Runs on every refresh, even when the value did not change.
            SafeValueChangedInvoke(dropdown);
        }

        public override void ResetValue()
        {
            UpdateView();
        }

        public override bool IsFocused()
        {
            if(dropdown == null)
            {
                return false;
            }

            GameObject activeObject = EventSystem.current.currentSelectedGameObject;

            // The parent lookup also counts any selected object nested under this dropdown, not
            // only the dropdown itself.
            return activeObject != null && (activeObject == dropdown.gameObject ||
                activeObject.GetComponentInParent<Dropdown>() == dropdown);
        }
    }
}
