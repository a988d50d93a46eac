/*
 * Moves the camera from the 3D scene into the 2D preview, and restores the 3D scene on clean up.
 * Generate hides the preview holder, switches the camera controller into preview mode and starts a
 * camera move to the aerial position. Only the arrival callback reactivates the preview, swaps
 * cameras, refreshes the 2D and 3D room labels and applies the 2D or 3D label toggle.
 * isTransitioning stays true from the start of that move until the callback runs. Clean
 * reactivates the building, puts each storey back at its recorded position and resets the preview
 * flags.
 */
using UnityEngine;

namespace Walkthrough2D.Preview
{
    public class AnimationTransitionPreview : IGenerateWalkthrough2D, ICleanWalkthrough2D
    {
        #region Variables

        PreviewStructure previewStructure;

        #endregion

        #region Preview Animation

        public void Generate(W2DStructure structure)
        {
            previewStructure = structure as PreviewStructure;
            
            // Capture requests skip the transition entirely, leaving the camera and UI as they
            // are.
            if (previewStructure.isCapturePreviewMode) return;

            CameraController cameraController = CameraController.self;

            // The preview stays inactive and its holder hidden until the camera arrives, so none
            // of it shows during the move.
            structure.isActive = false;
            previewStructure.startModeSwitch = false;
            previewStructure.isOn2DViewMode = CameraController.self.is2DPreview;

            structure.globalHolder.SetActive(false);
            cameraController.modeStatus = CameraController.modePreview;
            cameraController.minimap.DoMinimapToggle(false);

            // When the preview is shown again while already active, the current storey is not
            // shown again.
            if (!previewStructure.isTransitioningWhileActive)
            {
                cameraController.ShowStorey(cameraController.currentStorey, true, false);
            }

            cameraController.bottomUIController.Show(false);
            cameraController.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            cameraController.UpdateAerialOrWalkthroughMode();

            var currentStorey = cameraController.currentStorey;

            Vector3 aerialPos = previewStructure.aerialViewPos;
            Vector3 cameraOffset = previewStructure.cameraOffset;
            previewStructure.isTransitioning = true;

            // Runs once the camera reaches the aerial position; it is the only place that sets
            // isTransitioning back to false.
            CameraController.StandingAtCallback callback = () =>
            {
                structure.globalHolder.SetActive(true);
                structure.camera.unityCamera.enabled = true;
                cameraController.building.SetActive(false);
                cameraController.mCamera.gameObject.SetActive(false);
                structure.globalHolder.SetActive(true);
                structure.isActive = true;
                previewStructure.isTransitioning = false;
                SetupPropertyAreaValues.MonoPropertyAreaUIHandler.instance.Show(false);
                CameraController.self.aspectRationHandler.Show();

                foreach (var storeyStructure in previewStructure.storeyStructures)
                {
                    foreach (var roomLabel in storeyStructure.roomLabels)
                    {
                        roomLabel.Refresh();
                    }
                }

                foreach (var storeyStructure in previewStructure.storeyStructures)
                {
                    foreach (var roomLabel in storeyStructure.roomLabels3D)
                    {
                        roomLabel.Refresh();
                    }
                }

                // The 3D label holders are hidden after their labels refresh, and SetRoomToggle
                // then enables the labels for the current 2D or 3D mode.
                foreach (var storeyStructure in previewStructure.storeyStructures)
                {
                    storeyStructure.roomLabel3DHolder.SetActive(false);
                }
                SetRoomToggle();
                Wall.UpdateAllMeshes();

            };

            var animated = previewStructure.isTransitionAnimated;

            // Stays 0 when the transition is not animated.
            var animationSpeed = 0f;
            if (animated)
            {
                float speed = 1.5f;
                // The offsets cancel in the numerator, so t is the camera's vertical distance to
                // the aerial height divided by the aerial height above the offset, and Mathf.Lerp
                // clamps t to 0..1. Example: aerial y 20, offset y 2 and camera y 11 give t = 9 /
                // 18 = 0.5 and a speed of 1.0; a camera already at y 20 gives 0.5.
                animationSpeed = Mathf.Lerp(0.5f, speed, Mathf.Abs(aerialPos.y - cameraOffset.y - (cameraController.transform.position.y - cameraOffset.y)) / (aerialPos.y - cameraOffset.y));
            }

            cameraController.StandAtLite(aerialPos, 90f, 0, animationSpeed, callback);
        }

        #endregion

        #region Clean Properties

        public void Clean(W2DStructure structure)
        {
            previewStructure = structure as PreviewStructure;

            CameraController controller = CameraController.self;
            // The building is reactivated first because GetComponentsInChildren without arguments
            // skips inactive objects.
            controller.building.SetActive(true);
            Storey[] storeys = controller.building.GetComponentsInChildren<Storey>();

            for (int i = storeys.Length - 1; i >= 0; i--)
            {
                Transform tr = storeys[i].transform;
                int endLength = storeys.Length - 1;

                // Positions are stored in reverse storey order: with three storeys, storey 2 gets
                // entry 0 and storey 0 gets entry 2. A non-empty list therefore needs at least one
                // entry per storey.
                if (previewStructure.storey3DPosition.Count > 0)
                {
                    tr.localPosition = previewStructure.storey3DPosition[endLength - i];
                    tr.localRotation = Quaternion.Euler(Vector3.zero);
                }
                
                Transform trForRoomName3D = tr.Find("RoomName3DHolder");
                if (trForRoomName3D != null)
                {
                    GameObject.Destroy(trForRoomName3D.gameObject);
                }

                if (tr.GetComponent<RotateObject>() != null)
                {
                    GameObject.Destroy(tr.GetComponent<RotateObject>());
                }
            }
            controller.mCamera.gameObject.SetActive(true);
            controller.bottomUIController.Show(true);

            var cameraController = CameraController.self;
            cameraController.aspectRationHandler.Hide();
            cameraController.disclaimerController.Hide();

            // Clearing the positions means a later Clean with nothing recorded leaves storey
            // positions untouched.
            previewStructure.storey3DPosition.Clear();
            previewStructure.isOn2DViewMode = CameraController.self.is2DPreview;
            previewStructure.startModeSwitch = false;
            previewStructure.isOnPreviewMode = false;
        }

        #endregion

        #region Utilities

        void SetRoomToggle()
        {
            previewStructure.SetPreviewToggle(previewStructure.isOn2DViewMode);
        }

        #endregion
    }
}
