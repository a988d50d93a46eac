/*
 * Drives a slider item view that mirrors a numeric variable through a Unity Slider and an optional
 * InputField. UpdateView syncs the controls from the variable's numValue and from the
 * "float_range" min and max under the view node. OnValueChangeSlider writes user changes back into
 * the int or float data node after converting them to the base measurement. ResetValue restores
 * the stored value and tweens the slider to it, and isAllowedToApply holds back value-change
 * notifications during both paths. Drag events arrive through static SliderEventTrigger events and
 * are filtered by which slider object raised them.
 */
namespace AccordionUI {
    using System;


    using DG.Tweening;


    using TMPro;

    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;
    using Object = UnityEngine.Object;

    public class SliderViewInstance : ViewInstance
    {
        public Slider slider;
        public const string ON_END_EDIT = "ON_END_EDIT";
        /// <summary>
        /// When true, the next UpdateViewListener call clears the flag and returns without doing
        /// anything else.
        /// </summary>
        public bool preventRepeatCall { get => _preventRepeatCall; set => _preventRepeatCall = value; }
        public InputField inputField;
        public Text fieldText;
        public new string unit = MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit();
        public bool isAllowedToApply = true;
        public delegate void SliderPointerDownDelegate(VariableViewData variableViewData);
        public delegate void SliderPointerUpDelegate(VariableViewData variableViewData);
        public delegate void SliderDragStartDelegate(VariableViewData variableViewData);
        public delegate void SliderDraggingDelegate(VariableViewData variableViewData);
        public delegate void SliderEndDragDelegate(VariableViewData variableViewData);
        public const string FLOAT_RANGE = "float_range";
        public const   string MIN_RANGE   = "min";
        public const   string MAX_RANGE   = "max";
        public RectTransform[] cachedTransforms;

        public const string SLIDER_START_DRAG = "SLIDER_START_DRAG";
        public const string SLIDER_UPDATE_DRAG = "SLIDER_UPDATE_DRAG";
        public const string SLIDER_END_DRAG = "SLIDER_END_DRAG";

        public void SetValue(float value)
        {
            drawableVariable.numValue = value;
            slider.value = value;
        }

        /// <summary>
        /// Writes the new bounds into the range node, then has SliderViewTemplate apply the range
        /// to this slider.
        /// </summary>
        public void UpdateSliderRange(float minRange, float maxRange)
        {
            SliderViewTemplate.ChangeRangeNode(this, minRange, maxRange);
            SliderViewTemplate.SetupSliderRange(this);
        }

        private bool _preventRepeatCall;

        /// <summary>
        /// isSlider is true when the change came from the slider itself. Only changes from
        /// elsewhere prepare the current opening for resizing and record an undo step. The input
        /// field text is refreshed on every call that the repeat guard does not swallow.
        /// </summary>
        public void UpdateViewListener(bool isSlider)
        {
            if (_preventRepeatCall)
            {
                _preventRepeatCall = false;
                return;
            }

            UpdateInputFieldWithUnitText();

            DataNode rangeNode = drawableVariable.viewNode.FindChild<DataNode>(FLOAT_RANGE);

            float minRange = rangeNode.FindChild<FloatNode>(MIN_RANGE).FloatValue;
            float maxRange = rangeNode.FindChild<FloatNode>(MAX_RANGE).FloatValue;

            // AlmostEqual tolerates float noise, so the controls are rewritten only when the
            // value, minimum or maximum really differs from the data. Otherwise only the slider's
            // value-change notification is raised.
            if (!Utils.AlmostEqual(slider.value, drawableVariable.numValue) ||
                !Utils.AlmostEqual(slider.minValue, minRange) || !Utils.AlmostEqual(slider.maxValue, maxRange))
            {
                if(!isSlider)
                {
                    Opening opening = CameraController.GetOpening(null, true);
                    if(opening != null)
                    {
                        ResizeHandler.InitializeOpeningResize(opening);
                        UndoAction.Add(UndoType.ChangeOpening, opening.GetGameObject());
                    }
                }

                // When boolValue is set, the write-back handler is detached while the controls are
                // rewritten. Afterward, if the field is still null, only OnValueChangeSlider is
                // attached again, so any other handlers it held are dropped.
                if (drawableVariable.boolValue)
                {
                    OnValueChangeSliderEvent = null;
                }

                // Setting the flag before assigning slider.value makes the next UpdateViewListener
                // call return early, such as one raised by that assignment.
                _preventRepeatCall = true;
                slider.value = drawableVariable.numValue;
                slider.minValue = minRange;
                slider.maxValue = maxRange;

                if (isAllowedToApply)
                {
                    SafeValueChangedInvoke(inputField);
                }

                if (drawableVariable.boolValue && OnValueChangeSliderEvent == null)
                {
                    OnValueChangeSliderEvent += OnValueChangeSlider;
                }
            }
            else
            {
                if (isAllowedToApply)
                {
                    SafeValueChangedInvoke(slider);
                }
            }
        }

