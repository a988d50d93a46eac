/*
 * Drags one edge of a resize widget to scale an object or stairs in the plan. It wraps a
 * MovePlaceobject built in resize mode. The first move starts that inner move, then swaps the
 * controller's 3D start hit point and touching object for the flattened 2D click point and the
 * widget's 3D part, and starts scaling. Each move casts a ray from the current screen click into
 * the scale widget, and falls back to the inner move when no scaling happened. Stopping puts the
 * object down if it is in bounds, restores the saved start hit point, hands the selection back and
 * finishes the scale.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveResizeWidget : IMovable
    {
        private Transform widgetTransform;
        private readonly InputState input;
        private readonly ResizeEdgeWidget widget;
        private MovePlaceobject movePlaceobject;
        private Vector3 curClickScreenPos => sketch.input.clickCurrentScreenPosition;
        private Vector3 current3DStartHitPt;
        private bool needsRevert;
        private SketchStructure sketch;

        public Vector3 center => widgetTransform.position;
        public Vector3 initialWorldClickPosition { get; set; }
        public Stairs2D stairs2D => selectable.entity.GetComponent<Stairs2D>();
        public Object2D object2D => selectable.entity.GetComponent<Object2D>();
        /// <summary>
        /// Stairs take the object info of their 3D stairs, and anything else takes it from the
        /// entity's Object2D.
        /// </summary>
        public ObjectInfo info => stairs2D != null ? stairs2D.stairs3D.GetObjectInfo() : object2D.objectInfo;
        public Selectable selectable { get; private set; }
        public bool multi { get; set; }
        private CameraController cc { get { return CameraController.self; } }
        private ScaleWidget scaleWidget { get { return cc.scaleWidget; } }

        public MoveResizeWidget(SketchStructure sketch, Selectable selectable, ResizeEdgeWidget widget, InputState input)
        {
            this.sketch = sketch;
            this.selectable = selectable;
            this.widget = widget;
            this.input = input;
            widgetTransform = widget.createdWidget.GetTransform();
            // Built in resize mode, so the inner mover records a resize undo step and never sets
            // the object's position itself.
            movePlaceobject = new MovePlaceobject(info, true);
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher = null)
        {
            movePlaceobject.OnInitialMove(offsetFromCenter, sketcher);
            needsRevert = false;
            // This is read after the inner OnInitialMove has already pointed the touching object
            // at the resized object, so that object is what the stop later restores.
            movePlaceobject.orig3DTouchObject = cc.touchingObj;
            current3DStartHitPt = cc.startHitPt;
            // The start hit point becomes the start screen click mapped to world at height 0, so
            // scaling measures from the plan position. The 3D value saved above is restored in
            // OnStop.
            Vector3 worldPos = sketcher.GetWorldClickPosition(input.clickStartScreenPosition); 
            worldPos.y = 0f;
            cc.startHitPt = worldPos;
            cc.touchingObj = widget.widget3D;
            scaleWidget.StartScaling();
        }

        public void Move(Vector3 position, W2DStructure sketcher = null)
        {
            // An inactive widget ignores drags.
            if (!widgetTransform.gameObject.activeSelf)
            {
                return;
            }
            
            cc.CollisionCheck(movePlaceobject.objectInfo.gameObject);
            Ray ray = sketcher.camera.unityCamera.ScreenPointToRay(curClickScreenPos);
            scaleWidget.DoScaling(ray);

            //if we didnt do proper scaling then just do a normal move
            GameObject mainObj = null;

            if (stairs2D != null)
            {
                mainObj = CameraController.GetMainObject(stairs2D.stairs3D.gameObject);
            }
            else
            {
                mainObj = CameraController.GetMainObject(info.gameObject);
                cc.InformFor2DRefresh(mainObj);
            }

            scaleWidget.UpdateWidgetTarget(mainObj);

            if (!scaleWidget.isScaling)
            {
                // In resize mode the inner Move only refreshes snap, bounds and geometry, and does
                // not reposition the object.
                movePlaceobject.Move(position, sketcher);
            }
        }

        public void OnStop(Vector3 position, W2DStructure sketcher = null)
        {
            // The put-down happens here because the resize-mode inner OnStop never puts the object
            // down itself.
            if (!cc.isObjectOutOfBounds)
            {
                movePlaceobject.objectInfo.PutDown(cc.touchingParent, true);
            }

            cc.startHitPt = current3DStartHitPt;
            GameObject mainObj = null;

            if (stairs2D != null)
            {
                mainObj = CameraController.GetMainObject(stairs2D.stairs3D.gameObject);
            }
            else
            {
                mainObj = CameraController.GetMainObject(info.gameObject);
            }

            if (stairs2D != null)
            {
                stairs2D.stairs3D.RequestGeometryUpdate();
            }

            // The selection is handed to the saved touching object before the inner OnStop, which
            // then restores its temporary 3D selection and touching object.
            scaleWidget.SetSketchSelection(movePlaceobject.orig3DTouchObject);
            movePlaceobject.OnStop(position, sketcher);
            cc.scaleWidget.PostScale(movePlaceobject.objectInfo.gameObject);
            cc.scaleWidget.UpdateWidgetTarget(mainObj);
        }
    }
}
