using System;
using UnityEngine;

// The VR (head-mounted, Cardboard) state of the walkthrough camera. CameraController switches it and
// listens to OnSetVR to set up its view for VR or leave it.
public class VRController : MonoBehaviour
{
    /// <summary>
    /// Existing handlers can compare the new state with IsVR(), which still returns the old one
    /// while OnSetVR runs.
    /// </summary>
    [Tooltip("Pitch (degrees below the horizon) at which the forward/back arrows are placed in VR")]
    public float vrMovingArrowAngle = 45f;
    [Tooltip("Heading (degrees either side) at which the turn arrows are placed in VR")]
    public float vrTurningArrowAngle = 60f;
    [Tooltip("Use the Cardboard SDK's head tracking instead of the camera rig")]
    public bool useCardboardSDK = false;
    public Transform CardboardHeadTransform;

    // Raised before the state changes, with the new state
    public event Action<bool> OnSetVR;

    bool isVR = false;

    public bool IsVR()
    {
        return isVR;
    }

    public void InitializeVR()
    {
        // Head tracking through the SDK needs a head transform. Without one the flag is cleared
        // for the rest of the session.
        if (useCardboardSDK && CardboardHeadTransform == null)
            useCardboardSDK = false;
        // Always starts outside VR. Here isVR is set before OnSetVR is raised, unlike in SetVR.
        isVR = false;
        if (OnSetVR != null)
            OnSetVR(false);
    }

    public void SetVR(bool on)
    {
        if (OnSetVR != null)
            OnSetVR(on);
        isVR = on;
        Utils.Log(on ? "VR mode on" : "VR mode off");
    }
}
