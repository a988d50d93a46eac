// How much the multiplayer code logs (CameraController.logMultiplayer).
public enum LogMultiplayer
{
    /// <summary>
    /// Zero, so an unset field reads as None.
    /// </summary>
    None = 0,
    Full,
}
