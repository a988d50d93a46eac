using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/**
 * Deals with showing the accordion menus and setting the objects that the
 * accordion menus represents.
 *
 * Previously, we have two separate UI systems, one for the object found on
 * floor and one for the walls, and they both have two separate slider menus for
 * width and height. We also have different setups for the 3D version vs the
 * 2D version.
 *
 * With the unification of the UI as accordion menus, there are two ways to
 * properly set the object. We can setup the viewhandlers each accordion menu
 * represents as a group and send the whole group to the accordion window, or we
 * compare the selected object to the existing viewhandlers' game object.
 * Because there are some objects with moving pieces (i.e. stairs, door, and
 * window), we do the second approach.
 * 
 * First, assign the initial designations `UpdateCurrentGroupAndViewHandlers` of the game
 * object when it is selected. Second, update the designations when they are
 * involved in a move through `UpdateDoorOrWindowGroupProperty` and when clicked
 * in the menu through `UpdateObjectBBox`.
 *
 * There are 6 moveable groups that when a part of them are moved, their
 * designations should be updated to catch up with the change. They are:
 *  - Wall
 *  - Stairs
 *  - Kitchenbenches
 *  - Door
 *  - Window
 *  - EmptyOpening
 */
public class SelectionMenuDelegate3D : MonoBehaviour {
    private const float MAX_CAMERA_DIST_TO_OBJ = 20;
    private const float MIN_CAMERA_DIST_TO_OBJ = 5;
    private const float SPACE_OFFSET = 10;

    private static SelectionMenuDelegate3D _instance = null;
    public static SelectionMenuDelegate3D Instance {
        get {
            return _instance;
        }
    }

    private CameraController _cameraController = null;
    private SelectionView _selectionView {
        get {
            return selectionMenuManager.selectionView;
        }
    }
    public SelectionView selectionView {
        get {
            return _selectionView;
        }
    }
    private CameraController cameraController {
        get {
            return _cameraController = _cameraController ?? CameraController.self;
        }
    }
    private SceneHighlighter highlightController {
        get {
            return CameraController.sceneHighlighter;
        }
    }

    private SelectionMenuManager _selectionMenuManager = null;
    private SelectionMenuManager selectionMenuManager {
        get {
            return _selectionMenuManager = _selectionMenuManager ?? SelectionMenuManager.Instance;
        }
    }

    // Keeps track of the object wrapped with the bounding box
    private Vector3 objectCenter;
    private Vector3 objectExtent;

    // Keeps track of touch position on the object
    private Vector3 touchPosition;

    /// <summary>
    /// Holds the value of the selected game object
    /// only set by GetCurrentSelectable
    /// defaults to null
    /// </summary>
    public Transform mainSelectedTrans {
        get {
            return __mainSelectedTrans;
        }
        set {
            __mainSelectedTrans = value;
            UpdateObjectBBox();
        }
    }

    /// Variables
    private UIAnchor anchorType;
    private Vector3 previousPosition;
    private bool isRight = true;
    private bool isTop = true;
    private bool isDeleteNext = false;
    private bool shouldDeleteCompleteWindow = false;
    private bool shouldDeleteCompleteDoor = false;
    
    private Transform __mainSelectedTrans; // do NOT use

    /// Accessors
    private SelectionGroupType _currentGroup {
        get {
            return selectionMenuManager.currentGroup;
        }
    }
    private SelectElementViewHandler _currentViewHandler {
        get {
            return selectionMenuManager.currentViewHandler;
        }
    }
    public bool hasGroup {
        get {
            return selectionMenuManager.hasGroup;
        }
    }
    private bool updateUIPosition {
        get {
            return cameraController.selectedObjs.Count > 1 && cameraController.multiSelectMode;
        }
    }

    private void Awake() {
        _instance = this;
    }

    private void OnDestroy() {
        _instance = null;
    }

    // Use this for initialization
    void Start () {
        Debug.Log(" Instance SelectionMenuDelegate");
        anchorType = UIAnchor.TOPLEFT;
        Setup();
    }

    #region Linking Methods
    /// <summary>
    /// Setup SelectionView's delegates on SelectionMenuDelegate3D.cs here
    /// </summary>
    public void Setup() {
        selectionMenuManager.RemoveAllDelegates();
        selectionMenuManager.SetAllOpenerToggleOpenDelegate(OnOpenerToggleOpen);
        selectionMenuManager.SetAllOpenerToggleCloseDelegate(OnOpenerToggleClose);
        selectionMenuManager.SetAllApplyToDropDownsDelegate(OnApplyToDropdownItemClicked);
        selectionMenuManager.SetAllApplyToViewHandlersDelegate();
        selectionMenuManager.SetPanelPositionDelegate(OnGetPanelPosition);
    }

    /**
     * Accordion Hide/Show methods
     */
    private void OnOpenerToggleOpen(SelectElementViewHandler viewHandler) {
        POController poController = cameraController.poController;

        // Reset current group and viewhandler's selection objectsssss
        HighlightGroup(false);
        SetDefaultApplyToSelection(viewHandler);
        switch (viewHandler.viewHandlerName) {
            case "Delete":
                if (shouldDeleteCompleteWindow) {
                    viewHandler = SelectComplete(shouldDeleteCompleteWindow, "Window");
                }
                else if (shouldDeleteCompleteDoor) {
                    viewHandler = SelectComplete(shouldDeleteCompleteDoor, "Door");
                }
                if (cameraController.CanDelete(cameraController.selectedObj)) {
                    cameraController.DeleteSelectedObj();
                    return;
                }
                break;

            case "WindowArchitrave":
                ArchitraveSelected(viewHandler);
                break;
            
            case "DoorArchitrave":
                ArchitraveSelected(viewHandler);
                break;
            
            case "Resize":
                SetResizeViewHandler3D(viewHandler);
                Utils.CallMethodNextFrame(() => {
                    UpdateResizeData();
                });

                // Clear highlighted objects when resizing
                ClearHighlights();
                break;
            
            case "WallResize":
                _selectionView.SetApplyToDropdownPanelActive(true);
                SelectElementFreeDelegatesHandler.OnWallResizeOpen(viewHandler);
                ClearHighlights();
                break;

            case "StairsReverse":
                Stairs.ReverseSelected();
                viewHandler.SetOpenerIsOnValue(false);
                break;

            case "Support":
                SelectElementApplyToDelegatesHandler.OnStairSupportOpen(viewHandler);
                break;

            case "BayWindow":
                _selectionView.SetApplyToDropdownPanelActive(false);
                BayWindowUIHelper.OnToggleOpen(viewHandler);
                ClearHighlights();
                break;

            case "Copy":
                cameraController.copyPasteController.Copy(cameraController.selectedObj);
                break;

            case "Paste":
                GameObject pasteParent = cameraController.selectedObj;
                GameObject pastedObject = cameraController.copyPasteController.Paste(pasteParent);
                cameraController.MovePastedObject(
                        pastedObject, 
                        pasteParent,
                        cameraController.startHitPt,
                        moveObject: true
                );
                Utils.CallMethodNextFrame(() => {
                    cameraController.SelectTarget(CameraController.GetMainObject(pastedObject));
                });
                break;

            case "AddDoor":
                poController.Request3DTapOpeningDrop(POType.DOOR);
                break;

            case "AddWindow":
                poController.Request3DTapOpeningDrop(POType.WINDOW);
                break;

            case "FloorHide":
                FloorHide(viewHandler);
                break;

            case "CeilingHide":
                CeilingHide(viewHandler);
                break;

            case "WallHide":
                WallHide();
                break;

            case "SplitLevel":
                SelectElementSplitLevelHandler.OnSplitLevelOpen(viewHandler);
                break;

            default:
                UpdateSelection(viewHandler);
                OnSetViewHandler(viewHandler);
                ClearHighlights();
                break;
        }
    }

    /// <summary>
    /// Called when the toggle button to close an accordion menu is clicked
    /// We remove the groups of dependence and highlights connected to this viewhandler
    /// We also remove the slider reference and the OnValueChanged listener here
    /// </summary>
    private void OnOpenerToggleClose(SelectElementViewHandler viewHandler) {
        switch (viewHandler.viewHandlerName) {
            case "Resize":
                cameraController.ShowSelectedOpeningDimension(false);
                MainSystem.inBayObjects.OnBayToggleClose();
                MainSystem.inBayObjects.OnAccordionClosed(viewHandler);
                break;

            case "WallResize":
                SelectElementFreeDelegatesHandler.OnWallResizeClose(viewHandler);
                break;

            case "BayWindow":
                BayWindowUIHelper.OnToggleClose(viewHandler);
                break;

            case "Support":
                SelectElementApplyToDelegatesHandler.OnStairSupportClose(viewHandler);
                break;

            case "FloorHide":
                if (_selectionMenuManager.InvokeSpecialCloseActions) {
                    FloorHide(viewHandler);
                }
                break;
            case "WallHide":
                if (_selectionMenuManager.InvokeSpecialCloseActions) {
                    WallHide();
                }
                break;
            case "CeilingHide":
                if (_selectionMenuManager.InvokeSpecialCloseActions) {
                    CeilingHide(viewHandler);
                }
                break;
            case "SplitLevel":
                SelectElementSplitLevelHandler.OnSplitLevelClose(viewHandler);
                break;
            case "WindowArchitrave":
                StartCoroutine(IsDeleteAfter(0));
                break;
            case "DoorArchitrave":
                StartCoroutine(IsDeleteAfter(1));
                break;
            case "Delete":
                isDeleteNext = true;
                break;
        }
        HighlightConnectedViewHandlers(viewHandler, false);
        viewHandler.SetShowToggleListener(null);
        CameraController.self.postRenderController.AddPostMeshCallbacks(HighlightGroupIfNoOpenedAccordion);
    }

