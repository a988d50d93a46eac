using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The view of one notification (the notification templates of NotificationViewModel): its text and icon.
/// Its child MAIN_HOLDER slides out when the notification is removed.
/// </summary>
public class NotificationItemView : MonoBehaviour
{
	private const string MAIN_HOLDER = "MAIN_HOLDER";

	[SerializeField]
	private Text messageText;

	[SerializeField]
	private Image iconImage;

	private RectTransform mainHolder;
	private Vector2 mainHolderPosition;

	private void Awake()
	{
		mainHolder = transform.FindObject<RectTransform>(MAIN_HOLDER);
		if (mainHolder != null)
		{
			// Stores the rest position that ResetView restores after the slide-out.
			mainHolderPosition = mainHolder.anchoredPosition;
		}
	}

	/// <summary>
	/// Shows the notification's text and icon.
	/// </summary>
	public void SetData(APEXNotificationUI.ItemData data)
	{
		if (messageText != null)
		{
			messageText.text = data.message;
		}

		if (iconImage != null)
		{
			// The icon is hidden when none is named or no sprite of that name is found. iconColor
			// is set regardless.
			Sprite icon = string.IsNullOrEmpty(data.icon) ? null : UITheme.FindSprite(data.icon);
			iconImage.sprite = icon;
			iconImage.color = data.iconColor;
			iconImage.gameObject.SetActive(icon != null);
		}
	}

	/// <summary>
	/// Undoes the remove animation, so the view can show another notification.
	/// </summary>
	public void ResetView()
	{
		// Without MAIN_HOLDER there is nothing to undo.
		if (mainHolder == null)
		{
			return;
		}

		mainHolder.anchoredPosition = mainHolderPosition;
		Transform holderParent = mainHolder.parent;
		// Enables the fitter and layout group of the holder's parent again, so a reused view sizes
		// and arranges itself anew.
		ContentSizeFitter fitter = holderParent.GetComponent<ContentSizeFitter>();
		if (fitter != null)
		{
			fitter.enabled = true;
		}
		LayoutGroup layout = holderParent.GetComponent<LayoutGroup>();
		if (layout != null)
		{
			layout.enabled = true;
		}
	}
}
