/*
 * Scales, rotates and shows or hides each user icon in followingViews on every update. Icon size
 * follows the camera's orthographic size and the size ratio of rect variant 0 to the rest of the
 * holder. Yaw follows the user's 3D object, and visibility depends on the floor and on aerial
 * state.
 */
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    class ShowMinimapUsers : IUpdateWalkthrough2D {
        const float REFERENCE_ORTHO_SIZE = 2;
        public void Update(W2DStructure wStructure) {
            var structure = wStructure as MinimapStructure;
            var handler = CameraController.self.minimap.uiHandler;
            var svIndex = 0;
            var svRect = handler.rectVariants.GetRectVariant(svIndex).rect;
            var rvHeight = svRect.height;
            var hHeight = handler.minimapHolder.rect.height - rvHeight;
            // Ratio of variant 0 to the remaining holder size on each axis, or 1 when nothing
            // remains. Example: heights 200 and 600 give 200 / 400 = 0.5, and widths 300 and 900
            // also give 0.5, so ratioImportance is 0.5.
            var widthRatio1 = hHeight != 0 ? (rvHeight / hHeight) : 1;

            var rvWidth = svRect.width;
            var hWidth = handler.minimapHolder.rect.width - rvWidth;
            var widthRatio = hWidth != 0 ? (rvWidth / hWidth) : 1;

            var ratioImportance = Mathf.Clamp((widthRatio1 + widthRatio) / 2, 0, 1);
            // With orthographic size 8, s is 4 and scale is 4 * 0.5 = 2, so icons grow as the
            // camera zooms out.
            var s = structure.camera.orthographicSize / REFERENCE_ORTHO_SIZE;

            var scale = s * ratioImportance;
            var viewCount = structure.followingViews.Count;
            for (var i = 0; i < viewCount; i++) {
                var v = structure.followingViews[i];
                var refer = v.reference.cached.userReference;
                // Users with invalid references are skipped and keep their previous visibility and
                // scale.
                if (!refer.IsValid()) {
                    continue;
                }
                v.GetGameObject().SetActive(IsUserVisible(handler, refer));
                v.GetTransform().localScale = Vector3.one * scale;
                var rot = v.reference.core.transform.rotation;
                v.GetTransform().rotation = Quaternion.Euler(0, rot.eulerAngles.y, 0);
            }
        }

        /// <summary>
        /// The local user shows when the selected floor is the current one or when floor buttons
        /// are hidden. Other users compare their storey with the selected floor while buttons are
        /// shown, and with the current floor otherwise. In both cases aerial users are hidden.
        /// </summary>
        static bool IsUserVisible(MinimapUIHandler handler, UserReference refer) {
            var floor = handler.getCurrentFloorName();
            var selectedStorey = handler.selectedFloorName;
            bool isVisble;
            bool isAerial;
            if (refer.isLocalUser) {
                isVisble = floor == selectedStorey ? true : !handler.getFloorButtonVisibleState();
                isAerial = !CameraController.self.aerialMode;
            } else {
                var target = refer.multiplayerUser;
                if (handler.getFloorButtonVisibleState()) {
                    isVisble = selectedStorey == target.storeyShortName;
                } else {
                    isVisble = floor == target.storeyShortName;
                }
                isAerial = !target.isAerial;
            }
            return isVisble && isAerial;
        }
    }
}