    private IEnumerator IsDeleteAfter(int i) {
        yield return new WaitForEndOfFrame();
        if (i == 0) {
            if (isDeleteNext) {
                shouldDeleteCompleteWindow = false;
            }
            else {
                shouldDeleteCompleteWindow = true;
            }
        } else if (i == 1) {
            if (isDeleteNext) {
                shouldDeleteCompleteDoor = false;
            }
            else {
                shouldDeleteCompleteDoor = true;
            }
        }
    }

    private SelectElementViewHandler SelectComplete(bool condition, string objToSelect) {
        condition = false;
        if (objToSelect == "Window") {
            shouldDeleteCompleteWindow = false;
        }
        else {
            shouldDeleteCompleteDoor = false;
        }
        SelectElementViewHandler vh = selectionView.GetSelectElementViewHandler(objToSelect);
        UpdateSelection(vh);
        OnSetViewHandler(vh);
        cameraController.SelectWithoutEvent(vh.GetGameObject());
        return vh;
    }

    private void ArchitraveSelected(SelectElementViewHandler viewHandler) {
        shouldDeleteCompleteWindow = false;
        shouldDeleteCompleteDoor = false;
        isDeleteNext = false;
        UpdateSelection(viewHandler);
        OnSetViewHandler(viewHandler);
        ClearHighlights();
    }

    private void OnShowToggleValueChanged(SelectElementViewHandler viewHandler, bool flag) {
        ApplyMaterialDelegatesHandler.OnShowToggleValueChanged(viewHandler, flag);

        SelectElementApplyToViewHandler applyToViewHandler = viewHandler as SelectElementApplyToViewHandler;
        CameraController.self.postRenderController.AddPostMeshCallbacks(() => {
            Skirting skirting = viewHandler.GetCurrentSelectionObject() as Skirting;
            if (skirting != null) {
                GameObject showed = flag ? skirting.skirtingObject : null;
                ApplyTo prevApplyTo = cameraController.mApplyTo;
                cameraController.SelectWithoutEvent(showed);
                if (prevApplyTo != cameraController.mApplyTo) {
                    cameraController.SetApplyTo(prevApplyTo);
                }
                if (flag) {
                    if (!cameraController.multiSelectMode) {
                        highlightController.HighlightSimilarObjects(false);
                    }
                    applyToViewHandler.ResetSubContent1Selected();
                }

                HighlightConnectedViewHandlers(flag);
                _selectionView.OpenCurrentAccordionContentSection(flag);
            }
            else {
                GameObject gameObject = viewHandler.GetGameObject();
                if (CameraController.GetStairs(gameObject) != null) {
                    ApplyMaterialDelegatesHandler.OnSelectElementViewHandlerCellClicked(
                            applyToViewHandler,
                            ApplyType.STAIR_RISER_PRESENCE,
                            gameObject, flag ? 1 : 0);
                }
            }
        });
    }

    private void OnApplyToDropdownItemClicked(SelectElementViewHandler viewHandler, ApplyTo applyTo) {
        cameraController.SetApplyTo(applyTo);
        HighlightConnectedViewHandlers(viewHandler, true);
    }

    /// <summary>
    /// Deals with setting the initial positioning of shown accordion menus
    ///
    /// If the current group uses its extents, the panel position is taken
    /// from the screen bounds of the selected object.
    /// Otherwise, the touch position is used as the origin of the panel
    /// position and an offset based on the camera distance is added.
    /// @return the new position of the accordion menus
    /// </summary>
    private Vector3 OnGetPanelPosition() {
        if (updateUIPosition) {
            // use cached value
            return previousPosition;
        }

        Vector3 pos = Vector3.zero;

        if (useExtentPosition) {
            if (mainSelectedTrans != null) {
                pos = GetObjectBoundPosition(mainSelectedTrans.position);
            }
        }
        else {
            pos = GetObjectBoundPosition(touchPosition);

            float distanceFromCamera = Vector3.Distance(
                cameraController.markerWidget.transform.position, 
                cameraController.transform.position
            );
            float spaceOffset = SPACE_OFFSET;
            float maxCameraDistance = MAX_CAMERA_DIST_TO_OBJ;
            float distOffsetFactor = spaceOffset - distanceFromCamera;
            distOffsetFactor = Mathf.Clamp(distOffsetFactor, 1f, float.MaxValue);

            float panelOffsetY = _selectionView.openerTogglesViewSize.y * UIHelper.canvasScaleFactor;
            float panelOffsetX = _currentGroup == SelectionGroupType.FLOOR ? distOffsetFactor * maxCameraDistance : 50;
            pos.x += isRight ? -panelOffsetX : panelOffsetX;
            pos.y += isTop ? -panelOffsetY : panelOffsetY;
        }

        // cache value
        previousPosition = pos;

        // limit position
        var newPos = LimitSelectionObjectPosition(pos);
        return newPos;
    }
    #endregion


    /**
     * Called when the object gets dropped on the ground
     * If the object has group, we highlight that group and show the menu
     * togglers
     */
    public void OnDropSelectedObject() {
        UpdateDoorOrWindowGroupProperty();
        if (hasGroup) {
            UpdateObjectBBox();
            CameraController.self.postRenderController.AddPostMeshCallbacks(() => {
                HighlightGroup(true);
                _selectionView.SetGroupOpenerTogglesActive(_currentGroup);
            });
        }
    }

    /// <summary>
    /// called when the object gets picked up to be moved
    /// hides the opener toggles and toggles close if it is open
    /// </summary>
    public void OnPickupSelectedObject() {
        _selectionView.HideOpenerToggles();
        if (_currentViewHandler != null) {
            OnOpenerToggleClose(_currentViewHandler);
        }
    }

    /// <summary>
    /// called when the object gets deselected from 3d click
    /// hides all accordions. deselect current opener and reset the lists
    /// </summary>
    public void OnDeselectObject() {
        if (!hasGroup) {
            return;
        }
        selectionMenuManager.HideAll();
        ResetGroupSpecificObjects();
        if(mainSelectedTrans != null && mainSelectedTrans.gameObject.tag == "Door" && !mainSelectedTrans.GetComponent<Door>().IsOpen) {
            mainSelectedTrans.GetComponent<Door>().AutoOpenEnabled = true;
        }
        mainSelectedTrans = null;
    }

    /// <summary>
    /// Called by objects onMouseClick
    /// </summary>
    /// Sets the accordion groups and apply to drops down panel position
    public void OnSelectObject() {
        GameObject selectedObj = cameraController.selectedObj;
        if (selectedObj == null || (_currentViewHandler != null && selectedObj == _currentViewHandler.GetGameObject())) {
            return;
        }
        if (hasGroup) {
            OnDeselectObject();
        }
        touchPosition = cameraController.touchPosition;
    }

    /// <summary>
    /// Callback for accordion when selecting different accordion items/contents
    /// </summary>
    /// <param name="viewHandler">The accordion item selected</param>
    /// <param name="index">The content the accordion item is considering</param>
    public void OnAccordionSectionOpenStart(SelectElementViewHandler viewHandler, int index) {
        SelectElementApplyToViewHandler applyToHandler = viewHandler as SelectElementApplyToViewHandler;
        if (applyToHandler == null) {
            return;
        }
        applyToHandler.UpdateSelected(index);
    }



    #region Selection Group methods

