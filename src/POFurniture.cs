/*
 * Builds the draggable place-objects panel: a row of tab toggles, one per tab item from
 * POUIHandler, and a grid of content buttons for the selected tab. Initialize creates the panel
 * and registers CreateContent and SetContentIcon as handler callbacks. CreateUI, run after tab
 * items arrive, creates the tab menus once, then selects and downloads the starting tab. Tab state
 * lives in currentTabIndex and initialTabIndex, while isDownloadContentFinished blocks tab
 * switching during a content download. In sketch mode only the types in sketchModeTypes can be
 * selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class POFurniture : POView
{
    //When position is below 0, initial tab will be the first item in the tab list.
    private int currentTabIndex = -1;
    private int initialTabIndex = -1;
    /// <summary>
    /// -1 means no starting tab has been chosen yet; CreateUI then defaults it to 0.
    /// </summary>
    private bool needsDefaultInitialIndex { get { return initialTabIndex == -1; } }

    //Don't really know if we need to ask it to be done by other method, or simple this status is enough
    private bool isDownloadContentFinished = true;

    /// <summary>
    /// Built in the order of the handler's tab items, so a menu's list index equals the tab index
    /// used by IndexToType and TypeToIndex.
    /// </summary>
    private List<POMenuHelper> menus = new List<POMenuHelper>();

    public POUIHandler pouiHandler;
    public CameraController controller;

    private int paddingOffset = 12;
    private float cellSize = 200;
    private Vector2 startPosition = new Vector2(20, -20);
    private Vector2 startSize = new Vector2(655, 600);
    private float panelSize;
    private float contentSize;

    /// <summary>
    /// Set in Initialize by integer division of panel width by cell size. For example, 655 / 200
    /// gives 3.
    /// </summary>
    int columnCount;
    private DraggableUIView draggableUIView;

    private bool isSketchMode;
    private POType[] sketchModeTypes = new POType[]
    {
        POType.BATHROOM,
        POType.KITCHEN,
        POType.STAIRS,
        POType.DOOR,
        POType.WINDOW,
    };

    static readonly Color placeholderColor = new Color(0x99 / 255f, 0x99 / 255f, 0x99 / 255f);

    /// <summary>
    /// On a repeat call, the old panel is destroyed and the menus cleared, so the next CreateUI
    /// rebuilds every tab. The method always ends with the panel hidden.
    /// </summary>
    public override void Initialize()
    {
        controller = CameraController.self;
        if (draggableUIView != null)
        {
            menus.Clear();
            UnityEngine.Object.Destroy(mainPanel.gameObject);
        }

        draggableUIView = DraggableUIView.Create("POPanel", DraggableUI.LayoutGroupType.GRID);
        draggableUIView.boundChecker.Initialized();
        mainPanel = draggableUIView.draggableRect;
        tabPanel = draggableUIView.tabPanelRect;
        contentPanel = draggableUIView.contentPanelRect;
        filler = draggableUIView.fillerRect;

        // The grid settings come from SetUpGridLayoutGroup: 12-pixel padding, 200-pixel square
        // cells, no spacing, and rows filled left to right.
        contentPanel.GetComponent<GridLayoutGroup>();
        DraggableUI.SetUpGridLayoutGroup(draggableUIView,
            new RectOffset(paddingOffset, paddingOffset, paddingOffset, paddingOffset),
            Vector2.one * cellSize,
            Vector2.zero,
            TextAnchor.MiddleCenter,
            GridLayoutGroup.Corner.UpperLeft,
            GridLayoutGroup.Axis.Horizontal,
            GridLayoutGroup.Constraint.Flexible);

        DraggableUI.SetSizeAndPosition(draggableUIView, startPosition, startSize);
        panelSize = mainPanel.rect.width;
        contentSize = cellSize;
        columnCount = (int)panelSize / (int)contentSize;

        pouiHandler.OnFinishedDownloadContentItem = CreateContent;
        pouiHandler.OnFinishedDownloadThumbnail = SetContentIcon;

        mainPanel.anchoredPosition = startPosition;
        Hide();

    }

    #region UI for Converting the Type to Index and reverse.

    public POType IndexToType(int index)
    {
        // Out-of-range indexes, including -1, give POType.NONE.
        if (index < 0 || index >= pouiHandler.tabItems.Count)
        {
            return POType.NONE;
        }
        return pouiHandler.tabItems[index].type;
    }

    public int TypeToIndex(POType type)
    {
        for (int i = 0; i < pouiHandler.tabItems.Count; i++)
        {
            if (pouiHandler.tabItems[i].type == type)
            {
                return i;
            }
        }

        // -1 when the type has no tab.
        return -1;
    }

    #endregion

    #region UI for Create Separate Tabs and its Content.

    private bool IsAllowedInSketch(POType type)
    {
        return sketchModeTypes.Contains(type);
    }

    private bool IsAllowedInSketch(int index)
    {
        POType type = IndexToType(index);
        return IsAllowedInSketch(type);
    }

    private int GetSketchModeLowestIndex()
    {
        for (int i = 0; i < pouiHandler.tabItems.Count; i++)
        {
            if (IsAllowedInSketch(pouiHandler.tabItems[i].type))
            {
                return i;
            }
        }

        // Falls back to 0 when no tab type is allowed in sketch mode.
        return 0;
    }

    #endregion

    #region Common UI Methods.

    /// <summary>
    /// Resets the download flag, so a tab switch left pending by an unfinished download is
    /// unblocked by each rebuild.
    /// </summary>
    public override void CreateUI()
    {
        isDownloadContentFinished = true;
        pouiHandler.ResetSelectedObject();

        int lowestIndex = GetSketchModeLowestIndex();

        // Tab menus are created only once per panel; later calls only reselect the tab and refresh
        // interactability.
        if (menus.Count == 0)
        {
            if (needsDefaultInitialIndex)
            {
                initialTabIndex = 0;
            }

            for (int i = 0; i < pouiHandler.tabItems.Count; i++)
            {
                var type = pouiHandler.tabItems[i].type;
                var isAllowedInSketch = IsAllowedInSketch(type);
                var menu = POMenuHelper.Create(contentPanel, tabPanel, type, ToggleTabMenu);

                menu.apexToggle.SkipTransition(true);
                menu.ShowText(false);

                if (isSketchMode && !isAllowedInSketch)
                {
                    menu.apexToggle.interactable = false;
                    if (needsDefaultInitialIndex)
                    {
                        initialTabIndex = lowestIndex;
                    }
                }

                if (i == initialTabIndex)
                {
                    POMenuHelper.SetToggle(menu.apexToggle, true);
                }

                menus.Add(menu);
            }

            var hLayout = tabPanel.GetComponent<HorizontalLayoutGroup>();
            // Width is reserved for at least 10 tabs. For example, 7 tabs with a 60-wide tab and 4
            // spacing give 10 × 64 + 4 = 644.
            var tabCount = Mathf.Max(10, pouiHandler.tabItems.Count);
            var spacing = hLayout.spacing;
            var tabsWid = tabCount * (POMenuHelper.tabWidth + spacing) + spacing;
            mainPanel.sizeDelta = new Vector2(tabsWid, mainPanel.sizeDelta.y);

            // Keeps the filler after the newly added tabs.
            filler.SetAsLastSibling();
        }

        // Check if the current tab index is allowed, if not set it to lowest sketch mode index.
        currentTabIndex = initialTabIndex;
        if (isSketchMode)
        {
            // A tab not allowed in sketch mode is replaced, in both indexes, by the first allowed
            // tab.
            if (!IsAllowedInSketch(currentTabIndex) || !IsAllowedInSketch(initialTabIndex))
            {
                currentTabIndex = initialTabIndex = lowestIndex;
            }
        }

        // Downloads only when the grid is empty; otherwise the tab is just toggled on again.
        if (contentPanel.transform.childCount == 0 && isDownloadContentFinished)   // not when the tab toggled on above is already downloading
        {
            POMenuHelper.SetToggle(menus[currentTabIndex].apexToggle, true);
            pouiHandler.DownloadObjects(currentTabIndex);
        }
        else
        {
            POMenuHelper.SetToggle(menus[initialTabIndex].apexToggle, true);
        }

        // Runs on every call because sketch mode is re-read on each Show and can differ from when
        // the tabs were made.
        for (int i = 0; i < menus.Count; i++)
        {
            var isAllowedInSketch = IsAllowedInSketch(i);
            if (isSketchMode && !isAllowedInSketch)
            {
                menus[i].apexToggle.interactable = false;
            }
            else
            {
                menus[i].apexToggle.interactable = true;
            }
        }
    }

    public POType GetCurrentTabType()
    {
        return IndexToType(currentTabIndex);
    }

    //This method seems necessary only when sketch openings methods are used, otherwise there is not much need for it.
    public void SetCurrentTab(POType type)
    {
        
        // TypeToIndex returns -1 for a type with no tab.
        int indx = TypeToIndex(type);
        int lowestIndex = GetSketchModeLowestIndex();

        if (isSketchMode && !IsAllowedInSketch(type))
        {
            initialTabIndex = lowestIndex;
        }

        // Before the menus exist, only the index is stored, and CreateUI applies it when it builds
        // them.
        if (menus.Count == 0)
        {
            initialTabIndex = indx;
            return;
        }

        // On an active panel, the toggle is set directly, which goes through the menu's OnToggle
        // and so ToggleTabMenu. On a hidden panel, the index waits for the next CreateUI.
        if (mainPanel.gameObject.activeSelf)
        {
            POMenuHelper.SetToggle(menus[indx].apexToggle, true);
        }
        else
        {
            initialTabIndex = indx;
        }

    }

    /// <summary>
    /// Sketch mode is read here so the CreateUI that follows Show uses the current mode.
    /// </summary>
    public override void Show()
    {
        isSketchMode = CameraController.self.sketchMode;
        mainPanel.gameObject.SetActive(true); 
    }

    /// <summary>
    /// Clears the current tab's content buttons and the handler's content before hiding; the menus
    /// themselves are kept.
    /// </summary>
    public override void Hide()
    {
        if (menus.Count > 0 && menus[currentTabIndex] != null)
        {
            menus[currentTabIndex].ResetContent();
        }
        pouiHandler.ResetContent();

        mainPanel.gameObject.SetActive(false);
    }

    #endregion

    #region Tab Related UI Callbacks

    /// <summary>
    /// Switching to a new tab starts its content download and records it in both indexes. Toggling
    /// the same tab again does nothing.
    /// </summary>
    public void ToggleTabMenu(POType _type)
    {
        int curIndex = TypeToIndex(_type);
        bool hasTabChanged = curIndex != currentTabIndex;

        if (!isDownloadContentFinished)  // downloading  the thumbnails of mini Icon
        {
            //If it is downloading while other tab is toggled on, then it will toggle on the last index.
            if (hasTabChanged)
            {
                POMenuHelper.SetToggle(menus[currentTabIndex].apexToggle, true);
                return;
            }
        }
        else if (pouiHandler != null)  // Download contents information of each Tabs from the AB
        {
            if (hasTabChanged)
            {
                isDownloadContentFinished = false;
                initialTabIndex = currentTabIndex = curIndex;
                pouiHandler.DownloadObjects(currentTabIndex);
            }
        }
    }

    #endregion

    #region Content Related UI Callbacks

    /// <summary>
    /// Makes one button per downloaded content item, showing a grey placeholder icon until
    /// SetContentIcon applies thumbnails. Each button's listener gets the current tab index and the
    /// item index.
    /// </summary>
    private void CreateContent()
    {
        // Create New Content Prefabs
        for (int i = 0; i < pouiHandler.contentItems.Count; ++i)
        {
            var contentItem = pouiHandler.contentItems[i];
            var content = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>("UI_v2/PlaceObjects/POUI/POContent"));
            content.name = contentItem.name;
            content.transform.SetParent(contentPanel);
            content.transform.localScale = Vector3.one;

            var btn = content.GetComponent<APEXButton>();
            var label = content.transform.Find("Text").GetComponent<Text>();
            var icon = content.transform.Find("Icon").GetComponent<Image>();
            icon.sprite = UITheme.image.sprite;
            icon.color = placeholderColor;

            label.text = contentItem.name;
            ApplyTextTheme.ApplyB2(label);

            var normalColor = ColorBlock.defaultColorBlock;
            normalColor.normalColor = UITheme.thumbnail_bg.color;
            normalColor.pressedColor = UITheme.thumbnail_bg_focus.color;
            normalColor.selectedColor = UITheme.thumbnail_bg_focus.color;
            normalColor.highlightedColor = UITheme.thumbnail_bg_hover.color;
            normalColor.disabledColor = UITheme.thumbnail_bg_disabled.color;

            var focusLabelColor = ColorBlock.defaultColorBlock;
            focusLabelColor.normalColor = UITheme.panel_text.color;
            focusLabelColor.pressedColor = UITheme.panel_text.color;
            focusLabelColor.highlightedColor = UITheme.panel_text.color;
            focusLabelColor.selectedColor = UITheme.panel_text.color;
            focusLabelColor.disabledColor = UITheme.panel_text.color;

            var highlightIconColor = ColorBlock.defaultColorBlock;
            highlightIconColor.normalColor = UITheme.thumbnail_bg_hover.color;
            highlightIconColor.pressedColor = UITheme.thumbnail_bg_hover.color;
            highlightIconColor.highlightedColor = UITheme.thumbnail_bg_hover.color;
            highlightIconColor.selectedColor = UITheme.thumbnail_bg_hover.color;
            highlightIconColor.disabledColor = UITheme.thumbnail_bg_hover.color;

            if (btn != null)
            {
                APEXButton.AttachIconContent(btn, highlightIconColor);
                APEXButton.AttachTextContent(btn, focusLabelColor);
                btn.colors = normalColor;
            }

            // Wires the button to the handler with the tab index and item position, so the handler
            // can identify which item was pressed.
            pouiHandler.AddButtonListener(content, currentTabIndex, i);
        }

        // Grid borders are computed one frame later, from all the buttons then under the content
        // panel.
        Utils.CallMethodNextFrame(() =>
        {
            CreateGrid();
        });

        // Marks the download as finished, which lets ToggleTabMenu switch tabs again.
        if (!isDownloadContentFinished)
        {
            isDownloadContentFinished = true;
        }
    }

    private void SetContentIcon()
    {
        pouiHandler.SetContentButtonIcon();
    }

    /// <summary>
    /// Draws inner grid lines: a 2-pixel right border except in the last column, and a 2-pixel
    /// bottom border except in the row after the full ones. For example, 7 buttons in 3 columns
    /// make 2 full rows, so buttons 2 and 5 lose the right border and button 6 loses the bottom
    /// border.
    /// </summary>
    private void CreateGrid()
    {
        var btns = contentPanel.GetComponentsInChildren<APEXButton>();

        // This counts full rows, not columns, by integer division.
        int columns = btns.Length / columnCount;
        int row = 1;
        for (int i = 0; i < btns.Length; ++i)
        {

            int num = (i + 1) % columnCount; // the remainder counts the columns, 0 marks the last column of a row
            var border = btns[i].transform.Find("Border").GetComponent<RectTransform>();
            float right = num == 0 ? 0 : 2;
            float bottom = row > columns ? 0 : 2;

            border.offsetMin = new Vector2(border.offsetMin.x, bottom);
            border.offsetMax = new Vector2(-right, border.offsetMax.y);

            if (num == 0)
            {
                row++;
            }
        }
    }

    #endregion
}
