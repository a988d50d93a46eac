/*
 * Drives the add-floor popup: OpenAddFloorScreen shows the popup, turns the minimap off and wires
 * the save and close callbacks on the model view. OnClickSaved then creates a blank or copied
 * storey, applies the storey order chosen in the popup list and refreshes the scene and undo
 * history. The popup view is found or built lazily by modelView and then reused. Menu, collider
 * and visibility updates after a save are deferred to later frames.
 */
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.UI.Extensions.ReorderableList;

/// <summary>
/// Controller for the ADD FLOOR popup UX.
/// </summary>
public class AddFloorController : MonoBehaviour {
    private AddFloorModelView m_modelView;
    [SerializeField]
    private Sprite _tickSprite;
    /// <summary>
    /// Reuses an AddFloorModelView already in the scene; otherwise instantiates the popup prefab,
    /// keeps it inactive, parents it under the queued popup container and centers it, so later
    /// calls return the same instance.
    /// </summary>
    public AddFloorModelView modelView {
        get {
            if (m_modelView == null) {
                m_modelView = FindObjectOfType<AddFloorModelView>();
                if (m_modelView == null) {
                    GameObject popupPrefab = Resources.Load<GameObject>("UI/AddFloorPopup");
                    m_modelView = Instantiate(popupPrefab).GetComponent<AddFloorModelView>();
                    m_modelView.gameObject.SetActive(false);
                    QueuedPopupViews.SetChild(m_modelView.transform);
                    m_modelView.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
            }
            return m_modelView;
        }
    }

    /// <summary>
    /// When no sprite was assigned in the inspector, loads the default tick image from Resources
    /// and caches it in the field.
    /// </summary>
    private Sprite tickSprite {
        get {
            return _tickSprite ?? (_tickSprite = Resources.Load<Sprite>("Images/DefaultUI/tick"));
        }
    }

    #region Initial Setup to populate UI list, callbacks and pre events.
    public void OpenAddFloorScreen() {
        QueuedPopupViews.ShowTarget(modelView.GetComponent<PopupView>());
        modelView.AddFloorBrowser.ShowAddFloor();
        AddListener();
        // The minimap is switched off and the bottom toggle is synced without firing its listener,
        // so the toggle does not re-run the minimap change.
        CameraController.self.minimap.DoMinimapToggle(false);
        CameraController.self.bottomUIController.SetMinimapToggleValueNoListener(false);
    }

    void AddListener() {
        modelView.OnSaveClicked = OnClickSaved;
        modelView.OnClose = OnClose;
        modelView.AddFloorBrowser.reorderableList.OnElementDropped.AddListener(OnElementDropped);
        modelView.AddFloorBrowser.reorderableList.OnElementGrabbed.AddListener(OnElementGrabbed);
    }

    private void OnElementDropped(ReorderableListEventStruct droppedElement) {
    }

    private void OnElementGrabbed(ReorderableListEventStruct droppedElement) {
    }

    private void OnClose() {
        modelView.AddFloorBrowser.DeactivateInputField();
    }

    /// <summary>
    /// Add/Copy new floor.
    /// </summary>
    /// <param name="name">Floor name.</param>
    void OnClickSaved(string name) {
        CameraController cc = CameraController.self;
        QueuedPopupViews.CloseCurrent();
        AddFloorBrowseView addFloorView = modelView.AddFloorBrowser;
        FloorViewObj fv = modelView.AddFloorBrowser.newFloorView.gameobject.GetComponent<FloorViewObj>();
        // Captured before the new storey is created so the camera can be returned to this storey
        // afterwards.
        Storey currentStorey = cc.currentStorey;
        Storey newStorey = null;
        Storey oldStorey = null;

        //Add new storey
        if (addFloorView.toggleCopyExisting.isOn) 
        {
            oldStorey = cc.GetStorey(addFloorView.GetSelectedStorey());
            newStorey =cc.CopyStorey(name, oldStorey, 
                addFloorView.toggleIndoorWalls.isOn, 
                addFloorView.toggleDoors.isOn, 
                addFloorView.toggleWindows.isOn); 
        }
        else {
            newStorey = cc.AddStorey(name);
        }

        // The popup list entry for the new floor is bound to the new storey before the order is
        // read from the list, so GetStoreyOrder places it where the user dragged it.
        fv.floorView.storey = newStorey;
        Storey.RearrangeStoreys(modelView.AddFloorBrowser.GetStoreyOrder(), true);
        cc.ChangeStorey(currentStorey, true);
        modelView.AddFloorBrowser.DeactivateInputField();
        PopupUtility.Show(new PopupUtility.PopupParameters {
            iconSprite = tickSprite,
            description = name + " storey added",
            windowWidth = 350f,
            autoHideDur = 1f
        });

        cc.OnAddFloorRefresh();
        // Records the creation of the new storey's GameObject for undo, after the scene has been
        // refreshed.
        UndoAction.Add(UndoType.CreateStorey, newStorey.gameObject, Filter.StoreyView);
        // Menu truncation, button size, opening colliders and storey display run on the next
        // frame; UpdateStoreyVisibility waits one more frame, after ShowAllStoreys has run.
        Utils.CallMethodNextFrame(() => {
            Toolbar.levelMenu.updateTruncation = true;
            Toolbar.levelMenu.UpdateTruncation();
            Toolbar.UpdateLevelMenuButtonSize();

            // This is to fix a bug where pressing the Copy toggles forces a display of
            // lower openings on top storeys where there should be not present.
            cc.GetAllEmptyOpenings().ForEach(ep => ep.CreateColliders());

            cc.ShowAllStoreys();
            Utils.CallMethodNextFrame(() => {
                cc.UpdateStoreyVisibility();
            });
            // The copy toggle is read again when this deferred code runs, not at save time.
            if (addFloorView.toggleCopyExisting.isOn) {
                newStorey.UnlockAllWallSides();
            }
        });
    }
    #endregion
}