    /// <summary>
    /// Called when object is selected through editor, 2D or 3D, we want to get
    /// the current selection group using the object at hand.
    /// </summary>
    /// <param name="selectedObj">The object selected.</param>
    /// <param name="selectionView">Selection view the selectedObj belongs to, can be both 3D or 2D.</param>
    /// <param name="selectionGroupType">Out param. The SelectionGroupType enum of the obj.</param>
    /// <param name="selectedViewHandler">Out param. The first viewhandler of the group.</param>
    static private void GetGroupStateAndReference(GameObject selectedObj, SelectionView selectionView, out SelectionGroupType? selectionGroupType, out SelectElementViewHandler selectedViewHandler, out bool updateSelected) {
        selectedViewHandler = null;
        updateSelected = false;
        selectionGroupType = null;
        string tag = selectedObj.tag;
        if (tag == "EmptyOpening") {
            if (selectedObj.GetComponent<EmptyOpening>().isDoorOpening) {
                tag = "Door";
            }
            else {
                tag = "Window";
            }
        }
        if (tag == "Ceiling") {
            selectionGroupType = SelectionGroupType.CEILING;
        }
        else if (tag == "WallSide" || tag == "Wall") {
            selectionGroupType = SelectionGroupType.WALL;
        }
        else if (tag == "Cornice" || tag == "Skirting") {
            SkirtingObj skirtingObj = selectedObj.GetComponent<SkirtingObj>();
            if (skirtingObj.skirting.wallSide != null) {
                selectionGroupType = SelectionGroupType.WALL;
            }
            else if (skirtingObj.skirting.objectInfo != null) {
                ObjectInfo objInfo = skirtingObj.skirting.objectInfo;
                Column column = objInfo.GetColumn();
                Beam beam = objInfo.GetBeam();
                if (column != null) {
                    selectionGroupType = SelectionGroupType.COLUMN;
                }
                else if (beam != null) {
                    selectionGroupType = SelectionGroupType.BEAM;
                }
            }
        }
        else if (tag == "Door") {
            selectionGroupType = SelectionGroupType.DOOR;
        }
        else if (tag == "Window") {
            selectionGroupType = SelectionGroupType.WINDOW;
        }
        else if (tag == "Architrave") {
            SkirtingObj skirtingObj = selectedObj.GetComponent<SkirtingObj>();
            if (skirtingObj.skirting.type == ProfileType.DOOR_ARCH) {
                selectedViewHandler = selectionView.GetSelectElementViewHandler("DoorArchitrave");
                selectionGroupType = SelectionGroupType.DOOR;
            }
            else {
                string archKey = null;
                if (skirtingObj.skirting.type == ProfileType.SILL) {
                    archKey = "Sill";
                } else if (skirtingObj.skirting.type == ProfileType.WINDOW_ARCH) {
                    archKey = "WindowArchitrave";
                } else if (skirtingObj.skirting.type == ProfileType.APRON) {
                    archKey = "WindowArchitrave";
                    updateSelected = true;
                }
                selectedViewHandler = selectionView.GetSelectElementViewHandler(archKey);
                if (skirtingObj.skirting.opening.window != null) {
                    selectionGroupType = SelectionGroupType.WINDOW;
                }
                else {
                    selectionGroupType = SelectionGroupType.EMPTY_OPENING;
                }
            }
        }
        else if (tag == "Swapped") {
            ObjectInfo objectInfo = selectedObj.GetComponent<ObjectInfo>();
            Stairs stairs = objectInfo.GetStairs();
            KitchenBench kitchenBench = objectInfo.GetKitchenBench();
            Column column = objectInfo.GetColumn();
            Beam beam = objectInfo.GetBeam();
            if (stairs != null) {
                selectionGroupType = SelectionGroupType.STAIRS;
            }
            else if (kitchenBench != null) {
                selectionGroupType = SelectionGroupType.KITCHENBENCH;
            }
            else if (column != null) {
                selectionGroupType = SelectionGroupType.COLUMN;
            }
            else if (beam != null) {
                selectionGroupType = SelectionGroupType.BEAM;
            }
            else {
                selectionGroupType = SelectionGroupType.PLACEOBJECT;
            }
        }
        else if (CameraController.CanStandOn(selectedObj)) {
            selectionGroupType = SelectionGroupType.FLOOR;
        }
        if (selectionGroupType != null && selectedViewHandler == null) {
            selectedViewHandler = selectionView.GetSelectElementViewHandlerByTag(tag);
        }
    }

    /// <summary>
    /// Called when a key is added to an object that invalidates the objects
    /// already on the scene.
    /// </summary>
    /// i.e. A wall with existing doors becomes closed. This invalidates the
    /// door since the doors cannot be drop out of nowhere
    /// <param name="selectedObj">The newly instantiate object</param>
    public void ForceAssignSelected(GameObject selectedObj) {
        SelectElementViewHandler _;
        bool __;
        SelectionGroupType? selectionGroupType;
        GetGroupStateAndReference(selectedObj, _selectionView, out selectionGroupType, out _, out __);
        if (!selectionGroupType.HasValue) {
            return;
        }
        SetCurrentSelectionGroupReferences(selectedObj, (SelectionGroupType)selectionGroupType);
    }

    /// <summary>
    /// Called when setting the current group and viewhandler.
    /// Usually called in `MainSystem` for sketchmodes, `CustomInstance` for 3d
    /// mode, and locally to get the group updated.
    /// </summary>
    /// <param name="selectedObj">The object selected</param>
    /// <param name="forcedViewHandler">viewHandler to default to. We default to the first.</param>
    public void UpdateCurrentGroupAndViewHandlers(GameObject selectedObj, SelectElementViewHandler forcedViewHandler = null) {
        SelectElementViewHandler newViewHandler = null;
        bool updateSelected;
        SelectionGroupType? selectionGroupType;
        GetGroupStateAndReference(selectedObj, _selectionView, out selectionGroupType, out newViewHandler, out updateSelected);
        if (forcedViewHandler != null) {
            newViewHandler = forcedViewHandler;
            newViewHandler.isAccordionInitiallyOpened = true;
        }
        if (selectionGroupType == null) {
            return;
        }

        // setup references for skirting objects on this selection group
        SetCurrentSelectionGroupReferences(selectedObj, (SelectionGroupType)selectionGroupType);

        // set group and show opener toggle if current selectedObj is the same
        // with the currently selected game object (since this function is
        // called anywhere)
        if (selectedObj == cameraController.selectedObj) {
            selectionMenuManager.SetGroupAndShowOpenerToggles((SelectionGroupType)selectionGroupType);
        }

        if (newViewHandler != null && newViewHandler.isAccordionInitiallyOpened) {
            if (selectedObj == cameraController.selectedObj) {
                selectionMenuManager.SetAndShowViewHandler(newViewHandler.viewHandlerName);
            }
        }
        else {
            HighlightGroup(true);
        }
        UpdateObjectBBox();
    }

    /// <summary>
    /// Called from `UpdateCurrentGroupAndViewHandlers`. For each group, we
    /// assign the selectelementviewhandler the gameobject/Skirting/Isginfo that
    /// belongs to the group.
    /// </summary>
    /// <param name="selectedObj">The object selected.</param>
    private void SetCurrentSelectionGroupReferences(GameObject selectedObj, SelectionGroupType group) {
        switch (group) {
            case SelectionGroupType.WALL:
                SetWallGroupProperty(selectedObj);
                break;

            case SelectionGroupType.DOOR:
                SetDoorGroupProperty(selectedObj);
                break;

            case SelectionGroupType.WINDOW:
                SetWindowGroupProperty(selectedObj);
                break;

            case SelectionGroupType.EMPTY_OPENING:
                SetWindowGroupProperty(selectedObj);
                break;

            case SelectionGroupType.PLACEOBJECT:
            case SelectionGroupType.KITCHENBENCH:
            case SelectionGroupType.STAIRS:
            case SelectionGroupType.COLUMN:
            case SelectionGroupType.BEAM:
                SetPlaceObjectGroupProperty(selectedObj);
                break;

            case SelectionGroupType.CEILING:
                SetNonISelectionGroupProperty(selectedObj, "Ceiling");
                SetButtonAvailable("Paste");
                break;
            
            case SelectionGroupType.FLOOR:
                SetNonISelectionGroupProperty(selectedObj, "Floor");
                SetButtonAvailable("Paste");
                break;
        }
    }

    private void SetViewHandlerSelectionObject(string key, ISelectionObject obj, bool showButton = true) {
        var viewHandler = _selectionView.GetSelectElementViewHandler(key);
        viewHandler.SetISelectionObject(obj);
        viewHandler.isOpenerAvailable = showButton;
    }
    private void SetViewHandlerMainObject(string key, GameObject obj, bool showButton = true) {
        var viewHandler = _selectionView.GetSelectElementViewHandler(key);
        viewHandler.SetMainObject(obj);
        viewHandler.isOpenerAvailable = showButton;
    }

    private void SetButtonAvailable(string key, bool showButton = true) {
        var viewHandler = _selectionView.GetSelectElementViewHandler(key);
        viewHandler.isOpenerAvailable = showButton;
    }
    #endregion


    #region Group specific setting methods
    private void SetDoorGroupProperty(GameObject selectedObj) {
        EmptyOpening emptyOpening = selectedObj.GetComponent<EmptyOpening>();
        Skirting doorArch = null;
        ArchRoom emptyOpeningArchRoom = null;

        // i.e. when curve a wall, wall move or when wall closes a gap
        if (emptyOpening != null) {
            emptyOpeningArchRoom = CameraController.self.GetRoomOfArch(emptyOpening.gameObject);
            doorArch = emptyOpening.opening.GetArchOfRoom(emptyOpeningArchRoom);
        }
        else {
            doorArch = selectedObj.GetComponent<SkirtingObj>().skirting;
            emptyOpening = doorArch.opening.emptyOpening;
        }

        // path where the window was created using the editor itself
        if (emptyOpeningArchRoom == null) {
            emptyOpeningArchRoom = CameraController.self.GetRoomOfArch(emptyOpening.gameObject);
        }

        SetViewHandlerSelectionObject("Door", emptyOpening);
        SetViewHandlerSelectionObject("DoorArchitrave", doorArch, emptyOpeningArchRoom.isInterior);
        SetViewHandlerSelectionObject("Resize", emptyOpening);

        // the mainSelectedTrans is never set when those 3 appear in sketchmode
        mainSelectedTrans = emptyOpening.transform;
    }

