/*
 * Fits the preview camera over the union of the wall bounds of all storeys, turns it to a top-down
 * view, and sets its height from the current storey's ceiling elevation. The camera is then pushed
 * back along z in proportion to the toolbar's share of the canvas height. The initial camera
 * copies the main camera's size, position and rotation, is fitted to the same bounds and then
 * switched off. Pinch zoom is initialized last, after the camera has its final state.
 */
using UnityEngine;
using Walkthrough2D.Preview;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Preview
{
public class SetupPreviewCamera : IGenerateWalkthrough2D
{
	private PreviewStructure previewStructure;
	public void Generate(W2DStructure structure)
	{
		previewStructure = structure as PreviewStructure;

		InitializeAnimationTransition(previewStructure);

		Bounds bounds = MmCamera.GetStructureBounds(previewStructure.wallHolder.transform);

		for (int i = 0; i < previewStructure.storeyStructures.Count; i++)
		{
			Bounds bounds2 = MmCamera.GetStructureBounds(previewStructure.storeyStructures[i].wallHolder.transform);
			// The first storey replaces the bounds instead of being added to them, so the
			// preview's own wall bounds count only when there are no storeys.
			if (i == 0) bounds = bounds2;
			else bounds.Encapsulate(bounds2);
		}

		SetCamerasOrthographicSizeAndOrientation(previewStructure, bounds);
		SetCameraAerialViewPos(previewStructure, bounds);
		SetCameraAerialViewPosOffsetZ(previewStructure);
		SetCameraRenderProperty(previewStructure.camera.unityCamera);

		SetupInitialViewCamera(previewStructure.initialCam, previewStructure.camera, bounds);

		structure.zoomPanState.InitializePinch(structure.camera);
	}

	void SetCamerasOrthographicSizeAndOrientation(PreviewStructure structure, Bounds bounds)
	{
		structure.camera.SetOrthoCameraFromBounds(bounds);

		structure.camera.RotateToTopDownView();
	}

	void SetCameraAerialViewPos(PreviewStructure structure, Bounds bounds)
	{
		float ceilingElevation = CameraController.self.currentStorey.GetCeilingElevation();
		float y = MmCamera.GetCameraYPositionFromOrthographicSize(structure.camera.unityCamera, ceilingElevation);

		Vector3 pos = bounds.center;
		pos.y = y;
		// This replaces the aerialViewPos that InitializeAnimationTransition set earlier.
		structure.aerialViewPos = structure.camera.position = pos;
	}

	//3d offset
	void SetCameraAerialViewPosOffsetZ(PreviewStructure structure)
	{
		float toolBarSize = (Toolbar.self.transform as RectTransform).rect.size.y;
		float canvasrecty = (CameraController.self.newCanvas.transform as RectTransform).rect.size.y;
		// For example, a 100-unit toolbar on a 1000-unit canvas gives 0.1. With an orthographic
		// size of 20, aerialViewPos.z moves back by 2.
		float scale = toolBarSize / canvasrecty;
		scale *= structure.camera.orthographicSize;

		structure.aerialViewPos.z -= scale;
		structure.camera.position = structure.aerialViewPos;
	}

	#region Setup Cameras
	void InitializeAnimationTransition(PreviewStructure structure)
	{
		structure.aerialViewPos = CameraController.self.GetSafeAerialViewPosition(90f);
		structure.cameraOffset = Vector3.zero;

		structure.initialCam.GetTransform().SetParent(structure.globalHolder.transform);
		structure.camera.GetTransform().SetParent(structure.globalHolder.transform);
	}

	private void SetupInitialViewCamera(MmCamera initialCam, MmCamera mainCam, Bounds bound)
	{
		initialCam.orthographicSize = mainCam.orthographicSize;
		initialCam.position = mainCam.position;
		initialCam.GetTransform().rotation = mainCam.GetTransform().rotation;
		SetCameraRenderProperty(initialCam.unityCamera);

		initialCam.SetOrthoCameraFromBounds(bound);

		//turn off camera
		initialCam.GetGameObject().SetActive(false);
		previewStructure.camera.unityCamera.orthographic = true;
	}

	private void SetCameraRenderProperty(Camera camera)
	{
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.backgroundColor = Color.white;
		// The depth is -10 in capture preview mode and 10 otherwise.
		camera.depth = previewStructure.isCapturePreviewMode == true
			? -10
			: 10;
	}
	#endregion Setup Cameras
}
}
