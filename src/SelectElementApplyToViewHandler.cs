/*
 * Builds toggle grids of textures, with optional tints, for a main section and a first sub
 * section, and reports each cell that turns on as an ApplyType, that cell's texture and its index.
 * GenerateMainContent and GenerateSubContent1 call the private GenerateGrid, which adds an
 * ApplyToGridCellRef to each cell. They then attach a turn-on listener that goes through
 * InvokeOnGridCellClicked to the registered click delegate. When overrideMainContent is set, the
 * main section shows checkbox view instances instead, keyed by shown name in _viewInstanceMap.
 * Slot 0 of deployedContents holds the main grid and slot 1 the sub grid, and the update and reset
 * methods read those slots after generation.
 */
using System;
using System.Collections.Generic;
using AccordionUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Registers a create-asset menu entry under Select Elements, so handlers of this kind can be made
/// as project assets.
/// </summary>
[CreateAssetMenu(fileName = "SelectElementApplyToViewHandler",
                 menuName = "Select Elements/Apply To View Handler", order = 100)]
public class SelectElementApplyToViewHandler : SelectElementViewHandler
{
    #region START DATA -- SYSTEM

    [Space(2f)]
    [Header("APPLY TO START -- Google Spreadsheet Fields")]
    public bool hasApplyTo                 = false;

    public ApplyTo             defaultApplyTo;
    /// <summary>
    /// The ApplyType reported for main-grid clicks; it is also OR-ed with sc1ApplyType in
    /// combinedApplyType.
    /// </summary>
    public ApplyType           mcApplyType;
    /// <summary>
    /// When this equals MATERIAL, sub-content clicks and section indices other than 0 report
    /// combinedApplyType instead of this value alone.
    /// </summary>
    public ApplyType           sc1ApplyType;
    /// <summary>
    /// One main cell per texture, but the grid grows when the tint callback returns more colours,
    /// and those extra cells get a null texture.
    /// </summary>
    public Texture2D[]         mainContent;
    public Texture2D[]         subContent1;

    [Header("Google Spreadsheet Fields to Parse -- Ignore these")]
    public string gdocsDefaultApplyTo;
    public string gdocsMainContent;
    public string gdocsMcApplyType;
    public string gdocsSubContent1;
    public string gdocsSc1ApplyType;

    #endregion START DATA -- SYSTEM

    //PRIVATE -- SYSTEM

    private GridCellClickedDelegate   _onGridCellClicked       = null;
    /// <summary>
    /// Optional source of per-cell colours, used only for the main grid, because
    /// GenerateSubContent1 passes null tints.
    /// </summary>
    private GetTintsMethod            _getTintsMethod          = null;
    /// <summary>
    /// Asked about each cell in turn by UpdateSelected; the first cell it returns true for ends the
    /// scan.
    /// </summary>
    private UpdateSelectedGridCellDelegate _onUpdateSelectedGridCell = null;

    protected override bool hasMainContent
    {
        // True when the base class reports main content or at least one main texture is assigned.
        get { return base.hasMainContent || mainContent != null && mainContent.Length > 0; }
    }

    protected override bool hasSubContent1
    {
        get { return base.hasSubContent1 || subContent1 != null && subContent1.Length > 0; }
    }

    //PUBLIC

    public ApplyType combinedApplyType
    {
        // Treats ApplyType as flags: with mcApplyType A and sc1ApplyType B the result is A|B.
        get { return mcApplyType | sc1ApplyType; }
    }

    //PRIVATE

