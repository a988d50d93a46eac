/*
 * Holds the sketch view's state shared between its generators and runners: transition flags, dirty
 * flags, droppables, dimensions and the ghost storey. CanDrawWall decides from the click-start
 * input whether a press may begin a wall. The extension methods clear the selection and decide
 * whether dimensions are marked dirty. They also destroy dimension views and detect a focused room
 * label field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Walkthrough2D;
using Walkthrough2D.Sketch;
using Walkthrough2D.Preview;

namespace Walkthrough2D.Sketch
{
    public class SketchStructure : W2DStructure
    {
        /// <summary>
        /// Set by SketchController.Show and read by AnimationTransition. They record whether the
        /// camera move is animated, whether the sketch was already active when shown, and whether
        /// the move is still under way.
        /// </summary>
        public bool isTransitionAnimated;
        public bool isTransitioningWhileActive;
        public bool isTransitioning;
        public CreateWallState createWallState;

        public bool canSelectionAllowDraw;
        /// <summary>
        /// Set by DeleteSelected after a delete; cleared by CreateCornerRepresentations once the
        /// joint handles are rebuilt.
        /// </summary>
        public bool isJointWidgetDirty;
        public bool showCurvingHandleWidget;
        public bool isLineWidgetDirty;
        public bool isHelpLinesDirty;
        public bool isMovingWall;
        /// <summary>
        /// Target position for the aerial camera move; its y also scales how long the animated move
        /// lasts.
        /// </summary>
        public Vector3 aerialViewPos;

        /// <summary>
        /// Filled by SketchController's droppable generators and emptied on release by
        /// DragDroppables.
        /// </summary>
        public List<MenuDroppable> droppables;
        public List<RoomDimensions> roomDimensions;
        public DimensionGroup dimensionGroup;
        public HelpLinesPool helpLinesPool;

        public List<Dimension2D> drawingWallDimensions;
        public GhostStorey ghostStorey;

        // Trigger the opening menu to show based on event passed on its flag
        public bool createOpeningFinishedFlag;

        /// <summary>
        /// Checks run in order and the first refusal wins. For example, a press that starts over UI
        /// containing a Dimension2D passes the UI check, while one over an accordion section is
        /// refused.
        /// </summary>
        public bool CanDrawWall() {
            // When canSelectionAllowDraw is true, drawing is refused.
            if (this.canSelectionAllowDraw) {
                return false;
            }
            if (this.input.wasClickStartOverUI) {
                // A press over UI is allowed only when its raycast results include a Dimension2D.
                if (this.input.clickStartRaycastResults == null || !this.input.clickStartRaycastResults.HasComponent<Dimension2D>()) {
                    return false;
                }
            }
            if (this.input.clickStartRaycastResults != null && this.input.clickStartRaycastResults.HasComponent<AccordionUI.AccordionViewSection>()) {
                return false;
            }
            // At this point, clicking is allowed anywhere else
            Selectable s = this.inputClickStartSelectable;
            // A press on empty space, with no selectable under it, may start a wall.
            if (s == null) {
                return true;
            }
            // But clicking anywhere that has the following component is not allowed
            if (s.entity.GetComponent<HandleWidget>() != null ||
                s.entity.GetComponent<Rotation2DWidget>() != null ||
                s.entity.GetComponent<RawOpening>() != null ||
                s.entity.GetComponent<Object2D>() != null ||
                s.entity.GetComponent<Stairs2D>() != null ) {
                return false;
            }

            return true;
        }
    }

    public static class SketchStructureExtensions
    {
        /// <summary>
        /// Deselects each non-null item and removes it from the tracker, then empties the list and
        /// marks the selection dirty. It also hides the curving handle and removes rotation widgets
        /// for sketch or preview structures.
        /// </summary>
        public static void ClearSelectedObjects(this W2DStructure structure) {
            foreach (var selected in structure.selectedObjects) {
                if (selected != null) {
                    structure.selectedTracker.RemovedComponent(selected);
                    if (selected.IsSelected) {
                        selected.IsSelected = false;
                    }
                }
            }
            structure.selectedObjects.Clear();
            structure.isSelectedObjectDirty = true;

            var dimensionsEditHandler = CameraController.self.dimensionEditHandler;
            bool isEditingDimension = dimensionsEditHandler.IsEditingDimension;
            bool isDimensionWallside = false;
            if (dimensionsEditHandler.dimensionData != null) {
                isDimensionWallside = dimensionsEditHandler.dimensionData.measurable is WallsideMeasurable;
            }

            bool isDimensionRiseOrRun = false;
            if (isDimensionWallside) {
                isDimensionRiseOrRun = (dimensionsEditHandler.dimensionData.measurable as WallsideMeasurable).isRiseOrRun;
            }

            // Example: while a wallside dimension with isRiseOrRun true is being edited, the
            // evaluation returns true and isDimensionsDirty is left unchanged.
            bool proceedWithDimensionRefresh = EvaluateRefreshingOfDimensions();
            if (!proceedWithDimensionRefresh) {
                structure.isDimensionsDirty = true;
            }

            var sketchStructure = structure as SketchStructure;
            var previewStructure = structure as PreviewStructure;
            if (sketchStructure != null) {
                sketchStructure.showCurvingHandleWidget = false;
            }
            if (sketchStructure != null) {
                Rotation2DWidget.RemoveAllRotation2DWidget(sketchStructure.widgets); // remove other widget
            }
            if (previewStructure != null) {
                Rotation2DWidget.RemoveAllRotation2DWidget(previewStructure.widgets); // remove other widget
            }
        }

        // Updating dimenions while editing help refreshing wall length and angle.
        // For updated dimension values it helps to assit current editing for procedural view walls
        // This is kept separate for a future situation where we need to refresh dimensions
        // while we are on the edit stat as well.
        static bool EvaluateRefreshingOfDimensions() {
            // Returns true only while a dimension is being edited and its measurable is either a
            // rise-or-run wallside measurable or any LineWidgetMeasurable; with no dimension data
            // it returns false.
            var dimensionsEditHandler = CameraController.self.dimensionEditHandler;
            bool isEditingDimension = dimensionsEditHandler.IsEditingDimension;
            bool isDimensionWallside = false;
            bool isLinewidgetMeasurable = false;
            bool isDimensionRiseOrRun = false;
            if (dimensionsEditHandler.dimensionData != null) {
                isDimensionWallside = dimensionsEditHandler.dimensionData.measurable is WallsideMeasurable;
                isLinewidgetMeasurable = dimensionsEditHandler.dimensionData.measurable is LineWidgetMeasurable;
            }

            if (isDimensionWallside) {
                isDimensionRiseOrRun = (dimensionsEditHandler.dimensionData.measurable as WallsideMeasurable).isRiseOrRun;
            } else if (isLinewidgetMeasurable) {
                // Any line widget measurable counts as rise-or-run here.
                isDimensionRiseOrRun = isLinewidgetMeasurable;
            } 
            
            return isEditingDimension && isDimensionRiseOrRun;
        }

        public static void DeleteDimensionObjects(this SketchStructure sketcher) {
            foreach (var dimension in sketcher.dimensionGroup.views) {
                // Click listeners are removed before each view is destroyed.
                dimension.GetComponent<APEXButton>().onClick.RemoveAllListeners();
                dimension.DestroySelf();
            }
        }

        /// <summary>
        /// True when any selected item has a room label whose edit input field has focus; an empty
        /// selection returns false.
        /// </summary>
        public static bool IsEditingRoomLabel(this W2DStructure structure) {
            for (int n = structure.selectedObjects.Count, i = 0; i < n; i++) {
                var selection = structure.selectedObjects[i];
                var labelReference = selection.entity.cached.labelReference;
                if (labelReference != null && labelReference.editLabelInputField != null &&
                    labelReference.editLabelInputField.inputField.isFocused) {
                    return true;
                }
            }
            return false;
        }
    }
}
