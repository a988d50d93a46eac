/// <summary>
/// Three options for under stairs, 0 to 2; Count is 3, their number.
/// </summary>
public enum UnderStairs
{
    Steps = 0,
    Smooth = 1,
    ToFloor = 2,
    Count = 3
}