        public override void UpdateView()
        {
            // The previous setting is saved and restored around the sync, so notifications stay
            // held back only for this refresh. The catch only logs, so an exception still leaves
            // the setting restored.
            bool applySetting = isAllowedToApply;
            isAllowedToApply = false;
            try
            {
                UpdateViewListener(false);
            }
            catch (Exception exp)
            {
                Utils.LogError("SliderViewInstance.UpdateView() error:\n" + exp);
            }

            isAllowedToApply = applySetting;
        }

        private void UpdateInputFieldWithUnitText()
        {
            if (inputField == null)
                return;

            if (inputField.contentType == InputField.ContentType.IntegerNumber)
            {
                // The cast truncates toward zero, so 12.7 is shown as "12" and -3.9 as "-3".
                inputField.text = ((int) drawableVariable.numValue).ToString();
            }
            else
            {
                inputField.text = drawableVariable.numValue.ConcatValue();
            }
        }

        /// <summary>
        /// Scans cachedTransforms in order and returns the first transform whose name matches
        /// exactly, or null when none does.
        /// </summary>
        public RectTransform FindItem(string name)
        {
            int len = cachedTransforms.Length;
            for (int i = 0; i < len; i++)
            {
                RectTransform transform = cachedTransforms[i];
                if (transform.name == name)
                {
                    return transform;
                }
            }
            return null;
        }

        #region IMPLEMENTED_METHODS

        public override void ResetValue()
        {
            // Reads the stored value from the IntNode or FloatNode that matches the variable type.
            // Any other type falls back to the current numValue.
            var varType = drawableVariable.varData.type;
            float restoredValue =
                varType == VAR_TYPE.INT ? (drawableVariable.dataValueNode as IntNode).IntValue
                                            : varType == VAR_TYPE.FLOAT ? (drawableVariable.dataValueNode as FloatNode).FloatValue
                                            : drawableVariable.numValue;
            // Convertible keys assign numValue directly and others go through SetUnconvertedValue.
            // The tween below then targets numValue as it stands after this step.
            if (SettingsController.IsUnitConvertable(drawableVariable.varData.key))
            {
                drawableVariable.numValue = restoredValue;
            }
            else
            {
                drawableVariable.SetUnconvertedValue(restoredValue);
            }

            // Stays false for the 0.15-second OutSine tween and is set back to true in
            // OnEndResetValue.
            isAllowedToApply = false;
            DOTween.To((float val) =>
                {
                    slider.value = val;
                }, 
                slider.value, drawableVariable.numValue, 0.15f).SetEase(Ease.OutSine).OnComplete(OnEndResetValue);
        }

        private event SliderPointerDownDelegate _onSliderPointerDown;
        private event SliderPointerUpDelegate _onSliderPointerUp;
        private event SliderDragStartDelegate _onSliderDragStart;
        private event SliderDraggingDelegate _onSliderDragging;
        private event SliderEndDragDelegate _onSliderEndDrag;
        /// <summary>
        /// As a plain delegate field it can be cleared by assigning null, which UpdateViewListener
        /// and RemoveAllListeners both do.
        /// </summary>
        public Action<VariableViewData, float> OnValueChangeSliderEvent;

