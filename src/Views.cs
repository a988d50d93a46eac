// The view modes that CameraController.modeStatus holds.
public static class Views
{
    public const int AERIAL = 0;
    public const int SKETCH = 1;
    public const int WALKTHROUGH = 2;
    public const int VR = 3;
    public const int PREVIEW = 4;
    public const int AREA = 5;
}
