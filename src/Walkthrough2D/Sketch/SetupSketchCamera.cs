/*
 * Fits the sketch camera to the storey. Bounds are taken from the wall holder and then overwritten
 * with the structure's storey 3D bounds. These bounds set the orthographic size, orientation and
 * aerial view position with its Z offset, before the render property and the initial view camera
 * are set.
 */
using Walkthrough2D;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
public class SetupSketchCamera : IGenerateWalkthrough2D
{
	public void Generate(W2DStructure structure)
	{
		SketchStructure sketcher = structure as SketchStructure;
		Transform wallTransform = structure.wallHolder.transform;

        Bounds bounds = MmCamera.GetStructureBounds(wallTransform);
		// SetMinMax replaces the wall-derived extents entirely with the storey's min and max.
		bounds.SetMinMax( structure.storey3DBounds.min, structure.storey3DBounds.max );
		SetupCamera.SetOrthographicSizeAndOrientation(sketcher, bounds);
		SetupCamera.SetAerialViewPos(sketcher, bounds, ref sketcher.aerialViewPos);
		SetupCamera.SetAerialViewPosOffsetZ(sketcher.camera, ref sketcher.aerialViewPos);
		SetupCamera.SetRenderProperty(sketcher.camera.unityCamera, 10f);
		SetupCamera.SetInitialViewCamera(sketcher.initialCam, sketcher.camera, wallTransform);

		// Need to initialize after this camera is setup
		structure.zoomPanState.InitializePinch(structure.camera);
	}
}
}