    private SelectElementGrid GenerateGrid(int            gridItemLength, Vector2 cellSize, Vector2 cellSpacing,
                                           Vector4        padding, Texture2D[]    rawImageTextures = null,
                                           Color[]        tints            = null)
    {

        //base generate
        var grid = GenerateGrid(cellSize, cellSpacing, padding);

        //generate contents for grid
        grid.AddContents(gridItemLength);

        // set toggle group
        var toggleGroup = grid.GetComponent<ToggleGroup>();
        // Reuses a ToggleGroup already on the grid object rather than adding a second one.
        if (toggleGroup == null)
        {
            toggleGroup = grid.gameObject.AddComponent<ToggleGroup>();

        }
        // Switch-off starts allowed, so no cell has to be on at first; KeepOneItemSelected clears
        // it after a handled click or a matching update.
        toggleGroup.allowSwitchOff = true;

        //other texts and items
        bool hasTextures = rawImageTextures != null;
        bool hasTints    = tints != null;
        // The arrays may be shorter than the grid; cells past their end fall back to no texture
        // and white.
        int  texLength   = (hasTextures) ? rawImageTextures.Length : 0;
        int  tintsLength = (hasTints) ? tints.Length : 0;

        // Cells get an ApplyToGridCellRef only when at least one of the two arrays is given.
        if (hasTextures || hasTints)
        {
            for (int i = 0; i < gridItemLength; ++i)
            {
                var content = grid[i].content;

                //add component to grab texture for apply data
                var applyToGridCellRef = content.gameObject.AddComponent<ApplyToGridCellRef>();
                // Must run before texture or color are set, because both properties write to the
                // RawImage that Initialize creates.
                applyToGridCellRef.Initialize();
                applyToGridCellRef.texture = (hasTextures && i < texLength) ? rawImageTextures[i] : null;
                // Example: 3 cells with 2 tints leave cell 2 tinted Color.white.
                applyToGridCellRef.color   = (hasTints && i < tintsLength) ? tints[i] : Color.white;

                //add in raw image
                UIHelper.ChangeAnchor(content, UIAnchor.ALLSTRETCH, Default_Pivot);
                content.ResetOffset();
            }
        }

        //return grid
        return grid;
    }

    /// <summary>
    /// Fills deployedContents[0] with either a checkbox grid or a texture and tint toggle grid, and
    /// returns its RectTransform, or null when there is no main content.
    /// </summary>
    protected override RectTransform GenerateMainContent()
    {

        SelectElementGrid grid = null;
        int               gridContentLength;

        //if displaying checkbox
        if (overrideMainContent)
        {
            grid = GenerateGrid(mcCellSize, mcCellSpacing, mcPadding);
            deployedContents[0] = grid;
            // One cell per checkbox entry; each entry's own index picks the cell its view goes
            // into.
            gridContentLength   = checkboxButtonsItemRefArray.Length;
            grid.AddContents(gridContentLength);

            // Cleared first because the views are stored with Dictionary.Add, which throws when a
            // shown name is already present.
            _viewInstanceMap.Clear(); //clear viewmap

            AddItemsInGridAndViewInstancesArray(checkboxButtonsItemRefArray, grid);
            return grid.transform as RectTransform;
        }


        //if no main content or content length is zero, return null;
        if (!hasMainContent) return null;
        gridContentLength = mainContent.Length;

        //generate apply to grid
        var           tints = InvokeGetTintsMethod();
        // The grid covers the longer of the two arrays: 4 textures and 6 tints make 6 cells, the
        // last 2 tinted and without a texture.
        if (tints != null) gridContentLength = Mathf.Max(gridContentLength, tints.Length);

        //then generate grid from component
        grid = GenerateGrid(gridContentLength,
                            mcCellSize, mcCellSpacing, mcPadding,
                            mainContent,
                            tints);
        deployedContents[0] = grid;

        //After that, add button logic
        for (int i = 0; i < gridContentLength; ++i)
        {
            //cachetexture
            ApplyToGridCellRef applyToGridCellRef = grid[i].content.GetComponent<ApplyToGridCellRef>();
            // The as-cast gives null for a texture that is not a Texture2D, and the value is fixed
            // at build time for the closure below.
            Texture2D texture = (applyToGridCellRef.texture != null) ? applyToGridCellRef.texture as Texture2D : null;
            // A copy of i, because a for-loop variable is shared by all iterations and every
            // closure would otherwise see its final value.
            int       cacheValue = i;

            applyToGridCellRef.SetToggleSelectedListener(() =>
                                                         {
                                                             // Main-grid clicks always report mcApplyType.
                                                             InvokeOnGridCellClicked(grid, mcApplyType, texture, cacheValue);
                                                         });
        }

        if (grid == null) return null;
        return grid.transform as RectTransform;
    }

