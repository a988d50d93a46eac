/*
 * Shows a single modal popup with an optional header, description, icon and up to two buttons, all
 * set through PopupParameters. The static Show overloads forward to the shared instance, which
 * either shows the request at once or, while its GameObject is still active, keeps it as the one
 * pending request, replacing any earlier one; when the close animation finishes it shows that
 * pending request instead of deactivating. Display and dismissal go through QueuedPopupViews, and
 * a DOTween sequence can close the popup on a timer. The class also creates and toggles a
 * full-screen initial background and a loading circle through static helpers that use the instance
 * directly.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class PopupUtility : PopupView
{
    #region Singleton

    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so if two copies exist, the one that woke last is the
    /// one used.
    /// </summary>
    public static PopupUtility instance { get { return _instance; } }
    static PopupUtility _instance;

    #endregion
    /// <summary>
    /// The constructor fills in defaults from the class constants and the theme; callers then
    /// override fields directly or through SetValues.
    /// </summary>
    public class PopupParameters
    {
        public string headerTitle;
        public string description;

        public string btn1Str;
        public string btn2Str;

        public Sprite iconSprite;

        public OnButtonClicked btn1Method;
        public OnButtonClicked btn2Method;

        public Action onFinishClose;

        public float windowWidth;
        public float btn1Width;
        public float btn2Width;

        public int headerTitleFontSize;
        public int descriptionFontSize;
        public int btn1FontSize;
        public int btn2FontSize;

        public Color headerColor;
        public Color headerTitleColor;
        public Color closeColor;
        public Color descriptionColor;
        public Color btn1Color;
        public Color btn2Color;

        /// <summary>
        /// Only values above 0 start the auto-close timer; the default -1 keeps the popup open
        /// until a button or the close button is used.
        /// </summary>
        public float autoHideDur = -1;

        /// <summary>
        /// When true, buttons take their widths from the LayoutElements; when false, the layout
        /// groups size each button to fit its text.
        /// </summary>
        public bool fixedButtonSize;
        /// <summary>
        /// Theme colours are read when the object is built, so parameters made before a theme
        /// change keep the old colours.
        /// </summary>
        public PopupParameters()
        {
            windowWidth = DEFAULT_WINDOW_WIDTH;
            btn1Width = btn2Width = DEFAULT_BUTTON_WIDTH;

            btn1FontSize = btn2FontSize = DEFAULT_BUTTON_FONT_SIZE;
            headerTitleFontSize = DEFAULT_TITLE_FONT_SIZE;
            descriptionFontSize = DEFAULT_DESCRIPTION_FONT_SIZE;

            headerColor = UIThemeBindExtension.Get_TOOLBAR_BGNormal();
            headerTitleColor = btn1Color = btn2Color = UIThemeBindExtension.Get_TOOLBAR_DropdownTextNormal();
			descriptionColor = Color.black;
            closeColor = UIThemeBindExtension.Get_SELECTION_IconNormal();

            autoHideDur = -1;

            fixedButtonSize = true;
        }

        /// <summary>
        /// Each argument is treated as "keep current" when it is null or empty, -1, or
        /// default(Color), which is fully transparent black; that colour therefore cannot be set
        /// through this method. Example: SetValues(description: "Saved", windowWidth: 0) changes
        /// just those two, since 0 passes the &gt; -1 check. onFinishClose, autoHideDur and
        /// fixedButtonSize are not covered. The method returns this, so calls can be chained.
        /// </summary>
        public PopupParameters SetValues
        (
            string headerTitle = null,
            string description = null,
            string btn1Str = null,
            string btn2Str = null,

            Sprite iconSprite = null,

            OnButtonClicked btn1Method = null,
            OnButtonClicked btn2Method = null,

            float windowWidth = -1,
            float btn1Width = -1,
            float btn2Width = -1,

            int headerTitleFontSize = -1,
            int descriptionFontSize = -1,
            int btn1FontSize = -1,
            int btn2FontSize = -1,

            Color headerColor = default(Color),
            Color headerTitleColor = default(Color),
            Color closeColor = default(Color),
			Color descriptionColor = default(Color),
            Color btn1Color = default(Color),
            Color btn2Color = default(Color)
        )
        {
            if (!string.IsNullOrEmpty(headerTitle)) this.headerTitle = headerTitle;
            if (!string.IsNullOrEmpty(description)) this.description = description;

            if (!string.IsNullOrEmpty(btn1Str)) this.btn1Str = btn1Str;
            if (!string.IsNullOrEmpty(btn2Str)) this.btn2Str = btn2Str;

            if (iconSprite != null) this.iconSprite = iconSprite;

            if (btn1Method != null) this.btn1Method = btn1Method;
            if (btn2Method != null) this.btn2Method = btn2Method;

            if (windowWidth > -1) this.windowWidth = windowWidth;
            if (btn1Width > -1) this.btn1Width = btn1Width;
            if (btn2Width > -1) this.btn2Width = btn2Width;

            if (headerTitleFontSize > -1) this.headerTitleFontSize = headerTitleFontSize;
            if (descriptionFontSize > -1) this.descriptionFontSize = descriptionFontSize;
            if (btn1FontSize > -1) this.btn1FontSize = btn1FontSize;
            if (btn2FontSize > -1) this.btn2FontSize = btn2FontSize;

            if (headerColor != default(Color)) this.headerColor = headerColor;
            if (headerTitleColor != default(Color)) this.headerTitleColor = headerTitleColor;
            if (closeColor != default(Color)) this.closeColor = closeColor;
            if (descriptionColor != default(Color)) this.descriptionColor = descriptionColor;
            if (btn1Color != default(Color)) this.btn1Color = btn1Color;
            if (btn2Color != default(Color)) this.btn2Color = btn2Color;

            return this;
        }
    }
    #region Actions
    public delegate void OnButtonClicked();
    #endregion

    #region Variables and Object Referecnes

    public APEXButton closeButton { get { return _closeButton; } }

    [SerializeField]
    private RectTransform _rectTransform;
    [SerializeField]
    private RectTransform _mainWindowRT;

    [SerializeField]
    private APEXButton _closeButton;
    [SerializeField]
    private Image _closeButtonImage;

    [SerializeField]
    private Image _headerBackground;

    [SerializeField]
    private Text _titleText;
    [SerializeField]
    private Text _descriptionText;

    [SerializeField]
    private APEXButton _button1;
    [SerializeField]
    private APEXButton _button2;

    [SerializeField]
    private RectTransform _button1RectTransform;
    [SerializeField]
    private RectTransform _button2RectTransform;

    [SerializeField]
    private Text _buttonText1;
    [SerializeField]
    private Text _buttonText2;

    [SerializeField]
    private LayoutElement _buttonLayoutElement1;
    [SerializeField]
    private LayoutElement _buttonLayoutElement2;

    [SerializeField]
    private LayoutGroup _buttonLayoutGroup1;
    [SerializeField]
    private LayoutGroup _buttonLayoutGroup2;

    [SerializeField]
    private Image _iconImage;

    [SerializeField]
    private GameObject _header;
    [SerializeField]
    private GameObject _buttons;

    /// <summary>
    /// Click callbacks for the popup now on screen; _ShowNow sets them and Clean clears them.
    /// </summary>
    OnButtonClicked _onButton1Clicked;
    OnButtonClicked _onButton2Clicked;

    /// <summary>
    /// Holds at most one waiting request; a second Show made while the popup is visible overwrites
    /// the first.
    /// </summary>
    PopupParameters _popupParamsInQueue;

    const float DEFAULT_WINDOW_WIDTH = 475;
    const float DEFAULT_BUTTON_WIDTH = 125;

    const int DEFAULT_TITLE_FONT_SIZE = 28;
    const int DEFAULT_DESCRIPTION_FONT_SIZE = 24;
    const int DEFAULT_BUTTON_FONT_SIZE = 24;

    /// <summary>
    /// Timer for autoHideDur; Clean kills it so a closed or replaced popup can't close a later one.
    /// </summary>
    Sequence _autoHideSequence;

    [SerializeField]
    private LoadingCircleHandler loadingCircle;
    /// <summary>
    /// Created on the first ShowBackground call and reused after that.
    /// </summary>
    private GameObject initialBG;

    #region Variable getters and setters

    string title
    {
        get
        {
            return _titleText.text;
        }
        set
        {
            _titleText.text = value;
        }
    }

    string description
    {
        get
        {
            return _descriptionText.text;
        }
        set
        {
            _descriptionText.text = value;
        }
    }

    string buttonString1
    {
        get
        {
            return _buttonText1.text;
        }
        set
        {
            _buttonText1.text = value;
        }
    }

    string buttonString2
    {
        get
        {
            return _buttonText2.text;
        }
        set
        {
            _buttonText2.text = value;
        }
    }

    Sprite iconSprite
    {
        get
        {
            return _iconImage.sprite;
        }
        set
        {
            _iconImage.sprite = value;
        }
    }

    Color titleColor
    {
        get
        {
            return _titleText.color;
        }
        set
        {
            _titleText.color = value;
        }
    }

    Color headerColor
    {
        get
        {
            return _headerBackground.color;
        }
        set
        {
            _headerBackground.color = value;
        }
    }

    bool isHeaderActive
    {
        get
        {
            return _header.activeSelf;
        }
        set
        {
            _header.SetActive(value);
        }
    }

    bool isDescriptionActive
    {
        get
        {
            return _descriptionText.gameObject.activeSelf;
        }
        set
        {
            _descriptionText.gameObject.SetActive(value);
        }
    }

    bool areButtonsActive
    {
        get
        {
            return _buttons.activeSelf;
        }
        set
        {
            _buttons.SetActive(value);
        }
    }

    bool isButton1Active
    {
        get
        {
            return _button1.gameObject.activeSelf;
        }
        set
        {
            _button1.gameObject.SetActive(value);
        }
    }

    bool isButton2Active
    {
        get
        {
            return _button2.gameObject.activeSelf;
        }
        set
        {
            _button2.gameObject.SetActive(value);
        }
    }

    bool isIconActive
    {
        get
        {
            return _iconImage.gameObject.activeSelf;
        }
        set
        {
            _iconImage.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Changes only the x of sizeDelta, so the window's height stays under the layout's control.
    /// </summary>
    float windowWidth
    {
        get
        {
            return _mainWindowRT.sizeDelta.x;
        }
        set
        {
            Vector2 temp = _mainWindowRT.sizeDelta;
            temp.x = value;
            _mainWindowRT.sizeDelta = temp;
        }
    }

    float btn1Width
    {
        get
        {
            return _buttonLayoutElement1.preferredWidth;
        }
        set
        {
            _buttonLayoutElement1.preferredWidth = value;
        }
    }

    float btn2Width
    {
        get
        {
            return _buttonLayoutElement2.preferredWidth;
        }
        set
        {
            _buttonLayoutElement2.preferredWidth = value;
        }
    }


    const float ANIM_DUR = 0.15f;

    #endregion

    #endregion

    #region Singleton related

    private void Awake()
    {
        _instance = this;
    }

    void OnDestroy()
    {
        _instance = null;
        _button1.onClick.RemoveAllListeners();
        _button2.onClick.RemoveAllListeners();
        _autoHideSequence = null;
    }

    #endregion

    #region Binding event handlers

    /// <summary>
    /// Each listener is added once here, so the popup's buttons are rewired per request through
    /// _onButton1Clicked/_onButton2Clicked rather than through onClick.
    /// </summary>
    void Start()
    {
        _headerBackground.Bind_Get_MAIN_Background();
        _titleText.Bind_Get_SELECT_OBJECT_HeaderFont();

        _button1.BindSelectableWarning();
        _button2.BindSelectableColor();

        _closeButton.onClick.AddListener(_Hide);
        _button1.onClick.AddListener(OnButton1Clicked);
        _button2.onClick.AddListener(OnButton2Clicked);
    }

    /// <summary>
    /// The callback runs while the popup is still active, so a Show called from inside it is stored
    /// as pending and appears after this popup closes.
    /// </summary>
    void OnButton1Clicked()
    {
        if (_onButton1Clicked != null)
        {
            _onButton1Clicked();
        }

        _Hide();
    }

    void OnButton2Clicked()
    {
        if (_onButton2Clicked != null)
        {
            _onButton2Clicked();
        }

        _Hide();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// A soft clean drops the callbacks and the timer; a hard clean also blanks all texts and the
    /// icon.
    /// </summary>
    void Clean(bool hard = false)
    {
        _onButton1Clicked = _onButton2Clicked = null;
        _autoHideSequence.Kill();
        _autoHideSequence = null;

        if (hard)
        {
            title = description = buttonString1 = buttonString2 = "";
            iconSprite = null;
        }
    }

    /// <summary>
    /// The button row is hidden as a whole when neither button has a label, so an empty row takes
    /// no space.
    /// </summary>
    void SetActiveElementsOnShow(bool header, bool description, bool button2, bool button1, bool icon)
    {
        isHeaderActive = header;
        isIconActive = icon;
        isDescriptionActive = description;
        isButton2Active = button2;
        isButton1Active = button1;
        areButtonsActive = button1 || button2;
    }
    #endregion

    #region Show Related
    /// <summary>
    /// An active GameObject counts as busy; Initialize leaves the popup inactive so the first
    /// request goes straight through.
    /// </summary>
    void HandleShowAction(PopupParameters p)
    {
        if (gameObject.activeSelf)
        {
            _popupParamsInQueue = p;
            return;
        }

        _ShowNow(p);
    }

    /// <summary>
    /// Callbacks are only replaced when given. Because OnCloseAnimation calls Clean before the next
    /// _ShowNow, a request with no method ends up with none rather than inheriting the last one.
    /// </summary>
    void _ShowNow(PopupParameters p)
    {
        title = p.headerTitle;
        description = p.description;
        buttonString1 = p.btn1Str ?? "";
        buttonString2 = p.btn2Str ?? "";

        if (p.btn1Method != null) _onButton1Clicked = p.btn1Method;

        if (p.btn2Method != null) _onButton2Clicked = p.btn2Method;

        // Adds the callback to the inherited onFinishClose event instead of replacing what is
        // already there.
        if (p.onFinishClose != null) onFinishClose += p.onFinishClose;

        iconSprite = p.iconSprite;

        // Each element's visibility follows its content, for example a null title hides the whole
        // header. The arguments are ordered button2 before button1 to match the parameter list.
        SetActiveElementsOnShow
        (
            !string.IsNullOrEmpty(title),
            !string.IsNullOrEmpty(description),
            !string.IsNullOrEmpty(buttonString2),
            !string.IsNullOrEmpty(buttonString1),
            iconSprite != null
        );

        // The two sizing modes exclude each other: fixed mode uses the LayoutElements, content
        // mode uses the LayoutGroups.
        _buttonLayoutElement1.enabled = _buttonLayoutElement2.enabled = p.fixedButtonSize;
        _buttonLayoutGroup1.enabled = _buttonLayoutGroup2.enabled = !p.fixedButtonSize;

        // In fixed mode the labels are stretched to fill the button and the requested widths are
        // applied; in content mode btn1Width and btn2Width are ignored.
        if (p.fixedButtonSize)
        {
            var textsAnchoMin = new Vector2(0.5f, 0.5f);
            UIHelper.ChangeAnchor(_buttonText1.rectTransform, UIAnchor.ALLSTRETCH, textsAnchoMin);
            _buttonText1.rectTransform.ResetOffset();

            UIHelper.ChangeAnchor(_buttonText2.rectTransform, UIAnchor.ALLSTRETCH, textsAnchoMin);
            _buttonText2.rectTransform.ResetOffset();

            btn1Width = p.btn1Width;
            btn2Width = p.btn2Width;
        }

        windowWidth = p.windowWidth;

        _titleText.fontSize = p.headerTitleFontSize;
        _descriptionText.fontSize = p.descriptionFontSize;
        _buttonText1.fontSize = p.btn1FontSize;
        _buttonText2.fontSize = p.btn2FontSize;

        titleColor = p.headerTitleColor;
        headerColor = p.headerColor;
        _closeButtonImage.color = p.closeColor;
        _titleText.color = p.headerTitleColor;
        _descriptionText.color = p.descriptionColor;
        _button1.targetGraphic.color = p.btn1Color;
        _button2.targetGraphic.color = p.btn2Color;

        // Shown through the queue rather than activated directly, so OnShowAnimation runs when
        // QueuedPopupViews shows this view.
        QueuedPopupViews.ShowTarget(this, true);

        // Example: autoHideDur 1 fires 1.15 s after the show starts, leaving room for the 0.15 s
        // scale-in. It closes only if this popup is still at the top of the queue, so the timer
        // does nothing when another view sits above it.
        if (p.autoHideDur > 0)
        {
            _autoHideSequence = DOTween.Sequence();

            _autoHideSequence.AppendInterval(ANIM_DUR + p.autoHideDur)
                             .AppendCallback(() =>
                             {
                                 if (QueuedPopupViews.Peak() == this)
                                 {
                                     QueuedPopupViews.CloseCurrent();
                                 }
                             });
        }
    }

    /// <summary>
    /// Activates the object and scales it from zero to full size; the return value tells the caller
    /// how long the animation takes.
    /// </summary>
    protected override float OnShowAnimation()
    {
        gameObject.SetActive(true);
        _rectTransform.localScale = Vector3.zero;
        _rectTransform.DOScale(Vector3.one, ANIM_DUR).SetEase(Ease.InOutQuad);

        return ANIM_DUR;
    }

    #endregion

    #region Close Related

    /// <summary>
    /// Clean(false) runs right away, but the pending request is only shown once the shrink
    /// finishes, reusing the same object, which stays active for it.
    /// </summary>
    protected override float OnCloseAnimation()
    {
        _rectTransform.DOScale(Vector3.zero, ANIM_DUR).SetEase(Ease.InOutQuad).
        OnComplete(
            () =>
            {
                if (_popupParamsInQueue != null)
                {
                    _ShowNow(_popupParamsInQueue);
                    _popupParamsInQueue = null;

                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        );

        Clean(false);
        return ANIM_DUR;
    }
    #endregion

    #region Static Show related
    /// <summary>
    /// Does nothing when no instance exists, so popups requested before Initialize are lost.
    /// </summary>
    public static void Show(PopupParameters p)
    {
        if (_instance != null) _instance.HandleShowAction(p);
    }

    public static void Show(string headerTitle, string description, string btnStr1, OnButtonClicked method1, string btnStr2, OnButtonClicked method2, float width = DEFAULT_WINDOW_WIDTH)
    {
        if (_instance != null) _instance._Show(headerTitle, description, btnStr1, method1, btnStr2, method2, width);
    }

    /// <summary>
    /// Each call starts from fresh defaults, so sizes and colours from an earlier popup don't carry
    /// over.
    /// </summary>
    void _Show(string headerTitle, string description, string btn1Str, OnButtonClicked method1, string btn2Str, OnButtonClicked method2, float width = DEFAULT_WINDOW_WIDTH)
    {
        var p = CreateParameters();

        p.headerTitle = headerTitle;
        p.description = description;

        p.btn1Str = btn1Str;
        p.btn2Str = btn2Str;

        p.btn1Method = method1;
        p.btn2Method = method2;

        p.windowWidth = width;

        HandleShowAction(p);
    }

    /// <summary>
    /// A single button goes in the second slot, which Start styles with BindSelectableColor rather
    /// than the warning style used for button 1.
    /// </summary>
    public static void Show(string headerTitle, string description, string btnStr2, OnButtonClicked method2 = null, float width = DEFAULT_WINDOW_WIDTH)
    {
        if (_instance != null) _instance._Show(headerTitle, description, btnStr2, method2, width);
    }

    void _Show(string headerTitle, string description, string btn2Str, OnButtonClicked method2, float width = DEFAULT_WINDOW_WIDTH)
    {
        var p = CreateParameters();

        p.headerTitle = headerTitle;
        p.description = description;

        p.btn2Str = btn2Str;

        p.btn2Method = method2;

        p.windowWidth = width;

        HandleShowAction(p);
    }

	public static void Show(Sprite sprite, string description, string btnStr2, OnButtonClicked method2, float width = DEFAULT_WINDOW_WIDTH)
	{
		if (_instance != null) _instance._Show(sprite, description, btnStr2, method2, width);
	}

	void _Show(Sprite sprite, string description, string btn2Str, OnButtonClicked method2, float width = DEFAULT_WINDOW_WIDTH)
	{
		var p = CreateParameters();

		p.iconSprite = sprite;
		p.description = description;

		p.btn2Str = btn2Str;

		p.btn2Method = method2;

		p.windowWidth = width;

		HandleShowAction(p);
	}

	/// <summary>
	/// No buttons are given, so this popup closes only through the close button or another close of
	/// the queue.
	/// </summary>
	public static void Show(Sprite iconSprite, string description, float width = DEFAULT_WINDOW_WIDTH)
	{
		if (_instance != null) _instance._Show(iconSprite, description, width);
	}

	void _Show(Sprite iconSprite, string description, float width = DEFAULT_WINDOW_WIDTH)
	{
		var p = CreateParameters();

		p.iconSprite = iconSprite;
		p.description = description;

		p.windowWidth = width;

		HandleShowAction(p);
	}


    /// <summary>
    /// Closes only when this view is on top of the queue, so a stray close click can't dismiss a
    /// different view.
    /// </summary>
    void _Hide()
    {
        if (QueuedPopupViews.Peak() == this)
        {
            QueuedPopupViews.CloseCurrent();
        }
    }
    #endregion

    #region StaticMethods
    /// <summary>
    /// Loads the prefab, parents it under QueuedPopupViews, stretches it to fill its parent, and
    /// leaves it inactive so HandleShowAction treats it as free.
    /// </summary>
    public static void Initialize()
    {
        if (_instance == null)
        {
            _instance = Instantiate(Resources.Load<GameObject>("UI_v2/PopupUtility")).GetComponent<PopupUtility>();
            QueuedPopupViews.SetChild(_instance.transform);
            _instance.transform.localScale = Vector3.one;
            var rt = _instance.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            _instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The first call creates a loading circle, replacing the serialized one, and the background,
    /// inserted at sibling index 0 so it draws behind the other queued views; the loader starts
    /// hidden. Later calls only reactivate the background. The method requires an existing
    /// instance.
    /// </summary>
    public static void ShowBackground()
    {
        if (_instance.initialBG == null)
        {
            _instance.loadingCircle = LoadingCircleHandler.Create(QueuedPopupViews.instance.transform);
            var go = _instance.initialBG = GameObject.Instantiate(Resources.Load<GameObject>("UI/InitialBackground"));
            var rect = go.transform as RectTransform;
            QueuedPopupViews.SetChild(go.transform, 0);
            rect.offsetMax = rect.offsetMin = Vector2.zero;
            go.transform.localScale = Vector3.one;
            _instance.loadingCircle.Hide();
        }
        else
        {
            _instance.initialBG.SetActive(true);
        }
    }

    public static void HideBackground()
    {
        if (_instance.initialBG != null)
        {
            _instance.initialBG.SetActive(false);
        }
    }

    /// <summary>
    /// The loader methods use the loading circle without a null check; it exists after the first
    /// ShowBackground call or when assigned in the prefab.
    /// </summary>
    public static void ShowLoader()
    {
        _instance.loadingCircle.ShowIndeterminate();
    }

    public static void ShowProgressLoader(float progress)
    {
        _instance.loadingCircle.SetProgressPercentage(progress);
    }

    public static void HideLoader()
    {
        _instance.loadingCircle.Hide();
    }

    public static PopupParameters CreateParameters()
    {
        return new PopupParameters();
    }
    #endregion
}

/// <summary>
/// Builds the unsaved-changes prompt. Button 1 carries the warning style and the
/// leave-without-saving action, and button 2 the save action.
/// </summary>
public static class PopupUtilityExtensions
{
    /// <summary>
    /// The first fixedButtonSize assignment is overwritten by the argument further down, so by
    /// default the buttons size to their text inside a 500-wide window.
    /// </summary>
    public static void ShowSceneHaveChanges(PopupUtility.OnButtonClicked OnLeaveWithoutSavingButtonClicked,
        PopupUtility.OnButtonClicked onSaveAndLeaveButtonClicked,
        string description,
        string button1, 
        string button2, bool fixedButtonSize = false)
    {
        var p = PopupUtility.CreateParameters();
        p.fixedButtonSize = false;
        p.headerTitle = "Hold on!";
        p.description = description;
        p.btn1Str = button1;
        p.btn1Method = OnLeaveWithoutSavingButtonClicked;
        p.btn2Str = button2;
        p.windowWidth = 500;

        p.btn2Method = onSaveAndLeaveButtonClicked;
        p.fixedButtonSize = fixedButtonSize;
        PopupUtility.Show(p);
    }

    /// <summary>
    /// Variant for leaving a property, using the default leave and save labels.
    /// </summary>
    public static void ShowSceneHaveChanges(PopupUtility.OnButtonClicked OnLeaveWithoutSavingButtonClicked,
        PopupUtility.OnButtonClicked onSaveAndLeaveButtonClicked)
    {
        ShowSceneHaveChanges(OnLeaveWithoutSavingButtonClicked, onSaveAndLeaveButtonClicked,
            "You are about to leave this property.\r\nChanges you made will not be saved.",
            "Leave without saving", "Save and Leave", false);
    }

    /// <summary>
    /// Variant for quitting the application, using exit labels.
    /// </summary>
    public static void ShowSceneHaveChangesBeforeQuiting(PopupUtility.OnButtonClicked OnLeaveWithoutSavingButtonClicked, 
        PopupUtility.OnButtonClicked onSaveAndLeaveButtonClicked)
    {
        ShowSceneHaveChanges(OnLeaveWithoutSavingButtonClicked, onSaveAndLeaveButtonClicked,
            "Are you sure you want to exit this application?\r\nChanges you made will not be saved.",
            "Exit without saving", "Save and Exit", false);
    }
}
