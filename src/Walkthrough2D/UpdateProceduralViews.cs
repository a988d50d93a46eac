/*
 * Runs each update pass to refresh the procedural 2D views that report pending changes. While the
 * camera is zooming, every stair view is refreshed first. After that, flagged stairs are refreshed
 * in reverse index order, followed by flagged 2D objects in reverse order and then flagged live
 * openings. Refreshing a stair also re-applies its highlight and, when it has resizable edges,
 * moves the scale widget and face widgets onto it.
 */
using UnityEngine;
using Walkthrough2D.Preview;
using Walkthrough2D.Sketch;

namespace Walkthrough2D 
{
    public class UpdateProceduralViews : IUpdateWalkthrough2D
    {
        public void Update(W2DStructure structure)
        {
            // idx starts at the last index; an empty list gives -1 and skips the loop.
            var idx = structure.stairs.Count - 1;
            EvaluateZoomSizing(structure);
            while (idx >= 0)
            {
                HandleModifiedStairs(structure.stairs[idx]);
                idx--;
            }

            idx = structure.object2D.Count - 1;
            while (idx >= 0)
            {
                HandleModifiedObject(structure.object2D[idx]);
                idx--;
            }
            
            foreach (var rawOpening in structure.openingTracker.alive)
            {
                HandleModifiedOpenings(rawOpening);
            }
        }

        private void HandleModifiedOpenings( RawOpening rawOpening)
        {
            var procedure = rawOpening.view;
            if (procedure.needsModifyUpdate.IsTrue())
            {
                procedure.refresher.Refresh();
                // The start and end handles are optional and are refreshed only when present,
                // after the opening's own view.
                if (rawOpening.startHandle != null)
                {
                    rawOpening.startHandle.refresher.Refresh();
                }
                if (rawOpening.endHandle != null)
                {
                    rawOpening.endHandle.refresher.Refresh();   
                }
            }
        }

        private void HandleModifiedObject(Object2D object2D)
        {
            var procedure = object2D.view;
            if (!procedure.needsModifyUpdate.IsTrue())
            {
                return;
            }

            procedure.refresher.Refresh();
        }

        private void HandleModifiedStairs(Stairs2D stairs)
        {
            var procedure = stairs.view;
            // Skips the stair unless it is flagged and its 3D stair, that stair's game object and
            // its object info all exist, because the widget update below reads the object info's
            // game object.
            if (!procedure.needsModifyUpdate.IsTrue() || stairs.stairs3D == null || 
                stairs.stairs3D.gameObject == null || stairs.stairs3D.GetObjectInfo() == null)
            {
                return;
            }

            procedure.refresher.Refresh();
            // Runs after the refresh so the refreshed view shows the current highlight state
            // again.
            RetainHighlight(stairs);
            var edges = stairs.entity.GetComponent<ResizableEdges>();
            if (edges == null)
            {
                return;
            }
            var obj = stairs.stairs3D.GetObjectInfo().gameObject;
            
            // The scale widget is retargeted to the 3D stair object, and then each edge widget is
            // repositioned.
            CameraController.self.scaleWidget.UpdateWidgetTarget(obj);
            foreach (var edge in edges.widgetEdges)
            {
                Resize2DObjectsAndStairs.SetFaceWidgetTransform(edge);
            }
        }

        private void RetainHighlight(Stairs2D stairs)
        {
            var selectable = stairs.entity.cached.selectable;
            if (selectable == null)
            {
                return;
            }
            var highlight = selectable.highlight;
            // Calls Show or Hide again to match the flag the highlight already holds, without
            // changing which of the two it is.
            if (highlight.isHighlighted)
            {
                highlight.Show();
            }
            else
            {
                highlight.Hide();
            }
        }

        private void EvaluateZoomSizing(W2DStructure structure)
        {
            // Only zooming triggers this pass. Flagged stairs may still be refreshed again later
            // in Update.
            if (!structure.zoomPanState.isZooming)
            {
                return;
            }
            foreach (var  stair in structure.stairs)
            {
                // For right now, don't evaluate rooms and exclude walls, etc. since those
                // do not depend on camera zooming.
                stair.view.refresher.Refresh();
            }
        }
    }
}
