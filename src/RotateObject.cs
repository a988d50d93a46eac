/*
 * Rotates the attached object with touch drags once Ctrl+K has toggled rotation on; rotation
 * starts off, and touches that began over UI are ignored.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RotateObject : MonoBehaviour
{
    private float _sensitivity = 0.2f;
    bool activateRotation = false;
    private bool startedOverUI = false;

    void Update()
    {
        if((Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) && Input.GetKeyDown(KeyCode.K)) { // Enable/Disable Studio Rotation
            activateRotation = !activateRotation;
        }
        if (!activateRotation) return;
        #region Gimbal & Rotation controller
        if (ApexTouch.touchBegan)
        {
            startedOverUI = CameraController.self.IsOverUI();
        }

        if (startedOverUI) return;

        if (ApexTouch.isTouching)
        {
            // A vertical drag pitches the object around its local X axis and a horizontal drag
            // yaws it the opposite way around Y, at 0.2 degrees per unit of touch movement.
            Vector3 change = new Vector3(ApexTouch.deltaPos.y * _sensitivity, -ApexTouch.deltaPos.x * _sensitivity, 0f);
            gameObject.transform.Rotate(change);
        }
        #endregion
    }
}
