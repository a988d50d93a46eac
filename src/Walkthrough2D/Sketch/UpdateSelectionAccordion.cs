/*
 * Drives the 2D sketch's selection menu on every update. From the current selection it decides
 * whether to show, regroup or hide the accordion of opener toggles, keeps the panel next to the
 * selection, and reacts when the user opens or closes a toggle. Update reads the SketchStructure
 * and the SelectionMenuManager singleton, then runs show/hide, the group check, panel positioning
 * and the resize-opener rule, in that order. _targetSelectable is the shared state:
 * ShowSelectionMenuManager sets it to the first selected object, HideSelectionMenuManager clears
 * it, and the toggle callbacks wired in SetupSelectionMenuDelegates act on it. Several steps are
 * deferred through the post-render controller's callbacks or to the next frame.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    /// <summary>
    /// Instances keep their fields between Update calls, so the menu target, the click point and
    /// the last offset carry over from one frame to the next.
    /// </summary>
    public class UpdateSelectionAccordion : IUpdateWalkthrough2D
    {
        // for adjust toggle position so it will have some distance between toggles and acction
        private const float TOGGLES_POS_OFFSET = 32.5f;

        //privates

        //refence instances
        private SketchStructure _sketchStructure;
        /// <summary>
        /// Re-read from SelectionMenuManager.Instance at the start of every Update, so the
        /// callbacks use whichever instance was current on the last update.
        /// </summary>
        private SelectionMenuManager _selectionMenuManager;
        /// <summary>
        /// The object the menu was last shown for, and null after a hide.
        /// IsValidToShowSelectionMenuManager compares it with the current single selection, so the
        /// menu is rebuilt only when that selection changes to another object.
        /// </summary>
        private Selectable _targetSelectable;

        //variable for compute selection menu position
        private Vector3 _onShowPointerWorldPosition;
        /// <summary>
        /// Stored as a world point and projected back to the screen on every read, so the value
        /// follows the camera after the menu was shown.
        /// </summary>
        private Vector3 _onShowPointerPosition
        {
            get
            {
                return _sketchStructure.GetScreenClickPosition(_onShowPointerWorldPosition);
            }
        }
        /// <summary>
        /// _lastOffsetX and _lastOffsetY edit one axis of _lastOffset in place.
        /// </summary>
        private float _lastOffsetX
        {
            get => _lastOffset.x;
            set => _lastOffset.x = value;
        }
        private float _lastOffsetY
        {
            get => _lastOffset.y;
            set => _lastOffset.y = value;
        }
        /// <summary>
        /// The offset last applied by ComputeBestSelectionMenuPanelPosition. The sign of its x
        /// tells GetSelectionMenuPanelPosition which side to push the panel to when it overlaps
        /// measurement labels.
        /// </summary>
        private Vector3 _lastOffset;


        /// <summary>
        /// Expects a SketchStructure. The as-cast yields null for any other structure type.
        /// </summary>
        public void Update(W2DStructure structure)
        {
            _sketchStructure = structure as SketchStructure;
            _selectionMenuManager = SelectionMenuManager.Instance;

            // While a delete is pending (the Delete toggle sets this flag), the whole update is
            // skipped, so the menu is not rebuilt for an object that is about to be removed.
            if (_sketchStructure.isDeleteSelectedObjectDirty)
                return;


            //HACK handle selection for bay window
            //===================================================================================
            var lastSelectedObject = SceneTrackers.lastSelection;
            var isselectBayWindow = lastSelectedObject != null && lastSelectedObject.IsWindow;
            // The bay window opener is updated only for single selections. It is disabled first,
            // then enabled when the last selected element is a window with a bay window. With
            // several objects selected, its previous state is left as it was.
            if (SceneTrackers.hasSelected.Count == 1)
            {
                var bayWindowOpenerHandler = _selectionMenuManager.selectionView.GetSelectElementViewHandler("BayWindow");
                bayWindowOpenerHandler.isOpenerAvailable = false;
                if (isselectBayWindow && lastSelectedObject.window.bayWindow != null)
                {
                    // The opener's main object is the window's opening GameObject, not the
                    // window's own.
                    bayWindowOpenerHandler.SetMainObject(lastSelectedObject.window.opening.GetGameObject());
                    bayWindowOpenerHandler.isOpenerAvailable = true;
                }
            }
            //===================================================================================

            if (IsValidToShowSelectionMenuManager())
            {
                // Showing takes priority. With exactly one object selected, the menu is rebuilt
                // when no group is showing or the selection moved to another object.
                ShowSelectionMenuManager();
            }
            else if (IsValidToHideSelectionMenuManager())
            {
                // Hiding happens only when nothing is selected while a group is showing; a
                // multi-selection keeps the menu.
                HideSelectionMenuManager();
            }

            // Runs after show/hide, so a multi-selection that mixes groups switches the menu to
            // the common SKETCHOBJECT group.
            CheckForChangeSelectionGroup();

            var isPanelActive = _selectionMenuManager.selectionView.selectionPanel.gameObject.activeSelf;
            var isResizing = ResizeHandler.IsResizingWithSlider; // im resizing widget and slider 
            // The panel is repositioned on each frame it is visible, except while a widget is
            // being resized with the slider.
            if (isPanelActive && !isResizing)
            {
                // The lambda computes the position when the callback runs, not now, so it uses the
                // selection's screen bounds at that later point.
                Action action = () => _selectionMenuManager.selectionView.SetSelectionPanelPosition(GetSelectionMenuPanelPosition());
                CameraController.self.postRenderController.AddPostMeshCallbacks(action);
            }

            // Runs last and may call ShowSelectionMenuManager again when items were added to or
            // removed from the selection.
            HandleMultiResizeSelectionUI();
        }

        /// <summary>
        /// Compares every pair of selected objects and returns true at the first pair whose
        /// selectAccordionGroup differs. Zero or one selected object gives false. Four objects take
        /// up to 6 comparisons.
        /// </summary>
        private bool AreSelectedObjectsHasDifferentGroup()
        {
            var selectedObjects = _sketchStructure.selectedObjects;
            var selectedAmount = selectedObjects.Count;

            for (int i = 0; i < selectedAmount; i++)
            {
                var first = selectedObjects[i];
                for (int j = i + 1; j < selectedAmount; j++)
                {
                    var second = selectedObjects[j];
                    if(first.accordionInfo.selectAccordionGroup != second.accordionInfo.selectAccordionGroup)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Example: selecting object A while no group shows returns true. Once a group is showing
        /// and _targetSelectable is A, it returns false until a different single object is
        /// selected.
        /// </summary>
        private bool IsValidToShowSelectionMenuManager()
        {
            var isSelectSingleObject = _sketchStructure.selectedObjects.Count == 1;

            return isSelectSingleObject && (!_selectionMenuManager.hasGroup || _targetSelectable != _sketchStructure.selectedObjects[0]);
        }

        private bool IsValidToHideSelectionMenuManager()
        {
            return _sketchStructure.selectedObjects.Count == 0 && _selectionMenuManager.hasGroup;
        }

        /// <summary>
        /// The target and the world point of the current click are stored before the default-info
        /// check, so they stay set even when that check hides the menu.
        /// </summary>
        private void ShowSelectionMenuManager()
        {
            _targetSelectable = _sketchStructure.selectedObjects[0];
            _onShowPointerWorldPosition = _sketchStructure.GetWorldClickPosition(_sketchStructure.input.clickCurrentScreenPosition);

            // Objects whose accordion info equals Selectable.defaultAccordionInfo get no menu at
            // all.
            if (_targetSelectable.accordionInfo == Selectable.defaultAccordionInfo)
            {
                HideSelectionMenuManager();
                return;
            }

            // Closes any open view handler before the new group's toggles are shown.
            _selectionMenuManager.HideCurrentViewHandler();
            _selectionMenuManager.SetGroupAndShowOpenerToggles(_targetSelectable.accordionInfo.selectAccordionGroup);
            // Placed immediately here; Update also re-queues the position on each frame while the
            // panel is active.
            _selectionMenuManager.selectionView.SetSelectionPanelPosition(GetSelectionMenuPanelPosition());
            SetupSelectionMenuDelegates();
        }

        /// <summary>
        /// Clearing the target means the next single selection always counts as a change.
        /// </summary>
        private void HideSelectionMenuManager()
        {
            _selectionMenuManager.HideAll();
            _selectionMenuManager.RemoveAllDelegates();
            _targetSelectable = null;
        }

        /// <summary>
        /// Every apply-to choice is passed to the camera controller; only the WallResize handler
        /// needs extra handling.
        /// </summary>
        private void OnApplyToDropdownItemClicked(SelectElementViewHandler viewHandler, ApplyTo applyTo)
        {
            CameraController.self.SetApplyTo(applyTo);
            var viewHandlerName = viewHandler.viewHandlerName;
            switch (viewHandlerName)
            {
                case "WallResize":
                    SelectElementFreeDelegatesHandler.OnWallResizeApplyToChange(viewHandler);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Acts only while a group is showing. A mixed selection forces SKETCHOBJECT; otherwise the
        /// menu follows the target's group. Each branch rebuilds the toggles only when the group
        /// actually differs, so a steady selection does not rebuild the menu on every frame.
        /// </summary>
        private void CheckForChangeSelectionGroup()
        {
            if (_selectionMenuManager.hasGroup)
            {
                if (AreSelectedObjectsHasDifferentGroup())
                {
                    if (_selectionMenuManager.currentGroup != SelectionGroupType.SKETCHOBJECT)
                    {
                        _selectionMenuManager.HideCurrentViewHandler();
                        _selectionMenuManager.SetGroupAndShowOpenerToggles(SelectionGroupType.SKETCHOBJECT);
                    }
                }
                else
                {
                    if (_targetSelectable.accordionInfo.selectAccordionGroup != _selectionMenuManager.currentGroup)
                    {
                        _selectionMenuManager.HideCurrentViewHandler();
                        _selectionMenuManager.SetGroupAndShowOpenerToggles(_targetSelectable.accordionInfo.selectAccordionGroup);
                    }
                }
            }
        }

        /// <summary>
        /// The Resize opener is available only for fewer than two selected objects: 1 keeps it, 2
        /// disables it. When the tracker reports added or removed items and the selection is not
        /// empty, the menu is rebuilt for selectedObjects[0], even if Update already showed it this
        /// frame.
        /// </summary>
        void HandleMultiResizeSelectionUI()
        {
            var sketchStructure = _sketchStructure;
            var resizeHandler = SelectionMenuManager.Instance.GetSelectElementViewHandlerByName("Resize");
            var multiSelectedObjectCount = sketchStructure.selectedObjects.Count;
            resizeHandler.isOpenerAvailable = multiSelectedObjectCount < 2;

            if (sketchStructure.selectedTracker.HasNewItem() || sketchStructure.selectedTracker.HasRemovedItem())
            {
                if (multiSelectedObjectCount > 0)
                {
                    ShowSelectionMenuManager();
                }
            }
        }

        private void SetupSelectionMenuDelegates()
        {
            // A null position delegate leaves placement to the calls in this class. The "Room"
            // option is taken out of the apply-to dropdowns for the 2D sketch.
            _selectionMenuManager.SetPanelPositionDelegate(null);
            _selectionMenuManager.SetAllOpenerToggleOpenDelegate(OnToggleOpen);
            _selectionMenuManager.SetAllOpenerToggleCloseDelegate(OnToggleClose);
            _selectionMenuManager.SetAllApplyToDropDownsDelegate(OnApplyToDropdownItemClicked);
            _selectionMenuManager.RemoveOptionFromApplyToDropDown("Room");
            _selectionMenuManager.SetAllApplyToViewHandlersDelegate();
        }

        /// <summary>
        /// True when the panel, centred at atPosition, overlaps any of the given rects.
        /// </summary>
        private bool AreSelecitonMenuTogglesOverlapping(Vector3 atPosition, params Rect[] otherRects)
        {
            return GetOverlappingRectFromSelectionMenuToggles(atPosition, otherRects).Length > 0;
        }

        /// <summary>
        /// Moves the selection panel's rect value so its centre is atPosition and collects every
        /// given rect it touches. Overlaps with allowInverse set to true also matches rects with
        /// negative width or height.
        /// </summary>
        private Rect[] GetOverlappingRectFromSelectionMenuToggles(Vector3 atPosition, params Rect[] otherRects)
        {
            var overlappingRects = new List<Rect>();

            var togglesParentRect = _selectionMenuManager.selectionView.selectionPanel.rect;
            togglesParentRect.center = atPosition;

            var otherRectAmount = otherRects.Length;
            for (int i = 0; i < otherRectAmount; i++)
            {
                var otherRect = otherRects[i];
                if (togglesParentRect.Overlaps(otherRect, true))
                {
                    overlappingRects.Add(otherRect);
                }
            }

            return overlappingRects.ToArray();
        }

        /// <summary>
        /// Builds an axis-aligned bounding box for each dimension label from its four world
        /// corners, then divides the size by the canvas scale factor. The size is set after xMin
        /// and yMin, so the box shrinks toward its min corner. Example: (100,100)-(300,200) with
        /// scale 2 becomes (100,100)-(200,150).
        /// </summary>
        private Rect[] GetSelectedMeasurementsRect()
        {
            var dimensionGroup = _sketchStructure.dimensionGroup;
            var dimensionViewCount = dimensionGroup.views.Length;
            var rects = new Rect[dimensionViewCount];
            for (int i = 0; i < dimensionViewCount; i++)
            {
                var rect = new Rect();
                var dimensionRect = dimensionGroup.views[i].GetComponent<RectTransform>();
                var worldCorners = new Vector3[4];
                dimensionRect.GetWorldCorners(worldCorners);
                rect.xMin = Mathf.Min(worldCorners[0].x, worldCorners[1].x, worldCorners[2].x, worldCorners[3].x);
                rect.xMax = Mathf.Max(worldCorners[0].x, worldCorners[1].x, worldCorners[2].x, worldCorners[3].x);
                rect.yMin = Mathf.Min(worldCorners[0].y, worldCorners[1].y, worldCorners[2].y, worldCorners[3].y);
                rect.yMax = Mathf.Max(worldCorners[0].y, worldCorners[1].y, worldCorners[2].y, worldCorners[3].y);
                rect.size /= UIHelper.canvasScaleFactor;
                rects[i] = rect;
            }
            return rects;
        }

        /// <summary>
        /// Starts from the pointer's screen point at show time and adds 32.5 × mult × dpiRatio on
        /// +x and on -y. Past 90% of the width, x flips negative; below 90% of the height, y flips
        /// positive. Example: dpiRatio 1, mult 1, pointer (1000, 300) on a 1080×1920 screen: xRatio
        /// 0.93 gives x -32.5, yRatio 0.16 gives y +32.5, so the result is (967.5, 332.5).
        /// </summary>
        private Vector3 ComputeBestSelectionMenuPanelPosition(float mult)
        {
            var xRatio = _onShowPointerPosition.x / Screen.width;
            var yRatio = _onShowPointerPosition.y / Screen.height;
            var hideThreshold = 0.1f;
            var offset = TOGGLES_POS_OFFSET * mult * UIHelper.dpiRatio;

            _lastOffset = new Vector3(offset, - offset, 0);
            if (xRatio > (1f - hideThreshold))
            {
                _lastOffsetX = -offset;
            }
            if (yRatio < (1f - hideThreshold))
            {
                _lastOffsetY = offset;
            }
            return _onShowPointerPosition + _lastOffset;
        }

        /// <summary>
        /// Takes the largest (positive) or smallest centre coordinate on the axis (0 is x, 1 is y).
        /// It then adds sign × half of the last rect's size plus half the panel's sizeDelta, scaled
        /// by dpiRatio. Empty input returns 0. Example: positive, centres 100 and 150, last rect
        /// width 40, panel width 200, dpiRatio 1: 150 + 20 + 100 = 270.
        /// </summary>
        private float GetBestCenterAxisValueFromRects(int axis, bool positive, params Rect[] rects)
        {
            var rectCount = rects.Length;
            if (rectCount == 0) return 0;

            float value = rects[0].center[axis];
            float rectSize = rects[0].size[axis] * 0.5f; 
            for (int i = 1; i < rectCount; i++)
            {
                var rect = rects[i];
                var rectValue = rect.center[axis];
                rectSize = rect.size[axis] * 0.5f;
                if (positive) value = Mathf.Max(value, rectValue);
                else value = Mathf.Min(value, rectValue);
            }
            var sizeDelta = _selectionMenuManager.selectionView.selectionPanel.sizeDelta;
            var panelSize = sizeDelta[axis] / 2f;
            var sign = (positive ? 1f : -1f);
            value += (sign * rectSize + panelSize) * UIHelper.dpiRatio;
            return value;
        }

        /// <summary>
        /// Returns the wall reference of the first selected object that has one, or null when none
        /// does, including an empty selection.
        /// </summary>
        private WallReference GetSelectedFirstWallReference()
        {
            var selectedObjects = _sketchStructure.selectedObjects;
            var selectedAmount = selectedObjects.Count;
            WallReference wallRef = null;

            for (int i = 0; i < selectedAmount; i++)
            {
                wallRef = selectedObjects[i].entity.cached.wallReference;
                if (wallRef!= null) break;
            }

            return wallRef;
        }

        /// <summary>
        /// Uses one of two strategies. If the first selected object has a screenBoundable with a
        /// usable screen rect, the panel goes beside that rect on the side with more screen width.
        /// Otherwise it goes near the click point and is pushed past any measurement labels it
        /// overlaps.
        /// </summary>
        private Vector3 GetSelectionMenuPanelPosition()
        {
            var pos = _selectionMenuManager.selectionView.selectionPanelPosition;
            var selectedObjects = _sketchStructure.selectedObjects;

            ScreenBoundable screenBoundable = null;
            // A quarter-inch gap kept between the object's bounds and the panel.
            var moveAwayOffset = ScalarConversion.InchesToPixels(0.25f);
            
            if(selectedObjects.Count > 0)
            {
                screenBoundable = selectedObjects[0].screenBoundable;

                if (screenBoundable != null)
                {
                    //CMP-5896 need to arrange object menu bar position
                    var rect = screenBoundable.GetScreenRect();
                    // A rect thinner than 0.001 on either axis leaves the panel's current position
                    // unchanged.
                    if (rect.width < 0.001f || rect.height < 0.001f)
                    {
                        return pos;
                    }

                    // Clamping to the screen bases the side choice on the visible part of an
                    // object that extends off screen.
                    rect.xMin = Mathf.Max(rect.xMin, 0);
                    rect.xMax = Mathf.Min(rect.xMax, Screen.width);

                    rect.yMin = Mathf.Max(rect.yMin, 0);
                    rect.yMax = Mathf.Min(rect.yMax, Screen.height);

                    pos = rect.center;

                    var xMin = rect.xMin - moveAwayOffset;
                    var xMax = rect.xMax + moveAwayOffset;

                    // leftSpace is the width from the padded right edge to the screen's right
                    // edge; rightSpace is the padded left edge's distance from x = 0.
                    var leftSpace = (Screen.width - xMax);
                    var rightSpace = xMin;

                    var selectionView = _selectionMenuManager.selectionView;
                    // Example: a 1080-wide screen, rect x 200..500 and a 24 px gap: leftSpace is
                    // 556 and rightSpace is 176, so pos.x is 524 with a TOPLEFT anchor. pos.y
                    // stays at the rect's centre.
                    if (leftSpace > rightSpace)
                    {
                        pos.x = xMax;
                        selectionView.ChangeAnchorPosition(UIAnchor.TOPLEFT);
                    }
                    else
                    {
                        pos.x = xMin;
                        selectionView.ChangeAnchorPosition(UIAnchor.TOPRIGHT);
                    }

                    return pos;
                }
            }

            // Fallback when nothing is selected or the first selection has no screenBoundable.
            var selectedMeasureRect = GetSelectedMeasurementsRect();
            pos = ComputeBestSelectionMenuPanelPosition(1);
            var overlappingRects = GetOverlappingRectFromSelectionMenuToggles(pos, selectedMeasureRect);
            if (overlappingRects.Length > 0)
            {
                // Only x is corrected, toward the side the offset already pointed to: right when
                // _lastOffsetX, just set by the call above, is non-negative.
                pos.x = GetBestCenterAxisValueFromRects(0, _lastOffsetX >= 0, overlappingRects);
            }

            return pos;
        }

        /// <summary>
        /// Maps a selectable to the GameObject of its wall, door, window or opening, checked in
        /// that order; any other element gives null. For walls it first calls
        /// GetSelectedObjects.RemoveObjOnSelection with the sketch structure.
        /// </summary>
        private GameObject GetSelectedObject(Selectable selectable)
        {
            var sceneElement = selectable.sceneElement;
            if (sceneElement == null)
            {
                Debug.Log("Not a recognizable scene element");
                return null;
            }

            if (sceneElement.IsWall)
            {
                GetSelectedObjects.RemoveObjOnSelection(selectable, _sketchStructure);
                return sceneElement.wall.gameObject;
            }

            if (sceneElement.IsDoor)
            {
                return sceneElement.door.gameObject;
            }

            if (sceneElement.IsWindow)
            {
                return sceneElement.window.gameObject;
            }

            if (sceneElement.IsOpening)
            {
                return sceneElement.opening.GetGameObject();
            }

            return null;
        }

        /// <summary>
        /// Dispatches on the opened toggle's handler name; names not listed do nothing. The target
        /// is read once on entry.
        /// </summary>
        private void OnToggleOpen(SelectElementViewHandler viewHandler)
        {
            var cameraController = CameraController.self;
            var target = _targetSelectable;

            var viewHandlerName = viewHandler.viewHandlerName;
            switch (viewHandlerName)
            {
                case "Copy":
                    cameraController.copyPasteController.Copy(GetSelectedObject(target));
                    break;

                case "Paste":
                    var original = GetSelectedObject(target);
                    // The copy's placement is handed to MovePastedObject together with the world
                    // point of the paste click.
                    var pasted = cameraController.copyPasteController.Paste(original);
                    Vector3 clickWorldPos = _sketchStructure.GetWorldClickPosition(_sketchStructure.input.clickStartPasteScreenPosition);
                    cameraController.MovePastedObject(pasted, original, clickWorldPos, true);
                    break;

                case "Delete":
                    // Delete only sets the flag and hides the menu; Update then returns early
                    // while the flag stays set.
                    _sketchStructure.isDeleteSelectedObjectDirty = true;
                    HideSelectionMenuManager();
                    break;

                case "Swing":
                    ToggleDoorSwing();
                    viewHandler.SetOpenerIsOnValue(false); // needs update so opener toggle will set back to unchecked
                    break;

                case "Hinge":
                    ToggleDoorHinge();
                    viewHandler.SetOpenerIsOnValue(false); // needs update so opener toggle will set back to unchecked
                    break;

                case "StairsReverse":
                    ReverseStairs();
                    viewHandler.SetOpenerIsOnValue(false); // needs update so opener toggle will set back to unchecked
                    break;

                // The free view handler is pointed at the first selected wall found, then its open
                // handler runs and the A/B height markers are added.
                case "WallResize":
                    (viewHandler as SelectElementFreeViewHandler).SetMainObject(GetSelectedFirstWallReference().wall.gameObject);
                    SelectElementFreeDelegatesHandler.OnWallResizeOpen(viewHandler);
                    ShowWallHeightIndicators();
                    break;
                    
                case "WallCurve":
                    // Curving and the 3D preview hide the menu straight away, because the handle
                    // widget or the walkthrough view takes over.
                    ShowCurvingHandle();
                    HideSelectionMenuManager();
                    break;

                case "ShowIn3D":
                    ShowOpeningIn3D();
                    HideSelectionMenuManager();
                    break;

                case "BayWindow":
                    _selectionMenuManager.selectionView.SetApplyToDropdownPanelActive(false);
                    BayWindowUIHelper.OnToggleOpen(viewHandler);
                    break;

                case "AddDoor":
                    // Requests a tap-to-drop of a new door on the sketch, then unchecks the toggle
                    // so it acts like a button; AddWindow does the same for windows.
                    cameraController.poController.RequestSketchTapOpeningDrop(POType.DOOR, _sketchStructure);
                    viewHandler.SetOpenerIsOnValue(false);
                    break;

                case "WallHide":
                    // The target's wall, or null when the target is not a wall, goes to a new
                    // SelectionMenuDelegate3D. Closing repeats this call when
                    // InvokeSpecialCloseActions is set.
                    Wall hideWall = null;
                    if (target.sceneElement.IsWall)
                    {
                        hideWall = target.sceneElement.wall;
                    }
                    var wallHideDelegate = new SelectionMenuDelegate3D();
                    wallHideDelegate.WallHide(hideWall);
                    break;

                case "AddWindow":
                    cameraController.poController.RequestSketchTapOpeningDrop(POType.WINDOW, _sketchStructure);
                    viewHandler.SetOpenerIsOnValue(false);
                    break;

                case "Resize":
                    // hack to fix a resize widget that shows up in 2d pov when resize toggled
                    cameraController.scaleWidget.isUsingScaleWidget = false;

                    var stairs2D = target.entity.GetComponent<Stairs2D>();// if not null, the selection is a stairs
                    var rawOpening = target.entity.GetComponent<RawOpening>();// if not null, the selected is window/emptyflishing opening
                    var object2D = target.entity.GetComponent<Object2D>();// if not null, the selection is a 2D Object ("Fridage, dishwasher etc")

                    // The three branches are tried in order: stairs, raw opening, 2D object.
                    // Stairs and 2D objects get a ResizableEdges widget the first time, registered
                    // with resizedTracker, and lose their rotation widget, which OnToggleClose
                    // brings back.
                    if (stairs2D != null)
                    {
                        // for stairs
                        if(target.entity.GetComponent<ResizableEdges>() == null)
                        {
                            Resize2DObjectsAndStairs.AttachWidget(target, _sketchStructure);
                            _sketchStructure.resizedTracker.AddComponent(stairs2D.entity.GetComponent<ResizableEdges>());
                        }
                        SelectionMenuDelegate3D.SetResizeObjectData(CameraController.GetMainObject(stairs2D.stairs3D.gameObject).GetComponent<ObjectInfo>(), viewHandler as SelectElementResizeViewHandler);

                        (target.select as SelectStairs).DestroyRotationWidget();
                    }
                    else if (rawOpening != null)
                    {
                        // for window
                        var resizeWindowHandler = viewHandler as SelectElementResizeViewHandler;
                        // Windows and openings get no edge widget. The resize handler is pointed
                        // at the opening's GameObject and handed to the 3D menu delegate as the 2D
                        // handler.
                        resizeWindowHandler.SetMainObject(GetSelectedObject(_targetSelectable));
                        MainSystem.shared.selected2DObj = resizeWindowHandler.GetGameObject();
                        SelectionMenuDelegate3D.Instance.SetResizeViewHandler2D(viewHandler);
                    }
                    else if (object2D != null)
                    {
                        // for object
                        if (target.entity.GetComponent<ResizableEdges>() == null)
                        {
                            Resize2DObjectsAndStairs.AttachWidget(target, _sketchStructure);
                            _sketchStructure.resizedTracker.AddComponent(target.entity.GetComponent<ResizableEdges>());
                        }
                        var obj = object2D.objectInfo;
                        SelectionMenuDelegate3D.SetResizeObjectData(obj, viewHandler as SelectElementResizeViewHandler);
                        MainSystem.shared.selected2DObj = obj.gameObject;
                        (target.select as SelectObject2D).DestroyRotationWidget();
                    }

                    // Both steps are deferred: the resize listener is added in a post-mesh
                    // callback, and the resize data is refreshed one frame later, after the state
                    // set in the branches above.
                    cameraController.postRenderController.AddPostMeshCallbacks(() =>
                    {
                        _selectionMenuManager.AddResizeListener(viewHandler);
                    });

                    Utils.CallMethodNextFrame(() =>
                    {
                        SelectionMenuDelegate3D.Instance.UpdateResizeData();
                    });

                    break;
            }
        }

        /// <summary>
        /// Null handlers are ignored. Teardown is done for the listed handlers; any other name
        /// closes with no extra work here.
        /// </summary>
        private void OnToggleClose(SelectElementViewHandler viewHandler)
        {
            if (viewHandler != null)
            {
                var viewHandlerName = viewHandler.viewHandlerName;
                switch (viewHandlerName)
                {
                    case "WallResize":
                        SelectElementFreeDelegatesHandler.OnWallResizeClose(viewHandler);
                        break;
                    case "BayWindow":
                        BayWindowUIHelper.OnToggleClose(viewHandler);
                        break;
                    case "WallHide":
                        // Repeats the hide call from OnToggleOpen only when the manager asks for
                        // special close actions.
                        if (!_selectionMenuManager.InvokeSpecialCloseActions) break;
                        Wall hideWall = null;
                        if (_targetSelectable.sceneElement.IsWall)
                        {
                            hideWall = _targetSelectable.sceneElement.wall;
                        }
                        var wallHideDelegate = new SelectionMenuDelegate3D();
                        wallHideDelegate.WallHide(hideWall);
                        break;
                    case "Support":
                        SelectElementApplyToDelegatesHandler.OnStairSupportClose(viewHandler);
                        break;
                    case "Resize":
                        // hack to restore 2d widgets that were destroyed when toggling resize
                        if(_targetSelectable != null)
                        {
                            var selectable = _targetSelectable;
                            // Clears the resize state, then restores the rotation widget that was
                            // destroyed when Resize opened. Windows and other selectables only log
                            // a message.
                            Resize2DObjectsAndStairs.RemoveResizeState(selectable);

                            var selectStairs = selectable.select as SelectStairs;
                            var selectObject2D = selectable.select as SelectObject2D;
                            if (selectStairs != null)
                            {
                                selectStairs.ShowRotationWidget();
                            }
                            else if (selectObject2D != null)
                            {
                                selectObject2D.ShowRotationWidget();
                            }
                            else
                            {
                                Debug.Log(
                                    "Unable to restore rotation widget because of incorrect selectable");
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Swing and Hinge share ToggleDoor; only the flag differs.
        /// </summary>
        private void ToggleDoorSwing()
        {
            ToggleDoor();
        }

        private void ToggleDoorHinge()
        {
            ToggleDoor(true);
        }

        /// <summary>
        /// Applies to every selected object that has a door reference. Single doors flip their
        /// swing side, and also the hinge end when toggleHinge is set. Garage doors flip only the
        /// hinge end, whichever toggle is used. All other types flip exactly one of the two. Each
        /// changed door marks its wall for update and queues a post-mesh refresh of its
        /// representation with the initial camera.
        /// </summary>
        private void ToggleDoor(bool toggleHinge = false)
        {
            var selectedObjects = _sketchStructure.selectedObjects;
            var selectedCount = selectedObjects.Count;

            for (int i = 0; i < selectedCount; i++)
            {
                var selectedObject = selectedObjects[i];
                if (selectedObject != null)
                {
                    var doorRef = selectedObject.entity.cached.doorReference;
                    if (doorRef != null)
                    {
                        if (doorRef.door.type == Door.Type.Single)
                        {
                            if (toggleHinge)
                            {
                                doorRef.door.ToggleHingeAtStart();
                            }
                            doorRef.door.ToggleSwingSide();
                        }
                        else if (doorRef.door.type == Door.Type.Garage)
                        {
                            doorRef.door.ToggleHingeAtStart();
                        }
                        else
                        {
                            if (toggleHinge)
                            {
                                doorRef.door.ToggleHingeAtStart();
                            }
                            else
                            {
                                doorRef.door.ToggleSwingSide();
                            }
                        }

                        doorRef.opening.wall.NeedUpdate();

                        Action action = () => CreateDoorRepresentations.UpdateDoorReference(doorRef, _sketchStructure.initialCam.unityCamera);

                        CameraController.self.postRenderController.AddPostMeshCallbacks(action);
                    }
                }
            }
        }

        /// <summary>
        /// Works only when exactly one selected object carries a WallReference. The handle sits
        /// under the wall holder at the arc midpoint of the wall's first wallVecs entry, turned to
        /// the wall's direction. It then becomes the only selection, and the selection and
        /// dimensions are marked dirty.
        /// </summary>
        private void ShowCurvingHandle()
        {
            float myoffset = 1.0f;
            if (_sketchStructure != null
                && _sketchStructure.selectedObjects.Count == 1)
            {
                var wallReference = _sketchStructure.selectedObjects[0].entity.GetComponent<WallReference>();
                if (wallReference != null)
                {
                    var wall = wallReference.wall;
                    var handleWidget = HandleWidget.Create(WidgetType.CurveHandle);
                    handleWidget.GetTransform().SetParent(_sketchStructure.wallHolder.transform);
                    handleWidget.AttachWallReference(wallReference);
                    var p1 = wallReference.wall.startPt;
                    var p2 = wallReference.wall.endPt;
                    var dir = (p2 - p1);
                    dir.Normalize();
                    // Vector3.Angle is unsigned (0 to 180 degrees), so the yaw is negated for
                    // directions with positive z and non-zero x. Example: a direction of (0.707,
                    // 0, 0.707) gives 45 degrees, which is used as -45.
                    float angle = Vector3.Angle(Vector3.right, dir);
                    if ((dir.x > 0 && dir.z > 0)
                            ||
                        (dir.x < 0 && dir.z > 0))
                    {
                        angle = -angle;
                    }
                    handleWidget.SetPos(wall.wallVecs[0].arcMidPt);
                    handleWidget.go.transform.rotation = Quaternion.Euler(new Vector3(0, angle, 0));
                    handleWidget.AddSelectableHandleOnStructure(_sketchStructure, false);

                    // myoffset multiplies the handle's scale; at 1.0 only the canvas scale factor
                    // changes it.
                    var handleTransform = handleWidget.GetTransform();
                    var handleSize = handleTransform.localScale;
                    handleSize *= UIHelper.canvasScaleFactor * myoffset;
                    handleTransform.localScale = handleSize;

                    var handleSelectable = handleWidget.GetSelectable();
                    ((handleSelectable.highlight) as HighlightWidget).SetHighlightColor(UIThemeBindExtension.Get_SELECTION_BackgroundNormal());
                    handleSelectable.accordionInfo = Selectable.defaultAccordionInfo;
                    // The second selectable is built from the first, and only the last one is put
                    // into selectedObjects below.
                    handleSelectable = handleWidget.entity.AddSelectable(new MoveSelectedWallCurveWidget(handleWidget, wallReference, _sketchStructure.selectables));
                    handleSelectable = handleWidget.entity.AddSelectable(new SelectHandleWidget(handleSelectable));
                    handleWidget.AddWidgetOnStructure(_sketchStructure);

                    _sketchStructure.ClearSelectedObjects();
                    _sketchStructure.selectedObjects.Add(handleSelectable);
                    _sketchStructure.isSelectedObjectDirty = true;
                    _sketchStructure.showCurvingHandleWidget = true;
                    _sketchStructure.isDimensionsDirty = true;
                }
            }
        }

        /// <summary>
        /// For one selected door, window or empty opening (a later match overrides an earlier one),
        /// switches to walkthrough mode 2 units out from the opening's centre at head height on the
        /// current storey, looking at the opening. The side (z, 0, -x) is tried first; if that
        /// point is in no room, (-z, 0, x) is used without a further check. Example: an opening
        /// along +x gives a first candidate offset of (0, 0, -2).
        /// </summary>
        private void ShowOpeningIn3D()
        {
            if (_sketchStructure != null
                && _sketchStructure.selectedObjects.Count == 1)
            {
                Opening op = null;
                var doorRef = _sketchStructure.selectedObjects[0].entity.GetComponent<DoorReference>();
                var windowRef = _sketchStructure.selectedObjects[0].entity.GetComponent<WindowReference>();
                var emptyOpeningRef = _sketchStructure.selectedObjects[0].entity.GetComponent<EmptyOpeningReference>();
                if (doorRef != null)
                    op = doorRef.door.opening;
                if (windowRef != null)
                    op = windowRef.window.opening;
                if (emptyOpeningRef != null)
                    op = emptyOpeningRef.opening;

                if (op != null)
                {
                    float offset = 2.0f;
                    Vector3 p1, p2;
                    var controller = CameraController.self;
                    var headheight = controller.HeadHeight;
                    var storeyHeight = controller.currentStorey.transform.position.y;
                    op.GetWorldEndPoints(out p1, out p2);
                    var mid = op.GetCenter();
                    var dir = (p2 - p1).normalized;
                    dir = new Vector3(dir.z, 0, -dir.x);
                    var pos = dir * offset + mid;
                    mid.y = storeyHeight + headheight;
                    pos.y = storeyHeight + headheight;

                    //check if is valid position
                    if (!controller.IsPtInAnyRoom(pos , true))
                    {
                        dir = (p2 - p1).normalized;
                        dir = new Vector3(-dir.z, 0, dir.x);
                        pos = dir * offset + mid;
                        pos.y = storeyHeight + headheight;
                    }
                    controller.SetPreviewActive(false, false);
                    controller.SetSketchActive(false, false);
                    controller.SetAreaActive(false, false);
                    controller.WalkthroughMode(pos);
                    controller.LookInDirection((mid - pos).normalized, 0f);
                    _sketchStructure.selectedObjects.Clear();

                    // On the next frame the 3D menu is set up and the opening is selected with the
                    // Resize handler as the forced view handler, then the highlights are cleared.
                    Utils.CallMethodNextFrame(() =>
                    {
                        var menu = SelectionMenuDelegate3D.Instance;
                        menu.Setup();
                        var resizeViewHandler = menu.selectionView.GetSelectElementViewHandler("Resize");
                        controller.Select(op.GetGameObject(), null, true, callSelectionMenuManagerDelegate: true, forceViewHandler: resizeViewHandler);
                        menu.ClearHighlights();
                    });
                }
            }
        }

        /// <summary>
        /// Reverses the 3D stairs behind each selected 2D stairs; other selections and stairs with
        /// no 3D counterpart are skipped.
        /// </summary>
        private void ReverseStairs()
        {
            var selectedObjects = _sketchStructure.selectedObjects;
            var selectedCount = selectedObjects.Count;
            for (int i = 0; i < selectedCount; i++)
            {
                var selectedObject = selectedObjects[i];
                if (selectedObject != null)
                {
                    var stairs2D = selectedObject.entity.GetComponent<Stairs2D>();
                    if (stairs2D != null && stairs2D.stairs3D != null)
                    {
                        stairs2D.stairs3D.Reverse();
                    }
                }
            }

        }

        /// <summary>
        /// For each selected wall, places two height indicators labelled A and B at the wall's
        /// start and end points. They are lifted to y = 3.5 and parented to the widget holder, then
        /// registered with the structure and passed to their camera-size scaler. Selections without
        /// a WallReference are skipped.
        /// </summary>
        private void ShowWallHeightIndicators()
        {
            var selectedObjectsCount = _sketchStructure.selectedObjects.Count;
            if (selectedObjectsCount > 0)
            {
                foreach (var v in _sketchStructure.selectedObjects)
                {
                    var wallReference = v.entity.GetComponent<WallReference>();
                    if (wallReference != null)
                    {
                        var wall = wallReference.wall;
                        var wallHeightIndicatorA = HandleWidget.Create(WidgetType.WallHeightIndicator);
                        wallHeightIndicatorA.entity.core.transform.SetParent(_sketchStructure.widgetHolder.transform);
                        wallHeightIndicatorA.AttachWallReference(wallReference);
                        var wallHeightIndicatorB = HandleWidget.Create(WidgetType.WallHeightIndicator);
                        wallHeightIndicatorB.entity.core.transform.SetParent(_sketchStructure.widgetHolder.transform);
                        wallHeightIndicatorB.AttachWallReference(wallReference);

                        var textMeshProA = wallHeightIndicatorA.GetGameObject().GetComponentInChildren<TextMeshPro>();
                        var textMeshProB = wallHeightIndicatorB.GetGameObject().GetComponentInChildren<TextMeshPro>();
                        if (textMeshProA != null)
                        {
                            textMeshProA.text = "A";
                        }
                        if (textMeshProB != null)
                        {
                            textMeshProB.text = "B";
                        }

                        wallHeightIndicatorA.SetWidgetColor(UITheme.wall_height_indicator.color);
                        wallHeightIndicatorB.SetWidgetColor(UITheme.wall_height_indicator.color);

                        var p1 = wallReference.wall.startPt;
                        var p2 = wallReference.wall.endPt;
                        p1.y = p2.y = 3.5f;
                        wallHeightIndicatorA.go.transform.position = p1;
                        wallHeightIndicatorB.go.transform.position = p2;

                        wallHeightIndicatorA.AddWidgetOnStructure(_sketchStructure);
                        wallHeightIndicatorB.AddWidgetOnStructure(_sketchStructure);

                        wallHeightIndicatorA.go.GetComponent<ObjectScalerByCameraSize>().OnCreatePointIndicator();
                        wallHeightIndicatorB.go.GetComponent<ObjectScalerByCameraSize>().OnCreatePointIndicator();
                    }
                }
            }

        }
    }
}
