/// <summary>
/// Five scaling modes, numbered 0 to 4, from Fixed to StretchAble.
/// </summary>
public enum ScaleType
{
    Fixed = 0,
    Free = 1,
    AspectOverall = 2,
    AspectFlat = 3,
    StretchAble = 4
}