    /// <summary>
    /// Fills deployedContents[1] with a toggle grid of subContent1 textures and no tints, or
    /// returns null when there are no sub textures.
    /// </summary>
    protected override RectTransform GenerateSubContent1()
    {
        //if no sub1 content or content length is zero, return null;
        if (!hasSubContent1) return null;

        //get length, and generate grid
        var gridItemLength = subContent1.Length;
        //then generate grid from component
        var grid = GenerateGrid(subContent1.Length,
                                sc1CellSize, sc1CellSpacing, sc1Padding,
                                subContent1, null);
        deployedContents[1] = grid;

        //After that, add button logic
        for (int i = 0; i < gridItemLength; ++i)
        {
            //cachetexture
            ApplyToGridCellRef applyToGridCellRef = grid[i].content.GetComponent<ApplyToGridCellRef>();
            Texture2D texture = (applyToGridCellRef.texture != null) ? applyToGridCellRef.texture as Texture2D : null;
            int       cacheValue = i;
            // The apply type is chosen at click time rather than build time, so later changes to
            // either field take effect; MATERIAL is widened to the OR with mcApplyType, and any
            // other value is sent as it is.
            applyToGridCellRef.SetToggleSelectedListener(() =>
                                                         {
                                                             //set apply type from main if subcontent mode is material
                                                             var applyType = ((sc1ApplyType == ApplyType.MATERIAL)
                                                                 ? combinedApplyType
                                                                 : sc1ApplyType);
                                                             InvokeOnGridCellClicked(grid, applyType,
                                                                                     texture, cacheValue);
                                                         });
        }
        if (grid == null) return null;
        return grid.transform as RectTransform;
    }

    /// <summary>
    /// Builds ApplyData for an explicit type from the asset path recorded for obj, with every
    /// occurrence of Icon removed; a null or unknown obj gives a null path.
    /// </summary>
    public ApplyData CreateApplyData(ApplyType type, object obj, int intValue)
    {
        //get asset path of 
        string assetPath = GetAssetPath(obj);

        //if not empty, replace assetpath
        if (!string.IsNullOrEmpty(assetPath)) assetPath = assetPath.Replace("Icon", "");

        return new ApplyData(type, assetPath) { intValue = intValue };
    }

    /// <summary>
    /// Same as the typed overload, but picks the type by section: 0 gives mcApplyType, and any
    /// other index follows the sub-content rule that widens MATERIAL to combinedApplyType.
    /// </summary>
    public ApplyData CreateApplyData(int sectionIndex, object obj, int intValue)
    {
        //get asset path of 
        string assetPath = GetAssetPath(obj);

        //if not empty, replace assetpath
        if (!string.IsNullOrEmpty(assetPath)) assetPath = assetPath.Replace("Icon", "");

        return new ApplyData((sectionIndex == 0)
                ? mcApplyType
                : ((sc1ApplyType == ApplyType.MATERIAL)
                    ? combinedApplyType
                    : sc1ApplyType),
            assetPath) { intValue = intValue };
    }

    /// <summary>
    /// Looks obj up in objectAssetPathMap; a null or unmapped object yields null rather than an
    /// exception.
    /// </summary>
    public string GetAssetPath(object obj)
    {
        if (obj == null) return null;

        if (objectAssetPathMap.ContainsKey(obj))
        {
            return objectAssetPathMap[obj];
        }

        return null;
    }

    #region DELEGATES EVENTS

    public delegate void GridCellClickedDelegate(SelectElementApplyToViewHandler handler, ApplyType applyType, object obj, int intValue = -1);
    /// <summary>
    /// A true result stops UpdateSelected's scan at that cell and turns off switch-off on the
    /// grid's toggle group.
    /// </summary>
    public delegate bool UpdateSelectedGridCellDelegate(SelectElementApplyToViewHandler handler, SelectElementGrid.GridItemInstance itemInstanceToEvaluate, ApplyType applyType, object obj, int intValue = -1);
    /// <summary>
    /// Called once per main grid build; the length of the returned array can make the grid larger.
    /// </summary>
    public delegate Color[] GetTintsMethod(SelectElementApplyToViewHandler handler);
    public delegate void ViewInstanceChanged(SelectElementApplyToViewHandler viewHandler, Component uiElement, VariableViewData drawableVariable);

    //set listener
    public void SetGridCellClickListener(GridCellClickedDelegate del)
    {
        // Assigning replaces any earlier delegate, so only one click listener is held at a time.
        _onGridCellClicked = null; //clear on set
        _onGridCellClicked = del;
    }

    public void SetGetTintsMethodListener(GetTintsMethod del)
    {
        _getTintsMethod = null; //clear on set
        _getTintsMethod = del;
    }

    public void SetUpdateGridCellListener(UpdateSelectedGridCellDelegate del)
    {
        _onUpdateSelectedGridCell = null; //clear on set
        _onUpdateSelectedGridCell = del;
    }

