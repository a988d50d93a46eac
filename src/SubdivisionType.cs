/// <summary>
/// Two modes, Smooth as 0 and Subdivided as 1.
/// </summary>
public enum SubdivisionType
{
    Smooth = 0,
    Subdivided = 1
}
