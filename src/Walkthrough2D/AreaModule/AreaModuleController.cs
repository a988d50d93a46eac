/*
 * Controls the 2D area mode on top of W2DController, with AreaModuleStructure as the state shared
 * by its steps. It supplies the list of generator steps that build the view and the list of runner
 * steps that update it. The sidebar and legends are found or created on first use. ShowUI toggles
 * the sidebar, legends and floor toolbar together. Show sets transition flags, creates or destroys
 * the zoom button and restores lights and antialiasing before handing over to the base Show.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
    public class AreaModuleController : W2DController<AreaModuleStructure>
    {

        /// <summary>
        /// Searches the active scene's root objects, inactive children included, for the first
        /// AreaSideBar and caches it; if none exists it returns null and searches again on the next
        /// access.
        /// </summary>
        public AreaSideBar sideBar
        {
            get
            {
                var scene = SceneManager.GetActiveScene();
                var rootGameobjects = scene.GetRootGameObjects();
                if (_sideBar == null)
                {
                    foreach (var go in rootGameobjects)
                    {
                        _sideBar = go.GetComponentInChildren<AreaSideBar>(includeInactive: true);
                        if (_sideBar != null)
                            break;
                    }
                }
                return _sideBar;
            }
        }
        AreaSideBar _sideBar;

        AreaLegendsView _legends;
        /// <summary>
        /// On first access the legends prefab is loaded from Resources and instantiated under the
        /// shared canvas, keeping its local layout, then given the low-ceiling and unusable-area
        /// colours.
        /// </summary>
        public AreaLegendsView legends
        {
            get
            {
                var canvas = MainSystem.shared.newCanvas;
                if (_legends == null)
                {
                    var prefab = Resources.Load<GameObject>("AreaModule/Legends");
                    _legends = Instantiate(prefab).GetComponent<AreaLegendsView>();
                    _legends.transform.SetParent(canvas.transform, false);
                    _legends.SetLowCeilingColor(HighlightFinalize.lowCeilingColor);
                    _legends.SetUnusableColor(HighlightFinalize.unusableColor);
                }
                return _legends;
            }
        }

        public bool isTransitioning
        {
            get { return structure.isTransitioning; }
        }

        public ZoomButton zoomButton { get; private set; }

        /// <summary>
        /// PostInitialize removes the room labels' touch colliders, so it comes after
        /// CreateRoomLabels; DrawElements hides door, window and empty-opening objects, so it
        /// follows the steps that create those representations.
        /// </summary>
        protected override IGenerateWalkthrough2D[] OnAdditionalGenerators()
        {
            return new IGenerateWalkthrough2D[] {
                new InitialSetup(),
                new CleanStructure(),
                new CreateCamera("Area-Camera", new string[] {"Area"}),
                new GetSurfaceReferences(),
                new CreateHolders("Area-Holder", false, false),
                new GetOpeningReferences(),
                new RemoveInvalidRooms(),
                new SetupAreaCamera(),
                new SetScaleFactor(),
                new SetupGlobalHolderChildren(),
                new CreateEmptyOpeningRepresentation(),
		        new CreateDoorRepresentations(),
		        new CreateWindowRepresentations(true),
                new AnimationTransition(),
                new DrawStairs(true),
                new DrawElements(),
                new CreateRoomLabels(false),
                new PostInitialize(),
                new SetAllLayers("Area")
            };
        }

        /// <summary>
        /// DrawElements is in both lists: it builds geometry once as a generator, then as a runner
        /// redraws lines and resizes labels while zooming.
        /// </summary>
        protected override IUpdateWalkthrough2D[] OnAdditionalRunners()
        {
            return new IUpdateWalkthrough2D[] {
                new SetInputState(),
                new FindNearestSelection(),
                new DrawElements(),
                new SetAllLayers("Area"),
                new SetAreaView(),
                new ApplyHighlightChanges(),
                new SetScaleFactor(),
                new SetPinchZoomPanState(),
                new SetZoomPanState(),
                new ApplyPanAndZoomOnCamera(),
                new UpdateProceduralViews()
            };
        }

        public void DeselectAllGroups()
        {
            sideBar.DeselectAllGroups();
        }

        /// <summary>
        /// Hides or show sidebar and legend
        /// </summary>
        public void ShowUI(bool show)
        {
            if(show)
            {
                // When showing, every alive group is queued in needEntryUpdates so its entry gets
                // refreshed.
                var groups = MainSystem.areaGroups.aliveGroups;
                foreach (var g in groups)
                {
                    structure.needEntryUpdates.Add(g);
                }
            }
            legends.gameObject.SetActive(show);
            // The floor toolbar controls are enabled exactly when the area UI is hidden.
            Toolbar.self.SetAddAndManageFloorState(!show);
            sideBar.ShowUI(show);
        }

        public void Show(Transform target, bool show, bool animated)
        {
            // True only when showing while the mode is already active; hiding always clears it.
            structure.isTransitioningWhileActive = show ? structure.isActive : false;
            structure.isTransitionAnimated = animated;
            // Hands the sidebar to the structure so that generator and runner steps can reach it.
            structure.sideBar = sideBar;
            if(show)
            {
                // The zoom button is created once and reused while the mode is shown; Init rebinds
                // it to the structure on every show.
                if (zoomButton == null)
                {
                    zoomButton = ZoomButton.CreateOnParent(CameraController.self.newCanvas.transform);
                    // Anchored 10 units left and 95 units up from its anchor.
                    zoomButton.transform.SetAnchorPosition(new Vector2(-10, 95));
                }

                zoomButton.Init(structure);
            }
            else
            {
                if (zoomButton != null)
                    Destroy(zoomButton.gameObject);
            }
       
            if (!show)
                W2DController.EnableLights(true);

            CameraController.self.Apply2DAA(show);
            // The base Show runs last, after the flags, zoom button and antialiasing are set.
            Show(target, show);
        }

    }
}
