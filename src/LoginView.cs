/*
 * Defines UserSession, a serializable holder for credentials and the remember flag, and LoginView,
 * the popup that edits them. Awake wires the buttons to private handlers that forward to the
 * current IEvent listener; until SetListener is called, a no-op DefaultEvent absorbs clicks. A
 * login click builds a fresh UserSession from the field text and the remember toggle. The
 * controller fills or clears the fields with ApplySession or Reset and drives the spinner and
 * error label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System;

[System.Serializable]
public sealed class UserSession
{
    public bool isRemembered;

    /// <summary>
    /// This constructor leaves userid at 0.
    /// </summary>
    public UserSession(string username, string password)
    {
        this.username = username;
        this.password = password;
    }

    public UserSession(string username, string password, int userid)
    {
        this.username = username;
        this.password = password;
        this.userid = userid;
    }

    /// <summary>
    /// Only username and password are compared; userid and isRemembered are ignored.
    /// </summary>
    public bool IsEqual(UserSession session)
    {
        return username == session.username && password == session.password;
    }

    /// <summary>
    /// Copies all four values, including the privately set ones.
    /// </summary>
    public void Copy(UserSession session)
    {
        userid = session.userid;
        username = session.username;
        password = session.password;
        isRemembered = session.isRemembered;
    }

    public int userid
    {
        get; private set;
    }

    public string username
    {
        get; private set;
    }

    public string password
    {
        get; private set;
    }
}

public class LoginView : MonoBehaviour
{
    public interface IEvent
	{
		void OnClickForgotPassword();
		void OnClickCreateAccount();
		void OnLoginAsGuest();
        void OnLoginClicked(UserSession session);
	}

	[SerializeField]
	IconFieldView username;

	[SerializeField]
	IconFieldView password;

	[SerializeField]
	Toggle passwordHideToggle;

	[SerializeField]
	Toggle rememberMe;

	[SerializeField]
	APEXButton login;

	[SerializeField]
	APEXButton loginAsGuest;

	[SerializeField]
	Button createAccount;

	[SerializeField]
	Button forgotPassword;

	[SerializeField]
	Image loadingBackground;

	[SerializeField]
	LoadingCircleHandler loadingCircle;

	[SerializeField]
	GameObject lblWrongUserNamePassword;

	[SerializeField]
	ExpandPopup assignedPopup;

    public PopupView popup {
		get {
			return assignedPopup;
		}
	}

	/// <summary>
	/// One shared no-op listener used whenever no real listener is set.
	/// </summary>
	private static readonly IEvent NULL_EVENT = new DefaultEvent();

	/// <summary>
	/// Hides the error label, hooks each button to its forwarding handler, sets placeholders and
	/// starts the password masked.
	/// </summary>
	void Awake()
	{   
		HideError();
		login.onClick.AddListener(OnLoginClicked);
		loginAsGuest.onClick.AddListener(OnGuestLogin);
		createAccount.onClick.AddListener(OnCreateAccount);
		forgotPassword.onClick.AddListener(OnForgotPassword);

		login.BindSelectableColor();
		loginAsGuest.BindSelectableColor();

		SetIconField(username, "Username");
		SetIconField(password, "Password");

		password.field.SetTypeAsPassword();

		// Toggle on masks the password; off shows plain text.
		passwordHideToggle.onValueChanged.AddListener((bool state)=>
		{
			if(state) password.field.SetTypeAsPassword();
			else password.field.SetTypeAsStandard();
		});
	}

	IEvent listener = NULL_EVENT;

	void SetIconField(IconFieldView view,string placeholderText)
	{
		view.field.SetPlaceHolderText(placeholderText);
	}

	public void ApplySession(UserSession session)
	{
		username.field.SetText(session.username, false);
		password.field.SetText(session.password, false);
		rememberMe.isOn = session.isRemembered;
	}

    public void Reset()
    {
        username.field.SetText("", false);
        password.field.SetText("", false);
        // Clearing the fields also switches remember-me back on.
        rememberMe.isOn = true;
    }

	public void SetListener(IEvent evt)
	{
		// Passing null restores the no-op listener instead of storing null.
		if(evt == null) listener = NULL_EVENT;
		else listener = evt;
	}

	public void ShowError(string message,bool showNotif = false)
	{
		// With showNotif true the message appears as a 2-second notification and the
		// wrong-credentials label is left unchanged.
		if(showNotif)
		{
            NotificationController.ShowWithInfoIcon(message, 2f);
		}
		else lblWrongUserNamePassword.SetActive(true);

    }

	public void ShowLoginLoading()
	{
		loadingBackground.gameObject.SetActive(true);
		loadingCircle.ShowIndeterminate(1.0f);
	}

	public void StopLoginLoading()
	{
		loadingCircle.Hide();
		loadingBackground.gameObject.SetActive(false);
	}

	public void HideError()
	{
		lblWrongUserNamePassword.SetActive(false);
	}

	void OnCreateAccount()
	{
		listener.OnClickCreateAccount();
	}

	void OnForgotPassword()
	{
		listener.OnClickForgotPassword();
	}

	void OnGuestLogin()
	{
		listener.OnLoginAsGuest();
	}

    void OnLoginClicked()
    {
        // Built with the two-argument constructor, so userid stays 0.
        UserSession session = new UserSession(username.resultText, password.resultText);
        session.isRemembered = rememberMe.isOn;

        listener.OnLoginClicked(session);
    }

    /// <summary>
    /// Empty implementations, so clicks do nothing while no listener is registered.
    /// </summary>
    private class DefaultEvent : IEvent
	{
		void LoginView.IEvent.OnClickCreateAccount()
		{
		}
		void LoginView.IEvent.OnClickForgotPassword()
		{
		}
		void LoginView.IEvent.OnLoginAsGuest()
		{
		}
		void LoginView.IEvent.OnLoginClicked(UserSession session)
		{
        }
    }
}
