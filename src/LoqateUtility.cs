/*
 * Looks up addresses from typed text against a remote address capture service that answers in XML,
 * and hands the results to a listener implementing IResponse. A Find call builds a query URL and
 * queues a tracked coroutine. Each reply is parsed, and every entry whose type is not "Address"
 * triggers a follow-up Find that uses its Id as the container, so one search fans out into several
 * requests. Replies are tagged with order numbers. When Update sees every tracked request
 * finished, it merges both result lists by order number and passes only "Address" entries to the
 * find callback. Retrieve fetches one full address through an untracked coroutine, and
 * SetResponseListener wires the callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A Unity component whose Update loop drives the completion check for find requests, so find
/// callbacks fire only while it is enabled on an active object.
/// </summary>
public class LoqateUtility : MonoBehaviour
{
  public enum RequestType
  {
    Find,
    Retrieve
  }

  #region Constants

  public const string KEY = "YOUR-LOQATE-API-KEY";
  /// <summary>
  /// Proxy endpoints, used only by a WebGL build running inside the portal; unlike the base
  /// endpoints below, they get no Key parameter.
  /// </summary>
  public const string FIND_SCRIBE_URL = "https://address-proxy.example/testsketcherAPI/v1/AppCenter/LocateAPI_Find?";
  public const string RETRIEVE_SCRIBE_URL = "https://address-proxy.example/testsketcherAPI/v1/AppCenter/LocateAPI_Retrieve?";
  /// <summary>
  /// Base endpoints end in "?", so the first appended parameter yields "?&amp;Key=...", an empty
  /// leading pair before the real parameters.
  /// </summary>
  public const string FIND_BASE_URL = "https://api.addressy.com/Capture/Interactive/Find/v1.10/dataset.ws?";
  public const string RETRIEVE_BASE_URL = "https://api.addressy.com/Capture/Interactive/Retrieve/v1.00/dataset.ws?";
  /// <summary>
  /// Sent as the Limit parameter of every Find request, both the initial search and each container
  /// follow-up.
  /// </summary>
  public const int LIMIT = 50;

  #endregion

  #region Delegates
  public delegate void OnFindResponseSuccess(List<FindResponse> responseList);
  public delegate void OnResponseError(ErrorResponse errorResponse);
  public delegate void OnRetrieveResponseSuccess(RetrieveResponse retrieveResponse);

  #endregion

  #region  Public Methods
  /// <summary>
  /// Entries from top-level searches, each tagged with its own sequence number counting up from the
  /// issuing request's order number.
  /// </summary>
  private List<Responselist> _responseList;
  /// <summary>
  /// Entries from container follow-ups; all entries from one reply share that request's order
  /// number, so they sort together after any top-level entry with the same number.
  /// </summary>
  private List<Responselist> _containerResponseList;
  /// <summary>
  /// Pairs a find result with an order number so FinishReadingResponse can rebuild the display
  /// order whichever reply arrived first.
  /// </summary>
  public class Responselist
  {
    public int orderNumber { get; private set; }
    public FindResponse response { get; private set; }

    public Responselist(int _orderNumber, FindResponse _response)
    {
      orderNumber = _orderNumber;
      response = _response;
    }
  }

  /// <summary>
  /// Sets up the three lists that every other method reads without null checks.
  /// </summary>
  private LoqateUtility()
  {
    _responseList = new List<Responselist>();
    _containerResponseList = new List<Responselist>();
    _requests = new List<Task>();
  }

  /// <summary>
  /// Resets counters and both result lists, then installs the listener's three methods as
  /// callbacks. The error setter also stops and drops all tracked find requests, both inside
  /// RemoveAllDelegates and again at the end.
  /// </summary>
  public void SetResponseListener(IResponse response)
  {
    orderCtr = 0;
    _responseList.Clear();
    _containerResponseList.Clear();
    RemoveAllDelegates();
    // Set the success callback delegator method.
    SetOnFindResponseSuccessDelegate(new OnFindResponseSuccess(response.OnFindResponseSuccess));

    // Set the retrieve response success delegator method.
    SetOnRetrieveResponseSuccessDelegate(new OnRetrieveResponseSuccess(response.OnRetrieveResponseSuccess));

    // Set the error callback delegator method.
    SetOnResponseError(new OnResponseError(response.OnResponseError));
  }

  /// <summary>
  /// Starts a fresh search: both result lists and the order counter are reset so the reply's
  /// entries are numbered from zero. Tracked requests are not stopped here; FindRealTime does that
  /// first.
  /// </summary>
  public void Find(string text, CountryEntry countryEntry)
  {
    _responseList.Clear();
    _containerResponseList.Clear();
    orderCtr = 0;

    // With no country entry the Countries parameter is sent empty.
    string countries = countryEntry != null ? countryEntry.alpha3 : "";

    // Text is lowercased before sending, and the callee stores that lowercased text in
    // _prevFindText, which is what FindRealTime compares against.
    CaptureInteractiveFindv110(text.ToLower(), false, "", "", countries: countries, LIMIT, "");
  }

  /// <summary>
  /// Text of the most recent Find request; container follow-ups pass empty text and so overwrite it
  /// with "".
  /// </summary>
  private string _prevFindText = string.Empty;

  /// <summary>
  /// Ignores repeated text; otherwise stops the earlier search's tracked requests before starting a
  /// new one.
  /// </summary>
  public void FindRealTime(string text, CountryEntry countryEntry, IResponse response)
  {
    // The stored text is already lowercased, so "Main St" after "main st" counts as a repeat and
    // is skipped.
    if (_prevFindText.Equals(text.ToLower()))
    {
      return;
    }

    // Stops the old search's tracked requests before Find resets the lists their replies would
    // write into.
    Task.StopAllTasks(_requests);
    orderCtr = 0;
    _requests.Clear();
    Find(text, countryEntry);
  }

  #endregion Public Methods

  #region CaptureInteractiveFindv1.10
  /// <summary>
  /// Listener contract; SetResponseListener wraps each method in the matching delegate.
  /// </summary>
  public interface IResponse
  {
    void OnFindResponseSuccess(List<FindResponse> response);
    void OnRetrieveResponseSuccess(RetrieveResponse response);
    void OnResponseError(ErrorResponse response);
  }

  /// <summary>
  /// Builds one Find query and queues it as a tracked task. The request's order number is the
  /// current orderCtr, which then advances, so the Nth request since the last reset gets order N-1.
  /// A non-empty container marks the reply as a container expansion when it is parsed.
  /// </summary>
  public void CaptureInteractiveFindv110(
    string text,
    bool ismiddleware,
    string container,
    string origin,
    string countries,
    int limit,
    string language,
    bool invokeOnFindResponseSuccess = false)
  {
    // Recorded before the request goes out, follow-ups included.
    _prevFindText = text;
    string url = string.Empty;
    // Portal WebGL builds route through the proxy; all other builds call the service directly with
    // the key.
    if (Application.platform == RuntimePlatform.WebGLPlayer && MainSystem.shared.portalHandler != null && MainSystem.shared.portalHandler.IsPortal)
    {
      url = FIND_SCRIBE_URL;
    }
    else
    {
      url = FIND_BASE_URL;
      url += "&Key=" + WWW.EscapeURL(KEY);
    }

    url += "&Text=" + WWW.EscapeURL(text);
    // Booleans and the limit use the invariant culture, so they go out as "True"/"False" and "50"
    // whatever the device locale.
    url += "&IsMiddleware=" + WWW.EscapeURL(ismiddleware.ToString(System.Globalization.CultureInfo.InvariantCulture));
    url += "&Container=" + WWW.EscapeURL(container);
    url += "&Origin=" + WWW.EscapeURL(origin);
    url += "&Countries=" + WWW.EscapeURL(countries);
    url += "&Limit=" + WWW.EscapeURL(limit.ToString(System.Globalization.CultureInfo.InvariantCulture));
    url += "&Language=" + WWW.EscapeURL(language);

    // The coroutine is wrapped in a Task and stored in _requests so Update can tell when the whole
    // fan-out is done.
    _requests.Add(new Task(ExecuteRequest(url, RequestType.Find, orderNumber: orderCtr, !string.IsNullOrEmpty(container)), true));
    orderCtr++;
  }

  /// <summary>
  /// Tracked find tasks; Update delivers results once all are finished, and StopAllTasks runs on it
  /// before each new search.
  /// </summary>
  private List<Task> _requests;
  /// <summary>
  /// Next order number to hand out; reset to zero whenever a search starts, is cancelled or has its
  /// results delivered.
  /// </summary>
  private int orderCtr = 0;

  /// <summary>
  /// Fetches full details for one find result, keyed by its id; each FieldNFormat value is escaped
  /// and sent even when empty.
  /// </summary>
  public void CaptureInteractiveRetrievev100(
    FindResponse findResponse,
    string field1format = "",
    string field2format = "",
    string field3format = "",
    string field4format = "",
    string field5format = "",
    string field6format = "",
    string field7format = "",
    string field8format = "",
    string field9format = "",
    string field10format = "",
    string field11format = "",
    string field12format = "",
    string field13format = "",
    string field14format = "",
    string field15format = "",
    string field16format = "",
    string field17format = "",
    string field18format = "",
    string field19format = "",
    string field20format = "")
  {
    string url = string.Empty;
    if (Application.platform == RuntimePlatform.WebGLPlayer && MainSystem.shared.portalHandler != null && MainSystem.shared.portalHandler.IsPortal)
    {
      url = RETRIEVE_SCRIBE_URL;
    }
    else
    {
      url = RETRIEVE_BASE_URL;
      url += "&Key=" + WWW.EscapeURL(KEY);
    }

    url += "&Id=" + WWW.EscapeURL(findResponse.id);

    url += "&Field1Format=" + WWW.EscapeURL(field1format);
    url += "&Field2Format=" + WWW.EscapeURL(field2format);
    url += "&Field3Format=" + WWW.EscapeURL(field3format);
    url += "&Field4Format=" + WWW.EscapeURL(field4format);
    url += "&Field5Format=" + WWW.EscapeURL(field5format);
    url += "&Field6Format=" + WWW.EscapeURL(field6format);
    url += "&Field7Format=" + WWW.EscapeURL(field7format);
    url += "&Field8Format=" + WWW.EscapeURL(field8format);
    url += "&Field9Format=" + WWW.EscapeURL(field9format);
    url += "&Field10Format=" + WWW.EscapeURL(field10format);
    url += "&Field11Format=" + WWW.EscapeURL(field11format);
    url += "&Field12Format=" + WWW.EscapeURL(field12format);
    url += "&Field13Format=" + WWW.EscapeURL(field13format);
    url += "&Field14Format=" + WWW.EscapeURL(field14format);
    url += "&Field15Format=" + WWW.EscapeURL(field15format);
    url += "&Field16Format=" + WWW.EscapeURL(field16format);
    url += "&Field17Format=" + WWW.EscapeURL(field17format);
    url += "&Field18Format=" + WWW.EscapeURL(field18format);
    url += "&Field19Format=" + WWW.EscapeURL(field19format);
    url += "&Field20Format=" + WWW.EscapeURL(field20format);

    // Started directly rather than added to _requests, so a retrieve neither delays nor triggers
    // find delivery in Update and is not stopped by StopAllTasks.
    StartCoroutine(ExecuteRequest(url, RequestType.Retrieve, orderNumber: 0, hasContainer: false));
  }
 
    /// <summary>
    /// Coroutine shared by both request kinds: sends a GET and routes the body by requestType. The
    /// using block disposes the web request however the coroutine ends.
    /// </summary>
    private IEnumerator ExecuteRequest(string url, RequestType requestType, int orderNumber = 0, bool hasContainer = false)
  {
    using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
    {
      // Disable chunked transfer encoding.
      webRequest.chunkedTransfer = false;
      // Timeout is in seconds; a timed-out request takes the error path below.
      webRequest.timeout = 10;  // Request will timeout if 10 seconds timer elapses.


      // Send the request and wait for a response.
      yield return webRequest.SendWebRequest();

      if (webRequest.isNetworkError || webRequest.isHttpError)
      {
        Utils.LogError("WWW download error: " + webRequest.error);
        // The escaped key is masked in the logged URL; proxy URLs carry no key.
        Utils.LogError("  URL: " + url.Replace(WWW.EscapeURL(KEY), "***"));

        ErrorResponse errorResponse = new ErrorResponse { error = webRequest.error };
        if (_onResponseError != null)
        {
          _onResponseError(errorResponse);
        }

        // Throwing ends the coroutine after the error callback has run, so no parsing is
        // attempted.
        throw new Exception("WWW download error: " + webRequest.error);
      }

      // Parse the returned response if enabled.
      try
      {
        // Any exception while parsing either kind of reply, such as a missing element, is reported
        // below as a generic parsing error instead of escaping the coroutine.
        if (requestType == RequestType.Find)
        {
          ReadResponse(webRequest.downloadHandler.text, hasContainer, orderNumber);
        }
        else if (requestType == RequestType.Retrieve)
        {
          FinishReadingRetrieveResponse(webRequest.downloadHandler.text);
        }
      }
      catch (Exception)
      {
        ErrorResponse errorResponse = new ErrorResponse();
        // Error and description get the same text, since there is no service error to copy.
        errorResponse.error = errorResponse.description = "Parsing Error Request";

        _onResponseError(errorResponse);
      }
    }
  }

  /// <summary>
  /// Handles one Find reply. A service error goes to the error callback and nothing is stored. A
  /// container reply is appended as-is; a top-level reply is numbered and then expanded.
  /// </summary>
  private void ReadResponse(string xmlResponse, bool hasContainer, int orderNumber)
  {
    if (xmlResponse != null)
    {
      XDocument doc = XDocument.Parse(xmlResponse);
      ErrorResponse errorResponse = ErrorResponse.ParseXML(doc);
      if (ErrorResponse.ParseXML(doc) != null)
      {
        if (_onResponseError != null)
        {
          _onResponseError(errorResponse);
        }
        return;
      }

      if (hasContainer)
      {
        foreach (var item in FindResponse.ParseXML(doc))
        {
          // Every entry gets the request's order number; the Where calls in FinishReadingResponse
          // keep list order, so they stay in reply order within that group.
          _containerResponseList.Add(new Responselist(orderNumber, item));
        }
      }
      else
      {
        var _retList = FindResponse.ParseXML(doc);

        // Numbering starts at the request's order number: for the first search, order 0, three
        // entries get 0, 1 and 2.
        int i = orderNumber;
        foreach (var item in _retList)
        {
          _responseList.Add(new Responselist(i, item));
          i++;
        }

        // Walks the whole top-level list and issues one container Find per entry whose type is not
        // "Address". This runs inside the reply's coroutine, so the follow-up tasks are already in
        // _requests when that coroutine ends.
        for (int j = 0; j < _responseList.Count; j++)
        {
          if (_responseList[j].response.type != "Address")
          {
            // After the first request orderCtr is 1, so if entries 0 and 2 are containers their
            // follow-ups get orders 1 and 2, and their results sort after top-level entries 1 and
            // 2 respectively.
            CaptureInteractiveFindv110("", false, _responseList[j].response.id, "", "", LIMIT, "", j == _responseList.Count - 1);
          }
        }
      }
    }
  }

  /// <summary>
  /// Acts only while a find callback is set. Merges both lists by order number, drops every entry
  /// whose type is not "Address", passes the rest on, then clears the tracked requests and the
  /// counter; the result lists themselves are left as they are.
  /// </summary>
  private void FinishReadingResponse()
  {
    if (_onFindResponseSuccess != null)
    {
      List<Responselist> tmpResponseList = new List<Responselist>();
      // The bound covers both the highest order issued and the highest top-level entry number;
      // with orderCtr 3 and entries numbered 0 to 4 it is 5.
      int orderLimit = _responseList.Count > 0 ? Math.Max(orderCtr, _responseList.Max(x => x.orderNumber) + 1) : orderCtr;
      for (int i = 0; i < orderLimit; i++)
      {
        // For each order number, top-level entries come before container entries with that number.
        tmpResponseList.AddRange(_responseList.Where(x => x.orderNumber == i));
        tmpResponseList.AddRange(_containerResponseList.Where(x => x.orderNumber == i));
      }
      List<FindResponse> retList = new List<FindResponse>();
      foreach (var item in tmpResponseList)
      {
        retList.Add(item.response);
      }
      _onFindResponseSuccess(retList.Where(x => x.type == "Address").ToList());
      _requests.Clear();
      orderCtr = 0;
    }
  }

  /// <summary>
  /// Polled every frame; delivery happens on a frame where Task.IsFinishedAllTasks reports the
  /// tracked requests finished.
  /// </summary>
  private void Update()
  {
    if (Task.IsFinishedAllTasks(_requests))
    {
      FinishReadingResponse();
    }
  }

  #endregion CaptureInteractiveFindv1.10

  #region CaptureInteractiveRetrievev1.00
  /// <summary>
  /// Handles a Retrieve reply: a service error goes to the error callback, otherwise the single
  /// parsed address goes to the retrieve callback.
  /// </summary>
  private void FinishReadingRetrieveResponse(string xmlResponse)
  {
    if (xmlResponse != null)
    {
      RetrieveResponse retrieveResponse = null;
      XDocument doc = XDocument.Parse(xmlResponse);
      ErrorResponse errorResponse = ErrorResponse.ParseXML(doc);
      if (ErrorResponse.ParseXML(doc) != null)
      {
        if (_onResponseError != null)
        {
          _onResponseError(errorResponse);
        }
        return;
      }

      // Throws unless the reply holds exactly one Data element; ExecuteRequest reports that as a
      // parsing error.
      retrieveResponse = RetrieveResponse.ParseXML(doc);

      if (_onRetrieveResponseSuccess != null)
      {
        _onRetrieveResponseSuccess(retrieveResponse);
      }
    }
  }

  #endregion CaptureInteractiveRetrievev1.00

  #region Delegate Method Setter and Remover

  /// <summary>
  /// Callbacks installed by the setters below; a null find or retrieve callback means that result
  /// is not reported.
  /// </summary>
  private OnFindResponseSuccess _onFindResponseSuccess;
  private OnRetrieveResponseSuccess _onRetrieveResponseSuccess;
  private OnResponseError _onResponseError;
  /// <summary>
  /// Changing the error callback also stops and forgets all tracked find requests and resets
  /// numbering, which cancels any search in progress.
  /// </summary>
  public void SetOnResponseError(OnResponseError onResponseError)
  {
    _onResponseError = onResponseError;
    Task.StopAllTasks(_requests);
    _requests.Clear();
    orderCtr = 0;
  }

  public void SetOnFindResponseSuccessDelegate(OnFindResponseSuccess onFindResponseSuccess)
  {
    _onFindResponseSuccess = onFindResponseSuccess;
  }

  public void SetOnRetrieveResponseSuccessDelegate(OnRetrieveResponseSuccess onRetrieveResponseSuccess)
  {
    _onRetrieveResponseSuccess = onRetrieveResponseSuccess;
  }

  /// <summary>
  /// Also cancels pending find requests, through SetOnResponseError.
  /// </summary>
  public void RemoveAllDelegates()
  {
    SetOnResponseError(null);
    SetOnFindResponseSuccessDelegate(null);
    SetOnRetrieveResponseSuccessDelegate(null);
  }

  #endregion Delegate Method Setter and Remover

  #region Response Classes
  /// <summary>
  /// Subclass containing all the errors that may be returned
  /// in the response from the Capture Interactive Web Service.
  /// </summary>
  public class ErrorResponse
  {
    public string rawXml;

    // These fields are the error attributes.
    // They are quite descriptive.

    public string error;
    public string description;
    public string cause;
    public string resolution;

    /// <summary>
    /// Returns null for null or empty input; otherwise parses the text and defers to the XDocument
    /// overload.
    /// </summary>
    public static ErrorResponse ParseXML(string rawXML)
    {
      if (string.IsNullOrEmpty(rawXML))
      {
        return null;
      }

      return ParseXML(XDocument.Parse(rawXML));
    }

    /// <summary>
    /// Returns the first Data element that has an Error child, or null when none does, which
    /// callers treat as success. Such an element must also carry Description, Cause and Resolution,
    /// or reading Value throws.
    /// </summary>
    public static ErrorResponse ParseXML(XDocument xDoc)
    {
      // Loop through the "Data" elements.
      // If one has an "Error" element, it's an error response.
      ErrorResponse errorResponse = null;
      foreach (XElement element in xDoc.Descendants("Data"))
      {
        if (element.Element("Error") != null)
        {
          errorResponse = new ErrorResponse
          {
            rawXml = xDoc.ToString(),
            error = element.Element("Error").Value,
            description = element.Element("Description").Value,
            cause = element.Element("Cause").Value,
            resolution = element.Element("Resolution").Value
          };

          // Found Error response, so we break.
          break;
        }
      }
      return errorResponse;

    }
  }

  /// <summary>
  /// Subclass containing the the details of the execution of
  /// an Interactive Find request within the Capture Interactive Web Service.
  /// </summary>
  public class FindResponse
  {
    /// <summary>
    /// Holds the whole reply document, so every entry from one reply has the same text here.
    /// </summary>
    public string rawXml;

    // These fields are the find response attributes returned
    // from loqate for the Find Request.
    public string id;         // This field corresponds to the PlacesId.
    public string type;       // Type of attribute for list in (Field, Address)
    public string text;       // Address
    public string highlight;  // The match positions for the text, encoded.
    public string description;// Street Name
    /// <summary>
    /// Text and description joined by one space, for display.
    /// </summary>
    public string shownAddress
    {
      get
      {
        return text + " " + description;
      }
    }
    public static List<FindResponse> ParseXML(string rawXML)
    {
      if (string.IsNullOrEmpty(rawXML))
      {
        return null;
      }

      return ParseXML(XDocument.Parse(rawXML));
    }

    /// <summary>
    /// Each Data element becomes one entry in document order, and a reply with none gives an empty
    /// list. Each needs Id, Type, Text, Highlight and Description children, or reading Value
    /// throws.
    /// </summary>
    public static List<FindResponse> ParseXML(XDocument xDoc)
    {
      List<FindResponse> findResponses = new List<FindResponse>();
      foreach (XElement element in xDoc.Descendants("Data"))
      {
        FindResponse findResponse = new FindResponse
        {
          rawXml = xDoc.ToString(),
          id = element.Element("Id").Value,
          type = element.Element("Type").Value,
          text = element.Element("Text").Value,
          highlight = element.Element("Highlight").Value,
          description = element.Element("Description").Value
        };
        findResponses.Add(findResponse);
      }
      return findResponses;
    }
  }

  /// <summary>
  /// Subclass containing the the details of the execution of
  /// an Interactive Retrieve request within the Capture Interactive Web Service.
  /// </summary>
  public class RetrieveResponse
  {
    public string rawXML;
    public string id;
    public string domesticId;
    public string language;
    public string languageAlternatives;
    public string department;
    public string company;
    public string subBuilding;
    public string buildingNumber;
    public string buildingName;
    public string secondaryStreet;
    public string street;
    public string block;
    public string neighbourhood;
    public string district;
    public string city;
    public string line1;
    public string line2;
    public string line3;
    public string line4;
    public string line5;
    public string adminAreaName;
    public string adminAreaCode;
    public string province;
    public string provinceName;
    public string provinceCode;
    public string postalCode;
    public string countryName;
    public string countryIso2;
    public string countryIso3;
    public int countryIsoNumber;
    public string sortingNumber1;
    public string sortingNumber2;
    public string barcode;
    public string poBoxNumber;
    public string label;
    public string Type;
    public string dataLevel;
    public string field1;
    public string field2;
    public string field3;
    public string field4;
    public string field5;
    public string field6;
    public string field7;
    public string field8;
    public string field9;
    public string field10;
    public string field11;
    public string field12;
    public string field13;
    public string field14;
    public string field15;
    public string field16;
    public string field17;
    public string field18;
    public string field19;
    public string field20;

    /// <summary>
    /// Non-empty parts from building number through country name, joined by Concat.
    /// </summary>
    public string rawAddress
    {
      get
      {
        return (Concat(buildingNumber, buildingName, secondaryStreet, street, block, neighbourhood, district, city, postalCode, countryName));
      }
    }
    /// <summary>
    /// Appends each non-empty part followed by ", " unless it is the last argument: "10", "", "High
    /// St", "UK" gives "10, High St, UK", while an empty last argument leaves the separator, as in
    /// "10, High St, ".
    /// </summary>
    private static string Concat(params string[] addressList)
    {
      string result = "";
      int length = addressList.Length;
      for (int i = 0; i < length; i++)
      {
        string address = addressList[i];

        if (!string.IsNullOrEmpty(address))
        {
          result += address;

          if (i < length - 1)
            result += ", ";
        }
      }

      return result;
    }

    public static RetrieveResponse ParseXML(string rawXML)
    {
      if (string.IsNullOrEmpty(rawXML))
      {
        return null;
      }
      return ParseXML(XDocument.Parse(rawXML));
    }

    public static RetrieveResponse ParseXML(XDocument xDoc)
    {
      XElement data = xDoc.Descendants("Data").Single<XElement>();
      // CountryIsoNumber must parse as an integer; an empty value makes Convert.ToInt32 throw
      // FormatException.
      RetrieveResponse address = new RetrieveResponse
      {
        rawXML = xDoc.ToString(),
        id = data.Element("Id").Value,
        domesticId = data.Element("DomesticId").Value,
        language = data.Element("Language").Value,
        languageAlternatives = data.Element("LanguageAlternatives").Value,
        department = data.Element("Department").Value,
        company = data.Element("Company").Value,
        subBuilding = data.Element("SubBuilding").Value,
        buildingNumber = data.Element("BuildingNumber").Value,
        buildingName = data.Element("BuildingName").Value,
        secondaryStreet = data.Element("SecondaryStreet").Value,
        street = data.Element("Street").Value,
        block = data.Element("Block").Value,
        neighbourhood = data.Element("Neighbourhood").Value,
        district = data.Element("District").Value,
        city = data.Element("City").Value,
        line1 = data.Element("Line1").Value,
        line2 = data.Element("Line2").Value,
        line3 = data.Element("Line3").Value,
        line4 = data.Element("Line4").Value,
        line5 = data.Element("Line5").Value,
        adminAreaName = data.Element("AdminAreaName").Value,
        adminAreaCode = data.Element("AdminAreaCode").Value,
        province = data.Element("Province").Value,
        provinceName = data.Element("ProvinceName").Value,
        provinceCode = data.Element("ProvinceCode").Value,
        postalCode = data.Element("PostalCode").Value,
        countryName = data.Element("CountryName").Value,
        countryIso2 = data.Element("CountryIso2").Value,
        countryIso3 = data.Element("CountryIso3").Value,
        countryIsoNumber = Convert.ToInt32(data.Element("CountryIsoNumber").Value),
        sortingNumber1 = data.Element("SortingNumber1").Value,
        sortingNumber2 = data.Element("SortingNumber2").Value,
        barcode = data.Element("Barcode").Value,
        poBoxNumber = data.Element("POBoxNumber").Value,
        label = data.Element("Label").Value,
        Type = data.Element("Type").Value,
        dataLevel = data.Element("DataLevel").Value,
        field1 = data.Element("Field1").Value,
        field2 = data.Element("Field2").Value,
        field3 = data.Element("Field3").Value,
        field4 = data.Element("Field4").Value,
        field5 = data.Element("Field5").Value,
        field6 = data.Element("Field6").Value,
        field7 = data.Element("Field7").Value,
        field8 = data.Element("Field8").Value,
        field9 = data.Element("Field9").Value,
        field10 = data.Element("Field10").Value,
        field11 = data.Element("Field11").Value,
        field12 = data.Element("Field12").Value,
        field13 = data.Element("Field13").Value,
        field14 = data.Element("Field14").Value,
        field15 = data.Element("Field15").Value,
        field16 = data.Element("Field16").Value,
        field17 = data.Element("Field17").Value,
        field18 = data.Element("Field18").Value,
        field19 = data.Element("Field19").Value,
        field20 = data.Element("Field20").Value
      };
      return address;
    }
  }
  #endregion Response Classes
}
