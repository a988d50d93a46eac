// The view modes, as the values of CameraController.modeStatus.
public enum ModeState
{
    AERIAL = 0,
    SKETCH = 1,
    WALKTHROUGH = 2,
    /// <summary>
    /// No member has the value 3, so casting 3 to ModeState gives an unnamed value.
    /// </summary>
    PREVIEW = 4,
    CALCULATE = 5,
}
