/*
 * Orbits the attached camera around center at a fixed distance using touch drags, clamps pitch
 * between 0 and 85 degrees, and writes the angle back to the PreviewStructure so it is kept; Init
 * must run before any drag, since RotateCamera writes to that structure.
 */
using Walkthrough2D.Preview;
using DG.Tweening;
using UnityEngine;

public class CameraRotate : MonoBehaviour
{
    public Vector3 startAngle = Vector3.zero;
    public Vector3 center;
    public float distance;

    private float sensitivity = 0.1f;
    private bool startedOverUI = false;
    bool activateRotation = false;
    private PreviewStructure previewStructure;
    public void Init(PreviewStructure structure)
    {
        previewStructure = structure;
        startAngle = previewStructure.startAngle;
        transform.localEulerAngles = startAngle;
        // Placing the camera distance units behind center along its forward axis keeps center in
        // view.
        transform.localPosition = center - transform.localRotation * Vector3.forward * distance;
        startAngle = transform.localEulerAngles;
    }

    void Update()
    {
        if (ApexTouch.touchBegan)
        {
            startedOverUI = CameraController.self.IsOverUI();
        }

        // A touch that began over UI is ignored until the next touch begins.
        if (startedOverUI || CameraController.self.disclaimerController.IsEditing) return;

        if (ApexTouch.isTouching)
        {
            RotateCamera(ApexTouch.deltaPos.x, ApexTouch.deltaPos.y);
        }
    }

    private void RotateCamera(float deltaX, float deltaY)
    {
        Vector3 euler = transform.localEulerAngles;
        euler += new Vector3(-deltaY, deltaX, 0) * sensitivity;
        if (euler.x < 0)
        {
            euler.x = 0;
        }
        else if (euler.x > 85)
        {
            euler.x = 85;
        }

        transform.localEulerAngles = euler;
        transform.localPosition = center - transform.localRotation * Vector3.forward * distance;
        previewStructure.startAngle = transform.localEulerAngles;
    }
}
