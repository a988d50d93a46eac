/*
 * Drives the login flow. On startup it waits for the background connection check, initializes the
 * LoginAPI, and then either blocks first use while offline or shows the login popup, auto-logging
 * in a remembered session. It listens both to LoginView for user actions and to LoginAPI for
 * results, so view clicks become _api.Login calls and API callbacks close popups, load the startup
 * scenes or show errors. The isStartup flag decides whether a success loads scenes or only shows a
 * notification. Logout sets isFromLogoutEvent and reruns TryStartupLogin, which then skips the
 * asset loading branch.
 */
using UnityEngine;
using UnityEngine.Events;

public class LoginController : MonoBehaviour, LoginView.IEvent, LoginAPI.IEvent
{   

	private LoginAPI _api = new LoginAPI();
	private LoginView _view;

    private bool isStartup;

    private MenuHelper.ItemView siteMenuButton;

    private bool isFromLogoutEvent;

    /// <summary>
    /// Per-user folder under persistentDataPath, e.g. user id 42 gives ".../Users/42"; null while
    /// no session is active.
    /// </summary>
    public string userPath
    {
        get {
            if (_api.isActiveSession)
            {
                return Application.persistentDataPath + "/Users/" + currentUserId;
            }
            else
            {
                return null;
            }
        }
    }

    public UserSession currentSession
    {
        get
        {
            return _api.currentSession;
        }
    }

    /// <summary>
    /// Yields -1 when the API holds no session.
    /// </summary>
    public int currentUserId
    {
        get
        {
            if (currentSession == null)
            {
                return -1;
            }
            else
            {
                return currentSession.userid;
            }
        }
    }

    LoginView view
    {
        get
        {
            // The popup is built from the Resources prefab only when neither this field nor any
            // LoginView in the scene exists. The new instance is parented under QueuedPopupViews,
            // centred, and its popup closed, so it stays hidden until ShowLoginUI opens it.
            if(_view == null && FindObjectOfType<LoginView>() == null)
            {
                GameObject prefab = Resources.Load<GameObject>("UI/Popups/Login/LoginView");
                _view = Instantiate<GameObject>(prefab).GetComponent<LoginView>();
                QueuedPopupViews.SetChild(_view.transform);
                _view.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                _view.popup.Close(immediate: false);
            }
            return _view;
        }
    }
        
    public LoginAPI API
    {
        get
        {
            return _api;
        }
    }

    private LoadSceneController sceneLoader
    {
        get
        {
            return MainSystem.shared.loadSceneController;
        }
    }

    [HideInInspector]
    public BackgroundRoutines connection
    {
        get
        {
            return BackgroundRoutines.instance;
        }
    }
    
    private CameraController cameraController
    {
        get
        {
            return MainSystem.shared;
        }
    }
    
    /// <summary>
    /// Shows the popup background and starts a connection check; the actual login is deferred until
    /// that check has finished.
    /// </summary>
    public void TryStartupLogin()
    {
        QueuedPopupViews.SetBackgroundActive(true);
        QueuedPopupViews.SetActive(true);
        PopupUtility.ShowBackground();

        connection.RequestConnectionCheck();

        StartCoroutine(DelayedStartupLogin());
    }

    System.Collections.IEnumerator DelayedStartupLogin()
    {
        // Polls once per frame, so the offline and first-load flags read below reflect the check
        // just requested.
        while (connection.isCheckingConnection  == true)
        {
            yield return null;
        }

        isStartup = true;
        LoadSceneController.onInit = true;

        _api.InitializeAPI();

        bool isOffline = (connection.isOffline && _api.isAnonymousUser) || PortalHandler.instance.IsPortal;
        bool isFirstLoad = connection.isFirstLoad;

        // On a first run without a connection the close button is hidden, so OK is the only
        // choice, and OnOKCallBack quits the application.
        if (isFirstLoad == true && connection.isOffline == true)
        {
            PopupUtility.instance.closeButton.gameObject.SetActive(false);
            PopupUtility.Show(
                "No Internet Connection", 
                "Connect to the internet to use tha App for the first time.", 
                "Ok", 
                OnOKCallBack,
                475f);
        }
        else if(isFromLogoutEvent == true)
        {
            // After a logout the asset loading step is skipped; the flag is cleared so the next
            // startup takes the normal branch.
            AddLoginUIListener();
            isFromLogoutEvent = false;
        }
        else
        {
            // For example, a first load shows "Downloading Assets..." for 4 seconds.
            string label = isFirstLoad ? "Downloading Assets..." : "Loading Assets...";
            NotificationController.ShowWithInfoIcon(label, 4f);
            MainSystem.shared.poController.pouiHandler.CachedAssetBundles(null);
            AddLoginUIListener();
        }
    }

    private void AddLoginUIListener()
    {
        // The API listener is set last, after the UI is shown, so later login callbacks reach this
        // controller.
        connection.RequestConnectionCheck();
        BackgroundRoutines.instance.HasUseTheApp();
        HandleStartupLoginUI();
        _api.SetListener(this);
    }

