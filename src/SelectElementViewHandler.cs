using System;
using System.Linq;
using System.Collections.Generic;
using CalvoNex;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// I did not define ISelectionObject on this assets because
/// SelectElementViewHandler arein't always attached to selection object.
/// SelectElementViewHandler only serves as a 'data'. If one of them needs a 
/// reference it can add to the field to generic ISelectionObject.
/// </summary>
[Serializable]
[CreateAssetMenu(fileName = "SelectElementViewHandler", menuName = "Select Elements/Base", order = 100)]
public class SelectElementViewHandler : ScriptableObject, IApexSerializable
{
    public delegate void OnToggleValueChanged(SelectElementViewHandler viewHandler, bool flag);

    protected static Vector2 Default_Pivot = new Vector2(0.5f, 0.5f);

    /// <summary>
    /// Just a header that user will see at the UI.
    /// </summary>
    public const string Information_Header_Title = "Information";

    /// <summary>
    /// Just a helper class for pooling empty grid.
    /// SelectElementViewHandler(probably shouldn't) shouldn't know where and when 
    /// empty grid is created. Use clean instead.
    /// </summary>
    private static GameObjectSimPool _emptyGridPool;
    /// <summary>
    /// Created lazily on first use and shared by every handler.
    /// </summary>
    protected static GameObjectSimPool emptyGridPool { get {
            return _emptyGridPool == null ? _emptyGridPool = new GameObjectSimPool(OnNewEmptyGrid, OnRecycleEmptyGrid, null, "SelectElementViewHandler - Empty Grid Pool") : _emptyGridPool;
    }}
    private static GameObject OnNewEmptyGrid()
    {
        var go = new GameObject("Empty Grid");
        go.AddComponent<RectTransform>();
        return go;
    }
    /// <summary>
    /// Recycled grids get their scale reset so a reused grid does not keep an old scale.
    /// </summary>
    private static void OnRecycleEmptyGrid(GameObject go)
    {
        ((RectTransform)(go.GetComponent<RectTransform>())).localScale = Vector3.one;
    }
    /// <summary>
    /// Main maps to deployedContents slot 0 and SubContent1 to slot 1.
    /// </summary>
    protected enum GridType
    {
        Main,
        SubContent1
    }

    #region BASE START -- Google Spreadsheet Fields
    [Header("BASE START -- Google Spreadsheet Fields")]
    public string viewHandlerName;
    public string[] tags;
    public SelectionGroupType[] groups;

    public string title;
    public string subTitle;
    public bool isAccordionInitiallyOpened;
    public bool isOpenerAvailable;
    public string[] connectedViewHandlerNames;
    public bool overrideMaxSectionHeight;
    public float accordionWidth;
    public float sectionHeight;

    public string mcHeaderTitle;
    public string sc1HeaderTitle;

    public bool mcHasShowToggle;
    public bool hasInformation;
    public bool hasColourPicker;
    public PreferenceContentType preferenceContentType;

    public Vector2 mcCellSize;
    public Vector2 mcCellSpacing;
    public Vector4 mcPadding;

    public Vector2 sc1CellSize;
    public Vector2 sc1CellSpacing;
    public Vector4 sc1Padding;

    public Vector2 openerToggleSize;
    public string openerToggleIconName;
    public int openerToggleSiblingIndex;
    #endregion

    #region Google Spreadsheet Fields To Parse - Ignore these
    [Header("Google Spreadsheet Fields To Parse - Ignore these")]
    public string gdocsTags;
    public string gdocsGroups;
    public string gdocsConnectedViewHandlers;
    public string gdocsMcCellSize;
    public string gdocsMcCellSpacing;
    public string gdocsMcPadding;
    public string gdocsSc1CellSize;
    public string gdocsSc1CellSpacing;
    public string gdocsSc1Padding;
    public string gdocsOpenerToggleSize;
    #endregion

    /// <summary>
    /// Toggle that is attached to the UI. Mainly for others like select elements
    /// to use.
    /// </summary>
    [NonSerialized]
    APEXSlideToggle _showToggleReference;

    OnToggleValueChanged _onShowToggleValuechangedRef;

