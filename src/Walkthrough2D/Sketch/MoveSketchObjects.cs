/*
 * Handles drag interactions in the 2D sketch and preview views. MoveSelectedObjects runs on every
 * update and reads the structure's input state and selection. For each object being moved it calls
 * the IMovable methods in order: OnInitialMove on the first drag frame, Move on each later drag
 * frame, and OnStop on release. MoveWallObject, MoveWidget, ResizeWidget and RotateWidget are the
 * IMovable implementations for walls and image handles. MoveWallCorners shows an indicator over
 * wall start corners. Resize2DObjectsAndStairs builds resize handles from the shared scale
 * widget's faces, keeps them aligned, and tears them down when the object is moved or deselected.
 */
using System.Linq;
using UnityEngine;

namespace Walkthrough2D.Sketch
{

    /// <summary>
    /// Moves a single wall. The geometry is left to Wall.MoveWall, which gets the current and
    /// previous drag points. The wall's own select and highlight visuals are hidden during the drag
    /// and restored in OnStop.
    /// </summary>
    public class MoveWallObject : IMovable
    {
        private Wall _wall;
        private WallReference _wallReference;

        private IHighlight _highlight;
        private ISelect _select;

        private System.Collections.Generic.List<WallReference> _wallReferences;
        private System.Collections.Generic.List<Selectable> _selectables;

        /// <summary>
        /// Last drag point that Wall.MoveWall accepted. OnInitialMove seeds it, and Move replaces
        /// it only when MoveWall returns a value.
        /// </summary>
        private Vector3 _prevPosition;

        /// <summary>
        /// Private, so outside code has to use the constructor that supplies the wall and its
        /// lists.
        /// </summary>
        private MoveWallObject()
        {
        }

        public MoveWallObject(Wall wall, System.Collections.Generic.List<WallReference> wallReferences,
            System.Collections.Generic.List<Selectable> selectables)
        {
            _wall = wall;

            _wallReferences = wallReferences;
            _selectables = selectables;

            // Takes the first WallReference whose cached wall is this wall. Its Selectable
            // supplies the select and highlight objects used throughout the drag.
            _wallReference = wallReferences.Find(x => x.entity.cached.wallReference.wall == _wall);
            _select = _wallReference.GetSelectable().select;
            _highlight = _wallReference.GetSelectable().highlight;
        }

        public bool multi { get; set; }
        /// <summary>
        /// The wall midpoint, so the offset that MoveSelectedObjects computes from the click is
        /// measured from this point.
        /// </summary>
        public Vector3 center => _wall.midpoint;
        public Vector3 initialWorldClickPosition { get; set; }

        /// <summary>
        /// Called on each drag frame. A null return from MoveWall leaves _prevPosition unchanged,
        /// so the next frame is measured from the last accepted point rather than the rejected one.
        /// </summary>
        public void Move(Vector3 worldClickPosition, W2DStructure structure)
        {
            if (_wall != null)
            {
                if (_highlight.isHighlighted)
                    _highlight.Hide();

                (_select as SelectWall).Hide();

                var v = _wall.MoveWall(worldClickPosition, _prevPosition);
                if (v != null)
                    _prevPosition = (Vector3)v;

                (structure as SketchStructure).isDimensionsDirty = true;
            }
        }

        /// <summary>
        /// Converts the caller's offset back into a world point. Example: midpoint (2,0,3) plus
        /// offset (0.5,0,-1) gives (2.5, y, 2), where y is taken from the wall's transform.
        /// </summary>
        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure structure)
        {
            var sketchStructure = structure as SketchStructure;

            _prevPosition = _wall.midpoint + offsetFromCenter;
            _prevPosition.y = _wall.transform.position.y;
            // Passes true only when the first selected object that carries a wall reference is
            // this wall's own selectable.
            Wall.StartMoveWall(
                sketchStructure.selectedObjects.Find(selectable => selectable.entity.cached.wallReference != null) ==
                _wallReference.GetSelectable());

            (_select as SelectWall).Hide();
            // FinishUnhandledObjectsMovementEnd reads isMovingWall to end the wall move if the
            // drag is abandoned before OnStop runs.
            sketchStructure.isMovingWall = true;
            sketchStructure.isDimensionsDirty = true;
        }

