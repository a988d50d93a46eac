/*
 * Drags a wall joint with its handle. Starting a drag starts the joint move, records the handle
 * position as both the start click and the center, and raises the static joint-select event. Each
 * move passes the pointer and a snap distance to the joint, then places the handle at the joint
 * point on the next late update. Stopping ends the joint move.
 */
using System;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveWallJointWidget : IMovable
    {
        /// <summary>
        /// Listeners such as MoveSelectedWallCurveWidget.HideHandle subscribe here, and it is
        /// raised at the start of each joint drag.
        /// </summary>
        public static Action onJointHandleSelect;
        private HandleWidget _widget;
        private WallJoint joint;
        
        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }

        public MoveWallJointWidget(WallJoint wallJoint, HandleWidget widget)
        {
            joint = wallJoint;
            _widget = widget;
        }
        
        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
        {
            joint.StartMove(true);
            initialWorldClickPosition = _widget.go.transform.position;
            center = initialWorldClickPosition;
            onJointHandleSelect?.Invoke();
        }

        public void OnStop(Vector3 position, W2DStructure sketcher)
        {
            WallJoint.EndMove(true);
        }

        public void Move(Vector3 position, W2DStructure sketcher)
        {
            // The snap distance is set in screen centimetres and converted to world units before
            // reaching the joint.
            float snapDist = CameraController.self.moveHandleSnapDistCM;
            snapDist = CameraController.self.ScreenCMToWorld(snapDist);
            joint.Move(position, true, null, true, snapDist);      
            // The handle is placed on a later late update, after the joint has updated its point.
            CameraController.self.sketch.NextFrameLateUpdate(() =>
            {
                _widget.SetPos(joint.pt);
            });
        }
    }
}
