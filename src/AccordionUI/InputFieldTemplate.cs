/*
 * Builds and operates numeric input fields that show a value with the current measurement unit.
 * Create clones the template, registers its InputField under input_field in sceneViewNode, and
 * fills and configures it. It then replaces the field's end-edit listeners with ones that parse
 * the typed text, convert it to the base measurement, and write it back into the variable and its
 * data value node. OnSetInputFieldText is this shared commit path, also used by
 * RadioButtonsViewInstance. The Set helpers add optional configuration nodes (unit suffix,
 * keyboard type, content type) to a view node, and the Apply helpers copy them onto a field.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AccordionUI
{
    public class InputFieldTemplate : ItemViewTemplate
    {
        /// <summary>
        /// It's also a string constant. Should be big like INPUT_FIELD
        /// </summary>
        public const string INPUT_FIELD_NODE_KEY = "input_field";
        /// <summary>
        /// StringNode that has a unit value. BUT is a constant. So should be an uppercase
        /// </summary>
        public const string UNIT_SUFFIX = "unit_suffix";

        /// <summary>
        /// Keys written under dataValueNode by OnSetInputFieldText.
        /// </summary>
        public const string INPUT_FIELD_VALUE = "input_field_value";
        public const string ENABLE_INPUTFIELD_VALUE = "enable_inputfield_value";

        /// <summary>
        /// TouchScreenKeyboardType on mobile
        /// </summary>
        public const string TOUCH_SCREEN_KEYBOARD_TYPE = "touchScreenKeyboardType";

        /// <summary>
        /// ContentType on InputField
        /// </summary>
        public const string INPUT_FIELD_CONTENT_TYPE = "inputFieldContentType";

        public override ViewInstance Create(VariableViewData drawableItem)
        {
            GameObject duplicate = GameObject.Instantiate(template);
            InputFieldViewInstance instance = ViewInstance.Create<InputFieldViewInstance>(duplicate, drawableItem);

            Text titleText = Utils.GetComponentInChildren<Text>(duplicate.transform, "TitleText");
            titleText.text = drawableItem.shownName;

            ApplyTextTheme.ApplyFieldLabelTheme(titleText);

            // Registration must come first, because both later calls look the field up in
            // sceneViewNode; the delegate setup then clears the onEndEdit listener that
            // SetupInputField adds.
            SetInputFieldToViewInstanceSceneViewNode(instance);
            SetupInputField(instance);
            SetInputFieldDelegateWithUnits(instance);

            return instance;
        }

        public static void SetupInputField(ViewInstance viewInstance)
        {
            // Reads the field stored by SetInputFieldToViewInstanceSceneViewNode; the null check
            // covers a template with no InputField, whose lookup stored null.
            InputField inputField = viewInstance.sceneViewNode.FindChild<DataNode<InputField>>(INPUT_FIELD_NODE_KEY).Value;
            if (inputField == null)
            {
                return;
            }

            VariableViewData data = viewInstance.drawableVariable;

            // The limit applies to the whole text, which carries the unit suffix as well as the
            // number.
            inputField.characterLimit = 10;

            inputField.text = StringExtensions.ConcatValueAndUnit(data.numValue, UnitConversionController.Instance.GetCurrentUnit());

            ApplyTouchScreenKeyboardType(viewInstance);
            ApplyInputFieldContentType(viewInstance);

            //When they touch the text field, and they finish editting it
            //Update the view
            inputField.onEndEdit.AddListener((string str) =>
            {
                viewInstance.UpdateView();
                inputField.DeactivateInputField();

                // For problem with Input Focusing
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            });
        }

        //Make Sure the delegate is added AFTER initialization is finished which is after this function has run.
        public static void SetInputFieldDelegateWithUnits(ViewInstance instance, bool invokeChange = true)
        {
            // Both guards log and return before any listeners are touched, so existing onEndEdit
            // handlers stay in place.
            if (!instance.sceneViewNode.HasChild<DataNode<InputField>>(INPUT_FIELD_NODE_KEY))
            {
                Debug.LogError("No Input field on this view instance");
                return;
            }

            if (!instance.drawableVariable.viewNode.HasChild<StringNode>(UNIT_SUFFIX))
            {
                Debug.LogError("No units in in this view instance.");
                return;
            }

            InputField inputField = instance.sceneViewNode.FindChild<DataNode<InputField>>(INPUT_FIELD_NODE_KEY).Value;
            VariableViewData vvData = instance.drawableVariable;

            if (inputField != null)
            {
                APEXInputField apexInputField = inputField.GetComponent<APEXInputField>();
                // Removing every end-edit listener drops the one SetupInputField added, so edits
                // are committed only through OnSetInputFieldText.
                inputField.onEndEdit.RemoveAllListeners();
                // Passes the unit that is current at this call to the APEX field.
                apexInputField.AddEditValueProtocol(UnitConversionController.Instance.GetCurrentUnit());
                inputField.onEndEdit.AddListener((string text) =>
                {
                    OnSetInputFieldText(instance, inputField, false, invokeChange);
                });

                // Enter commits and refreshes the view at once, while the end-edit path passes
                // updateView false.
                apexInputField.AddOnUpdateListener(() =>
                {
                    if(Utils.WasEnterHit())
                    {
                        OnSetInputFieldText(instance, inputField, true);
                    }
                });
            }
        }

        public static void OnSetInputFieldText(ViewInstance instance, InputField inputField, bool updateView, bool invokeChange = true)
        {
            // Read before parsing; stored below, negated, as enable_inputfield_value.
            bool hasEnteredSpace = Utils.WasEnterHit();

            string sVal = inputField.text;
            VariableViewData vvData = instance.drawableVariable;
            string unit = UnitConversionController.Instance.GetCurrentUnit();
            //remove any units if they are in it as a safe guard
            float parsedVal;
            // A unit in the text is cut from its end before parsing: with unit "cm", "12.5cm"
            // loses its last two characters and parses as 12.5.
            if (!float.TryParse(sVal.Contains(unit) ? sVal.Remove(sVal.Length - unit.Length) : sVal, out parsedVal))
            {
                // Unparsable text is replaced by the last committed value, and nothing is stored
                // or raised.
                inputField.text = StringExtensions.ConcatValueAndUnit(vvData.numValue, unit);
                return;
            }
            // The raw text, unit included, goes to stringValue, while numValue holds the converted
            // base value.
            vvData.stringValue = sVal;
            vvData.numValue = UnitConversionController.Instance.GetBaseMeasurement(parsedVal);

            // Create-or-update keeps one node per key from this method.
            if (!vvData.dataValueNode.HasChild<StringNode>(INPUT_FIELD_VALUE))
            {
                vvData.dataValueNode.AddChild(StringNode.CreateStringNode(INPUT_FIELD_VALUE, sVal));
            }
            else
            {
                vvData.dataValueNode.FindChild<StringNode>(INPUT_FIELD_VALUE).StrValue = sVal;
            }

            if (!vvData.dataValueNode.HasChild<DataNode<bool>>(ENABLE_INPUTFIELD_VALUE))
            {
                vvData.dataValueNode.AddChild(BoolNode.CreateBoolNode(ENABLE_INPUTFIELD_VALUE, !hasEnteredSpace));
            }
            else
            {
                vvData.dataValueNode.FindChild<DataNode<bool>>(ENABLE_INPUTFIELD_VALUE).Value = !hasEnteredSpace;
            }

            // RadioButtonsViewInstance passes false here, so setting its text in code commits the
            // value without raising the change event.
            if (invokeChange)
            {
                instance.SafeValueChangedInvoke(inputField);
            }

            if (updateView)
            {
                instance.UpdateView();
            }
        }

        public static void SetInputFieldToViewInstanceSceneViewNode(ViewInstance viewInstance)
        {
            SetInputFieldToDataNode(INPUT_FIELD_NODE_KEY, viewInstance.view.GetComponentInChildren<InputField>(), viewInstance.sceneViewNode);
        }

        /// <summary>
        /// Adds only when the key is absent, so a repeat call keeps the first registered field.
        /// </summary>
        public static void SetInputFieldToDataNode(string key, InputField inputField, DataNode node)
        {
            if(node.HasChild<DataNode<InputField>>(key))
            {
                return;
            }

            node.AddChild(DataNode<InputField>.CreateDataNode(key, inputField));
        }

        /// <summary>
        /// These three setters add without checking, so calling one twice on a node gives two
        /// children with the same key.
        /// </summary>
        public static void SetViewWithUnit(DataNode dataNode, string unit)
        {
            dataNode.AddChild(StringNode.CreateStringNode(UNIT_SUFFIX, unit));
        }

        public static void SetTouchKeyboardType(DataNode dataNode, TouchScreenKeyboardType type)
        {
            dataNode.AddChild(DataNode<TouchScreenKeyboardType>.CreateDataNode(TOUCH_SCREEN_KEYBOARD_TYPE, type));
        }

        public static void SetInputFieldContentType(DataNode dataNode, InputField.ContentType type)
        {
            dataNode.AddChild(DataNode<InputField.ContentType>.CreateDataNode(INPUT_FIELD_CONTENT_TYPE, type));
        }

        /// <summary>
        /// Checks the view for an APEXInputField first and falls back to a plain InputField; the
        /// setting itself comes from the variable's view node.
        /// </summary>
        public static void ApplyTouchScreenKeyboardType(ViewInstance viewInstance)
        {
            if(viewInstance.view.GetComponentInChildren<APEXInputField>() != null)
            {
                ApplyTouchScreenKeyboardType(viewInstance.view.GetComponentInChildren<APEXInputField>(), viewInstance.drawableVariable.viewNode);
            }
            else if(viewInstance.view.GetComponentInChildren<InputField>() != null)
            {
                ApplyTouchScreenKeyboardType(viewInstance.view.GetComponentInChildren<InputField>(), viewInstance.drawableVariable.viewNode);
            }
        }

        public static void ApplyInputFieldContentType(ViewInstance viewInstance)
        {
            if (viewInstance.view.GetComponentInChildren<APEXInputField>() != null)
            {
                ApplyInputFieldContentType(viewInstance.view.GetComponentInChildren<APEXInputField>(), viewInstance.drawableVariable.viewNode);
            }
            else if (viewInstance.view.GetComponentInChildren<InputField>() != null)
            {
                ApplyInputFieldContentType(viewInstance.view.GetComponentInChildren<InputField>(), viewInstance.drawableVariable.viewNode);
            }
        }

        /// <summary>
        /// Without a matching node, the field keeps its current setting.
        /// </summary>
        public static void ApplyTouchScreenKeyboardType(InputField inputField, DataNode dataNode)
        {
            if (dataNode.HasChild<DataNode<TouchScreenKeyboardType>>(TOUCH_SCREEN_KEYBOARD_TYPE))
            {
                inputField.keyboardType = dataNode.FindChild<DataNode<TouchScreenKeyboardType>>(TOUCH_SCREEN_KEYBOARD_TYPE).Value;
            }
        }

        public static void ApplyTouchScreenKeyboardType(APEXInputField apexInputField, DataNode dataNode)
        {
            if (dataNode.HasChild<DataNode<TouchScreenKeyboardType>>(TOUCH_SCREEN_KEYBOARD_TYPE))
            {
                apexInputField.keyboardType = dataNode.FindChild<DataNode<TouchScreenKeyboardType>>(TOUCH_SCREEN_KEYBOARD_TYPE).Value;
            }
        }

        public static void ApplyInputFieldContentType(InputField inputField, DataNode dataNode)
        {
            if (dataNode.HasChild<DataNode<InputField.ContentType>>(INPUT_FIELD_CONTENT_TYPE))
            {
                inputField.contentType = dataNode.FindChild<DataNode<InputField.ContentType>>(INPUT_FIELD_CONTENT_TYPE).Value;
            }
        }

        public static void ApplyInputFieldContentType(APEXInputField apexInputField, DataNode dataNode)
        {
            if (dataNode.HasChild<DataNode<InputField.ContentType>>(INPUT_FIELD_CONTENT_TYPE))
            {
                apexInputField.contentType = dataNode.FindChild<DataNode<InputField.ContentType>>(INPUT_FIELD_CONTENT_TYPE).Value;
            }
        }

        public override bool IsValidTemplate()
        {
            return true;
        }
    }
}