        /// <summary>
        /// Ends the wall move and clears the moving flag. The selection outline is shown at once,
        /// and the highlight is refreshed one frame later.
        /// </summary>
        public void OnStop(Vector3 position, W2DStructure structure)
        {
            var sketchStructure = structure as SketchStructure;

            Wall.EndMoveWall();
            sketchStructure.isMovingWall = false;

            // The highlight is re-applied one frame later by hiding it and then showing it again.
            Utils.CallMethodNextFrame(() =>
            {
                _highlight.Hide();
                _highlight.Show();
            });

            (_select as SelectWall).Show();

            sketchStructure.isDimensionsDirty = true;

            Debug.Log("Dimensions is set to true");
        }
    }

    /// <summary>
    /// A per-update system that serves both sketch and preview structures. _didStartMoving survives
    /// between updates and is shared by property-area dragging and object dragging. The other
    /// fields are set at the start of each Update and cleared again at its end.
    /// </summary>
    public class MoveSelectedObjects : IUpdateWalkthrough2D
    {
        private SketchStructure _sketchStructure;
        private Preview.PreviewStructure _previewStructure;
        private InputState _input;
        private System.Collections.Generic.List<Selectable> _movingSelectables;

        private W2DStructure _structure;

        private bool _didStartMoving = false;
        /// <summary>
        /// Set when a preview press lands on the property area. While it is true, OnMoveObjects
        /// does nothing.
        /// </summary>
        private bool _isOverArea = false;
        /// <summary>
        /// Selection state of the property area, as returned by the aspect ratio handler's
        /// SelectAreaProperty.
        /// </summary>
        private bool _isAreaSelected = false;
        bool isOnSketch;

        /// <summary>
        /// Exactly one of the two casts is non-null when the structure is a SketchStructure or a
        /// PreviewStructure, and isOnSketch decides which one each helper reads.
        /// </summary>
        public void Update(W2DStructure structure)
        {
            _structure = structure;

            _sketchStructure = structure as SketchStructure;
            _previewStructure = structure as Preview.PreviewStructure;
            isOnSketch = _sketchStructure != null;

            SetReferences();

            // The property area runs first, so an _isOverArea set on this frame's press already
            // blocks OnMoveObjects in the same update.
            OnMovePropertyArea();
            OnMoveObjects();
            FinishUnhandledObjectsMovementEnd();

            ResetReferences();

            // Clearing the structures means no references to the structure are kept between
            // updates.
            _sketchStructure = null;
            _previewStructure = null;
        }

        private void SetReferences()
        {
            _input = isOnSketch ? _sketchStructure.input : _previewStructure.input;
            _movingSelectables = GetSelectedObjects();
        }

        private void ResetReferences()
        {
            _input = null;
            _movingSelectables = null;
        }

        /// <summary>
        /// Handles a drag that began but never reached OnStop. Once GetSelectedObjects returns
        /// null, for example because the click cycle ended, any active wall move is ended and the
        /// moving flag is reset.
        /// </summary>
        private void FinishUnhandledObjectsMovementEnd()
        {
            if (_didStartMoving && _movingSelectables == null)
            {
                if (isOnSketch && _sketchStructure.isMovingWall)
                {
                    Wall.EndMoveWall();
                    _sketchStructure.isMovingWall = false;
                }


                _didStartMoving = false;
            }
        }

        /// <summary>
        /// Returns the structure's own selection list, not a copy, so later RemoveAt and Add calls
        /// change the real selection. It returns null, which disables moving, unless a click cycle
        /// is active, the selection is non-empty, and the press began on a selected object.
        /// Example: pressing on an unselected object returns null.
        /// </summary>
        private System.Collections.Generic.List<Selectable> GetSelectedObjects()
        {
            var selectables = isOnSketch ? _sketchStructure.selectedObjects : _previewStructure.selectedObjects;
            var selectable = isOnSketch
                ? _sketchStructure.inputClickStartSelectable
                : _previewStructure.inputClickStartSelectable;

            if (!_input.clickCycleActive || selectables.Count == 0 || !selectables.Contains(selectable))
                return null;
            else
                return selectables;
        }

        private void OnMoveObjects()
        {
            // Object moves are skipped in three cases: nothing is being moved, the sketch is ready
            // to create a wall, or the press is over the preview property area.
            if (_movingSelectables == null || (isOnSketch && _sketchStructure.createWallState.isReady) || _isOverArea)
                return;

            // In the preview, objects move only in 2D view mode.
            if (_previewStructure != null && _previewStructure.isOn2DViewMode == false)
                return;

            // First drag frame: each moving object is initialized once, and the highlights are
            // hidden until release.
            if (_input.didDrag && !_didStartMoving)
            {
                SelectedObjectsOnInitialMove();
                SelectedObjectsHighlight(false);
                _didStartMoving = true;
            }

            // On the preview, the aspect ratio update callback also fires on every moving frame,
            // if one is registered.
            if (_input.isDeltaFromStartDrag)
            {
                SelectedObjectsMove();

                if (AspectRatioHandler.OnChangeAspectRatioUpdate != null && !isOnSketch)
                {
                    AspectRatioHandler.OnChangeAspectRatioUpdate();
                }
            }

            // Release after a drag. A click without a drag never reaches OnStop, because
            // _didStartMoving and the initial move happen only on didDrag.
            if (_input.didDrag && _input.clickEnd)
            {
                SelectedObjectsStop();
                SelectedObjectsHighlight(true);
                _didStartMoving = false;
            }
        }

        /// <summary>
        /// Showing restores every highlight. Hiding also hides the selection outline of each wall,
        /// which is detected through its SelectWall selector.
        /// </summary>
        private void SelectedObjectsHighlight(bool highlight)
        {
            foreach (var selectable in _movingSelectables)
            {
                if (highlight)
                    selectable.highlight.Show();
                else 
                {
                    selectable.highlight.Hide();

                    var s = selectable.select as SelectWall;
                    if (s != null)
                        s.Hide();
                }
            }
        }

        /// <summary>
        /// If any moving object is a room, every non-room object is dropped. Their selection is
        /// hidden and, because the list is shared, they leave the structure's selection too.
        /// Example: [wall, roomA, roomB] becomes [roomA, roomB], with archRooms [A, B].
        /// </summary>
        private void SelectedObjectsOnInitialMove()
        {
            var archRooms = new System.Collections.Generic.List<ArchRoom>();
            for (int i = 0; i < _movingSelectables.Count; i++)
            {
                if (_movingSelectables[i].entity.cached.roomReference != null)
                    archRooms.Add(_movingSelectables[i].entity.cached.roomReference.archRoom);
            }

            if (archRooms.Count > 0)
            {
                // Walks backwards so that RemoveAt does not shift entries that have not been
                // visited yet.
                for (int i = _movingSelectables.Count - 1; i >= 0; i--)
                {
                    var ss = _movingSelectables[i];
                    ss.highlight.Hide();

                    if (ss.entity.cached.roomReference == null)
                    {
                        if (ss.select != null && ss.select.isSelected)
                            ss.select.Hide();

                        _movingSelectables.RemoveAt(i);
                    }
                }
            }


            Selectable clickStartSelectable = isOnSketch
                                                  ? _sketchStructure.inputClickStartSelectable
                                                  : _previewStructure.inputClickStartSelectable;
            Vector3 startWorldClick = GetStartWorldClick();
            // The offset is taken against the click-start object's center. Example: a click at
            // (3,0,4) on a center of (2,0,2) gives (1,0,2). y is zeroed below.
            Vector3 offsetFromCenter = startWorldClick - clickStartSelectable.move.center;

            offsetFromCenter.y = 0f;

            // Runs after the offset is computed, because it replaces inputClickStartSelectable
            // with a ghost room's selectable.
            HandleGhostRooms();

            if (archRooms.Count > 0)
            {
                // Rooms move as a group through the static MoveRoom.rooms, so only the first
                // remaining selectable is initialized and tracked. Its multi flag reports whether
                // others share the move.
                MoveRoom.rooms = archRooms;

                var iss = _movingSelectables[0];
                iss.move.multi = _movingSelectables.Count > 1;
                iss.move.initialWorldClickPosition = startWorldClick;
                iss.move.OnInitialMove(offsetFromCenter, _structure);
                SceneTrackers.StartMove(iss.sceneElement);

                // Adding to movedTracker is what Resize2DObjectsAndStairs.HandleMovedStairs reacts
                // to when it removes resize handles from a single moved object.
                _structure.movedTracker.AddComponent(iss);
            }
            else
            {
                for (int i = 0; i < _movingSelectables.Count; i++)
                {
                    var s = _movingSelectables[i];
                    s.move.multi = _movingSelectables.Count > 1;
                    s.move.initialWorldClickPosition = startWorldClick;
                    s.move.OnInitialMove(offsetFromCenter, _structure);
                    SceneTrackers.StartMove(s.sceneElement);

                    _structure.movedTracker.AddComponent(s);
                }
            }
        }

        /// <summary>
        /// Creates a GhostRoom for each moving room and registers its selectable as selectable and
        /// selected. The room's own 2D selectables are removed, and the ghost becomes the
        /// click-start object; when there are several ghosts, the last one wins.
        /// </summary>
        private void HandleGhostRooms()
        {
            var ghostRooms = new System.Collections.Generic.List<GhostRoom>();

            foreach (var sel in _movingSelectables)
            {
                var rr = sel.entity.cached.roomReference;

                if (rr != null)
                {
                    var gr = GhostRoom.Create(rr);
                    ghostRooms.Add(gr);
                }
            }

            // Ghosts are added in a second loop. On the sketch, selectedObjects is the same list
            // as _movingSelectables, and adding to it while the first foreach enumerates it would
            // throw InvalidOperationException.
            foreach (var room in ghostRooms)
            {
                _sketchStructure.selectables.Add(room.selectable);
                _sketchStructure.selectedObjects.Add(room.selectable);

                room.room2D.RemoveSelectables(_sketchStructure);

                _sketchStructure.inputClickStartSelectable = room.GetSelectable();
            }
        }

        private void SelectedObjectsMove()
        {
            var selectedObjects = isOnSketch ? _sketchStructure.selectedObjects : _previewStructure.selectedObjects;
            Selectable clickStartSelectable = isOnSketch
                ? _sketchStructure.inputClickStartSelectable
                : _previewStructure.inputClickStartSelectable;
            Vector3 currentWorldClick = GetCurrentWorldClick();

            // The click-start object is checked again because HandleGhostRooms may have replaced
            // it. If it is not in the selection, nothing moves this frame.
            if (selectedObjects.Contains(clickStartSelectable))
            {
                for (int i = 0; i < _movingSelectables.Count; i++)
                {
                    var s = _movingSelectables[i];
                    s.move.Move(currentWorldClick, _structure);
                }
            }
        }

        private void SelectedObjectsStop()
        {
            Vector3 currentWorldClick = GetCurrentWorldClick();

            // Stops the objects in reverse list order. After each OnStop, the object's scene
            // element is ended in SceneTrackers.
            for (int i = _movingSelectables.Count - 1; i >= 0; i--)
            {
                var s = _movingSelectables[i];
                s.move.OnStop(currentWorldClick, _structure);
                SceneTrackers.EndMove(s.sceneElement);
            }
        }

        /// <summary>
        /// Converts a screen point through the active structure's camera and forces y to 0, so all
        /// drag math happens on the ground plane.
        /// </summary>
        private Vector3 GetWorldClick(Vector3 screenPos)
        {
            return Utils.SetY((isOnSketch ? _sketchStructure.camera.unityCamera : _previewStructure.camera.unityCamera)
                .ScreenToWorldPoint(screenPos), 0f);
        }

        private Vector3 GetStartWorldClick()
        {
            return GetWorldClick(_input.clickStartScreenPosition);
        }

        private Vector3 GetCurrentWorldClick()
        {
            return GetWorldClick(_input.clickCurrentScreenPosition);
        }

        /// <summary>
        /// Preview only. It drags the property area through the aspect ratio handler and is ignored
        /// while the disclaimer is being edited. Example: a press and release on the area without a
        /// drag sets _isOverArea on the press, and on the release calls SelectAreaProperty because
        /// no drag started.
        /// </summary>
        void OnMovePropertyArea()
        {
            if (isOnSketch)
                return;

            if (!_input.clickCycleActive || CameraController.self.disclaimerController.IsEditing)
                return;

            if (_input.clickStart)
                _isOverArea =
                    CameraController.self.aspectRationHandler.IsOverAreaProperty(_input.clickStartScreenPosition);

            // A drag moves the area only if the area was already selected and the press began on
            // it.
            if (_input.didDrag && _isAreaSelected && _isOverArea)
                _didStartMoving = true;

            if (_input.isDeltaFromStartDrag && _didStartMoving && _isOverArea)
            {
                // The current screen position is what gets passed, not a difference from the
                // press.
                Vector3 delta = _input.clickCurrentScreenPosition;
                CameraController.self.aspectRationHandler.MovePropertyArea(delta);
            }

            if (_input.clickEnd)
            {
                // Re-checked at the release position. After this block, _isOverArea is always
                // false.
                _isOverArea =
                    CameraController.self.aspectRationHandler.IsOverAreaProperty(_input
                        .clickCurrentScreenPosition);

                if (!_didStartMoving && _isOverArea)
                    _isAreaSelected = CameraController.self.aspectRationHandler.SelectAreaProperty();


                // Releasing away from a selected area calls SelectAreaProperty again and stores
                // the returned state.
                if (!_isOverArea && _isAreaSelected)
                    _isAreaSelected = CameraController.self.aspectRationHandler.SelectAreaProperty();

                CameraController.self.aspectRationHandler.MoveAreaPropertyEnd();

                // _didStartMoving is reset here only when the release is over the area. Otherwise
                // FinishUnhandledObjectsMovementEnd resets it.
                if (_isOverArea)
                {
                    _didStartMoving = false;
                    _isOverArea = false;
                }
            }
        }
    }

    /// <summary>
    /// Sketch only. On each update it looks for a wall start corner under the cursor and shows a
    /// zoom-scaled indicator there. A release on a corner pins the indicator, which stops hover
    /// tracking until a later release.
    /// </summary>
    public class MoveWallCorners : IUpdateWalkthrough2D
    {
        /// <summary>
        /// Snap radius in world units, measured between positions whose y is zeroed.
        /// </summary>
        private const float MIN_DISTANCE = 0.2f;
        /// <summary>
        /// Bounds for the size passed to indicator.SetSize.
        /// </summary>
        float MIN_SIZE = 15;
        float MAX_SIZE = 45;

        private SketchStructure sketcher;
        private InputState _input;

        private System.Collections.Generic.List<WallReference> _wallReferences;

        private UnityEngine.Camera camera => sketcher.camera.unityCamera;

        private WallReference _selectedWallReference;
        /// <summary>
        /// Start point examined most recently by IsWallCornerDetected, even when it was not a
        /// match. The indicator is placed here.
        /// </summary>
        private Vector3 wallvecPosition = Vector3.zero;
        /// <summary>
        /// Last detected corner. Vector3.one means none, which a real corner can never equal
        /// because corner points have y set to 0.
        /// </summary>
        private Vector3 prevWallVecPosition = Vector3.one;
        private MoveCornerIndicator indicator;

        private bool didClick;
        private bool newCorner;

        public void Update(W2DStructure structure)
        {
            sketcher = structure as SketchStructure;
            indicator = MoveCornerIndicator.sharedInstance;
            _input = sketcher.input;
            _wallReferences = sketcher.walls;

            DetectInput();
        }

        /// <summary>
        /// On release over a corner, didClick is toggled. If the indicator was pinned and the
        /// release lands on the same corner, it unpins and hides. On a different corner, the toggle
        /// is undone, so the indicator stays pinned and moves to the new corner. A release away
        /// from every corner unpins it.
        /// </summary>
        void DetectInput()
        {
            if (_input.clickEnd)
            {
                bool detected = IsWallCornerDetected();
                if (detected)
                {
                    ToggleClick();

                    if (didClick)
                        ShowWallCornerIndicator(detected);
                    else
                    {
                        ShowWallCornerIndicator(detected);
                        if (newCorner)
                            ToggleClick();
                        else
                            indicator.ShowCorner(false);
                    }
                }
                else
                    didClick = false;
            }


            // While pinned, only the indicator's position and size are refreshed, one frame later,
            // and hover detection is skipped.
            if (didClick)
            {
                Utils.CallMethodNextFrame(() => { UpdateCornerInidicator(); });
                return;
            }

            // Hover path: the indicator is shown or hidden to match whether the cursor is near a
            // corner.
            bool wallDetected = IsWallCornerDetected();

            ShowWallCornerIndicator(wallDetected);

            if (wallDetected)
            {
                Utils.CallMethodNextFrame(() => { UpdateCornerInidicator(); });
            }
        }

        /// <summary>
        /// Places the indicator at the corner's screen position and shrinks it as orthographicSize
        /// grows. Example: size 1 gives 45. Size 8 gives 45 - 7*3 = 24. At size 15 or above, 45 -
        /// 42 = 3, which is clamped up to 15.
        /// </summary>
        void UpdateCornerInidicator()
        {
            var screenPos = sketcher.GetScreenClickPosition(wallvecPosition);
            indicator.SetScreenPosition(screenPos);

            float orthoSize = camera.orthographicSize;
            float sliderMin = 1;
            float sliderMax = 15;
            float size =  ((Mathf.Clamp(orthoSize,sliderMin,sliderMax)-1) * (MAX_SIZE/sliderMax));
            size = MAX_SIZE - size;
            size = Mathf.Clamp(size,MIN_SIZE,MAX_SIZE);

            indicator.SetSize(size);

        }

        void ShowWallCornerIndicator(bool show)
        {
            indicator.ShowCorner(show);
            UpdateCornerInidicator();
        }


        /// <summary>
        /// Only the first segment of each wall is checked, and only when it has a start joint. The
        /// first start point within MIN_DISTANCE wins, and the wall reference is recorded only when
        /// that corner differs from the last one.
        /// </summary>
        private bool IsWallCornerDetected()
        {
            var worldPos = sketcher.GetWorldClickPosition(_input.clickCurrentScreenPosition);
            worldPos.y = 0f;

            for (int i = 0; i < _wallReferences.Count; i++)
            {
                var wall = _wallReferences[i].wall;
                var wallVec = wall.wallVecs[0];

                if (wallVec.startJoint != null)
                {
                    var startPt = wallVec.offsetStartPt;
                    startPt.y = 0f;
                    wallvecPosition = startPt;

                    if (Vector3.Distance(worldPos, startPt) < MIN_DISTANCE)
                    {
                        // Unity's Vector3 inequality treats approximately equal points as equal,
                        // so tiny float drift does not count as a new corner.
                        newCorner = wallvecPosition != prevWallVecPosition ? true : false;
                        if (newCorner)
                        {
                            _selectedWallReference = _wallReferences[i];
                            prevWallVecPosition = wallvecPosition;
                        }

                        return true;
                    }
                }
            }

            // No corner matched, so the sentinel is restored and the next detection counts as a
            // new corner.
            prevWallVecPosition = Vector3.one;
            return false;
        }

        void ToggleClick()
        {
            didClick = !didClick;
        }
    }

    /// <summary>
    /// Moves an image reference so that it keeps the offset between the handle and the image that
    /// was captured at drag start. The offsetFromCenter argument is not used.
    /// </summary>
    class MoveWidget : IMovable
    {
        private ImageReference imgReference;

        private Transform transform;
        private HandleWidget handle;
        public UnityEngine.Events.UnityAction onStopAction;

        public bool multi { get; set; }
        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }

        private Preview.PreviewStructure previewStruc;

        public MoveWidget(ImageReference imgReference, HandleWidget handle)
        {
            this.imgReference = imgReference;
            this.transform = imgReference.gameObject.transform;
            this.handle = handle;
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
        {
            previewStruc = sketcher as Preview.PreviewStructure;

            initialWorldClickPosition = handle.go.transform.position;
            center = transform.position;
        }

        public void Move(Vector3 position, W2DStructure sketcher)
        {
            // Example: center (5,0,5) with the handle at (6,0,5) gives an offset of (-1,0,0). A
            // click at (8,0,7) then places the image at (7,0,7), with y kept at the center's
            // height.
            position += (center - initialWorldClickPosition);
            position.y = center.y;

            transform.position = position;
            imgReference.isMoving = true;
        }

        /// <summary>
        /// Writes the final world position back as a screen position through the structure's
        /// camera, refreshes the image transform, and then invokes the optional callback.
        /// </summary>
        public void OnStop(Vector3 position, W2DStructure sketcher)
        {
            Vector3 pos = sketcher.camera.unityCamera.WorldToScreenPoint(transform.transform.position);
            imgReference.SetScreenPosition(pos);

            imgReference.UpdateTransform();
            imgReference.isMoving = false;

            if (onStopAction != null)
                onStopAction();
        }
    }

    /// <summary>
    /// Once the sketch raises createOpeningFinishedFlag, restores the controller's original systems
    /// and clears the flag, so the restore runs once per raise.
    /// </summary>
    public class ReleaseCreateOpeningRunners : IUpdateWalkthrough2D
    {
        private SketchStructure _sketchStructure;

        public void Update(W2DStructure structure)
        {
            _sketchStructure = structure as SketchStructure;

            if (_sketchStructure.createOpeningFinishedFlag)
            {
                (_sketchStructure.controller as SketchController).SetOriginalSystems();
                _sketchStructure.createOpeningFinishedFlag = false;
            }
        }
    }

    /// <summary>
    /// Attached to Object that are resizable
    /// They will store these resizeable edges
    /// The resize will be done by the approriate Systems
    /// </summary>
    public class ResizableEdges : BaseComponent
    {
        /// <summary>
        /// One entry for each scale widget face that was active and not skipped when AttachWidget
        /// ran.
        /// </summary>
        public ResizeEdgeWidget[] widgetEdges;
        /// <summary>
        /// Checked by UpdateResizeWidget to decide whether the handles need to be re-aligned.
        /// </summary>
        public IsSourceModified sourceModified;
    }

    public class ResizeEdgeWidget
    {
        //Direction where this should be controveled to resize
        public Vector3 dragDirection;
        /// <summary>
        /// Handle created with WidgetType.ResizeFace. It receives a MoveResizeWidget selectable
        /// once it is registered.
        /// </summary>
        public HandleWidget createdWidget;
        /// <summary>
        /// The scale widget face whose position, direction and active state this handle mirrors.
        /// </summary>
        public GameObject widget3D;
        public Transform followedLayer;//Need to know where the widget's placed.
    }

    /// <summary>
    /// Sketch System to handle the Sketch Resize for 2D Selected Objects , stairs etc
    /// </summary>
    public class Resize2DObjectsAndStairs : IUpdateWalkthrough2D
    {
        /// <summary>
        /// Height of the handles above the followed layer. It is also the length checked in
        /// HandleWidgetVisibility.
        /// </summary>
        const float WIDGET_LENGTH_IN_WORLD = 0.5f;
        /// <summary>
        /// Static and set by AttachWidget, so every instance shares it. UpdateResizeWidget follows
        /// it, and each new MoveResizeWidget receives it.
        /// </summary>
        static Selectable mainSelectable;
        private SketchStructure sketch;
        private ComponentTracker<Selectable> selected;
        private ComponentTracker<Selectable> moved;

        /// <summary>
        /// Steps run in this order: re-align the handles, register added or removed handles, drop
        /// the handles of a moved object, handle deselection, then adjust visibility while zooming.
        /// </summary>
        public void Update(W2DStructure structure)
        {
            sketch = structure as SketchStructure;

            if (sketch == null)
            {
                Debug.LogError("Utilizing a System specifically for Sketch");
                return;
            }

            selected = sketch.selectedTracker;
            moved = sketch.movedTracker;

            UpdateResizeWidget();

            HandleAddedResizableEdges();
            HandleMovedStairs();
            HandleRemovedSelectionItem();
            HandleWidgetVisibility();
        }

        /// <summary>
        /// Pressing on a resize handle makes that handle the only selection, so the drag moves only
        /// the handle. On release, the selection switches to the selectable held by the handle's
        /// MoveResizeWidget.
        /// </summary>
        void HandleAddedResizableEdges()
        {
            var clickStartSelectable = sketch.inputClickStartSelectable;
            var stairWidget = clickStartSelectable != null ? clickStartSelectable.entity.GetComponent<HandleWidget>() : null;

            var startedDragResizable = sketch.input.clickStart && stairWidget != null && stairWidget.type == WidgetType.ResizeFace;
            if (startedDragResizable)
            {
                sketch.selectedObjects.Clear();
                sketch.selectedObjects.Add(clickStartSelectable);
            }

            var completedDragResizable = sketch.input.clickEnd && stairWidget != null && stairWidget.type == WidgetType.ResizeFace;
            var ms = completedDragResizable ? stairWidget.entity.cached.selectable.move as MoveResizeWidget : null;
            if (completedDragResizable && ms != null)
            {
                sketch.selectedObjects.Clear();
                sketch.selectedObjects.Add(ms.selectable);
            }

            //Add Stair Widgets Once Added Resizable Edges are Added
            var resizableEdgesTrackers = sketch.resizedTracker;
            // For each newly tracked ResizableEdges, every handle is registered as a sketch
            // widget, given touch handling, and given a MoveResizeWidget selectable.
            if (sketch.resizedTracker.HasNewItem())
            {
                foreach (var edges in resizableEdgesTrackers.addedItems)
                {
                    foreach (var resizeEdge in edges.widgetEdges)
                    {
                        var createdWidget = resizeEdge.createdWidget;
                        sketch.widgets.Add(createdWidget);

                        createdWidget.AddTouchOnHandleWidget(sketch);

                        createdWidget.entity.AddSelectable(new MoveResizeWidget(sketch, mainSelectable, resizeEdge, sketch.input));
                    }
                }
            }

            // Removed ResizableEdges have their handles dropped from the sketch widget and
            // selectable lists.
            if (sketch.resizedTracker.HasRemovedItem())
            {
                foreach (var edges in resizableEdgesTrackers.removeItem)
                {
                    foreach (var resizeEdge in edges.widgetEdges)
                    {
                        var createdWidget = resizeEdge.createdWidget;
                        sketch.widgets.Remove(resizeEdge.createdWidget);
                        sketch.selectables.Remove(createdWidget.entity.cached.GetSelectable());
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while zooming and only when exactly one object is selected and it is a stair.
        /// It re-applies the stair highlight if shown, and then sets the handles active or
        /// inactive.
        /// </summary>
        void HandleWidgetVisibility()
        {
            if (!sketch.zoomPanState.isZooming)
                return;

            if (selected.alive.Count != 1)
                return;

            Stairs2D stair = null;
            foreach (var s in selected.alive)
            {
                stair = s.entity.GetComponent<Stairs2D>();
                break;
            }

            if (stair == null)
                return;

            var hs = stair.GetSelectable().highlight as HighlightStairs;

            if (hs.isHighlighted)
                hs.ApplyHighlight();

            //If Stair Not Resizable Just Abort
            var resizableEdges = stair.entity.GetComponent<ResizableEdges>();
            if (resizableEdges == null)
                return;

            //Dont hide if logn width
            bool hide = ScalarConversion.UnityDistanceToCentimeter(sketch.camera.unityCamera, WIDGET_LENGTH_IN_WORLD) > WIDGET_LENGTH_IN_WORLD;

            foreach (var edgeWidget in resizableEdges.widgetEdges)
            {
                edgeWidget.createdWidget.GetGameObject().SetActive(hide);
            }
        }

        /// <summary>
        /// Points the shared scale widget at the selected stair's or 2D object's 3D counterpart. It
        /// then builds one ResizeFace handle for each active face and attaches them as a
        /// ResizableEdges component. HandleAddedResizableEdges registers them when they appear in
        /// resizedTracker.
        /// </summary>
        public static void AttachWidget(Selectable selectable, W2DStructure structure)
        {
            var stair = selectable.entity.GetComponent<Stairs2D>();
            var obj2D = selectable.entity.GetComponent<Object2D>();

            mainSelectable = selectable;

            var unityStair = stair != null ?
                CameraController.GetMainObject(stair.stairs3D.gameObject) :
                CameraController.GetMainObject(obj2D.objectInfo.gameObject);

            // resizableFaces is a static scratch list. ToArray below copies it, so the component
            // does not share it.
            resizableFaces.Clear();

            //IMPORTANT
            var scaleWidget = MainSystem.scaleWidget;
            scaleWidget.SetSketchSelection(unityStair);
            scaleWidget.StartScaling();
            scaleWidget.UpdateOrigTransform();
            scaleWidget.UpdateWidgetTarget(unityStair);

            var faces = CameraController.self.scaleWidget.faces;
            for (int i = 0; i < faces.Length; i++)
            {
                // Faces 1 and 4 never get a handle. UpdateResizeWidget skips the same indices so
                // that its order matches.
                switch (i)
                {
                case 1:
                case 4:
                    continue;
                }
                var face = faces[i];

                if (face.activeSelf)
                {
                    //Add widget
                    var handle = HandleWidget.Create(WidgetType.ResizeFace);
                    var dragDirection = face.transform.up;

                    var edgeWidget = new ResizeEdgeWidget();
                    edgeWidget.createdWidget = handle;
                    edgeWidget.dragDirection = dragDirection;
                    edgeWidget.widget3D = face;
                    edgeWidget.followedLayer = structure.wallHolder.transform;

                    SetFaceWidgetTransform(edgeWidget);

                    resizableFaces.Add(edgeWidget);
                }
            }

            var resizableEdges = selectable.entity.AddComponent<ResizableEdges>();
            resizableEdges.sourceModified = new IsSourceModified(scaleWidget.gameObject, structure.modified3Ds);
            resizableEdges.widgetEdges = resizableFaces.ToArray();
        }

        /// <summary>
        /// When the scale widget's source is reported modified, the existing handles are refreshed
        /// from the active faces, in the same order AttachWidget used.
        /// </summary>
        public void UpdateResizeWidget()
        {
            if (mainSelectable == null || mainSelectable.entity == null)
                return;

            var stair = mainSelectable.entity.GetComponent<Stairs2D>();
            var obj2D = mainSelectable.entity.GetComponent<Object2D>();

            if (stair == null && obj2D == null)
                return;

            var resizableEdges = mainSelectable.entity.GetComponent<ResizableEdges>();
            if (resizableEdges == null)
                return;

            if (!resizableEdges.sourceModified.IsTrue())
                return;

            var faces = CameraController.self.scaleWidget.faces;
            int edgeIndex = 0;

            //Refill resizeable face
            for (int i = 0; i < faces.Length; i++)
            {
                switch (i)
                {
                case 1:
                case 4:
                    continue;
                }
                //Drag direction
                var face = faces[i];
                if (face.activeSelf)
                {
                    var dragDirection = face.transform.up;
                    // At most widgetEdges.Length handles are updated. Example: with five active
                    // faces and four handles, the fifth face is ignored.
                    if (edgeIndex < resizableEdges.widgetEdges.Length)
                    {
                        resizableEdges.widgetEdges[edgeIndex].dragDirection = dragDirection;
                        resizableEdges.widgetEdges[edgeIndex].widget3D = face;
                        SetFaceWidgetTransform(resizableEdges.widgetEdges[edgeIndex]);
                        edgeIndex++;
                    }
                }
            }
        }

        static System.Collections.Generic.List<ResizeEdgeWidget> resizableFaces = new System.Collections.Generic.List<ResizeEdgeWidget>();

        /// <summary>
        /// Mirrors the face's active state, places the handle at the face position, and turns the
        /// handle so that it faces the drag direction. Example: a layer at y 3 puts the handle at y
        /// 3.5.
        /// </summary>
        public static void SetFaceWidgetTransform(ResizeEdgeWidget edgeWidget)
        {
            var widgetTransform = edgeWidget.createdWidget.GetTransform();
            var faceTransform = edgeWidget.widget3D.transform;

            widgetTransform.gameObject.SetActive(faceTransform.gameObject.activeSelf);

            //IMPORTANT SHOULD ADDED TO A WALL OR SETTED TOELEVATOR LEVEL
            Vector3 position = faceTransform.position;
            if (edgeWidget.followedLayer)
                position.y = edgeWidget.followedLayer.position.y + WIDGET_LENGTH_IN_WORLD;
            else
                Utils.LogError("Unconventional creation of 2D Edge widget");

            widgetTransform.position = position;
            widgetTransform.rotation = Quaternion.LookRotation(edgeWidget.dragDirection, Vector3.up);
        }

        /// <summary>
        /// When a selected stair or 2D object with resize handles is deselected, the removal is
        /// reported to resizedTracker and the handles are destroyed.
        /// </summary>
        void HandleRemovedSelectionItem()
        {
            foreach (var sel in selected.removeItem)
            {
                var stair = sel.entity.GetComponent<Stairs2D>();
                var obj2D = sel.entity.GetComponent<Object2D>();

                if (stair != null || obj2D != null)
                {
                    var resizableEdges = sel.entity.GetComponent<ResizableEdges>();
                    if (resizableEdges != null)
                    {
                        sketch.resizedTracker.RemovedComponent(resizableEdges);
                        RemoveResizableStair(sel, resizableEdges);
                    }
                }
            }
        }

        void HandleMovedStairs()
        {
            // Reacts only when exactly one object started moving this update. The handles are
            // removed and the selection menus are hidden.
            if (moved.addedItems.Count != 1)
                return;

            foreach (var sel in moved.addedItems)
            {
                RemoveResizeState(sel);
            }

            SelectionMenuManager.Instance.HideAll();
        }

        /// <summary>
        /// Null input or a missing ResizableEdges only logs a warning.
        /// </summary>
        public static void RemoveResizeState(Selectable selectable)
        {
            var resizableEdges = selectable != null ? selectable.entity.GetComponent<ResizableEdges>() : null;

            if (selectable != null && resizableEdges != null)
                RemoveResizableStair(selectable, resizableEdges);
            else
                Debug.LogWarning("Unable to Remove ResizableStairs Due to Missing Components");
        }
        /// <summary>
        /// Detaches the shared scale widget, destroys each handle's GameObject, and removes the
        /// component. Removing the handles from the sketch lists happens through the tracker in
        /// HandleAddedResizableEdges.
        /// </summary>
        private static void RemoveResizableStair(Selectable selectable, ResizableEdges resizable)
        {
            Debug.Log("Remove Resizable stairs");

            var scaleWidget = MainSystem.scaleWidget;
            scaleWidget.SetSketchSelection(null);
            scaleWidget.UpdateWidgetTarget(null);

            foreach (var e in resizable.widgetEdges)
            {
                UnityEngine.Object.Destroy(e.createdWidget.GetGameObject());
            }

            selectable.entity.RemoveComponent<ResizableEdges>();
        }

        /// <summary>
        /// Clears the scale widget target and destroys the handles of every tracked ResizableEdges,
        /// but leaves the components themselves attached.
        /// </summary>
        public static void RemoveAllResizableEdges(SketchStructure sketcher)
        {
            foreach (var edges in sketcher.resizedTracker.addedItems)
            {
                var scaleWidget = MainSystem.scaleWidget;
                scaleWidget.SetSketchSelection(null);
                scaleWidget.UpdateWidgetTarget(null);
                foreach (var e in edges.widgetEdges)
                {
                    UnityEngine.Object.Destroy(e.createdWidget.GetGameObject());
                }
            }
        }
    }

    /// <summary>
    /// Scales an image by the ratio of the handle's distance from center to the cursor's distance.
    /// Example: origScale 2, handle 4 units out, cursor 2 units out gives 2 * 4 / 2 = 4.
    /// </summary>
    class ResizeWidget : IMovable
    {
        private ImageReference imgReference;
        Transform transform { get { return imgReference.gameObject.transform; } }

        private HandleWidget handle;

        private float origScale;

        public UnityEngine.Events.UnityAction onStopAction;

        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }

        public ResizeWidget(ImageReference imgReference, HandleWidget handle)
        {
            this.imgReference = imgReference;
            this.handle = handle;
            // Captured here and refreshed in OnInitialMove, so each drag scales from the current
            // size.
            origScale = imgReference.scale;
        }

        public void Move(Vector3 position, W2DStructure sketcher)
        {
            Vector3 vecFromCenterToInit = initialWorldClickPosition - center;
            vecFromCenterToInit.y = 0f;
            float mag1 = vecFromCenterToInit.magnitude;

            Vector3 vecFromCenterToPos = position - center;
            vecFromCenterToPos.y = 0f;
            float mag2 = vecFromCenterToPos.magnitude;


            float newScale = origScale * mag1 / mag2;
            imgReference.SetScale(newScale);
            imgReference.isMoving = true;
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
        {
            // Setup is skipped when the image transform compares equal to null.
            if (transform == null)
                return;

            initialWorldClickPosition = handle.go.transform.position;
            center = transform.position;

            origScale = imgReference.scale;
        }

        public void OnStop(Vector3 position, W2DStructure sketcher)
        {
            imgReference.isMoving = false;

            if (onStopAction != null)
                onStopAction();
        }
    }

    /// <summary>
    /// Rotates an image about the vertical axis. The angle comes from the start angle plus the
    /// angle between the handle direction and the cursor direction, both measured from center.
    /// </summary>
    class RotateWidget : IMovable
    {
        private ImageReference imgReference;

        Transform transform;
        private HandleWidget handle;

        private float startAngle;

        public UnityEngine.Events.UnityAction onStopAction;

        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }

        public bool multi { get; set; }

        public RotateWidget(ImageReference imgReference, HandleWidget handle)
        {
            this.imgReference = imgReference;
            this.transform = imgReference.gameObject.transform;
            this.handle = handle;
        }

        public void Move(Vector3 position, W2DStructure sketcher)
        {
            Vector3 toInitialClick = initialWorldClickPosition - center;
            toInitialClick.y = 0f;

            Vector3 currentWorldClick = position - center;
            currentWorldClick.y = 0f;

            // The angle is passed to Utils.SnapToMultiple with 45 and 5 before it is applied.
            float desiredAngle = startAngle + Utils.Angle(currentWorldClick, toInitialClick, false);
            Utils.SnapToMultiple(ref desiredAngle, 45f, 5f);

            // Keeps the x rotation, replaces y, and zeroes z. The same angle is stored on the
            // image reference.
            transform.localEulerAngles =
                new Vector3(transform.localEulerAngles.x, desiredAngle, 0f);
            imgReference.SetAngle(desiredAngle);
            imgReference.isMoving = true;
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
        {
            initialWorldClickPosition = handle.go.transform.position;
            center = transform.position;
            startAngle = transform.localEulerAngles.y;
        }

        public void OnStop(Vector3 position, W2DStructure sketcher)
        {
            // Runs Move once more with the release position, so the final angle matches where the
            // drag ended.
            Move(position, sketcher);
            imgReference.isMoving = false;

            if (onStopAction != null)
                onStopAction();
        }
    }
}
