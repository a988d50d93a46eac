/*
 * Drags a placed 3D object from the 2D plan, and also serves as the inner mover for resize and
 * stairs moves. The first move refreshes walls and opens an undo record for the resize, creation
 * or move. It then points the camera controller's touching state at the object, picks the object
 * up and records where it started. Each move offsets that start point by the drag and runs wall
 * snapping, object snapping and collision checks to set the out-of-bounds flag. It also saves a
 * last good position every few frames and places the object. Stopping checks for a kitchen bench
 * below, then keeps, removes, returns or puts down the object.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MovePlaceobject : IMovable
    {
        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; } //from 3D hitpoint
        public bool multi { get; set; }
        public bool didSnap { get; set; }
        public ObjectInfo objectInfo { get; private set; }
        private SnapShape snapShape;
        private GameObject target3DSelection;
        public GameObject orig3DTouchObject;
        public Vector3 initialObjectPosition;
        private bool isResizing;
        private GameObject origSelectedObject;
        private CameraController cc { get { return CameraController.self; } }

        /// <summary>
        /// The last good position is saved only on frames whose count is a multiple of this, so
        /// with 3 it is saved every third frame.
        /// </summary>
        private int frameInterval = 3;

        public MovePlaceobject(ObjectInfo objectInfo, bool _isResizing)
        {
            SetupReferences(objectInfo, _isResizing);
        }

        private void SetupReferences(ObjectInfo info, bool isResizing)
        {
            // The object used is the main object of the given info's game object, so grabbing a
            // child part moves its whole main object.
            objectInfo = CameraController.GetMainObject(info.gameObject).GetComponent<ObjectInfo>();
            target3DSelection = objectInfo.gameObject;
            snapShape = objectInfo.snapShape;
            this.isResizing = isResizing;
            didSnap = false;
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher = null)
        {
            Wall.UpdateAllOpeningOrderUpdates();
            Wall.UpdateAllMeshes();
            UndoAction.StartLongAction();

            // Undo choice: resizing records a resize, a drag-and-drop creation opens a create
            // record, and anything else records a move.
            if (isResizing)
            {
                UndoAction.Add(UndoType.ResizeObject, objectInfo.gameObject, 512);
            }
            else if (cc.isDragAndDroppingObject)
            {
                UndoAction.Open(UndoType.CreateObject);
            }
            else
            {
                UndoAction.Add(UndoType.MoveObject, objectInfo.gameObject, 0);
            }

            cc.touchingObj = objectInfo.gameObject;
            // The touching parent starts as the object's current transform parent and is replaced
            // in CheckPossibleObjectSnap when a bench is hit.
            cc.touchingParent = cc.touchingObj.transform.parent.gameObject;
            cc.touchingCanSitOnParent = true;
            cc.touchingCanSnapToParent = true;
            cc.touchingNormal = Vector3.up;

            origSelectedObject = cc.SelectObjectTemporary(target3DSelection);
            objectInfo.PickUp(true, true);
            // The start point is center minus the grab offset, kept at the object's current
            // height. Callers such as MoveStairs supply center from the object's position.
            initialObjectPosition = (center - offsetFromCenter);
            initialObjectPosition.y = objectInfo.transform.position.y;
            CameraController.EnableCollisionDetection(target3DSelection, true);
        }

        public void Move(Vector3 position, W2DStructure sketcher = null)
        {
            // The drag is measured from initialWorldClickPosition, which the caller sets, and the
            // height stays at the start height. For example, a start of (1,0.9,2) and a click
            // moving from (3,0,3) to (3.5,0,2.5) give (1.5,0.9,1.5).
            Vector3 pickUpPosition = (position - initialWorldClickPosition);
            Vector3 newPosition = initialObjectPosition + pickUpPosition;
            newPosition.y = initialObjectPosition.y;
            Transform trans = objectInfo.transform;

            if (!isResizing)
            {
                cc.InformFor2DRefresh(objectInfo.gameObject);
            }

            didSnap = false;
            if (!isResizing)
            {
                cc.UpdateObjectOutOfBoundsValue();
            }

            if (!isResizing)
            {
                cc.EvaluateSnapToWall(objectInfo);
            }

            //First pass of collision test
            if (snapShape != null && !isResizing)
            {
                // When the snap shape snaps, the object's transform already holds the snapped
                // spot, so that spot replaces the drag position.
                didSnap = snapShape.SnapToOtherObjects(cc.objectCollisions);

                if (didSnap && !isResizing)
                {
                    newPosition = trans.position;
                }

                int count = cc.objectCollisions.Count;

                // Any collision with an object not joined to this one marks the object out of
                // bounds.
                for (int i = 0; i < count; i++)
                {
                    if (!objectInfo.IsConnectedViaJoiner(cc.objectCollisions[i]))
                    {
                        cc.isObjectOutOfBounds = true;
                        break;
                    }
                }
            }

            // An object that can sit on kitchen surfaces but not on the floor stays out of bounds
            // until it has hit a bench.
            if (!objectInfo.HasHitBench() && CameraController.CanSitOnKitchenSurface(objectInfo) && !CameraController.IsAllowedOnFloor(objectInfo.gameObject))
            {
                cc.isObjectOutOfBounds = true;
            }

            if (Time.frameCount % frameInterval == 0 && !cc.isObjectOutOfBounds)
            {
                  cc.SetLastGoodPos(objectInfo.gameObject);            
            }
            
            // While resizing, the position is left to the scale widget, and only snap and geometry
            // are refreshed.
            if (!isResizing)
            {
                trans.position = newPosition;
            }

            objectInfo.UpdateSnap(true);
            objectInfo.RequestGeometryUpdate();
        }

        public void OnStop(Vector3 position, W2DStructure sketcher = null)
        {
            // This runs first because it may lift the object to a bench top and reset the touching
            // parent before the keep-or-return choice.
            bool didSnapToBench = CheckPossibleObjectSnap();
            bool isAllowedOnFloor = CameraController.IsAllowedOnFloor(objectInfo.gameObject);

            if (cc.isDragAndDroppingObject)
            {
                if (!isResizing)
                {
                    objectInfo.PutDown(cc.touchingParent, true);
                }
                
                bool keepObject = true;
                
                // For a new object: when out of bounds, it is removed unless it is barred from the
                // floor and sat on a bench. When in bounds, it is removed only if it is barred
                // from the floor and not on a bench.
                if ((cc.isObjectOutOfBounds))
                {
                    if ((isAllowedOnFloor) || (!isAllowedOnFloor && !didSnapToBench))
                    {
                        keepObject = false;
                    }
                }
                else
                {
                    if (!isAllowedOnFloor && !didSnapToBench)
                    {
                        keepObject = false;
                    }
                }

                if (keepObject)
                {
                    UndoAction.Add(UndoType.CreateObject, objectInfo.gameObject, 2048);
                }
                else
                {
                    RemoveObject();
                }
            }
            else
            {
                // An existing object goes back to its last good position when it is out of bounds,
                // or when it is barred from the floor and not on a bench. Otherwise it is set
                // down, unless resizing.
                if (cc.isObjectOutOfBounds || ((!isAllowedOnFloor && !didSnapToBench)))
                {
                    cc.ReturnToLastGoodPos(objectInfo.gameObject);
                }
                else if (!isResizing)
                {
                    objectInfo.PutDown(cc.touchingParent, true);
                }

                cc.SelectObjectTemporary(origSelectedObject);
                CameraController.EnableCollisionDetection(target3DSelection, false);
                cc.touchingObj = orig3DTouchObject;
            }

            cc.DropObjectState();
        }

        private void RemoveObject()
        {
            // The creation undo record is cancelled before removal, so the dropped object leaves
            // no undo step.
            UndoAction.Cancel();
            cc.RemoveObject(objectInfo.gameObject);
            cc.InformFor2DRefresh(objectInfo.gameObject);
        }

        private bool CheckPossibleObjectSnap()
        {
            Transform trans = objectInfo.transform;
            Vector3 pos = trans.position;
            // Casts down from 2 units above the object across 50 units on the scene layers. The
            // touching parent and sit flag are overwritten for each hit until a kitchen bench is
            // found in the returned order.
            RaycastHit[] hits = Physics.RaycastAll(trans.position + Vector3.up * 2f, Vector3.down, 50, cc.SceneLayerMask);
            KitchenBench kitchenBench = null;
            float hitY = 0f;
            bool didHit = false;

            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];
                CameraController.self.touchingParent = CameraController.GetMainObject(hit.transform.gameObject);
                cc.touchingCanSitOnParent = cc.CanSitOn(cc.touchingObj, hit);
                kitchenBench = CameraController.GetKitchenBench(hit.transform.gameObject);

                if (kitchenBench != null)
                {
                    hitY = hit.point.y;
                    break;
                }
            }

            // Only objects barred from the floor take the bench height, and all others fall back
            // to their transform parent.
            if ((kitchenBench != null) && !CameraController.IsAllowedOnFloor(trans.gameObject))
            {
                pos.y = hitY;
                didHit = true;
            }
            else
            {
                cc.touchingParent = cc.touchingObj.transform.parent.gameObject;
            }

            if (CameraController.IsAllowedOnFloor(cc.touchingObj))
            {
                cc.touchingCanSnapToParent = true;
            }
            else
            {
                cc.touchingCanSnapToParent = false;
            }

            ObjectInfo parentObjectInfo = cc.touchingParent.GetComponent<ObjectInfo>();

            // When both the object and its new parent have snap shapes, the parent's own parent is
            // used instead.
            if (objectInfo != null && objectInfo.snapShape != null && parentObjectInfo != null && parentObjectInfo.snapShape != null)
            {
                cc.touchingParent = cc.touchingParent.transform.parent.gameObject;
            }

            trans.position = pos;

            // A bench drop within bounds counts as a good position straight away.
            if (didHit && !cc.isObjectOutOfBounds)
            {
                cc.SetLastGoodPos(objectInfo.gameObject);
            }

            return didHit;
        }

    }
}
