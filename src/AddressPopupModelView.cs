/*
 * Drives a postcode address lookup popup. Each edit to the postcode field or change of country is
 * packed into an AddressPropertyParameter and sent to the IEvent listener set through SetListener.
 * That listener is expected to answer through PopulateCountryList and PopulateAddress, which
 * rebuild the dropdown and add one toggle per "address" result. Turning a toggle on records it as
 * the selection, and Update keeps Save enabled only while a selection exists. Save hands the
 * matching response back to the listener, and Update also clamps the popup height to the main
 * canvas each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fluent parameter object: each setter returns the same instance, so GenerateParameter can chain
/// the postcode and country name in one expression.
/// </summary>
public sealed class AddressPropertyParameter
{
    public string postCode { get; private set; }

    public AddressPropertyParameter SetPostCode(string postCode)
    {
        this.postCode = postCode;
        return this;
    }

    public string countryName { get; private set; }

    public AddressPropertyParameter SetCountryName(string value)
    {
        countryName = value;
        return this;
    }

    public static AddressPropertyParameter Create() => new AddressPropertyParameter();
}

/// <summary>
/// For postcode address entry prompt views.
/// </summary>
public class AddressPopupModelView : MonoBehaviour
{
    private PopupView _popupView;

    /// <summary>
    /// Caches the PopupView on first use; because of ??, GetComponent is retried on each access
    /// until it returns a non-null component.
    /// </summary>
    public PopupView popup => _popupView = _popupView ?? GetComponent<PopupView>();

    [SerializeField]
    private Text postCodeLabel;

    [SerializeField]
    private APEXInputField postcodeInput;

    [SerializeField]
    private Text countryLabel;

    [SerializeField]
    private Dropdown countryDropdown;

    [SerializeField]
    private APEXButton save;

    /// <summary>
    /// Event handler, set via custom script or VM.
    /// </summary>
    private IEvent listener;

    [SerializeField]
    private GameObject togglePrefab;

    [SerializeField]
    private ToggleGroup addressGroup;

    [SerializeField]
    private RectTransform addressEntryParent;

    [SerializeField]
    private Text header;

    [SerializeField]
    private APEXButton close;

    [SerializeField]
    private TMPro.TextMeshProUGUI retrievedAddress;

    private string selectedCountry;

    /// <summary>
    /// The selected address toggle.
    /// </summary>
    private APEXToggle selectedAddressToggle;

    /// <summary>
    /// Maps each toggle built by PopulateAddress to the response it displays; OnSaveClicked looks
    /// up the current selection here, so it is cleared together with temporaryInstance.
    /// </summary>
    private Dictionary<APEXToggle, LoqateUtility.FindResponse> addressToggles = new Dictionary<APEXToggle, LoqateUtility.FindResponse>();

    /// <summary>
    /// Root objects of the created address entries, destroyed by ClearAddress.
    /// </summary>
    private List<GameObject> temporaryInstance = new List<GameObject>();

    /// <summary>
    /// The same list handed to the dropdown; GenerateParameter indexes it by countryDropdown.value,
    /// so PopulateCountryList must run before any postcode or country callback fires.
    /// </summary>
    private List<string> countryOptions;

    private VerticalSelection verticalSelection;

    private void Awake()
    {
        postcodeInput.inputField.text = "";
        save.onClick.AddListener(OnSaveClicked);

        //// Attach an event handler to the text box so that the country option updates
        //// immediately once the user finishes typing a valid postcode.
        postcodeInput.inputField.onValueChanged.AddListener(OnChangePostCodeText);

        close.onClick.AddListener(() => QueuedPopupViews.CloseCurrent());

        save.GetComponentInChildren<UnityEngine.UI.Text>().text = "Save";

        var block = save.colors;
        // Colour Save shows while disabled, which is its state until an address toggle is on.
        block.disabledColor = new Color32(188, 205, 223, 255);
        save.colors = block;

        SetAsNullAddress();

        this.verticalSelection = GetComponentInChildren<VerticalSelection>(true);
        VerticalSelection.SetFadeState(this.verticalSelection, false);
        this.verticalSelection.SetOption(1);

        this.rectAddressProperty = GetComponent<RectTransform>();
        // Both rects are read by ResizeAddressProperty on every Update, so they have to be
        // assigned here before the first frame.
        this.rectMainCanvas = CameraController.self.newCanvas.GetComponent<RectTransform>();

        ApplyThemes();
    }

    private void ApplyThemes()
    {
        retrievedAddress.fontSize = UITheme.text_h2.size;
        retrievedAddress.color = UITheme.text_color.color;

        ApplyTextTheme.ApplyH1(header);

        foreach (UnityEngine.UI.Text text in postcodeInput.GetComponentsInChildren<UnityEngine.UI.Text>())
        {
            ApplyTextTheme.ApplyB1(text);
            ApplyTextTheme.ApplyTextColor(text);
        }

        ApplyTextTheme.ApplyB1(postCodeLabel);
        ApplyTextTheme.ApplyTextColor(postCodeLabel);

        ApplyTextTheme.ApplyB1(countryLabel);
        ApplyTextTheme.ApplyTextColor(countryLabel);

        ApplyTextTheme.ApplyB1(save.GetComponentInChildren<UnityEngine.UI.Text>(true));
    }

    public void ChangeViewState(string title, string address)
    {
        header.text = title;
        // A null address is shown as an empty label.
        retrievedAddress.text = address == null ? "" : address;
    }

    public void PopulateCountryList(List<string> countryNames, int initialIndex = -1)
    {
        countryDropdown.ClearOptions();
        countryOptions = countryNames;
        // Listeners are removed before options are added and the initial index is set, so filling
        // the list does not report a country change back to the listener; OnCountryChanged is
        // re-attached at the end.
        countryDropdown.onValueChanged.RemoveAllListeners();
        countryDropdown.AddOptions(countryNames);

        // Any negative index, including the default -1, leaves the dropdown's current value as it
        // is.
        if (initialIndex > -1)
        {
            countryDropdown.value = initialIndex;
        }

        foreach (UnityEngine.UI.Text text in countryDropdown.GetComponentsInChildren<UnityEngine.UI.Text>())
        {
            ApplyTextTheme.ApplyB1(text);
            ApplyTextTheme.ApplyTextColor(text);
        }

        countryDropdown.onValueChanged.AddListener(OnCountryChanged);
    }

    /// <summary>
    /// Set the event listener.
    /// </summary>
    public void SetListener(IEvent eventListener)
    {
        listener = eventListener;
    }

    /// <summary>
    /// Populate addresses.
    /// </summary>
    /// <param name="addresses"></param>
    public void PopulateAddress(IEnumerable<LoqateUtility.FindResponse> addresses)
    {
        // Earlier entries are destroyed first, so repeated lookups replace the list instead of
        // stacking.
        ClearAddress();

        foreach (LoqateUtility.FindResponse findResponse in addresses)
        {
            // Case-insensitive type check; responses of any other type get no entry and cannot be
            // saved.
            if (findResponse.type.ToLower() != "address")
            {
                continue;
            }

            string label = findResponse.shownAddress;
            GameObject entry = CreateAddressEntry(label);
            entry.name = label;
            // Passing false keeps the entry's local layout values, so the parent's layout places
            // it.
            entry.transform.SetParent(addressEntryParent, false);

            APEXToggle toggle = entry.GetComponent<APEXToggle>();
            // Every change clears the selection and only a toggle turning on sets it again, so
            // when no toggle is on the selection is null and Update disables Save.
            toggle.onValueChanged.AddListener((bool state) =>
            {
                this.selectedAddressToggle = null;
                if (state)
                {
                    this.selectedAddressToggle = toggle;
                }
            });

            //// Note: This might make the Toggle Transition colors not work.
            toggle.group = this.addressGroup;

            addressToggles.Add(toggle, findResponse);
            temporaryInstance.Add(entry);
        }
    }

    private GameObject CreateAddressEntry(string address)
    {
        // Builds one themed toggle from togglePrefab; the caller is responsible for parenting it
        // and tracking it for cleanup.
        GameObject gameObject = Instantiate(togglePrefab);
        APEXToggle toggle = gameObject.GetComponent<APEXToggle>();
        Text textBox = gameObject.GetComponentInChildren<Text>();

        var colorBlock = toggle.colors;
        colorBlock.normalColor = UITheme.sub_nav_bg.color;
        colorBlock.highlightedColor = UITheme.sub_nav_bg_hover.color;
        colorBlock.disabledColor = UITheme.sub_nav_bg_disabled.color;
        colorBlock.pressedColor = UITheme.sub_nav_bg_focus.color;
        toggle.colors = colorBlock; // Need to reassign since it clones internally
        // The toggle's check graphic takes the pressed colour, so a selected entry shows the focus
        // colour.
        toggle.graphic.color = colorBlock.pressedColor;

        var colorBlockText = toggle.textColorBlk;
        colorBlockText.normalColor = UITheme.sub_nav_text.color;
        colorBlockText.highlightedColor = UITheme.sub_nav_text_hover.color;
        colorBlockText.disabledColor = UITheme.sub_nav_text_disabled.color;
        colorBlockText.pressedColor = UITheme.sub_nav_text_focus.color;
        toggle.textColorBlk = colorBlockText;

        // Navigation is switched off so keyboard or controller navigation does not move between
        // entries.
        toggle.SetNavigationMode(Navigation.Mode.None);

        textBox.text = address;
        ApplyTextTheme.ApplyB1(textBox);

        // Refreshes the visuals so the newly assigned colour blocks show immediately.
        toggle.ForceStateUpdate(APEXSelectState.Normal);

        return gameObject;
    }

    public void ClearAddress()
    {
        // Destroys the entries and empties both collections; selectedAddressToggle is left as it
        // was.
        foreach (var target in temporaryInstance)
        {
            Destroy(target);
        }

        temporaryInstance.Clear();
        addressToggles.Clear();
    }

    /// <summary>
    /// Callback for when a country option is changed on the dropdown menu.
    /// </summary>
    /// <param name="dropdownIndex"></param>
    private void OnCountryChanged(int dropdownIndex)
    {
        // Without a listener, the change is only logged and nothing is forwarded.
        if (listener == null)
        {
            Debug.LogWarning("Unable to pass changes to country due to missing listener");
            return;
        }

        listener.OnCountryChanged(GenerateParameter());
    }

    /// <summary>
    /// Invoked when the post code text changes by the user.
    /// </summary>
    /// <param name="text"></param>
    private void OnChangePostCodeText(string text)
    {
        if (listener == null)
        {
            Debug.LogWarning("Unable to pass changes to text due to missing listener");
            return;
        }

        listener.OnPostCodeTextChanged(GenerateParameter());
    }

    private AddressPropertyParameter GenerateParameter()
    {
        // Reads the current field text and the country at the dropdown index; for example, with
        // dropdown value 2 the name is countryOptions[2].
        return AddressPropertyParameter.Create()
                        .SetPostCode(postcodeInput.inputField.text)
                        .SetCountryName(countryOptions[countryDropdown.value]);
    }

    private void OnSaveClicked()
    {
        // Save is only interactable while selectedAddressToggle is non-null, which Update
        // enforces, and the dictionary indexer needs that toggle to still be a key.
        LoqateUtility.FindResponse response = addressToggles[this.selectedAddressToggle];
        listener.OnSaveClicked(response);
    }

    private void SetAsNullAddress()
    {
        selectedAddressToggle = null;
    }

    private void Update()
    {
        bool hasSelected = this.selectedAddressToggle != null;
        // Writes interactable only when it differs from the current state, so the button is not
        // reset on every frame.
        if (hasSelected != save.IsInteractable())
        {
            save.interactable = hasSelected;
        }

        ResizeAddressProperty();
    }

    private RectTransform rectAddressProperty;
    private RectTransform rectMainCanvas;
    private const float MAX_HEIGHT = 800;

    private void ResizeAddressProperty()
    {
        Vector2 addressPropSize = this.rectAddressProperty.sizeDelta;
        Vector2 mainCanvasSize = this.rectMainCanvas.sizeDelta;

        // A canvas shorter than 800 units or shorter than the popup sets the popup height to the
        // canvas height; otherwise the height becomes 800. For example, a 600-unit canvas gives
        // 600, while a 1080-unit canvas with a 700-unit popup gives 800. The width is never
        // changed.
        if (addressPropSize.y > mainCanvasSize.y || mainCanvasSize.y < MAX_HEIGHT)
        {
            addressPropSize.y = mainCanvasSize.y;
        }
        else
        {
            addressPropSize.y = MAX_HEIGHT;
        };

        this.rectAddressProperty.sizeDelta = addressPropSize;
    }

    /// <summary>
    /// Contract for the object that handles this view's events; the view itself calls
    /// OnSaveClicked, OnPostCodeTextChanged and OnCountryChanged.
    /// </summary>
    public interface IEvent
    {
        /// <summary>
        /// Invoked when the main find address is clicked.
        /// </summary>
        /// <param name="parameter"></param>
        void OnFindClicked(AddressPropertyParameter parameter);

        /// <summary>
        /// Invoked when the select address is clicked.
        /// </summary>
        /// <param name="selectedResponse"></param>
        void OnSaveClicked(LoqateUtility.FindResponse selectedResponse);

        /// <summary>
        /// Invoked when the post code text changes, the implementation needs to call PopulateCountryList to update the country dropdown with correct options.
        /// </summary>
        /// <param name="parameter">The values from the text box and the dropdown.</param>
        void OnPostCodeTextChanged(AddressPropertyParameter parameter);

        /// <summary>
        /// Updates for find and limits.
        /// </summary>
        /// <param name="parameter"></param>
        void OnCountryChanged(AddressPropertyParameter parameter);
    }
}
