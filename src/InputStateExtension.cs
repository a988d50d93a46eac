using UnityEngine;
using Walkthrough2D;

public static class InputStateExtension
{
    /// <summary>
    /// The point of the structure's plan that the pointer is over, at <paramref name="screenPosition"/>.
    /// </summary>
    public static Vector3 GetWorldClickPosition(this W2DStructure structure, Vector3 screenPosition)
    {
        // ScreenToWorldPoint takes screenPosition.z as depth from the camera; with z 0 a
        // perspective camera returns its own position.
        return structure.camera.unityCamera.ScreenToWorldPoint(screenPosition);
    }

    /// <summary>
    /// Where <paramref name="worldPosition"/> of the structure's plan is on the screen.
    /// </summary>
    public static Vector3 GetScreenClickPosition(this W2DStructure structure, Vector3 worldPosition)
    {
        // The returned z is the point's depth from the camera in world units.
        return structure.camera.unityCamera.WorldToScreenPoint(worldPosition);
    }
}