    /// <summary>
    /// Opener toggle for grid.
    /// </summary>
    [NonSerialized]
    APEXToggle _openerToggle;

    /// <summary>
    /// ViewHandler's main object.
    /// </summary>
    GameObject _mainObject;

    /// <summary>
    /// Responsible for 'data' for accordion.
    /// </summary>
    AccordionUI.SectionViewData[] _sectionViewDataArray;
    SelectElementGrid[] _deployedContents;
    SelectElementInfoView _infoView;
    SelectElementColourPickerView _colourPickerView;
    RectTransform[] _preferenceContentView;
    ISelectionObject _currentSelectionObject;
    public Dictionary<object, string> objectAssetPathMap { get; set; }
    public void OnDeserializeFinished()
    {
    }

    public APEXSlideToggle showToggleReference { get { return _showToggleReference; } }
    public APEXToggle openerToggle { get { return _openerToggle; } }

    public void SetMainObject(GameObject go)
    {
        _mainObject = go;
    }

    public GameObject GetMainObject()
    {
        return _mainObject;
    }

    public GameObject GetGameObject()
    {
        // The current selection object's GameObject is used when set, otherwise the main object.
        return GetCurrentSelectionObjectGO() ?? GetMainObject();
    }

    public bool IsGameObjectEqual(SelectElementViewHandler otherViewHandler)
    {
        if(otherViewHandler == null) return false;
        // Two handlers with no selection and no main object compare as equal here.
        return GetGameObject() == otherViewHandler.GetGameObject();
    }

    /// <summary>
    /// "N/A" and empty both mean that section has no header, and then no main content.
    /// </summary>
    protected bool hasMcHeaderTitle { get { return this.mcHeaderTitle != "N/A" && !String.IsNullOrEmpty(this.mcHeaderTitle); } }

    protected bool hasSc1HeaderTitle { get { return this.sc1HeaderTitle != "N/A" && !String.IsNullOrEmpty(this.sc1HeaderTitle); } }

    /// <summary>
    /// Override this method to false when you need to remove main grid.
    /// </summary>
    protected virtual bool hasMainContent { get { return this.hasMcHeaderTitle; } }

    /// <summary>
    /// Override this method to false when you need to remove sub content 1.
    /// </summary>
    protected virtual bool hasSubContent1 { get { return this.hasSc1HeaderTitle; } }

    public bool hasContent { get { return this.hasMainContent || this.hasSubContent1; } }

    protected AccordionUI.SectionViewData[] sectionViewDataArray { get { return this._sectionViewDataArray; } set { this._sectionViewDataArray = value; } }

    protected SelectElementGrid[] deployedContents {
        get {
            // Two slots are created on first use: main grid and sub content 1.
            if (this._deployedContents == null || this._deployedContents.Length == 0) {

                // Change this number when sub content(s) are more than 1.
                // Note: accordionUI doesn't like if a region contains
                // more than 2 grids, move or remove the sc grids to the module
                // that actually uses the preference.
                int size = 2;
                this._deployedContents = new SelectElementGrid[size];
            }
            return this._deployedContents;
        }
    }

    public RectTransform[] preferenceContentView {
        get {
            if (_preferenceContentView == null) {
                // Only set when preferenceContentType is not NONE and GenerateContents has run.
                Debug.LogError("Handler did not create a preference view.");
                return null;
            }
            return _preferenceContentView;
        }
    }

    /// <summary>
    /// Use this method to generate contents(grids) that you need to display
    /// to the accordion UI.
    /// </summary>
    /// <returns></returns>
    public virtual RectTransform[] GenerateContents()
    {
        List<RectTransform> contents = new List<RectTransform>();

        // A preference view replaces every other section. GenerateContentViewData takes the same
        // early return, so the two counts match.
        if (this.preferenceContentType != PreferenceContentType.NONE) {
            return this._preferenceContentView = CreatePreferenceContent();
        }

        // This order must match GenerateContentViewData: main, sub content 1, colour, information.
        // Each grid pairs with the section at the same index.
        if (hasMainContent) {
            // Note: If GenerateMainContent is null it will crash the 'engine'.
            // that's why CreateEmptyGrid is required.
            // Refer to SelectElementViewHandler_StickyNote.GenerateMainContent for more info.
            contents.Add(this.GenerateMainContent() ?? CreateEmptyGrid());
        }

        if (hasSubContent1) {
            contents.Add(this.GenerateSubContent1() ?? CreateEmptyGrid());
        }

        if (hasColourPicker) {
            contents.Add(GenerateColourPicker());
        }

        if (hasInformation) {
            contents.Add(GenerateInfoContent() ?? CreateEmptyGrid());
        }

        return contents.ToArray();
    }

