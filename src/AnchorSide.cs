// Which face of a wall stays put when its thickness changes.
// Positive/Negative name the faces by the wall's normal: side 0 faces along the normal, side 1 against it.
public enum AnchorSide
{
    Middle,
    Side0,
    Side1,
    Auto,
    /// <summary>
    /// Aliases share values, so Positive == Side0 and Negative == Side1 compare true.
    /// </summary>
    Positive = Side0,
    Negative = Side1
}
