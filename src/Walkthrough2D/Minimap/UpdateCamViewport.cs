/*
 * Sets the viewport of the minimap camera and the initial camera to the screen area covered by the
 * minimap holder. The camera is enabled while the holder is active; otherwise its object is
 * deactivated. Runs at generation and on every update.
 */
using Walkthrough2D;
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    /// <summary>
    /// This assigns view rect for minimap camera and small camera
    /// </summary>
    class UpdateCamViewport : IUpdateWalkthrough2D, IGenerateWalkthrough2D {
        /// <summary>
        /// Indices follow the corner order of RectTransform.GetWorldCorners: bottom-left, top-left,
        /// top-right, bottom-right.
        /// </summary>
        const int BOTTOM_LEFT = 0;
        const int TOP_LEFT = 1;
        const int TOP_RIGHT = 2;
        const int BOTTOM_RIGHT = 3;

        public void Generate(W2DStructure structure) {
            Update(structure);
        }

        public void Update(W2DStructure wStructure) {
            var structure = wStructure as MinimapStructure;
            var handler = CameraController.self.minimap.uiHandler;
            if (handler.minimapHolder.gameObject.activeInHierarchy) {
                structure.camera.unityCamera.enabled = true;
                structure.camera.entity.core.gameObject.SetActive(true);
                

                var cornerVectors = new Vector3[4];
                handler.minimapHolder.GetWorldCorners(cornerVectors);
                //for minimap camera :regardless of adjusting CameraViewHolder
                for (int i = 0; i < 4; i++) {
                    // A null camera treats the corners as screen-space overlay positions, and
                    // Camera.main then turns those pixels into 0 to 1 viewport values. Example: a
                    // holder covering pixels 0 to 480 by 0 to 270 on a 1920 by 1080 screen gives
                    // the rect (0, 0, 0.25, 0.25).
                    var screenV = (Vector3)RectTransformUtility.WorldToScreenPoint(null, cornerVectors[i]);
                    cornerVectors[i] = Camera.main.ScreenToViewportPoint(screenV);
                }

                float x = cornerVectors[BOTTOM_LEFT].x;
                float width = cornerVectors[BOTTOM_RIGHT].x - x;
                float y = cornerVectors[BOTTOM_LEFT].y;
                float height = cornerVectors[TOP_LEFT].y - y;

                Rect viewRect = new Rect(x, y, width, height);

                var prevRectHeight = structure.camera.unityCamera.rect.height;
                structure.camera.SetRect(viewRect);
                structure.initialCam.SetRect(viewRect);
                // Room label font sizes are recomputed only when the viewport height changes by
                // more than 0.01 of the screen.
                if (Mathf.Abs(viewRect.height - prevRectHeight) > 0.01f) {//if scale of rect is different then font needs to be resized
                    foreach (RoomLabel l in structure.roomLabels) {
                        l.SetFontSize();
                    }
                }
            } else {
                structure.camera.entity.core.gameObject.SetActive(false);
            }
        }
    }
}