    /// <summary>
    /// Don't override this, for now! I didn't really add proper override to this
    /// and I don't know what errors an override can cause.
    /// </summary>
    /// <returns></returns>
    RectTransform[] CreatePreferenceContent()
    {
        UserPreference userPrefs = MainSystem.userPrefs;
        List<RectTransform> contents = new List<RectTransform>();

        if (this.preferenceContentType == PreferenceContentType.ROOM_TYPE) {
            foreach (RoomType rt in userPrefs.roomTypes) {
                // One grid of buttons per room type, in the same order as
                // CreatePreferenceContentViewData.
                contents.Add(this.CreateButtonSelection(rt.roomNames, this.CreateEmptyGrid()));
            }
        }

        return contents.ToArray();
    }

    RectTransform CreateButtonSelection(string[] roomNames, RectTransform rectTransform)
    {
        var uiResource = Resources.Load<GameObject>("UI/SelectView Button");
        var vgLayout = ((GameObject)rectTransform.gameObject).AddComponent<VerticalLayoutGroup>();

        if (vgLayout != null) {
            // The buttons are indented 15 and keep their own size, because the layout does not
            // control child width or height.
            vgLayout.padding.left = 15;
            vgLayout.childControlHeight = false;
            vgLayout.childControlWidth = false;
        }
        foreach (var roomName in roomNames) {

            var button = GameObject.Instantiate(uiResource);
            var buttonComp = button.GetComponent<Button>();
            buttonComp.transform.SetParent(rectTransform);
            buttonComp.name = roomName;
            buttonComp.transform.GetComponentInChildren<TextMeshProUGUI>().text = roomName;
        }

        return rectTransform;
    }

    /// <summary>
    /// Use this method if you want to generate section ui viewdata, so
    /// it will be accessible to the _sectionViewDataArray field. Make sure
    /// contents are created first before generating viewdata so the
    /// _sectionViewDataArray will have the right sizes.
    /// </summary>
    /// <returns></returns>
    public virtual AccordionUI.SectionViewData[] GenerateContentViewData()
    {
        List<AccordionUI.SectionViewData> viewData = new List<AccordionUI.SectionViewData>();

        // Note: I'm also checking the hasMainContent and things like hasColourPicker
        // when it comes to determining count so the count wouldn't be greater
        // than that created contents. The reason being is there are certain
        // situations I need to remove grids(or not create grids at all), for example:
        // In the case of labels(text header titles) I need to create an empty grid
        // to make sure region will be created which means header will be displayed,
        // because if a region isn't creatd a header will not be displayed. Good thing
        // it's easy to just remove button related stuffs when it comes to labels.
        // (See SelectElementViewHandler_StickyNote). However in the case of mirror
        // I didn't want any fields displayed(not header or anything), I also can't
        // do anything so the region will not be added, which means any grids attached
        // to that region will not be added as well, so empty grid is not required.
        // See SelectElementViewHandler_Mirror for more info.
        if (this.preferenceContentType != PreferenceContentType.NONE) {
            return this.CreatePreferenceContentViewData();
        }

        if (this.hasMainContent) {
            viewData.Add(new AccordionUI.SectionViewData(this.mcHeaderTitle, this.sectionHeight));
        }

        if (this.hasSubContent1) {
            viewData.Add(new AccordionUI.SectionViewData(this.sc1HeaderTitle, this.sectionHeight));
        }

        if (hasColourPicker) {
            // The colour section is 100 taller than the others to fit the picker.
            viewData.Add(new AccordionUI.SectionViewData("Colour", this.sectionHeight + 100));
        }

        if (hasInformation) {
            viewData.Add(new AccordionUI.SectionViewData(Information_Header_Title, this.sectionHeight));
        }

        // Cached so sectionViewDataArray returns the same list that was handed out.
        this._sectionViewDataArray = viewData.ToArray();
        return this._sectionViewDataArray;
    }

