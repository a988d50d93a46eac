/*
 * Lets the user drag an object path out of a scrolling UI list into the scene. While the pointer
 * is over UI, drag events are passed to the parent ScrollRect. The first drag event off UI starts
 * placement once, either in the active 2D sketch or through the camera controller. Pointer up
 * reports the path to the PO controller and runs the onPointerUp callback. Hovering turns on a
 * child outline, which stays on while the item is selected.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityEngine;
public class DragAndDropUI : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    public string path;

    [HideInInspector] public bool isDragging;
    private ScrollRect scrollRect;
    public Action onPointerUp;
    public Action onDrag;
    private APEXButton apexButton;
    [HideInInspector]public bool isSeleceted;
    /// <summary>
    /// Reset to true on each begin drag and cleared after the first drag event off UI, so placement
    /// starts only once per drag.
    /// </summary>
    private bool onDragStart = true;
    /// <summary>
    /// Holds the result of RemoveDropRequest from the start of placement; when it is true, pointer
    /// up hides the PO controller.
    /// </summary>
    private bool hadInsertRequest;
    /// <summary>
    /// True from begin drag until the drag leaves UI or ends, so other code can tell list scrolling
    /// apart from object placement.
    /// </summary>
    public bool didUIScroll { get; private set; }
	private POController POController
	{
		get
		{
			return MainSystem.shared.poController;
		}
	}
	
    protected override void Start()
    {
        scrollRect = GetComponentInParent<ScrollRect>();
        apexButton = GetComponent<APEXButton>();
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        hadInsertRequest = false;
        isDragging = true;
        onDragStart = true;
        didUIScroll = true;
        scrollRect.OnBeginDrag(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // With no callback assigned, nothing here runs, not even the reset of isDragging and
        // hadInsertRequest.
        if (onPointerUp != null)
        {
            POController.InformOpeningType(path);
            onPointerUp();
            if (hadInsertRequest)
            {
	            POController.Hide();
            }
            hadInsertRequest = false;
            isDragging = false;
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        var camController = CameraController.self;
        var isOverUI = camController.IsOverUI();

        if (isDragging && !isOverUI)
        {
            if (onDragStart)
            {
                didUIScroll = false;
                hadInsertRequest = POController.RemoveDropRequest();
                if (camController.sketch.isActive)
                {
                    // Only the stairs check uses the lowercased path; the door and window check
                    // gets the path unchanged.
                    var path2dObject = path.ToLower();
                    if (OpeningHandler.IsDoorOrWindowPath(path))
                    {
                        camController.sketch.SetCreateOpeningSystems(path);

                    }
                    else if (path2dObject.Contains("stairs"))
                    {
                        camController.sketch.GenerateStairDroppable(path);
                    }
                    else
                    {
                        camController.sketch.GenerateObject2DDroppable(path);
                    }
                    camController.isDragAndDroppingObject = true;
                }
                else
                {
                    camController.DropCurrentObjectIfNotSelected();
                    camController.InformDragObject(path);
                }
                onDragStart = false;
            }
        }
        else if (isDragging & isOverUI)
        {
            scrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        didUIScroll = false;
        scrollRect.OnEndDrag(eventData);
        // The camera controller is told the drag finished only while isDragging is still set.
        if (isDragging)
        {
            CameraController.self.InformDragObjectFinished();
        }
        else
        {

            return;
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (GetComponentInChildren<NicerOutline>() != null)
        {
            NicerOutline outline = GetComponentInChildren<NicerOutline>();
            if (!outline.enabled)
            {
                outline.enabled = true;
            }
        }
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (GetComponentInChildren<NicerOutline>() != null)
        {
            NicerOutline outline = GetComponentInChildren<NicerOutline>();
            if (outline.enabled)
            {
                // The outline stays on for a selected item.
                outline.enabled = (isSeleceted);
            }
        }

        if (!isSeleceted)
        {
            apexButton.ForceStateUpdate(APEXSelectState.Normal);
        }
    }
}
