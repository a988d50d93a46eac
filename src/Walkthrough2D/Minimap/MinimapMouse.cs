/*
 * Handles pointer input over the minimap. Each frame it highlights the room under the mouse, and
 * when a touch ends over a room it asks the camera controller to move there and shrinks the
 * minimap. A touch that began on a UI button, or a release while the recorded pan state is INPUT,
 * selects nothing. Room lookup raycasts through the minimap camera against the minimap layer mask
 * and maps the hit back to a room with MinimapController.FindRoom.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Walkthrough2D.Minimap {
    class MinimapMouse : MonoBehaviour {
        /// <summary>
        /// Room highlighted by the last hover, kept so its highlight can be cleared when the
        /// pointer leaves it.
        /// </summary>
        RoomReference prevHoverRoom;
        bool onUIClickedOnStart;
        /// <summary>
        /// Snapshot of the zoom-pan state, taken only while touching; DoSingleTouchEnd reads the
        /// last value recorded.
        /// </summary>
        ZoomPanState.PAN panState;

        void Update() {
            if (ApexTouch.isTouching) {
                panState = CameraController.self.minimap.zoomPan.panState;
                DoSingleTouch(ApexTouch.touchPos, ApexTouch.touchBegan);
            }
            if (Input.mousePresent) {
                MouseHover(Input.mousePosition);
            }
            if (ApexTouch.touchEnded) {
                DoSingleTouchEnd(ApexTouch.touchPos);
            }
        }


        /// <summary>
        /// Returns null when there is no minimap camera, when the pixel lies outside that camera's
        /// view, or when the ray hits nothing on the minimap layer.
        /// </summary>
        GameObject FindObjectUnderMouse(Vector3 pixel) {
            var cam = CameraController.self.minimap.GetCamera();
            if (cam == null || !Utils.PtInCameraView(pixel, cam)) {
                return null;
            }
            Ray ray = cam.ScreenPointToRay(pixel);
            var hit = new RaycastHit();
            var mask = CameraController.self.MinimapLayerMask;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, mask)) {
                return CameraController.GetHitObject(hit);
            }
            return null;
        }
        //check if pointer is over minimap UI
        bool IsPointerOnMinimapUI(Vector3 pointerPos) {

            var pointerData = new PointerEventData(EventSystem.current) {
                position = Input.mousePosition
            };
            List<RaycastResult> results = new List<RaycastResult>();
            //raycast physics to get object hit and raycast UI elements
            EventSystem.current.RaycastAll(pointerData, results);
            //preliminary only checking for UI buttons to mark as UI
            foreach (var item in results) {
                var button = item.gameObject.GetComponent<Button>();
                if (button != null) {
                    return true;
                }
            }
            return false;
        }
        void MouseHover(Vector3 pixel) {
            if (IsPointerOnMinimapUI(pixel)) {
                if (prevHoverRoom != null) {
                    prevHoverRoom.SetHighlight(false);
                }
                return;
            }
            var cc = CameraController.self;
            RoomReference rr = null;
            var viewObj = FindObjectUnderMouse(pixel);
            if (viewObj != null) {
                rr = cc.minimap.FindRoom(viewObj);
            }
            // Acts only when the hovered room changes. The old room loses its highlight unless it
            // is the camera controller's current room, whose highlight stays.
            if (rr != prevHoverRoom) {
                if (prevHoverRoom != null) {
                    if (cc.currentRoom == null || prevHoverRoom.GetGameObject() != cc.currentRoom.gameObject) {
                        prevHoverRoom.SetHighlight(false);
                    }
                }
                if (rr != null) {
                    rr.SetHighlight(true);
                }
                prevHoverRoom = rr;
            }
        }

        /// <summary>
        /// Only the start of a touch matters: it records whether the touch began over a button, so
        /// a drag that starts on a button does not select a room on release.
        /// </summary>
        void DoSingleTouch(Vector3 pixel, bool newTouch) {
            if (newTouch) {
                onUIClickedOnStart = IsPointerOnMinimapUI(pixel);
            }

        }
        void DoSingleTouchEnd(Vector3 pixel) {
            if (panState == ZoomPanState.PAN.INPUT) {
                return;
            }
            var viewObj = FindObjectUnderMouse( pixel);

            if (!onUIClickedOnStart && viewObj != null) {
                var cc = CameraController.self;
                var rr = cc.minimap.FindRoom(viewObj);
                if (rr != null) {
                    // The ArchRoom is looked up from the room's object upward; only a found
                    // ArchRoom triggers the room callback and the minimap resize to size 0.
                    var archRoom = rr.GetGameObject().GetComponentInParent<ArchRoom>();
                    if (archRoom != null) {
                        cc.RoomButtonCB(archRoom);
                        cc.minimap.uiHandler.SetSize(0, true);
                    }
                }
            }
        }
    }
}
