/*
 * Builds and drives the area side bar, a tree of layer rows with area rows under them, created
 * from MainSystem.areaGroups and sharing one ToggleGroup. Toggle changes record the last selection
 * in areaGroups.sideBarLastSelection, and ShowUI restores it on opening after rebuilding every
 * row. One popup, cloned in Awake, serves both creating and renaming areas; popupState tells the
 * save callback which case applies. Each LateUpdate finds the selected layer, shows the add and
 * delete buttons only when something is selected, and refreshes the layer area labels.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Walkthrough2D.AreaModule;

public class AreaSideBar : MonoBehaviour, CreateNewView.Event
{
    [SerializeField] private RectTransform groupContainer;
    [SerializeField] private ToggleGroup toggleGroup;
    [SerializeField] private APEXButton addAreaButton;
    [SerializeField] private APEXButton deleteAreaButton;
    [SerializeField] private GameObject areaEntry;
    [SerializeField] private GameObject layerEntry;
    [SerializeField] private GameObject createNewPopup;
    [SerializeField] private TextMeshProUGUI layerArea;

    /// <summary>
    /// True when either list holds at least one row.
    /// </summary>
    private bool hasEntries
    {
        get
        {
            return layerEntries.Count > 0 || groupEntries.Count > 0;
        }
    }

    /// <summary>
    /// Set only through SetSelected, which the area toggles call on every change.
    /// </summary>
    public AreaEntryView selectedEntry { get; private set; }
    List<LayerEntryView> layerEntries = new List<LayerEntryView>();
    List<AreaEntryView> groupEntries = new List<AreaEntryView>();
    private PopupView areaPopupView;
    private CreateNewView createNewView;

    /// <summary>
    /// The popup clone is closed straight away and registers this side bar as its listener, so
    /// Save, Cancel and Exit all return here.
    /// </summary>
    private void Awake()
    {
        var popupClone = Instantiate(createNewPopup);
        areaPopupView = popupClone.GetComponent<PopupView>();
        areaPopupView.Close(false);
        createNewView = popupClone.GetComponent<CreateNewView>();
        createNewView.SetListener(this);
    }

    /// <summary>
    /// Turning a layer on records it as the last selection and asks for a highlight on each of its
    /// groups; turning it off hides them but keeps the recorded selection.
    /// </summary>
    private void HighlightLayer(bool state, LayerGroup layer)
    {
        var areaGroups = MainSystem.areaGroups;
        var requestor = MainSystem.recentUpdatedArea;

        if (state)
        {
            areaGroups.sideBarLastSelection = layer;
        }

        foreach(var group in layer.groups)
        {
            if (state)
            {
                requestor.RequestShowHighlight(group);
            }
            else
            {
                requestor.RequestHideHighlight(group);
            }
        }
    }

    /// <summary>
    /// Showing rebuilds the tree before restoring the selection, because the restore looks up the
    /// new toggles; hiding checks the selection while the old toggles still exist and only then
    /// destroys them.
    /// </summary>
    public void ShowUI(bool state)
    {
        if (state)
        {
            ShowAreaTree();
            FindLastSelection();
        }
        else
        {
            ValidateLastSelection();
            ClearEntries();
        }

        gameObject.SetActive(state);
    }

    /// <summary>
    /// Maps every layer and area group to its current toggle, turns on the toggle of the recorded
    /// selection if found, then empties the static lookup so it is ready for the next call.
    /// </summary>
    private void FindLastSelection()
    {
        var areaGroups = MainSystem.areaGroups;
        if (areaGroups.sideBarLastSelection == null)
        {
            return;
        }

        var lastSelection = areaGroups.sideBarLastSelection;
        // Generate lookup for last seleced element                
        foreach (var layer in layerEntries)
        {
            lastSelectedToggle.Add(layer.layer, layer.toggle);
        }
        foreach (var areas in groupEntries)
        {
            lastSelectedToggle.Add(areas.group, areas.toggle);
        }

        Toggle toggle = null;
        if (lastSelectedToggle.TryGetValue(lastSelection, out toggle))
        {
            toggle.isOn = true;
        }

        lastSelectedToggle.Clear();
    }

    /// <summary>
    /// The recorded selection is cleared only when rows exist, the toggle group lets every toggle
    /// be off, and none is on; otherwise it is kept so that it can be restored later.
    /// </summary>
    private void ValidateLastSelection()
    {
        // allow for deselecting all if there are entries
        if (!hasEntries) { return; }

        // if there are entries, it means all elements are off and nothing is selected
        if (!toggleGroup.allowSwitchOff) { return; }

        if (toggleGroup.AnyTogglesOn())
        {
            return;
        }
        else
        {
            var areaGroups = MainSystem.areaGroups;
            areaGroups.sideBarLastSelection = null;
        }
    }

    void Start()
    {
        // create layer action
        addAreaButton.onClick.AddListener(() =>
        {
            createNewView.SetAsNew();
            ShowAreaPopup(POPUP_STATE.NEW);
        });

        // delete layer action
        deleteAreaButton.onClick.AddListener(() =>
        {
            // Removes the group from the area data and drops its row, then rebuilds the whole tree
            // from the updated data.
            if (selectedEntry == null) { return; }

            var areaGroups = MainSystem.areaGroups;
            areaGroups.DeleteGroup(selectedEntry.group);

            groupEntries.Remove(selectedEntry);
            ShowAreaTree();
        });
    }

    POPUP_STATE popupState;
    /// <summary>
    /// The stored state is read by OnSaveAreaClicked to choose between creating and renaming.
    /// </summary>
    void ShowAreaPopup(POPUP_STATE state)
    {
        popupState = state;
        QueuedPopupViews.ShowTarget(areaPopupView);
    }

    /// <summary>
    /// Destroys every row, then creates a row for each layer and, inside it, a row for each of its
    /// area names; each area row gets its group through CreateNewGroup and is moved under its
    /// layer.
    /// </summary>
    public void ShowAreaTree()
    {
        var areaGroups = MainSystem.areaGroups;

        areaGroups.GetAllGroupNames();
        var layerGroups = areaGroups.GetLayerGroups();

        ClearEntries();

        // create view entry for layer
        foreach (var layer in layerGroups)
        {
            var loopView = CreateNewLayer(layer);

            // update view
            loopView.SetShownName(layer.shownName);
            loopView.SetToggleGroup(toggleGroup);
            loopView.SetLayer(layer);

            // create entry for area and parent entry to layer
            foreach (var area in layer.areaNames)
            {
                var viewArea = CreateNewGroup(area);
                viewArea.SetToggleGroup(toggleGroup);
                loopView.AddChildArea(viewArea);
            }
        }
    }

    public void UpdateGroupMaterials()
    {
        foreach (var view in groupEntries)
        {
            var group = view.group;
            view.SetMaterial(group.GetMaterial());
        }
    }

    /// <summary>
    /// Setting a toggle off also fires its listener, which calls SetSelected(null) again, so both
    /// paths clear the selection.
    /// </summary>
    public void DeselectAllGroups()
    {
        foreach (var view in groupEntries)
        {
            if (view.toggle.isOn)
            {
                view.toggle.isOn = false;
                SetSelected(null);
            }
        }
    }

    public AreaEntryView FindGroupView(AreaGroup group)
    {
        foreach(var view in groupEntries)
        {
            if(view.group == group)
            {
                return view;
            }
        }

        return null;
    }

    /// <summary>
    /// Rows are destroyed from last to first, area rows before layer rows; DestroyImmediate removes
    /// them at once, whereas Destroy would leave them in the container until the end of the frame
    /// while new rows are added.
    /// </summary>
    public void ClearEntries()
    {
        var i = groupEntries.Count - 1;
        while (i >= 0)
        {
            DestroyImmediate(groupEntries[i].gameObject);
            i--;
        }
        groupEntries.Clear();

        i = layerEntries.Count - 1;
        while (i >= 0)
        {
            DestroyImmediate(layerEntries[i].gameObject);
            i--;
        }
        layerEntries.Clear();
    }

    /// <summary>
    /// The row is created without a parent; ShowAreaTree moves it under its layer. The group comes
    /// from areaGroups.CreateGroup for this name, and the row copies its name, total area and
    /// material.
    /// </summary>
    AreaEntryView CreateNewGroup(string name)
    {
        var instance = GameObject.Instantiate(areaEntry);
        (instance.transform as RectTransform).SetParent(null, false);

        var view = instance.GetComponentInChildren<AreaEntryView>();

        var areaGroups = MainSystem.areaGroups;
        var group = areaGroups.CreateGroup(name);

        view.SetShownName(name);
        view.SetArea(group.totalArea);
        view.SetAreaGroup(group);
        view.SetMaterial(group.GetMaterial());

        var toggle = view.toggle;
        // The toggle maps on to selecting this row and off to clearing the selection.
        toggle.onValueChanged.AddListener(state =>
        {
            if (state)
            {
                SetSelected(view);
            }
            else
            {
                SetSelected(null);
            }
        });
        toggle.group = toggleGroup;

        view.editButton.onClick.AddListener(() =>
        {
            OnEditAreaName(view);
        });

        groupEntries.Add(view);

        return view;
    }

    /// <summary>
    /// Layer rows go straight into the container, and their toggle drives HighlightLayer for this
    /// layer.
    /// </summary>
    LayerEntryView CreateNewLayer(LayerGroup layer)
    {
        var instance = GameObject.Instantiate(layerEntry);
        (instance.transform as RectTransform).SetParent(groupContainer, false);

        var view = instance.GetComponentInChildren<LayerEntryView>();

        var tmpLayer = layer;
        view.onToggled.AddListener(state => HighlightLayer(state, tmpLayer));

        layerEntries.Add(view);

        return view;
    }

    /// <summary>
    /// Setting a null material destroys each row's private material copy.
    /// </summary>
    public void OnDestroy()
    {
        // change all to null material
        foreach (var view in groupEntries)
        {
            view.SetMaterial(null);
        }
    }

    /// <summary>
    /// The row is kept so the save callback knows which group to rename.
    /// </summary>
    void OnEditAreaName(AreaEntryView entryView)
    {
        renamedEntry = entryView;

        createNewView.SetAsEdit();
        if (entryView != null)
        {
            createNewView.SetText(entryView.GetShownName());
        }
        
        ShowAreaPopup(POPUP_STATE.EDIT);
    }

    /// <summary>
    /// A new area is added to the layer selected in the last LateUpdate and assigned to it, then
    /// the tree is rebuilt and the selection restored; an edit renames the group in the data and on
    /// its row. In both cases the state is reset and the popup closed.
    /// </summary>
    void CreateNewView.Event.OnSaveAreaClicked(string name)
    {
        if (popupState == POPUP_STATE.NEW)
        {
            var entry = CreateNewGroup(name);
            selectedLayer.layer.AddGroup(entry.group);
            entry.group.AssignToLayer(selectedLayer.layer);
            ShowAreaTree();
            FindLastSelection();
        }
        else if (popupState == POPUP_STATE.EDIT)
        {
            MainSystem.areaGroups.RenameGroup(renamedEntry.group, name);
            renamedEntry.SetShownName(name);
        }

        popupState = POPUP_STATE.NONE;
        QueuedPopupViews.CloseCurrent();
    }

    void SelectToggle(AreaEntryView entryView)
    {
        entryView.toggle.isOn = true;
    }

    /// <summary>
    /// A null entry never overwrites the recorded last selection, but the selected group in the
    /// area data is always updated, including to null.
    /// </summary>
    void SetSelected(AreaEntryView entryView)
    {
        selectedEntry = entryView;
        var group = entryView != null ? entryView.group : null;
        
        if(group != null)
        {
            MainSystem.areaGroups.sideBarLastSelection = group;
        }

        MainSystem.areaGroups.SetSelectedGroup(group);
    }

    void CreateNewView.Event.OnCancelClicked()
    {
        QueuedPopupViews.CloseCurrent();
    }

    void CreateNewView.Event.OnExitClicked()
    {
        QueuedPopupViews.CloseCurrent();
    }

    LayerEntryView selectedLayer;
    AreaEntryView renamedEntry;

    private enum POPUP_STATE
    {
        NONE, NEW, EDIT
    }

    /// <summary>
    /// Shared by every side bar and filled only for the length of one FindLastSelection call.
    /// </summary>
    static Dictionary<object, Toggle> lastSelectedToggle = new Dictionary<object, Toggle>();

    /// <summary>
    /// If more than one layer toggle is on, the last in the list wins; the layer area labels are
    /// refreshed every frame, so they follow changes to the data without a rebuild.
    /// </summary>
    void LateUpdate()
    {
        selectedLayer = null;
        foreach (var layerEntry in layerEntries)
        {
            if (layerEntry.toggle.isOn)
            {
                selectedLayer = layerEntry;
            }
        }

        addAreaButton.gameObject.SetActive(selectedLayer != null);
        deleteAreaButton.gameObject.SetActive(selectedEntry != null);

        foreach (var layerEntry in layerEntries)
        {
            var layer = layerEntry.layer;
            var area = layer.totalArea;
            layerEntry.SetArea(area);
        }
    }

}
