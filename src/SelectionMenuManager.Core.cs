/*
 * Runs one selection panel as a singleton: it shows opener toggles for a selection group, opens
 * one view handler's accordion at a time, and routes that handler's resize events to
 * ResizeHandler. Awake builds the SelectionView and fills its view handler map from Resources.
 * Start then wires every opener toggle to OnOpenerToggleValueChanged. Show, hide and panel
 * position are handed to delegates that other code registers, and the apply-to dropdown options
 * call back with whichever handler is current. While a group is set, Update moves the panel each
 * frame, and every assignment to mainSelectedTrans recomputes the cached bounding box.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using TMPro;

public class SelectionMenuManager : MonoBehaviour
{
    /// <summary>
    /// Resource folder passed to Resources.LoadAll in Awake; every SelectElementViewHandler asset
    /// under it goes into the view handler map.
    /// </summary>
    public const string VIEW_HANDLERS_PATH = "SelectElementData/ViewHandlers";
    public const string OPENER_TOGGLES_PATH = "UI_v2/SelectionObject/ToggleButton";

    /// <summary>
    /// Assigned in Awake, so Instance is null before any manager has awoken and afterwards refers
    /// to the most recently awoken one.
    /// </summary>
    private static SelectionMenuManager _instance;

    public delegate Vector3 AccordionPositionDelegate();
    public delegate void SelectionMenuDelegate(SelectElementViewHandler viewHandler);
    public delegate void ApplyToDropdownDelegate(SelectElementViewHandler viewHandler, ApplyTo applyTo);

    /// <summary>
    /// Show and close delegates are null-checked before each call, so leaving them unset just skips
    /// the notification.
    /// </summary>
    private SelectionMenuDelegate _onShowViewHandlerDelegate;
    private SelectionMenuDelegate _onCloseViewHandlerDelegate;
    /// <summary>
    /// Read only by Update, and only after a null check, so a null value stops panel repositioning.
    /// </summary>
    private AccordionPositionDelegate _panelPositionDel;

    private SelectionView _selectionView;
    /// <summary>
    /// NONE means no group's toggles are shown; hasGroup and HideCurrentOpenerToggles test against
    /// it.
    /// </summary>
    private SelectionGroupType _currentGroup = SelectionGroupType.NONE;
    private SelectElementViewHandler _currentViewHandler;
    /// <summary>
    /// Takes the old current handler on each show, and HideViewHandler clears it together with the
    /// current one.
    /// </summary>
    private SelectElementViewHandler _previousViewHandler;

    /// <summary>
    /// Cached by UpdateObjectBBox from the selected object's bounds and the camera touch position.
    /// </summary>
    private Vector3 objectCenter;
    private Vector3 objectExtent;
    private Vector3 touchPosition;
    private Walkthrough2D.Selectable _targetSelectable;
    private Transform __mainSelectedTrans;

    public static SelectionMenuManager Instance {get{ return _instance;}}
    public SelectionView selectionView { get { return _selectionView; } }
    public SelectionGroupType currentGroup { get { return _currentGroup; } }
    public bool hasGroup { get { return _currentGroup != SelectionGroupType.NONE;  }}
    public SelectElementViewHandler currentViewHandler { get { return _currentViewHandler; } }
    public SelectElementViewHandler previousViewHandler { get { return _previousViewHandler; } }
    public Dictionary<string, SelectElementViewHandler> viewHandlerMap { get { return _selectionView.selectElementViewHandlerMap; } }
    public bool IsPanelActive { get { return _selectionView.selectionPanelGO.activeSelf; } }
    /// <summary>
    /// HideAll sets this false for the duration of its hide; HideViewHandler and the end of HideAll
    /// set it back to true.
    /// </summary>
    public bool InvokeSpecialCloseActions = true;
    private CameraController cameraController { get { return CameraController.self; } }

    /// <summary>
    /// Every assignment recomputes the bounding box; assigning null returns early and keeps the
    /// previous cached values.
    /// </summary>
    public Transform mainSelectedTrans
    {
        get { return __mainSelectedTrans; }
        set {
            __mainSelectedTrans = value;
            UpdateObjectBBox();
        }
    }

    /// <summary>
    /// True for NONE and five object-like groups; OnViewInstanceValueChanged uses it to ignore
    /// value changes while a slider resize is running.
    /// </summary>
    public bool IsPlaceableObject()
    {
        return _currentGroup == SelectionGroupType.NONE
            || _currentGroup == SelectionGroupType.STAIRS
            || _currentGroup == SelectionGroupType.SKETCH_STAIRS
            || _currentGroup == SelectionGroupType.KITCHENBENCH
            || _currentGroup == SelectionGroupType.COLUMN
            || _currentGroup == SelectionGroupType.BEAM;
    }

    /// <summary>
    /// For FLOOR the bounds come from the marker widget's "Disc" child and the center is forced to
    /// zero. While the scale widget is active, except for doors, windows and empty openings, each
    /// extent axis is raised to the widget's extent. Example: object extents (1, 0.5, 2) with
    /// widget extents (1.5, 0.2, 2) give (1.5, 0.5, 2).
    /// </summary>
    public void UpdateObjectBBox()
    {
        if (mainSelectedTrans == null)
            return;
        
        Transform t = mainSelectedTrans;
        if (_currentGroup == SelectionGroupType.FLOOR)
        {
            t = cameraController.markerWidget.transform.Find("Disc");
        }
        
        var bounds = Utils.GetTotalBounds(t);
        objectCenter = (_currentGroup == SelectionGroupType.FLOOR) ? Vector3.zero : bounds.center;
        objectExtent = bounds.extents;
        touchPosition = cameraController.touchPosition;

        if (cameraController.scaleWidget.gameObject.activeSelf && _currentGroup != SelectionGroupType.DOOR && _currentGroup != SelectionGroupType.WINDOW && _currentGroup != SelectionGroupType.EMPTY_OPENING)
        {
            bounds = Utils.GetTotalBounds(cameraController.scaleWidget.transform);
            Vector3 scaleExtent = bounds.extents;
            if (scaleExtent.x > objectExtent.x)
                objectExtent.x = scaleExtent.x;
            if (scaleExtent.y > objectExtent.y)
                objectExtent.y = scaleExtent.y;
            if (scaleExtent.z > objectExtent.z)
                objectExtent.z = scaleExtent.z;
        }
    }

    #region Unity Overrides
    /// <summary>
    /// SelectionView is fetched or added and initialized before the handlers load, because
    /// InitializeViewHandlerMap stores the map on that view.
    /// </summary>
    void Awake()
    {
        _instance = this;
        _selectionView = GetComponent<SelectionView>();
        if (_selectionView == null) _selectionView = gameObject.AddComponent<SelectionView>();
        _selectionView.Initialize();

        var viewHandlers = Resources.LoadAll<SelectElementViewHandler>(VIEW_HANDLERS_PATH);
        InitializeViewHandlerMap(viewHandlers);
    }

    /// <summary>
    /// Toggle listeners are wired in Start so the view built in Awake already has its toggles.
    /// </summary>
    void Start()
    {
        _selectionView.SetAllOpenerTogglesListener(OnOpenerToggleValueChanged);
    }

    /// <summary>
    /// Clears every delegate and listener so the view keeps no callbacks into a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        RemoveAllDelegates();
    }
    #endregion

    #region Internal/Helper
    public void InitializeViewHandlerMap(params SelectElementViewHandler[] viewHandlers)
    {
        _selectionView.SetViewHandlerMap(viewHandlers);
    }

    /// <summary>
    /// Switching on a toggle first closes any open accordion, with cleanup as its completion
    /// callback, and then shows the chosen handler. Switching off only hides when the toggle
    /// belongs to the current handler, so an off event from another toggle is ignored.
    /// </summary>
    void OnOpenerToggleValueChanged(SelectElementViewHandler viewHandler, bool openAccordion)
    {
        Debug.LogWarning("OnOpenerToggleValueChanged");

        if (openAccordion)
        {
            if (_currentViewHandler != null)
            {
                _selectionView.DisableAccordion(false, () => OnCloseAccordionFinished(_currentViewHandler));
            }
    
            SetAndShowViewHandler(viewHandler);
        }
        else
        {
            if (viewHandler == _currentViewHandler)
            {
                HideViewHandler(viewHandler);
            }
        }
    }

    /// <summary>
    /// Hides the open handler first, then the group's toggles and panel, with the special-close
    /// flag cleared for the call.
    /// </summary>
    public void HideAll()
    {
        InvokeSpecialCloseActions = false;
        HideCurrentViewHandler();
        HideCurrentOpenerToggles();
        InvokeSpecialCloseActions = true;
    }

    #endregion

    #region OpenerToggles
    public void SetAndShowViewHandler(string key)
    {
        Debug.LogWarning("SetAndShowViewHandler key: "+key);
        // Looks the handler up by key through the view, then shows it as if its toggle had been
        // switched on.
        SetAndShowViewHandler(_selectionView.GetSelectElementViewHandler(key));
    }

    /// <summary>
    /// The previous handler is recorded before the current one is replaced. The show delegate fires
    /// before the accordion opens, and a handler without content still becomes current and
    /// notifies, but opens no accordion.
    /// </summary>
    void SetAndShowViewHandler(SelectElementViewHandler viewHandler)
    {
        Debug.LogWarning("SetAndShowViewHandler key: "+viewHandler.name);

        _previousViewHandler = _currentViewHandler;
        _currentViewHandler = viewHandler;

        InvokeOnShow(viewHandler);
        
        if (viewHandler.hasContent)
        {
            _selectionView.EnableAccordion(viewHandler, true, OnAccordionSectionOpenStart);
        }
    }

    /// <summary>
    /// Does nothing when no handler is open.
    /// </summary>
    public void HideCurrentViewHandler()
    {
        if (_currentViewHandler != null)
            HideViewHandler(_currentViewHandler);
    }

    /// <summary>
    /// Order matters: the close delegate sees the handler while it is still current, the accordion
    /// closes with cleanup as its callback, the apply-to list is destroyed, both handler fields are
    /// cleared, and the scale widget is refreshed.
    /// </summary>
    public void HideViewHandler(SelectElementViewHandler viewHandler)
    {
        InvokeOnHide(viewHandler);
        _selectionView.DisableAccordion(false, () => OnCloseAccordionFinished(viewHandler));
        _selectionView.applyToDropdownSelection.DestroyDropDownList(true);
        _currentViewHandler = null;
        _previousViewHandler = null;
        cameraController.scaleWidget.UpdateWidget();
        InvokeSpecialCloseActions = true;
    }

    /// <summary>
    /// Turns off the old group's toggles before the group changes, since those toggles are looked
    /// up by group.
    /// </summary>
    public void SetGroupAndShowOpenerToggles(SelectionGroupType group)
    {
        if(hasGroup)
            _selectionView.SetGroupOpenerTogglesActive(_currentGroup, false);
        
        _currentGroup = group;
        // Deactivating and then reactivating the view's GameObject makes Unity run its disable and
        // enable callbacks again.
        _selectionView.gameObject.SetActive(false);
        _selectionView.gameObject.SetActive(true);
        _selectionView.SetGroupOpenerTogglesActive(_currentGroup, true);
        _selectionView.SetSelectionPanelActive(true);
    }

    /// <summary>
    /// Nothing to clean when no group is set. Otherwise it cleans the group's selection objects and
    /// handlers, hides the toggles, resets to NONE and hides the panel.
    /// </summary>
    void HideCurrentOpenerToggles()
    {
        if (_currentGroup == SelectionGroupType.NONE)
            return;

        _selectionView.CleanGroupViewHandlersSelectionObjects(_currentGroup);
        _selectionView.CleanGroupViewHandlers(_currentGroup);
        _selectionView.HideOpenerToggles();
        _currentGroup = SelectionGroupType.NONE;
        _selectionView.SetSelectionPanelActive(false);
    }
    #endregion

    #region Accordion
    /// <summary>
    /// Runs as the accordion close callback. It removes highlights from connected handlers across
    /// the whole map, clears content and state, and drops the show-toggle listener when the handler
    /// has one.
    /// </summary>
    void OnCloseAccordionFinished(SelectElementViewHandler viewHandler)
    {
        if (viewHandler == null)
            return;

        viewHandler.HighlightConnectedViewHandlers(viewHandlerMap, false);
        viewHandler.CleanContents();
        viewHandler.Clean();
        if (viewHandler.mcHasShowToggle)
            viewHandler.SetShowToggleListener(null);
    }

    /// <summary>
    /// Only apply-to handlers respond; they receive the index of the section that is opening.
    /// </summary>
    void OnAccordionSectionOpenStart(SelectElementViewHandler viewHandler, int index)
    {
        SelectElementApplyToViewHandler handler = viewHandler as SelectElementApplyToViewHandler;
        if (handler == null)
            return;

        handler.UpdateSelected(index);
    }

    /// <summary>
    /// Callers must check _panelPositionDel for null first, as Update does.
    /// </summary>
    Vector3 InvokePanelPositionDelegate()
    {
        return _panelPositionDel();
    }
    #endregion

    #region SetDelegates
    void InvokeOnShow(SelectElementViewHandler viewHandler)
    {
        if(_onShowViewHandlerDelegate != null)
            _onShowViewHandlerDelegate(viewHandler);
    }

    void InvokeOnHide(SelectElementViewHandler viewHandler)
    {
        if (_onCloseViewHandlerDelegate != null)
            _onCloseViewHandlerDelegate(viewHandler);
    }

    public void SetPanelPositionDelegate(AccordionPositionDelegate del)
    {
        _panelPositionDel = del;
    }

    public void SetAllOpenerToggleOpenDelegate(SelectionMenuDelegate onOpen)
    {
        _onShowViewHandlerDelegate = onOpen;
    }

    public void SetAllOpenerToggleCloseDelegate(SelectionMenuDelegate onClose)
    {
        _onCloseViewHandlerDelegate = onClose;
    }

    /// <summary>
    /// Builds four options in the order SINGLE, ROOM, STOREY, BUILDING. Each lambda reads
    /// _currentViewHandler when it is clicked, not when it is built, so one dropdown serves
    /// whichever handler is open. Value 0 selects SINGLE.
    /// </summary>
    public void SetAllApplyToDropDownsDelegate(ApplyToDropdownDelegate onApplyToClicked)
    {
        APEXDropdown dropDown = _selectionView.applyToDropdownSelection;
        List<APEXDropdown.OptionData> options = new List<APEXDropdown.OptionData>
        {
            ApplyMaterialDelegatesHandler.OnApplyToDropDownOptionsClicked(ApplyTo.SINGLE, () => {onApplyToClicked(_currentViewHandler, ApplyTo.SINGLE);}),
            ApplyMaterialDelegatesHandler.OnApplyToDropDownOptionsClicked(ApplyTo.ROOM, () => {onApplyToClicked(_currentViewHandler, ApplyTo.ROOM);}),
            ApplyMaterialDelegatesHandler.OnApplyToDropDownOptionsClicked(ApplyTo.STOREY, () => {onApplyToClicked(_currentViewHandler, ApplyTo.STOREY);}),
            ApplyMaterialDelegatesHandler.OnApplyToDropDownOptionsClicked(ApplyTo.BUILDING, () => {onApplyToClicked(_currentViewHandler, ApplyTo.BUILDING);})
        };
        dropDown.ClearOptions();
        dropDown.AddOptions(options);
        dropDown.value = 0;
    }

    /// <summary>
    /// Removes every option whose text exactly matches optionName, using a case-sensitive Equals.
    /// The loop walks a ToArray snapshot so removing from the list does not break enumeration. The
    /// dropdown is rebuilt and reset to the first remaining option.
    /// </summary>
    public void RemoveOptionFromApplyToDropDown(string optionName)
    {
        APEXDropdown dropDown = _selectionView.applyToDropdownSelection;

        List<APEXDropdown.OptionData> options = new List<APEXDropdown.OptionData>();
        options.AddRange(dropDown.options);
        foreach(APEXDropdown.OptionData o in options.ToArray())
        {
            if(o.text.Equals(optionName))
            {
                options.Remove(o);
            }
        }
        dropDown.ClearOptions();
        dropDown.AddOptions(options);
        dropDown.value = 0;
    }

    /// <summary>
    /// The apply-to callbacks live inside the option lambdas, so clearing the options drops them.
    /// </summary>
    public void RemoveAllApplyToDropDownsDelegate()
    {
        APEXDropdown dropDown = _selectionView.applyToDropdownSelection;
        dropDown.ClearOptions();
        dropDown.value = 0;
    }

    /// <summary>
    /// Registers three static ApplyMaterialDelegatesHandler methods as cell-click, tint and
    /// selected-cell callbacks on every apply-to handler.
    /// </summary>
    public void SetAllApplyToViewHandlersDelegate()
    {
        _selectionView.SetAllSelectElementApplyToViewHandlerListeners(
            ApplyMaterialDelegatesHandler.OnSelectElementViewHandlerCellClicked,
            ApplyMaterialDelegatesHandler.SelectElementViewHandlerGetTints,
            ApplyMaterialDelegatesHandler.UpdateSelectedGridCell
            );
    }

    /// <summary>
    /// Called from OnDestroy; nulls each delegate this class holds and clears the view's
    /// show-toggle and apply-to listeners.
    /// </summary>
    public void RemoveAllDelegates()
    {
        RemoveAllApplyToDropDownsDelegate();
        SetAllOpenerToggleOpenDelegate(null);
        SetAllOpenerToggleCloseDelegate(null);
        SetPanelPositionDelegate(null);
        _selectionView.SetAllShowTogglesListener(null);
        _selectionView.SetAllSelectElementApplyToViewHandlerListeners(null,null,null);
    }
    #endregion

    public SelectElementViewHandler[] GetCurrentGroupViewHandlers()
    {
        // With no group set, NONE is passed to the view unchanged.
        return _selectionView.GetViewHandlersFromGroup(_currentGroup);
    }

    public SelectElementViewHandler GetSelectElementViewHandlerByName(string key)
    {
        return _selectionView.GetSelectElementViewHandler(key);
    }

    public void ShowSelectionUI(bool show)
    {
        // Finds the child named "SelectionObjectPanel" under this transform and sets its active
        // state.
        UIHelper.FindObject<Transform>(transform, "SelectionObjectPanel").gameObject.SetActive(show);
    }


    /// <summary>
    /// The cast throws InvalidCastException for a handler that is not a resize handler. Objects
    /// whose ObjectInfo is StretchAble get no listeners at all, so their sliders and inputs never
    /// reach the resize callbacks below.
    /// </summary>
    public void AddResizeListener(SelectElementViewHandler viewHandler)
    {
        SelectElementResizeViewHandler resizeViewHandler = (SelectElementResizeViewHandler)viewHandler;
        if (resizeViewHandler.GetGameObject()!=null)
        {
            ObjectInfo info = resizeViewHandler.GetGameObject().GetComponent<ObjectInfo>();
            if (info != null && info.scaleType == ScaleType.StretchAble)
            {
                return;
            }
        }
        resizeViewHandler.AddViewInstancesListener(OnViewInstanceValueChanged);
        resizeViewHandler.AddSliderViewInstancesPointerUpListener(OnSliderViewInstancePointerUp);
        resizeViewHandler.AddSliderViewInstancesPointerDownListener(OnSliderViewInstancePointerDown);
        resizeViewHandler.AddSliderViewInstancesDragStartListener(OnSliderDragStart);
        resizeViewHandler.AddSliderViewInstancesDraggingtListener(OnSliderDragging);
        resizeViewHandler.AddSliderViewInstancesEndDragListener(OnSliderEndDrag);
    }

    #region ResizeHandling
    void OnViewInstanceValueChanged(SelectElementResizeViewHandler viewHandler, Component uiElement, AccordionUI.VariableViewData variableViewData)
    {
        //  Since the filter attribute is not working for resizing, we need to check for the current resize option
        //  so that revert object transform won't mess the size of the object.
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;
        
        // During a slider drag, placeable objects are resized by the drag callbacks, so
        // value-change events are skipped here.
        if (ResizeHandler.IsResizingWithSlider && IsPlaceableObject())
        {
            return;
        }
        ApplyResizeChange(viewHandler, uiElement, variableViewData);
        
        // Only input field edits finish here: the opening resize ends and the bounding box refresh
        // waits until meshes are rebuilt.
        if (uiElement !=null && uiElement is InputField)
        {
            GameObject gameObject = viewHandler.GetGameObject();
            if (gameObject == null)
            {
                return;
            }
            Opening opening = CameraController.GetOpening(gameObject);
            if (opening != null)
            {
                ResizeHandler.EndResizeOpening(opening);
            }
            CameraController.self.postRenderController.AddPostMeshCallbacks(() => UpdateObjectBBox());
        }
    }

    /// <summary>
    /// Starts an undoable opening resize when the slider is pressed and removes the opening's
    /// dimensions while it changes.
    /// </summary>
    void OnSliderViewInstancePointerDown(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;

        Opening opening = CameraController.GetOpening(viewHandler.GetGameObject());
        if (opening != null)
        {
            ResizeHandler.InitializeOpeningResize(opening);
            ResizeHandler.StartResizeOpening(opening, UndoType.ChangeOpening, true);
            opening.DestroyDimensions();
        }

    }
    /// <summary>
    /// Finishes slider resizes for openings; objects with ObjectInfo return early because
    /// OnSliderEndDrag ends their resize instead.
    /// </summary>
    void OnSliderViewInstancePointerUp(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;
        
        //  Not working for multiple selection of windows and doors.
        if (cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>() != null)
            return;

        ApplyResizeChange(viewHandler, null, variableViewData);
        Opening opening = CameraController.GetOpening(viewHandler.GetGameObject());
        if (opening!=null)
        {
            ResizeHandler.EndResizeOpening(opening);
        }
        CameraController.self.postRenderController.AddPostMeshCallbacks(() => UpdateObjectBBox() );
    }
    
    /// <summary>
    /// For objects with ObjectInfo, starts a resize keyed by the slider's variable.
    /// </summary>
    void OnSliderDragStart(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;
        
        if (cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>() != null)
        {
            ResizeHandler.InitializeObjectResize(variableViewData.varData.key, true);
        }
    }

    /// <summary>
    /// Applies each drag step to the object and refreshes the scale widget to match.
    /// </summary>
    void OnSliderDragging(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;
        
        if (cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>() != null)
        {
            ApplyResizeChange(viewHandler, null, variableViewData);
            CameraController.self.scaleWidget.UpdateWidget();
        }
    }

    /// <summary>
    /// Closes the object resize begun in OnSliderDragStart.
    /// </summary>
    void OnSliderEndDrag(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        if (cameraController.scaleWidget.isUsingScaleWidget)
            return;

        if (cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>() != null)
            ResizeHandler.EndObjectResize();
    }
    
    /// <summary>
    /// Chooses the resize path from the current group. Empty openings take the door or window path
    /// according to isDoorOpening. Groups not listed, such as NONE or FLOOR, are ignored.
    /// </summary>
    void ApplyResizeChange(SelectElementResizeViewHandler viewHandler, Component uiElement, AccordionUI.VariableViewData variableViewData)
    {
        switch (_currentGroup)
        {
            case SelectionGroupType.DOOR:
            case SelectionGroupType.SKETCHDOOR:
                ApplyResizeDataOnDoors(viewHandler, variableViewData);
                break;
            case SelectionGroupType.WINDOW:
            case SelectionGroupType.SKETCHWINDOW:
                ApplyResizeDataOnWindows(viewHandler, variableViewData);
                break;
            case SelectionGroupType.EMPTY_OPENING:
            case SelectionGroupType.SKETCH_EMPTY_OPENING:
                var opening = CameraController.GetOpening(viewHandler.GetGameObject());
                if (opening.emptyOpening.isDoorOpening)
                {
                    ApplyResizeDataOnDoors(viewHandler, variableViewData);
                }
                else
                {
                    ApplyResizeDataOnWindows(viewHandler, variableViewData);
                }
                break;
            case SelectionGroupType.PLACEOBJECT:
            case SelectionGroupType.KITCHENBENCH:
            case SelectionGroupType.SKETCHOBJECT:
            case SelectionGroupType.SKETCH_STAIRS:
            case SelectionGroupType.STAIRS:
            case SelectionGroupType.COLUMN:
            case SelectionGroupType.BEAM:
                ApplyResizeDataOnObjects(viewHandler, variableViewData);
                break;
            default:
                break;
        }
    }

    void ApplyResizeDataOnDoors(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        // The variable's key names the dimension, and its base value is cast to float for
        // ResizeHandler.
        String key = variableViewData.varData.key;
        float value = (float)variableViewData.baseValue;

        Opening opening = CameraController.GetOpening(viewHandler.GetGameObject());
        // Initialization runs on every change, just before the update call.
        ResizeHandler.InitializeOpeningResize(opening);
        ResizeHandler.UpdateOpeningResize(opening, key, value);
    }

    void ApplyResizeDataOnWindows(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        String key = variableViewData.varData.key;
        float value = (float)variableViewData.baseValue;

        Opening opening = CameraController.GetOpening(viewHandler.GetGameObject());
        ResizeHandler.InitializeOpeningResize(opening);
        ResizeHandler.UpdateOpeningResize(opening, key, value);
    }

    void ApplyResizeDataOnObjects(SelectElementResizeViewHandler viewHandler, AccordionUI.VariableViewData variableViewData)
    {
        // The value is applied to the ObjectInfo on the camera's selected object, not on the view
        // handler's GameObject.
        String key = variableViewData.varData.key;
        float value = (float)variableViewData.baseValue;

        ObjectInfo info = cameraController.selected2Dor3DObj.GetComponent<ObjectInfo>();
        ResizeHandler.UpdateObjectResize(info, key, value);
        
        // Asks MainSystem to refresh the 2D view for the resized object.
        MainSystem.shared.InformFor2DRefresh(info.gameObject);        
    }
    #endregion

    /// <summary>
    /// Moves the panel to the delegate's position every frame while a group is shown.
    /// </summary>
    void Update()
    {
        if(hasGroup && _panelPositionDel!=null)
            _selectionView.SetSelectionPanelPosition(InvokePanelPositionDelegate());
    }
}