    /// <summary>
    /// Replaces all three delegates at once; passing null for one of them removes it.
    /// </summary>
    public void SetListeners(GridCellClickedDelegate       cellClickedDelegate,
                             GetTintsMethod                getTintsMethod,
                             UpdateSelectedGridCellDelegate updateSelectedGridCellDelegate)
    {
        SetGridCellClickListener(cellClickedDelegate);
        SetGetTintsMethodListener(getTintsMethod);
        SetUpdateGridCellListener(updateSelectedGridCellDelegate);
    }

    public override void RemoveAllListeners()
    {
        base.RemoveAllListeners();
        _onGridCellClicked = null;
        _getTintsMethod = null;
        _onUpdateSelectedGridCell = null;

        // Also drops the checkbox value-change subscribers added through AddListener.
        _onViewInstanceValueChanged = null;
    }

    /// <summary>
    /// GetComponentInParent starts at the grid itself, where GenerateGrid put the group; once
    /// switch-off is off, the group keeps one cell on.
    /// </summary>
    void KeepOneItemSelected(SelectElementGrid grid)
    {
        //for autoloading, make sure toggle group always has atleast one item selected.
        var toggleGroup = grid.GetComponentInParent<ToggleGroup>();
        if (toggleGroup != null) toggleGroup.allowSwitchOff = false;
    }

    /// <summary>
    /// Returns false when no update delegate is set, so UpdateSelected then walks every cell
    /// without effect.
    /// </summary>
    private bool InvokeUpdateSelectedGridCell(SelectElementGrid              grid,
                                              SelectElementGrid.GridItemInstance itemInstanceToEvaluate,
                                              ApplyType                            applyType, object obj,
                                              int                                  intValue = -1)
    {
        if (_onUpdateSelectedGridCell != null)
        {
            if (_onUpdateSelectedGridCell(this, itemInstanceToEvaluate, applyType, obj, intValue))
            {
                KeepOneItemSelected(grid);
                return true;
            }
        }

        return false;
    }

    private void InvokeOnGridCellClicked(SelectElementGrid grid, ApplyType applyType, object obj, int intValue = -1)
    {
        //send apply type and texture (if null?)
        if (_onGridCellClicked != null)
        {
            _onGridCellClicked(this, applyType, obj, intValue);
            // The group is locked only when a click listener exists; with no listener, a click
            // changes nothing here.
            KeepOneItemSelected(grid);
        }
    }

    private Color[] InvokeGetTintsMethod()
    {
        if (_getTintsMethod != null)
        {
            return _getTintsMethod(this);
        }

        return null;
    }

    /// <summary>
    /// Passes each cell's texture and index to the update delegate in order, with the same
    /// applyType for all cells, and stops at the first true.
    /// </summary>
    private void UpdateSelected(SelectElementGrid grid, ApplyType applyType)
    {
        if (grid == null) return;
        int count = grid.Count;

        for (int i = 0; i < count; ++i)
        {
            //cachetexture
            var             itemInstance = grid[i];
            ApplyToGridCellRef applyToGridCellRef = itemInstance.content.GetComponent<ApplyToGridCellRef>();

            Texture2D texture = (applyToGridCellRef.texture != null) ? applyToGridCellRef.texture as Texture2D : null;
            int       cacheValue = i;

            if (InvokeUpdateSelectedGridCell(grid, itemInstance, applyType, texture, cacheValue)) break;
        }
    }

    //it's different from DEselect -- this one hard sets toggle off
    private void ResetSelected(SelectElementGrid grid)
    {
        if (grid == null) return;
        int count = grid.Count;

        for (int i = 0; i < count; ++i)
        {
            // Reaches the ref through the cell's GameObject and its children, while UpdateSelected
            // reads it from the content transform.
            grid[i].go.GetComponentInChildren<ApplyToGridCellRef>().Deselect(false);
        }
    }

    //public
    public void ResetAllSelected()
    {
        // Slot 0 is skipped while it holds the checkbox grid, whose cells carry no
        // ApplyToGridCellRef.
        int arrayLength = deployedContents.Length;
        for (int i = 0; i < arrayLength; ++i)
        {
            if (i == 0 && overrideMainContent) continue;
            ResetSelected(deployedContents[i]);
        }
    }

    public void ResetSubContent1Selected()
    {
        // An ungenerated, null slot 1 is ignored by ResetSelected.
        ResetSelected(deployedContents[1]);
    }

    /// <summary>
    /// Scans both sections with combinedApplyType, unlike UpdateSelected(int), which uses
    /// mcApplyType for slot 0.
    /// </summary>
    public void UpdateAllSelected()
    {
        //if main content used, update
        if (!overrideMainContent) UpdateSelected(deployedContents[0], combinedApplyType);
        //update subcontent1
        UpdateSelected(deployedContents[1], combinedApplyType);
    }

