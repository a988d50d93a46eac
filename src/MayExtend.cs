// Which curves an intersection may lie beyond the ends of (Curve.GetIntersectionPt).
// End1 is a bit that may be added: the point must then lie strictly between the ends, not on them.
[System.Flags]
public enum MayExtend
{
    Neither = 0,
    Self = 1,
    Both = 2,
    End1 = 4,
    /// <summary>
    /// Equals End1 (4): no extension, endpoints excluded.
    /// </summary>
    Neither_OmitEnds = Neither | End1
}
