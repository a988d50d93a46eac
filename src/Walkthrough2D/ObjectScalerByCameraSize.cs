using UnityEngine;

namespace Walkthrough2D
{
    /// <summary>
    /// Keeps a point indicator the same size on screen while the 2D view's camera zooms: its scale follows the
    /// camera's orthographic size, from the size it had when the indicator was created.
    /// </summary>
    public class ObjectScalerByCameraSize : MonoBehaviour
    {
        private Vector3 initialScale;
        private float initialOrthographicSize;
        private bool isScaling;

        public void OnCreatePointIndicator()
        {
            var camera = GetViewCamera();
            if (camera == null)
                return;

            initialScale = transform.localScale;
            initialOrthographicSize = camera.orthographicSize;
            // Scaling stays off when the size is zero, which would divide by zero in LateUpdate,
            // and when no camera is found.
            isScaling = initialOrthographicSize > 0f;
        }

        public void OnDestroyPointIndicator()
        {
            if (isScaling)
            {
                // Puts back the scale captured at creation.
                transform.localScale = initialScale;
            }
            isScaling = false;
        }

        private void LateUpdate()
        {
            if (!isScaling)
                return;

            var camera = GetViewCamera();
            if (camera == null)
                return;

            // Example: created at size 5 with scale 1, zooming out to size 10 gives scale 2.
            transform.localScale = initialScale * (camera.orthographicSize / initialOrthographicSize);
        }

        private static Camera GetViewCamera()
        {
            var cameraController = CameraController.self;
            if (cameraController == null)
                return null;

            var structure = cameraController.w2dStructure;
            if (structure == null || structure.camera == null)
                return null;

            return structure.camera.unityCamera;
        }
    }
}
