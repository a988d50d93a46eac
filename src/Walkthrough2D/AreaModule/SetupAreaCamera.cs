/*
 * Frames the area-module camera from the storey's 3D bounds when the area walkthrough is
 * generated. It then hides the undo and redo buttons and readies pinch zooming.
 */
using Walkthrough2D;
using Walkthrough2D.AreaModule;
using UnityEngine;

namespace Walkthrough2D.AreaModule {
    public class SetupAreaCamera : IGenerateWalkthrough2D {
        void IGenerateWalkthrough2D.Generate(W2DStructure structure) {
            var aStructure = structure as AreaModuleStructure;

            var wallHolder = structure.wallHolder.transform;
            var b = MmCamera.GetStructureBounds(wallHolder);
            // The bounds taken from the wall holder are replaced by the storey's 3D min and max,
            // so every later step frames the whole storey volume.
            b.SetMinMax(structure.storey3DBounds.min, structure.storey3DBounds.max);
            SetupCamera.SetOrthographicSizeAndOrientation(aStructure, b);
            // aerialViewPos is written through ref here and then adjusted in place by the next
            // call, so these two calls must keep this order.
            SetupCamera.SetAerialViewPos(aStructure, b, ref aStructure.aerialViewPos);
            SetupCamera.SetAerialViewPosOffsetZ(aStructure.camera, ref aStructure.aerialViewPos);
            SetupCamera.SetRenderProperty(aStructure.mainCamera, 10);
            SetupCamera.SetInitialViewCamera(aStructure.initialCam, aStructure.camera, wallHolder);
            UndoManager.instance.ShowUndoRedoButtons(false);
            // Pinch setup runs last, once the camera's size and position are final.
            structure.zoomPanState.InitializePinch(structure.camera);
        }
    }
}
