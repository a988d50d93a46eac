/*
 * Moves stairs in the plan by passing each step to a MovePlaceobject built in move mode for the
 * stairs' 3D object info. Before the inner first move, it saves the controller's touching object
 * and points it at the stairs. After stopping, it redraws the highlight and the selection on the
 * next frame.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveStairs : IMovable
    {
        private Stairs mainStairs;
        private Stairs2D stairs;
        private MovePlaceobject movePlaceobject;
        private IHighlight highlight;

        /// <summary>
        /// The center comes from the 3D object's position, which the inner mover combines with the
        /// grab offset to find its start point.
        /// </summary>
        public Vector3 center => movePlaceobject.objectInfo.transform.position;
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }
        private CameraController cc { get { return CameraController.self; } }

        public MoveStairs(Stairs2D stairs, IHighlight highlight)
        {
            this.stairs = stairs;
            this.highlight = highlight;
            movePlaceobject = new MovePlaceobject(stairs.stairs3D.GetObjectInfo(), false);
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher = null)
        {
            // The saved touching object is what the inner OnStop restores once the stairs are
            // dropped.
            movePlaceobject.orig3DTouchObject = cc.touchingObj;
            cc.touchingObj = movePlaceobject.objectInfo.gameObject;
            movePlaceobject.OnInitialMove(offsetFromCenter, sketcher);
        }

        public void Move(Vector3 position, W2DStructure structure = null)
        {
            movePlaceobject.Move(position, structure);
        }

        public void OnStop(Vector3 position, W2DStructure structure = null)
        {
            movePlaceobject.OnStop(position, structure);
            // Deferred one frame, so the highlight and selection are redrawn after this frame's
            // stop handling.
            Utils.CallMethodNextFrame(() =>
            {
                highlight.Hide();
                highlight.Show();
                stairs.GetSelectable().select.Show();
            });
        }
    }
}