    AccordionUI.SectionViewData[] CreatePreferenceContentViewData()
    {
        List<AccordionUI.SectionViewData> viewData = new List<AccordionUI.SectionViewData>();

        UserPreference userPrefs = MainSystem.userPrefs;
        foreach (var rt in userPrefs.roomTypes) {
            viewData.Add(new AccordionUI.SectionViewData(rt.name, this.sectionHeight));
        }

        this._sectionViewDataArray = viewData.ToArray();
        return this._sectionViewDataArray;
    }

    /// <summary>
    /// Please use this method to create empty grid because use of pooling.
    /// </summary>
    internal RectTransform CreateEmptyGrid(string name = "Empty Grid")
    {
        // Grids come from the shared pool and are returned by emptyGridPool.Clean in
        // CleanContents.
        return emptyGridPool.Create().GetComponent<RectTransform>();
    }

    protected SelectElementGrid GenerateGrid(Vector2 cellSize, Vector2 cellSpacing, Vector4 padding)
    {
        var grid = SelectElementGrid.CreateGrid();
        grid.transform.localScale = Vector3.one;

        var layout = grid.layout;
        layout.cellSize = cellSize;
        layout.spacing = cellSpacing;
        // RectOffset takes left, right, top and bottom, so padding is read as x=left, y=right,
        // z=top, w=bottom. Fractions are truncated.
        layout.padding = new RectOffset((int)padding.x, (int)padding.y, (int)padding.z, (int)padding.w);
        layout.startCorner = UnityEngine.UI.GridLayoutGroup.Corner.UpperLeft;
        layout.startAxis = UnityEngine.UI.GridLayoutGroup.Axis.Horizontal;
        layout.childAlignment = TextAnchor.UpperLeft;
        return grid;
    }

    public void UpdateAllViewData()
    {
        // This checks the header title, not hasMainContent, so an override of hasMainContent does
        // not change it.
        if (this.hasMcHeaderTitle) {
            this.OnUpdateMainContentViewData();
        }
        if (hasSubContent1) {
            this.OnUpdateSubContent1ViewData();
        }
        if (hasInformation) {
            this.OnUpdateInformationViewData();
        }
    }

    protected virtual void OnUpdateMainContentViewData()
    {
    }

    protected virtual void OnUpdateSubContent1ViewData()
    {
    }

    protected virtual void OnUpdateInformationViewData()
    {
    }

    protected virtual RectTransform GenerateMainContent()
    {
        return null;
    }

    protected virtual RectTransform GenerateSubContent1()
    {
        return null;
    }

    protected virtual RectTransform GenerateInfoContent(SelectElementInfoView.InfoData data = new SelectElementInfoView.InfoData())
    {
        // Only one info view per handler until CleanContents. A second call returns null, and
        // GenerateContents then adds an empty grid.
        if (this._infoView != null) {
            Debug.LogError("Unable to Generate Info, Info Leak Detected");
            return null;
        }
        this._infoView = SelectElementInfoView.Create(data);
        var t = this._infoView.go.transform as RectTransform;
        t.localScale = Vector3.one;
        return t;
    }

    protected virtual RectTransform GenerateColourPicker()
    {
        if (this._colourPickerView != null) {
            Debug.LogError("Unable to generate colour picker, Info leak detected.");
            return null;
        }
        this._colourPickerView = SelectElementColourPickerView.Create();

        var rt = this._colourPickerView.go.transform as RectTransform;
        // A colour picked here is applied to the selected object through CameraController.
        this._colourPickerView.picker.OnColorChanged.AddListener(CameraController.self.ChangeColorOfSelectedObject);

        rt.localScale = Vector3.one;
        return rt;
    }