    public void UpdateSelected(int index)
    {
        // Out-of-range indices are ignored; slot 0 is skipped while it holds checkboxes, and any
        // slot other than 0 uses combinedApplyType.
        if (index < 0
            || index >= deployedContents.Length) return;

        //if not main content
        if (!overrideMainContent
            || index != 0) UpdateSelected(deployedContents[index], ((index == 0) ? mcApplyType : combinedApplyType));
    }

    #endregion DELEGATES EVENTS

    #region OVERRIDE MAIN CONTENT -- Display checkbox

    [Header("Override Main Content")]
    public bool overrideMainContent = false;
    /// <summary>
    /// Each entry's index selects the main-grid cell that its view instance is placed in.
    /// </summary>
    public CheckboxItemRef[] checkboxButtonsItemRefArray;

    /// <summary>
    /// Keyed by each view's shown name; filled when the checkbox grid is built and emptied by
    /// CleanContents.
    /// </summary>
    private Dictionary<string, ViewInstance> _viewInstanceMap = new Dictionary<string, ViewInstance>();

    public Dictionary<string, ViewInstance> viewInstanceMap
    {
        get { return _viewInstanceMap; }
    }

    [Serializable]
    public class CheckboxItemRef : SelectElementFreeViewHandler.BaseItemRef
    {
        public string[] toggleLabels;

        public override VariableViewData CreateDrawableVariableData()
        {
            VariableViewData variableViewData =  base.CreateDrawableVariableData();
            // Adds the toggle labels to the base drawable data as a child node named
            // checkbox_label.
            variableViewData.viewNode.AddChild(DataNode<string[]>.CreateDataNode("checkbox_label",toggleLabels));
            return variableViewData;
        }
    }

    /// <summary>
    /// Multicast, unlike the grid delegates: AddListener combines subscribers and RemoveListener
    /// takes one out.
    /// </summary>
    private ViewInstanceChanged _onViewInstanceValueChanged;

    public void AddListener(ViewInstanceChanged del)
    {
        _onViewInstanceValueChanged += del;
    }

    public void RemoveListener(ViewInstanceChanged del)
    {
        _onViewInstanceValueChanged -= del;
    }