    /// <summary>
    /// Sets the selected object to the group and the viewhandlers assiciated
    /// with that group. This is needed in `onAccordionMenuOpen` and clicking on
    /// the menu.
    /// </summary>
    /// <param name="selectedObj">The object selected in the scene with the camera pointer/touch event.</param>
    private void SetWindowGroupProperty(GameObject selectedObj) {
        EmptyOpening emptyOpening = selectedObj.GetComponent<EmptyOpening>();
        Skirting windowArch = null;
        Skirting windowSill = null;
        Skirting windowApron = null;
        ArchRoom emptyOpeningArchRoom = null;

        // i.e. when curve a wall, wall move or when wall closes a gap
        if (emptyOpening != null) {
            emptyOpeningArchRoom = CameraController.self.GetRoomOfArch(emptyOpening.gameObject);
            windowArch = emptyOpening.opening.GetArchOfRoom(emptyOpeningArchRoom);
            windowSill = emptyOpening.opening.GetSillOfRoom(emptyOpeningArchRoom);
            windowApron = emptyOpening.opening.GetApronOfRoom(emptyOpeningArchRoom);
        }
        // i.e. when user clicks on arch/sill/apron
        else {
            Skirting skirting = selectedObj.GetComponent<SkirtingObj>().skirting;
            Opening opening = skirting.opening;
            emptyOpening = opening.emptyOpening;
            int whichSide = skirting.whichSide;
            switch (skirting.type) {
                case ProfileType.APRON:
                    windowApron = skirting;
                    windowArch = opening.arch[whichSide];
                    windowSill = opening.sill[whichSide];
                    break;

                case ProfileType.WINDOW_ARCH:
                    windowArch = skirting;
                    windowSill = opening.sill[whichSide];
                    windowApron = opening.apron[whichSide];
                    break;

                case ProfileType.SILL:
                    windowSill = skirting;
                    windowArch = opening.arch[whichSide];
                    windowApron = opening.apron[whichSide];
                    break;
            }
        }

        // path where the window was created using the editor itself
        if (emptyOpeningArchRoom == null) {
            emptyOpeningArchRoom = CameraController.self.GetRoomOfArch(emptyOpening.gameObject);
        }

        // setup
        bool isBayWindow = emptyOpening != null ? emptyOpening.opening.isBay : false;
        bool isInterior = emptyOpeningArchRoom.isInterior;
        SetViewHandlerMainObject("BayWindow", emptyOpening.gameObject, isBayWindow);
        SetViewHandlerSelectionObject("Window", emptyOpening, false);
        SetViewHandlerSelectionObject("WindowArchitrave", windowArch, isInterior);
        SetViewHandlerSelectionObject("Sill", windowSill, isInterior);
        SetViewHandlerSelectionObject("Apron", windowApron, false);
        SetViewHandlerSelectionObject("Resize", emptyOpening);

        // the mainSelectedTrans is never set when those 3 appear in sketchmode
        mainSelectedTrans = emptyOpening.transform;
    }

    /// <summary>
    /// Similar functionality as `SetWindowGroupProperty` and `SetDoorGroupProperty`
    /// The main difference is that this function also sets the side of which
    /// this group belongs to, cornice/skirting if not null
    /// </summary>
    /// <param name="selectedObj"></param>
    private void SetWallGroupProperty(GameObject selectedObj) {
        Wall selectedWall = selectedObj.GetComponent<Wall>();
        WallSide wallSide = selectedWall != null ? selectedWall.GetSide(cameraController.GetCameraTransform().position, touchPosition) : selectedObj.GetComponent<WallSide>();
        Skirting skirting = null;
        Skirting cornice = null;
        
        // normal path, invoker is CameraController.Select
        if (wallSide != null) {
            skirting = wallSide.skirting;
            cornice = wallSide.cornice;
        }
        // anchor can ignore wallside and wall can ignore wallside while the
        // object is in the middle of the scene
        else if (selectedWall != null) {
            wallSide = selectedWall.GetStableWallSide();
            skirting = wallSide.skirting;
            cornice = wallSide.cornice;
        }
        // path in sketchmode since it gets the touchpoint obj directly and not
        // the parent wall
        else {
            Skirting selectedSkirting = selectedObj.GetComponent<SkirtingObj>().skirting;
            wallSide = selectedSkirting.wallSide;
            if (selectedSkirting.type == ProfileType.CORNICE) {
                cornice = selectedSkirting;
                skirting = selectedSkirting.wallSide.skirting;
            }
            else {
                skirting = selectedSkirting;
                cornice = selectedSkirting.wallSide.cornice;
            }
        }

        SetViewHandlerSelectionObject("Wall", wallSide);
        SetViewHandlerMainObject("WallResize", wallSide.wall.gameObject);
        SetViewHandlerSelectionObject("Coving", cornice, wallSide.room.isInterior);
        SetViewHandlerSelectionObject("Skirting", skirting, wallSide.room.isInterior);
        SetButtonAvailable("Paste");

        // the mainSelectedTrans is never set when those 3 appear in sketchmode
        mainSelectedTrans = wallSide.transform;
    }

    private void SetPlaceObjectGroupProperty(GameObject selectedObj) {
        ObjectInfo objectInfo = selectedObj.GetComponent<ObjectInfo>();
        if (objectInfo == null) {
            SkirtingObj skirtingObj = selectedObj.GetComponent<SkirtingObj>();
            if (skirtingObj != null) {
                objectInfo = skirtingObj.skirting.objectInfo;
            }
        }
        Stairs stairs = objectInfo.GetStairs();
        KitchenBench kitchenBench = objectInfo.GetKitchenBench();
        Column column = objectInfo.GetColumn();
        Beam beam = objectInfo.GetBeam();

        if (stairs != null) {
            SetViewHandlerSelectionObject("Riser", stairs);
            SetViewHandlerSelectionObject("Support", stairs);
            SetViewHandlerSelectionObject("Tread", stairs);
        }
        else if (kitchenBench != null) {
            SetViewHandlerSelectionObject("BenchTop", kitchenBench);
            SetViewHandlerSelectionObject("BenchFront", kitchenBench);
            SetViewHandlerSelectionObject("Resize", kitchenBench);
        }
        else if (column != null) {
            bool hasColumnMaterial = column.HasBit(ColumnFlags.AllowMaterial);
            bool hasCoving = column.HasBit(ColumnFlags.AutoGeometry);
            SetViewHandlerSelectionObject("Column", column, hasColumnMaterial);
            SetViewHandlerSelectionObject("Coving", column.cornice, hasCoving);
            SetViewHandlerSelectionObject("Skirting", column.skirting, hasCoving);
        }
        else if (beam != null) {
            SetViewHandlerSelectionObject("Beam", beam);
        }
        else {
            SetViewHandlerSelectionObject("PlaceObject", objectInfo, objectInfo.HasVariants());
        }
        SetButtonAvailable("Paste", objectInfo.CanParentOtherObjects());
        SetViewHandlerSelectionObject("Resize", objectInfo);

        // the mainSelectedTrans is never set when those 3 appear in sketchmode
        mainSelectedTrans = selectedObj.transform;
    }

    /// <summary>
    /// Some groups are abstract enough inombinations for viewhandlers in them,
    /// such that we allow a design where we don't need to keep track of
    /// the viewhandlers ourselves.
    /// This results in much less of a hassle when dealing with these 
    /// Abstract groups. Nonetheless, setting the selection properties here is
    /// necessary. We also allow an indirect way to call `ResetStates` on the
    /// viewhandlers who, in turn, handle complex removal of dependencies that
    /// come from just being able to set the iselectionobject directly.
    /// </summary>
    /// <param selectedObj="The ceiling/floor GameObject"></param>
    /// <param viewHandlerKey="The key belonging to the Dictionary inside SelectionView. This is necessary to set the GameObject belonging to this generic group"></param>
    public void SetNonISelectionGroupProperty(GameObject selectedObj, string viewHandlerKey) {
        SetViewHandlerMainObject(viewHandlerKey, selectedObj);
        mainSelectedTrans = selectedObj.transform;
    }
    #endregion


    /// Highlight method used to highlight the sub-selected objected when
    /// clicked for previewing
    private void ResetGroupSpecificObjects() {
        if (!hasGroup) {
            return;
        }
        _selectionView.CleanGroupViewHandlersSelectionObjects(_currentGroup);
    }

