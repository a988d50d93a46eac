/// <summary>
/// Six stair shapes, numbered 0 to 5.
/// </summary>
public enum StairType
{
    Normal = 0,
    Curved = 1,
    Spiral = 2,
    Winder = 3,
    Landing = 4,
    SquareWinder = 5
}
