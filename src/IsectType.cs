// Result of a line segment intersection test (Utils.IsectLineSegments).
public enum IsectType
{
    /// <summary>
    /// Miss is 0, so an unset IsectType field reads as Miss.
    /// </summary>
    Miss,
    Touching,
    Intersecting
}