    /// <summary>
    /// Called after the selected object's viewhandler has been decided and
    /// the selection menu has initialized.
    /// This function highlights iff its corresponding opener toggle and
    /// toggles that can be affected by the viewhandler at hand.
    /// It also focuses the camera pointer if there are no multi-selection.
    /// </summary>
    /// <param name="viewHandler">The viewhandler that was clicked.</param>
    private void OnSetViewHandler(SelectElementViewHandler viewHandler) {
        if (viewHandler.mcHasShowToggle) {
            viewHandler.SetShowToggleListener(OnShowToggleValueChanged);
        }
        UpdateShowToggleFlag(viewHandler);
        SetDefaultApplyToSelection(viewHandler);
        HighlightConnectedViewHandlers(viewHandler, true);
        if (!cameraController.multiSelectMode) {
            highlightController.ApplyHighlightedObjects();
        }
    }

    public bool IsNotSameSkirtingInstance(SelectElementViewHandler viewHandler, GameObject selected) {
        if (viewHandler.GetGameObject() == null || selected == null) {
            return true;
        }
        if (selected.GetComponent<SkirtingObj>() == null || viewHandler.GetGameObject().GetComponent<SkirtingObj>() == null) {
            return true;
        }
        Skirting skirting = viewHandler.GetGameObject().GetComponent<SkirtingObj>().skirting;
        Skirting skirting2 = selected.GetComponent<SkirtingObj>().skirting;
        if (skirting == null || skirting2 == null) {
            return true;
        }
        return skirting != skirting2;
    }

    /// <summary>
    /// Actual method where all the flags are updated
    /// </summary>
    /// <param name="viewHandler"></param>
    private void UpdateSelection(SelectElementViewHandler viewHandler) {
        SetDefaultApplyToSelection(viewHandler);
        Debug.LogWarning("UpdateSelection: " + viewHandler);
        if (viewHandler.GetCurrentSelectionObject() != null) {
            SelectElementViewHandler previousViewHandler = selectionMenuManager.previousViewHandler;
            if (!viewHandler.IsSelectionObjectGOEqual(previousViewHandler) && viewHandler.GetGameObject() != cameraController.selectedObj && IsNotSameSkirtingInstance(viewHandler, cameraController.selectedObj)) {
                viewHandler.SelectSelectionProperty(true);
            }
            else {
                viewHandler.HighlightSelectionProperty(true);
            }
        }
        else {
            GameObject gameObject = viewHandler.GetGameObject();
            if (gameObject != null && gameObject != cameraController.selectedObj) {
                cameraController.SelectWithoutEvent(gameObject);
            }
        }

        ClearHighlights();
    }

    /// <summary>
    /// Called when:
    ///  - changing between selections. This removes outline when currently
    /// selecting completely new objects
    ///  -resizing an object. The resize will cause too much outlining
    /// </summary>
    public void ClearHighlights() {
        if (cameraController.multiSelectMode) {
            return;
        }
        highlightController.RemoveHighlightedObjects();
        highlightController.ClearHighlightedObjects();
        highlightController.UpdateHighlightedObjects();
    }

    /// <summary>
    /// Updates the respective movable group functions after the object:
    /// (door: move along its wall, move from one wall to another, switch walls)
    /// (window: move along its wall, move from one wall to another, switch walls)
    /// (emptyOpening: move along its wall, move from one wall to another, switch walls)
    /// </summary>
    private void UpdateDoorOrWindowGroupProperty() {
        if (!hasGroup) {
            return;
        }
        switch (_currentGroup) {
            case SelectionGroupType.DOOR:
                SetDoorGroupProperty(mainSelectedTrans.gameObject);
                break;
            case SelectionGroupType.WINDOW:
                SetWindowGroupProperty(mainSelectedTrans.gameObject);
                break;
            case SelectionGroupType.EMPTY_OPENING:
                SetWindowGroupProperty(mainSelectedTrans.gameObject);
                break;
        }
    }

    private void HighlightConnectedViewHandlers(SelectElementViewHandler viewHandler, bool highlight) {
        List<SelectElementViewHandler> viewHandlers = viewHandler.GetConnectedViewHandlers(_selectionView.selectElementViewHandlerMap);
        if (viewHandlers == null) {
            return;
        }
        for (int i = 0, viewHandlersCount = viewHandlers.Count; i < viewHandlersCount; i++) {
            SelectElementViewHandler connectedViewHandler = viewHandlers[i];
            connectedViewHandler.HighlightSelectionProperty(highlight);
            if (highlight) {
                cameraController.AddSelectedObjects(connectedViewHandler.GetGameObject());
            }
        }
    }

    private void HighlightConnectedViewHandlers(bool highlight, bool clearHighlightedObjects = false) {
        if (_currentViewHandler == null) {
            return;
        }
        HighlightConnectedViewHandlers(_currentViewHandler, highlight);
    }

    private void HighlightGroupIfNoOpenedAccordion() {
        if (_currentViewHandler == null) {
            // if there is no open accordion, clear all highlights and
            // highlight group, then highlight connected group
            ClearHighlights();
            HighlightGroup(true);
            if (!cameraController.multiSelectMode) {
                HighlightConnectedViewHandlers(true);
                highlightController.ApplyHighlightedObjects();
            }
        }
    }

    /// <summary>
    /// Attempt to update the toggle state in selection view.
    /// </summary>
    private void UpdateCurrentShowToggleFlag() {
        UpdateShowToggleFlag(_currentViewHandler);
    }

    private void UpdateShowToggleFlag(SelectElementViewHandler viewHandler) {
        if (viewHandler == null || !viewHandler.mcHasShowToggle) { 
            return;
        }

        Skirting showToggleSkirting = GetViewHandlerShowToggleSkirting(viewHandler);
        if (showToggleSkirting != null) {
            APEXSlideToggle.SetDirection(viewHandler.showToggleReference, showToggleSkirting.isEnabled ? APEXSlideToggle.Direction.RIGHT : APEXSlideToggle.Direction.LEFT);
        }
        else if (CameraController.GetStairs(viewHandler.GetGameObject()) != null) {
            APEXSlideToggle.SetDirection(viewHandler.showToggleReference, CameraController.GetStairs(viewHandler.GetGameObject()).hasRisers ? APEXSlideToggle.Direction.RIGHT : APEXSlideToggle.Direction.LEFT);
        }
        else {
            APEXSlideToggle.SetDirection(viewHandler.showToggleReference, APEXSlideToggle.Direction.RIGHT, false, true);
        }
    }

    private Skirting GetCurrentViewHandlerShowToggleSkirting() {
        return GetViewHandlerShowToggleSkirting(_currentViewHandler);
    }

    private Skirting GetViewHandlerShowToggleSkirting(SelectElementViewHandler viewHandler) {
        if (viewHandler == null) {
            return null;
        }
        return viewHandler.GetCurrentSelectionObject() as Skirting;
    }

    private ISelectionObject GetCurrentSelectionObject() {
        if (_currentViewHandler == null) {
            return null;
        }
        if (_currentViewHandler.GetCurrentSelectionObject() != null) {
            return _currentViewHandler.GetCurrentSelectionObject();
        }

        return null;
    }
    #region Boundbox methods
    /// <summary>
    /// Highlights (or un-highlights) the object based on the flag param.
    /// If the group encapsules multiple items, iterate through all the items
    /// and highlight. `Initialize` method is not needed to be called because
    /// the function isn't expected to be called when the selection view items
    /// are not initiated.
    /// </summary>
    /// <param name="group"></param>
    /// <param name="flag"></param>
    private void HighlightGroup(SelectionGroupType group, bool flag) {
        switch (group) {
            case SelectionGroupType.DOOR:
            case SelectionGroupType.WINDOW:
            case SelectionGroupType.EMPTY_OPENING:
                if (mainSelectedTrans != null) {
                    highlightController.Highlight(mainSelectedTrans.gameObject, flag);
                    if (!cameraController.multiSelectMode) {
                        highlightController.AddHighlightedObject(mainSelectedTrans.gameObject);
                    }
                }
                break;

            default:
                // method for normal groups with multiple select view items
                var selectViewHandlers = _selectionView.GetViewHandlersFromGroup(_currentGroup);
                for (int i = 0, selectViewHandlersCount = selectViewHandlers.Length; i < selectViewHandlersCount; i++) {
                    SelectElementViewHandler viewHandler = selectViewHandlers[i];
                    if (IsViewHandlerObject(viewHandler)) {
                        continue;
                    }
                    if (viewHandler.GetCurrentSelectionObject() == null) {
                        continue;
                    }
                    // outline with the object's associated material name
                    viewHandler.HighlightSelectionProperty(flag);
                }
                break;
        }
    }

    private void HighlightGroup(bool flag) {
        if (!hasGroup) {
            return;
        }
        HighlightGroup(_currentGroup, flag);
    }

