/*
 * Rebuilds the joint handle widgets for the selected walls when the structure flags them dirty and
 * no wall is being created. It destroys every child of the widget holder. It then creates one
 * handle per start and end joint of each selected wall, parents it under that holder, registers it
 * as a selectable and adds it to the structure's widget list. The dirty flag is cleared
 * afterwards, so the rebuild happens once per change.
 */
using UnityEngine;
using System.Collections.Generic;
using Walkthrough2D;
using Walkthrough2D.Preview;
using System;


namespace Walkthrough2D.Sketch {
    public class CreateCornerRepresentations : IUpdateWalkthrough2D {
        public void Update(W2DStructure structure) {
            _sketchStructure = structure as SketchStructure;
            _inputState = _sketchStructure.input;

            // Waiting until createWallState is empty keeps handles from being rebuilt while a wall
            // is being drawn.
            if (_sketchStructure.isJointWidgetDirty && _sketchStructure.createWallState.IsEmpty()) {
                DeleteSelectableJoints();
                CreateSelectableJoints();
                _sketchStructure.isJointWidgetDirty = false;
            }            
        }

        List<WallJoint> GetJoints() {
            return CameraController.self.currentStorey.joints;
        }

        List<WallJoint> GetJointsInSelectedWalls() {
            // Walls are found through each selection's cached wall reference. A joint shared by
            // two selected walls is added twice, so it gets two handles.
            List<WallJoint> joints = new List<WallJoint>();
            foreach (Selectable selected in _sketchStructure.selectedObjects) {
                if (selected.entity.cached.wallReference != null) {
                    Wall wall = selected.entity.cached.wallReference.wall;
                    joints.Add(wall.startJoint);
                    joints.Add(wall.endJoint);
                }
            }
            return joints;
        }

        void CreateSelectableJoints() {
            foreach (var joint in GetJointsInSelectedWalls()) {
                var widget = HandleWidget.Create(WidgetType.JointHandle);
                widget.entity.core.transform.SetParent(_sketchStructure.widgetHolder.transform);
                widget.SetPos(joint.pt);
                widget.AddSelectableHandleOnStructure(_sketchStructure);
                // Each handle is placed at its joint point and gets the default accordion info
                // before it is shown.
                widget.GetSelectable().accordionInfo = Selectable.defaultAccordionInfo;
                widget.Show(true);
                _sketchStructure.widgets.Add(widget);
            }
        }

        void ShowJointsOnMouseHover() {
            Vector3 mousePos = _inputState.clickCurrentScreenPosition;

            foreach (Widget widget in _sketchStructure.widgets) {
                Vector3 wigPos = widget.entity.core.gameObject.transform.position;
                wigPos = _cam.WorldToScreenPoint(wigPos);
                wigPos.z = 0;
                float dist = Vector3.Distance(wigPos, mousePos);
                // A widget counts as hovered when its projected screen position, flattened to z =
                // 0, equals the pointer position or lies within MIN_DIST of it.
                if (wigPos == mousePos || dist < MIN_DIST) {
                    widget.Show(true);
                }
            }
        }

        void DeleteSelectableJoints() {
            // Unity's Object.Destroy takes effect at the end of the frame, so the old handles are
            // still children when the new ones are created in the same Update.
            foreach (Transform child in _sketchStructure.widgetHolder.transform) {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        void ShowJointWidgets(bool show) {
            foreach (Transform child in _sketchStructure.widgetHolder.transform) {
                child.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Hover radius in screen units, compared against WorldToScreenPoint results.
        /// </summary>
        static float MIN_DIST = 5f;

        SketchStructure _sketchStructure;
        InputState _inputState;
        /// <summary>
        /// Sketch camera used to project widget positions into screen space.
        /// </summary>
        Camera _cam { get { return _sketchStructure.camera.unityCamera; } }
    }
}
