using UnityEngine;

/// <summary>
/// A notification on screen: its data, its view and the view's transforms (looked up by name).
/// </summary>
public abstract class NotificationItemViewInstance
{
	public APEXNotificationUI.ItemData data;
	public NotificationItemView view;
	/// <summary>
	/// Filled once when the pool makes the view, inactive children included, and kept on reuse.
	/// </summary>
	public Transform[] cachedTransforms;
}