    public void UpdateObjectBBox() {
        if (mainSelectedTrans == null)
            return;
        Transform mainTransform = mainSelectedTrans;
        if (_currentGroup == SelectionGroupType.FLOOR){
            mainTransform = cameraController.markerWidget.transform.Find("Disc");
        }
        Bounds selectedBounds = Utils.GetTotalBounds(mainTransform);
        objectCenter = _currentGroup == SelectionGroupType.FLOOR ? Vector3.zero : selectedBounds.center;
        objectExtent = selectedBounds.extents;
        touchPosition = cameraController.touchPosition;

        //include scale widget extents if the scale widget is active
        if (cameraController.scaleWidget.gameObject.activeSelf && _currentGroup != SelectionGroupType.DOOR
         && _currentGroup != SelectionGroupType.WINDOW && _currentGroup != SelectionGroupType.EMPTY_OPENING) {
            selectedBounds = Utils.GetTotalBounds(cameraController.scaleWidget.transform);
            Vector3 scaleWidgetExtent = selectedBounds.extents;
            if ( scaleWidgetExtent.x > objectExtent.x)
                objectExtent.x = scaleWidgetExtent.x;
            if ( scaleWidgetExtent.y > objectExtent.y)
                objectExtent.y = scaleWidgetExtent.y;
            if ( scaleWidgetExtent.z > objectExtent.z)
                objectExtent.z = scaleWidgetExtent.z;
        }
    }

    public SelectElementResizeViewHandler GetResizeHandler() {
        if (_currentViewHandler == null) {
            return null;
        }
        return _currentViewHandler as SelectElementResizeViewHandler;
    }

    public bool IsResizePanelOpen() {
        return GetResizeHandler() != null;
    }

    public bool IsViewHandlerObject(SelectElementViewHandler viewHandler) {
        return viewHandler.viewHandlerName == "Delete" || viewHandler.viewHandlerName == "Resize";
    }

    // When true, we take the object's bounding position. When false, we use the touch position itself.
    private bool useExtentPosition {
        get {
            return _currentGroup == SelectionGroupType.WALL ||
            _currentGroup == SelectionGroupType.STAIRS ||
            _currentGroup == SelectionGroupType.KITCHENBENCH ||
            _currentGroup == SelectionGroupType.COLUMN ||
            _currentGroup == SelectionGroupType.BEAM ||
            _currentGroup == SelectionGroupType.FLOOR ||
            _currentGroup == SelectionGroupType.DOOR ||
            _currentGroup == SelectionGroupType.WINDOW ||
            _currentGroup == SelectionGroupType.EMPTY_OPENING;
        }
    }

    /// <summary>
    /// Limits the panel inside the editor boundary 
    /// Limit calculation:
    ///     The previous checker mechanism, originally, puts the panels over
    ///     other buttons. (i.e. toolbar and minimap). We must take the
    ///     editor boundaries and set as minimum caps.
    ///     Take note that the direction of the anchor changes depending on where
    ///     the panel is position, so preferrably, add the possible size of the
    ///     menu to the cap. This is to prevent assigning new position when
    ///     the menu is open, then close resulting to a return to its initial
    ///     position. This is mostily prevelant when the menu is positioned
    ///     outwards where the menu shrinking can cause a jarring effect
    /// </summary>
    /// <param name="pos">The initially intended position of the menu</param>
    private Vector3 LimitSelectionObjectPosition(Vector3 pos) {
        Vector2 togglePanelSize = _selectionView.openerTogglesViewSize;
        float canvasScaleFactor = UIHelper.canvasScaleFactor;

        bool isMenuShown = _selectionView.isMenuShown;
        Vector2 menuWindowSize = _selectionView.menuWindowSize;
        float addedMenuSizeX = isMenuShown && isRight && (anchorType == UIAnchor.BOTTOMRIGHT || anchorType == UIAnchor.TOPRIGHT) ? canvasScaleFactor * menuWindowSize.x : 0;
        float addedMenuSizeLeft = isMenuShown && !isRight && (anchorType == UIAnchor.BOTTOMLEFT || anchorType == UIAnchor.TOPLEFT) ? canvasScaleFactor * menuWindowSize.x : 0;
        float addedToggleSizeTop = isMenuShown && isTop && (anchorType == UIAnchor.TOPLEFT || anchorType == UIAnchor.TOPRIGHT) ? canvasScaleFactor * (menuWindowSize.y - togglePanelSize.y * 2) : 0;
        float addedToggleSizeBottom = isMenuShown && !isTop && (anchorType == UIAnchor.BOTTOMRIGHT || anchorType == UIAnchor.BOTTOMLEFT) ? canvasScaleFactor * (menuWindowSize.y - togglePanelSize.y * 2) : 0;

        float addedSpaceOffsetX = canvasScaleFactor * (togglePanelSize.x + SPACE_OFFSET);
        float addedSpaceOffsetY = canvasScaleFactor * (togglePanelSize.y + Toolbar.self.toolBarHeight + SPACE_OFFSET);

        pos.x = Mathf.Clamp(pos.x, addedSpaceOffsetX + addedMenuSizeX, Screen.width - (addedSpaceOffsetX + addedMenuSizeLeft));
        pos.y = Mathf.Clamp(pos.y, addedSpaceOffsetY + addedToggleSizeTop, Screen.height - (addedSpaceOffsetY + addedToggleSizeBottom));

        _selectionView.SetSelectionPanelPosition(pos);

        // handles case where only the minimup circle should appear when the 3d panel is positioned at the top left corner
        if (cameraController.minimap.uiHandler.gameObject.activeSelf) {
            Vector2 workingMinimapSize = cameraController.minimap.uiHandler.minimapHolder.sizeDelta * UIHelper.canvasScaleFactor;
            float xPos = isRight ? addedMenuSizeLeft + addedSpaceOffsetX : addedMenuSizeX + addedSpaceOffsetX;
            float yPos = isTop ? addedToggleSizeTop + addedSpaceOffsetY : addedToggleSizeBottom + addedSpaceOffsetY;
            bool canShowPanel = (workingMinimapSize.x + xPos <= pos.x + (isRight ? -addedMenuSizeX : 0) || workingMinimapSize.y + yPos <= pos.y);
            _selectionView.SetSelectionPanelActive(canShowPanel);
        }

        return pos;
    }

    /// <summary>
    /// Computes the base position of the panel.
    /// When the group uses its extents, the 8 corners of the bounding box are
    /// projected to the screen and the corners inside the screen give the
    /// screen bounds. Otherwise, the given position is used.
    /// The panel is hidden when the bounds are out of the screen or the object
    /// is behind the camera.
    /// When the object is on the right half of the screen, the panel is placed
    /// left of the bounds, otherwise right of them, with an offset based on
    /// the camera distance. The panel anchor is updated accordingly.
    /// </summary>
    private Vector2 GetObjectBoundPosition(Vector3 pos) {
        Vector3 offset = Vector3.zero;
        if (_currentGroup == SelectionGroupType.FLOOR) {
            offset = cameraController.markerWidget.transform.position; 
        }
        Vector3 _objCenter = objectCenter + offset;
        Vector3 _objExtent = objectExtent;

        Vector3 worldObjCenter = useExtentPosition ? _objCenter : pos;
        Vector2 screenBoundsMin, screenBoundsMax;
        Utils.InitMinMax(out screenBoundsMin, out screenBoundsMax);

        if (useExtentPosition) {
            Vector2[] result = new Vector2[] {
                WorldToScreenPoint(new Vector3(_objCenter.x - _objExtent.x, _objCenter.y - _objExtent.y, _objCenter.z - _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x + _objExtent.x, _objCenter.y - _objExtent.y, _objCenter.z - _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x - _objExtent.x, _objCenter.y - _objExtent.y, _objCenter.z + _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x + _objExtent.x, _objCenter.y - _objExtent.y, _objCenter.z + _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x - _objExtent.x, _objCenter.y + _objExtent.y, _objCenter.z - _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x + _objExtent.x, _objCenter.y + _objExtent.y, _objCenter.z - _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x - _objExtent.x, _objCenter.y + _objExtent.y, _objCenter.z + _objExtent.z)),
                WorldToScreenPoint(new Vector3(_objCenter.x + _objExtent.x, _objCenter.y + _objExtent.y, _objCenter.z + _objExtent.z))
            };

            for (int i = 0; i < result.Length; ++i) {
                if (IsOnBoundLimit(result[i])) {
                    screenBoundsMin = Vector2.Min(screenBoundsMin, result[i]);
                    screenBoundsMax = Vector2.Max(screenBoundsMax, result[i]);
                }
            }
        }
        else {
            screenBoundsMin = screenBoundsMax = WorldToScreenPoint(worldObjCenter);
        }

        // In editor the object could be visible from the editor screen but really the actual scene camera that will draw
        // the object could have a viewport that excludes it.
        if (Camera.main == null) {
            return Utils.To2D(worldObjCenter);
        }
        Vector3 worldObjPos = Camera.main.WorldToViewportPoint(worldObjCenter);
        float isEnoughSpace = 0;

        // Don't show panel if out of bounds.
        bool canShowPanel = screenBoundsMax.y > 0 && screenBoundsMin.y < Screen.height && screenBoundsMax.x > 0 && screenBoundsMin.x < Screen.width && worldObjPos.z >= isEnoughSpace;
        _selectionView.SetSelectionPanelActive(canShowPanel);
        float distanceFromBound = Mathf.Clamp((worldObjCenter - cameraController.transform.position).magnitude, 
                                              MIN_CAMERA_DIST_TO_OBJ, MAX_CAMERA_DIST_TO_OBJ);
        Vector2 screenPos = WorldToScreenPoint(worldObjCenter);
        isRight = screenPos.x >= Screen.width / 2;

        float maxCameraDistance = (_currentGroup == SelectionGroupType.DOOR || _currentGroup == SelectionGroupType.WINDOW || _currentGroup == SelectionGroupType.EMPTY_OPENING) && !cameraController.aerialMode ? 80 : MAX_CAMERA_DIST_TO_OBJ;
        float factor = UIHelper.canvasScaleFactor * maxCameraDistance;
        float basePosOffsetX = distanceFromBound + factor;
        float panelOffsetX = isRight ? screenBoundsMin.x - basePosOffsetX : screenBoundsMax.x + basePosOffsetX;
        Vector2 panelBasePos = new Vector2(panelOffsetX, screenBoundsMax.y);

        isTop = panelBasePos.y >= Screen.height / 2;
        ChangeSelectionObjectAnchor();
        if (!canShowPanel) {
            panelBasePos = Vector2.zero;
        }
        return panelBasePos;
    }