    void HandleStartupLoginUI()
    {
        UserSession session = _api.currentSession;

        // A remembered session shows only a loader instead of the popup, fills the fields, then
        // either auto-logs in after a 1 second delay or goes straight to success feedback.
        // Otherwise the popup opens with cleared fields.
        if (session.isRemembered == false)
        {
            ShowLoginUI();
		}
		else
		{
			PopupUtility.ShowLoader();
        }

        if (session.isRemembered == true)
        {
            view.ApplySession(session);

            if (_api.canAutoLogin == true)
            {
                Utils.CallMethodAfterDelay(MainSystem.shared, ExecuteLogin, 1.0f);
            }
            else
            {
                OnLoginSuccessFeedback();
            }
        }
        else
        {
            view.Reset();
        }
    }

	public void OnMenuLoginClicked()
	{
		ShowLoginUI();
	}

	public void CreateButtonEntry(MenuHelper siteMenu)
	{
		string label = _api.isActiveSession ? "Logout" : "Login";
		// Stores the menu item so UpdateLogInButtonStatus can refresh its text and icon when the
		// session changes.
		siteMenuButton = siteMenu.AddItem(label, _api.isActiveSession ? UITheme.multiplayer_joined.sprite : UITheme.multiplayer_left.sprite, OnUserLoginOutClick);
	}

    private void UpdateLogInButtonStatus()
    {
        if (siteMenuButton != null)
        {
            siteMenuButton.ChangeText(_api.isActiveSession ? "Logout" : "Login");
            siteMenuButton.ChangeIcon(_api.isActiveSession ? UITheme.multiplayer_joined.sprite : UITheme.multiplayer_left.sprite);
        }
    }

	void OnUserLoginOutClick()
	{
		// One menu item toggles: logs out with an active session, otherwise opens the login popup.
		if(_api.isActiveSession)
		{
			_api.Logout();
		}
		else
		{
			ShowLoginUI();
		}
	}

	void ShowLoginUI()
	{
		// Registers this controller as the view listener each time the popup is shown.
		QueuedPopupViews.ShowTarget(view.popup, false);
		view.SetListener(this);
    }

	/// <summary>
	/// LoginView interfaces.
	/// </summary>
	void LoginView.IEvent.OnClickForgotPassword()
	{
		Application.OpenURL("https://accounts.example/portal/Login?returnurl=%2fportal%2fRegister");
	}

	void LoginView.IEvent.OnClickCreateAccount()
	{
		Application.OpenURL("https://accounts.example/portal/Register?returnurl=http%3a%2f%2faccounts.example%2fportal%2f");
	}
         
    void LoginView.IEvent.OnLoginClicked(UserSession session)
    {
        ExecuteLogin(session);
    }

    /// <summary>
    /// Parameterless overload, usable by CallMethodAfterDelay, that logs in with the stored current
    /// session.
    /// </summary>
    private void ExecuteLogin()
	{
        ExecuteLogin(_api.currentSession);
	}

    private void ExecuteLogin(UserSession session)
    {
        // The result comes back through OnLoginSuccess or OnLoginError, which both stop the
        // spinner started here.
        _api.Login(session);
        view.ShowLoginLoading();
    }

    void LoginView.IEvent.OnLoginAsGuest()
	{
		// Guest login makes no Login call; it closes all popups and loads the startup scenes
		// directly.
		_api.SetAsGuestSession();
		QueuedPopupViews.CloseAll();
		sceneLoader.LoadStartupSceneList();
	}


	/// <summary>
	/// LoginAPI interfaces.
	/// </summary>
	void LoginAPI.IEvent.OnInvalidConnection()
	{
        NotificationController.ShowWithInfoIcon("Invalid Connection for Login", -1f);
	}

	void LoginAPI.IEvent.OnLoginSuccess()
	{
        // Stops the spinner, closes popups or loads scenes, refreshes the menu button, then loads
        // the user's preferences.
        view.StopLoginLoading();
        OnLoginSuccessFeedback();
        UpdateLogInButtonStatus();

        MainSystem.userPrefs.LoadJSON();
    }

    void OnLoginSuccessFeedback()
    {
        PopupUtility.HideLoader();
        QueuedPopupViews.CloseAll();

        if (isStartup)
        {
            // On startup the camera browses to the load scene if a ready event is registered,
            // otherwise the startup scene list loads. Clearing isStartup makes later logins only
            // show a notification.
            if (sceneLoader.hasOnLoadSceneReadyEvent)
            {
                cameraController.BrowseToLoadScene();
                PopupUtility.ShowBackground();
            }
            else
            {
                sceneLoader.LoadStartupSceneList();
            }

            isStartup = false;
        }
        else
        {
            NotificationController.ShowWithInfoIcon("You are now logged in", -1f);
        }

        view.HideError();
    }

	void LoginAPI.IEvent.OnLoginError(string message,bool showNotif)
	{
        view.StopLoginLoading();

		// An empty message only stops the spinner and shows no error.
		if(!message.Equals(string.Empty))
		{
			view.ShowError(message,showNotif);
		}
	}

	void LoginAPI.IEvent.OnLogoutSuccess()
	{
        // Marks the restart as coming from logout, then reruns the startup flow so the login UI
        // appears again.
        isFromLogoutEvent = true;
        UpdateLogInButtonStatus();
        NotificationController.ShowWithInfoIcon("Logged Out Successfully", -1f);
        TryStartupLogin();
    }

    void OnOKCallBack()
    {
        Application.Quit();
    }
}
