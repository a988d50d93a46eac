/*
 * Switches the camera into the sketch view as a generator step. It hides and deactivates the
 * sketch holder, sets the shared camera controller's mode and UI, and then moves the camera to the
 * structure's aerial position. Only when the camera arrives does the callback show the holder,
 * enable the sketch camera in place of the main one and mark the structure active, so
 * isTransitioning stays true for the whole move. Clean turns the building, main camera and bottom
 * UI back on.
 */
using UnityEngine;
using Walkthrough2D;

namespace Walkthrough2D.Sketch
{
    public class AnimationTransition : IGenerateWalkthrough2D, ICleanWalkthrough2D
    {
        public void Generate(W2DStructure structure) {
            var sketchStructure = structure as SketchStructure;
            CameraController cc  = CameraController.self;
            // The structure stays inactive until the standing-at callback runs, so code that
            // checks isActive, such as SketchController.AddUpdatedWalls, ignores changes during
            // the camera move.
            structure.isActive = false;
            structure.globalHolder.SetActive(false);
            cc.modeStatus = 1;
            cc.minimap.DoMinimapToggle(false);

            // When the sketch was already showing before this transition, the storey display is
            // left as it is.
            if (!sketchStructure.isTransitioningWhileActive ) {
                cc.ShowStorey(cc.currentStorey , true , false);
            }

            cc.bottomUIController.Show(false);
            cc.rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            cc.UpdateAerialOrWalkthroughMode();
            var currStorey = cc.currentStorey;
            Vector3 aerialViewPos = sketchStructure.aerialViewPos;
            sketchStructure.isTransitioning = true;

            CameraController.StandingAtCallback standingAtCallback = () => {
                structure.globalHolder.SetActive(true);
                structure.camera.unityCamera.enabled = true;
                cc.mCamera.gameObject.SetActive(false);
                structure.globalHolder.SetActive(true);
                structure.isActive = true;
                sketchStructure.isTransitioning = false;

                // The ghost storey is pointed at the storey below the current one, when there is
                // one.
                Transform storeyBelow = cc.currentStorey.GetStoreyXformBelow();
                if (storeyBelow) {
                    Storey storey = storeyBelow.GetComponent<Storey>();
                    sketchStructure.ghostStorey.SetTargetStorey(storey);
                }

                W2DController.EnableLights(false);
            };

            float fDur = 0f;
            bool fAnimate = sketchStructure.isTransitionAnimated;
            if (fAnimate) {
                float fMaxDur = 1.5f;
                // Duration scales with the vertical gap relative to the aerial height. With
                // aerialViewPos.y 20 and camera y 5 the ratio is 0.75, giving 0.5 + 0.75 × 1.0 =
                // 1.25 seconds; Lerp clamps the ratio, so the result stays between 0.5 and 1.5.
                fDur = Mathf.Lerp(0.5f, fMaxDur, Mathf.Abs((aerialViewPos.y - cc.transform.position.y)) / aerialViewPos.y);
            }
            
            // fDur stays 0 when isTransitionAnimated is false.
            cc.StandAtLite(aerialViewPos, 90, 0, fDur, standingAtCallback);//temporary crude lerping for  aerial view
        }

        public void Clean(W2DStructure structure) {
            var cc = CameraController.self;
            cc.building.SetActive(true);
            cc.mCamera.gameObject.SetActive(true);
            cc.bottomUIController.Show(true);
        }
    }
}
