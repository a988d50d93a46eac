using UnityEngine;

/// <summary>
/// The notification UI of the app: ItemData is one notification, as NotificationController queues it on
/// the NotificationViewModel.
/// </summary>
public static class APEXNotificationUI
{
	public class ItemData
	{
		/// <summary>Text shown.</summary>
		public string message;

		/// <summary>Name of the theme icon shown beside the text (UITheme.FindSprite), or null.</summary>
		public string icon;

		/// <summary>
		/// White keeps the sprite's own colours; any other colour tints it.
		/// </summary>
		public Color iconColor = Color.white;

		/// <summary>A persistent notification stays until closed; the others expire.</summary>
		public bool isPersistent;

		/// <summary>Seconds a notification stays once loaded.</summary>
		public float expireTime;

		/// <summary>0 to 1: the notification counts down its expire time from 1 on.</summary>
		public float progress;
	}
}
