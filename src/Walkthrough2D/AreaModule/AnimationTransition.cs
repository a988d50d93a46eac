/*
 * Moves the view into the 2D area mode and back out. Generate hides the area structure, puts the
 * shared camera into area mode with the minimap and bottom bar hidden, and flies it to the area's
 * aerial position. The callback runs when the camera arrives: it shows the area UI and structure,
 * hands rendering to the structure's own camera and clears isTransitioning. Clean turns the
 * building, main camera and bottom bar back on and hides the area UI.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Walkthrough2D.AreaModule
{
	public class AnimationTransition : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		void IGenerateWalkthrough2D.Generate(W2DStructure structure)
		{
			var cam = MainSystem.shared;
			var area = structure as AreaModuleStructure;
			area.isActive = false;
			area.globalHolder.SetActive(false);
			cam.modeStatus = CameraController.SofaStatus.onAreaMode;
			cam.minimap.DoMinimapToggle(false);
			if(!area.isTransitioningWhileActive) cam.ShowStorey(cam.currentStorey, true, false);
			cam.bottomUIController.Show(false);
			cam.UpdateAerialOrWalkthroughMode();
			var storey = cam.currentStorey;
			var destPos = area.aerialViewPos;
			area.isTransitioning = true;
			
			var cb = new CameraController.StandingAtCallback(delegate
			{
				MainSystem.area2D.ShowUI(true);
				structure.globalHolder.SetActive(true);
				structure.camera.unityCamera.enabled = true;
				MainSystem.shared.mCamera.gameObject.SetActive(false);
				structure.globalHolder.SetActive(true);
				structure.isActive = true;
				area.isTransitioning = false;
				Walkthrough2D.W2DController.EnableLights(false);
			});
			
			var isAnimated = area.isTransitionAnimated;
			var transitionTime = 0f;
			if (isAnimated)
			{

				const float clampedMaxTime = 1.5f;
				const float clampedMinTime = 0.5f;
				// Mathf.Lerp clamps the fraction, so the time stays between 0.5 and 1.5 s. For
				// example, a camera at height 10 and a target at 20 give 0.5, which is 1 s.
				// Without animation the time stays 0.
				transitionTime = Mathf.Lerp(clampedMinTime, clampedMaxTime,
					Mathf.Abs(destPos.y - cam.transform.position.y) / destPos.y);
			}
			cam.StandAtLite(destPos, 90, 0, transitionTime, cb);
		}

		void ICleanWalkthrough2D.Clean(W2DStructure structure)
		{
			var cam = MainSystem.shared;
			cam.building.SetActive(true);
			cam.mCamera.gameObject.SetActive(true);
			cam.bottomUIController.Show(true);
			MainSystem.area2D.ShowUI(false);
		}
	}
}
