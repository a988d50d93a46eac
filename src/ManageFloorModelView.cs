/*
 * Drives a panel for reordering floors: Start builds the Cancel and Save footer buttons, styles
 * the header and close button, and Save sends the floor browser's current storey order to
 * Storey.RearrangeStoreys and then shows a short "Saved" popup. Each frame, unless an item is
 * being dragged, Update raycasts the UI under the pointer and switches between two modes: pointing
 * at a reorder icon enables the ReorderableListElement components and disables the ScrollRectEvent
 * components, and pointing elsewhere does the reverse. The isReorderable and isScrolling fields
 * carry this mode between frames.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ManageFloorModelView : MonoBehaviour
{
    [SerializeField]
    private ButtonOptionView footerButtons;

    [SerializeField]
    private FloorBrowseView floorBroswerView;

    [SerializeField]
    private Image headerBG;
    [SerializeField]
    private Text headerText;
    [SerializeField]
    private APEXButton closeButton;
    [SerializeField]
    private Sprite _tickSprite;

    public FloorBrowseView FloorBrowser { get { return floorBroswerView; } }

    /// <summary>
    /// Falls back to loading the tick image from Resources the first time it is read, and caches it
    /// in the serialized field so later reads skip the load.
    /// </summary>
    private Sprite tickSprite { get { return _tickSprite ?? (_tickSprite = Resources.Load<Sprite>("Images/DefaultUI/tick")); } }

    public Action onSaveClicked;
    public Action onCancelClicked;

    /// <summary>
    /// The value last pushed to every ReorderableListElement by ApplyReorderableState; it also goes
    /// to elements the browser rebuilds later.
    /// </summary>
    private bool isReorderable = true; 

    /// <summary>
    /// onClick is left unset if onCancelClicked is null when this runs in Start. When it is set,
    /// the lambda reads the field at click time, so a later reassignment to another action is still
    /// honoured.
    /// </summary>
    ButtonOptionView.OptionData CreateCancel()
    {
        var cancel = new ButtonOptionView.OptionData();
        cancel.label = "Cancel";
        if (onCancelClicked != null)
        {
            cancel.onClick = () =>
            {
                onCancelClicked();
            };
        }

        return cancel;
    }

    /// <summary>
    /// The external onSaveClicked callback runs before the internal OnSaveClicked, so listeners see
    /// the old storey order.
    /// </summary>
    ButtonOptionView.OptionData CreateSave()
    {
        var cancel = new ButtonOptionView.OptionData();
        cancel.label = "Save";
        cancel.onClick = () =>
        {
            if (onSaveClicked != null)
            {
                onSaveClicked();
            }

            OnSaveClicked();
        };

        return cancel;
    }

    void Awake()
    {
        // Re-applies the current reorderable flag whenever the browser rebuilds its list, because
        // new elements would otherwise keep their own enabled state.
        floorBroswerView.onShowUpdatedFloorList += ApplyReorderableState;
    }

    // Use this for initialization
    void Start()
    {
        var footerOptions = new List<ButtonOptionView.OptionData>
        {
            CreateCancel(), CreateSave()
        };

        footerButtons.AddOptions(footerOptions);
        footerButtons.Show();

        // The cancel item is found by its label text, so renaming "Cancel" in CreateCancel would
        // also drop its warning styling here.
        foreach (var footerItem in footerButtons.createdItems)
        {
            if(footerItem.text.text == "Cancel")
            {
                footerItem.button.BindSelectableWarning(); 
            }
            footerItem.text.fontSize = 30;
        }

		// This lambda reads onCancelClicked at click time and does not check it for null.
		closeButton.onClick.AddListener(()=> { onCancelClicked(); });
        closeButton.BindSelectableColor();
        BindCloseIconColor(closeButton);
        closeButton.ForceStateUpdate(APEXSelectState.Normal);
       
        headerText.text = "Manage floors";
        headerText.ApplyH1();
        headerText.color = Color.white;
        headerBG.Bind_Get_MAIN_Background();

        // Start subscribes to the enclosing ExpandPopup's close event, if there is one, and
        // OnCloseClean removes the subscription once the popup has finished closing.
        var expandPopup = GetComponentInParent<ExpandPopup>();
        if (expandPopup != null)
        {
            expandPopup.onFinishClose += OnCloseClean;
        }
    }

    private static void BindCloseIconColor(APEXButton targetCloseButton)
    {
        var colors = targetCloseButton.colors;
        // Expects the close button's first child to carry the icon Graphic that follows the
        // button's colour states.
        APEXButton.AttachIconContent(targetCloseButton, colors, targetCloseButton.transform.GetChild(0).GetComponent<Graphic>());
    }

    void OnCloseClean()
    {
        var expandPopup = GetComponentInParent<ExpandPopup>();
        if (expandPopup != null)
        {
            expandPopup.onFinishClose -= OnCloseClean;
        }
    }

	public void OnSaveClicked()
    { 
        // The order comes straight from the browser's current list, so whatever the user has
        // dragged so far is what gets saved.
        Storey.RearrangeStoreys(FloorBrowser.GetStoreyOrder(), true, true);

        PopupUtility.Show(new PopupUtility.PopupParameters
        {
            iconSprite = tickSprite,
            description = "Saved",
            windowWidth = 350,
            autoHideDur = 1
        });
    }

    /// <summary>
    /// Trace: the pointer is over a row but not its icon, so isScrolling becomes true; if
    /// isReorderable was true the two are equal, so isReorderable turns false and the elements are
    /// disabled. If the next hit is an icon, the method returns early with reordering on and
    /// scrolling off. With no hits at all, the previous state is kept.
    /// </summary>
    private void Update()
    {
        // While an item is grabbed, the mode is frozen so a drag isn't cut off when the pointer
        // leaves the icon.
        if (floorBroswerView.hasGrabbedItem) return;

        var results = UIHelperExtensions.RaycastAll(EventSystem.current, null);
        foreach (var result in results)
        {
            var isOverIcons = floorBroswerView.reorderableIcons.Contains(result.gameObject);

            if (isOverIcons)
            {
                isScrolling = false;

                isReorderable = !isScrolling;

                EnableScrollRectEvent(false);

                ApplyReorderableState();

                return;
            }
            else
            {
                EnableScrollRectEvent(true);

                isScrolling = true;
            }
        }

        // The flags already disagree, which means the state is applied; this skips the child
        // search on most frames.
        if(isReorderable != isScrolling) return;

        isReorderable = !isScrolling;

        ApplyReorderableState();
    }

    /// <summary>
    /// GetComponentsInChildren without includeInactive skips inactive objects, so hidden elements
    /// keep their old enabled state until the next apply.
    /// </summary>
    void ApplyReorderableState()
    {
        foreach(var rleElement in GetComponentsInChildren<ReorderableListElement>())
        {
            rleElement.enabled = isReorderable;
        }
    }

    void EnableScrollRectEvent(bool isScrollable)
    {
        foreach(var scrollRectEvent in GetComponentsInChildren<ScrollRectEvent>()) 
        {
            scrollRectEvent.enabled = isScrollable;
        }
    }

    /// <summary>
    /// Set to true when the last raycast hit is not a reorder icon; serialized, so it can be seen
    /// in the inspector.
    /// </summary>
    [SerializeField]
    private bool isScrolling;
}