    /// <summary>
    /// Changes the panel's anchor based on its location on the screen.
    /// If the panel is on the right, IF its near the top of the screen, set
    /// anchor to TOPRIGHT, likewise for bottom. When the panel is on the left,
    /// set anchors to the TOPLEFT or BOTTOMLEFT respectively when its position
    /// is near the top or bottom of the screen
    /// </summary>
    private void ChangeSelectionObjectAnchor() {
        if (isRight) {
            anchorType = isTop ? UIAnchor.TOPRIGHT : UIAnchor.BOTTOMRIGHT;
        }
        else {
            anchorType = isTop ? UIAnchor.TOPLEFT : UIAnchor.BOTTOMLEFT;
        }
        _selectionView.ChangeAnchorPosition(anchorType);
    }

    /// <summary>
    /// A mirror of the `Camera.main.WorldToScreenPoint`
    /// </summary>
    private Vector2 WorldToScreenPoint(Vector3 world) {
        if (Camera.main == null) {
            return Utils.To2D(world);
        }
        return Camera.main.WorldToScreenPoint(world);
    }

    /// <summary>
    /// Returns the position constrained within the screen boundaries
    /// </summary>
    /// <param name="pos">the position to restrict</param>
    private Vector2 LimitScreenPosition(Vector2 pos) {
        Vector2 limFocusScreenPos = pos;
        limFocusScreenPos.x = Mathf.Clamp(limFocusScreenPos.x, 0, Screen.width);
        limFocusScreenPos.y = Mathf.Clamp(limFocusScreenPos.y, 0, Screen.height);
        return limFocusScreenPos;
    }

    /// <summary>
    /// Checks if the bound is within the defined screen limits
    /// </summary>
    private bool IsOnBoundLimit(Vector2 bound) {
       if (bound.x < 0 || bound.x > Screen.width ||
           bound.y < 0 || bound.y > Screen.height) {
           return false;
       }
       return true;
    }
    #endregion
    
    public void SetDefaultApplyToSelection(SelectElementViewHandler viewHandler) {
        if (viewHandler == null) {
            return;
        }
        SelectElementApplyToViewHandler applyToViewHandler = viewHandler as SelectElementApplyToViewHandler;
        if (applyToViewHandler == null && viewHandler.name != "WallResize") {
            _selectionView.SetApplyToDropDownOptionData("Selected");
            return;
        }

        _selectionView.SetApplyToDropdownPanelActive(applyToViewHandler.hasApplyTo);
        if (applyToViewHandler.hasApplyTo) {
            switch (applyToViewHandler.defaultApplyTo) {
                case ApplyTo.SINGLE:
                    _selectionView.SetApplyToDropDownOptionData("Selected");
                    break;
                case ApplyTo.ROOM:
                    _selectionView.SetApplyToDropDownOptionData("Room");
                    break;
                case ApplyTo.STOREY:
                    _selectionView.SetApplyToDropDownOptionData("Floor");
                    break;
                case ApplyTo.BUILDING:
                    _selectionView.SetApplyToDropDownOptionData("Property");
                    break;
            }
        }
        else {
            _selectionView.SetApplyToDropDownOptionData("Selected");
        }
    }
    private void SetDefaultApplyToSelection() {
        SetDefaultApplyToSelection(_currentViewHandler);
    }

