/*
 * Connects the WebGL build to the page that hosts it. Outgoing requests go through
 * Application.ExternalCall, which calls page-side JavaScript functions by name, and the page's
 * answers come back through the public Received* methods. A singleton is created lazily and
 * persists across scene loads. Receiving the portal user sets the release type, the static user ID
 * and the shared-URL flag. Every URL builder then forms its address as the base URL for that
 * release type, plus the user ID, plus a subpath. The static path helpers read _instance directly,
 * so the handler must already exist and the user should have been received before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class PortalHandler : MonoBehaviour
{
	/// <summary>
	/// Set only by ReceivedPortalUser and null until then; string concatenation treats null as
	/// empty, so URLs built earlier end at the base URL.
	/// </summary>
	public static string
		PORTAL_USERID;
	/// <summary>
	/// Folder segment placed after the user ID in backup delete URLs.
	/// </summary>
	public static string
         PORTAL_BACKUP_FOLDER = "all";
    public static string
		PORTAL_REVISIONS_FOLDER = "Revisions";

	public bool IsPortal { get; private set; }

	public bool HasReceivedPortalUser { get; private set; }

	public string ShareablePath { get; private set; }

	public bool IsOpenShareablePath { get; private set; }

	public string SettingsData { get; private set; }

	/// <summary>
	/// Static, so once any instance has run Init, instances created later skip it; the defaults and
	/// DontDestroyOnLoad are applied only once.
	/// </summary>
	private static bool isInitialize = false;
	private static PortalHandler _instance = null;
	/// <summary>
	/// Creates a new GameObject with this component when none is registered; Init is guarded by
	/// isInitialize so it does not run twice if Awake already ran it.
	/// </summary>
	public static PortalHandler instance
	{
        get
        {
            if (_instance == null)
            {
                GameObject portalHandler = new GameObject("PortalHandler");
                _instance = portalHandler.AddComponent<PortalHandler>();
                if (!isInitialize)
                {
                    _instance.Init();
                }
            }

			return _instance;
		}
	}

	private bool enableFileMenu = true;

	public enum WebGLReleasedType {
		TEST = 0,
        UAT = 1,
        PROD = 2
	}

	public WebGLReleasedType releaseType { get; private set; }

	public bool IsDownloadError { get; private set; }

	private bool isFromSharedURL;
	public bool IsSharedURL
    {
        get
        {
			return isFromSharedURL;
        }
	}

	public bool EnableFileMenu {
		get {
			return enableFileMenu;
		}
	}

	private string[] _sceneList;
	private string[] _autoSaveSceneList;

	public string[] sceneNameList
	{
		get
		{
			return _sceneList;
		}
	}

	public void SetSceneName(string[] sceneList)
	{
		_sceneList = sceneList;
	}

	public string[] autoSaveSceneNameList
	{
		get
		{
			return _autoSaveSceneList;
		}
	}

	public void SetAutoSaveSceneName(string[] autoSaveSceneList)
	{
		_autoSaveSceneList = autoSaveSceneList;
	}

	/// <summary>
	/// Each base URL ends in "/" so a user ID can be appended directly; any value outside the three
	/// members returns the initial default.
	/// </summary>
	public string GetPortalWebsiteURL(WebGLReleasedType type)
	{
		string url = "https://portal.example/API/Users/";
		switch (type)
		{
			case WebGLReleasedType.TEST:
                url = "https://portal-test.example/TestSketcherAPI/Users/";
				break;
            case WebGLReleasedType.UAT:
                url = "https://portal-uat.example/SketcherAPI/Users/";
				break;
            case WebGLReleasedType.PROD:
                url = "https://portal.example/API/Users/";
				break;
		}
		return url;
	}



	void Awake()
    {
        if (!isInitialize)
        {
            Init();
        }
	}

	/// <summary>
	/// Claims the singleton slot only if it is empty, then resets state to TEST release, not a
	/// portal, no settings, no download error, no user yet and file menu enabled.
	/// </summary>
	private void Init()
	{
        if (_instance == null)
        {
            _instance = this;
        }

        // Default values 
        IsOpenShareablePath = false;
		releaseType = WebGLReleasedType.TEST;
		IsPortal = false;
		SettingsData = null;
        IsDownloadError = false;
		HasReceivedPortalUser = false;
		enableFileMenu = true;

		// Keeps the received user, release type and settings alive across scene loads.
		DontDestroyOnLoad(gameObject);

		isInitialize = true;
	}

	void Start () {

	}

	/// <summary>
	/// Turns a local path into a server URL. With user 42, a non-autosave "x/Scenes/a.apex3d"
	/// becomes base + "42/Sketches/a.apex3d", and an autosave goes under
	/// "Revisions/&lt;originalSceneFileName&gt;/". A non-autosave path without "/Scenes" is
	/// returned unchanged.
	/// </summary>
	public static string GetFileNameFromPortalUser(string fileName, bool isAutoSave, string originalSceneFileName = "")
	{
		if (fileName.Contains("/Scenes") && !isAutoSave)
		{
			// Change the folder and add userID before fileName.
			fileName = _instance.GetPortalWebsiteURL(_instance.releaseType) + PORTAL_USERID + "/Sketches/" + Path.GetFileName(fileName);
		}

		if (isAutoSave)
		{
			// Change the folder and add userID before fileName.
			fileName = _instance.GetPortalWebsiteURL(_instance.releaseType) + PORTAL_USERID + "/Revisions/" + originalSceneFileName + "/" + Path.GetFileName(fileName);
		}
        return fileName;
	}

    /// <summary>
    /// Backup files are placed under the revisions folder named after the scene currently open in
    /// the camera controller.
    /// </summary>
    public static string GetBackUpFileNameFromServer(string fileName)
	{
		fileName = _instance.GetPortalWebsiteURL(_instance.releaseType) + PORTAL_USERID + "/Revisions/" + CameraController.self.sceneName + "/" + Path.GetFileName(fileName);
        return fileName;
    }

	public void SendCheckIfPortal()
	{
        Application.ExternalCall("CheckIfPortal", "");
	}

	public void SendSketchToServer(string filePath)
	{
		SendFile("SendSketchToServer", filePath);
	}

	public void SendAutoSaveToServer(string filePath, string sourceFile)
	{
		SendFile("SendBackUpToServer", filePath, sourceFile);
	}

	public void SendExportImageToServer(string filePath)
	{
		SendFile("SendExportImageToServer", filePath);
	}

	/// <summary>
	/// Reads the whole file and base64-encodes it because ExternalCall passes only strings; the
	/// source file is sent as a fourth argument only when it is supplied.
	/// </summary>
	void SendFile(string functionName, string filePath, string sourceFile = null)
	{
		string data = Convert.ToBase64String(File.ReadAllBytes(filePath));
		if (sourceFile != null)
		{
            Application.ExternalCall(functionName, filePath, data, sourceFile);
		}
		else
		{
            Application.ExternalCall(functionName, filePath, data);
		}
	}

	public void SendSettingsData(string data)
	{
		Application.ExternalCall("SendSettingsData", data);
	}

	/// <summary>
	/// The page sends the literal "NULL" when there are no settings; in that case the previous
	/// SettingsData is kept.
	/// </summary>
	public void ReceivedSettingData(string data)
    {
		if (!data.Equals("NULL"))
		{
			SettingsData = data;
		}
    }

	public void ResetSettingsData()
    {
		SettingsData = null;
    }

	public void ReceivedCheckIfPortal(string msg)
	{
		// bool.Parse accepts only "true" or "false" in any case, and any other text throws a
		// FormatException.
		IsPortal = bool.Parse(msg.ToUpper());
	}

	public void RequestDevicePixelRatio()
	{
		Application.ExternalCall("SendDevicePixelRatio", "");
	}

	/// <summary>
	/// Only parseable ratios of at least 1 are applied: "2" sets 2, while "0.5" or "abc" leave the
	/// current ratio.
	/// </summary>
	public void ReceivedDevicePixelRatio(string val)
	{
		float pixelRatio = 0f;
		if (float.TryParse(val, out pixelRatio))
		{
			if (pixelRatio >= 1f)
			{
                UIHelper.webGLPixelRatio = pixelRatio;
			}
		}
	}

	public void SendPortalUser()
	{
		Application.ExternalCall("SendPortalUser", "");
	}

	/// <summary>
	/// Each release type has its own entry point, so the page selects the base URL by choosing
	/// which method to call before the user data is processed.
	/// </summary>
	public void ReceivedPortalUserUAT(string data)
    {
		releaseType = WebGLReleasedType.UAT;
		ReceivedPortalUser(data);
    }

    public void ReceivedPortalUserPROD(string data)
    {
        releaseType = WebGLReleasedType.PROD;
		ReceivedPortalUser(data);
    }

	public void ReceivedPortalUserTEST(string data)
    {
		releaseType = WebGLReleasedType.TEST;
        ReceivedPortalUser(data);
    }

	/// <summary>
	/// Expects "&lt;userID&gt;~&lt;true|false&gt;". For example, "-1~true" stores user -1 as a
	/// shared-URL session, disables the file menu, skips the settings download and browses scenes
	/// at base + "-1". The user ID must be an integer string, because int.Parse throws otherwise.
	/// </summary>
	void ReceivedPortalUser(string data)
    {
		string[] splitData = data.Split('~');
		string portalUserID = splitData[0];
		string isSharedURL = splitData[1].ToUpper();
		PORTAL_USERID = portalUserID;
		isFromSharedURL = bool.Parse(isSharedURL);

		HasReceivedPortalUser = true;

		if (int.Parse(PORTAL_USERID) < 0 && IsSharedURL)
		{
			enableFileMenu = false;
		}

        string path = GetPortalWebsiteURL(releaseType) + PORTAL_USERID;
		string settingPath = GetPortalWebsiteURL(releaseType) + PORTAL_USERID;

		// Settings are requested before scene browsing starts, and only for sessions that did not
		// come from a shared URL.
		if (!isFromSharedURL)
		{
			ReceiveSettingDataURL(settingPath);
		}

		ReceivedPortalURL(path);
    }

    /// <summary>
    /// Starts scene browsing for the given user URL and then reloads user preferences from JSON.
    /// </summary>
    public void ReceivedPortalURL(string path)
    {
		CameraController.self.BrowseToLoadSceneForUser(path);
		MainSystem.userPrefs.LoadJSON();
	}

    public void ReceiveSettingDataURL(string path)
	{
		CameraController.self.ApplyDownloadedUserSettings(path);
	}

	/// <summary>
	/// Auto-save browsing is skipped for shared-URL sessions.
	/// </summary>
	public void ReceivedPortalAutoSaveURL()
	{
		if (!isFromSharedURL)
		{
            string path = GetPortalWebsiteURL(releaseType) + PORTAL_USERID;
			CameraController.self.BrowseToAutoSaveSceneForUser(path);
		}
	}

	/// <summary>
	/// Applies the current user's settings before loading the shared scene from the given path.
	/// </summary>
	public void OpenSketchFile(string path)
	{
		string url = GetPortalWebsiteURL(releaseType) + PORTAL_USERID;
		ReceiveSettingDataURL(url);
        CameraController.self.LoadSharedSceneFile(path);
	}

    public void EnableMenuButton(string msg)
    {
        bool enable = bool.Parse(msg.ToUpper());
        CameraController.self.toolbar.EnableSiteMenu(enable);
    }

	public void EnableInput(string msg)
	{
    }

	public void RequestSceneName()
	{
		SendCurrentSceneName();
	}

	/// <summary>
	/// Sends the unescaped file name of the current scene; for example, "My%20Sketch.apex3d" is
	/// sent as "My Sketch.apex3d".
	/// </summary>
	public void SendCurrentSceneName()
	{
		CameraController _camera = CameraController.self;
		string sceneName = Path.GetFileName(CameraController.self.sceneFileName);
		sceneName = UnityWebRequest.UnEscapeURL(sceneName);
        Application.ExternalCall("RecievedCurrentSceneName", sceneName);
	}

	/// <summary>
	/// Builds base + user + "/all/Delete/" + scene + "/" + name + ".apex3d" and requests it; the
	/// request is fire-and-forget apart from IsDownloadError.
	/// </summary>
	public void DeleteBackUpInServer(string fileName)
    {
		// Remove the folder and add userID before fileName.
		string path = GetPortalWebsiteURL(releaseType) + PORTAL_USERID + "/" + PORTAL_BACKUP_FOLDER + "/Delete/" + 
			CameraController.self.sceneName + "/" + Path.GetFileName(fileName) + ".apex3d";
        StartCoroutine(ExecuteURL(path));
    }

    /// <summary>
    /// Deletes every revision of one scene through base + user + "/Revisions/Delete/" +
    /// originalFileName.
    /// </summary>
    public void DeleteAllAutoSaveOfSceneInServer(string originalFileName, string fileName = "")
    {
		// Remove the folder and add userID before fileName.
		string path = GetPortalWebsiteURL(releaseType) + PORTAL_USERID + "/" + PORTAL_REVISIONS_FOLDER + "/Delete/" + originalFileName;
        StartCoroutine(ExecuteURL(path));
    }

    #region NetworkCalls
    private IEnumerator ExecuteURL(string url)
    {
		IsDownloadError = false;
		using (WWW www = new WWW(url))
        {
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				Utils.LogError("WWW download error: " + www.error);
				Utils.LogError("  URL: " + url);
                IsDownloadError = true;
                throw new Exception("WWW download error: " + www.error);
			}
        }
    }
    #endregion

    /// <summary>
    /// "-1" is a sentinel for the current portal user.
    /// </summary>
    public string GetSketchPrefAPIURL(string userID = "-1")
	{
		if(userID.Equals("-1"))
        {
			userID = PORTAL_USERID;
        }

		string url = GetPortalWebsiteURL(_instance.releaseType) + userID + "/SketchPreference.json";
        return url;
    }
}
