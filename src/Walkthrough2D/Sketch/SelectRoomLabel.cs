/*
 * Selection behaviour for a room label. The handle list lives on the select attached to the
 * room-name label, so the selects that reach that label share one list. Calling Show on an already
 * selected label starts editing its text. Otherwise Show marks the label selected, selects the
 * room's labels on other floors, attaches a highlight, and builds rotate, move and resize handles.
 * Hide restores the stored text when the cross button is touched, and stops editing and closes an
 * open room-type menu unless the menu button is under the pointer. The label stays selected while
 * the room still reports a selected label or the menu button was hit; otherwise its handles are
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D;
using Button = UnityEngine.UI.Button;
using Input = UnityEngine.Input;

namespace Walkthrough2D.Sketch
{
public sealed class SelectRoomLabel : ISelect
{
	private W2DStructure _sketcher;
	private RoomLabelBase _roomLabel;
	private List<HandleWidget> _widgets;

	public RoomLabelBase iRoomLabel
	{
		get { return _roomLabel; }
	}

	public bool isSelected { get; private set; }

	public List<HandleWidget> widgets
	{
		// Routed through RoomNameSelector, which casts the name label's select with "as" and gives
		// null when that select is another type.
		get { return RoomNameSelector()._widgets; }
		set { RoomNameSelector()._widgets = value; }
	}

	public string name
	{
		get
		{
			Selectable selectable = _roomLabel.roomLabel.GetSelectable();
			// Returns the literal text "null" when the label has no selectable.
			return (selectable == null) ? "null" : selectable.name;
		}
	}

	public SelectRoomLabel(W2DStructure sketcher, RoomLabelBase roomLabel)
	{
		_sketcher = sketcher;
		_roomLabel = roomLabel;
		isSelected = false;
	}

	public RoomLabel RoomNameLabel()
	{
		return _roomLabel.roomLabel;
	}

	public SelectRoomLabel RoomNameSelector()
	{
		return RoomNameLabel().GetSelectable().select as SelectRoomLabel;
	}

	public void Show()
	{
		if (isSelected)
		{
			_roomLabel.EditLabel();
			return;
		}

		// Checked before isSelected is set. When the room already reports a selected label, Show
		// only marks itself selected and adds no highlight or handles.
		bool isSelectedFromOtherFloor = _roomLabel.room.IsLabelSelected(null);
        isSelected = true;
        
        if (isSelectedFromOtherFloor) {
            // Means this label is already selected from area selection. Why? Because, select room label derived from Area or Room are the same.
            // So don't add again !
            return;
        }

        _roomLabel.room.SelectAllLabels(_sketcher); // Select on other floors
		RoomLabel roomLabel = this.RoomNameLabel();
		IHighlight highlight = new HighlightRoomLabel(roomLabel);
		// The highlight becomes a new selectable on the label's entity and is added to the
		// structure's selectables, where deselection passes can hide it.
		Selectable selectable = roomLabel.entity.AddSelectable(highlight);
		_sketcher.selectables.Add(selectable);

		// Adding widgets
		widgets = new List<HandleWidget>();
		// Same layout as image handles: rotate at (0,0), move at (0.5,0) and resize at (1,0). All
		// three are always built here.
		for (int i = 0; i < 3; ++i)
		{
			WidgetType widgetType;
			Vector2 ratioPosition;
			Color color = UITheme.Colors.scene_widgets.color;

			if (i == 0)
			{
				widgetType = WidgetType.Rotate;
				ratioPosition = new Vector2(0, 0);
			}
			else if (i == 1)
			{
				widgetType = WidgetType.Move;
				ratioPosition = new Vector2(0.5f, 0);
			}
			else
			{
				widgetType = WidgetType.Resize;
				ratioPosition = new Vector2(1, 0);
			}

			HandleWidget widget = HandleWidget.Create(widgetType);
			widget.GetTransform().SetParent(_sketcher.widgetHolder.transform);
			widget.SetWidgetColor(color);
			widget.AddWidgetOnStructure(_sketcher);
			widget.AddSelectableOnMovementWidgetOnStructure(_sketcher, false);

			LabelWidgetUpdater updater = widget.go.GetComponent<LabelWidgetUpdater>();
			updater.roomLabel = _roomLabel.roomLabel;
			updater.handle = widget;
			updater.placementRatio = ratioPosition;
			updater.rotateWithLabel = (widgetType == WidgetType.Rotate || widgetType == WidgetType.Resize);

			// In preview mode the handle's selection goes to the shared main structure; otherwise
			// it goes to this structure.
			ISelect widgetSelect = new SelectWidget(MainSystem.shared.preview.isOnPreviewMode
				? MainSystem.shared.w2dStructure : _sketcher, widget.GetSelectable());

			BaseEntity entity = widget.entity;
			entity.AddSelectable(widgetSelect);

			// Adding movable
			IMovable movable = null;
			if (widgetType == WidgetType.Move)
				movable = new LabelMoveWidget(_roomLabel, widget);
			else if (widgetType == WidgetType.Rotate)
				movable = new LabelRotateWidget(_roomLabel, widget);
			else if (widgetType == WidgetType.Resize)
				movable = new LabelResizeWidget(_roomLabel, widget);

			if (movable != null)
				entity.AddSelectable(movable);

			widget.Show(true);
			widgets.Add(widget);
			_sketcher.widgets.Add(widget);
		}
	}

    private bool IsMousePtInBtn(Button btn) {
	    if (btn == null) {
	        return false;
	    }

	    var btnRT = btn.GetComponent<RectTransform>();
	    try {
            // The touch point is made relative to the button's position and divided by the canvas
            // scale factor before the rect test. For example, a touch at (120,40) with the button
            // at (100,30) and scale 2 gives (10,5).
            Vector2 localMousePosition = ApexTouch.touchPos;
	        localMousePosition -= (Vector2)btnRT.position;
	        localMousePosition /= UIHelper.canvasScaleFactor;

	        // Using the Button's RectTransform to check if the mouse position is over the button.
	        return btnRT.rect.Contains(localMousePosition);
	    } catch (IndexOutOfRangeException) {
	        UnityEngine.Debug.LogError("Something went wrong on room label selection.");
	        return false;
	    }
	}

	public void Hide()
    {
        Button crossButton = _roomLabel.GetCrossButton();
        Button menuButton = _roomLabel.menuButton;

        // The stored text is put back only on the frame a touch begins over the cross button.
        if (crossButton != null && ApexTouch.touchBegan && IsMousePtInBtn(crossButton)) {
            _roomLabel.editLabelInputField.inputField.text = _roomLabel.GetStoredText();
        }

        bool isMouseInMenuBtn = IsMousePtInBtn(menuButton);

	    if (!isMouseInMenuBtn) {
            _roomLabel.StopLabelEdit();

            var viewHandler = SelectionMenuManager.Instance.currentViewHandler;
            if (viewHandler != null && viewHandler.viewHandlerName.Equals("RoomType")) {
                UnityEngine.Debug.Log("Room Type ViewHandler selected");
                SelectRoomTypeDelegatesHandler.OnRoomTypeClose(viewHandler);
                SelectionMenuManager.Instance.HideCurrentViewHandler();
            }
        }

        // Keeps the label selected by re-selecting on all floors, and returns before the handles
        // are destroyed and isSelected is cleared.
        if (_roomLabel.room.IsLabelSelected(_sketcher) || isMouseInMenuBtn)
        {
            _roomLabel.room.SelectAllLabels(_sketcher); // Select on other floors too !
            return;
        }

        if (widgets != null)
		{
			foreach (HandleWidget widget in widgets)
			{
				MonoBehaviour.Destroy(widget.GetGameObject());
			}
			// Sets the shared list on the name-label selector to null.
			widgets = null;
		}
		isSelected = false;
	}
}
}
