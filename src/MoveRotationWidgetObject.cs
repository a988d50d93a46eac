/*
 * Rotates an object about the vertical axis while its rotation widget is dragged, writing the yaw
 * straight into the transform without snapping and without picking the object up. OnInitialMove
 * records undo data, the start click and the current yaw. Move recomputes the angle from those
 * stored values on each call, so the rotation does not drift from frame to frame. OnStop releases
 * the widget and hides the selection.
 */
using UnityEngine;
using Walkthrough2D;

public class MoveRotationWidgetObject : IMovable
{
	private Vector3 startHitPt;
    private float startAngle;
    private GameObject _objectToRotate;
    private RotationWidget _rotation3DWidget;
    private Rotation2DWidget _rotation2DWidget;
    private GameObject previousParent;

    public Vector3 center { get; set; }
    public Vector3 initialWorldClickPosition { get; set; }
    public bool multi { get; set; }

    public MoveRotationWidgetObject(Rotation2DWidget rotationWidget, GameObject objectToRotate)
    {
        _objectToRotate = objectToRotate;
        _rotation3DWidget = rotationWidget.go.GetComponent<RotationWidget>();
        _rotation2DWidget = rotationWidget;
    }

	public void Move(Vector3 position, W2DStructure sketcher)
	{
		Camera cam = sketcher.camera.unityCamera;

		Ray ray = cam.ScreenPointToRay(cam.WorldToScreenPoint(position));
		Vector3 newHitPoint;

        float angle = 0f;
        // The drag is read where the screen ray meets a plane with an upward normal, placed from
        // the start click's height. If the ray misses, the rotation is left unchanged.
        if (Utils.PlaneIsectLine(out newHitPoint, Vector3.up, -this.startHitPt.y, ray.origin, ray.direction))
		{     
            Vector3 bboxMin;
            Vector3 bboxMax;
            Utils.GetBBox(this._rotation3DWidget.gameObject, out bboxMin, out bboxMax);

            Vector3 bboxCenter = (bboxMin + bboxMax) / 2.0f;

            Vector2 vDir1 = new Vector2(this.startHitPt.x - bboxCenter.x, this.startHitPt.z - bboxCenter.z);
            Vector2 vDir2 = new Vector2(newHitPoint.x - bboxCenter.x, newHitPoint.z - bboxCenter.z);
			    
            angle = Vector2.Angle(vDir1, vDir2);

			if (!Utils.IsClockwise(vDir1, vDir2)) {
                angle = -angle;
            }

			angle = angle + startAngle;

            // Only the y Euler angle is replaced; x and z keep their current values.
            Vector3 angles = _objectToRotate.transform.eulerAngles;
            angles.y = angle; 
            _objectToRotate.transform.eulerAngles = angles;
        }

        _rotation3DWidget.Grab();
	}

	public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
	{
        UndoAction.Add(UndoType.RotateObject, _objectToRotate);
		startHitPt = this.initialWorldClickPosition;
		startAngle = _objectToRotate.transform.eulerAngles.y;
        _rotation3DWidget.Grab();
	}

	public void OnStop(Vector3 position, W2DStructure sketcher)
	{
        _rotation3DWidget.Release();
        _rotation2DWidget.GetSelectable().select.Hide(); 
    }
}
