// Which point a wall end keeps when it is projected onto a neighbour.
public enum KeepWhich
{
    /// <summary>
    /// Zero, so a field of this type defaults to Middle.
    /// </summary>
    Middle,
    SameSide,
    OtherSide
}
