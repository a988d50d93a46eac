/*
 * Drives the selection side panel: a column of opener toggles, one per view handler, and a pop-up
 * window holding an accordion whose sections come from the chosen view handler. Initialize must
 * run first, because it finds the child UI objects by name. SetViewHandlerMap then indexes
 * handlers by name and by group and builds their opener toggles. SetGroupOpenerTogglesActive shows
 * one group's toggles and sizes the panel to fit them. EnableAccordion fills and opens the window
 * for one handler, and DisableAccordion clears and closes it, with _rectWindowAnimationStatus
 * tracking any running tween.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AccordionUI;
using CalvoNex;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UToggle = UnityEngine.UI.Toggle;

/// <summary>
/// This class represents the page or UI where the user can select the type <see cref="ISelectionObject"/> 
/// e.g. furniture,structure,item,floor-plan
/// </summary>
public class SelectionView : MonoBehaviour
{
    /// <summary>
    /// Names of child objects that Initialize looks up under this transform; renaming a child in
    /// the hierarchy breaks that lookup.
    /// </summary>
    private const string PANEL_SELECTION_OBJECT = "SelectionObjectPanel";
    private const string NEW_MENU_SELECTION_OBJECT = "NewSelectionObjectWindow";
    private const string SELECTION_ACCORDION_VIEW = "SelectionAccordionView";
    private const string BUTTON_GROUP = "ButtonGroup";
    private const string DROPDOWN_SELECTION = "SelectionDropdown";
    private const string PANEL_DROPDOWN_SELECTION = "SelectionDropDownPanel";
    private const string TITLE_PANEL = "TitlePanel";
    private const string SUBTITLE_PANEL = "SubTitlePanel";
    private const string SHOW_TOGGLE = "SlideToggle";
    private const string TEXT_TITLE = "TxtTitle";
    private const string TEXT_SUBTITLE = "TxtSubTitle";
    
    /// <summary>
    /// Width and height of one opener toggle and the gap between toggles, used to size the toggle
    /// column and to offset the window beside it.
    /// </summary>
    private const float OPENER_TOGGLE_SIZE = 50f;
    private const float OPENER_TOGGLE_SPACING = 6f;
    
    /// <summary>
    /// Half of the toggle column size last computed by SetGroupOpenerTogglesActive; it only changes
    /// when a group is shown.
    /// </summary>
    private Vector2 _openerTogglesViewSize = Vector2.zero;
    /// <summary>
    /// Size the window tweens to when opened, and the size it jumps to when enabled without
    /// animation; it is static, so it is shared by every instance.
    /// </summary>
    private static Vector2 MENU_WINDOW_SIZE = new Vector2(420f, 420f);
    
    //Fields
    private RectTransform _selectionPanel;
    private APEXDropdown _applyToDropdownSelection;  
    private APEXSlideToggle _showToggle;
    private Transform _selectionDropdownPanel;
    private ToggleGroup _openerToggleGroup;
    private RectTransform _openerToggleRect;
    private Transform subTitlePanel;
    private Transform titlePanel;
    private Text txtTitle;
    private Text txtSubTitle;
    private GameObject _selectionPanelGO;
    private RectTransform rectNewSelectionWindow;
    /// <summary>
    /// -1 when no window tween is running, 1 while opening, 0 while closing.
    /// AnimateAccordionRectWindow sets it, and its completion callback or an unanimated
    /// DisableAccordion resets it to -1.
    /// </summary>
    private int _rectWindowAnimationStatus = -1;
    
    private Transform accordionTransform;
    private SelectElementAccordion selectElementAccordion;
    private AccordionViewSection[] accordionSections;
    
    /// <summary>
    /// View handlers keyed by viewHandlerName. Two handlers with the same name make
    /// SetViewHandlerMap throw from Dictionary.Add.
    /// </summary>
    private Dictionary<string, SelectElementViewHandler> _selectElementViewHandlerMap = new Dictionary<string, SelectElementViewHandler>();
    /// <summary>
    /// For each group type, the names of the handlers that declared it, filled by
    /// UpdateSelectionGroupMap.
    /// </summary>
    private Dictionary<SelectionGroupType, SelectionGroup> _selectionGroupMap = new Dictionary<SelectionGroupType, SelectionGroup>();
    
    //Properties
    public APEXDropdown applyToDropdownSelection{
        get { return _applyToDropdownSelection;}
    }
    
    public Vector2 menuWindowSize
    {
        get { return rectNewSelectionWindow.rect.size; }
    }

    /// <summary>
    /// True only while the accordion object and all its parents are active.
    /// </summary>
    public bool isMenuShown
    {
        get { return accordionTransform.gameObject.activeInHierarchy; }
    }

    public bool isOpenerToggleGroupActive
    {
        get { return _openerToggleRect.gameObject.activeInHierarchy; }
    }

    public Vector2 openerTogglesViewSize
    {
        get { return _openerTogglesViewSize; }
    }

    public GameObject selectionPanelGO {
        // Caches the panel's GameObject on first read and relies on _selectionPanel having been
        // set by Initialize.
        get { return _selectionPanelGO ?? (_selectionPanelGO = _selectionPanel.gameObject); }
    }

    public RectTransform selectionPanel {
        get { return _selectionPanel; }
    }

    public bool isSelectionPanelActive
    {
        get { return selectionPanelGO.activeInHierarchy; }
    }

    public Vector3 selectionPanelPosition
    {
        get { return _selectionPanel.position; }
    }

    public bool isAnimating
    {
        // True while AnimateAccordionRectWindow's tween is in flight, in either direction.
        get { return !(_rectWindowAnimationStatus == -1);}
    }

    public Dictionary<string, SelectElementViewHandler> selectElementViewHandlerMap
    {
        get { return _selectElementViewHandlerMap; }
    }
    
    /// <summary>
    /// Returns null for an unknown key instead of throwing like the dictionary indexer.
    /// </summary>
    public SelectElementViewHandler GetSelectElementViewHandler(string key)
    {
        if (_selectElementViewHandlerMap == null || !_selectElementViewHandlerMap.ContainsKey(key))
        {
            return null;
        }
        return _selectElementViewHandlerMap[key];
    }

    /// <summary>
    /// Returns the first handler carrying the tag, optionally also requiring the name vhName. With
    /// several matches, the dictionary's enumeration order decides which one is returned.
    /// </summary>
    public SelectElementViewHandler GetSelectElementViewHandlerByTag(string tag, string vhName = null)
    {
        foreach (var viewHandler in _selectElementViewHandlerMap.Values)
        {
            if (viewHandler.HasTag(tag))
            {
                if (string.IsNullOrEmpty(vhName) || viewHandler.viewHandlerName == vhName)
                {
                    return viewHandler;
                }
            }
        }

        return null;
    }
    public SelectionGroup GetSelectionGroup(SelectionGroupType groupType)
    {
        if (_selectionGroupMap == null || !_selectionGroupMap.ContainsKey(groupType))
        {
            return null;
        }
        return _selectionGroupMap[groupType];
    }

    /// <summary>
    /// Builds an array in the group's key order. It is null for a group no handler declared, and a
    /// key with no handler in the map leaves a null slot.
    /// </summary>
    public SelectElementViewHandler[] GetViewHandlersFromGroup(SelectionGroupType groupType)
    {
        SelectionGroup group = GetSelectionGroup(groupType);
        if (group != null)
        {
            int count = group.viewHandlerCount;
            SelectElementViewHandler[] viewHandlers = new SelectElementViewHandler[count];
            for (int i = 0; i < count; i++)
            {
                string key = group.GetKey(i);
                SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
                viewHandlers[i] = viewHandler;
            }

            return viewHandlers;
        }

        return null;
    }

    /// <summary>
    /// Collects every child transform once, then resolves each named child from that list. The
    /// selection panel and the window both start hidden. This must run before any member that
    /// touches these fields.
    /// </summary>
    public void Initialize()
    {
        List<Transform> uiObjectsList = UIHelper.GetChild<Transform>(transform);
        _selectionPanel = UIHelper.GetObject<Transform>(uiObjectsList, PANEL_SELECTION_OBJECT).GetComponent<RectTransform>();
        _openerToggleGroup = UIHelper.GetObject<Transform>(uiObjectsList, BUTTON_GROUP).GetComponent<ToggleGroup>();
        _openerToggleRect = _openerToggleGroup.GetComponent<RectTransform>();
        _selectionDropdownPanel = UIHelper.GetObject<Transform>(uiObjectsList, PANEL_DROPDOWN_SELECTION);
        _applyToDropdownSelection = UIHelper.GetObject<APEXDropdown>(uiObjectsList, DROPDOWN_SELECTION);
        txtTitle = UIHelper.GetObject<Text>(uiObjectsList, TEXT_TITLE);
        txtSubTitle = UIHelper.GetObject<Text>(uiObjectsList, TEXT_SUBTITLE);
        titlePanel = UIHelper.GetObject<Transform>(uiObjectsList, TITLE_PANEL);
        subTitlePanel = UIHelper.GetObject<Transform>(uiObjectsList, SUBTITLE_PANEL);
        _showToggle  = UIHelper.GetObject<APEXSlideToggle>(uiObjectsList, SHOW_TOGGLE);
        rectNewSelectionWindow = UIHelper.GetObject<RectTransform>(uiObjectsList, NEW_MENU_SELECTION_OBJECT);
        accordionTransform = UIHelper.GetObject<Transform>(uiObjectsList, SELECTION_ACCORDION_VIEW);
        selectElementAccordion = UIHelper.AddOrGet<SelectElementAccordion>(accordionTransform.gameObject);
        rectNewSelectionWindow.GetComponent<Image>().Bind_Get_MAIN_Background();
        _selectionPanel.gameObject.SetActive(false);
        rectNewSelectionWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Rebuilds both maps from scratch, so calling it again replaces earlier handlers instead of
    /// adding to them. Each handler gets the shared show toggle and joins its groups, and apply-to
    /// handlers run Deserialize before being stored. Opener toggles are built last because
    /// CreateOpenerToggles walks the finished map.
    /// </summary>
    public void SetViewHandlerMap(SelectElementViewHandler[] viewHandlers)
    {
        _selectElementViewHandlerMap.Clear();
        _selectionGroupMap.Clear();
        
        int count = viewHandlers.Length;
        for (int i = 0; i < count; i++)
        {
            SelectElementViewHandler viewHandler = viewHandlers[i];
            viewHandler.SetShowToggle(_showToggle);
            UpdateSelectionGroupMap(viewHandler);
            if (viewHandler is SelectElementApplyToViewHandler)
            {
                (viewHandler as SelectElementApplyToViewHandler).Deserialize();
            }
            _selectElementViewHandlerMap.Add(viewHandlers[i].viewHandlerName, viewHandler);
        }

        CreateOpenerToggles();
    }

    /// <summary>
    /// Loads every handler asset under this Resources path and registers them through
    /// SetViewHandlerMap.
    /// </summary>
    private void InitializeViewHandlerMap()
    {
        SelectElementViewHandler[] viewHandlers = Resources.LoadAll<SelectElementViewHandler>("SelectElementData/ViewHandlers");
        SetViewHandlerMap(viewHandlers);
    }

    /// <summary>
    /// Destroys the existing toggles, then instantiates one toggle per handler from the prefab,
    /// puts it in the toggle group with the themed colour block, and hides it. Instantiation
    /// follows dictionary order, so the handlers are then sorted by openerToggleSiblingIndex and
    /// each is moved to last sibling in turn. For example, indices 2, 0, 1 end up in the order 0,
    /// 1, 2.
    /// </summary>
    private void CreateOpenerToggles()
    {
        Utils.DestroyChildren(_openerToggleGroup.gameObject);
        GameObject tooglePrefab = Resources.Load("UI_v2/SelectionObject/ToggleButton") as GameObject;
        ColorBlock colorBlock = ColorBlock.defaultColorBlock;
        UIThemeBindExtension.BindIconColorBlock(ref colorBlock);
        
        foreach (SelectElementViewHandler viewHandler in _selectElementViewHandlerMap.Values)
        {
            APEXToggle toggle = Instantiate(tooglePrefab).GetComponent<APEXToggle>();
            toggle.transform.SetParent(_openerToggleGroup.transform);
            toggle.group = _openerToggleGroup;
            viewHandler.SetOpenerToggle(toggle, colorBlock);
            viewHandler.SetOpenerToggleActive(false);
        }

        List<SelectElementViewHandler> handlersBySiblingIndex = new List<SelectElementViewHandler>(_selectElementViewHandlerMap.Values);
        handlersBySiblingIndex.Sort(new ViewHandlerOpenerToggleComparer());

        int handlersCount = handlersBySiblingIndex.Count;
        for (int i = 0; i < handlersCount; i++)
        {
            handlersBySiblingIndex[i].SetOpenerToggleToLastSiblingIndex();
        }
    }

    /// <summary>
    /// Unity calls OnDestroy when this object is destroyed; Destroy cleans the contents and removes
    /// the listeners of every handler.
    /// </summary>
    private void OnDestroy()
    {
        Destroy();
    }

    public void Destroy()
    {
        CleanAllViewHandlerContents();
        RemoveAllViewHandlerListeners();
    }

    /// <summary>
    /// Passes the three delegates to every apply-to handler whose combinedApplyType is not NONE;
    /// all other handlers are skipped.
    /// </summary>
    public void SetAllSelectElementApplyToViewHandlerListeners(
        SelectElementApplyToViewHandler.GridCellClickedDelegate cellClickedDelegate, 
        SelectElementApplyToViewHandler.GetTintsMethod getTintsMethod, 
        SelectElementApplyToViewHandler.UpdateSelectedGridCellDelegate updateSelectedGridCellDelegate)
    {

        foreach (var element in _selectElementViewHandlerMap.Values)
        {
            SelectElementApplyToViewHandler applyToViewHandler = element as SelectElementApplyToViewHandler;
            if (applyToViewHandler != null && applyToViewHandler.combinedApplyType != SelectionApplyType.NONE)
            {
                applyToViewHandler.SetListeners(cellClickedDelegate, getTintsMethod, updateSelectedGridCellDelegate);   
            }
        }
    }

    private void CleanAllViewHandlerContents()
    {
        if (_selectElementViewHandlerMap == null)
        {
            return;
        }
        
        foreach (var pair in _selectElementViewHandlerMap)
        {
            pair.Value.CleanContents();
        }
    }
    
    private void RemoveAllViewHandlerListeners()
    {
        if (_selectElementViewHandlerMap == null)
        {
            return;
        }
        
        foreach (var viewHandler in _selectElementViewHandlerMap.Values)
        {
            viewHandler.RemoveAllListeners();
        }
    }
    
    private bool HasViewHandler(string key)
    {
        if (_selectElementViewHandlerMap == null || !_selectElementViewHandlerMap.ContainsKey(key))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Registers the handler's name in each group listed in its groups array, creating a group on
    /// first use. SelectionGroup.AddKey ignores a name it already holds.
    /// </summary>
    private void UpdateSelectionGroupMap(SelectElementViewHandler viewHandler)
    {
        UpdateSelectionGroupMap(viewHandler.viewHandlerName, viewHandler.groups);
    }
    
    private void UpdateSelectionGroupMap(string viewHandlerName, SelectionGroupType[] groups)
    {
        int count = groups.Length;
        for (int i = 0; i < count; i++)
        {
            var group = groups[i];
            if (!_selectionGroupMap.ContainsKey(group))
            {
                _selectionGroupMap.Add(group, SelectionGroup.CreateInstance(group));
            }
            
            _selectionGroupMap[group].AddKey(viewHandlerName);
        }
    }

    /// <summary>
    /// Shows or hides a group's opener toggles and, when showing, resizes the panel and toggle
    /// column to one column of the counted toggles. openerToggleCount starts at the group size. It
    /// drops for handlers whose isOpenerAvailable was false on entry and for a Copy toggle hidden
    /// during multi-select.
    /// </summary>
    public void SetGroupOpenerTogglesActive(SelectionGroupType group, bool flag = true)
    {
        SelectionGroup selectionGroup = GetSelectionGroup(group);
        if (selectionGroup == null)
        {
            return;
        }
        
        int viewHandlerCount = selectionGroup.viewHandlerCount;
        int openerToggleCount = viewHandlerCount;
        for (int i = 0; i < viewHandlerCount; i++)
        {
            string key = selectionGroup.GetKey(i);
            SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
            // Reads isOpenerAvailable before the lines below overwrite it, so the count uses the
            // value left by the previous call.
            if (!viewHandler.isOpenerAvailable)
            {
                openerToggleCount--;
            }
            viewHandler.SetOpenerToggleActive(flag);
            viewHandler.SetOpenerIsOnValue(false);
            // With a multi-selection, only the handler whose object name (not viewHandlerName) is
            // DeleteViewHandler keeps its availability; without one, every handler becomes
            // available again.
            if (CameraController.self.sketch.hasMultiSelect)
            {
                if (viewHandler.name != "DeleteViewHandler")
                {
                    viewHandler.isOpenerAvailable = false;
                }
            }
            else
            {
                viewHandler.isOpenerAvailable = true;
            }

            if (CameraController.self.copyPasteController != null)
            {
                // Paste is disabled unless something has been copied and can be pasted; it still
                // counts toward the column height. The continue skips the Copy check, which cannot
                // match this handler anyway.
                if (viewHandler.viewHandlerName.Equals("Paste", StringComparison.OrdinalIgnoreCase))
                {
                    if (!CameraController.self.copyPasteController.hasCopiedObject || !CameraController.self.copyPasteController.canPasteObject)
                    {
                        viewHandler.SetOpenerToggleEnable(false);
                        continue;
                    }
                }
                    
                if (viewHandler.viewHandlerName.Equals("Copy", StringComparison.OrdinalIgnoreCase))
                {
                    if (CameraController.self.multiSelectMode || CameraController.self.sketch.hasMultiSelect)
                    {
                        openerToggleCount--;
                        viewHandler.SetOpenerToggleActive(false);
                    }
                }
            }
        }

        _openerToggleRect.gameObject.SetActive(flag);
        if (flag)
        {
            
            // Column height is toggle count times size plus the gaps between toggles. For example,
            // 4 toggles give 4*50 + 3*6 = 218, so the size is 50 by 218 and openerTogglesViewSize
            // is 25 by 109.
            Vector2 viewSize = new Vector2(OPENER_TOGGLE_SIZE, OPENER_TOGGLE_SIZE * openerToggleCount + OPENER_TOGGLE_SPACING * (openerToggleCount - 1));
            _selectionPanel.sizeDelta = viewSize;
            _openerToggleRect.sizeDelta = viewSize;
            _openerTogglesViewSize = viewSize / 2f;
        }
    }
    
    /// <summary>
    /// Enables or disables only the group's toggles whose names match one in viewHandlerNames,
    /// ignoring case. Other toggles and the column's visibility are left unchanged.
    /// </summary>
    public void SetGroupOpenerTogglesActive(SelectionGroupType group, bool flag, string[] viewHandlerNames)
    {
        SelectionGroup selectionGroup = GetSelectionGroup(group);
        if (selectionGroup == null)
        {
            return;
        }

        int viewHandlerCount = selectionGroup.viewHandlerCount;
        for (int i = 0; i < viewHandlerCount; i++)
        {
            string key = selectionGroup.GetKey(i);
            SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);

            foreach (var viewHandlerName in viewHandlerNames)
            {
                if (viewHandler.viewHandlerName.Equals(viewHandlerName, StringComparison.OrdinalIgnoreCase))
                {
                    viewHandler.SetOpenerToggleEnable(flag);
                }
            }
        }
    }
    
    /// <summary>
    /// The group must have been registered through SetViewHandlerMap, since GetSelectionGroup
    /// returns null otherwise; the same holds for the next two methods. Each handler is cleaned,
    /// detached from its selection object, and has its contents cleaned.
    /// </summary>
    public void CleanGroupViewHandlers(SelectionGroupType group)
    {
        SelectionGroup selectionGroup = GetSelectionGroup(group);
        int viewHandlerCount = selectionGroup.viewHandlerCount;
        for (int i = 0; i < viewHandlerCount; i++)
        {
            string key = selectionGroup.GetKey(i);
            SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
            viewHandler.Clean();
            viewHandler.SetISelectionObject(null);
            viewHandler.CleanContents();
        }
    }
    
    /// <summary>
    /// Detaches the selection object from each handler of the group without cleaning its contents.
    /// </summary>
    public void CleanGroupViewHandlersSelectionObjects(SelectionGroupType group)
    {
        SelectionGroup selectionGroup = GetSelectionGroup(group);
        int viewHandlerCount = selectionGroup.viewHandlerCount;
        for (int i = 0; i < viewHandlerCount; i++)
        {
            string key = selectionGroup.GetKey(i);
            SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
            viewHandler.SetISelectionObject(null);
        }
    }
    
    public void HighlightGroupViewHandlers(SelectionGroupType group, bool flag)
    {
        SelectionGroup selectionGroup = GetSelectionGroup(group);
        int viewHandlerCount = selectionGroup.viewHandlerCount;
        for (int i = 0; i < viewHandlerCount; i++)
        {
            string key = selectionGroup.GetKey(i);
            SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
            viewHandler.HighlightSelectionProperty(flag);
        }
    }

    /// <summary>
    /// Attaches the same listener to the show toggle of every handler.
    /// </summary>
    public void SetAllShowTogglesListener(SelectElementViewHandler.OnToggleValueChanged listener)
    {
        foreach (var viewHandler in _selectElementViewHandlerMap.Values)
        {
            viewHandler.SetShowToggleListener(listener);
        }
    }

    /// <summary>
    /// Hides and switches off every opener toggle, across all groups.
    /// </summary>
    public void HideOpenerToggles()
    {
        foreach (var viewHandler in _selectElementViewHandlerMap.Values)
        {
            viewHandler.SetOpenerToggleActive(false);
            viewHandler.SetOpenerIsOnValue(false);
        }
    }
    public void SetAllOpenerTogglesListener(SelectElementViewHandler.OnToggleValueChanged listener)
    {
        foreach (var viewHandler in _selectElementViewHandlerMap.Values)
        {
            viewHandler.SetOpenerToggleListener(listener);
        }
    }

    /// <summary>
    /// Null when no handler has this key.
    /// </summary>
    public APEXToggle GetViewHandlerOpenerToggle(string key)
    {
        SelectElementViewHandler viewHandler = GetSelectElementViewHandler(key);
        if (viewHandler != null)
        {
            return viewHandler.openerToggle;
        }
        
        return null;
    }

    /// <summary>
    /// Callback fired when an accordion section starts opening, with the handler and the zero-based
    /// section index.
    /// </summary>
    public delegate void OnAccordionSectionOpen(SelectElementViewHandler viewHandler, int index);
    
    /// <summary>
    /// Opens the window for one handler: it shows the window and panel, sets the titles, builds the
    /// section data and contents, and fills the accordion. Data, contents and generated sections
    /// are paired by index, so GenerateContents must return no more items than
    /// GenerateContentViewData. A null handler does nothing.
    /// </summary>
    public void EnableAccordion(SelectElementViewHandler viewHandler, bool animated = true,
        OnAccordionSectionOpen accordionSectionOpenCallback = null)
    {
        if (viewHandler == null)
        {
            return;
        }
        
        rectNewSelectionWindow.gameObject.SetActive(true);
        _selectionPanel.gameObject.SetActive(true);
        SetWindowTitle(viewHandler.title);
        subTitlePanel.gameObject.SetActive(viewHandler.mcHasShowToggle);
        SetWindowSubTitle(viewHandler.subTitle);
        if (viewHandler is SelectElementApplyToViewHandler)
        {
            (viewHandler as SelectElementApplyToViewHandler).UpdateAllSelected();
        }
        SectionViewData[] viewDataSections = viewHandler.GenerateContentViewData();
        RectTransform[] contents = viewHandler.GenerateContents();
        
        selectElementAccordion.accordion.SetExpandProtocol(ExpandProtocol.bottom);
        selectElementAccordion.accordion.SetSectionData(viewDataSections);
        accordionSections = selectElementAccordion.accordion.GenerateSections();

        // Headers accept clicks when the handler has no show toggle or the shared toggle points
        // RIGHT; the Riser handler always accepts them.
        bool acceptsHeaderClick = !viewHandler.mcHasShowToggle || _showToggle.CurrentDirection == APEXSlideToggle.Direction.RIGHT;
        if (viewHandler.viewHandlerName.Equals("Riser")) {
            acceptsHeaderClick = true;
        }
        int contentSectionCount = contents.Length;
        for (int i = 0; i < contentSectionCount; i++)
        {
            selectElementAccordion.AddContent(contents[i], viewDataSections[i], accordionSections[i], !viewHandler.overrideMaxSectionHeight);
            accordionSections[i].Header.gameObject.SetActive(true);
            if (accordionSectionOpenCallback != null)
            {
                // Copies the loop variable so each callback reports its own section index rather
                // than the final value of i.
                int index = i;
                accordionSections[i].onOpenStart = () => accordionSectionOpenCallback(viewHandler, index);
            }
            AccordionViewSection.IsHeaderClickable(accordionSections[i], acceptsHeaderClick);
        }
        viewHandler.UpdateAllViewData();

        // A lone section needs no header, so the header the loop just showed is hidden again.
        if (contentSectionCount == 1)
        {
            accordionSections[0].Header.gameObject.SetActive(false);
        }
        
        // When headers are clickable, the first section opens and the handler's opener toggle
        // turns on once the window has finished opening. Otherwise both are left as they are.
        TweenCallback onCompleteAction = null;
        if (acceptsHeaderClick)
        {
            onCompleteAction = () =>
            {
                selectElementAccordion.accordion.SetViewModeSafeRadio(0, !animated);
                viewHandler.SetOpenerIsOnValue(true);
            };
        }
        if (animated)
        {
            AnimateAccordionRectWindow(true, onCompleteAction);
        }
        else
        {
            // Without animation, the window jumps straight to full size and the completion action
            // runs at once.
            rectNewSelectionWindow.localScale = Vector3.one;
            rectNewSelectionWindow.sizeDelta = MENU_WINDOW_SIZE;
            if (onCompleteAction != null)
                onCompleteAction();
        }
    }
    
    public void EnableAccordion(string key, bool animated = true)
    {
        EnableAccordion(GetSelectElementViewHandler(key), animated);
    }

    /// <summary>
    /// Closes the window and clears the accordion. cleanMethod empties the titles, calls the
    /// caller's callback, detaches the section callbacks and then clears the sections. Animated,
    /// the sections close first, and cleanup plus the shrink tween start after 0.25 s; otherwise
    /// everything happens at once.
    /// </summary>
    public void DisableAccordion(bool animated = true, Action onDisableAccordionFinished = null)
    {
        // Stops any running window tween so an opening tween cannot complete after this close.
        rectNewSelectionWindow.DOKill();
        Action cleanMethod = () =>
        {
            SetWindowSubTitle("");
            SetWindowTitle("");
            if (onDisableAccordionFinished != null) onDisableAccordionFinished();
            if (accordionSections != null)
            {
                for (int i = 0; i < accordionSections.Length; i++)
                {
                    accordionSections[i].onOpenStart = null;
                }
            }
            selectElementAccordion.accordion.ClearSections();
            accordionSections = null;
        };
        if (animated)
        {
            float delay = 0.25f;
            Action callBack = () =>
            {
                cleanMethod();
                AnimateAccordionRectWindow(false);
                // The selection panel is left visible after the window closes, in both branches.
                _selectionPanel.gameObject.SetActive(true);
            };

            selectElementAccordion.accordion.CloseAllSections();
            Utils.CallMethodAfterDelay(this, callBack, delay);

        }
        else
        {
            cleanMethod();
            rectNewSelectionWindow.gameObject.SetActive(false);
            _selectionPanel.gameObject.SetActive(true);
            _rectWindowAnimationStatus = -1;
            
        }
    }

    /// <summary>
    /// Opens section index, or closes all sections when flag is false, and makes every header
    /// clickable only while flag is true. Needs an open accordion, because accordionSections is
    /// null after DisableAccordion.
    /// </summary>
    public void OpenCurrentAccordionContentSection(bool flag = true, int index = 0)
    {
        if (flag)
        {
            selectElementAccordion.accordion.SetViewModeSafeRadio(index);
        }
        else
        {
            selectElementAccordion.accordion.CloseAllSections();
        }

        int count = accordionSections.Length;
        for (int i = 0; i < count; i++)
        {
            AccordionViewSection section = accordionSections[i];
            AccordionViewSection.IsHeaderClickable(section, flag);
        }
    }
    
    /// <summary>
    /// Re-anchors the window to a corner and offsets it horizontally by one toggle width away from
    /// that edge, so it sits beside the toggle column. For example, TOPLEFT gives position (50, 0).
    /// Other anchor values change nothing.
    /// </summary>
    public void ChangeAnchorPosition(UIAnchor anchorType)
    {
        if (anchorType == UIAnchor.TOPLEFT)
        {
            UIHelper.ChangeAnchor(rectNewSelectionWindow, anchorType, new Vector2(0f, 1f));
            rectNewSelectionWindow.anchoredPosition = new Vector2(OPENER_TOGGLE_SIZE,0);
        }
        else if (anchorType == UIAnchor.TOPRIGHT)
        {
            UIHelper.ChangeAnchor(rectNewSelectionWindow, anchorType, new Vector2(1f, 1f));
            rectNewSelectionWindow.anchoredPosition = new Vector2(-OPENER_TOGGLE_SIZE, 0);

        }
        if (anchorType == UIAnchor.BOTTOMLEFT)
        {
            UIHelper.ChangeAnchor(rectNewSelectionWindow, anchorType, new Vector2(0f, 0f));
            rectNewSelectionWindow.anchoredPosition = new Vector2(OPENER_TOGGLE_SIZE, 0);

        }else if (anchorType == UIAnchor.BOTTOMRIGHT)
        {
            UIHelper.ChangeAnchor(rectNewSelectionWindow, anchorType, new Vector2(1f, 0f));
            rectNewSelectionWindow.anchoredPosition = new Vector2(-OPENER_TOGGLE_SIZE, 0);

        }

    }
    

    /// <summary>
    /// Tweens the window's size and scale together over 0.2 s with InOutQuad easing, to full size
    /// when opening or to zero when closing. Earlier tweens are killed first, so an open and a
    /// close never run at once. The window is activated before a closing tween so it is visible
    /// while shrinking.
    /// </summary>
    private void AnimateAccordionRectWindow(bool open, TweenCallback onCompleteAction = null)
    {
        _rectWindowAnimationStatus = open ? 1 : 0;
        
        rectNewSelectionWindow.DOKill();

        Vector2 size = open ? MENU_WINDOW_SIZE : Vector2.zero;
        Vector3 scale = open ? Vector3.one : Vector3.zero;
        float time = 0.2f;
        Ease ease = Ease.InOutQuad;
        rectNewSelectionWindow.gameObject.SetActive(true);
        rectNewSelectionWindow.DOSizeDelta(size, time).SetEase(ease);
        // Only the scale tween carries the completion: it runs the caller's action, deactivates
        // the window after a close, and resets the status to -1.
        rectNewSelectionWindow.DOScale(scale, time).SetEase(ease).OnComplete(() =>
        {
            if (onCompleteAction != null)
            {
                onCompleteAction();
            }
            if (!open)
            {
                rectNewSelectionWindow.gameObject.SetActive(false);
            }
            _rectWindowAnimationStatus = -1;
        });
    }

    public void SetWindowTitle(string title)
    {
        txtTitle.text = title;
        txtTitle.ApplyH2();
    }
    
    public void SetWindowSubTitle(string title)
    {
        txtSubTitle.text = title;
    }

    public void SetApplyToDropdownPanelActive(bool flag)
    {
        _selectionDropdownPanel.gameObject.SetActive(flag);
     
    }
    public void SetApplyToDropDownOptionData(string optionDataText)
    {
        _applyToDropdownSelection.SetOptionData(optionDataText);
    }

    public void SetSelectionPanelPosition(Vector3 position)
    {
        _selectionPanel.position = position;
    }

    public void SetSelectionPanelActive(bool flag)
    {
        selectionPanelGO.SetActive(flag);
    }

    /// <summary>
    /// Ordered, duplicate-free list of handler names belonging to one group type. Instances come
    /// only from CreateInstance, since the constructor is private.
    /// </summary>
    public class SelectionGroup
    {
        private SelectionGroupType _group;
        private List<string> _viewHandlerKeys;

        public SelectionGroupType group
        {
            get { return _group; }
        }
        
        public List<string> viewHandlerKeys
        {
            get { return _viewHandlerKeys; }
        }

        public int viewHandlerCount
        {
            // _viewHandlerKeys stays null until AddKey runs; groups built by
            // UpdateSelectionGroupMap always call AddKey right after creation.
            get { return _viewHandlerKeys.Count; }
        }

        public static SelectionGroup CreateInstance(SelectionGroupType g)
        {
            return new SelectionGroup() {_group = g};
        }

        private SelectionGroup()
        {}

        /// <summary>
        /// Creates the list on the first call and appends only names not already present, keeping
        /// first-insertion order.
        /// </summary>
        public void AddKey(params string[] keys)
        {
            if (_viewHandlerKeys == null)
            {
                _viewHandlerKeys = new List<string>();
            }

            int count = keys.Length;

            for (int i = 0; i < count; i++)
            {
                var key = keys[i];
                if (!_viewHandlerKeys.Contains(key))
                {
                    _viewHandlerKeys.Add(key);
                }
            }
        }

        /// <summary>
        /// Returns null for any index outside the list, or when no key was ever added.
        /// </summary>
        public string GetKey(int index)
        {
            if (_viewHandlerKeys == null || index < 0 || index >= _viewHandlerKeys.Count)
            {
                return null;
            }
            
            return _viewHandlerKeys[index];
        }
    }

    /// <summary>
    /// Orders handlers by ascending openerToggleSiblingIndex. Equal indices compare as equal, and
    /// List.Sort is not stable, so handlers with the same index may end up in either order.
    /// </summary>
    private class ViewHandlerOpenerToggleComparer : IComparer<SelectElementViewHandler>
    {
        public int Compare(SelectElementViewHandler x, SelectElementViewHandler y)
        {
            int xIndex = x.openerToggleSiblingIndex;
            int yIndex = y.openerToggleSiblingIndex;

            if (xIndex < yIndex)
            {
                return -1;
            }
            if (xIndex > yIndex)
            {
                return 1;
            }
            
            return 0;
        }
    }
}
