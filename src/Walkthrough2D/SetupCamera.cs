/*
 * Static helpers for the 2D view cameras. They fit an orthographic camera to bounds and turn it
 * top-down, and copy the main camera into a hidden initial-view camera fitted to the structure
 * bounds. They also place the camera over the bounds centre at a height derived from the current
 * storey's ceiling, then shift it along z by the toolbar's share of the canvas.
 */
using UnityEngine;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Walkthrough2D
{
	public static class SetupCamera
	{
		public static void SetOrthographicSizeAndOrientation(W2DStructure structure, Bounds bounds)
		{
			structure.camera.SetOrthoCameraFromBounds(bounds);
			structure.camera.RotateToTopDownView();
		}

		public static void SetInitialViewCamera(MmCamera initialCam, MmCamera mainCam, Transform boundTransform)
		{
			initialCam.orthographicSize = mainCam.orthographicSize;
			initialCam.position = mainCam.position;
			initialCam.GetTransform().rotation = mainCam.GetTransform().rotation;
			SetRenderProperty(initialCam.unityCamera, 10f);
			// Fitting runs after the copy, so whatever SetOrthoCameraFromBounds sets overrides the
			// copied values.
			initialCam.SetOrthoCameraFromBounds(MmCamera.GetStructureBounds(boundTransform));
			initialCam.GetGameObject().SetActive(false);
		}

		public static void SetRenderProperty(Camera camera, float depth = 10f)
		{
			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = Color.white;
			camera.depth = depth;
		}

		public static void SetAerialViewPos(W2DStructure structure, Bounds bounds, ref Vector3 aerialViewPos)
		{
			// With no current storey, neither aerialViewPos nor the camera changes.
			if (CameraController.self.currentStorey == null) return;
            
			float currentElevation = CameraController.self.currentStorey.GetCeilingElevation();
			float y = MmCamera.GetCameraYPositionFromOrthographicSize(structure.camera.unityCamera, currentElevation);

			var center = bounds.center;
			center.y = y;
			
			aerialViewPos = structure.camera.position = center;
		}

		public static void SetAerialViewPosOffsetZ(MmCamera camera, ref Vector3 aerialViewPos)
		{
			var bottom = Toolbar.self.transform as RectTransform;
			var canvas = CameraController.self.newCanvas.transform as RectTransform;
			// A 100-unit toolbar on a 1000-unit canvas gives 0.1; at orthographic size 10 this
			// moves the camera 1 unit toward negative z.
			float deltaOffsetUI = bottom.rect.size.y / canvas.rect.size.y;
			deltaOffsetUI *= camera.orthographicSize;
			aerialViewPos.z -= deltaOffsetUI;
			camera.position = aerialViewPos;
		}
	}
}
