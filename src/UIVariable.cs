/*
 * Builds a resizable accordion panel of numeric slider inputs and adds split-level floor-height
 * handling for rooms. Callers first register slider settings with SetSliderReference, keyed by
 * size. GenerateMainContent then turns each setting into a VariableViewData, creates one view
 * instance per variable, and places each in a grid. The instances dictionary built there is what
 * the listener registration methods, UpdateViewInstance and Clean work on. Clean empties the
 * setting, variable and instance dictionaries, so the next build starts from nothing.
 * SelectElementSplitLevelHandler is a separate static helper that binds a room's floor height
 * offset to a "Split Level Height" slider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Linq;
using AccordionUI;

[Serializable]
[CreateAssetMenu(fileName = "SelectElementResizeViewHandler", menuName = "Select Elements/Resize View Handler", order = 100)]
public class SelectElementResizeViewHandler : SelectElementViewHandler
{
	private RectTransform templatesHolder;
	private SelectElementGrid mainGrid;

	/// <summary>
	/// Exposes the view instances created by GenerateMainContent; it is empty before a build and
	/// after Clean.
	/// </summary>
	public IEnumerable<ViewInstance> viewInstances
	{
		get
		{
			return instances.Values as IEnumerable<ViewInstance>;
		}
	}
	/// <summary>
	/// Keyed by the size key's string form; the insert in GenerateDrawableVariable throws on a
	/// duplicate key, so this must be cleared before the panel is built again.
	/// </summary>
	private Dictionary<string, VariableViewData> variables = new Dictionary<string, VariableViewData>();
	/// <summary>
	/// Filled by GenerateMainContent and keyed by each variable's data node key.
	/// </summary>
	private Dictionary<string, ViewInstance> instances = new Dictionary<string, ViewInstance>();

	public delegate void ValueChangedDelegate (SelectElementResizeViewHandler viewHandler, Component uiElement, VariableViewData drawableVariable);

	/// <summary>
	/// Wraps the listener so that every callback also receives this handler as its first argument.
	/// The same wrapping is used by the slider pointer and drag registration methods below.
	/// </summary>
	public void AddViewInstancesListener (ValueChangedDelegate listener)
	{
		ViewInstanceHelper.AddViewInstancesListener(instances, delegate (Component uiElement, VariableViewData drawableVariable)
		{
			listener.Invoke(this, uiElement, drawableVariable);
		});
	}

	public delegate void SliderPointerDownDelegate(SelectElementResizeViewHandler viewHandler, VariableViewData variableViewData);

    public void AddSliderViewInstancesPointerDownListener(SliderPointerDownDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesPointerDownListener(instances, delegate (VariableViewData variableViewData)
        {
            listener.Invoke(this, variableViewData);
        });
    }

    public delegate void SliderPointerUpDelegate(SelectElementResizeViewHandler viewHandler, VariableViewData variableViewData);

    public void AddSliderViewInstancesPointerUpListener(SliderPointerUpDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesPointerUpListener(instances, delegate (VariableViewData variableViewData)
        {
            listener.Invoke(this, variableViewData);
        });
    }

    public delegate void SliderStartDragDelegate(SelectElementResizeViewHandler viewHandler, VariableViewData variableViewData);

    public void AddSliderViewInstancesDragStartListener(SliderStartDragDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesDragStartListener(instances, delegate (VariableViewData variableViewData)
        {
            listener.Invoke(this, variableViewData);
        });
    }

    public delegate void SliderDraggingDelegate(SelectElementResizeViewHandler viewHandler, VariableViewData variableViewData);

    public void AddSliderViewInstancesDraggingtListener(SliderDraggingDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesDraggingListener(instances, delegate (VariableViewData variableViewData)
        {
            listener.Invoke(this, variableViewData);
        });
    }

    public delegate void SliderEndDragDelegate(SelectElementResizeViewHandler viewHandler, VariableViewData variableViewData);

    public void AddSliderViewInstancesEndDragListener(SliderEndDragDelegate listener)
    {
        ViewInstanceHelper.AddSliderViewInstancesEndDragListener(instances, delegate (VariableViewData variableViewData)
        {
            listener.Invoke(this, variableViewData);
        });
    }

    /// <summary>
    /// Holds one slider's settings between SetSliderReference and the panel build.
    /// </summary>
    private class SliderRef
    {
        public SizeEvaluator.SIZE key { get; private set; }
        public string label { get; internal set; }
        public float value { get; internal set; }
        public float min { get; internal set; }
        public float max { get; internal set; }
        public string unit { get; internal set; }
        public bool interactable { get; internal set; }
        public bool useMaxValue { get; internal set; }

        public SliderRef(SizeEvaluator.SIZE key, string label, float value, float min, float max, string unit, bool interactable, bool useMaxValue = true)
        {
            this.key = key;
            this.label = label;
            this.value = value;
            this.min = min;
            this.max = max;
            // The unit comes from UnitConversionController's current unit, not from the
            // constructor argument.
            this.unit = MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit();
            this.interactable = interactable;
            this.useMaxValue = useMaxValue;
        }
    }

    /// <summary>
    /// One entry per size key; SetResizeReference creates a variable from each entry.
    /// </summary>
    private Dictionary<SizeEvaluator.SIZE, SliderRef> sliderRefDictionary = new Dictionary<SizeEvaluator.SIZE, SliderRef>();

    /// <summary>
    /// The first call for a key stores a new entry. Later calls update the stored entry and, once a
    /// variable exists for that key, rebuild the variable's node and slider range. Value and max
    /// pass through UnitConversionController before they are stored.
    /// </summary>
    public void SetSliderReference(SizeEvaluator.SIZE key, string label, float value, float min, float max, string unit, bool interactable = true, bool useMaxValue = false)
    {
        // When both value and min are near zero, both are set to exactly 0 so that tiny nonzero
        // values do not reach the slider.
        if (Utils.AlmostZero(value)
            && Utils.AlmostZero(min))
        {
            min = value = 0.0f;
        }
        if (!sliderRefDictionary.ContainsKey(key))
        {
            sliderRefDictionary.Add(key, new SliderRef(key, label, MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(value), min, MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(max), unit, interactable, useMaxValue));
            return;
        }

        // note: update the reference
        SliderRef reference = sliderRefDictionary[key];
        reference.value = MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(value);
        reference.min = min;
        reference.max = MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(max);
        reference.useMaxValue = useMaxValue;
        // A variable exists only after GenerateMainContent has run and before Clean, so an update
        // made outside that window changes only the stored entry.
        if (variables.ContainsKey(key.ToString()))
        {
            VariableViewData variableViewData = variables[key.ToString()];
            FloatNode node = FloatNode.CreateFloatNode(key.ToString(), value);
            variableViewData.viewNode = SliderViewTemplate.CreateViewData(min, max);
            variableViewData.dataValueNode = node;
            variableViewData.numValue = node.FloatValue;
            variableViewData.boolValue = useMaxValue;
        }
    }

    /// <summary>
    /// Runs at the start of GenerateMainContent. For each stored setting it creates one float
    /// variable in the Movement section and applies the setting's unit to the slider view.
    /// </summary>
    private void SetResizeReference()
    {
        foreach (SliderRef sliderRef in sliderRefDictionary.Values)
        {
            VariableViewData drawableVariable = GeneretaResizeView(sliderRef.key.ToString(), sliderRef.label , sliderRef.min, sliderRef.max, sliderRef.value, sliderRef.interactable, sliderRef.useMaxValue);
            drawableVariable.SetSection(SettingSectionHelper.Movement);
            SliderViewTemplate.SetViewWithUnit(drawableVariable.viewNode, sliderRef.unit);
        }
    }

    // these methods generate drawable input data
    private VariableViewData GeneretaResizeView(string varKey, string shownName, float min, float max, float value, bool interactable, bool useMaxValue = false, string viewerKey = "slider_normal")
    {
        // The viewer key defaults to "slider_normal", and GenerateMainContent looks this key up in
        // the drawer pool.
        VariableViewData drawableVariable = GenerateDrawableVariable(varKey, viewerKey, VAR_TYPE.FLOAT, shownName, value, interactable, useMaxValue);
        drawableVariable.viewNode = SliderViewTemplate.CreateViewData(min, max);
        return drawableVariable;
    }

	/// <summary>
	/// Creates the variable, gives it a float node holding the value, and registers it in variables
	/// under varKey. The bool value carries the useMaxValue flag.
	/// </summary>
	private VariableViewData GenerateDrawableVariable(string varKey, string drawer, VAR_TYPE varType, string shownName, float value, bool interactable, bool useMaxValue = false)
    {
        VariableViewData drawableVariable = new VariableViewData();
        drawableVariable.varData.key = varKey;
        drawableVariable.varData.type = varType;
        drawableVariable.SetShownName(shownName);
        drawableVariable.SetVariableViewer(drawer);
        FloatNode node = FloatNode.CreateFloatNode(varKey, value);
        drawableVariable.dataValueNode = node;
        drawableVariable.numValue = node.FloatValue;
        drawableVariable.boolValue = useMaxValue;
        drawableVariable.interactable = interactable;
        variables.Add(varKey, drawableVariable);
        return drawableVariable;
    }

    /// <summary>
    /// Variables come from the stored slider settings. Each variable is checked and then turned
    /// into a view instance. A variable is skipped, with a logged error, when its type is not
    /// FLOAT, INT or BOOL, when no drawer exists for its viewer key, or when its instance has no
    /// view.
    /// </summary>
    protected override RectTransform GenerateMainContent()
	{
        SetResizeReference();
        mainGrid = GenerateGrid(mcCellSize, mcCellSpacing, mcPadding);
        deployedContents[0] = mainGrid;
        Dictionary<string, ItemViewTemplate> viewerMap = AccordionViewInstanceManager.Instance.drawers; // pool of all native input objects
        int variableIndex = 0;
        foreach (VariableViewData drawableVariable in variables.Values)
		{
            VAR_TYPE variableType = drawableVariable.varData.type;
            if (variableType != VAR_TYPE.FLOAT && variableType != VAR_TYPE.INT && variableType != VAR_TYPE.BOOL)
			{
				Utils.LogError(string.Format("Variable: '{0}' has unsupported variable type", drawableVariable.varData.key));
                continue;
			}

			if (!viewerMap.ContainsKey(drawableVariable.variableView))
			{
				Utils.LogError(string.Format("Unable to find Drawer for DrawType: {0}", drawableVariable.variableView));
                continue;
			}
            ViewInstance viewInstance = AccordionViewInstanceManager.Instance.CreateViewInstance(null, drawableVariable);
            GameObject drawable = viewInstance.view; // this object is from AccordionViewInstanceManager -> view
            if (drawable == null)
			{
				Utils.LogError(string.Format("Variable: '{0}' has unsupported drawable", drawableVariable.varData.key));
                continue;
			}

            instances[drawableVariable.dataValueNode.key] = viewInstance;

			// Switches each instance's input field to the custom number pad and attaches the
			// current unit to its edit handling.
			APEXInputField apexField = SelectElementExtensions.SetInputFieldToNumpad(viewInstance);
            apexField.SetToNumberPadCustom();
            ApexInputFieldExtension.AddEditValueProtocol(apexField, MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit());
            CameraController controller = CameraController.self;
            // On each update, when the Leica device is connected and reports a changed distance,
            // the field text is set to that distance rounded to three decimals, for example
            // 2.34567 becomes "2.346". The controller's reset methods are then called.
            apexField.AddOnUpdateListener(delegate () {
                if (controller.leica.IsConnected && controller.leica.IsDistanceChanged())
                {
                    apexField.inputField.text = Math.Round(controller.leica.GetDistance(), 3).ToString();
                    controller.leica.IsEqualSignTriggered();
                    controller.leica.ResetTrackers();
                    controller.leica.ResetChangedFlags();
                }
            });

            // Stretches the view to fill its grid cell with zero offsets.
            RectTransform mainRect = drawable.transform as RectTransform;
            UIHelper.ChangeAnchor(mainRect, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
			UIHelper.SetRectOffsetMax(mainRect, Vector2.zero, false);
			UIHelper.SetRectOffsetMin(mainRect, Vector2.zero, false);
            mainGrid.AddContent(mainRect);
			variableIndex++;
		}

        // When the handler's object belongs to an opening, that opening's bay is toggled open and
        // a copy of the current instances is passed to the in-bay objects.
        var opening = CameraController.GetOpening(GetGameObject());
        if (opening != null)
        {
            var curViewInstances = new List<ViewInstance>(viewInstances);
            MainSystem.inBayObjects.OnBayToggleOpen(opening.bay);
            MainSystem.inBayObjects.OnAccordionOpened(this, curViewInstances.ToArray());
        }

        return (mainGrid.transform as RectTransform);
	}

    /// <summary>
    /// Forces a layout rebuild first so that the child count and cell size are current. The height
    /// is then the cell height times the child count plus the top and bottom padding. For example,
    /// 3 children with 60-unit cells and 10 units of padding on each side give 200.
    /// </summary>
    protected override void OnUpdateMainContentViewData()
	{
         SectionViewData mainContent = sectionViewDataArray[0];
         Component contents = deployedContents[0] as Component;
         LayoutRebuilder.ForceRebuildLayoutImmediate(contents.transform as RectTransform);
         GridLayoutGroup mainContentGrid = contents.GetComponent<GridLayoutGroup>();
         int numChild = contents.transform.childCount;
         float height = mainContentGrid.cellSize.y * numChild
             + mainContentGrid.padding.top
             + mainContentGrid.padding.bottom;
         mainContent.SetHeight(height);
	}

    protected override void OnUpdateInformationViewData()
	{
	}

    protected override void OnUpdateSubContent1ViewData()
	{
	}

	/// <summary>
	/// Refreshes every instance. For each slider instance, it also replays the end-edit event with
	/// the variable's current number.
	/// </summary>
	public void UpdateViewInstance()
	{
		foreach (var viewInstance in this.instances.Values)
		{
			viewInstance.UpdateView();
            SliderViewInstance sliderViewInstance = viewInstance as SliderViewInstance;
			if (sliderViewInstance != null)
			{
                // this is a dirty trick - solution for unknown conversion error
                bool isAllowedToApply = sliderViewInstance.isAllowedToApply;
                sliderViewInstance.isAllowedToApply = false;
                try
                {
                    sliderViewInstance.inputField.onEndEdit.Invoke(sliderViewInstance.drawableVariable.numValue.ToString());
                }
                catch (Exception e)
                {
                    Utils.LogError("SelectElementResizeViewHandler.UpdateViewInstance() error:\n" + e);
                }
                sliderViewInstance.isAllowedToApply = isAllowedToApply;
			}
		}
	}

    /// <summary>
    /// Besides the base cleanup, this destroys the input views placed in the grid. The dictionaries
    /// are kept, and Clean empties those.
    /// </summary>
    public override void CleanContents()
    {
        base.CleanContents();
        if (mainGrid != null)
        {
            mainGrid.gameObject.DestroyChildren(); //remove all input fields
        }
    }

    public override void Clean()
	{
        base.Clean();
		// Listeners are removed before the instances are cleared, because the removal works on the
		// instances dictionary.
		AccordionUI.ViewInstanceHelper.RemoveAllListeners(instances);
		instances.Clear();
		variables.Clear();
        sliderRefDictionary.Clear();
	}
}

public class SelectElementSplitLevelHandler
{
	/// <summary>
	/// Expects a SelectElementFreeViewHandler whose instance map contains a "Split Level Height"
	/// slider. The setup is deferred until a post-mesh callback on the camera's post-render
	/// controller.
	/// </summary>
	public static void OnSplitLevelOpen(SelectElementViewHandler viewHandler)
	{
		var floorViewHandler = viewHandler as SelectElementFreeViewHandler;
		var viewInstancesMap = floorViewHandler.viewInstanceMap;

		Action callbackAfterGlobalFrameBufferRestore = delegate ()
		{
			var room = CameraController.self.GetSelectedRoom();
			// When no room is selected, the slider is left unchanged and no listener is added.
			if (room == null) { return; }

			var heightInput = viewInstancesMap["Split Level Height"] as SliderViewInstance;

			SelectElementExtensions.SetInputFieldToNumpad(heightInput);

			heightInput.drawableVariable.numValue = room.floorHeightOffset;
			heightInput.UpdateView();
											
            // The upper bound is 80% of the storey ceiling height. For example, a ceiling of 3.0
            // gives a slider range of 0 to 2.4.
            float halfHeightOfRoom = room.storey.ceilingHeight - room.storey.ceilingHeight*0.20f;

			heightInput.UpdateSliderRange(0f, halfHeightOfRoom);
			floorViewHandler.AddListener(OnRoomHeightChanged);
			
		};

		CameraController.self.postRenderController.AddPostMeshCallbacks(callbackAfterGlobalFrameBufferRestore);
	}

	/// <summary>
	/// Records a FloorHeight undo entry for the room before writing the slider's base value to its
	/// floor height offset.
	/// </summary>
	public static void OnRoomHeightChanged(SelectElementFreeViewHandler viewHandler, Component uiElement, VariableViewData drawableVariable)
	{
		var room = CameraController.self.GetSelectedRoom();
		if (room == null) { return; }

		UndoAction.Add(UndoType.FloorHeight, room.gameObject);
		room.floorHeightOffset = drawableVariable.baseValue;
	}

	public static void OnSplitLevelClose(SelectElementViewHandler viewHandler)
	{
		// Removes the same static method that OnSplitLevelOpen added as a listener.
		SelectElementExtensions.RemoveListener(viewHandler, OnRoomHeightChanged);
	}
}