    public void SetOpenerToggle(APEXToggle toggle, ColorBlock iconContent = default(ColorBlock), OnToggleValueChanged onValueChangedListener = null)
    {
        // The old toggle's listeners are cleared before it is replaced.
        if (this._openerToggle != null) {
            SetOpenerToggleListener(null);
        }
        this._openerToggle = toggle;

        // Passing null only detaches the old toggle.
        if (this._openerToggle == null) {
            return;
        }

        ApplyButtonTheme.ApplyDefaultToggleColor(this._openerToggle);
        APEXToggle.AttachIconContent(this._openerToggle, iconContent);

        var icon = this._openerToggle.iconContent as Image;
        icon.rectTransform.sizeDelta = this.openerToggleSize;
        icon.sprite = UITheme.FindSprite(this.openerToggleIconName);

        SetOpenerToggleListener(onValueChangedListener);
    }

    public void SetOpenerToggleListener(OnToggleValueChanged listener = null)
    {
        if (this._openerToggle == null) {
            return;
        }

        // This removes every listener on the toggle, including ones added outside this class.
        this._openerToggle.onValueChanged.RemoveAllListeners();

        if (listener != null) {
            this._openerToggle.onValueChanged.AddListener((flag) => {
                if (listener != null) {
                    listener(this, flag);
                }
            });
        }
    }

    public void SetOpenerToggleActive(bool flag)
    {
        if (this._openerToggle == null) {
            return;
        }

        // The toggle is shown only when both the flag and isOpenerAvailable are true. False leaves
        // interactable as it was.
        this._openerToggle.gameObject.SetActive(flag && isOpenerAvailable);

        if (flag) {
            SetOpenerToggleEnable(flag);
        }
    }

    public void SetOpenerToggleEnable(bool flag)
    {
        if (this._openerToggle == null) {
            return;
        }

        this._openerToggle.interactable = flag;
    }

    public void SetOpenerIsOnValue(bool flag)
    {
        if (this._openerToggle == null) {
            return;
        }

        this._openerToggle.SetValue(flag);    
    }

    public void SetShowToggleIsOnValue(bool flag)
    {
        if (this._showToggleReference == null) {
            return;
        }
        // RIGHT means on.
        APEXSlideToggle.SetDirection(this._showToggleReference, flag ? APEXSlideToggle.Direction.RIGHT : APEXSlideToggle.Direction.LEFT, false, true);
    }

    public void SetOpenerToggleToLastSiblingIndex()
    {
        if(this._openerToggle == null) {
            return;
        }

        this._openerToggle.transform.SetAsLastSibling();
    }

    public void SetShowToggle(APEXSlideToggle toggle, OnToggleValueChanged listener = null)
    {
        // Ignored unless the asset enables the show toggle, so the reference stays unset.
        if (!this.mcHasShowToggle) {
            Debug.Log("NOTE: This " + this + " does not require show toggle.");
            return;
        }

        if (this._showToggleReference != null) {
            SetShowToggleListener(null);
        }

        this._showToggleReference = toggle;

        SetShowToggleListener(listener);
    }

    public void SetShowToggleListener(OnToggleValueChanged listener = null)
    {
        if (!this.mcHasShowToggle || this._showToggleReference == null) {
            return;
        }

        this._onShowToggleValuechangedRef = null;
        // Unsubscribing first keeps the handler subscribed at most once. A null listener leaves it
        // detached.
        this._showToggleReference.onChangeDirection -= this.OnShowToggleChangeDirection;

        if (listener != null) {
            this._onShowToggleValuechangedRef = listener;
            this._showToggleReference.onChangeDirection += this.OnShowToggleChangeDirection;
        }
    }

    void OnShowToggleChangeDirection(APEXSlideToggle.Direction direction)
    {
        if (this._onShowToggleValuechangedRef != null) {
            this._onShowToggleValuechangedRef(this, direction == APEXSlideToggle.Direction.RIGHT);
        }
    }

