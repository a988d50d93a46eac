/*
 * Drives a minimap panel that switches between a shrinked and an expanded rectangle and lists one
 * toggle per floor. Initialize must run first: it stores the two rect variants, snaps the panel to
 * the shrinked rect, and sets up the resize button and the floor selector. SetSize changes the
 * size. It is called by the resize button, and by Update when a click lands outside the panel
 * while it is expanded. It refreshes floor button visibility and selection before resizing. Floor
 * toggles report the chosen floor through each floor's callback and through selectedFloorName.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class MinimapUIHandler : MonoBehaviour
{
	/// <summary>
	/// Tracks pointer state over the outline image: entering enables wheel zoom, pressing enables
	/// mouse panning, and leaving clears both. While the pointer is inside, IsKeyCodeAllowed
	/// returns false. The area is registered with InputExtension only while it is enabled.
	/// </summary>
	public class PanZoomArea : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IAllowKeycode
	{
		public bool CanZoomWheel { get; private set; }
		public bool CanMousePan { get; private set; }

		private void OnEnable()
		{
			InputExtension.AddKeycodeInterface(this);
		}

		private void OnDisable()
		{
			InputExtension.RemoveKeycodeInterface(this);
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			CanMousePan = true;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			CanZoomWheel = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			CanZoomWheel = false;
			CanMousePan = false;
		}

		public bool IsKeyCodeAllowed()
		{
			return !CanZoomWheel;
		}
	}

	public class FloorViewData
	{
		public string name;
		public Action onFloorClicked;
	}

	/// <summary>
	/// Screen areas where a click does not collapse the expanded minimap: the minimap holder and
	/// the toggle.
	/// </summary>
	private RectTransform[] insideRect;

	public PanZoomArea panZoomArea { get; private set; }
	public string selectedFloorName { get; private set; }
	private APEXToggle minimapToggle = null;

	public RectTransform minimapHolder;
	public RectTransform areaHolder;

	public RectTransform floorButtonHolder;
	private VerticalSelection floorSelector;

	public Func<bool> getFloorButtonVisibleState;
	public Func<string> getCurrentFloorName;

	public Image outline;

	public const int SHRINKED = 0;
	public const int EXPANDED = 1;
	private const int RECT_VARIANT_COUNT = 2;

	public RectVariants rectVariants { get; private set; }
	public int variantRectIndex => currentRectIndex;
	/// <summary>
	/// Index into rectVariants and resizeButtonSprite; it stays -1 until Initialize sets it to
	/// SHRINKED.
	/// </summary>
	private int currentRectIndex = -1;

	public APEXButton resizeButton;
	[SerializeField] private Sprite[] resizeButtonSprite;

	private bool isInitialized = false;

	public void Initialize(RectVariants referenceVariants, APEXToggle toggleTrigger)
	{
		if (referenceVariants == null)
		{
			Debug.LogError("Variant should not be null");
			return;
		}

		// Exactly two variants are required because indices 0 and 1 select them and
		// OnResizeClicked cycles modulo two; on failure the handler stays uninitialized.
		if (referenceVariants.Count != RECT_VARIANT_COUNT)
		{
			Debug.LogError("Reference Variants are assumed to only have shrinked and expanded rects");
			return;
		}

		currentRectIndex = SHRINKED;
		rectVariants = referenceVariants;
		isInitialized = true;
		minimapToggle = toggleTrigger;

		panZoomArea = outline.gameObject.AddOrGet<PanZoomArea>();
		insideRect = new RectTransform[] { minimapHolder, minimapToggle.transform as RectTransform };

		// Snaps to the shrinked rect without animation and shows the matching button sprite.
		ResizeHolders(false);

		resizeButton.onClick.AddListener(OnResizeClicked);
		resizeButton.RemoveNavigationMode();

		ColorBlock colorBlock = ColorBlock.defaultColorBlock;
		colorBlock.BindOutlineColorBlock();
		NicerOutline buttonOutline = resizeButton.transform.parent.GetComponent<NicerOutline>();
		APEXButton.ListenButtonStateForOutline(resizeButton, colorBlock, buttonOutline);
		resizeButton.BindSelectableColor();

		outline.Bind_Get_MAIN_Background();

		floorSelector = VerticalSelection.CreateInstance(floorButtonHolder, 1);
		floorSelector.SetFadeColor(Color.white);
		floorSelector.MakeToggleGroup(false);

		var image = floorButtonHolder.GetComponent<Image>();

		if (image != null)
		{
			image.enabled = false;
		}

		image = floorSelector.GetComponent<Image>();

		if (image != null)
		{
			image.enabled = false;
		}

		image = floorSelector.ScrollRect.GetComponent<Image>();

		if (image != null)
		{
			image.enabled = false;
		}
	}

	public void CreateFloorButtons(ICollection<FloorViewData> floors)
	{
		var floorContents = floorSelector.contentArea;

		// Old buttons are cleared and visibility is refreshed before the count check, so a list
		// with zero or one floor leaves an empty selector.
		floorContents.DestroyChildren();
		UpdateFloorButtonPresence();

		if (floors.Count <= 1)
		{
			return;
		}

		foreach (var floor in floors)
		{
			string floorName = floor.name;

			APEXToggle button = APEXToggle.CreateInstance(floorContents, floorName);
			button.name = floorName;
			button.textContent.alignment = TextAnchor.MiddleCenter;
			button.onValueChanged.AddListener((on) =>
			{
				// Events with false are ignored, so only turning a toggle on records the name and
				// invokes that floor's callback.
				if (!on)
					return;
				selectedFloorName = button.name;
				floor.onFloorClicked.Invoke();
			});
		}
		

		if (floorSelector != null)
			floorSelector.SetScrollValue(1);
	}

	public void SelectFloorWithName(string floorName)
	{
		if (string.IsNullOrEmpty(floorName))
			return;
		if (!gameObject.activeSelf)
			return;
		if (!floorButtonHolder.gameObject.activeSelf)
			return; 

		var content = floorSelector.contentArea;

		// Matches by GameObject name, which CreateFloorButtons sets to the floor name, and stops
		// at the first match.
		for (int i = 0; i < content.childCount; i++)
		{
			var button = content.GetChild(i).GetComponent<APEXToggle>();

			if (button == null)
				continue;

			if (button.name == floorName)
			{
				selectedFloorName = button.name;
				button.isOn = true;
				break;
			}
		}
	}

	private void UpdateFloorButtonPresence()
	{
		if (getFloorButtonVisibleState != null)
		{
			floorButtonHolder.gameObject.SetActive(getFloorButtonVisibleState());
		}
		else
		{
			Debug.LogError("Unable to set Floor Buttons Visibility");
		}
	}

	private void ResizeHolders(bool isAnimating = false)
	{
		if (!isInitialized)
		{
			Debug.LogError("Unable to Resize without initialization");
			return;
		}

		int currentStateIndex = currentRectIndex;
		// resizeButtonSprite needs an entry for each index, 0 and 1.
		var newSprite = resizeButtonSprite[currentStateIndex];

		resizeButton.image.sprite = newSprite;
		resizeButton.transform.parent.GetComponent<Image>().sprite = newSprite;

		if (isAnimating)
		{
			rectVariants.AnimateRectToVariant(minimapHolder, currentStateIndex);
		}
		else
		{
			rectVariants.AssignRectFromVariant(minimapHolder, currentStateIndex);
		}
	}

	private void OnResizeClicked()
	{
		// Alternates the index: 0 becomes 1 and 1 becomes 0.
		SetSize((currentRectIndex + 1) % RECT_VARIANT_COUNT);
	}

	public void SetSize(int sizeIndex, bool doAnimation = true)
	{
		if (sizeIndex == currentRectIndex)
		{
			return;
		}

		// Expanding clears the camera controller's selection first.
		if (sizeIndex == EXPANDED)
		{
			CameraController.self.Deselect();
		}

		currentRectIndex = sizeIndex;

		if (floorSelector != null)
			floorSelector.SetScrollValue(1);

		SelectFloorWithName(getCurrentFloorName());

		UpdateFloorButtonPresence();
		SelectFloorWithName(getCurrentFloorName());
		ResizeHolders(doAnimation);
	}

	private void Update()
	{
		// While expanded, a left click whose screen position is outside every rect in insideRect
		// shrinks the panel with animation.
		if (currentRectIndex == EXPANDED && Input.GetMouseButtonDown(0))
		{
			bool shouldClose = true;

			for (int iteration = 0; iteration < insideRect.Length; iteration++)
			{
				if (RectTransformUtility.RectangleContainsScreenPoint(insideRect[iteration], Input.mousePosition))
				{
					shouldClose = false;
					break;
				}
			}

			if (shouldClose)
			{
				SetSize(SHRINKED);
			}
		}
	}
}
