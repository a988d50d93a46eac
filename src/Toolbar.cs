/*
 * Builds the editor's top toolbar of dropdown menus, themes it, and keeps the labels and
 * scene-name panel fitted to the screen. Init clears the two anchor containers, looks up the scene
 * and floor name texts, and themes the shared button prefabs. It then creates each dropdown
 * through MenuHelper, wires listeners and actions to the CameraController, and precomputes the
 * width thresholds used to collapse menu labels. Created menus are held in static fields and
 * reached through the static self instance. Update, which relies on Init having created roomMenu,
 * refreshes open dropdowns, the scene-name insets and the window-size item each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Toolbar : MonoBehaviour
{
	public Transform leftAnchor;
	public Transform rightAnchor;
	public CanvasGroup canvasGroup;
	/// <summary>
	/// Set by outside code.
	/// </summary>
	[HideInInspector] public MenuHelper activeMenu = null;
	/// <summary>
	/// Filled from this RectTransform's height each time Init rebuilds.
	/// </summary>
	[HideInInspector] public int toolBarHeight;
	public const int siteFieldWidth = 360;
	public const int levelFieldWidth = 250;
	public const int roomFieldWidth = 260;
	public const int modeFieldWidth = 250;
	public const int userFieldWidth = 80;
	public const int placeObjectsFieldWidth = 250;
	public const int undoRedoFieldWidth = 70;
	public const int settingsFieldWidth = 300;
	public const int collapsedWidth = 60;
	public const int logoFieldWidth = 300;
	public const int subMenuWidth = 180;
	/// <summary>
	/// Reference width that the per-menu widths are measured against; collapse thresholds are
	/// fractions of this value.
	/// </summary>
	public const float totalWidth = 1820f;
	[HideInInspector] public bool needUpdateRoom;

	/// <summary>
	/// Menus are static so static helpers such as AddFloorButtons and UpdateRoomMenu can reach
	/// them; Init nulls most of them before rebuilding, but not userMenu or placeObjectsMenu.
	/// </summary>
	public static MenuHelper siteMenu;
	public static MenuHelper levelMenu;
	public static MenuHelper roomMenu;
	public static MenuHelper modeMenu;
	public static MenuHelper placeObjectsMenu;
	public static MenuHelper userMenu;
	public static MenuHelper settingMenu;
	public static MenuHelper bluetoothMenu;
	public static MenuHelper buildMenu;
	public static MenuHelper photosMenu;
	public static MenuHelper moasureMenu;
	public static GameObject userToolbar;
    private SettingsObjectListener settingsObjectListener;
    private BluetoothObjectListener bluetoothObjectListener;
    private POMenuListener poListener;
    private MoasureObjectListener moasureObjectListener;
    private const string BRAND_TOOLBAR_NAME = "UI_v2/CompanyBrand";

	/// <summary>
	/// Assigned in both Awake and Start, and dereferenced by every static method here.
	/// </summary>
	public static Toolbar self = null;
	[HideInInspector]
	public static int fontSize = 24;
	/// <summary>
	/// Height used to size and stack the Add Floor and Manage Floor items under the level dropdown.
	/// </summary>
	[HideInInspector] public int menuItemHeight = 70;
	[HideInInspector] public int menuSpacing;
	public TextExtension txtSceneName { get { return _txtSceneName; } }
	bool _isInitialized;
	/// <summary>
	/// Guards AddFloorButtons so the two floor items are added once; Init clears it on every call,
	/// even when Init returns early.
	/// </summary>
	bool _isFloorButtonCreated;
	GameObject companyBrandPrefab;
	private GameObject _WButton;

	/// <summary>
	/// The menus and menuSize arrays are read by position together, so the i-th width belongs to
	/// the i-th menu; reordering one means reordering the other.
	/// </summary>
	private MenuHelper[] menus;
	private int[] menuSize;
	/// <summary>
	/// Descending screen-width fractions, one per collapse step; entry 0 is 1 and later entries are
	/// smaller.
	/// </summary>
	private float[] collapsedSize;
	/// <summary>
	/// Collapse index last applied by CollapseMenu, compared against currentIndex so labels are
	/// only rewritten when the index changes.
	/// </summary>
	private int menuIndex;
	private CameraController controller;
	private TextExtension _txtSceneName;

	private TextExtension _textFloorName;
	private BottomUIController _bottomUI;
	/// <summary>
	/// Looked up on first use and cached; stays null, and is searched again, if no
	/// BottomUIController exists.
	/// </summary>
	BottomUIController BottomUI {
		get {
			if(_bottomUI== null)
				_bottomUI = GameObject.FindObjectOfType<BottomUIController>();
			return _bottomUI;
		}
	}
	int currentIndex = -1;

	private bool changeSceneNameRect = false;
	private int leftAnchorOffset;
	private int rightAnchorOffset;
	private float sceneNameTextWidth;
	private RectTransform sceneNameRect;
	private RectTransform addFloorRect;
	private RectTransform manageFloorRect;
	private List<GameObject> floorButtons = new List<GameObject>();

	/// <summary> Set state for Add floor and Manage floor button when apply  </summary>
	public void SetAddAndManageFloorState(bool state)
	{
		// Both rects are set by AddFloorButtons, so this must not run before the level menu's
		// floor items exist.
		addFloorRect.GetComponentInChildren<APEXButton>().interactable = state;
		manageFloorRect.GetComponentInChildren<APEXButton>().interactable = state;
	}

	void Awake()
	{
		Toolbar.self = this;
	}
	void Start()
	{
		self = this;
		// Resets the parent panel to its anchor so the toolbar starts flush with it.
		transform.parent.gameObject.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
	}

	/// <summary>
	/// Sets the label, then measures the text's preferred width for UpdateSceneNameRect;
	/// sceneNameRect is assigned in the same Init pass as _txtSceneName, so it is set whenever the
	/// text is.
	/// </summary>
	public void SetSceneName(string name)
	{
		if(_txtSceneName != null)
		{
			_txtSceneName.SetText(name, _txtSceneName.GetComponent<RectTransform>());
			TextGenerator generator = _txtSceneName.cachedTextGenerator;
			TextGenerationSettings settings = _txtSceneName.GetGenerationSettings(sceneNameRect.sizeDelta);
			sceneNameTextWidth = generator.GetPreferredWidth(name, settings);
		}
		// Refreshes the floor label from the current storey.
		SetFloorName(null);
	}

	/// <summary>
	/// Writes "- " plus the given name, or the current storey's name when none is given; does
	/// nothing while there is no current storey.
	/// </summary>
	public void SetFloorName(string name = null)
	{
		if(_textFloorName != null && CameraController.self.currentStorey != null)
		{
			string _name = name != null ? name : CameraController.self.currentStorey.name;
			_textFloorName.text = "- " + _name;
		}
	}

    /// <summary>
    /// Forces every label to full width: CollapseMenu(-1) marks nothing collapsed. After Init,
    /// menuIndex is 9, so the first call applies it and later calls do nothing until menuIndex
    /// changes.
    /// </summary>
    public void InitializeCollapsedToolbar()
    {
        currentIndex = -1;
        if (currentIndex != menuIndex)
        {
			CollapseMenu(currentIndex);
			menuIndex = currentIndex;
		}
    }
  
	void Update()
	{
        UpdateMenuDropdownSize();

		UpdateSceneNameRect();

		roomMenu.VoidButtonsUpdate();
		// Escape only triggers a refresh of the Maximise/Minimise item to match the current
		// fullscreen state.
		if(Input.GetKeyDown(KeyCode.Escape)) UpdateButtonIcon();
    }
    
    public void CollapseToolbarPersistent()
	{
	}

    /// <summary>
    /// Picks how many menus to collapse from the screen width as a fraction of totalWidth. Example
    /// at scale 1: a 1600 px screen gives 1600/1820 ≈ 0.879, which lies between collapsedSize[1] ≈
    /// 0.934 and collapsedSize[2] ≈ 0.830, so index 1 collapses the brand slot and
    /// placeObjectsMenu.
    /// </summary>
    void CollapseToolbar(bool persistent = false)
    {
		float width = (Screen.width / (totalWidth * UIHelper.canvasScaleFactor));
		// A zero canvas scale factor makes the division infinite, so the method returns without
		// changing anything.
		if (float.IsInfinity(width))
			return;

		if (width <= collapsedSize[0] && width > collapsedSize[1]) //0
			currentIndex = 0;
		else if (width <= collapsedSize[1] && width > collapsedSize[2]) //1
			currentIndex = 1; 
		else if (width <= collapsedSize[2] && width > collapsedSize[3]) //2
			currentIndex = 2; 
		else if (width <= collapsedSize[3] && width > collapsedSize[4]) //3
			currentIndex = 3;
		else if (width <= collapsedSize[4] && width > collapsedSize[5]) //4
			currentIndex = 4;
		else if (width <= collapsedSize[5] && width > 0)				//5
			currentIndex = 5; 
		else
			currentIndex = -1;

		// Only calls CollapseMenu when the index changes, unless persistent forces it.
		if (currentIndex != menuIndex || persistent)
		{
			CollapseMenu(currentIndex);
			menuIndex = currentIndex;
		}
	}

	/// <summary>
	/// Without persistent, only the first call builds the toolbar; a persistent call rebuilds all
	/// menus from scratch.
	/// </summary>
	public void Init(bool persistent = false)
	{
		_isFloorButtonCreated = false;

		if (_isInitialized && !persistent)
			return;

		_isInitialized = true;

		if (controller == null)
			controller = CameraController.self;

		//Destroy existing buttons
		foreach (Transform child in leftAnchor)
			Destroy(child.gameObject);

		foreach (Transform child in rightAnchor)
			Destroy(child.gameObject);

		// Null any existing references
		moasureMenu = null;
		bluetoothMenu = null;
		roomMenu = null;
		levelMenu = null;
		modeMenu = null;
		siteMenu = null;
		settingMenu = null;
		photosMenu = null;
		buildMenu = null; 

		//Start setting up the toolbar
		toolBarHeight = (int)GetComponent<RectTransform>().sizeDelta.y;

		//Toolbar
		if (_txtSceneName == null)
			_txtSceneName = transform.Find("SceneNamePanel/SceneName").GetComponent<TextExtension>();

		if (_textFloorName == null)
			_textFloorName = transform.Find("SceneNamePanel/FloorName").GetComponent<TextExtension>();

		// Must follow the text lookups, because it reads the scene name's parent rect.
		InitializeSceneNamePanel();
		// Themes the prefabs before any menu is created from them.
		BindToolbarColors();
		CreateSiteMenu();
		CreateLevelMenu();
		CreateRoomMenu();
		CreateBuildMenu();
		CreatePlaceObjectsMenu();
		CreatePhotosMenu();
		CreateModeMenu();
		CreateBluetoothMenu();
		CreateSettingMenu();
		CreateUndoRedo();

		menus = new MenuHelper[] { placeObjectsMenu, modeMenu, siteMenu, levelMenu, roomMenu, settingMenu, buildMenu, photosMenu};
		menuSize = new int[] { placeObjectsFieldWidth, modeFieldWidth, siteFieldWidth, levelFieldWidth, roomFieldWidth, undoRedoFieldWidth, collapsedWidth, collapsedWidth }; 

		// Builds one threshold per collapse step, 9 in all. Step i reserves 80 plus 60 px for each
		// collapsed slot, plus the full widths from menuSize[i-1] onward. Example: i=1 gives 140 +
		// 1560 = 1700, so 1700/1820 ≈ 0.934. i=2 gives 200 + 1310 = 1510, so ≈ 0.830. i=3 gives
		// 260 + 1060 = 1320, so ≈ 0.725.
		collapsedSize = new float[menuSize.Length + 1];
		for (int i = 0; i < menuSize.Length + 1; i++)
		{
			int temp = collapsedWidth * i;
			float user = i == 0 ? totalWidth : 80 + temp;
			float left = 0;
			left += user;
			if (i > 0)
			{
				for (int j = i - 1; j < menuSize.Length; j++)
				{
					left += menuSize[j];
				}
			}
			collapsedSize[i] = GetSize(left);
			// Called on each pass; the last pass, CollapseMenu(8), leaves every menu collapsed to
			// collapsedWidth.
			CollapseMenu(i); // will collapse the collapsed index menu
		}

		// An index no collapse step can produce, so the next comparison against currentIndex
		// always differs.
		menuIndex = menuSize.Length + 1;
		currentIndex = -1;
	}
	void InitializeSceneNamePanel()
	{
		HorizontalLayoutGroup leftLayoutGroup = leftAnchor.GetComponent<HorizontalLayoutGroup>();
		HorizontalLayoutGroup rightLayoutGroup = rightAnchor.GetComponent<HorizontalLayoutGroup>();

		// Reserves 60 px plus the layout spacing for each left child; 3 children with spacing 10
		// give 210. The right side uses the right padding instead of the spacing.
		leftAnchorOffset = (leftAnchor.childCount * (collapsedWidth + (int)leftLayoutGroup.spacing));
		rightAnchorOffset = (rightAnchor.childCount * (collapsedWidth + rightLayoutGroup.padding.right));
		sceneNameRect = _txtSceneName.transform.parent.GetComponent<RectTransform>();
	}

	void UpdateSceneNameRect()
	{  
		if (sceneNameRect == null)
			return;

		float width = (leftAnchorOffset + rightAnchorOffset + sceneNameTextWidth);
		width *= UIHelper.canvasScaleFactor;
		// Insets the name panel once the measured text plus both anchor offsets, in screen pixels,
		// exceeds half the screen width.
		ChangeSceneNameRect(width > Screen.width / 2);
	}

	/// <summary>
	/// Edge-triggered: offsets are only written when the state flips, tracked by
	/// changeSceneNameRect, so repeated frames in the same state cost nothing.
	/// </summary>
	void ChangeSceneNameRect(bool change)
	{
		if (change && !changeSceneNameRect)
		{
			sceneNameRect.offsetMin = new Vector2(leftAnchorOffset, sceneNameRect.offsetMin.y);
			sceneNameRect.offsetMax = new Vector2(-rightAnchorOffset, sceneNameRect.offsetMax.y);
			changeSceneNameRect = true;
		}
		else if (!change && changeSceneNameRect)
		{
			sceneNameRect.offsetMin = Vector2.zero;
			sceneNameRect.offsetMax = Vector2.zero;
			changeSceneNameRect = false;
		}
	}

	void BindToolbarColors()
	{
		GetComponent<Image>().color = UITheme.toolbar_bg_color.color;
		ApplyTextTheme.ApplyB1(txtSceneName);
		ApplyTextTheme.ApplyB1(_textFloorName);

		BindDropdownButtonColor();
		BindMenuItemColor();
	} 

	/// <summary>
	/// With no button passed, themes the APEXButton on the menu-item prefab asset itself rather
	/// than on one instance.
	/// </summary>
	void BindMenuItemColor(APEXButton apexButton = null)
	{
		GameObject prefab = controller.prefabMenuItem;
		APEXButton oButton = (!apexButton ? prefab.GetComponent<APEXButton>() : apexButton);
		
		ApplyTextTheme.ApplyH3(oButton.GetComponentInChildren<TextExtension>());

		// For Normal State
		ColorBlock normalBlock = ColorBlock.defaultColorBlock;
		normalBlock.normalColor = UITheme.btn_bg_normal_color.color;
		// Pressed, selected and highlighted share one focus color, so hover and click look the
		// same.
		normalBlock.pressedColor = normalBlock.selectedColor = normalBlock.highlightedColor = UITheme.btn_bg_focus_color.color;
		normalBlock.disabledColor = UITheme.btn_bg_disabled_color.color;
		
		ColorBlock textBlock = ColorBlock.defaultColorBlock;
		textBlock.normalColor = UITheme.sub_nav_text.color;
		textBlock.pressedColor = textBlock.selectedColor = textBlock.highlightedColor = UITheme.sub_nav_text_focus.color;
		textBlock.disabledColor = UITheme.sub_nav_text_disabled.color;

		ColorBlock iconBlock = ColorBlock.defaultColorBlock;
		iconBlock.normalColor = UITheme.sub_nav_icon.color;
		iconBlock.pressedColor = iconBlock.selectedColor = iconBlock.highlightedColor = UITheme.sub_nav_icon_focus.color;
		iconBlock.disabledColor = UITheme.sub_nav_icon_disabled.color;

		ColorBlock subLabelImage = ColorBlock.defaultColorBlock;
		subLabelImage.normalColor = UITheme.sub_nav_bg.color;
		subLabelImage.pressedColor = subLabelImage.selectedColor = subLabelImage.highlightedColor = UITheme.sub_nav_bg_focus.color;
		subLabelImage.disabledColor = UITheme.sub_nav_bg_disabled.color;

		APEXButton.AttachIconContent(oButton, iconBlock);
		APEXButton.AttachTextContent(oButton, textBlock);
		APEXButton.AttachSubContent(oButton, subLabelImage);

		// Background colors go on the button itself; icon, text and sub-label use the attached
		// blocks.
		oButton.colors = normalBlock; // for the background
		// Applies the new colors straight away instead of waiting for the next state change.
		oButton.ForceStateUpdate(APEXSelectState.Normal);
	}

	void BindDropdownButtonColor()
	{
		GameObject prefab = controller.prefabDropdownButton;
		APEXButton oButton = prefab.GetComponent<APEXButton>();

		ColorBlock normalBlock = ColorBlock.defaultColorBlock;
		normalBlock.normalColor = UITheme.btn_bg_normal_color.color;
		normalBlock.pressedColor = normalBlock.selectedColor = normalBlock.highlightedColor = UITheme.btn_bg_focus_color.color;
		normalBlock.disabledColor = UITheme.btn_bg_disabled_color.color;

		ColorBlock textBlock = ColorBlock.defaultColorBlock;
		textBlock.normalColor = UIThemeBindExtension.Get_TOOLBAR_DropdownTextNormal();
		// No disabled color is set here, so the text keeps ColorBlock's default disabled tint.
		textBlock.pressedColor = textBlock.selectedColor = textBlock.highlightedColor = UIThemeBindExtension.Get_TOOLBAR_DropdownTextFocus();

		ColorBlock iconBlock = ColorBlock.defaultColorBlock;
		iconBlock.normalColor = UITheme.icon_normal_color.color;
		iconBlock.pressedColor = iconBlock.selectedColor = iconBlock.highlightedColor = UITheme.icon_hover_color.color;
		iconBlock.disabledColor = UITheme.icon_disable_color.color;

		APEXButton.AttachIconContent(oButton, iconBlock);
		APEXButton.AttachTextContent(oButton, textBlock);

		oButton.colors = normalBlock; // for the background
		oButton.ForceStateUpdate(APEXSelectState.Normal);
	}

	void CreateSettingMenu()
	{
		settingMenu = MenuHelper.CreateDropdown ("Settings", null, subMenuWidth, rightAnchor, MenuHelper.MenuType.SETTINGS);

		settingsObjectListener = new SettingsObjectListener();

		settingMenu.SetListener(settingsObjectListener);

		settingMenu.ShowArrow(false);
	}

    void CreateBluetoothMenu()
    {
		// Collapsed width is used as the label width, so this icon stays narrow.
		int labelWidth = collapsedWidth;
        bluetoothMenu = MenuHelper.CreateDropdown("Bluetooth", null, subMenuWidth, rightAnchor, MenuHelper.MenuType.BLUETOOTH);

        bluetoothObjectListener = new BluetoothObjectListener();

        bluetoothMenu.SetListener(bluetoothObjectListener);

        bluetoothMenu.ShowArrow(false);
		bluetoothMenu.ShowLabel(true, labelWidth);
    }

    void CreateMoasureMenu()
    {
		int labelWidth = collapsedWidth;
        moasureMenu = MenuHelper.CreateDropdown("Moasure", null, subMenuWidth, rightAnchor, MenuHelper.MenuType.MOASURE);

        moasureObjectListener = new MoasureObjectListener();

        moasureMenu.SetListener(moasureObjectListener);

        moasureMenu.ShowArrow(false);
		moasureMenu.ShowLabel(true, labelWidth);
    }

	void CreateBuildMenu()
	{
		buildMenu = MenuHelper.CreateDropdown ("Build", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.BUILD);

		// disable pending implementation 
		buildMenu.Enable(false);
	}

	void CreatePhotosMenu()
	{
		photosMenu = MenuHelper.CreateDropdown ("Photos", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.PHOTO);

		/// disable pending implementation 
		photosMenu.Enable(false);
	}

	void CreateSiteMenu()
	{
		// Fixed to true here, so "Open Local" and "Export" are never added and the login entry
		// always is.
		bool offlineMode = true;
		siteMenu = MenuHelper.CreateDropdown("Site", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.SITE);
		siteMenu.SetDropDownItemProperty(true, false, fontSize + 4, FontStyle.Bold);

		siteMenu.AddItem("New", UITheme.newIcon.sprite, new UnityEngine.Events.UnityAction(controller.newSceneController.OnNewSceneClicked));
		siteMenu.AddItem("Open", UITheme.open.sprite, new UnityEngine.Events.UnityAction (controller.BrowseToLoadScene));

		// Address Tools
		AddressPropertyController addressController = MainSystem.addressProperty;
		MenuHelper.ItemView itemEditAddress = siteMenu.AddItem("Edit Address", UITheme.icon_edit.sprite, addressController.ShowEditAddress);

		// Disable button by default
		itemEditAddress.gameobject.SetActive(false);

		// Apply reference to the edit address menu item
		addressController.SetMenuEditReference(itemEditAddress.gameobject);

		// WebGL builds get no Save or Save As entries.
		if (Application.platform != RuntimePlatform.WebGLPlayer)
        {
			if (!offlineMode)
				siteMenu.AddItem("Open Local", UITheme.open.sprite, new UnityEngine.Events.UnityAction(controller.loadSceneController.OpenLocalCommand));

			siteMenu.AddItem("Save", UITheme.save.sprite, new UnityEngine.Events.UnityAction(controller.saveSceneController.OnClickSave));

			siteMenu.AddItem("Save As", UITheme.save.sprite, new UnityEngine.Events.UnityAction(controller.saveSceneController.OnClickSaveAs));

			if (!offlineMode)
				siteMenu.AddItem("Export", UITheme.export.sprite, () => { controller.CapturePreviewMode(true, true); });
		}

		Canvas canvas = transform.root.GetComponent<Canvas>();
		MultiplayerConnectViewModel.SetupMultiplayerMenuItem(siteMenu, canvas);

        // The window item's label and icon are chosen from the fullscreen state at creation;
        // UpdateButtonIcon keeps them in step afterwards.
        if (Screen.fullScreen)
            _WButton = siteMenu.AddItem("Minimise", UITheme.minimise.sprite, () =>
            {   ChangeWindowSize();  }).gameobject;
        else
            _WButton = siteMenu.AddItem("Maximise", UITheme.maximise.sprite, () =>
            {   ChangeWindowSize(); }).gameobject;

        // Removing before adding keeps exactly one subscription when Init rebuilds the menu again.
        WindowsHelper.onWindowSizeChange -= UpdateButtonIcon;
        WindowsHelper.onWindowSizeChange += UpdateButtonIcon;

        if (offlineMode)
        {
			// Login
			MainSystem.login.CreateButtonEntry(siteMenu);
		}

		siteMenu.AddItem("Exit", UITheme.close_icon_small.sprite, new UnityEngine.Events.UnityAction(() => { WindowsHelper.self.QuitWindow(); }));

		siteMenu.SetMenuItemProperty(fontSize);
		siteMenu.updateTruncation = true;
	}

	public void EnableSiteMenu(bool enable)
    {
		// Passing true includes inactive items, so the hidden Edit Address entry is toggled as
		// well.
		APEXButton[] oButtons = siteMenu.menuScroll.content.GetComponentsInChildren<APEXButton>(true);
		APEXSelectState state = enable == true ? APEXSelectState.Normal : APEXSelectState.Disabled;

        for (int i = 0; i < oButtons.Length; i++)
        {
			oButtons[i].ForceStateUpdate(state);
			oButtons[i].interactable = enable;
        }
    }

	void CreateLevelMenu()
	{
		levelMenu = MenuHelper.CreateDropdown("Level", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.LEVEL);
		levelMenu.SetDropDownItemProperty (true, true, fontSize, FontStyle.Normal);
		levelMenu.PopulateLevelsMenu ();
		// Skipped when _isFloorButtonCreated is already set.
		AddFloorButtons ();

	}

	/// <summary>
	/// DestroyImmediate removes the objects at once rather than at frame end; the list is then
	/// emptied either way.
	/// </summary>
	public static void RemoveFloorButton()
	{
		if (self.floorButtons.Count > 0)
		{
			for (int i = 0; i < self.floorButtons.Count; i++)
			{
				DestroyImmediate(self.floorButtons[i]);
			}
		}

		self.floorButtons.Clear();
	}

	public static void AddFloorButtons()
	{
		if (self._isFloorButtonCreated)
			return;
		
		// Added like normal items, then moved out of the list below so they sit as fixed buttons
		// under the dropdown.
		GameObject addFloorButton = levelMenu.AddItem("Add Floor", UITheme.Icons.addfloor.sprite, new UnityEngine.Events.UnityAction(() =>
		{
			self.controller.addFloorController.OpenAddFloorScreen();
		})).gameobject;

		APEXButton buttonAddFloor = addFloorButton.GetComponent<APEXButton>();

		GameObject manageFloorButton = levelMenu.AddItem("Manage Floor", UITheme.Icons.manage_floors.sprite, new UnityEngine.Events.UnityAction(() =>
	    {
            self.controller.manageFloorController.OpenMangeFloorScreen();
	    })).gameobject;

		APEXButton manageFloorButton_apex = manageFloorButton.GetComponent<APEXButton>();

		Vector2 buttonSize = new Vector2(subMenuWidth, self.menuItemHeight);

		levelMenu.SetMenuItemBorder(addFloorButton, true);
		levelMenu.SetMenuItemBorder(manageFloorButton, true);

		levelMenu.SetMenuItemProperty(fontSize);

		// Reparented to the dropdown root so they do not scroll with the level list.
		addFloorButton.transform.SetParent(levelMenu.dropDownMenuGO.transform);
		manageFloorButton.transform.SetParent(levelMenu.dropDownMenuGO.transform);

		self.addFloorRect = addFloorButton.GetComponent<RectTransform>();
		self.manageFloorRect = manageFloorButton.GetComponent<RectTransform>();

		// Anchored to the dropdown's bottom centre with a top pivot, so positive y moves them up
		// and negative y moves them down.
		UIHelper.ChangeAnchor (self.addFloorRect,     UIAnchor.BOTTOMCENTER, new Vector2(0.5f, 1));
		UIHelper.ChangeAnchor (self.manageFloorRect,  UIAnchor.BOTTOMCENTER, new Vector2(0.5f, 1));

		// Room for two items plus spacing. With the default menuSpacing of 0, offset is 140: the
		// dropdown moves up 140, Add Floor sits at y 0 and Manage Floor at 70 - 140 = -70,
		// directly beneath it.
		float offset = (self.menuItemHeight * 2 + self.menuSpacing);

		Vector2 dropdownAnchorPos = levelMenu.dropDownMenuGO.GetComponent<RectTransform>().anchoredPosition;
		levelMenu.SetAnchorPosition(new Vector2(dropdownAnchorPos.x, dropdownAnchorPos.y + offset + self.menuSpacing));

		self.addFloorRect.anchoredPosition = Vector2.up * -self.menuSpacing;
		self.manageFloorRect.anchoredPosition = (Vector2.up * self.menuItemHeight) - (Vector2.up * offset + Vector2.up * self.menuSpacing);

		self.addFloorRect.sizeDelta = buttonSize;
		self.manageFloorRect.sizeDelta = buttonSize;

		self._isFloorButtonCreated = true;

        levelMenu.updateTruncation = true;
	}

	/// <summary>
	/// Keeps both floor buttons as wide as the level submenu after it resizes; does nothing before
	/// AddFloorButtons has run.
	/// </summary>
	public static void UpdateLevelMenuButtonSize()
	{
        if (self.addFloorRect != null)
        {
			Vector2 newButtonSize = new Vector2(levelMenu.subMenuWidth, self.menuItemHeight);
			
			self.addFloorRect.sizeDelta = newButtonSize;
			self.manageFloorRect.sizeDelta = newButtonSize;
		}
	}

	void CreateRoomMenu()
	{
		roomMenu = MenuHelper.CreateDropdown ("Room", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.ROOM);
		// Only marks the room list dirty; UpdateRoomMenu fills it later.
		NeedRoomUpdate ();
	}


	public static void NeedRoomUpdate()
	{
		self.needUpdateRoom = true;
	}

	/// <summary>
	/// The list is rebuilt only while the room menu is interactable; otherwise the flag stays set
	/// and the rebuild waits for a later call.
	/// </summary>
	public static void UpdateRoomMenu()
	{
		if (self.needUpdateRoom && roomMenu.isInteractable)
		{
			roomMenu.SetDropDownItemProperty (true, true, fontSize, FontStyle.Normal);
			roomMenu.PopulateRoomsMenu ();
			// Reselects the camera's current room after repopulating, since the items are rebuilt.
			roomMenu.SetSelectedRoom(CameraController.self.currentRoom);
            
            roomMenu.updateTruncation = true;
			self.needUpdateRoom = false;
		}
	}

	void CreateModeMenu()
	{
		modeMenu = MenuHelper.CreateDropdown(MenuHelper.walkModeName, null, subMenuWidth, leftAnchor, MenuHelper.MenuType.MODE);
		modeMenu.SetDropDownItemProperty (true, false, fontSize, FontStyle.Normal);

		modeMenu.AddItem(MenuHelper.previewModeName, UITheme.Icons.preview.sprite, () => {
			controller.SetAreaActive(false);
			controller.SetSketchActive(false);
			// When modeStatus is 1, OnWalkthroughMode runs first, and preview is turned on one
			// frame later.
			if(controller.modeStatus == 1)
				controller.OnWalkthroughMode();
			Utils.CallMethodNextFrame(()=> { controller.SetPreviewActive(true); });
		});

		modeMenu.AddItem(MenuHelper.areaModeName, UITheme.Icons.area_mode.sprite, () => {
			controller.SetPreviewActive(false);
			controller.SetSketchActive(false);
			controller.SetAreaActive(true);
		});

		modeMenu.AddItem(MenuHelper.sketchModeName, UITheme.Icons.sketch.sprite, ()=>{
			controller.SetAreaActive(false);
			controller.SetPreviewActive(false);
			controller.SetSketchActive(true);
		});

		modeMenu.AddItem(MenuHelper.aerialModeName, UITheme.Icons.aerialview.sprite, ()=>{
            // Aerial and walk modes refuse to start on an empty storey while sketching, and show a
            // notice instead.
            if (controller.currentStorey.IsEmpty() && controller.sketchMode)
            {
                NotificationController.ShowWithInfoIcon("Story is empty. Draw a wall first.");
                return;
            }
			controller.SetAreaActive(false);
			controller.SetPreviewActive(false);
			controller.SetSketchActive(false);
			BottomUI.CloseFromAerialState ();
			controller.AerialMode();
		});

		modeMenu.AddItem(MenuHelper.walkModeName, UITheme.Icons.walkmode.sprite, ()=>{
			if (controller.currentStorey.IsEmpty() && controller.sketchMode)
			{
                NotificationController.ShowWithInfoIcon("Story is empty. Draw a wall first.");
                return;
			}
			controller.SetAreaActive(false);
			controller.SetPreviewActive(false);
			controller.SetSketchActive(false);
			// Walkthrough starts on the next frame, after the other modes have been switched off.
			Utils.CallMethodNextFrame(controller.WalkthroughMode);
		});

		modeMenu.AddItem(MenuHelper.vrModeName, UITheme.Icons.vr.sprite, ()=>{
			controller.SetVR(true);
		});
		// Sets the mode menu's displayed mode once all its items exist.
		modeMenu.SetMode ();

		modeMenu.SetMenuItemProperty(fontSize);
        modeMenu.updateTruncation = true;
	}
	void CreatePlaceObjectsMenu()
	{
		placeObjectsMenu = MenuHelper.CreateDropdown("Place Objects", null, subMenuWidth, leftAnchor, MenuHelper.MenuType.PLACE_OBJECT);
		placeObjectsMenu.SetDropDownItemProperty (true, true, fontSize, FontStyle.Normal);

		poListener = new POMenuListener();

		placeObjectsMenu.SetListener (poListener);

		//UpdateForFirstTime to prevent the hide items
		controller.poController.SetCurrentTab (0);
		// Starts with a collapsed dropdown; the listener's OnOpen shows the object panel.
		placeObjectsMenu.SetDropdownHeight(0);
	}

	/// <summary>
	/// Loads and instantiates the brand prefab only once and parents it without keeping world
	/// position; the logo image on its first child is rebound on every call.
	/// </summary>
	void CreateBrand()
	{
		if (companyBrandPrefab == null)
		{
			companyBrandPrefab = Resources.Load<GameObject>(BRAND_TOOLBAR_NAME);
			userToolbar = Instantiate(companyBrandPrefab);
			userToolbar.name = "Brand";
			userToolbar.transform.SetParent(rightAnchor, false);
		}
		UIThemeBindExtension.BindToolbarLogo(userToolbar.transform.GetChild(0).gameObject.GetComponent<Image>(), false);
	}

	void CreateUndoRedo()
	{
		// Creates the undo singleton only if none exists, so a rebuild keeps existing undo
		// history.
		if (UndoManager.instance != null)
			return;

		UndoManager.CreateSingletonInstance();
	}

	void CreateUserMenu()
	{
		// Guarded by the static userMenu, which Init does not null, so it is built at most once.
		if (userMenu != null)
			return;

		userMenu = MenuHelper.CreateDropdown ("", null, subMenuWidth, rightAnchor, MenuHelper.MenuType.USER);
		Vector2 size = Vector2.one * 30;
		userMenu.SetIconSize(size);
		userMenu.SetAnchor (true);
		userMenu.ShowDropDownDivider (true);
		userMenu.SetMenuItemWidth (300);
		GameObject userItem = userMenu.AddItem ("Settings", null, () => { controller.LoadSettingScene(); }).gameobject;
		userMenu.SetMenuItemProperty(fontSize);

		userMenu.BindMenuItemIcon (userItem);
		userMenu.SetMenuItemIconSize(userItem, size);
	}

	void CollapsedBrand(bool collapse)
	{
	}

	/// <summary>
	/// Converts pixels to a fraction of totalWidth; 1700 gives about 0.934.
	/// </summary>
	float GetSize(float size)
	{
		return size / Toolbar.totalWidth;
	}

    /// <summary>
    /// Calls Init first; once built, this returns early, but it still clears _isFloorButtonCreated.
    /// Before menus exist, nothing is closed.
    /// </summary>
    public void CloseAllMenus(MenuHelper exceptThisMenu = null)
    {
		Init();
		
        List<MenuHelper> menuCache = new List<MenuHelper>();

		if (menus != null)
			menuCache.AddRange(menus);

        foreach (MenuHelper menu in menuCache)
        {
            if (menu != exceptThisMenu)
                menu.Close();
        }
    }

    public void CollapseMenu(int index)
	{
		// Slot 0 is the brand; slots 1 to 8 map to menus[0] to menus[7]. A slot is collapsed when
		// its position is at most index, so -1 collapses none and 8 collapses all. Collapsed slots
		// get collapsedWidth and the others their menuSize width.
		for (int i = 0; i < menus.Length + 1; i++)
		{
			bool iscollapsed = i < (index + 1);
			if (i == 0)
			{
				CollapsedBrand(iscollapsed);
			}
			else
			{
				int size = iscollapsed ? collapsedWidth : menuSize[i - 1];
				menus[i - 1].ShowLabel(iscollapsed, size);
			}
		}
	}

    void UpdateMenuDropdownSize()
    {
        if (menus == null)
            return;

        for (int i = 0; i < menus.Length; i++)
        {
            MenuHelper currentMenu = menus[i];
            // Open menus re-apply their item sizing only when UIHelper reports a height change.
            if (currentMenu.IsSelected && UIHelper.IsHeightChange)
				currentMenu.SetMenuItemProperty(fontSize);
        }
    }

    public void CloseAllMenusExcept(MenuHelper exceptThisMenu)
	{
		CloseAllMenus(exceptThisMenu);
	}

	/// <summary>
	/// True when the site, level, room, mode, place-objects or settings menu reports itself
	/// selected.
	/// </summary>
	public bool IsSelected {
		get
		{
			bool result = false;

			if(siteMenu.IsSelected)
				result = true;

			if(levelMenu.IsSelected)
				result = true;

			if(roomMenu.IsSelected)
				result = true;

			if(modeMenu.IsSelected)
				result = true;

			if(placeObjectsMenu.IsSelected)
				result = true;

			if (settingMenu.IsSelected)
				result = true;

			return result;
		}
	}

    void OnDestroy()
    {
        // The event is static, so this unsubscribe stops it calling into a destroyed toolbar.
        WindowsHelper.onWindowSizeChange -= UpdateButtonIcon;
        // This listener derives from UnityEngine.Object, so it is passed to Destroy.
        Destroy(settingsObjectListener);
    }

    void ChangeWindowSize()
    {
        // Relabels the item first, then asks WindowsHelper to change the window.
        UpdateButtonIcon();
        WindowsHelper.self.MinimizeWindow();
    }

    void UpdateButtonIcon()
    {
        // Looks up the item's icon and label by fixed child paths, so it needs _WButton from
        // CreateSiteMenu and that prefab layout.
        Image icon = _WButton.transform.Find("HLGMenuItem/LEIcon/ImgIcon").GetComponent<Image>();
        TextExtension label = _WButton.transform.Find("HLGMenuItem/LEName/TxtName").GetComponent<TextExtension>();
        if (Screen.fullScreen)
        {
            icon.sprite = UITheme.Icons.minimise.sprite;
            label.text = "Minimise";
        }
        else
        {
            icon.sprite = UITheme.Icons.maximise.sprite;
            label.text = "Maximise";
        }
    }

    /// <summary>
    /// Captures CameraController.self when constructed, so the camera controller must exist before
    /// the menu is created.
    /// </summary>
    class BluetoothObjectListener : UnityEngine.Object, MenuHelper.IDropdownMenuListener
    {
		CameraController controller = CameraController.self;

        public void OnOpen()
        {
            // Connect's result colors the icon blue and forces the button pressed on success, or
            // red on failure; each call also logs an error-level message.
            if (controller.leica.Connect())
            {
                bluetoothMenu.apexButton.SetIconColor(Color.blue);
                bluetoothMenu.ForceButtonPressed(bluetoothMenu.apexButton.gameObject, false);
            }
            else
                bluetoothMenu.apexButton.SetIconColor(Color.red);
			Debug.LogError("Bluetooth Object Listener OnOpen was called.");
        }

        public void OnClose()
        {
            // Closing always disconnects and resets the icon to red.
            controller.leica.Disconnect();
            bluetoothMenu.apexButton.SetIconColor(Color.red);
			Debug.LogError("Bluetooth Object Listener OnCLose was called.");
		}
    }

    /// <summary>
    /// Opening and closing the dropdown open and close the camera controller's settings panel.
    /// </summary>
    class SettingsObjectListener : UnityEngine.Object, MenuHelper.IDropdownMenuListener
    {
        CameraController controller = CameraController.self;

        public void OnOpen()
        {
            controller.settings.Open();
        }

        public void OnClose()
        {
            controller.settings.Close();
        }
    }

    class MoasureObjectListener : UnityEngine.Object, MenuHelper.IDropdownMenuListener
    {
        CameraController controller = CameraController.self;

        public void OnOpen()
        {
            
        }

        public void OnClose()
        {
            
        }
    }


    /// <summary>
    /// Unlike the other listeners, a plain class, so nothing calls Destroy for it; it shows the
    /// object-placement panel on open and hides it on close.
    /// </summary>
    class POMenuListener : MenuHelper.IDropdownMenuListener
    {
		CameraController controller = CameraController.self;

		public void OnOpen()
		{
			controller.poController.Show();
		}

		public void OnClose()
		{
			controller.poController.Hide();
		}
    }
}
