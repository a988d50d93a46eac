/*
 * Runtime handle for a check-box group view. It lazily caches the group and its toggles from the
 * cloned view and keeps the selected toggle in step with the variable's intValue. SetToggleIndex
 * routes selection by index through CheckBoxButtonsTemplate.OnToggleOpened.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    [System.Serializable]
    public class CheckBoxButtonsViewInstance : ViewInstance
    {
        /*
         * Holds all the Data that the ItemView holds onto. The Data is defined at creation time.
         */
        private ToggleGroup _toggleGroup;
        private APEXToggle[] _toggles;

        public ToggleGroup toggleGroup { get { return _toggleGroup ?? (_toggleGroup = view.GetComponentInChildren<ToggleGroup>()); } }
        /// <summary>
        /// Cached on first access, so toggles added later are not picked up; inactive toggles are
        /// included.
        /// </summary>
        public APEXToggle[] toggles { get { return _toggles ?? (_toggles = toggleGroup.GetComponentsInChildren<APEXToggle>(true)); } }

        public override void UpdateView()
        {
            // Out-of-range values are clamped: with 3 toggles, intValue 5 selects index 2 and -1
            // selects index 0, and the clamped value is written back.
            int value = Mathf.Clamp(drawableVariable.intValue, 0, toggles.Length - 1);
            if (!toggles[value].isOn)
            {
                toggles[value].SetValue(true);
                drawableVariable.intValue = value;
            }
        }

        public void SetToggleIndex(int index, bool updateView = true)
        {
            int maxSelection = toggles.Length;
            if (index < 0 || index >= maxSelection) {
                Debug.LogError("Wrong index on Radio Button");
                return;
            }

            // The two branches turn the toggle on by different routes, isOn or
            // APEXToggle.SetValue; in both cases OnToggleOpened then records the index.
            if (updateView)
            {
                toggles[index].isOn = true;
            }
            else
            {
                toggles[index].SetValue(true);
            }
            CheckBoxButtonsTemplate.OnToggleOpened(this, index, updateView, toggles[index].isOn);
        }

        public override void ResetValue()
        {
 
        }

        public override bool IsFocused()
        {
            return false;
        }
    }
}
