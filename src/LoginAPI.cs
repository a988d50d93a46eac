/*
 * Manages the user session. InitializeAPI restores a remembered user from the local settings
 * database, and Login checks credentials against that database and reports the result to a single
 * listener. Logout clears the remembered flag, after an unsaved-scene prompt if one is needed.
 * Results are mostly scheduled with delays on MainSystem.shared rather than invoked at once. GUEST
 * and NO_USER mark sessions that do not count as an explicit user.
 */
using System;
using UnityEngine;

public sealed class LoginAPI
{

	/// <summary>
	/// The listener contract. DefaultEvent implements every member as a no-op, so calls need no
	/// null checks.
	/// </summary>
	public interface IEvent
	{
		void OnInvalidConnection();
		void OnLoginSuccess();
		void OnLoginError(string message, bool showNotif = false);
		void OnLogoutSuccess();
	}

	private class DefaultEvent : IEvent
	{
		void IEvent.OnInvalidConnection()
		{
		}

		void IEvent.OnLoginError(string message, bool showNotif)
		{
		}

		void IEvent.OnLoginSuccess()
		{
		}

		void IEvent.OnLogoutSuccess()
		{
		}
	}

	public static readonly UserSession GUEST = new UserSession("guest%test", "");
	public static readonly UserSession NO_USER = new UserSession("null%user", "");
	/// <summary>
	/// Used by IsLoginExpired, where a last login 7 or more days old counts as expired.
	/// </summary>
	public static readonly float LOGIN_EXPIRED_DAYS = 7;

	public static readonly UserSession SUCCESS_LOGIN = new UserSession("admin", "123");
	public static readonly UserSession WRONG_USER_LOGIN = new UserSession("hacks", "123");

	private static readonly IEvent NULL_EVENT = new DefaultEvent();

	/// <summary>
	/// Never null, because SetListener replaces null with the no-op listener.
	/// </summary>
	private IEvent listener = NULL_EVENT;
	private UserSession forValidateSession;

	public UserSession currentSession { get; private set; }

	/// <summary>
	/// True for any non-null session that matches neither GUEST nor NO_USER.
	/// </summary>
	public bool isActiveSession { get { return IsExplicitSession(currentSession); } }

	public bool isAnonymousUser { get { return !IsExplicitSession(currentSession); } }

	/// <summary>
	/// to know if the user has a valid session in server.
	/// </summary>
	public bool isServerValidSession { get; private set; }

	/// <summary>
	/// Set only when a remembered user is restored, and cleared by the first successful login.
	/// </summary>
	public bool canAutoLogin { get; private set; }


	public void InitializeAPI()
	{
		var userSession = GetStoredUserSession();
		if (IsExplicitSession(userSession))
		{
			currentSession = userSession;
			currentSession.isRemembered = true;
			canAutoLogin = true;
		}
		else
		{
			// Otherwise starts as a NO_USER-equivalent session, which isActiveSession treats as
			// inactive.
			currentSession = new UserSession(NO_USER.username, NO_USER.password);
		}
	}

	private UserSession GetStoredUserSession()
	{
		ScribeUserDBHandler dbObj = new ScribeUserDBHandler();
		dbObj.CheckSettingsDatabase();
		var user = dbObj.GetPortalUserIsRemembered();

		if (user == null) return new UserSession(NO_USER.username, NO_USER.password);

		// The stored password is decrypted for the in-memory session. SessionAsync encrypts the
		// entered password to compare it with the stored value.
		return new UserSession(user.Username, ScribeDataHelper.SimpleDecrypt(user.Password), user.ID);
	}

	public void SetListener(IEvent evt)
	{
		if (evt == null)
		{
			listener = NULL_EVENT;
		}
		else
		{
			listener = evt;
		}
	}

	public void Login(UserSession session)
	{
		// Stays false until OnLoginSuccess runs.
		isServerValidSession = false;
		currentSession.Copy(session);
		HandleSession(currentSession);
	}

	private void DoTestSession(UserSession session)
	{
		if (session.IsEqual(SUCCESS_LOGIN))
		{
			Utils.CallMethodAfterDelay(MainSystem.shared, OnLoginSuccess, 2f);
		}
		else if (session.IsEqual(WRONG_USER_LOGIN))
		{
			Utils.CallMethodAfterDelay(MainSystem.shared, () =>
			{
				listener.OnLoginError("Wrong username or password");
			}, 2f);
		}
		else
		{
			Utils.CallMethodAfterDelay(MainSystem.shared, () =>
			{
				 listener.OnLoginError("Something Went Wrong", true);
			}, 2f);
		}
	}

	private void HandleSession(UserSession session)
	{
		LoadingUtility.ShowIndeterminate();

		SessionAsync(session);
	}

