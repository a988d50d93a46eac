/*
 * Debug helpers for the sketch view. They publish the sketch structure's walls, flags, selection
 * counts and new-wall readiness to RuntimeValues watch groups, and draw label bounds and the click
 * position with debug drawing. Each helper reads the sketcher field.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Sketch {
    public class WatchSketchValues : IUpdateWalkthrough2D {
        SketchStructure sketcher;
        public void Update(W2DStructure structure) {
        }

        /// <summary>
        /// Computes the pointer's world position once, then adds one nested group per wall. Each
        /// group holds the wall's endpoints, its distance to the pointer, each side's span, its
        /// safe end distances and its transform position. StartGroup and EndGroup calls must stay
        /// paired.
        /// </summary>
        void ShowWallValues() {
            var start = InputStateExtension.GetWorldClickPosition(sketcher, sketcher.input.clickCurrentScreenPosition);
            RuntimeValues.StartGroup("Walls");
            foreach (var item in sketcher.walls) {
                var wall = item.wall;
                RuntimeValues.StartGroup(wall.name);
                RuntimeValues.Watch("Wall", wall.startPt + " : " + wall.endPt);
                RuntimeValues.Watch("Pointer Distance", wall.GetDistanceFromWall(start, true));
                WallSide side = null;
                // ForEachWallSide takes the previous side, starting from null, and the loop ends
                // when it returns null.
                while ((side = wall.ForEachWallSide(side)) != null) {
                    RuntimeValues.Watch(side.name, side.start + " : " + side.end);
                }
                wall.GetSafeEndDistances(out float f, out float t);
                RuntimeValues.Watch("Safe End Distance", f + " : " + t);
                RuntimeValues.Watch("WallTransform", wall.transform.position.ToString());
                RuntimeValues.EndGroup();
            }
            RuntimeValues.EndGroup();
        }

        void ShowSketchFlagValues() {
            // Keys in a dictionary initializer must be unique, otherwise construction throws.
            var values = new Dictionary<string, bool>() {
                { "clickDown", sketcher.input.clickDown},
                { "clicked", sketcher.input.clickStart},
                { "isTransitionAnimated", sketcher.isTransitionAnimated},
                { "isTransitioningWhileActive", sketcher.isTransitioningWhileActive},
                { "isTransitioning", sketcher.isTransitioning},
                { "isWallReferencesUpdated", sketcher.isJointWidgetDirty},
                { "isSelectedObjectDirty", sketcher.isSelectedObjectDirty},
                { "isDimensionsDirty", sketcher.isDimensionsDirty},
                { "showCurvingHandleWidget",sketcher.showCurvingHandleWidget },
                { "createOpeningFinishedFlag", sketcher.createOpeningFinishedFlag }

            };
            foreach (var item in values) {
                RuntimeValues.Watch(item.Key, item.Value);
            }
        }

        void ShowNewWallValues() {
            RuntimeValues.Watch("NewWall.isReady", sketcher.createWallState.isReady);
        }



        void ShowSelectionValues() {
            // The lists are held as IList so their Count can be read whatever their element type.
            var values = new Dictionary<string, System.Collections.IList>() {
                { "selectables", sketcher.selectables},
                { "selectedObject", sketcher.selectedObjects},
                { "stairCount", sketcher.stairs},
                            { "droppable", sketcher.droppables},

            };
            foreach (var key in values) {
                RuntimeValues.Watch(key.Key, values[key.Key].Count);
            }
        }

        /// <summary>
        /// Draws the last valid bounds of every metric, room and imperial label in red.
        /// </summary>
        void ShowLabelBounds() {
            foreach (var item in sketcher.metricLabels) {
                item.lastValidBounds.DebugDrawBounds(Color.red);
            }
            foreach (var item in sketcher.roomLabels) {
                item.lastValidBounds.DebugDrawBounds(Color.red);
            }
            foreach (var item in sketcher.imperialLabels) {
                item.lastValidBounds.DebugDrawBounds(Color.red);
            }
        }

        /// <summary>
        /// The click point is lifted to y 0.05 before a red circle of radius 0.1 is drawn there.
        /// </summary>
        void ShowInputSelected() {
            var v = sketcher.input.clickCurrentWorldPosition;
            v.y = 0.05f;
            v.DebugDrawCircle(0.1f, Color.red, 5);
        }
    }
}
