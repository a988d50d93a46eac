/*
 * Brings selection visuals in line with a sketch or preview structure's selected list, but only
 * when its selection dirty flag is set. Every selectable outside the selected list loses its
 * selection and its SceneTrackers entry, and every highlight is hidden. Preview storey structures
 * are cleared as well, and wall-height and joint-handle widgets are destroyed. Each selected
 * object then gets its selection and highlight shown again, and the dimension editor may be
 * hidden. A sketch structure also has its joint and line widgets marked dirty. The dirty flag is
 * cleared only after a full pass, so the work runs once per change.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class SelectAndDeselectObjects : IUpdateWalkthrough2D
    {
        private SketchStructure _sketchStructure;
        private Walkthrough2D.Preview.PreviewStructure _previewStructure;
        private W2DStructure structure;
        public void Update(W2DStructure structure)
        {
            // The fields are reassigned on every call, so the helper methods below always read the
            // structure passed to this call.
            _sketchStructure = structure as SketchStructure;
            _previewStructure = structure as Walkthrough2D.Preview.PreviewStructure;
            this.structure = structure;
            if (_sketchStructure != null || _previewStructure != null)
            {
                // Returns before any work when the selection has not changed since the last pass.
                if (!structure.isSelectedObjectDirty)
                    return;

                // The order matters: deselection hides every highlight, including those of
                // selected objects, and ShowHighlightOnSelected then shows them again.
                DeselectAllSelectables();
                ShowHighlightOnSelected();
                EvaluateDimensionEditVisibility();

                if (_sketchStructure != null)
                {
                    _sketchStructure.isJointWidgetDirty = true;
                    _sketchStructure.isLineWidgetDirty = true;
                }
                structure.isSelectedObjectDirty = false;
            }
        }

        private void DeselectAllSelectables()
        {
            List<Selectable> selectables = structure.selectables;
            List<Selectable> selectedObjects = structure.selectedObjects;

            int selectablesSize = selectables.Count;

            for (int i = 0; i < selectablesSize; i++)
            {
                Selectable selectable = selectables[i];
                if (selectable != null)
                {
                    if (!selectedObjects.Contains(selectable) && selectable.select.isSelected)
                    {
                        selectable.select.Hide();

                        // If Hide leaves the select still selected, only its highlight is hidden
                        // and the loop moves on, so its scene element is not deselected.
                        if (selectable.select.isSelected)
                        {
                            // those are some old objects that don't support selection
                            selectable.highlight.Hide();
                            continue;
                        }
                    }

                    SceneElement sceneElement = selectable.sceneElement;
                    // A scene element is deselected only when its selectable is outside the
                    // selected list but SceneTrackers still holds it as selected.
                    if (sceneElement != null && !selectedObjects.Contains(selectable) &&
                        SceneTrackers.currentSelected.Contains(sceneElement))
                    {
                        SceneTrackers.Deselect(sceneElement);
                    }
                    selectable.highlight.Hide();
                }
            }

            // In preview, highlight and selection are hidden on every storey structure's
            // selectables that show either one, whether or not they are in the selected list.
            if (_previewStructure != null)
            {
                foreach (Walkthrough2D.W2DStructure Structs in _previewStructure.storeyStructures)
                {
                    foreach (Selectable selectable in Structs.selectables)
                    {
                        if (selectable.highlight.isHighlighted ||
                             selectable.select.isSelected)
                        {
                            selectable.select.Hide();
                            selectable.highlight.Hide();
                        }
                    }
                }
            }
            DestroyAllWidgets();
        }

        private void DestroyAllWidgets()
        {
            // Iterates backwards because RemoveAt shifts later entries down, and a forward loop
            // would skip the entry after each removal.
            for (int i = structure.widgets.Count - 1; i >= 0; --i)
            {
                Widget widget = structure.widgets[i];
                // Only wall-height indicators and joint handles are destroyed; widgets of other
                // types stay in the list.
                if (widget.type == WidgetType.WallHeightIndicator ||
                    widget.type == WidgetType.JointHandle)
                {
                    Selectable selectable = widget.GetSelectable();
                    SelectOpeningWidget selectOpening = null;
                    if (selectable != null)
                    {
                        selectOpening = selectable.select as SelectOpeningWidget;
                    }

                    // A measurable attached to an opening widget's select is destroyed together
                    // with the widget.
                    if (selectOpening != null && selectOpening.viewMeasurable != null)
                    {
                        selectOpening.viewMeasurable.measurable.Destroy();
                    }

                    if (widget.go.GetComponent<ObjectScalerByCameraSize>() != null)
                        widget.go.GetComponent<ObjectScalerByCameraSize>().OnDestroyPointIndicator();
                    // The widget is removed from the list before its game object is destroyed.
                    structure.widgets.RemoveAt(i);

                    MonoBehaviour.Destroy(widget.go);
                }
            }
        }

        private void ShowHighlightOnSelected()
        {
            // Highlight the current selected objects
            List<Selectable> selectedObjects = structure.selectedObjects;
            for (int i = 0; i < selectedObjects.Count; i++)
            {
                Selectable selectable = selectedObjects[i];
                if (selectable != null)
                {
                    // Show and SceneTrackers.Select run only when the select is not already
                    // selected, while the highlight is shown on every pass.
                    if (!selectable.select.isSelected && selectedObjects.Contains(selectable))
                    {
                        selectable.select.Show();

                        SceneTrackers.Select(selectable.sceneElement);
                    }
                    selectable.highlight.Show();
                }
            }
        }

        private void EvaluateDimensionEditVisibility()
        {
            // Dimension editing exists only for sketch structures, so a preview structure returns
            // here.
            if (_sketchStructure == null)
            {
                return;
            }

            var dimensionEditHandler = CameraController.self.dimensionEditHandler;
            var isEditingDimension = dimensionEditHandler.IsEditingDimension;
            var hasTrackerItem = _sketchStructure.selectedTracker.HasNewItem();
            var hasNoSelection = _sketchStructure.selectedObjects.Count == 0;

            // The editor is hidden only while editing, with no new dimension object pending, and
            // when the tracker has a new item or nothing is selected. For example, editing an
            // existing dimension with an empty selection hides it, while creating a new dimension
            // keeps it.
            if (isEditingDimension &&
                !dimensionEditHandler.hasNewDimensionObject &&
                (hasTrackerItem || hasNoSelection))
            {
                dimensionEditHandler.Hide();
            }
        }
    }
}
