/*
 * Highlights a storey with its doors and windows. The constructor wraps the storey object in a
 * HighlightFinalize with highlightMaterial, each door in a HighlightDoor and each window object in
 * a HighlightGameobject without material. Show rebuilds a child named Highlight holding new
 * objects that reuse every mesh found under the storey, raised 0.1 on local y. It then shows the
 * doors, windows and the default highlight. Hide hides those but keeps the holder, which the next
 * Show destroys before rebuilding.
 */
using UnityEngine;
using System.Collections.Generic;

using Vectrosity;

namespace Walkthrough2D
{
    public sealed class HighlighStorey : IHighlight
    {
        HighlightFinalize defaultHighlight;
        GameObject target;
        Transform targetTransform;
        GameObject highlightHolder;
        List<HighlightDoor> doorHighlights;
        List<HighlightGameobject> windowHighlights;

        public bool isHighlighted { get; private set; }

        internal HighlighStorey(GameObject go,
            List<DoorReference> doors,
            List<WindowReference> windows,
            Material highlightMaterial = null)
        {
            doorHighlights = new List<HighlightDoor>();
            windowHighlights = new List<HighlightGameobject>();

            target = go;
            targetTransform = go.transform;
            defaultHighlight = new HighlightFinalize(target, highlightMaterial);

            for (int i = 0; i < doors.Count; i++)
            {
                doorHighlights.Add(new HighlightDoor(doors[i]));
            }

            for (int i = 0; i < windows.Count; i++)
            {
                windowHighlights.Add(new HighlightGameobject(windows[i].GetGameObject(), null));
            }
        }

        public void Show()
        {
            // Destroying the previous holder first keeps repeated Show calls from stacking copies.
            if (highlightHolder != null)
                GameObject.DestroyImmediate(highlightHolder);

            isHighlighted = true;

            // Meshes are gathered before the new holder exists, so its own copies are not
            // collected again.
            MeshFilter[] sourceMeshes = targetTransform.GetComponentsInChildren<MeshFilter>();

            highlightHolder = new GameObject("Highlight");
            highlightHolder.transform.SetParentAndFollow(targetTransform);
            highlightHolder.transform.localPosition = Vector3.zero + new Vector3(0, 0.1f, 0);

            foreach (MeshFilter mf in sourceMeshes)
            {
                GameObject go = new GameObject();
                // The copy shares the source mesh asset and gets a renderer with no material set
                // here.
                go.AddComponent<MeshFilter>().sharedMesh = mf.sharedMesh;
                go.AddComponent<MeshRenderer>();
                go.transform.SetParentAndFollow(highlightHolder.transform);
            }

            for (int i = 0; i < doorHighlights.Count; i++)
            {
                doorHighlights[i].Show();
            }

            for (int i = 0; i < windowHighlights.Count; i++)
            {
                windowHighlights[i].Show();
            }

            defaultHighlight.Show();
        }

        public void Hide()
        {
            isHighlighted = false;

            for (int i = 0; i < doorHighlights.Count; i++)
            {
                doorHighlights[i].Hide();
            }

            for (int i = 0; i < windowHighlights.Count; i++)
            {
                windowHighlights[i].Hide();
            }

            defaultHighlight.Hide();
        }
    }
}