    /// <summary>
    /// Returns if the current selected viewhandlers has a skirting.
    /// The Show/Hide opener toggle is only filled for that condition
    /// </summary>
    public bool IsCurrentGroupHasSkirting() {
        if (hasGroup) {
            var viewHandlers = _selectionView.GetViewHandlersFromGroup(_currentGroup);
            foreach (var viewHandler in viewHandlers) {
                if (viewHandler.GetCurrentSelectionObject() as Skirting != null) {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Resize group methods
    /// </summary>
    /// 
    #region Resize methods
    /// <summary>
    /// Called when initiliazing the resize methods in 3d mode.
    /// For 3D and 2D mode, we always need to create the handles before sending
    /// the slider values otherwise the sliders and resize handlers will use a
    /// null reference.
    /// </summary>
    /// <param name="viewHandler"></param>
    private void SetResizeViewHandler3D(SelectElementViewHandler viewHandler) {
        cameraController.scaleWidget.StartScaling();
        cameraController.scaleWidget.UpdateWidget();

        SetResizeData(viewHandler);
        OnSetViewHandler(viewHandler);

        // add the listener after the viewhandler's selected because it depends
        // on the value assigned in SetResizeData
        cameraController.postRenderController.AddPostMeshCallbacks(() => {
            selectionMenuManager.AddResizeListener(viewHandler);
        });
        cameraController.ShowSelectedOpeningDimension(true);
        Opening opening = CameraController.GetOpening(viewHandler.GetGameObject());
        if (opening != null) {
            GameObject openingGO = opening.GetGameObject();
            if (openingGO != null && openingGO != CameraController.self.selectedObj && !MainSystem.shared.sketchMode) {
                CameraController.self.SelectWithoutEvent(openingGO);
                cameraController.ShowSelectedOpeningDimension(true);
            }
            ResizeHandler.ResetOpeningResizeInitialization(opening);
            ResizeHandler.InitializeOpeningResize(opening);
        }
    }
    #endregion

    #region FloorPlan specific options

    public void FloorHide(SelectElementViewHandler viewHandler) {
        ArchRoom selectedRoom = CameraController.self.GetSelectedRoom();
        if (selectedRoom != null) {
            if (!selectedRoom.IsFloorHidden()) {
                MainSystem.shared.markerWidget.SetActive(false);
            }
            _selectionView.SetGroupOpenerTogglesActive(_currentGroup, selectedRoom.IsFloorHidden(), new string[] { "SplitLevel", "Floor" });
            selectedRoom.ShowFloor(selectedRoom.IsFloorHidden());            
        }
        _selectionMenuManager.InvokeSpecialCloseActions = true;
    }

    public void WallHide(Wall wall = null) {
        if (wall == null && CameraController.self.GetSelectedWall() != null) {
            wall = CameraController.self.GetSelectedWall();
        }

        if (wall != null && CameraController.self.GetSelectedWall() == null) {
            CameraController.self.SelectWithoutEvent(wall.gameObject);
        }

        var result = wall.HideShowWall();
        _selectionView.SetGroupOpenerTogglesActive(_currentGroup, wall.isWallShown, new string[] {"Wall", "Skirting", "Coving", "AddDoor", "AddWindow", "WallResize", "WallCurve", "Delete"});
        CameraController.self.ApplyToWallHeight(CameraController.self.mApplyTo, wall, result[0]);
        SelectElementFreeDelegatesHandler.OnWallThicknessChange(wall, result[1]);
        if (_selectionMenuManager) {
            _selectionMenuManager.InvokeSpecialCloseActions = true;
        }
    }

    public void CeilingHide(SelectElementViewHandler viewHandler) {
        ArchRoom selectedRoom = CameraController.self.GetSelectedRoom();
        Wall wall = CameraController.self.GetSelectedWall();
        
        if (selectedRoom != null) {
            _selectionView.SetGroupOpenerTogglesActive(_currentGroup, selectedRoom.IsCeilingHidden(), new string[] {"Ceiling"});
            selectedRoom.ShowCeiling(selectedRoom.IsCeilingHidden());
        }
        _selectionMenuManager.InvokeSpecialCloseActions = true;
    }
    #endregion

    /// <summary>
    /// Handles setting the initial value of the different resize handlers. The
    /// code structure for this is very confusing and needs refinement. The main
    /// source of confusion is:
    ///     - The SelectElementViewHandler only initialize once while currently all
    /// of them need to be initialize again when the resize panel is re-opened. In
    /// READ: `OnCurrentViewHandlerClicked` and can only be solved when we
    /// refactor all resizer objects in the scene to have the 
    /// SelectElementResizeViewHandler instances.
    /// 
    /// Current implementation of the ResizeHandler objects in the scene and
    /// their corresponding order of ViewHandlers
    /// WALL:
    ///     LeftViewHandler - Wall Side via Set Size
    ///     RightViewHandler -
    ///     CenterViewHandler - Wall
    ///     Deletable - None
    /// DOOR:
    ///     LeftViewHandler - Window Size
    ///     RightViewHandler - EditorMode.ResetEditMode via Set Size
    ///     CenterViewHandler - ???
    ///     Deletable - None
    /// OBJECT (Physical) - OldClick:
    ///     LeftViewHandler - Scale via default left resize size calculates
    ///     RightViewHandler - Scale via default right resize size calculates
    ///     CenterViewHandler - Moves the object via drag resize size calculates
    ///     Deletable - ExitCopyMode
    /// KITCHENBENCH:
    ///     LeftViewHandler - Scale via default left resize size calculates
    ///     RightViewHandler - Scale via default right resize size calculates
    ///     CenterViewHandler - Moves the object via drag resize size calculates
    ///     Deletable - None
    /// FLOOR:
    ///     LeftViewHandler - X direction Scale via default left resize size calculates
    ///     RightViewHandler - Z direction Scale via default right resize size calculates
    ///     CenterViewHandler - Moves the object via drag resize size calculates
    ///     Deletable - None
    /// </summary>
    /// <returns>Nothing</returns>
    public void SetResizeViewHandler2D(SelectElementViewHandler viewHandler) {
        SetResizeData(viewHandler);
        OnSetViewHandler(viewHandler);
    }

    private bool EmptyOpeningChecker(Opening o) {
        if (o.door == null && o.window == null && o.emptyOpening != null) {
            return true;
        }
        return false;
    }
    private void SetResizeDoorData(SelectElementResizeViewHandler handler) {
        Opening opening = CameraController.GetOpening(handler.GetGameObject());
        SizeEvaluator.SizeProperty sizeProp = ResizeHandler.SetSizeProperty(opening);

        handler.SetSliderReference(SizeEvaluator.SIZE.HEIGHT, "Height", sizeProp.height.value, sizeProp.height.min, sizeProp.height.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.WIDTH, "Width", sizeProp.width.value, sizeProp.width.min, sizeProp.width.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.LEFTSIDEDISTANCE, "Distance to left wall corner", sizeProp.left.value, sizeProp.left.min, sizeProp.left.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.RIGHTSIDEDISTANCE, "Distance to right wall corner", sizeProp.right.value, sizeProp.right.min, sizeProp.right.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.TOPDISTANCE, "Door to ceiling", sizeProp.top.value, sizeProp.top.min, sizeProp.top.max, SizeEvaluator.UNIT_METER);
        if (EmptyOpeningChecker(opening)) {
            return;
        }
        handler.SetSliderReference(SizeEvaluator.SIZE.PLASTERDIMENSION, "Plaster to door", sizeProp.plasterDimension.value, sizeProp.plasterDimension.min, sizeProp.plasterDimension.max, SizeEvaluator.UNIT_METER);
    }
    private void SetResizeWindowData(SelectElementResizeViewHandler handler) {
        Opening opening = CameraController.GetOpening(handler.GetGameObject());
        SizeEvaluator.SizeProperty sizeProp = ResizeHandler.SetSizeProperty(opening);

        handler.SetSliderReference(SizeEvaluator.SIZE.HEIGHT, "Height", sizeProp.height.value, sizeProp.height.min, sizeProp.height.max, SizeEvaluator.UNIT_METER, !opening.HasBayFloor || !opening.HasBayCeiling);
        handler.SetSliderReference(SizeEvaluator.SIZE.WIDTH, "Width", sizeProp.width.value, sizeProp.width.min, sizeProp.width.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.LEFTSIDEDISTANCE, "Distance to left wall corner", sizeProp.left.value, sizeProp.left.min, sizeProp.left.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.RIGHTSIDEDISTANCE, "Distance to right wall corner", sizeProp.right.value, sizeProp.right.min, sizeProp.right.max, SizeEvaluator.UNIT_METER);
        handler.SetSliderReference(SizeEvaluator.SIZE.BOTTOMDISTANCE, "Sill height", sizeProp.bottom.value, sizeProp.bottom.min, sizeProp.bottom.max, SizeEvaluator.UNIT_METER, !opening.HasBayFloor);
        handler.SetSliderReference(SizeEvaluator.SIZE.TOPDISTANCE, "Window to ceiling", sizeProp.top.value, sizeProp.top.min, sizeProp.top.max, SizeEvaluator.UNIT_METER, !opening.HasBayCeiling);
        if (EmptyOpeningChecker(opening)) {
            return;
        }
        handler.SetSliderReference(SizeEvaluator.SIZE.PLASTERDIMENSION, "Plaster to glass", sizeProp.plasterDimension.value, sizeProp.plasterDimension.min, sizeProp.plasterDimension.max, SizeEvaluator.UNIT_METER);
    }

    private void SetResizeObjectData(SelectElementResizeViewHandler handler) {
        GameObject objGO = (mainSelectedTrans == null && cameraController.sketchMode ? MainSystem.shared.selected2DObj : mainSelectedTrans.gameObject);
        SetResizeObjectData(objGO.GetComponent<ObjectInfo>(), handler);
    }

    public static void SetResizeObjectData(ObjectInfo objectInfo, SelectElementResizeViewHandler handler) {
        float metric = MonoSingleton<UnitConversionController>.Instance.IsDefaultMeasurement() ? SPACE_OFFSET : MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(SPACE_OFFSET);
        bool[] bothDirIsAllowed = new bool[] { false, false, false };
        bothDirIsAllowed = Utils.IsBothDirectionIsAllowedToResize(objectInfo);
        if (objectInfo.scaleType == ScaleType.AspectOverall) {
            bothDirIsAllowed = new bool[] { false, false, false };
        }

            handler.SetSliderReference(SizeEvaluator.SIZE.HEIGHT, "Height", objectInfo.dimensions.y, 0, metric, SizeEvaluator.UNIT_METER, bothDirIsAllowed[1], true);
            string widthLabel = "Width";
            string depthLabel = "Depth";
            if (objectInfo.GetStairs() != null) {
                widthLabel = "Length";
                depthLabel = "Width";
            }
            
            handler.SetSliderReference(SizeEvaluator.SIZE.WIDTH, widthLabel, objectInfo.dimensions.x, 0, metric, SizeEvaluator.UNIT_METER, bothDirIsAllowed[0], true);
            handler.SetSliderReference(SizeEvaluator.SIZE.DEPTH, depthLabel, objectInfo.dimensions.z, 0, metric, SizeEvaluator.UNIT_METER, bothDirIsAllowed[2], true);
    }

    /// <summary>
    /// Update the handle's value for readjustments after moving it.
    /// </summary>
    public void UpdateResizeData() {
        SelectElementResizeViewHandler resizeHandler = GetResizeHandler();
        if (resizeHandler != null) {
            SetResizeData(resizeHandler);
            resizeHandler.UpdateViewInstance();
            cameraController.ShowSelectedOpeningDimension(true);
        }
    }

    /// <summary>
    /// Called first time on 3d accodion slider openers.
    /// Called inside `DoBayWindowMove` and on slider handler changed
    /// This method is only called after the drop event so we don't have to
    /// worry about checking IsEqual where there are multiple selections
    /// </summary>
    private void SetResizeData(SelectElementViewHandler viewHandler) {
        Debug.LogWarning("Handler type: " + viewHandler.GetType() + ", " + viewHandler.viewHandlerName + " group type " + (_currentGroup.ToString()));
        SelectElementResizeViewHandler resizeHandler = GetResizeHandler();
        if (resizeHandler != null) {
            switch (_currentGroup) {
                case SelectionGroupType.DOOR:
                case SelectionGroupType.SKETCHDOOR:
                    SetResizeDoorData(resizeHandler);
                    break;

                case SelectionGroupType.WINDOW:
                case SelectionGroupType.SKETCHWINDOW:
                    SetResizeWindowData(resizeHandler);
                    break;

                case SelectionGroupType.EMPTY_OPENING:
                case SelectionGroupType.SKETCH_EMPTY_OPENING:
                    bool isDoorOpening = CameraController.GetOpening(viewHandler.GetGameObject()).emptyOpening.isDoorOpening;
                    if (isDoorOpening) {
                        SetResizeDoorData(resizeHandler);
                    }
                    else {
                        SetResizeWindowData(resizeHandler);
                    }
                    break;

                case SelectionGroupType.PLACEOBJECT:
                case SelectionGroupType.KITCHENBENCH:
                case SelectionGroupType.SKETCHOBJECT:
                case SelectionGroupType.STAIRS:
                case SelectionGroupType.COLUMN:
                case SelectionGroupType.BEAM:
                    SetResizeObjectData(resizeHandler);
                    break;
            }
        }
    }
}
