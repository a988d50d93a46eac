/*
 * Clears the sketch selection when a touch begins over UI that is not exempted. On a touch-began
 * frame where the camera controller reports the pointer over UI, the UI is raycast at the mouse
 * position. When that finds nothing, each touch is raycast on the camera controller's canvas
 * raycaster instead. Clearing is skipped if any hit sits under a SelectionMenuManager or on the
 * Dimension, OSK or SketchDeselectExempted layers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Walkthrough2D.Sketch
{
    public class UpdateDeselectObjectsFlags : IUpdateWalkthrough2D
    {
        SketchStructure _sketchStructure;
        public void Update(W2DStructure structure)
        {
            _sketchStructure = structure as SketchStructure;

            if (ApexTouch.touchBegan || ApexTouch.touchBegan2)
            {
                // that means we're now interacting on the UI, probably clicking back button
                if (CameraController.self.IsOverUI()
                    && !ArePointerUIGameObjectsExempted())
                {
                    FlagDeselectAllSelectedObjects();
                }
            }

            // The cached structure is dropped after each update.
            _sketchStructure = null;
        }

        private bool ArePointerUIGameObjectsExempted()
        {
            GameObject[] pointerUIGameObjects = GetCurrentUIEventSystemPointerGameObjects();
            // With no UI hits, nothing is exempted and the selection is cleared.
            if (pointerUIGameObjects == null)
                return false;

            int pointerUIGameObjectsSize = pointerUIGameObjects.Length;

            for (int i = 0; i < pointerUIGameObjectsSize; i++)
            {
                if (IsPointerUIGameObjectExempted(pointerUIGameObjects[i]))
                    return true;
            }

            return false;
        }

        private bool IsPointerUIGameObjectExempted(GameObject go)
        {
            // OR-ing the object's layer bit into the mask leaves it unchanged only when that bit
            // is already set. For example, layer 9 adds 1<<9 = 512 and matches only if the mask
            // already has 512.
            int exemptedMask = LayerMask.GetMask("Dimension", "OSK", "SketchDeselectExempted");

            // GetComponentInParent also checks the object itself.
            return go.GetComponentInParent<SelectionMenuManager>()
                   || exemptedMask == (exemptedMask | (1 << go.layer));
        }

        private GameObject[] GetCurrentUIEventSystemPointerGameObjects()
        {
            PointerEventData pointerEventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
            pointerEventData.position = Input.mousePosition;
            List<RaycastResult> results = new List<RaycastResult>();
            UnityEngine.EventSystems.EventSystem.current.RaycastAll(pointerEventData, results);

            GameObject[] objects = null;
            // The touch fallback runs only when the mouse raycast hit nothing. Hits from all
            // touches collect in the same list.
            if (results.Count == 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    PointerEventData pointer = new PointerEventData(null);
                    pointer.position = touch.position;

                    CameraController.self.newCanvasGr.Raycast(pointer, results);
                }
            }

            if (results.Count > 0)
            {
                objects = new GameObject[results.Count];
                for (int i = 0; i < results.Count; i++)
                {
                    objects[i] = results[i].gameObject;
                }
            }

            // Returns null rather than an empty array when nothing was hit.
            return objects;
        }

        private void FlagDeselectAllSelectedObjects()
        {
            _sketchStructure.ClearSelectedObjects();
        }
    }
}
