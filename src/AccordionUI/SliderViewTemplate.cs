/*
 * Builds slider views from a data-node tree and keeps the slider, its optional input field and the
 * bound variable in step. The static Set helpers add optional keyed children under a "slider" view
 * node made by CreateViewData: unit suffix, side texts, side sprites, division count and label
 * flag. The matching extractors read these back. Create checks the variable's data and view node,
 * instantiates the template and fills a SliderViewInstance. It then runs the setup steps that read
 * those children, and wires slider and input-field events so that edits write into the shared
 * VariableViewData and notify the instance.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace AccordionUI
{
    public class SliderViewTemplate : ItemViewTemplate
    {
        /// <summary>
        /// Key that the view node must carry; Create returns null for any other key.
        /// </summary>
        private const string SLIDER_VIEW = "slider";
        /// <summary>
        /// Child of the view node holding the MIN_RANGE and MAX_RANGE float children.
        /// </summary>
        private const string FLOAT_RANGE = "float_range";
        private const string MIN_RANGE = "min";
        private const string MAX_RANGE = "max";

        ///  Variablations of SLIDER
        private const string LEFT_RANGE = "left";
        private const string RIGHT_RANGE = "right";

        /// <summary>
        /// Container keys for side texts and side sprites; each container holds a LEFT_RANGE child
        /// and a RIGHT_RANGE child.
        /// </summary>
        private const string TEXT_RANGE = "text_view_range";
        private const string PHOTO_RANGE = "icon_view_range";

        private const string SLIDER_DIVISION = "slider_division";

        private const string UNIT_SUFFIX = "unit_suffix";
        private const string SLIDER_LABEL = "slider_label";

        /// <summary>
        /// Overwrites the stored min and max in the instance's existing range node. The slider's
        /// own limits stay as they were until SetupSliderRange copies them again. The range node
        /// and both children must already exist, as CreateViewData makes them.
        /// </summary>
        public static void ChangeRangeNode(SliderViewInstance instance, float minRange, float maxRange) 
        {
            var floatRangeNode = instance.drawableVariable.viewNode.FindChild<DataNode>(FLOAT_RANGE);
            FloatNode rangeNode = floatRangeNode.FindChild<FloatNode>(MIN_RANGE);
            rangeNode.FloatValue = minRange;

            rangeNode = floatRangeNode.FindChild<FloatNode>(MAX_RANGE);
            rangeNode.FloatValue = maxRange;
        }

        private static DataNode CreateRangeNode(float minRange, float maxRange)
        {
            var floatRangeNode = DataNode.Create(FLOAT_RANGE);
            floatRangeNode.AddChild(FloatNode.CreateFloatNode(MIN_RANGE, minRange));
            floatRangeNode.AddChild(FloatNode.CreateFloatNode(MAX_RANGE, maxRange));
            return floatRangeNode;
        }

        private static void ExtractRangeFromNode(DataNode node, out float minRange, out float maxRange)
        {
            // Both children are dereferenced directly, so a range node lacking either key fails
            // here rather than returning defaults.
            minRange = node.FindChild<FloatNode>(MIN_RANGE).FloatValue;
            maxRange = node.FindChild<FloatNode>(MAX_RANGE).FloatValue;
        }

        /// <summary>
        /// Reports whether a unit suffix was stored; when it is absent, the method returns false
        /// and unit is left as an empty string.
        /// </summary>
        private static bool TryExtractUnit(DataNode node, out string unit)
        {
            unit = "";

            if (false == node.HasChild<DataNode>(UNIT_SUFFIX))
            {
                return false;
            }

            unit = node.FindChild<StringNode>(UNIT_SUFFIX).StrValue;

            return true;
        }

        /// <summary>
        /// Appends the suffix that Create copies into viewInstance.unit, where it is joined to the
        /// value shown in the input field.
        /// </summary>
        public static void SetViewWithUnit(DataNode dataNode, string unit)
        {
            dataNode.AddChild(StringNode.CreateStringNode(UNIT_SUFFIX, unit));
        }

        /// <summary>
        /// Adds a container whose two strings SetupSideTexts writes into the "left_text" and
        /// "right_text" items.
        /// </summary>
        public static void SetViewsWithSideTexts(DataNode dataNode, string left, string right)
        {
            var textRange = DataNode.Create(TEXT_RANGE);
            textRange.AddChild(StringNode.CreateStringNode(LEFT_RANGE, left));
            textRange.AddChild(StringNode.CreateStringNode(RIGHT_RANGE, right));

            dataNode.AddChild(textRange);
        }

        /// <summary>
        /// Returns false with both outputs null when no side-text container exists.
        /// </summary>
        public static bool TryExtractSideText(DataNode node, out string left, out string right)
        {
            left = null;
            right = null;

            // variations of slider

            if (node.HasChild<DataNode>(TEXT_RANGE))
            {
                DataNode textRange = node.FindChild<DataNode>(TEXT_RANGE);
                left = textRange.FindChild<StringNode>(LEFT_RANGE).StrValue;
                right = textRange.FindChild<StringNode>(RIGHT_RANGE).StrValue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a container whose two sprites SetupSideIcons places on the "left_img" and
        /// "right_img" items.
        /// </summary>
        public static void SetViewWithSidePhoto(DataNode dataNode, Sprite left, Sprite right)
        {
            var photoRange = DataNode.Create(PHOTO_RANGE);
            photoRange.AddChild(SpriteNode.CreateSpriteNode(LEFT_RANGE, left));
            photoRange.AddChild(SpriteNode.CreateSpriteNode(RIGHT_RANGE, right));

            dataNode.AddChild(photoRange);
        }

        public static bool TryExtractSidePhoto(DataNode node, out Sprite left, out Sprite right)
        {
            left = null;
            right = null;

            if (node.HasChild<DataNode>(PHOTO_RANGE))
            {
                DataNode photoRange = node.FindChild<DataNode>(PHOTO_RANGE);
                left = photoRange.FindChild<SpriteNode>(LEFT_RANGE).sprite;
                right = photoRange.FindChild<SpriteNode>(RIGHT_RANGE).sprite;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores how many equal segments SetupDividers splits the fill area into.
        /// </summary>
        public static void SetViewWithDivision(DataNode dataNode, int division)
        {
            dataNode.AddChild(IntNode.CreateIntNode(SLIDER_DIVISION, division));
        }

        public static bool TryExtractDivider(DataNode node, out int divisor)
        {
            // -1 marks "no division" when the child is missing; callers check the return value
            // instead.
            divisor = -1;

            if (node.HasChild<IntNode>(SLIDER_DIVISION))
            {
                divisor = node.FindChild<IntNode>(SLIDER_DIVISION).IntValue;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores a true flag that SetUpSliderLabel needs before it shows the "SliderLabel" item.
        /// </summary>
        public static void SetViewWithSliderLabel(DataNode dataNode)
        {
            dataNode.AddChild(BoolNode.CreateBoolNode(SLIDER_LABEL, true));
        }

        /// <summary>
        /// Root of every slider view node. The optional Set helpers append to the node returned
        /// here before it is used as the variable's viewNode.
        /// </summary>
        public static DataNode CreateViewData(float minRange, float maxRange)
        {
            DataNode viewData = DataNode.Create(SLIDER_VIEW);
            viewData.AddChild(CreateRangeNode(minRange, maxRange));
            return viewData;
        }

        /// <summary>
        /// Copies the stored range into the UI slider. For example, CreateViewData(0, 100) gives
        /// minValue 0 and maxValue 100. The -1 initial values are always replaced by the out
        /// parameters.
        /// </summary>
        public static void SetupSliderRange(SliderViewInstance viewInstance)
        {
            float minRange = -1;
            float maxRange = -1;
            DataNode node = viewInstance.drawableVariable.viewNode.FindChild<DataNode>(FLOAT_RANGE);
            SliderViewTemplate.ExtractRangeFromNode(node, out minRange, out maxRange);

            viewInstance.slider.minValue = minRange;
            viewInstance.slider.maxValue = maxRange;
        }

        /// <summary>
        /// Stops at the first missing holder, so when "left_text" is absent the right text is not
        /// set either.
        /// </summary>
        private static void SetupSideTexts(SliderViewInstance viewInstance)
        {
            if (TryExtractSideText(viewInstance.drawableVariable.viewNode, out string left, out string right) == false)
            {
                return;
            }

            UnityEngine.RectTransform leftHolder = viewInstance.FindItem("left_text");
            if (leftHolder == null)
            {
                return;
            }

            leftHolder.GetComponent<UnityEngine.UI.Text>().text = left;

            UnityEngine.RectTransform rightHolder = viewInstance.FindItem("right_text");
            if (rightHolder == null)
            {
                return;
            }

            rightHolder.GetComponent<UnityEngine.UI.Text>().text = right;
        }

        /// <summary>
        /// Same early-exit order as SetupSideTexts: a missing "left_img" also leaves the right
        /// sprite unset.
        /// </summary>
        private static void SetupSideIcons(SliderViewInstance viewInstance)
        {
            if (TryExtractSidePhoto(viewInstance.drawableVariable.viewNode, out Sprite left, out Sprite right) == false)
            {
                return;
            }

            UnityEngine.RectTransform leftIcon = viewInstance.FindItem("left_img");
            if (leftIcon == null)
            {
                return;
            }

            leftIcon.GetComponent<UnityEngine.UI.Image>().sprite = left;

            UnityEngine.RectTransform rightIcon = viewInstance.FindItem("right_img");
            if (rightIcon == null)
            {
                return;
            }

            rightIcon.GetComponent<UnityEngine.UI.Image>().sprite = right;
        }

        /// <summary>
        /// Gives the track and the fill the same rounded sprite, each inset 3 units at top and
        /// bottom while keeping its horizontal offsets. The track is tinted with the inactive theme
        /// color and the fill with the active one.
        /// </summary>
        private static void SetUpUITheme(SliderViewInstance viewInstance)
        {
            RectTransform backGround = viewInstance.FindItem("Background");
            if (backGround != null)
            {
                var backGroundSprite = Resources.Load<Sprite>("Sprites/roundbox_64x64");
                var backGroundImage = backGround.GetComponent<Image>();
                backGroundImage.sprite = backGroundSprite;
                backGround.offsetMin = new Vector2(backGround.offsetMin.x, 3);
                backGround.offsetMax = new Vector2(backGround.offsetMax.x, -3);
                backGroundImage.color = UITheme.inactive_color.color;
            }

            RectTransform fillGround = viewInstance.FindItem("Fill");
            if (fillGround != null)
            {
                var fillGroundSprite = Resources.Load<Sprite>("Sprites/roundbox_64x64"); 
                var fillGroundImage = fillGround.GetComponent<Image>();
                // The fill image is enabled explicitly, so it is drawn even if the template ships
                // it disabled.
                fillGroundImage.enabled = true;
                fillGroundImage.sprite = fillGroundSprite;
                
                fillGround.offsetMin = new Vector2(fillGround.offsetMin.x, 3);
                fillGround.offsetMax = new Vector2(fillGround.offsetMax.x, -3);
                fillGroundImage.color = UITheme.active_color.color;
            }
        }

        /// <summary>
        /// Hides the label first, so it shows only when a view node exists and carries a true label
        /// flag.
        /// </summary>
        private static void SetUpSliderLabel(SliderViewInstance viewInstance)
        {
            RectTransform slider_label = viewInstance.FindItem("SliderLabel");
            if (slider_label == null)
            {
                Debug.Log("Cannot find slider transform");
                return;
            }

            //default off
            slider_label.gameObject.SetActive(false);

            // node can be null
            DataNode node = viewInstance.drawableVariable.viewNode;
            if (node == null )
            {
                Debug.Log("No node for the slider label");
                return;
            }

            if (false == TryExtractSliderLabel(node))
            {
                return;
            }

            // enable element
            slider_label.gameObject.SetActive(true);
        }
    
        /// <summary>
        /// Returns the stored flag itself, so a stored false behaves like a missing flag.
        /// </summary>
        private static bool TryExtractSliderLabel(DataNode node)
        {
            if (!node.HasChild<BoolNode>(SLIDER_LABEL))
            {
                return false;
            }

            return node.FindChild<BoolNode>(SLIDER_LABEL).BoolValue;
        }
    
        /// <summary>
        /// Makes a 20x20 white marker anchored to the bottom-left of the holder, with pivot (0.25,
        /// 0) at the anchor. The parent is set before the anchors and position are assigned, so
        /// those final values win over any kept world placement.
        /// </summary>
        private static UnityEngine.UI.Image DrawDivider(Transform holder)
        {
            var sprite = UnityEngine.Resources.Load<Sprite>("Sprites/roundBtn");

            GameObject divider = new GameObject("Divider");
            Image divImage = divider.AddComponent<Image>();
            divImage.sprite = sprite;
            divImage.color = Color.white;

            divImage.rectTransform.sizeDelta = new Vector2(20, 20);

            divider.transform.SetParent(holder, true);

            divImage.rectTransform.anchorMin = divImage.rectTransform.anchorMax = new Vector2(0, 0);
            divImage.rectTransform.pivot = new Vector2(0.25f, 0.0f);
            divImage.rectTransform.anchoredPosition = Vector2.zero;

            return divImage; 
        }

        /// <summary>
        /// Lays a holder over the whole "Fill Area". Its HorizontalLayoutGroup force-expands each
        /// of the divisor cells to equal width, and each cell gets a marker at its left edge. The
        /// last cell also gets one at its right edge, so there are divisor+1 markers. For example,
        /// divisor 4 puts markers at 0, 1/4, 1/2, 3/4 and 1 of the width. A divisor of 0 or less
        /// leaves an empty holder.
        /// </summary>
        private static void SetupDividers(SliderViewInstance viewInstance)
        {
            if (SliderViewTemplate.TryExtractDivider(viewInstance.drawableVariable.viewNode, out int divisor) == false)
            {
                return;
            }

            RectTransform fillArea = viewInstance.FindItem("Fill Area");
            if (fillArea == null)
            {
                return;
            }

            GameObject divHolder = new GameObject("DividerHolder");
            RectTransform divHolderRect = divHolder.AddComponent<RectTransform>();
            var divGroup = divHolder.AddComponent<HorizontalLayoutGroup>();
            divGroup.childControlHeight = true;
            divGroup.childControlWidth = true;
            divGroup.childForceExpandHeight = true;
            divGroup.childForceExpandWidth = true;

            divHolder.transform.SetParent(fillArea);

            divHolderRect.anchorMin = Vector2.zero;
            divHolderRect.anchorMax = Vector2.one;
            divHolderRect.offsetMin = divHolderRect.offsetMax = Vector2.zero;
         
            for (int i = 0; i < divisor; i++)
            {
                GameObject divParent = new GameObject("DividerParent");
                RectTransform divImageParent = divParent.AddComponent<RectTransform>();
                divParent.transform.SetParent(divHolderRect);

                DrawDivider(divImageParent);
 
                if (divisor - 1 == i)
                {
                    //  The last Divider for ending
                 Image div =  DrawDivider(divImageParent);
   
                    // Moves this extra marker's anchor to the bottom-right so it closes the final
                    // segment.
                    div.rectTransform.anchorMin = div.rectTransform.anchorMax = new Vector2(1, 0);
                    div.rectTransform.anchoredPosition = Vector2.zero;
                }
            }
        }

        /// <summary>
        /// Does nothing when the template has no InputField.
        /// </summary>
        private static void SetupInputField(SliderViewInstance viewInstance)
        {
            if (viewInstance.inputField == null)
            {
                return;
            }

            VariableViewData data = viewInstance.drawableVariable;
            UnityEngine.UI.InputField inputFields = viewInstance.inputField;
            UnityEngine.UI.Slider slider = viewInstance.slider;

            InputFieldTemplate.ApplyTouchScreenKeyboardType(viewInstance);
            InputFieldTemplate.ApplyInputFieldContentType(viewInstance);

            inputFields.characterLimit = 10;
            // The initial text is the current numeric value, passed through the unit conversion
            // controller and joined with the instance's unit.
            inputFields.text = MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(data.numValue).ConcatValueAndUnit(viewInstance.unit);
            // Runs when editing ends. Text that is empty or fails float.TryParse leaves numValue
            // unchanged, but the view is still refreshed and the event still raised.
            inputFields.onEndEdit.AddListener((str) =>
            {
                if (data.interactable == false)
                {
                    return;
                }

                float res = 0;

                if (str.Length > 0)
                {
                    if (float.TryParse(str, out res))
                    {
                        // When boolValue is false, the input is clamped to the slider's limits as
                        // read at edit time; with a 0..100 range, typing 150 stores the converted
                        // 100. When boolValue is true, the value passes unclamped.
                        data.numValue = MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(data.boolValue ? res : Mathf.Clamp(res, slider.minValue, slider.maxValue)); 
                    }
                }

                if (data.boolValue && viewInstance.preventRepeatCall)
                {
                    viewInstance.preventRepeatCall = false;
                }

                // false here, unlike the true passed from the slider's own value listener.
                viewInstance.UpdateViewListener(false);

                // Raises "ON_END_EDIT" for this instance before focus leaves the field.
                MainSystem.AddViewEvent(viewInstance, "ON_END_EDIT");
                inputFields.DeactivateInputField();
            });
        }
        
        /// <summary>
        /// Returns null when an INT or FLOAT variable's value node has the wrong node type, or when
        /// the view node was not made by CreateViewData.
        /// </summary>
        public override ViewInstance Create(VariableViewData data)
        {
            DataNode node = data.dataValueNode;
            if (data.varData.type == VAR_TYPE.FLOAT && false == (node is FloatNode))
            {
               Debug.Log("Unable to Create Slider with inconsistent float data types");
                return null;
            }

            if (data.varData.type == VAR_TYPE.INT && false == (node is IntNode))
            {
                Debug.Log("Unable to Create Slider with inconsistent int data types");
                return null;
            }

            // this need to be done firs before making the root
            if (data.viewNode.key != SLIDER_VIEW)
            {
               Debug.Log("Unable to Determine View Without SliderView");
                return null;
            }

            GameObject root = GameObject.Instantiate(template);
            Text fieldText = root.GetComponentInChildren<UnityEngine.UI.Text>();
            fieldText.text = data.shownName;

            ApplyTextTheme.ApplyFieldLabelTheme(fieldText);

            UnityEngine.UI.Slider slider = root.GetComponentInChildren<UnityEngine.UI.Slider>();

            SliderViewInstance viewInstance = ViewInstance.Create<SliderViewInstance>(root, data);
            viewInstance.inputField = viewInstance.view.GetComponentInChildren<UnityEngine.UI.InputField>();
            viewInstance.slider = slider;
            viewInstance.fieldText = fieldText;
            if (viewInstance.inputField != null)
            {
                viewInstance.inputField.SetNavigationMode(Navigation.Mode.None);
            }
            // Snapshot taken with inactive children included; the divider objects created later by
            // SetupDividers are not in this array.
            viewInstance.cachedTransforms = root.GetComponentsInChildren<RectTransform>(true);

            if (TryExtractUnit(viewInstance.drawableVariable.viewNode, out string unit))
            {
                viewInstance.unit = unit;
            }

            // Set up before the range is applied; this is harmless because the clamp reads
            // slider.minValue and maxValue only when an edit ends.
            SetupInputField(viewInstance);

            // Every range, divider, side-content, theme and label step needs a slider in the
            // template; without one the instance still gets the label text and input field.
            if (slider != null)
            {
                SetUpSliderLabel(viewInstance);
                SetupSliderRange(viewInstance);
                SetupDividers(viewInstance);
                SetupSideTexts(viewInstance);
                SetupSideIcons(viewInstance);
                SetUpUITheme(viewInstance);
            }
          
            if (slider != null)
            {
                //  Force Background Raycaster on Draggable Range
               slider.gameObject.AddComponent<Image>().color = Color.clear;

                var interractableEvent = slider.gameObject.AddComponent<SimpleSelectableEvent>();
                SliderEventTrigger sliderObjEventTrigger = slider.gameObject.AddComponent<SliderEventTrigger>();
                sliderObjEventTrigger.RemoveSliderListener();
                sliderObjEventTrigger.sliderObj = slider.gameObject;
                
                if (slider != null)
                {
                    slider.SetNavigationMode(Navigation.Mode.None);
                }
                slider.BindSelectableColor();
                var colorblock = slider.colors;
                // Disabled tint is the inactive theme color moved 95% toward gray.
                colorblock.disabledColor = Color.Lerp(UITheme.inactive_color.color, Color.gray, 0.95f);
                slider.colors = colorblock;

                // Set before any value listener is added below, so this initial value raises no
                // OnValueChangeSliderEvent.
                slider.value = data.numValue;
                viewInstance.SetInteractableState(data.interactable);
                // Every value notification goes through this event, which first reaches the
                // instance's own OnValueChangeSlider handler.
                viewInstance.OnValueChangeSliderEvent += viewInstance.OnValueChangeSlider;

                Action<float> onValueChanged = (float v) =>
                {
                    viewInstance.OnValueChangeSliderEvent?.Invoke(data, v);
                };

                // Slider moves are forwarded only while the variable is interactable, then the
                // view is refreshed.
                slider.onValueChanged.AddListener((float val) =>
                {
                    if (data.interactable)
                    {
                        onValueChanged(val);
                        viewInstance.UpdateViewListener(true);
                    }
                });

                // On press, the instance is notified and selection is cleared, so the slider does
                // not keep focus.
                interractableEvent.onDown += () =>
                {
                    if (data.interactable)
                    {
                        viewInstance.InvokeSliderPointerDown();
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                };

                // On release, the final value is raised once more before the pointer-up
                // notification.
                interractableEvent.onUp += () =>
                {
                    if (data.interactable)
                    {
                        onValueChanged(slider.value);
                        viewInstance.InvokeSliderPointerUp();
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                };
            }

            // Integer variables snap the slider to whole numbers.
            if (data.varData.type == VAR_TYPE.INT && slider != null)
            {
                slider.wholeNumbers = true;
            }

            return viewInstance;
        }
    }
}