	/// <summary>
	/// Because this is async void, callers cannot await it, and exceptions from the database calls
	/// land in the catch below.
	/// </summary>
	async void SessionAsync(UserSession session)
	{
		try
		{
			ScribeUserDBHandler dbObj = new ScribeUserDBHandler();
			string dbResponse = dbObj.CheckSettingsDatabase();
			ScribePortalUser userByUsername = await dbObj.LoginAsync(session.username, session.password);

			bool isOnline = MainSystem.login.connection.isConnectedOnline;
			if (userByUsername != null)
			{
				// Password stored should be encoded
				string encodedPassword = ScribeDataHelper.SimpleEncrypt(session.password);

				// Match found in local
				if (session.username.Equals(userByUsername.Username) && encodedPassword.Equals(userByUsername.Password))
				{
					// Offline logins are refused once the last stored login is too old. For
					// example, a last online login 8 days ago gives 8 >= 7, so the user is asked
					// to connect.
					if (!isOnline && IsLoginExpired(userByUsername))
                    {
						PopupUtility.Show("Warning", "Connect to the internet to sync data.", "Ok");
                        Utils.CallMethodAfterDelay(MainSystem.shared, () => {
                            listener.OnLoginError(String.Empty, false);
                        }, 1f);
                        return;
                    }
					// Keeps the username and id but holds an empty password.
					UserSession onlineSession = new UserSession(userByUsername.Username, "", userByUsername.ID);
					onlineSession.isRemembered = session.isRemembered;
					userByUsername.IsRemembered = session.isRemembered;

					currentSession.Copy(onlineSession);

					Utils.CallMethodAfterDelay(MainSystem.shared, OnLoginSuccess, 2f);

					// Update record only if accessed local DB
					if (dbResponse == "ACCESSED")
					{
						if (isOnline)
						{
							// Refreshed only when online, so offline logins never extend the
							// expiry window. The value must stay parseable by DateTime.Parse in
							// IsLoginExpired.
							userByUsername.LastLoginDate = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000");
						}
						dbObj.SaveEditNewPortalUser(userByUsername);
					}
				}
				else
				{
					Utils.CallMethodAfterDelay(MainSystem.shared, () =>
					{
						// Username or password is wrong
						listener.OnLoginError("Wrong username or password");
					}, 2f);
				}
			}
			else
			{
				Utils.CallMethodAfterDelay(MainSystem.shared, () =>
				{
					// Online, the error is scheduled a second time and arrives about 4 seconds
					// after this point. Offline, the popup and the error follow the first 2 second
					// delay.
					if(isOnline)
                    {
						Utils.CallMethodAfterDelay(MainSystem.shared, () =>
						{
							listener.OnLoginError("Wrong username or password");
						}, 2f);
					}
					else
					{
						PopupUtility.Show("No Internet Connection", "Connect to the internet to sync your account.", "Ok");
						listener.OnLoginError(String.Empty, false);
					}
				}, 2f);
			}

			// Runs right after the callbacks are scheduled, so on these paths the indicator is
			// hidden before they fire.
			LoadingUtility.Hide();
		}
		catch (Exception)
		{
			LoadingUtility.Hide();
			Utils.CallMethodAfterDelay(MainSystem.shared, () =>
			{
				listener.OnLoginError("Something Went Wrong", true);
			}, 2f);
		}
	}

	public void Logout()
	{
		// With unsaved changes, both prompt choices lead to OnContinueLogout. It clears the flags
		// and calls Logout again after half a second, which then takes the else branch.
		if (SceneModified.isModified)
		{
			if (SceneModified.isModified)
			{
				PopupUtilityExtensions.ShowSceneHaveChanges(OnContinueLogout, OnSaveAndLeaveButtonClicked);
			}
		}
		else
		{
			isServerValidSession = false;
			RemoveStoredUserSession();
			listener.OnLogoutSuccess();
		}
	}

	void OnContinueLogout()
	{
		SceneModified.Clear();
		SceneModified.ClearAutoSave();
		Utils.CallMethodAfterDelay(MainSystem.shared, Logout, .5f);
	}

	void OnSaveAndLeaveButtonClicked()
	{
		var sys = CameraController.self;
		var saveController = sys.saveSceneController;
		var path = sys.GetSceneFile();

		// Either save path continues into OnContinueLogout when it completes.
		if (MainSystem.shared.newSceneController.IsPathNeedsSaveScreen(path))
		{
			saveController.TrySave(OnContinueLogout);
		}
		else
		{
			QueuedPopupViews.CloseAll();
			saveController.TrySaveAs(OnContinueLogout);
		}
	}

	public void SetAsGuestSession()
	{
		currentSession = new UserSession(GUEST.username, GUEST.password);
	}

	private void OnLoginSuccess()
	{
		isServerValidSession = true;
		listener.OnLoginSuccess();
		// Auto-login is one-shot: it is cleared after the first success.
		canAutoLogin = false;
	}

	bool IsExplicitSession(UserSession session)
	{
		if (session == null) return false;
		if (session.IsEqual(GUEST)) return false;
		if (session.IsEqual(NO_USER)) return false;
		return true;
	}

	/// <summary>
	/// Clears IsRemembered on the stored record for the current user id, so InitializeAPI will not
	/// restore that user. The in-memory session is left as it is.
	/// </summary>
	public void RemoveStoredUserSession()
	{
		int remId = currentSession.userid;
		ScribeUserDBHandler dbObj = new ScribeUserDBHandler();
		dbObj.CheckSettingsDatabase();
		var user = dbObj.GetPortalUserByID(remId);
		user.IsRemembered = false;
		dbObj.SaveEditNewPortalUser(user);
	}

	public bool IsLoginExpired(ScribePortalUser user)
	{
		var now = System.DateTime.UtcNow;
		// Parses the string written at login. Elapsed days are fractional, so 6.9 days is not yet
		// expired.
		var lastLogin = System.DateTime.Parse(user.LastLoginDate);
		var days = (now - lastLogin).TotalDays;

		return days >= LOGIN_EXPIRED_DAYS;
	}
}
