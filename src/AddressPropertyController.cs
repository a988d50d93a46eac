/*
 * Lets the user look up a postal address and attach it to the project. The popup reports find,
 * save, postcode and country events through AddressPopupModelView.IEvent; these are forwarded to a
 * LoqateUtility component created in Awake, whose replies return through LoqateUtility.IResponse.
 * A successful retrieve stores the result in property, which also sets hasAssignedAddress, and
 * closes the popup. The address is saved and loaded as raw XML through ApexFormat. Update keeps
 * the site menu's edit entry visible only while an address is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AddressPropertyController : MonoBehaviour, AddressPopupModelView.IEvent, LoqateUtility.IResponse {
    const string COUNTRY_PREFERENCE_KEY = "COUNTRY_PREFERENCE_KEY";

    private LoqateUtility loqate;
    private LoqateUtility.RetrieveResponse _property;
    private AddressPopupModelView _view;
    private bool _hasAssignedAddress = false;
    private GameObject editMenuButton;

    /// <summary>
    /// Every assignment recomputes _hasAssignedAddress, so setting null, as ResetProperty does,
    /// marks the address as unassigned.
    /// </summary>
    private LoqateUtility.RetrieveResponse property {
        get {
            return _property;
        }
        set {
            _property = value;
            _hasAssignedAddress = _property != null;
        }
    }

    private PopupView popup {
        get {
            return view.popup;
        }
    }

    /// <summary>
    /// On first use, when no popup exists in the scene, builds one: registers this controller as
    /// its listener, fills the country list with a preselected entry, parents it under the queued
    /// popup container and centers it.
    /// </summary>
    private AddressPopupModelView view {
        get {
            if (_view == null) {
                if ((_view = FindObjectOfType<AddressPopupModelView>()) == null) {
                    var popupPrefab = Resources.Load<GameObject>("UI/Popups/AddressPropertyPopup");
                    _view = Instantiate(popupPrefab).GetComponent<AddressPopupModelView>();
                    _view.SetListener(this);

                    List<string> countryList = CountryDatabase.GetNameList(true);

                    //Try find a default from preferences
                    int defaultIndex = countryList.Count-1;

                    //Try load a default value from local preferences
                    string defaultCountry = PlayerPrefs.GetString(COUNTRY_PREFERENCE_KEY, null);
                    // Without a saved preference, a lower-case default country name is searched
                    // for instead.
                    if (string.IsNullOrEmpty(defaultCountry)) {
                        defaultCountry = "united kingdom";
                    }
                    defaultCountry = defaultCountry.ToLower();

                    //Find matching in list
                    for (; defaultIndex >= 0; defaultIndex--) {
                        if (countryList[defaultIndex].ToLower().Contains(defaultCountry))
                            break;
                    }

                    //Set the found index as default, or the last item
                    _view.PopulateCountryList(countryList, defaultIndex);

                    QueuedPopupViews.SetChild(_view.transform);
                    _view.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
            }
            return _view;
        }
    }

    public bool hasAssignedAddress {
        get {
            return _hasAssignedAddress;
        }
    }

    private void Awake() {
        loqate = gameObject.AddComponent<LoqateUtility>();
        loqate.SetResponseListener(this);
    }

    /// <summary>
    /// The address property generates a dropdown menu including an edit option that only appears if an address has been assigned.
    /// </summary>
    public void SetMenuEditReference(GameObject go) {
        editMenuButton = go;
    }

    public void ShowEditAddress() {
        ShowPopup();
    }

    /// <summary>
    /// The wrapper unsubscribes itself before calling onFinished, so the callback runs once, on the
    /// first close of the popup after this call.
    /// </summary>
    public void ShowAddAddress(System.Action onFinished) {
        System.Action localOnFinished = onFinished;

        System.Action onFinishContainer = null;
        onFinishContainer = () => {
            popup.onFinishClose -= onFinishContainer;
            localOnFinished();
        };

        popup.onFinishClose += onFinishContainer;
        ShowPopup();
    }

    void ShowPopup() {
        // With an address assigned, the popup opens in edit mode with the stored raw address as
        // its button text; otherwise it opens in add mode with no button name.
        string title = hasAssignedAddress ? "Edit Address" : "Add Address";
        string buttonName = hasAssignedAddress ? property.rawAddress : null;
        view.ChangeViewState(title, buttonName);
        QueuedPopupViews.ShowTarget(popup);
    }

    public void ResetProperty() {
        property = null;
    }

    #region LoqateUtility.IResponse
    void LoqateUtility.IResponse.OnFindResponseSuccess(List<LoqateUtility.FindResponse> responses) {
        Debug.Log("Received Response success " + responses.Count);
        view.PopulateAddress(responses);
    }

    void LoqateUtility.IResponse.OnRetrieveResponseSuccess(LoqateUtility.RetrieveResponse response) {
        Debug.Log("Retrieve Responese succcess");
        // The property is set before the popup closes, so close handlers already see
        // hasAssignedAddress as true.
        property = response;
        QueuedPopupViews.CloseCurrent();
    }

    void LoqateUtility.IResponse.OnResponseError(LoqateUtility.ErrorResponse response) {
        Debug.LogWarning("Received LoqateError" + response.error + ": " + response.cause);
        NotificationController.ShowWithInfoIcon("Loqate Error: " + response.description, -1);
    }
    #endregion

    #region AddressPopupModelView.IEvent
    void AddressPopupModelView.IEvent.OnFindClicked(AddressPropertyParameter parameter) {
        CountryEntry countryCode = CountryDatabase.GetCountryFromName(parameter.countryName);
        loqate.Find(parameter.postCode, countryCode);
    }

    void AddressPopupModelView.IEvent.OnSaveClicked(LoqateUtility.FindResponse selectedResponse) {
        Debug.Log("CALL RETRIEVE" + selectedResponse.text);
        //CALL RETRIEVE
        loqate.CaptureInteractiveRetrievev100(selectedResponse);
    }

    void AddressPopupModelView.IEvent.OnPostCodeTextChanged(AddressPropertyParameter parameter) {
        // An emptied postcode clears the address list instead of sending a query.
        if (string.IsNullOrEmpty(parameter.postCode)) {
            view.ClearAddress();
            return;
        }
        CountryEntry countryCode = CountryDatabase.GetCountryFromName(parameter.countryName);
        loqate.FindRealTime(parameter.postCode, countryCode, this);
    }

    void AddressPopupModelView.IEvent.OnCountryChanged(AddressPropertyParameter parameter) {
        // Persisted so the next popup built by view preselects this country.
        PlayerPrefs.SetString(COUNTRY_PREFERENCE_KEY, parameter.countryName);
    }
    #endregion

    #region ApexDataObject Related Functions
    public void Write(ApexFormat io) {
        io.WriteToken(Token.AddressProperty);
        // An unassigned address is written as an empty string, so the token and one string are
        // always written.
        string rawXML = property == null ? "" : property.rawXML;
        io.WriteString(rawXML);
    }

    public void Read(ApexFormat io) {
        property = LoqateUtility.RetrieveResponse.ParseXML(io.ReadString("Raw XML"));
        if (property != null)
            Debug.Log("Read address: " + property.rawXML);
    }
    #endregion

    private void Update() {
        MenuHelper menu = Toolbar.siteMenu;

        if (!menu.dropDownMenuGO.activeInHierarchy)
            return;

        // Runs every frame while the site dropdown is open, fixing its width at 215 and setting
        // its height from the current item count.
        menu.dropDownMenuGO.GetComponent<RectTransform>().sizeDelta = new Vector2(215, 0);
        menu.SetMenuItemProperty(0);
        menu.SetDropdownHeight(menu.itemCount);

        if (editMenuButton == null)
            return;

        bool isMenuActive = hasAssignedAddress;

        // The edit entry is toggled only when its active state differs from hasAssignedAddress.
        if (editMenuButton.activeSelf != isMenuActive )
            editMenuButton.SetActive(hasAssignedAddress);
    }
}
