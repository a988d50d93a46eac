using UnityEngine;

/// <summary>
/// Shows notifications on the NotificationViewModel, which it makes from its prefab on first use.
/// Non-persistent ones expire; persistent ones stay until ClosePersistent.
/// </summary>
public static class NotificationController
{
	private const string VIEWER_PREFAB = "UI/NotificationViewModel";
	private const float DEFAULT_EXPIRE_TIME = 5f;
	private const string INFO_ICON = "icon_info";

	private static NotificationViewModel _viewer;

	/// <summary>
	/// Made from the prefab on first use. It is made again if it was destroyed, because Unity's
	/// null check then reports null.
	/// </summary>
	public static NotificationViewModel viewer
	{
		get
		{
			if (_viewer == null)
			{
				GameObject go = Object.Instantiate(Resources.Load<GameObject>(VIEWER_PREFAB));
				go.name = "NotificationViewModel";
				_viewer = go.GetComponent<NotificationViewModel>();
			}
			return _viewer;
		}
	}

	/// <summary>
	/// A notification with the info icon, for the given seconds (the default time when not above 0).
	/// </summary>
	public static APEXNotificationUI.ItemData ShowWithInfoIcon(string message, float expireTime = -1f)
	{
		return ShowNonPersistent(message, INFO_ICON, UITheme.icon_normal_color.color, expireTime);
	}

	/// <summary>
	/// An expireTime at or below 0 means the default, so ShowWithInfoIcon(message) passes -1 and
	/// gets 5 seconds. A progress of 1 marks it done from the start.
	/// </summary>
	public static APEXNotificationUI.ItemData ShowNonPersistent(string message, string icon, Color iconColor, float expireTime = -1f)
	{
		var data = new APEXNotificationUI.ItemData
		{
			message = message,
			icon = icon,
			iconColor = iconColor,
			isPersistent = false,
			expireTime = expireTime > 0f ? expireTime : DEFAULT_EXPIRE_TIME,
			progress = 1f
		};
		viewer.AddNotification(data);
		return data;
	}

	/// <summary>
	/// A player joined or left the multiplayer session.
	/// </summary>
	public static APEXNotificationUI.ItemData ShowMultiplayerConnect(string message, bool joined)
	{
		string icon;
		// The icon depends on whether the player joined or left.
		UIThemeBindExtension.BindMultiplayerStatusIcon(out icon, joined);
		return ShowNonPersistent(message, icon, UITheme.icon_normal_color.color);
	}

	/// <summary>
	/// A notification that stays until ClosePersistent, e.g. while something loads.
	/// </summary>
	public static APEXNotificationUI.ItemData ShowPersistent(string message)
	{
		// A progress of 0 marks it unfinished until ClosePersistent.
		var data = new APEXNotificationUI.ItemData
		{
			message = message,
			icon = INFO_ICON,
			iconColor = UITheme.icon_normal_color.color,
			isPersistent = true,
			expireTime = DEFAULT_EXPIRE_TIME,
			progress = 0f
		};
		viewer.AddNotification(data);
		return data;
	}

	public static void ClosePersistent(APEXNotificationUI.ItemData data)
	{
		// A null handle is ignored, so callers may close one that was never shown.
		if (data == null)
		{
			return;
		}

		// Done: should it still wait in the queue, it expires once shown.
		data.progress = 1f;
		viewer.RemoveVisibleItem(data);
	}
}
