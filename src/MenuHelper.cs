/*
 * Drives one toolbar dropdown button: the button face with its icon, label and drop arrow, and a
 * scrolling list of menu items beneath it. A static factory instantiates the prefab, sets its type
 * and icon, and wires up a ScrollRect. Callers then fill the list through AddItem or the room,
 * level and mode populators, and each populator ends by resizing the dropdown to its item count.
 * Opening and closing go through the shared Toolbar, which tracks the single active menu and
 * decides when a registered listener is told. For the room menu, an overlay of floor and ceiling
 * hide buttons is built per room, kept aligned with the list and kept in step with each room's
 * visibility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Lives on the dropdown button prefab. Awake requires an APEXButton on the same object and caches
/// every child transform. Most setters below find a part by searching that cached list for the
/// first name containing a given token.
/// </summary>
public class MenuHelper : MonoBehaviour
{
    /// <summary>
    /// Display names of the mode items. SetMode and ForceButtonPressed look up children under
    /// Viewport/Content by exactly these names, so the mode menu's item objects must carry the same
    /// names.
    /// </summary>
    public static readonly string aerialModeName = "Aerial";
    public static readonly string sketchModeName = "Sketch";
    public static readonly string walkModeName = "Walk";
    public static readonly string vrModeName = "VR";
    public static readonly string previewModeName = "Preview";
    public static readonly string areaModeName = "Calculate";

    // Mode constants are added here for convenience
    public const int AERIAL_MODE = 0;
    /// <summary>
    /// These are compared directly against controller.modeStatus in ForceButtonPressed(string,
    /// int). A mode item therefore appears pressed only when its constant equals the value the
    /// controller reports for that mode.
    /// </summary>
    public const int SKETCH_MODE = 1;
    public const int WALKTHROUGH_MODE = 2;
    public const int VR_MODE = 3;
    public const int PREVIEW_MODE = 4;
    public const int AREA_MODE = 5;
    static List<Transform> buttonObjects = new List<Transform>();
    /// <summary>
    /// Holds one entry per room listed in the room menu, pairing the room with its floor and
    /// ceiling buttons. PopulateRoomsMenu clears and refills it, and VoidButtonsUpdate reads it to
    /// refresh the icons.
    /// </summary>
    List<VoidButtons> voidButtons = new List<VoidButtons>();

    /// <summary>
    /// Overlay hierarchy for the room menu, built lazily by CreateVoidButtonParent. Unhide Viewport
    /// is masked and sits under the scroll view; it holds Unhide Background, which holds one Void
    /// Buttons row per room.
    /// </summary>
    private GameObject unhideViewportGameobject;
    private GameObject unhideBackgroundGameobject, instantiatedVoidParent, voidButtonsParent;
    /// <summary>
    /// Hold the most recently created pair of void buttons. VoidButtonsUpdate uses them only to
    /// check whether any buttons exist.
    /// </summary>
    private GameObject ceilingUnhideImage, floorUnhideImage;
    Transform hideImage;
    public List<ArchRoom> voidRooms = new List<ArchRoom>();

    /// <summary>
    /// Every transform under the button, inactive ones included, captured once in Awake so that
    /// parts hidden later can still be found here.
    /// </summary>
    List<Transform> localButtonObjects = new List<Transform>();
    /// <summary>
    /// APEXButtons of the level rows in top-to-bottom storey order. PopulateLevelsMenu rebuilds
    /// this list and SetSelectedLevel scans it.
    /// </summary>
    List<APEXButton> levelList = new List<APEXButton>();
    Transform placeHolderDropdown;
    private RectTransform voidButtonsRectTransform;
    private RectTransform voidButtonsParentTransform;
    private RectTransform placeHolderRT;
    private Sprite hideFloorSp, unhideFloorSp;
    private Sprite hideCeilingSp, unhideCeilingSp;
    /// <summary>
    /// Counter appended to void button names. It only grows, by one per room on every repopulation,
    /// so each FloorButtonN or CeilingButtonN name differs from all earlier ones. UnhideFloor and
    /// UnhideCeiling rely on that when they look up the clicked button by name.
    /// </summary>
    private int nextNameNumber = 0;
    private class VoidButtons
    {
        public ArchRoom room;
        public GameObject floorBtn;
        public GameObject celingBtn;
    }

    /// <summary>
    /// Handle returned by AddItem, so callers can relabel or re-icon one item after creation
    /// without searching the hierarchy.
    /// </summary>
    public class ItemView
    {
        public TextExtension label { get; private set; }
        public Image icon { get; private set; }
        public GameObject gameobject { get; private set; }

        public ItemView(GameObject go, TextExtension label, Image icon)
        {
            gameobject = go;
            this.label = label;
            this.icon = icon;
        }

        public void ChangeText(string text)
        {
            label.SetText(text, null);
        }

        public void ChangeIcon(Sprite sprite)
        {
            icon.sprite = sprite;
        }
    }

    /// <summary>
    /// OnOpen and OnClose are delivered only while this menu is the toolbar's active menu; see
    /// CallDropdownListener.
    /// </summary>
    public interface IDropdownMenuListener
    {
        void OnOpen();
        void OnClose();
    }

    /// <summary>
    /// The type picks the face icon in SetIcon and decides in Toggle whether an empty list may
    /// still open.
    /// </summary>
    public enum MenuType
    {
        SITE = 0,
        LEVEL = 1,
        ROOM = 2,
        MODE = 3,
        PLACE_OBJECT = 4,
        USER = 5,
        SETTINGS = 6,
        PHOTO = 7,
        BUILD = 8,
        BLUETOOTH = 9,
        MOASURE = 10,
    }

    /// <summary>
    /// Read when the component is constructed. If Toolbar.self was not yet set then, the toolbar
    /// property fetches it again on first use.
    /// </summary>
    Toolbar _toolbar = Toolbar.self;

    [HideInInspector]
    public ScrollRect menuScroll;

    public MenuType menuType;

    bool menuSelected;
    ArchRoom displayedRoom;

    /// <summary>
    /// Widest label width seen since the last reset. It starts at float.MinValue so the first
    /// measured item always replaces it. UpdateTruncation derives the dropdown width from it and
    /// never goes below minWidth.
    /// </summary>
    float maxWidth = float.MinValue;
    float minWidth = 180f;

    public IDropdownMenuListener dropdownListener { get; private set; }

    #region CONSTANTS

    const string objectText = "TxtName";
    const string menuContent = "Viewport/Content";
    const string dropArrow = "ImgDropArrow";
    const string dropArrowNotif = "DropArrowPanel";
    const string dropDownMenu = "Dropdown Menu";
    const string iconImage = "ImgIcon";
    const string iconLayout = "LEIcon";
    const string iconNameLayout = "LEIconName";
    const string hlgDropDown = "HLGDropdown";
    const string leDivider = "LEDivider";
    const string nameLayout = "LEName";
    const string hlgMenuItem = "HLGMenuItem";

    #endregion

    CameraController _controller;
    /// <summary>
    /// Lazily cached references: each property below looks up its target once, on first read, and
    /// reuses it afterwards, so the lookups happen on first use rather than in Awake.
    /// </summary>
    CameraController controller
    {
        get { return _controller ?? (_controller = CameraController.self); }
    }

    int menuItemCount;
    bool isCollapsed;
    public bool updateTruncation;
    public bool isOverTheScreen;
    /// <summary>
    /// Height last computed by SetDropdownHeight, in canvas units. UpdateTruncation reuses it when
    /// it resizes the dropdown's width.
    /// </summary>
    float dropDownHeight;

    TextExtension _mainTextDisplay;
    public TextExtension mainTextDisplay
    {
        get { return _mainTextDisplay ?? (_mainTextDisplay = Utils.GetComponentInChildren<TextExtension>(transform, objectText)); }
    }

    CanvasScaler _canvasScaler;

    private CanvasScaler canvasScaler { get { return _canvasScaler ?? (_canvasScaler = controller.newCanvas.GetComponent<CanvasScaler>()); } }

    public int itemCount
    {
        get { return menuItemCount; }
    }

    GameObject _dropDownMenuGO;
    public GameObject dropDownMenuGO
    {
        get { return _dropDownMenuGO ?? (_dropDownMenuGO = Utils.GetComponentInChildren<Transform>(transform, dropDownMenu).gameObject); }
    }

    public float subMenuWidth { get; private set; }

    GameObject _menuContentGO;

    GameObject menuContentGO
    {
        get
        {
            return _menuContentGO ?? (_menuContentGO = dropDownMenuGO.transform.Find(menuContent).gameObject);
        }
    }

    RectTransform _nameHolder;
    RectTransform nameHolder
    {
        get
        {
            return _nameHolder ?? (_nameHolder = Utils.GetComponentInChildren<RectTransform>(transform, nameLayout));
        }
    }

    Transform _labelName;
    Transform labelName
    {
        get
        {
            return _labelName ?? (_labelName = Utils.GetComponentInChildren<Transform>(transform, nameLayout));
        }
    }

    Image _imageIcon;
    Image imageIcon
    {
        get
        {
            return _imageIcon ?? (_imageIcon = Utils.GetComponentInChildren<Image>(transform, iconImage));
        }
    }

    LayoutElement _layoutElement;
    LayoutElement layoutElement
    {
        get
        {
            return _layoutElement ?? (_layoutElement = GetComponent<LayoutElement>());
        }
    }

    APEXButton _apexButton;
    public APEXButton apexButton
    {
        get { return _apexButton ?? (_apexButton = GetComponent<APEXButton>());  }
    }

    /// <summary>
    /// Throws when the APEXButton is missing. Otherwise it hooks the button's state changes so that
    /// an open menu keeps its pressed look, and the drop arrow uses the focus style whenever the
    /// menu is open, hovered or pressed.
    /// </summary>
    private void Awake()
    {
        // When ApexButton.prefab is placed, set the ApexButton component and onStateChange into the Inspector
        // Otherwise buttons won't have onStateChange events.
        if (apexButton == null)
        {
            throw new System.Exception("Please provide APEX Button to apply Theme");
        }

        Image[] localImages = GetComponentsInChildren<Image>();
        Image dropArrowImage = null;

        foreach (var img in localImages)
        {
            // Exact name match. If several images share the name, the last one found is kept.
            if (dropArrow == img.name)
            {
                dropArrowImage = img;
            }
        }

        apexButton.AddListener(state => {

            // A return to Normal would drop the pressed look while the dropdown is open, so the
            // state is forced back to Pressed. A non-interactable button is put back to Disabled
            // instead.
            if (state == APEXSelectState.Normal) {
                if (menuSelected) {
                    apexButton.ForceStateUpdate (APEXSelectState.Pressed);
                } else if (!apexButton.interactable) {
                    apexButton.ForceStateUpdate (APEXSelectState.Disabled);
                }
            }

            if (menuSelected || state == APEXSelectState.Highlighted || state == APEXSelectState.Pressed) {
                dropArrowImage.Bind_Get_TOOLBAR_DropdownArrowFocus();
            } else {
                dropArrowImage.Bind_Get_TOOLBAR_DropdownArrowNormal ();
            }
        });

        // Includes inactive children, so the icon, divider and arrow parts can still be found
        // after being hidden.
        localButtonObjects = gameObject.transform.GetComponent<Button>().GetComponentsInChildren<Transform>(true).ToList();
    }

    /// <summary>
    /// Start runs after the creating call has returned, so the menuScroll that CreateDropdown
    /// assigned is available to every line here.
    /// </summary>
    void Start()
    {
        // The arrow is shown first and hidden again if the list has no items yet, so an empty menu
        // starts without an arrow.
        ShowDropArrow(true);

        if (menuScroll.transform.Find(menuContent).childCount < 1)
        {
            ShowDropArrow(false);
        }

        // The site menu's title is the scene name rather than a selected item.
        if (menuType == MenuType.SITE)
        {
            UpdateDisplayText(controller.sceneName);
        }
        //For Void Rooms
        hideImage = menuScroll.transform;
        // The content transform is the placeholder whose position and height VoidButtonsUpdate
        // copies, while the scroll view itself becomes the parent of the void overlay.
        placeHolderDropdown = menuScroll.transform.Find(menuContent);
        placeHolderRT = placeHolderDropdown.transform.GetComponent<RectTransform>();

        // Theme sprites cached for the floor and ceiling buttons. UnhideFloor, UnhideCeiling and
        // VoidButtonsUpdate swap between these and assume Start has already run.
        unhideFloorSp = UITheme.model.default_icons.unhidefloor_2.sprite;
        unhideCeilingSp = UITheme.model.default_icons.unhideceiling_2.sprite;
        hideFloorSp = UITheme.model.default_icons.hidefloor_2.sprite;
        hideCeilingSp = UITheme.model.default_icons.hideceiling_2.sprite;
    }





    #region MENU_METHODS

    /// <summary>
    /// Builds a dropdown from CameraController's prefab and returns its MenuHelper. A width of 0
    /// leaves the button's prefab minimum width alone, but SetMenuItemWidth still sets the dropdown
    /// panel's width to that value and its height to 0.
    /// </summary>
    public static MenuHelper CreateDropdown(string label, Sprite icon, int width, Transform parent, MenuType _menuType)
    {
        var go = GameObject.Instantiate(CameraController.self.prefabDropdownButton);
        go.name = label;
        // An empty label would leave the object nameless, so a fixed fallback name is used; the
        // displayed text stays empty.
        if (string.IsNullOrEmpty(go.name))
        {
            go.name = "Unnamed";
        }

        var displayText = Utils.GetComponentInChildren<TextExtension>(go.transform, objectText);
        displayText.text = label;

        var divider = Utils.GetComponentInChildren<Transform>(go.transform, leDivider);
        // The top-level divider is themed but starts hidden. SetAnchor later shows it only for
        // left-anchored menus.
        if (divider != null)
        {
            divider.GetComponentInChildren<Image>().Bind_Get_MAIN_Miscellaneous();
            divider.gameObject.SetActive(false);
        }

        // To assign the divider thickness to theme
        Transform divider2 = Utils.GetComponentInChildren<Transform>(go.transform, "ImDivider");
        if (divider2)
        {
            divider2.GetComponentInChildren<Image>().Bind_Get_MAIN_Miscellaneous();
        }


        // worldPositionStays false keeps the prefab's local layout values instead of converting
        // them into the parent's space.
        go.transform.SetParent(parent, false);
        if (width != 0)
        {
            go.GetComponent<LayoutElement>().minWidth = width;
        }

        var ret = go.GetComponent<MenuHelper>();
        ret.menuType = _menuType;
        ret.SetIcon(_menuType);	// To ensure the proper icon is set as per menu type,
                                // this SetIcon Function must be called before any menu gets instantiated
                                // Setting the icon works better when done in Awake as the guarantee of instantiation is more, but then
                                // we don't have a reference of the Menu Type to set the icon accordingly, hence to change the logic after
                                //initialization of the MenuType is done.

        ret.SetMenuItemWidth(width);
        
        // Each direct child is checked for a ScrollRect, and every one that has one gets an
        // AutoScroll component.
        foreach (Transform child in ret.transform)
        {
            ret.menuScroll = child.GetComponent<ScrollRect>();
            if (ret.menuScroll != null)
            {
                ret.menuScroll.gameObject.AddComponent<AutoScroll>();
            }
        }

        return ret;
    }

    public void SetListener(IDropdownMenuListener listner)
    {
        dropdownListener = listner;
    }

    public void SetDropDownItemProperty(bool showIcon, bool enableIcon, int fontSize, FontStyle style = FontStyle.Normal)
    {
        // ShowIcon toggles the whole icon layout object, while EnableIcon toggles only the Image
        // component, so an icon can be invisible yet still take up layout space.
        ShowIcon(showIcon);

        EnableIcon(enableIcon);

        SetTextSize(fontSize, style);

        ShowDropArrow(menuScroll.transform.Find(menuContent).childCount < 1);
    }

    public void ShowIcon(bool show)
    {
        // Substring match: any name containing LEIcon qualifies, so the earliest such transform in
        // hierarchy order is the one toggled.
        localButtonObjects.Find(x => x.name.Contains(iconLayout)).gameObject.SetActive(show);
    }

    public void EnableIcon(bool enable)
    {
        localButtonObjects.Find(x => x.name.Contains(iconImage)).GetComponent<Image>().enabled = enable;
    }

    /// <summary>
    /// Maps the menu type to its theme icon. CreateDropdown calls this right after assigning
    /// menuType.
    /// </summary>
    void SetIcon(MenuType type)
    {
        Image icon = Utils.GetComponentInChildren<Image>(transform, iconImage);

        if (type == MenuType.LEVEL)
        {
            icon.sprite = UITheme.Icons.gotofloor.sprite; // as per new UI, initially dropdown arrow icon was set for Level Icon.
            return;
        }

        if (type == MenuType.ROOM)
        {
            icon.sprite = UITheme.Icons.gotoroom.sprite;
            return;
        }

        if (type == MenuType.MODE)
        {
            icon.sprite = UITheme.Icons.walkmode.sprite;
            return;
        }

        if (type == MenuType.PLACE_OBJECT)
        {
            icon.sprite = UITheme.Icons.placeobjects.sprite;
            return;
        }

        if (type == MenuType.USER)
        {
            icon.sprite = UITheme.Icons.profile.sprite;
            return;
        }
        else if (type == MenuType.SITE)
        {
            icon.sprite = UITheme.Icons.home.sprite;
            return;
        }
        else if (type == MenuType.SETTINGS)
        {
            icon.sprite = UITheme.Icons.setting.sprite;
            return;
        }
        else if(type == MenuType.BUILD)
        {
            icon.sprite = UITheme.Icons.build.sprite;
            return;
        }
        else if(type == MenuType.PHOTO)
        {
            icon.sprite = UITheme.Icons.image.sprite;
            return;
        }
        else if (type == MenuType.BLUETOOTH)
        {
            icon.sprite = UITheme.Icons.bluetooth.sprite;
            return;
        }
        else if (type == MenuType.MOASURE)
        {
            icon.sprite = UITheme.Icons.dimensions.sprite;
            return;
        }
    }

    public void SetIcon(Sprite ico)
    {
        localButtonObjects.Find(x => x.name.Contains(iconImage)).GetComponent<Image>().sprite = ico;
    }

    /// <summary>
    /// Font size and style go to the first TextExtension found under the TxtName part.
    /// </summary>
    public void SetTextSize(int size, FontStyle style = FontStyle.Normal)
    {
        var text = localButtonObjects.Find(x => x.name.Contains(objectText)).GetComponentInChildren<TextExtension>();

        text.fontSize = size;

        text.fontStyle = style;
    }

    public void ShowDropArrow(bool show)
    {
        // Change the Dropdown Arrow Sprite to provided theme icon
        var dropDownArrow = localButtonObjects.Find(x => x.name.Contains(dropArrow));
        // The arrow sprite is reset to the theme's dropdown icon on every call, whatever was shown
        // before.
        dropDownArrow.GetComponent<Image>().sprite = UITheme.Icons.dropdown.sprite;		// Assigned default provided 

        dropDownArrow.gameObject.SetActive(show);

        // The notification panel's first child takes the arrow style and its second the selection
        // background style, so the panel needs at least two children.
        var imageDropArrowNotif = localButtonObjects.Find(x => x.name.Contains(dropArrowNotif));
        imageDropArrowNotif.GetChild(0).GetComponent<Image>().Bind_Get_TOOLBAR_DropdownArrowNormal();
        imageDropArrowNotif.GetChild(1).GetComponent<Image>().Bind_Get_SELECTION_BackgroundNormal();
    }

    /// <summary>
    /// Sizes the dropdown for count items in two passes. The first pass works in screen pixels; it
    /// turns on vertical scrolling and the scroll arrow if the list is taller than the screen or
    /// leaves less than one item of spare room. The second pass measures the canvas minus the
    /// toolbar, the level menu's extra rows and a 5-unit margin. The final height is whichever is
    /// smaller: that space, or count times the item height.
    /// </summary>
    public void SetDropdownHeight(int count)
    {
        var sizeDelta = dropDownMenuGO.GetComponent<RectTransform>().sizeDelta;

        // Get some context
        float itemHeight = GetActualHeight(toolbar.menuItemHeight);
        float spacing = GetActualHeight(toolbar.menuSpacing);

        // Total list height in pixels. For example, items scaled to 40, spacing of 4 and a count
        // of 10 give 400 + 40 - 1 = 439.
        float childMenuHeight = itemHeight * count + spacing * count - 1f;

        // Level menu is not rotated and takes up two more btns at the top in the DropDown by default
        float level_plus_btnHeight = 0f;
        // For the level menu, two unscaled item heights are taken off the available height in both
        // passes.
        if (menuType == MenuHelper.MenuType.LEVEL)
        {
            level_plus_btnHeight = toolbar.menuItemHeight * 2f;
        }

        float canvasHeight = Screen.height - level_plus_btnHeight;

        dropDownHeight = 0f;

        bool isOverTheScreen = childMenuHeight > canvasHeight;
        // True when the leftover space is less than one item. With a 1000-pixel screen and
        // 40-pixel items, a 439-pixel list leaves plenty and gives false, while a 980-pixel list
        // leaves 20 and gives true.
        bool isLastVisibleItemCentered = canvasHeight - childMenuHeight < itemHeight;

        // Number of items that fit on the screen, rounded to the nearest whole number; 1000 / 40
        // gives 25.
        int numberOfItemsVertical = Mathf.RoundToInt(canvasHeight / itemHeight);

        float vertHeight = toolbar.menuItemHeight;
        float adjustedItemHeight = (numberOfItemsVertical * toolbar.menuItemHeight) - vertHeight;
        float adjustedVertHeight = ((numberOfItemsVertical - 1) * toolbar.menuSpacing) - vertHeight;

        dropDownHeight = isOverTheScreen ? adjustedItemHeight
                                            : isLastVisibleItemCentered
                                            ? adjustedItemHeight
                                            : toolbar.menuItemHeight * count;
        dropDownHeight += isOverTheScreen ? adjustedVertHeight
                                            : isLastVisibleItemCentered
                                            ? adjustedVertHeight
                                            : toolbar.menuSpacing * (count - 1);


        // Scrolling is enabled only when the first pass finds that the list does not fit with at
        // least one item to spare.
        dropDownMenuGO.GetComponent<ScrollRect>().vertical = isOverTheScreen || isLastVisibleItemCentered;


        float marginPadding = 5f;
        // Second pass, in canvas units. Take a canvas 800 high, a toolbar 60 high and a non-level
        // menu: 800 - 65 = 735 is available. Ten items of 40 need 400 and get exactly that, while
        // twenty need 800 and are capped at 735.
        canvasHeight = CameraController.self.newCanvas.GetComponent<RectTransform>().rect.size.y - (toolbar.toolBarHeight + level_plus_btnHeight + marginPadding);

        float itemsTotalHeight = count * toolbar.menuItemHeight;
        isOverTheScreen = itemsTotalHeight > canvasHeight;

        dropDownHeight = isOverTheScreen ? canvasHeight : itemsTotalHeight;

        dropDownMenuGO.GetComponent<RectTransform>().sizeDelta = new Vector2(sizeDelta.x, dropDownHeight);
        // The stored flag is true if either pass found an overflow. SetSelectedButtonAtCenter
        // reads it to decide whether to scroll to the selection.
        this.isOverTheScreen = isOverTheScreen || isLastVisibleItemCentered;

        ShowArrow(this.isOverTheScreen);

        // After the height changes, the content offset may point past the end of the list, and
        // snapping pulls it back.
        SnapMenuItemToBottom();
    }

    /// <summary>
    /// For level and room menus, resizes the dropdown and, when the list scrolls, moves the view
    /// toward the pressed item. centerItemNo starts at count and drops by one for each item before
    /// the pressed one, plus one more when the pressed item is found, unless it is the first. Five
    /// items with the third pressed give 5, 4, 3, then 2, so the position is 2 / 5 = 0.4. With the
    /// first item pressed it stays at 5 and the view goes to the top (1); with none pressed it
    /// reaches 0, the bottom.
    /// </summary>
    void SetSelectedButtonAtCenter(int count)
    {
        int centerItemNo = count;

        if (menuType == MenuHelper.MenuType.LEVEL || menuType == MenuHelper.MenuType.ROOM)
        {
            // A count of 0 skips resizing, so the overflow flag left by the previous sizing is
            // used.
            if (count > 0)
            {
                SetDropdownHeight(count);
            }

            if (!isOverTheScreen)
            {
                return;
            }

            foreach (RectTransform transform in menuScroll.content)
            {
                var item = transform.GetComponent<APEXButton>();

                if (item != null)
                {
                    if (item.currentState == APEXSelectState.Pressed)
                    {
                        if (centerItemNo == count)
                        {
                            break;
                        }
                        else
                        {
                            centerItemNo = centerItemNo - 1;
                            break;
                        }
                    }
                    else
                    {
                        centerItemNo = centerItemNo - 1;
                    }
                }
            }

            float normalizedCenterPos = (float)centerItemNo / (float)count;

            menuScroll.verticalNormalizedPosition = normalizedCenterPos;
        }
    }

    /// <summary>
    /// Converts a canvas-unit height to screen pixels by the canvas scale factor, so it can be
    /// compared with Screen.height.
    /// </summary>
    float GetActualHeight(float height)
    {
        return UIHelper.canvasScaleFactor * height;
    }

    /// <summary>
    /// Clamps the list's scroll offset so the bottom of the viewport never goes past the end of the
    /// content. Take a dropdown 300 high, content 500 high and an offset of 350: 650 exceeds 500,
    /// so the offset becomes 200 and the last item sits at the bottom edge. An offset of 0 or less
    /// is left alone.
    /// </summary>
    void SnapMenuItemToBottom()
    {
        var dropDownMenuDelta = dropDownMenuGO.GetComponent<RectTransform>().sizeDelta;
        var menuContentPosition = menuContentGO.GetComponent<RectTransform>().anchoredPosition;
        var menuContentDelta = menuContentGO.GetComponent<RectTransform>().sizeDelta;

        if (dropDownMenuDelta.y + menuContentPosition.y > menuContentDelta.y && menuContentPosition.y > 0)
        {
            menuContentPosition.y = menuContentDelta.y - dropDownMenuDelta.y;
        }
        menuContentGO.GetComponent<RectTransform>().anchoredPosition = menuContentPosition;
    }

    /// <summary>
    /// Toggles the whole notification panel that ShowDropArrow themes.
    /// </summary>
    public void ShowArrow(bool show)
    {
        localButtonObjects.Find(x => x.name.Contains(dropArrowNotif)).gameObject.SetActive(show);
    }

    public void SetIconSize(Vector2 size)
    {
        localButtonObjects.Find(x => x.name.Contains(iconImage)).GetComponent<RectTransform>().sizeDelta = size;
    }

    /// <summary>
    /// Moves the first UnityEngine.UI.Text under TxtName horizontally and keeps its vertical
    /// anchored position.
    /// </summary>
    public void SetTextNamePosition(float xpos)
    {
        var localText = localButtonObjects.Find(x => x.name.Contains(objectText)).GetComponentInChildren<Text>();
        var localRectTransform = localText.gameObject.GetComponent<RectTransform>();
        var anchorPosition = localRectTransform.anchoredPosition;

        anchorPosition.x = xpos;

        localRectTransform.anchoredPosition = anchorPosition;
    }

    /// <summary>
    /// Puts the padding on the side the menu is anchored to and clears the other side.
    /// </summary>
    public void SetHLGPadding(bool isRight, int padding)
    {
        var hlg = (LayoutGroup)localButtonObjects.Find(x => x.name.Contains(hlgDropDown)).GetComponent<HorizontalLayoutGroup>();

        hlg.padding.left = isRight ? 0 : padding;
        hlg.padding.right = isRight ? padding : 0;
    }

    public void ShowDropDownDivider(bool isRight)
    {
        localButtonObjects.Find(x => x.name.Contains(leDivider)).gameObject.SetActive(!isRight);
    }

	public void ToggleDivider(bool selected)
	{
	}

    /// <summary>
    /// Pins the dropdown panel's anchors and pivot to its bottom-right corner for right-aligned
    /// menus and to its bottom-left corner otherwise, so size changes extend away from that corner.
    /// </summary>
    public void SetDropDownAnchor(bool isRight)
    {
        var menuRT = localButtonObjects.Find(x => x.name.Contains(dropDownMenu)).GetComponent<RectTransform>();
        menuRT.anchorMax = new Vector2((float)(isRight ? 1 : 0), 0);
        menuRT.anchorMin = new Vector2((float)(isRight ? 1 : 0), 0);
        menuRT.pivot = new Vector2((float)(isRight ? 1 : 0), 0);
    }

    /// <summary>
    /// Applies all side-dependent settings together: a 10-unit text offset toward the inside
    /// (negative on the right), 10 units of padding, a divider shown only on the left side, and the
    /// panel anchor.
    /// </summary>
    public void SetAnchor(bool isRight)
    {
        SetTextNamePosition(isRight ? -10 : 10);
        SetHLGPadding(isRight, 10);
        ShowDropDownDivider(isRight);
        SetDropDownAnchor(isRight);
    }

    public void SetAnchorPosition(Vector2 position)
    {
        dropDownMenuGO.GetComponent<RectTransform>().anchoredPosition = position;
    }

    

    /// <summary>
    /// Appends one item to the list. Clicking it runs onClick and then Close, because UnityEvent
    /// listeners fire in the order they were added. An empty label hides the name text, a null icon
    /// hides the icon object entirely, and the storey-name part is always hidden for these items.
    /// </summary>
    public ItemView AddItem(string label, Sprite icon = null, UnityEngine.Events.UnityAction onClick = null)
    {
        GameObject go = GameObject.Instantiate(controller.prefabMenuItem);
        List<Transform> buttonObjects = new List<Transform>();
        buttonObjects = go.transform.GetComponentsInChildren<Transform>(true).ToList();

        go.name = label;

        var nameLayout = go.transform.FindObject<Transform>("LEName");
        var lblName = nameLayout.GetComponentInChildren<TextExtension>();

        var nameIconLayout = go.transform.FindObject<Transform>(iconNameLayout);
        nameIconLayout.gameObject.SetActive(false);

        if (string.IsNullOrEmpty(label))
        {
            lblName.gameObject.SetActive(false);
        }
        else
        {
            lblName.gameObject.SetActive(true);
            lblName.text = label;
        }

        var goIcon = buttonObjects.Find(x => x.name.Contains(iconImage)).GetComponent<Image>();
        if (icon != null)
        {
            goIcon.gameObject.SetActive(true);
            goIcon.enabled = true;
            goIcon.sprite = icon;
        }
        else
        {
            goIcon.gameObject.SetActive(false);
        }

        go.GetComponent<Button>().onClick.AddListener(onClick);
        go.GetComponent<Button>().onClick.AddListener(Close);

        // Parented under menuScroll.content with local values kept, so AddItem needs the
        // menuScroll that CreateDropdown sets.
        go.transform.SetParent(menuScroll.content, false);

        AssignMenuItemDivider(go);

        return new ItemView(go, lblName, goIcon);
    }

    /// <summary>
    /// Themes the item's direct child named Divider if there is one; items without it are left
    /// untouched.
    /// </summary>
    public static void AssignMenuItemDivider(GameObject menuItem)
    {
        var lEDividerGO = menuItem.transform.Find("Divider");
        if (lEDividerGO)
        {
            lEDividerGO.GetComponentInChildren<Image>().Bind_Get_MAIN_Miscellaneous();
        }
    }

    /// <summary>
    /// Recounts visible items and resizes the dropdown to fit them. Inactive items, such as the VR
    /// item on unsupported platforms, are not counted, and each item's LEIcon part is shown only if
    /// the item is interactable.
    /// </summary>
    public void SetMenuItemProperty(int fontSize)
    {
        // Sets text properties as well as checks for the button property (close or project pic button) for showing proper icon.
        Transform contentTF = menuScroll.transform.Find(menuContent);
        menuItemCount = 0;

        foreach (Transform child in contentTF)
        {
            if (child != contentTF)
            {
                var isCloseBtn = child.GetComponent<Button>().interactable;
                child.Find("HLGMenuItem/LEIcon").gameObject.SetActive(isCloseBtn);

                if (child.gameObject.activeSelf)
                {
                    menuItemCount++;
                }
            }
        }

        SetDropdownHeight(menuItemCount);
    }

    public void SetMenuItemWidth(int width)
    {
        RectTransform menuDropDownRectTransform = Utils.GetComponentInChildren<RectTransform>(transform, dropDownMenu);

        menuDropDownRectTransform.sizeDelta = new Vector2(width, 0);
    }

    /// <summary>
    /// Border and divider are mutually exclusive: turning the border image on hides the item's
    /// Divider child, and turning it off shows the divider again.
    /// </summary>
    public void SetMenuItemBorder(GameObject obj, bool enableBorder) {
        // Set Border to Menu Item Button and check whether the below LE Divider still has to be removed.
        var hlgMenuItemImage = obj.transform.FindObject<Image> (hlgMenuItem);
        hlgMenuItemImage.enabled = enableBorder;

        var lEDividerGO = obj.transform.FindObject<Transform>("Divider").gameObject;
        lEDividerGO.SetActive(!enableBorder);
    }

    /// <summary>
    /// Makes the icon under the item's first child visible and enabled, and sets it to the settings
    /// icon.
    /// </summary>
    public void BindMenuItemIcon(GameObject obj)
    {
        var childText = obj.transform.GetChild<Transform>();
        var iconImg = childText.GetObject<Image>(iconImage);
        if (!iconImg.gameObject.activeSelf)
        {
            iconImg.gameObject.SetActive(true);
        }
        if (!iconImg.enabled)
        {
            iconImg.enabled = true;
        }
        iconImg.sprite = UITheme.Icons.setting.sprite;
    }
    public void SetMenuItemIconSize(GameObject obj, Vector2 size)
    {
        obj.transform.Find("HLGMenuItem/LEIcon/ImgIcon").GetComponent<RectTransform>().sizeDelta = size;
    }

    /// <summary>
    /// Flips the dropdown open or closed. A menu with no items stays shut unless its type is one of
    /// those listed below, but the toolbar is still told to close every other menu. When a room
    /// menu is being opened, the room list is refreshed first so that the child count taken
    /// afterwards reflects it.
    /// </summary>
    public void Toggle()
    {
        bool wasActive = menuScroll.gameObject.activeSelf;

        // to immediately update room menu
        if (!wasActive && menuType == MenuHelper.MenuType.ROOM)
        {
            Toolbar.UpdateRoomMenu();
        }

        int childCount = menuScroll.transform.Find(menuContent).childCount;
        ToggleDivider(!wasActive);

        if (childCount > 0 || menuType == MenuType.PLACE_OBJECT || menuType == MenuType.LEVEL || menuType == MenuType.SETTINGS || menuType == MenuType.BUILD || menuType ==  MenuType.BLUETOOTH || menuType == MenuType.MOASURE) {
            menuScroll.gameObject.SetActive(!wasActive);

            if (!wasActive) {
                menuSelected = true;
                apexButton.ForceStateUpdate (APEXSelectState.Pressed);
            }else {
                menuSelected = false;
                apexButton.ForceStateUpdate (APEXSelectState.Normal);
            }
        }
        if(toolbar != null)
        {
            // Other menus are closed before this one becomes active, so only one dropdown is
            // marked open on the toolbar.
            toolbar.CloseAllMenusExcept(this);
            if (childCount > 0 || menuType == MenuType.PLACE_OBJECT || menuType == MenuType.LEVEL || menuType == MenuType.SETTINGS || menuType == MenuType.BUILD || menuType == MenuType.BLUETOOTH || menuType == MenuType.MOASURE) {
                toolbar.activeMenu = this;
                // menuSelected now holds the new open state, so the listener hears OnOpen or
                // OnClose to match what just happened.
                CallDropdownListener(menuSelected);
            }
        }

        // Any current selection in the controller is cleared whenever a menu button is toggled.
        controller.Deselect();

        // Only the menu that ended up active recenters its list on the pressed item.
        if (toolbar.activeMenu == this)
        {
            SetSelectedButtonAtCenter(childCount);
        }
    }

    /// <summary>
    /// Closes without going through Toggle. It marks this menu active so that
    /// CallDropdownListener's active-menu check passes and OnClose is delivered. A disabled button
    /// keeps its Disabled state instead of being forced back to Normal.
    /// </summary>
    public void Close()
    {
        ToggleDivider(false);
        menuScroll.gameObject.SetActive(false);
        toolbar.activeMenu = this;
        menuSelected = false;

        if (apexButton.interactable) {
            apexButton.ForceStateUpdate (APEXSelectState.Normal);
        }
        
        CallDropdownListener(menuSelected);
    }

    /// <summary>
    /// Counterpart of Close; unlike Toggle, it does not close other menus.
    /// </summary>
    public void Open()
    {
        ToggleDivider(true);
        menuScroll.gameObject.SetActive(true);
        toolbar.activeMenu = this;
        menuSelected = true;
        apexButton.ForceStateUpdate (APEXSelectState.Pressed);

        CallDropdownListener(menuSelected);
    }

    /// <summary>
    /// Does nothing when there is no listener or when another menu is active on the toolbar.
    /// </summary>
    void CallDropdownListener(bool isOpen)
    {
        if (dropdownListener == null)
        {
            return;
        }

        if (toolbar.activeMenu == this)
        {
            if (isOpen)
            {
                dropdownListener.OnOpen();
            }
            else
            {
                dropdownListener.OnClose();
            }
        }
    }

    public bool IsSelected
    {

        get { return menuSelected; }
        set { this.menuSelected = value; }
    }

    /// <summary>
    /// Refreshes the mode menu from controller.modeStatus. It sets the face icon for the current
    /// mode (the walk icon for any mode not listed) and gives the matching item a pressed look and
    /// the others a released one. It then sets the VR item's visibility and finally resizes the
    /// dropdown to the visible items.
    /// </summary>
    public void SetMode()
    {
        int mode = controller.modeStatus;
        Sprite selectedIcon = mode == CameraController.AERIAL_VIEW_MODE ? UITheme.Icons.aerialview.sprite :
                              mode == CameraController.SKETCH_MODE ? UITheme.Icons.sketch.sprite :
                              mode == CameraController.PREVIEW_MODE ? UITheme.Icons.preview.sprite :
                              mode == CameraController.AREA_CALC_MODE ? UITheme.Icons.area_mode.sprite :
                              UITheme.Icons.walkmode.sprite;

        ForceButtonPressed(aerialModeName, MenuHelper.AERIAL_MODE);
        ForceButtonPressed(sketchModeName, MenuHelper.SKETCH_MODE);
        ForceButtonPressed(walkModeName, MenuHelper.WALKTHROUGH_MODE);
        ForceButtonPressed(previewModeName, MenuHelper.PREVIEW_MODE);
        ForceButtonPressed(areaModeName, MenuHelper.AREA_MODE);

        SetIcon(selectedIcon);

        // VR is offered only in the Windows and macOS editors and on Android. Elsewhere the VR
        // item is hidden, and SetMenuItemProperty then leaves it out of the item count.
        bool supportsVR = (Application.platform == RuntimePlatform.WindowsEditor
                            || Application.platform == RuntimePlatform.OSXEditor
                            || Application.platform == RuntimePlatform.Android);

        // VR mode should be a menu item with icons (to enable settings).
        menuScroll.transform.Find("Viewport/Content/" + vrModeName).gameObject.SetActive(supportsVR);
        ForceButtonPressed(vrModeName, MenuHelper.VR_MODE);

        SetMenuItemProperty(Toolbar.fontSize);

    }

    /// <summary>
    /// Reads the text under the first transform, inactive ones included, whose name contains
    /// textName; the search starts at the button itself.
    /// </summary>
    public string GetButtonText(Button button, string textName = "TxtName")
    {
        List<Transform> buttonObject = new List<Transform>();
        var allButtons = button.GetComponentsInChildren<Transform>(true);
        buttonObject = allButtons.ToList();
        var textObj = buttonObject.Find(x => x.name.Contains(textName));

        var originalText = textObj.GetComponentInChildren<TextExtension>().text;

        return originalText;
    }

    /// <summary>
    /// Uses the same search as GetButtonText and writes the text there.
    /// </summary>
    public void SetButtonText(Button button, string name, string textName = "TxtName")
    {
        List<Transform> buttonObject = new List<Transform>();
        var allButtons = button.GetComponentsInChildren<Transform>(true);
        buttonObject = allButtons.ToList();

        var display = buttonObject.Find(x => x.name.Contains(textName)).GetComponentInChildren<TextExtension>();
        display.text = name;
    }
    private Toolbar toolbar
    {
        get { return _toolbar ?? (_toolbar = Toolbar.self); }
    }

    /// <summary>
    /// Rebuilds the room list from the building model. Old items and old void buttons are
    /// destroyed, then storeys are walked from the highest down. Each storey's significant interior
    /// rooms are sorted and added, with the storey's short name beside the room name. Each room
    /// also gets a row with a floor and a ceiling button in the overlay, in the same order as the
    /// list, so overlay row N lines up with list item N.
    /// </summary>
    public void PopulateRoomsMenu()
    {
        CameraController controller = CameraController.self;

        // remove previous elements
        Transform parent = menuScroll.transform.Find(menuContent);
        List<Transform> buttonObjects = new List<Transform>();
        List<ArchRoom> roomList = new List<ArchRoom>();
        IEnumerable<Transform> levelDDButtons = new List<Transform>();
        // Pairs from the previous build are dropped before their buttons are destroyed below.
        voidButtons.Clear();
        // Unity destroys objects at the end of the frame, so the old items still count as children
        // until then; the running count below is used for sizing instead of childCount.
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }
        if (unhideBackgroundGameobject != null && (unhideBackgroundGameobject.transform.childCount > 0))
        {
            foreach (Transform child in unhideBackgroundGameobject.transform)
            {
                Destroy(child.gameObject);
            }
        }
        // Name-width container of the button's own label, passed as the holder when each item's
        // storey short name is set.
        var roomNameHolder = localButtonObjects.Find(x => x.name.Contains(hlgDropDown)).GetComponentsInChildren<Transform>(true).ToList().Find(x => x.name.Contains(nameLayout)).GetComponentInChildren<RectTransform>();

        // sort storeys from top-to-bottom
        int count = 0;
        for (Storey storey = Storey.highest; storey != null; storey = storey.nextBelow)
        {
            roomList.Clear();

            // sort rooms
            ArchRoom room = null;
            // ForEachInteriorRoom is driven by passing in the previous room, starting from null,
            // and returns null after the last one.
            while ((room = storey.ForEachInteriorRoom(room)) != null)
            {
                // Rooms that fail IsSignificant get neither a list item nor void buttons.
                if (room.IsSignificant())
                {
                    roomList.Add(room);
                }
            }
            ArchRoom[] roomArray = roomList.ToArray();
            try
            {
                // Natural-order sort through AlphaNumComparerRoom. If it throws OverflowException,
                // the error is logged and the rooms keep the order in which they were gathered.
                Array.Sort(roomArray, new AlphaNumComparerRoom());
            }
            catch (OverflowException ex)
            {
                Debug.Log("Transform strings too large. Can't sort rooms\n" + ex);  // don't sort in this case
            }

            //set parent for 2 unhide button
            if (unhideViewportGameobject == null)
            {
                // The viewport must exist before the background, because CreateVoidButtonParent
                // parents the background to it. Both are created once and reused on later
                // rebuilds.
                CreateVoidButtonParent("Unhide Viewport", instantiatedVoidParent);
            }
            if (unhideBackgroundGameobject == null)
            {
                CreateVoidButtonParent("Unhide Background", instantiatedVoidParent);
            }

            for (int p = 0; p < roomArray.Length; p++)
            {
                // The counter rises before naming, so the first pair ever created is numbered 1.
                nextNameNumber = nextNameNumber + 1;
                // A new row is made for each room, and InstantiatedVoidButtons parents the two
                // buttons to this most recent row.
                CreateVoidButtonParent("Void Buttons", instantiatedVoidParent);
                room = roomArray[p];

                //Instantiate 2 unhide buttons
                ArchRoom localRoom = room;
                // floorUnhideImage and ceilingUnhideImage end up holding the last room's buttons;
                // the full set is kept in voidButtons.
                floorUnhideImage = GameObject.Instantiate(controller.prefabVoidButton);
                ceilingUnhideImage = GameObject.Instantiate(controller.prefabVoidButton);
                InstantiatedVoidButtons("FloorButton", floorUnhideImage, localRoom);
                InstantiatedVoidButtons("CeilingButton", ceilingUnhideImage, localRoom);
                voidButtons.Add(new VoidButtons() { room = localRoom, floorBtn = floorUnhideImage, celingBtn = ceilingUnhideImage });
            }

            // for each room in storey.
            for (int j = 0; j < roomArray.Length; j++)
            {
                //Instantiate Menu
                room = roomArray[j];
                // Instantiated directly under the content with local values kept.
                GameObject go = GameObject.Instantiate(controller.prefabMenuItem, parent.transform, false);
                buttonObjects.Clear();
                buttonObjects = go.GetComponent<Button>().GetComponentsInChildren<Transform>(true).ToList();

                //Set Divider for Menu according to theme
                AssignMenuItemDivider(go);

                // Change menu properties like text, icon and caption width
                SetMenuItemText(go, room.roomName);
                // The storey's short name fills the icon text slot, so rooms with the same name on
                // different storeys can be told apart; SetSelectedRoom matches on both.
                SetMenuItemIconText(go, storey.ShortName(), roomNameHolder);

                // A per-iteration copy for the click closure. The room variable is shared across
                // iterations, so without the copy every closure would see its final value.
                ArchRoom localRoom = room;

                //Add Listener
                go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => controller.RoomButtonCB(localRoom));
                count++;
            }
        }
        // The height covers every room on every storey, not just the last storey's.
        SetDropdownHeight(count);
    }

    /// <summary>
    /// Click handler of a floor button: it swaps the clicked button's icon, then flips the room's
    /// floor visibility.
    /// </summary>
    public void UnhideFloor(ArchRoom room)
    {
        var currentButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        var currentButtonName = currentButton.name;
        // The icon is chosen from the state before the flip, so it describes the state after it. A
        // hidden floor gets unhideFloorSp and becomes shown, which matches what VoidButtonsUpdate
        // sets for a shown floor.
        if (room.IsFloorHidden())
        {
            // The button is found again by its unique generated name, and its first child carries
            // the icon image.
            GameObject.Find(currentButtonName).transform.GetChild(0).GetComponent<Image>().sprite = unhideFloorSp;
        }
        else
        {
            GameObject.Find(currentButtonName).transform.GetChild(0).GetComponent<Image>().sprite = hideFloorSp;
        }

        Wall wall = CameraController.self.GetSelectedWall();
        if (wall != null && room == null)
        {
            // Handle selected wall
            UndoAction.Add(UndoType.ChangeWall, wall.gameObject, 0);

            // Align ends that are not connected
            if (wall.wallVecs[0].Misaligned(WhichEnd.Start))
            {
                wall.wallVecs[0].Align(WhichEnd.Start);
            }
            else if (wall.wallVecs[1].Misaligned(WhichEnd.End))
            {
                wall.wallVecs[1].Align(WhichEnd.End);
            }
            else if (wall.wallVecs[0].Misaligned(WhichEnd.End))
            {
                wall.wallVecs[0].Align(WhichEnd.End);
            }
            else if (wall.wallVecs[1].Misaligned(WhichEnd.Start))
            {
                wall.wallVecs[1].Align(WhichEnd.Start);
            }
        }
        else if (room != null)
        {
            // Handle selected room
            room.ShowFloor(room.IsFloorHidden());
        }
    }
    /// <summary>
    /// Ceiling counterpart of UnhideFloor, with the same icon chosen from the state before the
    /// flip.
    /// </summary>
    public void UnhideCeiling(ArchRoom room)
    {
        var currentButton = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
        var currentButtonName = currentButton.name;

        if (room.IsCeilingHidden())
        {
            GameObject.Find(currentButtonName).transform.GetChild(0).GetComponent<Image>().sprite = unhideCeilingSp;
        }
        else
        {
            GameObject.Find(currentButtonName).transform.GetChild(0).GetComponent<Image>().sprite = hideCeilingSp;
        }

        Wall wall = CameraController.self.GetSelectedWall();
        if (room != null)
        {
            room.ShowCeiling(room.IsCeilingHidden());
        }
    }

    /// <summary>
    /// For the room menu, presses the item whose room name and storey short name both match the
    /// given room, and releases every other item. It compares against the untruncated original
    /// text. Labels are set again afterwards, which also refreshes the widest-label measurement. A
    /// null room, or one without a storey, leaves the press states unchanged.
    /// </summary>
    public void SetSelectedRoom(ArchRoom room)
    {
        if (menuType == MenuType.ROOM)
        {
            // Includes inactive transforms; only the ones carrying an APEXButton are items.
            var itemButtons = menuScroll.transform.Find(menuContent).GetComponentsInChildren(typeof(Transform), true);

            foreach(var itemButton in itemButtons)
            {
                var apexbtn = ((Transform)itemButton).GetComponent<APEXButton>();
                if(apexbtn == null) { continue; }

                var roomButtonObj = apexbtn.transform.FindObject<Transform> (nameLayout);
                var storeyButtonObj = apexbtn.transform.FindObject<Transform>(iconNameLayout);

                TextExtension roomText = roomButtonObj.GetComponentInChildren<TextExtension>();
                TextExtension storeyNameText = storeyButtonObj.GetComponentInChildren<TextExtension>();

                if( room != null && room.storey != null ) {
                    var isSelected = storeyNameText.text.Equals(room.storey.ShortName()) ? true :false;
                    ForceButtonPressed(apexbtn.gameObject, room.roomName.Equals(roomText.originalText) && isSelected);
                }

                var nameHolder = apexbtn.GetComponent<Button>().GetComponentsInChildren<Transform>(true).ToList().Find(x => x.name.Contains(nameLayout)).GetComponentInChildren<RectTransform>();
                SetMenuItemText(apexbtn.gameObject, roomText.originalText);
            }
        }
    }

    /// <summary>
    /// Rebuilds the level list from the highest storey down, one item per storey. Each item shows
    /// the storey's object name with its short name beside it. The controller's current storey is
    /// shown pressed, and clicking an item calls ChangeStorey.
    /// </summary>
    public void PopulateLevelsMenu()
    {
        // remove previous elements
        Transform parent = menuScroll.transform.Find(menuContent);

        var levelNameParent = localButtonObjects.Find(x => x.name.Contains(hlgDropDown)).GetComponentsInChildren<Transform>(true).ToList().Find(x => x.name.Contains(nameLayout)).GetComponentInChildren<RectTransform>();
        
        foreach (Transform child in parent.transform)
        {
            Destroy(child.gameObject);
        }

        // levelList is rebuilt in step with the items, so SetSelectedLevel sees only the new
        // buttons.
        levelList.Clear();
        // sort storeys from top-to-bottom
        int count = 0;
        for (Storey storey = Storey.highest; storey != null; storey = storey.nextBelow)
        {
            var go = GameObject.Instantiate(controller.prefabMenuItem, parent.transform, false);
            SetMenuItemText(go, storey.gameObject.name);
            SetMenuItemIconText(go, storey.ShortName());

            AssignMenuItemDivider(go);

            levelList.Add(go.GetComponent<APEXButton>());

            if (storey.Equals(controller.currentStorey))
            {
                ForceButtonPressed(go, true);
            }

            // Copy captured by the click closure, so each item keeps its own storey.
            Storey localStorey = storey;

            go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => controller.ChangeStorey(localStorey));

            count++;
        }
        SetDropdownHeight(count);
    }

    /// <summary>
    /// A collapsed button hides its label and always shows the icon; expanding it again hides the
    /// icon only on the site menu. Either way, the room and level selections are then applied again
    /// from the controller.
    /// </summary>
    public void ShowLabel(bool collapse, int width)
    {
        isCollapsed = collapse;

        if (labelName != null)
        {
            layoutElement.minWidth = width;

            labelName.gameObject.SetActive(!collapse);

            bool imageIconEnabled = imageIcon.enabled;
            if (collapse)
            {
                if (!imageIconEnabled)
                {
                    imageIcon.enabled = true;
                }
            }
            else
            {
                if (imageIconEnabled && menuType == MenuType.SITE)
                {
                    imageIcon.enabled = false;
                }
            }

            SetSelectedRoom(controller.FindRoom());
            SetSelectedLevel(controller.currentStorey);
        }
    }

    /// <summary>
    /// Presses each level item whose label equals the storey's name. storey.name is its
    /// GameObject's name, the same text PopulateLevelsMenu used for the label. Items that don't
    /// match are not released here.
    /// </summary>
    public void SetSelectedLevel(Storey storey)
    {
        if (storey == null)
        {
            return;
        }
        if (menuType == MenuType.LEVEL)
        {
            for (int i = 0; i < levelList.Count; i++)
            {
                APEXButton song = levelList[i];
                var dropdownElementName = song.gameObject.transform.FindObject<Transform>(nameLayout);

                TextExtension levelText = dropdownElementName.GetComponentInChildren<TextExtension>();

                if (storey.name.Equals(levelText.text))
                {
                    ForceButtonPressed(song);
                }
            }
        }
    }

    /// <summary>
    /// Keeps a level item pressed: a listener snaps any return to Normal back to Pressed, and the
    /// forced Normal update is the state it reacts to. Listeners already on the button are kept.
    /// </summary>
    private void ForceButtonPressed(APEXButton button)
    {
        button.gameObject.SetActive(true);

        button.AddListener(delegate(APEXSelectState state)
            {
                if (state == APEXSelectState.Normal)
                {
                    button.ForceStateUpdate(APEXSelectState.Pressed);
                }
            });

        button.ForceStateUpdate(APEXSelectState.Normal);
    }

    /// <summary>
    /// The item counts as pressed exactly when the controller's mode equals index.
    /// </summary>
    private void ForceButtonPressed(string modeName, int index)
    {
        GameObject button = menuScroll.transform.Find("Viewport/Content/" + modeName).gameObject;
        ForceButtonPressed(button, controller.modeStatus == index);
    }

    /// <summary>
    /// Replaces all of the button's listeners with one that holds it in the requested state. A
    /// pressed button is bounced from Normal back to Pressed, and any other from Pressed back to
    /// Normal. Each branch then forces the opposite state, which is the one its listener reacts to.
    /// </summary>
    public void ForceButtonPressed(GameObject button, bool isPressed)
    {
        APEXButton apexButton = button.GetComponent<APEXButton>();
        apexButton.ClearListener();

        if (isPressed)
        {
            apexButton.AddListener(delegate (APEXSelectState state)
            {
                if (state == APEXSelectState.Normal)
                {
                    apexButton.ForceStateUpdate(APEXSelectState.Pressed);
                }
            });

            apexButton.ForceStateUpdate(APEXSelectState.Normal);
        }
        else
        {
            apexButton.AddListener(delegate (APEXSelectState state)
            {
                if (state == APEXSelectState.Pressed)
                {
                    apexButton.ForceStateUpdate(APEXSelectState.Normal);
                }
            });

            apexButton.ForceStateUpdate(APEXSelectState.Pressed);
        }
    }

    /// <summary>
    /// Runs only when updateTruncation is set, and clears the flag at the end. It sets every item
    /// label again from its original text, recording the widest preferred width, and sizes the
    /// height for all children. The panel is then made 90 units wider than the widest label but
    /// never narrower than minWidth: a widest label of 70 gives 160, raised to 180, while 150 gives
    /// 240.
    /// </summary>
    public void UpdateTruncation()
    {
        if (!updateTruncation)
        {
            return;
        }

        subMenuWidth = maxWidth = float.MinValue;

        Transform parent = menuScroll.transform.Find(menuContent);

        var nameHolder = localButtonObjects.Find(x => x.name.Contains(hlgDropDown)).GetComponentsInChildren<Transform>(true).ToList().Find(x => x.name.Contains(nameLayout)).GetComponentInChildren<RectTransform>();

        var menuDropDownRectTransform = dropDownMenuGO.GetComponent<RectTransform>();

        foreach (Transform child in parent.transform)
        {
            var item = child.GetComponent<APEXButton>();
            if (item != null)
            {
                SetMenuItemText(item.gameObject);
            }
        }

        SetDropdownHeight(parent.childCount);

        var multiplier = 90f;
        // With no items, maxWidth is still float.MinValue, and the clamp below turns the resulting
        // negative width into minWidth.
        subMenuWidth = maxWidth + multiplier;

        // Because the upper bound is the value itself, the clamp can only raise the width to
        // minWidth.
        subMenuWidth = Mathf.Clamp(subMenuWidth, minWidth, subMenuWidth);
        menuDropDownRectTransform.sizeDelta = new Vector2(subMenuWidth, dropDownHeight);

        updateTruncation = false;
    }

    /// <summary>
    /// An empty label means the text's original value is applied again, which lets callers refresh
    /// truncation without knowing the full name. Every call widens maxWidth if this label is wider.
    /// </summary>
    void SetMenuItemText(GameObject button, string label = "", RectTransform holder = null)
    {
        var dropdownElementName = button.transform.FindObject<Transform>(nameLayout);
        TextExtension text = dropdownElementName.GetComponentInChildren<TextExtension>();

        if (label == String.Empty)
        {
            label = text.originalText;
        }

        text.SetText(label, holder);

        if (text.preferredWidth > maxWidth)
        {
            maxWidth = text.preferredWidth;
        }
    }

    /// <summary>
    /// Shows the item's storey-name part, which AddItem hides, sets its text and applies the H2
    /// text theme.
    /// </summary>
    void SetMenuItemIconText(GameObject button, string label = "", RectTransform holder = null) {

        var iconNameView = button.transform.FindObject<Transform>(iconNameLayout);
        iconNameView.gameObject.SetActive(true);

        TextExtension text = iconNameView.GetComponentInChildren<TextExtension>();

        if (label == String.Empty)
        {
            label = text.originalText;
        }

		text.SetText(label, holder);

        ApplyTextTheme.ApplyH2(text);
    }

    /// <summary>
    /// Sets the button's title, then refreshes dropdown sizing only once the name container has a
    /// positive width from layout. UpdateTruncation itself still does nothing unless its flag is
    /// set.
    /// </summary>
    public void UpdateDisplayText(string name)
    {
        if (name == null || mainTextDisplay == null)
        {
            return;
        }

        // Set name and update truncation if needed.
        mainTextDisplay.SetText(name, nameHolder);

        if (nameHolder != null) {
            if (nameHolder.rect.width > 0f)
            {
                UpdateTruncation();
            }
        } 
    }

    /// <summary>
    /// These coroutines run on CameraController.self rather than on this object, so their handles
    /// are kept in order to stop them on replacement and in OnDestroy.
    /// </summary>
    private IEnumerator _onRoomUpdateCoroutineRef;
    private IEnumerator _onLevelUpdateCoroutineRef;

    /// <summary>
    /// Destroying this object does not stop coroutines hosted by the controller, so they are
    /// stopped here to keep them from touching a destroyed menu.
    /// </summary>
    void OnDestroy() {
        if (CameraController.self != null)
        {
            if (_onRoomUpdateCoroutineRef != null) {
                CameraController.self.StopCoroutine (_onRoomUpdateCoroutineRef);
            }

            if (_onLevelUpdateCoroutineRef != null) {
                CameraController.self.StopCoroutine (_onLevelUpdateCoroutineRef);
            }
        }
    }

    /// <summary>
    /// Updates the pressed room at once, then restarts the title coroutine so that only the latest
    /// room change reaches the title.
    /// </summary>
    public void OnRoomUpdate(ArchRoom room)
    {
        SetSelectedRoom(room);

        if (_onRoomUpdateCoroutineRef != null) {
            CameraController.self.StopCoroutine (_onRoomUpdateCoroutineRef);
        }

        _onRoomUpdateCoroutineRef = _OnRoomUpdateCoroutine(room);
        CameraController.self.StartCoroutine (_onRoomUpdateCoroutineRef);
    }

    /// <summary>
    /// Waits for the camera move tween to finish before changing the title. Aerial mode shows the
    /// placeholder text. A null room shows it only when the camera is outside the current storey;
    /// otherwise the title and minimap are left as they were.
    /// </summary>
    IEnumerator _OnRoomUpdateCoroutine(ArchRoom room)
    {
        while (controller.camPosAnim.IsActive())
        {
            yield return null;        // wait till animation stops
        }

        if (controller.aerialMode)
        {
            UpdateDisplayText("Go To Room...");
            controller.minimap.UpdateCurrentRoom(room);
        }
        else if (room == null)
        {
            Vector3 pos = controller.transform.localPosition;
            if (!(controller.currentStorey != null && controller.currentStorey.ContainsPoint(pos)))
            {
                UpdateDisplayText("Go To Room...");
                controller.minimap.UpdateCurrentRoom(room);
            }
        }
        else
        {
            UpdateDisplayText(room.roomName);
            controller.minimap.UpdateCurrentRoom(room);
        }
    }


    /// <summary>
    /// Same restart pattern as OnRoomUpdate, applied to the storey name.
    /// </summary>
    public void OnLevelUpdate()
    {
        if (_onLevelUpdateCoroutineRef != null)
        {
            CameraController.self.StopCoroutine(_onLevelUpdateCoroutineRef);
        }
        _onLevelUpdateCoroutineRef = _OnLevelUpdateCoroutine();
        CameraController.self.StartCoroutine(_onLevelUpdateCoroutineRef);
    }

    IEnumerator _OnLevelUpdateCoroutine()
    {
        while (controller.camPosAnim.IsActive())
        {
            yield return null;        // wait till animation stops
        }

        if (mainTextDisplay != null)
        {
            UpdateDisplayText(controller.GetCurrentStoreyName());
        }
    }

    /// <summary>
    /// Any mode not listed, walkthrough included, maps to the walk name.
    /// </summary>
    public static string GetModeName(int mode)
    {
        return mode == CameraController.AERIAL_VIEW_MODE ? aerialModeName
               : mode == CameraController.SKETCH_MODE ? sketchModeName
               : mode == CameraController.VR_MODE_ON ? vrModeName
               : mode == CameraController.PREVIEW_MODE ? previewModeName
               : mode == CameraController.AREA_CALC_MODE ? areaModeName
               : walkModeName;
    }

    public void OnModeUpdate(int mode)
    {
        // Order imperative. First display title to be updated.
        UpdateDisplayText(GetModeName(mode));
        SetMode();
    }

    public bool isInteractable { get { return apexButton.interactable; } }

    public void SetInteractable(bool flag)
    {
        apexButton.interactable = flag;
    }

    /// <summary>
    /// Sets the visual state before the flag, so a disabled button shows Disabled and a re-enabled
    /// one returns to Normal.
    /// </summary>
    public void Enable(bool flag) {

        apexButton.ForceStateUpdate ( flag? APEXSelectState.Normal: APEXSelectState.Disabled);
        apexButton.interactable = flag;
    }

    void SetInteractable(GameObject button, bool enable)
    {
        button.GetComponent<APEXButton>().interactable = enable;
    }
    #endregion

    #region<Void Rooms>
    /// <summary>
    /// Builds one overlay container named after the name argument, but only when obj is null; a
    /// non-null obj makes the call do nothing. Three names are recognised: Unhide Viewport under
    /// the scroll view, Unhide Background inside it, and Void Buttons rows inside the background,
    /// so they must be created in that order. Each new viewport or row becomes the target of
    /// voidButtonsParentTransform, and each new row also becomes voidButtonsParent, where the next
    /// buttons go.
    /// </summary>
    public void CreateVoidButtonParent(string name, GameObject obj)
    {
        if (obj == null)
        {
            obj = new GameObject(name);
            if (obj.name == "Unhide Viewport" || obj.name == "Void Buttons")
            {
                voidButtonsParentTransform = obj.AddComponent<RectTransform>();
            }
            if (obj.name == "Unhide Viewport")
            {
                unhideViewportGameobject = obj;
                voidButtonsParentTransform.transform.SetParent(hideImage.transform);
                // First sibling, so the overlay is drawn behind the scroll view's other children.
                voidButtonsParentTransform.SetAsFirstSibling();
                voidButtonsParentTransform.anchoredPosition = new Vector2(-180.0f, 0.0f);
                voidButtonsParentTransform.sizeDelta = new Vector2(0.0f, 0.0f);
                voidButtonsParentTransform.pivot = new Vector2(0.0f, 1.0f);
                // The Mask clips the void buttons to the viewport's rectangle. A Mask needs a
                // Graphic, hence the Image added next.
                unhideViewportGameobject.AddComponent<Mask>();
                obj.AddComponent<Image>().color = new Color32(0, 0, 0, 1);
                unhideViewportGameobject.transform.SetParent(hideImage.transform);
            }
            if (obj.name == "Unhide Background")
            {
                unhideBackgroundGameobject = obj;
                voidButtonsRectTransform = unhideBackgroundGameobject.AddComponent<RectTransform>();
                voidButtonsRectTransform.transform.SetParent(unhideViewportGameobject.transform);
                // Stacks the rows vertically without stretching their widths.
                unhideBackgroundGameobject.AddComponent<VerticalLayoutGroup>().childControlWidth = false;
                voidButtonsRectTransform.pivot = new Vector2(0, 1);
                voidButtonsRectTransform.anchoredPosition = new Vector2(0, 0);
                // Anchored along the top edge and stretched across the viewport width, with the
                // pivot at the top-left so height grows downward.
                voidButtonsRectTransform.anchorMin = new Vector2(0f, 1f);
                voidButtonsRectTransform.anchorMax = new Vector2(1f, 1f);
                voidButtonsRectTransform.localScale = Vector3.one;
                obj.AddComponent<Image>().color = new Color32(0, 0, 0, 0);
                voidButtonsRectTransform.transform.SetParent(unhideViewportGameobject.transform);
            }

            if (obj.name == "Void Buttons")
            {
                voidButtonsParent = obj;

                voidButtonsParentTransform.transform.SetParent(unhideBackgroundGameobject.transform);

                voidButtonsParentTransform.pivot = new Vector2(0.5f, 0.5f);

                // Each row asks the vertical layout for a fixed preferred height of 70.
                voidButtonsParent.AddComponent<LayoutElement>().preferredHeight = 70;

                // Lays the floor and ceiling buttons side by side with fixed padding and spacing.
                HorizontalLayoutGroup HLGUnhideButton = voidButtonsParent.AddComponent<HorizontalLayoutGroup>();
                HLGUnhideButton.padding.left = -149;
                HLGUnhideButton.padding.right = 117;
                HLGUnhideButton.padding.top = 7;
                HLGUnhideButton.padding.bottom = 6;
                HLGUnhideButton.spacing = 17;
            }
            voidButtonsParentTransform.anchorMin = new Vector2(0f, 0f);
            voidButtonsParentTransform.anchorMax = new Vector2(1f, 1f);
            voidButtonsParentTransform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Names the button with its kind and the current counter, attaches the matching click handler
    /// and parents it to the latest row. The name checks rebuild the same strings, so a prefix
    /// other than FloorButton or CeilingButton gets no handler.
    /// </summary>
    public void InstantiatedVoidButtons(string voidButtonsName, GameObject buttonObj, ArchRoom voidRooms)
    {
        buttonObj.name = voidButtonsName + nextNameNumber.ToString();
        var btn = buttonObj.GetComponent<Button>();
        var buttonObjRT = buttonObj.GetComponent<RectTransform>();

        if (buttonObj.name == "FloorButton" + nextNameNumber.ToString())
        {
            // voidRooms is the parameter captured for this call, so each button toggles its own
            // room.
            btn.onClick.AddListener(() => UnhideFloor(voidRooms));
        }
        if (buttonObj.name == "CeilingButton" + nextNameNumber.ToString())
        {
            btn.onClick.AddListener(() => UnhideCeiling(voidRooms));
        }

        // SetParent keeps the world transform, which can change the local scale under a scaled
        // canvas, so the scale is reset to 1 afterwards.
        buttonObj.transform.SetParent(voidButtonsParent.transform);
        buttonObjRT.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Keeps the overlay following the list and matching the rooms' state. The background is moved
    /// to the content's position and given the content's height with a zero width delta, so its
    /// rows track scrolling. Icons are then read again from each room: a hidden floor or ceiling
    /// shows the hide sprite, and a visible one shows the unhide sprite.
    /// </summary>
    public void VoidButtonsUpdate()
    {
        // Position Update
        if (voidButtonsRectTransform != null)
        {
            if (menuScroll != null)
            {
                voidButtonsRectTransform.transform.position = placeHolderDropdown.position;
            }
            // Relies on Start having cached the content's RectTransform.
            var placeHolderHeight = placeHolderRT.sizeDelta.y;

            var vbRT = voidButtonsRectTransform.sizeDelta;
            voidButtonsRectTransform.sizeDelta = new Vector2(vbRT.x = 0, placeHolderHeight);
        }

        // Space before the floor and ceiling unhide button update

        if (floorUnhideImage != null)
        {
            foreach (VoidButtons roomsButtons in voidButtons)
            {
                if (roomsButtons.room.IsFloorHidden())
                {
                    roomsButtons.floorBtn.transform.GetChild(0).GetComponent<Image>().sprite = hideFloorSp;
                }
                else
                {
                    roomsButtons.floorBtn.transform.GetChild(0).GetComponent<Image>().sprite = unhideFloorSp;
                }
            }
        }

        if (ceilingUnhideImage != null)
        {
            foreach (VoidButtons roomsButtons in voidButtons)
            {
                if (roomsButtons.room.IsCeilingHidden())
                {
                    roomsButtons.celingBtn.transform.GetChild(0).GetComponent<Image>().sprite = hideCeilingSp;
                }
                else
                {
                    roomsButtons.celingBtn.transform.GetChild(0).GetComponent<Image>().sprite = unhideCeilingSp;
                }
            }
        }
    }
    #endregion
}