    public bool HasTag(string tag)
    {
        // tags must not be null.
        int len = this.tags.Length;
        for (int i = 0; i < len; ++i) {
            if (this.tags[i] == tag) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Override when you need to clean your views. Recommended to create a 
    /// method to clean your views.
    /// </summary>
    public virtual void CleanContents()
    {
        // Preference buttons and pooled grids are cleared before the info, colour and grid views.
        CleanPreferenceContentView();

        emptyGridPool.Clean();

        if (this._infoView != null) {
            this._infoView.Destroy();
        }
        if (this._colourPickerView != null) {
            this._colourPickerView.Destroy();
        }

        this._infoView = null;
        this._colourPickerView = null;

        int length = this.deployedContents.Length;
        for (int i = 0; i < length; ++i) {
            if (this.deployedContents[i] != null) {
                // Slots are set back to null so the next GenerateMainContent starts from an empty
                // array.
                this.deployedContents[i].DestroyGrid();
                this.deployedContents[i] = null;
            }
        }
        this._sectionViewDataArray = null;
    }

    /// <summary>
    /// Override when a specific view needs to be cleaned.
    /// </summary>
    public virtual void Clean()
    {
    }

    void CleanPreferenceContentView()
    {
        if (this._preferenceContentView == null) return;

        foreach (var go in this._preferenceContentView) {
            var buttons = go.GetComponentsInChildren<Button>();
            foreach (var b in buttons) {
                // Only the buttons are destroyed. The grid objects that held them stay.
                GameObject.Destroy(b.gameObject);
            }
        }
    }

    public List<SelectElementViewHandler> GetConnectedViewHandlers(Dictionary<string, SelectElementViewHandler> viewHandlerMap)
    {
        // Returns null when none are configured, but an empty list when no name matches.
        if (this.connectedViewHandlerNames == null || this.connectedViewHandlerNames.Length == 0) {
            return null;
        }

        int len = this.connectedViewHandlerNames.Length;
        var connectedViewers = new List<SelectElementViewHandler>();
        for (int i = 0; i < len; ++i) {

            var viewHandlerName = this.connectedViewHandlerNames[i];

            // Names missing from the map are skipped without notice.
            if (viewHandlerMap.ContainsKey(viewHandlerName)) {
                connectedViewers.Add(viewHandlerMap[viewHandlerName]);
            }
        }

        return connectedViewers;
    }

    public virtual void RemoveAllListeners()
    {
        // Called with no listener, so both toggles end up detached.
        this.SetOpenerToggleListener();
        this.SetShowToggleListener();
    }

    public void SetISelectionObject(ISelectionObject value)
    {
        this._currentSelectionObject = value;
    }

    public ISelectionObject GetCurrentSelectionObject()
    {
        return _currentSelectionObject;
    }

    public GameObject GetCurrentSelectionObjectGO()
    {
        return _currentSelectionObject == null ? null : _currentSelectionObject.selectionObjectGO;
    }

    public bool IsSelectionObjectGOEqual(SelectElementViewHandler otherViewHandler)
    {
        // This is false when either side has no selection object, even if both are unset.
        if(_currentSelectionObject == null || otherViewHandler == null || otherViewHandler.GetCurrentSelectionObjectGO() == null) {
            return false;
        }
        return _currentSelectionObject.selectionObjectGO == otherViewHandler.GetCurrentSelectionObjectGO();
    }

    public void HighlightSelectionProperty(bool flag)
    {
        if(_currentSelectionObject != null) {
            _currentSelectionObject.Highlight(this, flag);
        }
    }

    public void SelectSelectionProperty(bool flag)
    {
        if(_currentSelectionObject != null) {
            _currentSelectionObject.Select(this, flag);
        }
    }

    public void HighlightConnectedViewHandlers(Dictionary<string,SelectElementViewHandler> viewHandlerMap, bool flag)
    {
        var viewHandlers = GetConnectedViewHandlers(viewHandlerMap);
        
        // Covers both the null result and the case where no configured name matched.
        if(viewHandlers == null || viewHandlers.Count == 0) {
            return;
        }

        int len = viewHandlers.Count;
        for(int i = 0; i < len; ++i) {
            viewHandlers[i].HighlightSelectionProperty(flag);
        }
    }
}
