/*
 * Drives the floor-management popup, where storeys can be renamed, reordered by dragging and
 * deleted. The popup view is found in the scene or built from a prefab on demand, wired to this
 * controller's handlers each time it opens, and destroyed when it closes. Name edits and reorders
 * are tracked as unsaved changes. Save applies the names and refreshes the level and room menus,
 * while Cancel asks for confirmation when anything has changed. Deletes take effect at once, after
 * their own confirmation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ManageFloorController : MonoBehaviour
{
	private ManageFloorModelView m_modelView;
	
	private FloorView selectedFloorView; 

	private bool hasEditedOrder = false;
	private HashSet<FloorView> editedFloorNames = new HashSet<FloorView>();
	private bool hasEditedFloorNames => editedFloorNames.Count > 0; 

	public ManageFloorModelView floorModelView => modelView;

	private ManageFloorModelView modelView
	{
		get
		{
			// Unity's overloaded null check also treats a destroyed view as null, so after the
			// popup is destroyed on close, the next access finds or builds a fresh one.
			if (m_modelView == null)
			{
				m_modelView = FindObjectOfType<ManageFloorModelView>();
				if (m_modelView == null)
				{
					var resourcePrefab = Resources.Load<GameObject>("UI/ManageFloorPopup");
					GameObject view = Instantiate(resourcePrefab);
					m_modelView = view.GetComponent<ManageFloorModelView>();
					m_modelView.gameObject.SetActive(false);
					QueuedPopupViews.SetChild(m_modelView.transform);
					m_modelView.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				}
			}

			return m_modelView;
		}
	}

	public void OpenMangeFloorScreen()
	{
		var view = modelView.GetComponent<PopupView>();

		// The view is destroyed when it closes, so each opening gets a new view and a new set of
		// listeners.
		view.onFinishClose += () =>
		{
			Destroy(view.gameObject);
		};
		selectedFloorView = null;
		RemovedHasChangedInfo();
		QueuedPopupViews.ShowTarget(view, true);
		// AddListener reads m_modelView directly, so it relies on the modelView getter having run
		// above.
		AddListener();
		modelView.FloorBrowser.ShowFloorView();
		CameraController.self.minimap.DoMinimapToggle(false);
		CameraController.self.bottomUIController.SetMinimapToggleValueNoListener(false);
	}

	private void AddListener()
	{
		m_modelView.onCancelClicked += OnCancelClicked;
		m_modelView.onSaveClicked += ApplyEdittedFloors;

		m_modelView.FloorBrowser.onDeleteClicked += OnFloorDelete;
		m_modelView.FloorBrowser.onEditClicked += OnFloorEdit;
		m_modelView.FloorBrowser.onEditDoneClicked += OnFloorEditDone;

		m_modelView.FloorBrowser.reorderableList.OnElementDropped.AddListener(OnElementDropped);
		m_modelView.FloorBrowser.reorderableList.OnElementGrabbed.AddListener(OnElementGrabbed);
	}

	private void OnCancelClicked()
	{
		TryAddEditedSelectedFloor();
		// With no unsaved changes the popup just closes; otherwise a confirmation offers to leave
		// or to save first.
		if (!(hasEditedOrder || hasEditedFloorNames))
		{
			QueuedPopupViews.CloseCurrent();
			return;
		}

		PopupUtility.PopupParameters parameters = PopupUtility.CreateParameters();
		parameters.headerTitle = "Hold On!";
		parameters.description = "Are you sure you want to leave without saving your changes?";
		parameters.btn1Str = "Leave without saving";
		parameters.btn1Method = CloseTwoPopups;
		parameters.btn2Str = "Save and Leave";
		parameters.btn2Method = () =>
		{
			ApplyEdittedFloors();
			modelView.OnSaveClicked();
			CloseTwoPopups();
		};
		parameters.windowWidth = 500;
		parameters.fixedButtonSize = false;
		PopupUtility.Show(parameters);
	}

	/// <summary>
	/// Closes the confirmation dialog, then the floor popup beneath it.
	/// </summary>
	private void CloseTwoPopups()
	{
		QueuedPopupViews.CloseCurrent();
		QueuedPopupViews.CloseCurrent();
	}

	private void ApplyEdittedFloors()
	{
		TryAddEditedSelectedFloor();
		// Only names are applied here; the order flag is just cleared by RemovedHasChangedInfo.
		foreach (var vart in editedFloorNames)
		{
			OnFloorEditDone(vart);
		}

		UpdateLevelAndRoomList();
		RemovedHasChangedInfo();
	}

	private void RemovedHasChangedInfo()
	{
		editedFloorNames.Clear();
		hasEditedOrder = false;
	}

	private void OnFloorDelete(FloorView view)
	{
		view.ShowEditField(false);
		PopupUtility.Show("Hold On!", $"Do you really want to delete {view.mainText.text}?", "Cancel", null, "Delete", () =>
		{
			var cc = CameraController.self;
			// Deleting can change the current storey, so the list is rebuilt and the view switched
			// to cc.currentStorey afterwards.
			cc.DeleteStorey(view.storey);
			modelView.FloorBrowser.ShowFloorView();
			CameraController.self.OnChangeStorey(cc.currentStorey.transform);
			UpdateLevelAndRoomList();
			MainSystem.shared.floorNameController.DeleteFloorIndex();
		}, 475);
	}

	private void OnFloorEdit(FloorView view)
	{
		view.ShowEditField(true);

		if (selectedFloorView != null)
		{
			// The previous field's change is recorded before SetText copies its input into
			// mainText. After that the two texts match and the edit could no longer be detected.
			// The storey itself is renamed only on save.
			TryAddEdittedFloor(selectedFloorView);
			selectedFloorView.SetText(selectedFloorView.inputText.text);
			selectedFloorView.ShowEditField(false);
		}

		selectedFloorView = view;
	}

	private void UpdateLevelAndRoomList()
	{
		var cc = CameraController.self;
		Toolbar.levelMenu.PopulateLevelsMenu();
		Toolbar.levelMenu.OnLevelUpdate();
		Toolbar.NeedRoomUpdate();
		Toolbar.UpdateRoomMenu();
		// Truncation and button sizing are deferred by one frame through CallMethodNextFrame.
		Utils.CallMethodNextFrame(() =>
		{
			Toolbar.levelMenu.updateTruncation = true;
			Toolbar.levelMenu.UpdateTruncation();
			Toolbar.UpdateLevelMenuButtonSize();
			Toolbar.roomMenu.updateTruncation = true;
			Toolbar.roomMenu.UpdateTruncation();
		});
		cc.minimap.DoOnSceneLoad(cc.currentStorey.transform);
	}

	private void TryAddEditedSelectedFloor()
	{
		if (selectedFloorView != null)
		{
			TryAddEdittedFloor(selectedFloorView);
		}
	}

	private void TryAddEdittedFloor(FloorView floorView)
	{
		// The comparison ignores case, so changing "Level 1" to "level 1" is not counted as an
		// edit.
		string nameBefore = floorView.mainText.text.ToLower();
		if (floorView.inputText.text.ToLower() != nameBefore)
		{
			editedFloorNames.Add(floorView);
		}
	}

	private void OnFloorEditDone(FloorView view)
	{
		string nameAfter = view.inputText.text;
		view.ShowEditField(false);
		view.SetText(nameAfter);
		view.storey.ChangeName(nameAfter);
		var cc = CameraController.self;
		if (view.storey == cc.currentStorey)
		{
			cc.toolbar.SetFloorName(nameAfter);
		}
	}

	private void OnElementDropped(ReorderableList.ReorderableListEventStruct droppedElement)
	{
		if (droppedElement.FromIndex != droppedElement.ToIndex)
		{
			hasEditedOrder = true;
		}
	}

	private void OnElementGrabbed(ReorderableList.ReorderableListEventStruct grabbedElement)
	{
		var index = grabbedElement.FromIndex;
		// FromIndex is the grabbed item's position. It picks the view so that an open edit field
		// is closed and its change recorded before the drag.
		var grabbedView = m_modelView.FloorBrowser.Views[index];
		if (grabbedView != null)
		{
			grabbedView.ShowEditField(false);
			TryAddEdittedFloor(grabbedView);
			grabbedView.SetText(grabbedView.inputText.text);
		}
	}
}
