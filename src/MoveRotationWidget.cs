/*
 * Drives a rotation drag for an object through its rotation widget. OnInitialMove records undo
 * data, the start click point, the current yaw and the parent, picks the object up and grabs the
 * widget. Each Move turns the drag into a yaw angle and applies it with snapping through
 * ObjectInfo. OnStop puts the object down, releases the widget and hides the selection.
 * OnInitialMove must run first, because Move and OnStop rely on the start values and parent it
 * stores.
 */
using UnityEngine;
using Walkthrough2D;

public class MoveRotationWidget : IMovable
{
	private Vector3 startHitPt;
    private float startAngle;
	private ObjectInfo _objectInfo;
    private GameObject _objectToRotate;
    private RotationWidget _rotation3DWidget;
    private Rotation2DWidget _rotation2DWidget;
    private GameObject previousParent;

    public Vector3 center { get; set; }
    public Vector3 initialWorldClickPosition { get; set; }
    public bool multi { get; set; }

    public MoveRotationWidget(Rotation2DWidget rotationWidget, GameObject objectToRotate)
    {
        _objectToRotate = objectToRotate;
        _rotation3DWidget = rotationWidget.go.GetComponent<RotationWidget>();
        _objectInfo = _objectToRotate.GetComponent<ObjectInfo>();
        _rotation2DWidget = rotationWidget;
    }

	public void Move(Vector3 position, W2DStructure sketcher)
	{
		Camera cam = sketcher.camera.unityCamera;

		// The world position is projected to the screen and cast back as a ray, so the drag is
		// read where that ray meets a plane with an upward normal, placed using the start click's
		// height.
		Ray ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(position));
		Vector3 newHitPoint;

        float angle = 0f;
        if (Utils.PlaneIsectLine(out newHitPoint, Vector3.up, -this.startHitPt.y, ray.origin, ray.direction))
		{     
            Vector3 bboxMin;
            Vector3 bboxMax;
            Utils.GetBBox(this._rotation3DWidget.gameObject, out bboxMin, out bboxMax);

            Vector3 bboxCenter = (bboxMin + bboxMax) / 2.0f;

            Vector2 vDir1 = new Vector2(this.startHitPt.x - bboxCenter.x, this.startHitPt.z - bboxCenter.z);
            Vector2 vDir2 = new Vector2(newHitPoint.x - bboxCenter.x, newHitPoint.z - bboxCenter.z);
			    
            // Vector2.Angle gives only 0 to 180 degrees, measured from the start direction, so
            // IsClockwise supplies the sign. The result is relative to the start, not to the last
            // frame. Example: startAngle 30 and a 45 degree clockwise drag give 75, while a
            // counter-clockwise drag gives -15.
            angle = Vector2.Angle(vDir1, vDir2);

			if (!Utils.IsClockwise(vDir1, vDir2)) {
                angle = -angle;
            }

			angle = angle + startAngle;

            ObjectInfo objInfo = null;
            if (this._objectToRotate != null)
            {
                objInfo = _objectToRotate.GetComponent<ObjectInfo>();
            }
            if (objInfo != null)
			{
                objInfo.SetAndSnapAngle(angle, false);
            }
        }

        // These run even when the plane is missed, so the object is still refreshed and the widget
        // is grabbed again.
        _objectInfo.OnMoved();
        CameraController.self.InformFor2DRefresh(_objectInfo.gameObject);

        _rotation3DWidget.Grab();
	}

	public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
	{
        UndoAction.Add(UndoType.RotateObject, _objectToRotate);
		startHitPt = this.initialWorldClickPosition;
		startAngle = _objectToRotate.transform.eulerAngles.y;
        previousParent = _objectInfo.transform.parent.gameObject;

        _objectInfo.PickUp(true, true, false, true);
        _rotation3DWidget.Grab();
	}

	public void OnStop(Vector3 position, W2DStructure sketcher)
	{
        GameObject newParent = (previousParent != CameraController.self.touchingLastGoodParent) ? previousParent : CameraController.self.touchingLastGoodParent;
        _objectInfo.PutDown(newParent.gameObject, true, true, false);

        _objectInfo.OnMoved();
        
        _rotation3DWidget.Release();
        _rotation2DWidget.GetSelectable().select.Hide(); 
    }
}
