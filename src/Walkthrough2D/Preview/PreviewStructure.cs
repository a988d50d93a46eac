/*
 * Holds the state shared by the preview generators, runners and controller. This covers the
 * transition and mode flags, the aerial camera position, the per-storey structures and the
 * storeys' recorded 3D positions. It also takes a preview capture and applies the room label
 * toggles to either the 2D or the 3D labels of every storey.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Walkthrough2D.Preview
{
    public class PreviewStructure : W2DStructure
    {
        public bool isTransitionAnimated = false;
        /// <summary>
        /// Set by PreviewController.Show; true only when the preview was already active when shown
        /// again.
        /// </summary>
        public bool isTransitioningWhileActive = false;
        public bool isTransitioning = false;

        internal Vector3 aerialViewPos;
        internal Vector3 cameraOffset;

        internal int storeyCount;
        internal List<W2DStructure> storeyStructures;
        /// <summary>
        /// Read in reverse storey order by AnimationTransitionPreview.Clean, which then clears it.
        /// </summary>
        internal List<Vector3> storey3DPosition;

        internal Dictionary<string, ImageReference> imgReference;

        internal bool isCapturePreviewMode;
        internal bool isOn2DViewMode;
        internal bool startModeSwitch;
        internal bool isOnPreviewMode;

        internal Vector3 startAngle;
        
        internal Action OnCapturePreviewMode;

        #region Constructor

        public PreviewStructure() : base()
        {
            storeyStructures = new List<W2DStructure>();
            storey3DPosition = new List<Vector3>();
            imgReference = new Dictionary<string, ImageReference>();
        }

        #endregion

        #region Capture Handling

        /// <summary>
        /// In 3D mode the capture is left to the subscriber of OnCapturePreviewMode, and nothing
        /// happens without one. In 2D mode a screenshot is taken from the preview camera into the
        /// scenes folder under the scene name.
        /// </summary>
        internal void CapturePreviewMode()
        {
            string scenesFolder = $"{CameraController.GetScenesFolder()}/";
            var sceneName = CameraController.self.sceneName;
            var unityCam = camera.unityCamera;

            if (!isOn2DViewMode)
            {
                if (OnCapturePreviewMode != null)
                    OnCapturePreviewMode();
            }
            else
            {
                ScreenshotHandler.Capture(unityCam, scenesFolder, sceneName);
            }
        }

        #endregion

        #region Toggling

        internal void SetPreviewToggle(bool is2D)
        {
            foreach (var structure in storeyStructures)
            {
                // Only one label set is touched per call; the other set keeps its previous state.
                var labelCollection = (is2D) ? structure.roomLabels : structure.roomLabels3D;
                
                foreach (var label in labelCollection)
                {
                    var layouts = label.GetGameObject().GetComponent<VerticalLayoutGroup>();
                    if(layouts != null)
                    {
                        // The layout group follows the room name toggle, with forced height
                        // expansion turned off.
                        layouts.enabled = label.room.isToggleRoomName;
                        layouts.childForceExpandHeight = false;
                    }

                    var isMetricOn = CameraController.self.showMetricMeasurement;
                    var isImperialOn = CameraController.self.showImperialMeasurement;

                    var vertices = label.room.floorObj.GetComponent<MeshFilter>().mesh.vertices;

                    label.labelGO.SetActive(label.room.isToggleRoomName);

                    // An empty floor mesh hides both measurement labels regardless of settings.
                    // Otherwise each label shows only when the room's dimension toggle, that
                    // unit's setting and a visible floor all hold.
                    if(vertices.Length == 0)
                    {
                        label.metricLabel.labelGO.SetActive(false);
                        label.imperialLabel.labelGO.SetActive(false);
                    }
                    else
                    {
                        label.metricLabel.labelGO.SetActive( label.room.isToggleDimension & isMetricOn  && !label.room.IsFloorHidden());
                        label.imperialLabel.labelGO.SetActive( label.room.isToggleDimension & isImperialOn && !label.room.IsFloorHidden());
                    }
                }
            }
        }

        #endregion
    }
}