    /// <summary>
    /// For each item ref, creates a view instance inside the cell at its index, calls onCreateDel,
    /// stretches the view over the cell, forwards its value changes to _onViewInstanceValueChanged
    /// and records it by shown name.
    /// </summary>
    private void AddItemsInGridAndViewInstancesArray(SelectElementFreeViewHandler.BaseItemRef[] itemRefs,
                                                    SelectElementGrid             grid,
                                                    Action<ViewInstance>          onCreateDel = null)
    {
        if (itemRefs == null) return;
        var length = itemRefs.Length;
        for (int i = 0; i < length; ++i)
        {
            //grab reference
            var itemRef = itemRefs[i];

            //add items to grid
            var                parentTransform = grid[itemRef.index].content;
            ViewInstance viewInstance    = AccordionViewInstanceManager.Instance.CreateViewInstance(parentTransform, itemRef.CreateDrawableVariableData());

            //invoke del before creating
            if (onCreateDel != null) onCreateDel(viewInstance);

            //cache rect to edit
            var uiRect = viewInstance.view.transform as RectTransform;

            //first stretch out to fit the view parent
            UIHelper.ChangeAnchor(uiRect, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
            // Zero offsets on top of the stretch anchors make the view cover the cell exactly.
            UIHelper.SetRectOffsetMax(uiRect, Vector2.zero);
            UIHelper.SetRectOffsetMin(uiRect, Vector2.zero);

            //ADD viewinstance listener
            viewInstance.AddListener((uiElement, drawableVariable) =>
            {
                    //invoke event if there is any
                    if (_onViewInstanceValueChanged != null) _onViewInstanceValueChanged(this, uiElement, drawableVariable);
            });

            //map 
            _viewInstanceMap.Add(viewInstance.drawableVariable.shownName, viewInstance);
        }
    }

    public override void CleanContents()
    {
        base.CleanContents();
        //clean dictionary
        foreach (var vi in _viewInstanceMap.Values)
        {
            // Object.Destroy takes effect at the end of the frame, so the views stay briefly after
            // the map is cleared.
            UnityEngine.Object.Destroy(vi.view);
        }

        _viewInstanceMap.Clear();
    }

    #endregion OVERRIDE MAIN CONTENT -- Display checkbox

    /// <summary>
    /// Per-cell component that owns the cell's toggle, its on-state image and a child RawImage that
    /// shows the texture and tint.
    /// </summary>
    public class ApplyToGridCellRef : MonoBehaviour
    {
        private APEXToggle      _toggle;

        public APEXToggle toggle
        {
            get { return _toggle; }
        }

        /// <summary>
        /// Set at the end of Initialize; texture and color go through it, so Initialize must run
        /// first.
        /// </summary>
        private RawImage _iconRawImage;

        private bool _isInitialized = false;

        public Texture texture
        {
            get { return _iconRawImage.texture; }
            set { _iconRawImage.texture = value; }
        }

        public Color color
        {
            get { return _iconRawImage.color; }
            set { _iconRawImage.color = value; }
        }

        public void Initialize()
        {
            // Guarded so that a repeated call adds no second RawImage or toggle.
            if (_isInitialized) return;

            //create icon raw image
            var iconRawImage = this.gameObject.AddComponent<RawImage>();

            //toggles
            _toggle = this.gameObject.AddComponent<APEXToggle>();
            // Joins the nearest ToggleGroup above, which GenerateGrid adds to the grid before
            // cells are initialized.
            _toggle.group = this.gameObject.GetComponentInParent<ToggleGroup>();

            //create graphic
            _toggle.graphic = new GameObject("OnOffGraphic").AddComponent<Image>();
            // The RawImage on the cell itself is the toggle's target graphic and takes the
            // toggle's state colours, while the separate child image carries the texture.
            _toggle.targetGraphic = iconRawImage;
            RectTransform graphicRect = _toggle.graphic.rectTransform;
            graphicRect.SetParent(this.transform);

            UIHelper.ChangeAnchor(graphicRect, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
            UIHelper.SetRectOffsetMax(graphicRect, Vector2.zero);
            UIHelper.SetRectOffsetMin(graphicRect, Vector2.zero);

            ApplyButtonTheme.ApplyDefaultToggleColor(_toggle);
            _toggle.RemoveNavigationMode();
            _toggle.colors = ColorBlock.defaultColorBlock; //default
            // Scaled to 105%, and the icon is created later and drawn on top as a later sibling,
            // so the on-state image shows only as a rim around the icon.
            _toggle.graphic.transform.localScale = new Vector3(1.05f, 1.05f, 1.05f);

            //texture section
            var gridIconGameObject = new GameObject("Grid Icon");
            //set up and parentin ui rect 
            var gridIconUiRect = gridIconGameObject.AddComponent<RectTransform>();
            gridIconUiRect.SetParent(this.transform);
            gridIconUiRect.localScale = Vector3.one;

            // The zero pivot differs from the on-graphic's centred pivot, but with stretch anchors
            // and zero offsets the icon fills the cell either way.
            UIHelper.ChangeAnchor(gridIconUiRect, UIAnchor.ALLSTRETCH, Vector2.zero);
            UIHelper.SetRectOffsetMax(gridIconUiRect, Vector2.zero);
            UIHelper.SetRectOffsetMin(gridIconUiRect, Vector2.zero);

            _iconRawImage = gridIconGameObject.AddComponent<RawImage>();
            _isInitialized = true;
}

        /// <summary>
        /// Removes the listeners and the group before deselecting, so turning the toggle off calls
        /// no registered callback.
        /// </summary>
        internal void Clean()
        {
            //remove all listeners
            toggle.onValueChanged.RemoveAllListeners();
            toggle.group = null;

            Deselect();
        }

        public void Select(bool withDelegate = true)
        {
            if (withDelegate) _toggle.isOn = true;
            else _toggle.SetValue(true);
        }

        public void Deselect(bool withDelegate = true)
        {
            if (withDelegate) _toggle.isOn = false;
            else _toggle.SetValue(false);
        }

        public delegate void OnItemSelected();

        /// <summary>
        /// Replaces any earlier listener, and the callback runs only when the toggle turns on, so
        /// switching a cell off reports nothing.
        /// </summary>
        public void SetToggleSelectedListener(OnItemSelected listener)
        {
            _toggle.onValueChanged.RemoveAllListeners();
            if (listener != null)
                _toggle.onValueChanged.AddListener(flag =>
                                                   {
                                                       if (flag) listener();
                                                   });
        }
    }
}
