/// <summary>
/// Four stair support styles, 0 to 3; Count is 4, their number.
/// </summary>
public enum StairSupport
{
    None = 0,
    Boxed = 1,
    UnderSides = 2,
    UnderCentral = 3,
    Count = 4
}
