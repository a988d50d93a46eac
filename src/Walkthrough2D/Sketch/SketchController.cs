/*
 * Configures the sketch view as a W2DController. It supplies the generators used to build the view
 * and the runners used each frame, and can swap both lists for the opening-placement flow.
 * AddUpdatedWalls collects wall edits. PostDrawUpdate runs late updates and then calls
 * UpdateWallAndOpening, either at end of frame or at once when updateOpening is set. That call
 * refreshes each changed wall's reference and highlight, then its openings. Show manages the zoom
 * button, the first-view hint, lights and anti-aliasing around the base Show, and two methods
 * import stairs or objects from a path as droppables.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Walkthrough2D;
using System;

namespace Walkthrough2D.Sketch
{
    public partial class SketchController : W2DController<SketchStructure>
    {
        /// <summary>
        /// Walls changed since the last UpdateWallAndOpening; filled only while the structure is
        /// active and emptied at the end of each update.
        /// </summary>
        HashSet<Wall> updatedWalls = new HashSet<Wall>();
        /// <summary>
        /// This instance is run directly by UpdateWallAndOpening, separate from the one in the
        /// runner list.
        /// </summary>
        UpdateForWallChanges wallChanges = new UpdateForWallChanges();
        /// <summary>
        /// Kept as a field so the same instance serves as a generator and is reused by
        /// UpdateWallAndOpening.
        /// </summary>
        SetAllLayers setLayers = new SetAllLayers("Sketch");
        public bool isTransitioning => structure.isTransitioning;
        public bool hasMultiSelect => structure.selectedObjects.Count > 1;
        public ZoomButton zoomButton { get; private set; }
        public bool IsFirstSketchView { get; set; }


        /// <summary>
        /// The list creates the camera and holders before the representations drawn under them,
        /// generates selectables after the representations, sets layers near the end and places
        /// AnimationTransition last.
        /// </summary>
        protected override IGenerateWalkthrough2D[] OnAdditionalGenerators()
        {
            return new IGenerateWalkthrough2D[] {
                new InitialSketchSetup(),
                new CleanStructure(),
                new CreateCamera("Sketch-Camera", new string[] { "Sketch", "Widgets" }),
                new GetSurfaceReferences(),
                new CreateHolders("Sketch-Holder", true, true),
                new GetOpeningReferences(),
                new SetupSketchCamera(),
                new UpdateHelpLines(),
                new SetScaleFactor(),
                new SetupGlobalHolderChildren(),
                new CreateRoomLabels(forceLayerName:false),
                new CreateEmptyOpeningRepresentation(),
                new CreateDoorRepresentations(),
                new CreateWindowRepresentations(delay: true),
                new GenerateSelectables(),
                new DrawStairs(delay:true),
                new DrawObject2D(delay: true),
                new HandleGhostStoreys(),
                setLayers,
                new AnimationTransition()
            };
        }

        /// <summary>
        /// Input state is set before the runners that read input. RemoveInvalidReference appears
        /// both first and again after UpdateProceduralViews, and pan and zoom run after drawing,
        /// selection and moving.
        /// </summary>
        protected override IUpdateWalkthrough2D[] OnAdditionalRunners() {
            return new IUpdateWalkthrough2D[] {
                new RemoveInvalidReference(),
                new UpdateDeselectObjectsFlags(),
                new SetInputState(),
                new OverrideClickOverUI(),
                new GetInputSelectableReferences(),

                new DrawWalls(),
                new GetSelectedObjects(),
                new CloseOpenedToolbarMenu(),
                new DeleteSelected(),          


                new UpdateForRoomChanges(),
                new SelectAndDeselectObjects(),
                new MoveSelectedObjects(),
                new UpdateForWallChanges(),
                new DrawStairs(delay:true),
                new DrawObject2D(delay: true),
                new DragDroppables(),
                new HandleGhostStoreys(),
                new SetAllLayers("Sketch"),
                new SetScaleFactor(),

                new SetPinchZoomPanState(),
                new SetZoomPanState(),
                new ApplyPanAndZoomOnCamera(),

                new UpdateProceduralViews(),


                new RemoveInvalidReference(),
                new GenerateRoomDimensions(),
                new CreateAndDestroyDimensions(),
                new UpdateSelectionAccordion(),
                new HandleWidgetShowing(),
                new Resize2DObjectsAndStairs(),
                new UpdateSelectedRoomLabelEditInputField(),
                new UpdateHelpLines(),
                new WatchSketchValues(),
            };
        }

        protected override void InitializeStructure()
        {
            base.InitializeStructure();
            // Openings start unflagged, so the first PostDrawUpdate waits for the end of the frame
            // before updating walls.
            UpdateOpening(false);
        }

        public void AddUpdatedWalls(Wall wall) {
            if (structure.isActive) {
                // The ghost storey is updated right away, while the sketch's own wall refresh
                // waits for UpdateWallAndOpening.
                updatedWalls.Add(wall);
                structure.ghostStorey.UpdateWall(wall);
            }
        }

        // We would like to have updating of wall and opening nicely in one place.
        // However, Walls must wait until the openings are updated before they can
        // update wall property correctly. Openings are also reliant on the walls'
        // contin integrity to be updated correctly.
        public void UpdateOpening(bool isUpdating) {
            updateOpening = isUpdating;
        }

        /// <summary>
        /// While true, NextFrameLateUpdateCoroutine runs its callback without waiting, and
        /// UpdateWallAndOpening defers opening updates to the end of the frame; it is reset after
        /// each update.
        /// </summary>
        bool updateOpening; // flag for walls to wait until
        /// <summary>
        /// Holds a single callback: a later NextFrameLateUpdate replaces an earlier one, while null
        /// leaves the current one. It runs once at the end of UpdateWallAndOpening and is then
        /// cleared.
        /// </summary>
        Action OnFinishNextFrameLateUpdate;
        public void PostDrawUpdate() {
            W2DController.LateUpdateAll();
            // The coroutine runs on this controller, so it stops if the controller's game object
            // is disabled.
            StartCoroutine(
                NextFrameLateUpdateCoroutine(UpdateWallAndOpening)
            );
        }

        public void NextFrameLateUpdate(Action callback) {
            if (callback != null) {
                OnFinishNextFrameLateUpdate = callback;
            }
        }
 
        IEnumerator NextFrameLateUpdateCoroutine(Action callback) {
            if (!updateOpening) {
                // WaitForEndOfFrame resumes after the frame has rendered, so walls normally update
                // one step after the late updates above.
                yield return new WaitForEndOfFrame();
            }
            if (callback != null) {
                callback();
            }
        }

        IEnumerator UpdateWalls(WallReference[] walls) {
            // Deferring to end of frame lets the wall reference updates from the same call finish
            // before openings read them.
            yield return new WaitForEndOfFrame();
            foreach (WallReference wRef in walls) {
                WallReference.UpdateOpeningReferences(wRef, structure);
            }
            // Note: The apply of this function takes one frame. It does not affect our tracking of our menus.
        }

        public void UpdateWallAndOpening() {
            // Pending wall changes are applied first so the references below see the new geometry.
            wallChanges.Update(structure);

            // pendingWalls is static, so it is shared by every SketchController; each call clears
            // it before refilling.
            pendingWalls.Clear();
            structure.modifiedWalls.Clear();

            // Example: if updatedWalls holds walls A and C and structure.walls references A, B and
            // C, only the references for A and C are refreshed and queued.
            for (int n = structure.walls.Count, i = 0; i < n; i++) {
                WallReference wallReference = structure.walls[i];
                if (IsWallOnPending(wallReference)) {
                    WallReference.UpdateWallReference(wallReference);
                    UpdateWallHighlight(wallReference);
                    Selectable selectable = wallReference.GetSelectable();
                    // A selected, highlighted wall has its select view hidden and shown again
                    // after the reference update, as UpdateWallHighlight does for highlights.
                    if (selectable.IsSelected && selectable.highlight.isHighlighted) {
                        (selectable.select as SelectWall).Hide();
                        (selectable.select as SelectWall).Show();
                    }
                    // Add to cue walls that are on batch of updated walls if the item contains is the pending walls(s).
                    pendingWalls.Add(wallReference);
                    structure.modifiedWalls.Add(wallReference);
                }
            }

            // Layers are reapplied only once the holder exists.
            if (structure.globalHolder != null) {
                setLayers.Update(structure);
            }

            if (pendingWalls.Count > 0) {
                // With updateOpening set, openings update at end of frame through the camera
                // controller's coroutine host; otherwise they update right away.
                if (updateOpening) {
                    CameraController.self.w2dController.StartCoroutineFromMono(UpdateWalls(pendingWalls.ToArray()));
                } else {
                    UpdatePendingWalls(pendingWalls.ToArray());
                }
            }
            updatedWalls.Clear();
            if (OnFinishNextFrameLateUpdate != null) {
                OnFinishNextFrameLateUpdate();
                OnFinishNextFrameLateUpdate = null;
            }
            if (updateOpening) { updateOpening = false; }
        }

        void UpdatePendingWalls(WallReference[] walls) {
            foreach (WallReference wRef in walls) {
                WallReference.UpdateOpeningReferences(wRef, structure);
            }
            // Note: The apply of this function takes one frame. It does not affect our tracking of our menus.
        }

        /// <summary>
        /// Linear scan of updatedWalls that skips null entries; a reference matches when it points
        /// at the same Wall.
        /// </summary>
        bool IsWallOnPending(WallReference wallReference) {
            foreach (Wall wall in updatedWalls) {
                if (wall != null && wall == wallReference.wall) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only highlighted walls are touched; both the highlight and the select view are hidden
        /// and shown again.
        /// </summary>
        void UpdateWallHighlight(WallReference wallRef) {
            Selectable selectable = wallRef.GetSelectable();
            if (selectable.highlight.isHighlighted) {
                selectable.highlight.Hide();
                selectable.highlight.Show();
                (selectable.select as SelectWall).Hide();
                (selectable.select as SelectWall).Show();
            }
        }

        public void Show(Transform target, bool show, bool animated) {

            // Only true when showing a sketch that is already active; AnimationTransition then
            // skips ShowStorey.
            structure.isTransitioningWhileActive = show ? structure.isActive : false;
            structure.isTransitionAnimated = animated;

            if (show) {
                // The zoom button is created once and reused while shown, and destroyed on hide.
                // Unity's overloaded == makes a destroyed object compare equal to null, so the
                // next show creates a new button.
                if (zoomButton == null) {
                    zoomButton = ZoomButton.CreateOnParent(CameraController.self.newCanvas.transform);
                    zoomButton.transform.SetAnchorPosition(new Vector2(-10, 95));
                }
                zoomButton.Init(structure);
                // In a new scene the first-view flag is cleared without a hint; otherwise the
                // drawing hint appears one second later, only on the first view.
                if (CameraController.self.newSceneController.isNewScene) {
                    if (IsFirstSketchView) {
                        IsFirstSketchView = false;
                    }
                } else {
                    if (IsFirstSketchView) {
                        var delayInSeconds = 1f;
                        Utils.CallMethodAfterDelay(this, () => {
                            NotificationController.ShowWithInfoIcon("Tap and hold then drag to draw a wall.", -1);
                        }, delayInSeconds);
                        IsFirstSketchView = false;
                    }
                }
            } else {
                if (zoomButton != null) {
                    Destroy(zoomButton.gameObject);
                }
            }

            if (!show) {
                // Lights are turned back on when hiding, since AnimationTransition turns them off
                // on arrival.
                W2DController.EnableLights(true);
            }
            CameraController.self.Apply2DAA(show);

            Show(target, show);
        }

        /// <summary>
        /// Replaces the generator and runner lists with the opening-placement ones and builds with
        /// autoClean false.
        /// </summary>
        public void SetCreateOpeningSystems(string path) {
            SetGenerators(OnCreateOpeningGenerators(path));
            SetRunners(OnCreateOpeningRunners());
            Generate(autoClean: false);
        }

        public void GenerateStairDroppable(string path) {
            var cc = CameraController.self;
            Storey storey = cc.currentStorey;
            // Throws when there is no stairs prefab or current storey. The import is parented
            // under the storey, and a droppable is added only if a Stairs component is found,
            // after initializing it and applying its geometry.
            if (ReadIFC.self.stairsPrefab == null || storey == null) {
                throw new Exception("Invalid Drop State");
            }
            SharedObjectInfo sharedObjectInfo = ObjectIdMap.FindByURL(path);
            Stairs stairs = cc.StartImportingObject(path, null, sharedObjectInfo, storey.transform, false).GetComponentInChildren<Stairs>();
            if (stairs != null) {
                stairs.Init();
                stairs.ApplyGeometryUpdate();
                structure.droppables.Add(MenuDroppable.Create(stairs.gameObject));
            }
        }

        public void GenerateObject2DDroppable(string path) {
            var cc = CameraController.self;
            Storey storey = cc.currentStorey;
            // Same as GenerateStairDroppable, but for generic objects: throws without an object
            // prefab or storey, and adds a droppable only when an ObjectInfo is found.
            if (ReadIFC.self.objectPrefab == null || storey == null) {
                throw new Exception("Invalid Drop State");
            }
            SharedObjectInfo sharedObjectInfo = ObjectIdMap.FindByURL(path);
            ObjectInfo object2D = cc.StartImportingObject(path, null, sharedObjectInfo, storey.transform, false).GetComponentInChildren<ObjectInfo>();
            if (object2D != null) {
                object2D.Init();
                structure.droppables.Add(MenuDroppable.Create(object2D.gameObject));
            }
        }

        IGenerateWalkthrough2D[] OnCreateOpeningGenerators(string path) {
            return new IGenerateWalkthrough2D[] {
                new CreateOpeningObject(path),
                new ForceStartInputState(),
                new SetCreatedOpeningWall(),
            };
        }

        IUpdateWalkthrough2D[] OnCreateOpeningRunners() {
            return new IUpdateWalkthrough2D[] {
                new SetInputState(),
                new MoveCreatedOpeningObject(),
                new DropCreatedOpeningFromPlaceObjects(),
                new ReleaseCreateOpeningRunners()
            };
        }

        static List<WallReference> pendingWalls = new List<WallReference>();
    }
}
