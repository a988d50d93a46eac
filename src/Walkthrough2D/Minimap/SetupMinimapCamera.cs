/*
 * Places the minimap camera above the centre of the wall bounds, then sets its depth, orthographic
 * size and initial view and readies pinch zooming.
 */
using Walkthrough2D;
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    public class SetupMinimapCamera : IGenerateWalkthrough2D {

        const float STOREY_ELEVATION_OFFSET = 15;
        //Gets minimap camera position,rotation and set orthographic size
        public void Generate(W2DStructure structure) {
            var wallHolder = structure.wallHolder.transform;
            var b = MmCamera.GetStructureBounds(wallHolder);
            var pos = b.center;
            pos.y = structure.target.transform.position.y;
            // Raises the camera 15 units above the target storey's y so it sits over the plan; for
            // example, a storey at y 3 puts the camera at y 18.
            pos.y += STOREY_ELEVATION_OFFSET;
            MmCamera camEntity = structure.camera;
            Camera cam = camEntity.unityCamera;
            // Depth is read before the camera is disabled so that SetRenderProperty keeps it.
            // UpdateCamViewport re-enables the camera once the minimap holder is active.
            float camDepth = cam.depth;
            cam.enabled = false;

            camEntity.GetTransform().position = pos;
            SetupCamera.SetRenderProperty(cam, camDepth);
            SetupCamera.SetOrthographicSizeAndOrientation(structure, b);
            SetupCamera.SetInitialViewCamera(structure.initialCam, structure.camera, wallHolder);
            structure.zoomPanState.InitializePinch(structure.camera);
        }
       
    }
}
