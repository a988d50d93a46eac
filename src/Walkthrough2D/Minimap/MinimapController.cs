/*
 * Drives the in-game minimap. It supplies the ordered generator steps that build the 2D plan of a
 * storey, and the runner steps that keep users, rooms, the camera viewport and zoom in sync on
 * each update. Initialize must run first, because it creates the UI whose handler is read by the
 * toggle, the floor buttons, the scale-factor methods and several runners through
 * CameraController.self.minimap. Turning the minimap on shows the current storey and picks a scale
 * factor from the camera's viewport. Floor buttons and room lookups route clicks back into Show
 * and into the room highlight flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Minimap {
    public class MinimapController : W2DController<MinimapStructure> {
        /// <summary>
        /// Created on the first Initialize and reused afterwards; only its Init call is repeated.
        /// </summary>
        private ZoomButton zoomButton;

        /// <summary>
        /// Holder passed on by the one-argument Generate; Initialize sets it to the area image's
        /// rect.
        /// </summary>
        public RectTransform knownHolder { get; private set; }
        public Transform knownTarget { get; private set; }

        public MinimapUIHandler uiHandler { get; private set; }
        /// <summary>
        /// Null until Initialize has assigned minimapView.
        /// </summary>
        public RectTransform viewTransform => minimapView.rectTransform;
        private Image minimapView;

        /// <summary>
        /// Order matters here. CreateMinimapHolders must precede SetupMinimapGlobalHolderChildren,
        /// which parents the holders it creates. PostMinimapCreation comes last because it walks
        /// the rooms and walls and then marks the structure active.
        /// </summary>
        protected override IGenerateWalkthrough2D[] OnAdditionalGenerators() {
            return new IGenerateWalkthrough2D[]{
                new CleanMinimapStructure(),
                new CleanStructure(),
                new CreateCamera("Minimap-Camera", new[] { MinimapStructure.MINIMAP_LAYER }),
                new GetSurfaceReferences(),
                new GetUserReference(),
                new CreateHolders("Minimap-Holder", true, true),
                new GetOpeningReferences(),
                new CreateMinimapHolders(),
                new SetupMinimapCamera(),
                new SetScaleFactor(),
                new SetupGlobalHolderChildren(),
                new SetupMinimapGlobalHolderChildren(),
                new SetCurrentRoom(),
                new UpdateCamViewport(),
                new CreateRoomLabels(false),
                new CreateEmptyOpeningRepresentation(),
                new CreateDoorRepresentations(),
                new CreateWindowRepresentations(true),
                new DrawStairs(true),
                new DrawObject2D(true),
                new SetAllLayers(MinimapStructure.MINIMAP_LAYER),
                new PostMinimapCreation()
            };
        }
        /// <summary>
        /// Runs in this order on each update. TrackMinimapUsers rebuilds missing user views before
        /// Follow3DReference moves them and ShowMinimapUsers scales and hides them. RemoveDirtyFlag
        /// clears view flags only after the room, wall and user steps before it have run.
        /// </summary>
        protected override IUpdateWalkthrough2D[] OnAdditionalRunners() {
            return new IUpdateWalkthrough2D[] {
                new RemoveInvalidReference(),
                new UpdateForRoomChanges(),
                new UpdateForWallChanges(),
                new SetInputState(),
                new TrackMinimapUsers(),
                new Follow3DReference(),
                new UpdateCamViewport(),
                new UpdateRoomHighlight(),
                new ShowMinimapUsers(),
                new RemoveDirtyFlag(),
                new SetPinchZoomPanState(),
                new SetZoomPanState(),
                new ApplyPanAndZoomOnCamera(),
                new UpdateProceduralViews(),
                new SetAllLayers(MinimapStructure.MINIMAP_LAYER)
            };
        }

        /// <summary>
        /// Loads the minimap UI prefab from Resources, parents it to the main canvas and configures
        /// it. The minimap stays hidden until DoMinimapToggle activates it.
        /// </summary>
        public void Initialize(APEXToggle minimapToggle) {
            var resource = Resources.Load<GameObject>("UI/MinimapUI");
            var minimapObj = GameObject.Instantiate(resource);
            var trans = minimapObj.transform as RectTransform;
            // Passing false keeps the prefab's local layout instead of preserving its world
            // position under the canvas.
            trans.SetParent(CameraController.self.newCanvas.transform, false);
            trans.localScale = Vector3.one;
            // As the first sibling it renders behind the canvas's other children.
            trans.SetAsFirstSibling();
            trans.ChangeAnchor(UIAnchor.ALLSTRETCH, Vector2.one * 0.5f);
            // Together with the stretch anchors, zero offsets make the minimap fill its parent.
            trans.offsetMax = trans.offsetMin = Vector3.zero;      
            uiHandler = minimapObj.GetComponentInChildren<MinimapUIHandler>();
            if (zoomButton == null) {
                zoomButton = ZoomButton.CreateOnParent(uiHandler.minimapHolder);
                zoomButton.transform.SetAnchorPosition(new Vector2(-15, 15));
            }
            zoomButton.Init(structure);
            uiHandler.Initialize(CameraController.self.rectVariant, minimapToggle);
            minimapView = uiHandler.areaHolder.GetComponent<Image>();
            knownHolder = viewTransform;
            minimapView.color = Color.clear;
            minimapObj.SetActive(false);
        }

        /// <summary>
        /// Wraps a networked player in a UserReference and adds it to avatarUsers.
        /// TrackMinimapUsers creates an icon for any avatar whose view is missing, and drops the
        /// avatar once its multiplayerUser is gone.
        /// </summary>
        public void AddMultiplayerUser(PlayerTarget target) {
            var user = UserReference.Create(target.gameObject);
            user.multiplayerUser = target;
            structure.avatarUsers.Add(user);
        }
        
        /// <summary>
        /// Rect variant index 1 gets its own handling: on opening, the selection is cleared and the
        /// full-screen scale factor is used. Any other variant uses the viewport-based factor on
        /// opening.
        /// </summary>
        public void DoMinimapToggle(bool state) {
            uiHandler.gameObject.SetActive(state);
            if (state) {//turning on
                CameraController cc = CameraController.self;
                if (uiHandler.variantRectIndex == 1) {
                    cc.Deselect();
                }
                Show(cc.currentStorey.transform, true);

                SelectStorey(cc.currentStorey);
                if (uiHandler.variantRectIndex == 1) {
                    RevertCameraOrto();
                } else {
                    ChangeCameraOrto();
                }
            } else {// turning off
                // On closing, an active minimap first gets the viewport-based factor, but variant
                // 1 then overrides it with the full-screen factor before the map is hidden.
                if (isActive) {
                    ChangeCameraOrto();
                }
                if (uiHandler.variantRectIndex == 1) {
                    RevertCameraOrto();
                } 
                Show(null, false);
            }            
        }  

        /// <summary>
        /// After a scene load, a non-null target rebuilds the floor buttons, and an already active
        /// minimap shows the new target at once.
        /// </summary>
        public void DoOnSceneLoad(Transform target) {
            if (target != null) {
                GenerateFloorButtons();
            }
            if (isActive) {
                Show(target, true);
            }
        }

        /// <summary>
        /// Builds one floor button for each child of the building that has a Storey component. It
        /// then wires the handler's visibility and current-floor callbacks and selects the current
        /// storey.
        /// </summary>
        void GenerateFloorButtons() {
            var cc = CameraController.self;
            var floorNames = new List<MinimapUIHandler.FloorViewData>();
            var buildingTransform = cc.building.transform;
            var l = buildingTransform.childCount;
            for (int i = 0; i < l; i++) {
                var t = buildingTransform.GetChild(i);
                Storey storey = t.GetComponent<Storey>();
                if (storey == null) {
                    continue;
                }
                var viewdata = new MinimapUIHandler.FloorViewData();
                viewdata.name = storey.ShortName();
                // storey is declared inside the loop, so each callback captures its own storey
                // rather than the last one.
                viewdata.onFloorClicked = () => {
                    OnSelectStorey(storey);
                };
                floorNames.Add(viewdata);
            }
            // These callbacks are evaluated whenever the handler calls them, so they reflect the
            // variant index, child count and current storey at that moment.
            uiHandler.getFloorButtonVisibleState = () => {
                var r = uiHandler.variantRectIndex == 1;
                var c = buildingTransform.childCount > 1;
                return r && c;
            };
            uiHandler.getCurrentFloorName = () => {
                return cc.currentStorey.ShortName();
            };
            uiHandler.CreateFloorButtons(floorNames);
            SelectStorey(cc.currentStorey);
        }

        public void SelectStorey(Storey storey) {
            uiHandler.SelectFloorWithName(storey.ShortName());
        }

        /// <summary>
        /// Stores the pixels per world unit inside the minimap camera's viewport: half its pixel
        /// height divided by the orthographic size. Example: Screen.height 1080, rect height 0.25
        /// and orthographic size 5 give 1080 * 0.25 / 2 / 5 = 27.
        /// </summary>
        public void ChangeCameraOrto() {
            var cam = structure.initialCam.unityCamera;
            var ySize = Screen.height;
            var ortho = cam.orthographicSize;
            var mapScaleFactor = ySize * cam.rect.height / 2 / ortho;
            structure.scaleFactor = mapScaleFactor;
        }
        /// <summary>
        /// Works like ChangeCameraOrto, but as if the viewport covered the whole screen height: the
        /// same camera gives 1080 / 2 / 5 = 108. The 2f keeps the division in floating point.
        /// </summary>
        public void RevertCameraOrto() {
            var cam = structure.initialCam.unityCamera;
            var ySize = Screen.height;
            var ortho = cam.orthographicSize;
            var mapScaleFactor = ySize / 2f / ortho;
            structure.scaleFactor = mapScaleFactor;
        }

        /// <summary>
        /// Called from the floor buttons. It resets to the full-screen scale factor and then shows
        /// the chosen storey in the area view; a null storey only resets the scale.
        /// </summary>
        void OnSelectStorey(Storey storey) {           
            RevertCameraOrto();
            if (storey == null) {
                return;
            }
            Generate(storey.transform, viewTransform);
        }

        /// <summary>
        /// Returns without work when the storey is already the target. minimapHolder is only
        /// checked for null here, since Show receives just the storey.
        /// </summary>
        public void Generate(Transform storey, RectTransform minimapHolder) {
            if (storey.transform == structure.target) {
                return;
            }
            if (minimapHolder == null) {
                Utils.Log("Unable to Generate storey without any UI holder,Generate with UI before loading");
                return;
            }
            if (storey == null) {
                Utils.Log("Unable to Generate minimap with Null Storey target");
                return;
            }
            Show(storey.transform, true);
        }

        /// <summary>
        /// Uses the holder set in Initialize, so calling this before Initialize logs and returns.
        /// </summary>
        public void Generate(Transform storey) {
            Generate(storey, knownHolder);
        }

        /// <summary>
        /// Clearing the inherited generated flag makes the structure count as not generated after a
        /// scene change.
        /// </summary>
        public void InformChangeScene() {
            this._isGenerated = false;
        }
     
        /// <summary>
        /// Returns null while the generators have not yet created the camera entity.
        /// </summary>
        public Camera GetCamera() {
            if (structure.camera == null) {
                return null;
            }
            return structure.camera.unityCamera;
        }

        public ZoomPanState zoomPan {
            get { return structure.zoomPanState; }
        }

        /// <summary>
        /// Hides the previous room's highlight, then points currentRoomTarget at the room whose
        /// archRoom matches and raises isRoomTargetDirty, so UpdateRoomHighlight shows it on the
        /// next update. With no match, the old target stays but without its highlight; with several
        /// matches, the last one wins.
        /// </summary>
        public void UpdateCurrentRoom(ArchRoom archRoom) {
            if (structure.currentRoomTarget != null) {
                var prevSel = structure.currentRoomTarget.GetSelectable();
                if (prevSel != null) {
                    prevSel.highlight.Hide();
                }
            }
            foreach (var rr in structure.rooms) {
                if (rr.archRoom==archRoom ) {
                    structure.currentRoomTarget = rr;
                    structure.isRoomTargetDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Linear search matching the raycast hit against each room's view object; returns null
        /// when the object belongs to no room.
        /// </summary>
        public RoomReference FindRoom(GameObject viewObj) {
            for (int i = 0; i < structure.rooms.Count; i++) {
                var rr = structure.rooms[i];
                if (rr.view2D.GetGameObject() == viewObj) {
                    return rr;
                }
            }
            return null;
        }
    }



}