        public void OnValueChangeSlider(VariableViewData data, float value)
        {
            DataNode dataValue = data.dataValueNode;
            
            // The incoming value is converted to the base measurement before it is stored in the
            // node and in numValue.
            value = MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(value);
            switch (data.varData.type)
            {
                case VAR_TYPE.INT:
                    IntNode intNode = dataValue as IntNode;
                    // Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 is
                    // stored as 2 and 3.5 as 4. numValue then takes the rounded node value.
                    intNode.IntValue = Convert.ToInt32(value);
                    data.numValue = intNode.IntValue;                                                
                    break;
                case VAR_TYPE.FLOAT:
                    (dataValue as FloatNode).FloatValue = value;
                    data.numValue = value;
                    break;
                default:
                    Utils.LogError("Invalid Slider type");
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Runs when the reset tween completes. It re-enables notifications and raises one through
        /// the input field when there is one, otherwise through the slider.
        /// </summary>
        public void OnEndResetValue()
        {
            isAllowedToApply = true;
            if (inputField != null)
            {
                SafeValueChangedInvoke(inputField);
            }
            else
            {
                SafeValueChangedInvoke(slider);
            }
        }

        public override bool IsFocused()
        {
            // && binds tighter than ||, so this is true when the input field exists and is
            // focused, or when the slider is the EventSystem's selected object.
            return inputField != null && inputField.isFocused
                   || slider != null && EventSystem.current.currentSelectedGameObject == slider.gameObject;
        }

        public override void SetInteractableState(bool state)
        {
            base.SetInteractableState(state);
            if(inputField != null) inputField.interactable = state;
            if(slider != null) slider.interactable = state;
            fieldText.color = state ? new Color32(50, 50, 50, 255) : Color.gray;
        }

        public void AddSliderPointerDownListener(SliderPointerDownDelegate listener)
        {
            // Removing an unknown delegate does nothing, so adding the same listener twice still
            // registers it once.
            RemoveSliderPointerDownListener(listener);
            _onSliderPointerDown += listener;
        }
        
        public void RemoveSliderPointerDownListener(SliderPointerDownDelegate listener)
        {
            _onSliderPointerDown -= listener;
        }
        
        public void AddSliderPointerUpListener(SliderPointerUpDelegate listener)
        {
            RemoveSliderPointerUpListener(listener);
            _onSliderPointerUp += listener;
        }

        public void RemoveSliderPointerUpListener(SliderPointerUpDelegate listener)
        {
            _onSliderPointerUp -= listener;
        }

        public void AddSliderDragStartListener(SliderDragStartDelegate listener)
        {
            RemoveSliderDragStartListener(listener);
            _onSliderDragStart += listener;

            // Registering a drag-start listener also connects this instance to all three static
            // SliderEventTrigger drag events, which RemoveAllListeners unsubscribes. The dragging
            // and end-drag Add methods do not subscribe to them.
            SliderEventTrigger._onSliderDragStart += InvokeSliderBeginDrag;
            SliderEventTrigger._onSliderDragging  += InvokeSliderDrag;
            SliderEventTrigger._onSliderEndDrag   += InvokeSliderEndDrag;
        }
        
        public void RemoveSliderDragStartListener(SliderDragStartDelegate listener)
        {
            _onSliderDragStart -= listener;
        }

        public void AddSliderDraggingListener(SliderDraggingDelegate listener)
        {
            RemoveSliderDraggingListener(listener);
            _onSliderDragging += listener;
        }

        public void RemoveSliderDraggingListener(SliderDraggingDelegate listener)
        {
            _onSliderDragging -= listener;
        }

        public void AddSliderEndDragListener(SliderEndDragDelegate listener)
        {
            RemoveSliderEndDragListener(listener);
            _onSliderEndDrag += listener;
        }

        public void RemoveSliderEndDragListener(SliderEndDragDelegate listener)
        {
            _onSliderEndDrag -= listener;
        }

        public override void RemoveAllListeners()
        {
            base.RemoveAllListeners();
            _onSliderPointerUp =  null;
            _onSliderPointerDown = null;
            SliderEventTrigger._onSliderDragStart -= InvokeSliderBeginDrag;
            SliderEventTrigger._onSliderDragging -= InvokeSliderDrag;
            SliderEventTrigger._onSliderEndDrag  -= InvokeSliderEndDrag;
            _onSliderDragStart = null;
            _onSliderDragging =  null;
            _onSliderEndDrag = null;
            
            OnValueChangeSliderEvent = null;

            // Unity's Object.Destroy takes effect at the end of the current frame, after the
            // static drag events above have already been unsubscribed.
            Object.Destroy(slider.GetComponent<SliderEventTrigger>());
        }

        public void InvokeSliderPointerUp()
        {
            _onSliderPointerUp?.Invoke(drawableVariable);
        }
        
        public void InvokeSliderPointerDown()
        {
            _onSliderPointerDown?.Invoke(drawableVariable);
        }

        public void InvokeSliderBeginDrag(PointerEventData data, GameObject sliderObj)
        {
            // The static events reach every subscribed instance, so this view event is recorded
            // for each of them before the check. The instance listeners run only for the slider
            // that raised the drag.
            MainSystem.AddViewEvent(this, SLIDER_START_DRAG);

            if (sliderObj != slider.gameObject)
                return;

            _onSliderDragStart?.Invoke(drawableVariable);
        }

        public void InvokeSliderDrag(PointerEventData data, GameObject sliderObj)
        {
            MainSystem.AddViewEvent(this, SLIDER_UPDATE_DRAG);

            if (sliderObj != slider.gameObject)
                return;

            _onSliderDragging?.Invoke(drawableVariable);
        }

        public void InvokeSliderEndDrag(PointerEventData data, GameObject sliderObj)
        {
            MainSystem.AddViewEvent(this, SLIDER_END_DRAG);

            if (sliderObj != slider.gameObject)
                return;

            _onSliderEndDrag?.Invoke(drawableVariable);
        }
    }
}
