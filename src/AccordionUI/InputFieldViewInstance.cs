/*
 * Runtime handle for a unit-suffixed input field. It caches the InputField registered by
 * InputFieldTemplate, rewrites its text from the variable's numValue on every refresh, and
 * registers with InputExtension so key codes are blocked while the field is focused.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
namespace AccordionUI
{
    public class InputFieldViewInstance : ViewInstance, IAllowKeycode
    {
        public InputFieldViewInstance() : base()
        {
            // Registered at construction and removed only in the finalizer, which runs whenever
            // the garbage collector reaches the object.
            InputExtension.AddKeycodeInterface(this);
        }

        ~InputFieldViewInstance()
        {
            InputExtension.RemoveKeycodeInterface(this);
        }



        private InputField _inputField;

        public InputField inputField { get { return _inputField ?? (_inputField = sceneViewNode.FindChild<DataNode<InputField>>(InputFieldTemplate.INPUT_FIELD_NODE_KEY).Value); } }

        private string _unit;
        /// <summary>
        /// Not cached: each read refreshes _unit from the controller, so a unit change shows on the
        /// next refresh.
        /// </summary>
        public string unit { get { return _unit = UnitConversionController.Instance.GetCurrentUnit(); } }

        public override void UpdateView()
        {
            if (inputField != null)
            {
                SetInputFieldTextWithUnits(drawableVariable.numValue, false);
            }
        }

        public void SetInputFieldTextWithUnits(string val, bool updateView = true)
        {
            float numValue;
            if(float.TryParse(val, out numValue))
            {
                SetInputFieldTextWithUnits(numValue, updateView);
            }
            else
            {
                // Unparsable text falls back to 0.
                SetInputFieldTextWithUnits(0, updateView);
            }
        }

        public void SetInputFieldTextWithUnits(float val, bool updateView = true)
        {
            // stringValue receives exactly the displayed text, unit included.
            drawableVariable.stringValue = inputField.text = StringExtensions.ConcatValueAndUnit(val, unit);
            drawableVariable.numValue = val;

            if (updateView)
            {
                // UpdateView calls back here with updateView false, which ends the recursion after
                // one extra pass.
                UpdateView();
            }
        }

        public override void ResetValue()
        {
            inputField.text = "";
        }

        public override bool IsFocused()
        {
            return inputField.isFocused;
        }

        public bool IsKeyCodeAllowed()
        {
            return !IsFocused();
        }
    }
}
