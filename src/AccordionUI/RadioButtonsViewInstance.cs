/*
 * Runtime handle for a radio group that may carry a companion input field. The selected toggle
 * follows the variable's intValue, and the field shows numValue with the current unit, committed
 * through InputFieldTemplate.OnSetInputFieldText without raising a change event. Selection by
 * index goes through RadioButtonsTemplate.OnToggleOpened. It registers with InputExtension so key
 * codes are blocked while its field is focused.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AccordionUI
{
    [Serializable]
    public class RadioButtonsViewInstance : ViewInstance, IAllowKeycode
    {
        /*
         * Holds all the Data that the ItemView holds onto. The Data is defined at creation time.
         */
        public const string INDEX = "index";
        /// <summary>
        /// sceneViewNode key under which the companion field is looked up.
        /// </summary>
        public const string INPUT_FIELD = "input_field";

        private ToggleGroup _toggleGroup;
        private InputField _inputField;
        private APEXToggle[] _toggles;

        public ToggleGroup toggleGroup { get { return _toggleGroup ?? (_toggleGroup = view.GetComponentInChildren<ToggleGroup>()); } }
        /// <summary>
        /// Cached only once found; a null result leaves the cache empty, so each read looks it up
        /// again.
        /// </summary>
        public InputField inputField { get { return _inputField ?? (_inputField = sceneViewNode.FindChild<DataNode<InputField>>(INPUT_FIELD).Value); } }
        public APEXToggle[] toggles { get { return _toggles ?? (_toggles = toggleGroup.GetComponentsInChildren<APEXToggle>(true)); } }

        public override void UpdateView()
        {
            if(drawableVariable.intValue == -1)
            {
                // 이 버튼이 타 버튼과 그룹을 이루고 있을 경우, default 값으로 -1 이 들어옴.
                return;
            }

            // Clamped as in the check-box version: with 4 toggles, 7 becomes 3.
            int value = Mathf.Clamp(drawableVariable.intValue, 0, toggles.Length - 1);
            if(!toggles[value].isOn)
            {
                toggles[value].SetValue(true);
                drawableVariable.intValue = value;
            }

            // Refreshing the field goes back through OnSetInputFieldText with updateView false, so
            // no further UpdateView follows.
            if (inputField != null)
            {
                SetInputFieldTextWithUnits(drawableVariable.numValue, false);
            }
        }

        /// <summary>
        /// Reaches only the toggles in the cached array, so toggles added after the first read are
        /// skipped.
        /// </summary>
        public void AddListenerToToggles(Action onToggle)
        {
            foreach (APEXToggle toggle in toggles)
            {
                toggle.AddListener(onToggle);
            }
        }

        public void ShakeToggles()
        {
            foreach (APEXToggle toggle in toggles)
            {
                toggle.Shake();
            }
        }

        public RadioButtonsViewInstance() : base()
        {
            InputExtension.AddKeycodeInterface(this);
        }

        ~RadioButtonsViewInstance()
        {
            // Listeners added through AddListenerToToggles are cleared before the instance
            // unregisters.
            foreach (APEXToggle toggle in toggles)
            {
                toggle.ClearListener();
            }
            InputExtension.RemoveKeycodeInterface(this);
        }

        public void SetInputFieldTextWithUnits(string val, bool updateView = true)
        {
            float numValue;
            if (float.TryParse(val, out numValue))
            {
                SetInputFieldTextWithUnits(numValue, updateView);
            }
            else
            {
                SetInputFieldTextWithUnits(0, updateView);
            }
        }

        public void SetInputFieldTextWithUnits(float val, bool updateView = true)
        {
            drawableVariable.stringValue = inputField.text = StringExtensions.ConcatValueAndUnit(val, UnitConversionController.Instance.GetCurrentUnit());
            drawableVariable.numValue = val;
            // With invokeChange false, the text is committed to the data node without
            // SafeValueChangedInvoke; with updateView true, UpdateView then runs.
            InputFieldTemplate.OnSetInputFieldText(this, inputField, updateView, false);
        }

        public void SetToggleIndex(int index, bool updateView = true)
        {
            Debug.Log("SetToggleIndex");
            int maxSelection = toggles.Length;
            // An out-of-range index logs a warning and changes nothing.
            if (index < 0 || index >= maxSelection)
            {
                Debug.LogWarning("Wrong index on Radio Button");
                return;
            }

            if(updateView)
            {
                toggles[index].isOn = true;
            }
            else
            {
                toggles[index].SetValue(true);
            }
            RadioButtonsTemplate.OnToggleOpened(this, index, updateView);
        }

        public void SetIndexAndInputFieldTextWithUnits(int index, float inputFieldVal, bool updateView = true)
        {
            // The field value is committed first, without a refresh, so the refresh in the toggle
            // step shows both.
            SetInputFieldTextWithUnits(inputFieldVal, false);
            SetToggleIndex(index, updateView);
            Debug.Log("SetIndexAndInputFieldTextWithUnits");
        }

        public override void ResetValue()
        {
            // Selects the first toggle and blanks the field; needs at least one toggle and a
            // registered field.
            toggles[0].isOn = true;
            inputField.text = "";
        }

        public override bool IsFocused()
        {
            // The null check makes groups without a field report unfocused, so IsKeyCodeAllowed
            // allows key codes for them.
            return inputField != null && inputField.isFocused;
        }

        public bool IsKeyCodeAllowed()
        {
            return !IsFocused();
        }
    }
}
