using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical scroll list (prefab Resources/UI/VerticalSelection): a ScrollRect whose content has a
/// VerticalLayoutGroup, fade graphics at its edges, and a "no results" label shown while the list is empty.
/// Option 0 shows the vertical scrollbar, option 1 hides it.
/// </summary>
public class VerticalSelection : MonoBehaviour
{
	private const string PREFAB_PATH = "UI/VerticalSelection";

	[SerializeField]
	private ScrollRect scrollRect;

	[SerializeField]
	private Graphic[] fadeGraphics;

	[SerializeField]
	private GameObject noResults;

	private bool checkNoResults;

	public ScrollRect ScrollRect
	{
		get { return scrollRect; }
	}

	public RectTransform contentArea
	{
		get { return scrollRect.content; }
	}

	public static VerticalSelection CreateInstance(Transform parent, int option = 0)
	{
		GameObject go = Instantiate(Resources.Load<GameObject>(PREFAB_PATH));
		VerticalSelection selection = go.GetComponent<VerticalSelection>();

		RectTransform rect = go.transform as RectTransform;
		// Passing false keeps the prefab's local values instead of its world position, so the
		// anchors and offsets set next decide the layout.
		rect.SetParent(parent, false);
		UIHelper.ChangeAnchor(rect, UIAnchor.ALLSTRETCH, new Vector2(0.5f, 0.5f));
		// With all-stretch anchors, zero offsets make the list fill its parent exactly.
		rect.ResetOffset();
		rect.localScale = Vector3.one;

		selection.SetOption(option);
		return selection;
	}

	/// <summary>
	/// Shows or hides the fades at the edges of the list.
	/// </summary>
	public static void SetFadeState(VerticalSelection selection, bool state)
	{
		// A missing selection or missing fades make this a no-op.
		if (selection == null || selection.fadeGraphics == null)
		{
			return;
		}
		foreach (Graphic fade in selection.fadeGraphics)
		{
			if (fade != null)
			{
				fade.gameObject.SetActive(state);
			}
		}
	}

	/// <summary>
	/// 0: the vertical scrollbar shows; 1: it is hidden.
	/// </summary>
	public void SetOption(int option)
	{
		Scrollbar scrollbar = scrollRect.verticalScrollbar;
		if (scrollbar != null)
		{
			// Any value other than 0 hides the scrollbar, not only 1.
			scrollbar.gameObject.SetActive(option == 0);
		}
	}

	/// <summary>
	/// Colour of the fades, which should match the background behind the list.
	/// </summary>
	public void SetFadeColor(Color color)
	{
		if (fadeGraphics == null)
		{
			return;
		}
		foreach (Graphic fade in fadeGraphics)
		{
			if (fade != null)
			{
				fade.color = color;
			}
		}
	}

	public void SetSpacing(float spacing)
	{
		// Either layout direction works. If the content has no layout group, the spacing is
		// ignored.
		HorizontalOrVerticalLayoutGroup layout = contentArea.GetComponent<HorizontalOrVerticalLayoutGroup>();
		if (layout != null)
		{
			layout.spacing = spacing;
		}
	}

	/// <summary>
	/// Scrolls the list: 1 to the top, 0 to the bottom.
	/// </summary>
	public void SetScrollValue(float value)
	{
		// Values outside 0..1 are clamped, so the list never scrolls past its ends.
		scrollRect.verticalNormalizedPosition = Mathf.Clamp01(value);
	}

	/// <summary>
	/// Makes the toggles put into the list one group (APEXToggle.CreateInstance joins the group of its parent).
	/// </summary>
	public void MakeToggleGroup(bool allowSwitchOff)
	{
		ToggleGroup group = contentArea.gameObject.AddOrGet<ToggleGroup>();
		group.allowSwitchOff = allowSwitchOff;
	}

	/// <summary>
	/// Shows the "no results" label when the list is empty. Items destroyed this frame are gone only at
	/// its end, so the list is checked on the next frame.
	/// </summary>
	public void CheckForNoResults()
	{
		checkNoResults = true;
	}

	private void Update()
	{
		if (!checkNoResults)
		{
			return;
		}
		// Cleared first, so several requests in one frame give a single check.
		checkNoResults = false;

		// Without a label there is nothing to show, but the request is still used up.
		if (noResults != null)
		{
			bool empty = true;
			for (int i = 0; i < contentArea.childCount; i++)
			{
				// Only a child's own active flag counts. A list whose children are all
				// deactivated, e.g. filtered out, shows "no results".
				if (contentArea.GetChild(i).gameObject.activeSelf)
				{
					empty = false;
					break;
				}
			}
			noResults.SetActive(empty);
		}
	}
}
