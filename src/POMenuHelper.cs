/*
 * Wraps one tab toggle made from a prefab, tied to a POType and to the content panel its buttons
 * fill. Create builds the toggle, themes it and joins the parent's ToggleGroup. It also wires
 * OnToggle, which calls the callback when the tab turns on and clears the content panel when it
 * turns off. FolderNameToType maps folder names to POType values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class POMenuHelper
{
	public Text text { get; private set; }
	public POType type { get; private set; }

	public RectTransform content { get; private set; }
	public APEXToggle apexToggle { get; private set; }

	/// <summary>
	/// Static and overwritten by every Create with the prefab's LayoutElement minWidth; POFurniture
	/// reads it to size the tab bar.
	/// </summary>
	public static float tabWidth = 60;

	private const string PO_TAB_PREFAB = "UI_v2/PlaceObjects/POUI/POTab";
	private Action<POType> callback;
	private LayoutElement toggleLE;

	public static POMenuHelper Create(RectTransform _content, Transform _parent, POType _type, Action<POType> _callback = null, string _label = "")
	{
		var go = UnityEngine.Object.Instantiate<GameObject>(Resources.Load<GameObject>(PO_TAB_PREFAB));
		go.transform.SetParent(_parent);
		go.transform.localScale = Vector3.one;

		tabWidth = go.GetComponent<LayoutElement>().minWidth;

		var toggle = go.GetComponent<APEXToggle>();
		ApplyButtonTheme.ApplyTabToggleColor(toggle);
		toggle.RemoveNavigationMode();
		// Joining the parent's ToggleGroup makes turning one tab on turn the others off, and each
		// of those runs OnToggle with false.
		toggle.group = _parent.GetComponent<ToggleGroup>();

		var txt = go.transform.FindObject<Text>("Text");
		txt.text = _label;
		ApplyTextTheme.ApplyB2(txt);

		var helper = new POMenuHelper
		{
			apexToggle = toggle,
			content = _content,
			type = _type,
			text = txt
		};


		// Must run before the listener is added, because OnToggle uses the LayoutElement cached
		// here.
		helper.Initialize();

		helper.SetIcon(_type);

		helper.SetCallBack(_callback);
		toggle.onValueChanged.AddListener(helper.OnToggle);

		return helper;
	}

	public static void SetToggle(APEXToggle toggle, bool isOn)
	{
		toggle.isOn = isOn;
	}

	void Initialize()
	{
		toggleLE = apexToggle.GetComponent<LayoutElement>();
	}

	/// <summary>
	/// When a tab switches, the old tab's off event clears the shared content panel, and the new
	/// tab's callback starts refilling it.
	/// </summary>
	public void OnToggle(bool isOn)
	{
		if (isOn)
		{
			if (callback != null)
			{
				callback(type);
			}
		}
		else
		{
			ResetContent();
		}

		// The focused tab gets a minimum height of 70 instead of 60.
		SetLayOutElement(apexToggle.isOn);

	}

	/// <summary>
	/// Destroys every child of the content panel, which all tabs share, not just this tab's
	/// buttons.
	/// </summary>
	public void ResetContent()
	{
		foreach (Transform con in content.transform)
		{
			UnityEngine.Object.Destroy(con.gameObject);
		}
	}

	/// <summary>
	/// Puts every content button back to the Normal state; each child is expected to carry an
	/// APEXButton.
	/// </summary>
	public void ResetConetentToggle()
	{
		foreach (Transform trans in content.transform)
		{
			var btn = trans.GetComponent<APEXButton>();
			btn.ForceStateUpdate(APEXSelectState.Normal);
		}
	}

	public void ShowText(bool show)
	{
		text.gameObject.SetActive(show);
	}

	public void SetIconPosition(Vector2 position, Vector2 pivot, UIAnchor anchorType = UIAnchor.MIDCENTER)
	{
		var iconTR = apexToggle.transform.Find("Icon").GetComponent<RectTransform>();
		iconTR.anchoredPosition = position;
		iconTR.ChangeAnchor(anchorType, pivot);
	}

	private void SetCallBack(Action<POType> _callback)
	{
		callback = _callback;
	}

	private void SetLayOutElement(bool isFocus)
	{
		toggleLE.minHeight = isFocus ? 70 : 60;
	}

	protected void SetIcon(POType _type)
	{
		Sprite sprite = null;
		// A type with no case leaves the sprite null.
		switch (_type)
		{
			case POType.BATHROOM:
				sprite = UITheme.bathroom.sprite;
				break;
			case POType.BED:
				sprite = UITheme.bed2.sprite;
				break;
			case POType.ELECTRICAL:
				sprite = UITheme.electricals.sprite;
				break;
			case POType.FURNITURE:
				sprite = UITheme.other.sprite;
				break;
			case POType.KITCHEN:
				sprite = UITheme.fridge.sprite;
				break;
			case POType.LIVINGROOM:
				sprite = UITheme.sofa.sprite;
				break;
			case POType.MADE:
				sprite = UITheme.made.sprite;
				break;
			case POType.PILLARS:
				sprite = UITheme.columns.sprite;
				break;
			case POType.STAIRS:
				sprite = UITheme.stairs.sprite;
				break;
			case POType.DOOR:
				sprite = UITheme.door.sprite;
				break;
			case POType.WINDOW:
				sprite = UITheme.window.sprite;
				break;
			case POType.ROOMLABEL:
				sprite = UITheme.advancedsettings.sprite;
				break;
			case POType.PREVIEWSETUP:
				sprite = UITheme.preview.sprite;
				break;
			case POType.NONE:
				sprite = UITheme.image.sprite;
				break;
		}

		var icon = apexToggle.transform.Find("Icon").GetComponent<Image>();
		icon.sprite = sprite;
		icon.color = Color.white;
	}

	/// <summary>
	/// Names are checked in order with Utils.StrSame, and the first match wins. Any unknown name
	/// gives POType.NONE.
	/// </summary>
	public static POType FolderNameToType(string folderName)
	{
		if (Utils.StrSame(folderName, "Bathroom"))
		{
			return POType.BATHROOM;
		}
		else if (Utils.StrSame(folderName, "Bedroom"))
		{
			return POType.BED;
		}
		else if (Utils.StrSame(folderName, "Electrical"))
		{
			return POType.ELECTRICAL;
		}
		else if (Utils.StrSame(folderName, "Furniture"))
		{
			return POType.FURNITURE;
		}
		else if (Utils.StrSame(folderName, "Kitchen"))
		{
			return POType.KITCHEN;
		}
		else if (Utils.StrSame(folderName, "Living Room"))
		{
			return POType.LIVINGROOM;
		}
		else if (Utils.StrSame(folderName, "Made.com"))
		{
			return POType.MADE;
		}
		else if (Utils.StrSame(folderName, "Pillars and Beams"))
		{
			return POType.PILLARS;
		}
		else if (Utils.StrSame(folderName, "Stairs"))
		{
			return POType.STAIRS;
		}
		else if (Utils.StrSame(folderName, "Doors"))
		{
			return POType.DOOR;
		}
		else if (Utils.StrSame(folderName, "Window"))
		{
			return POType.WINDOW;
		}
		return POType.NONE;
	}

}
