// Receives the presses of the on-screen move arrows.
public interface IMoveArrowPressed
{
    /// <summary>
    /// Each method corresponds to one of the four on-screen arrows.
    /// </summary>
    void OnForwardPressed();
    void OnLeftPressed();
    void OnRightPressed();
    void OnDownwardPressed();
}
