/// <summary>
/// Four kinds of snap line, numbered 0 to 3.
/// </summary>
public enum SnapLineType
{
    AlongWall = 0,
    PerpToWall = 1,
    AxisAligned = 2,
    BetweenObjects = 3
}
