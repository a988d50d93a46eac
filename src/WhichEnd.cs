/// <summary>
/// Start, middle or end, numbered 0 to 2.
/// </summary>
public enum WhichEnd
{
    Start = 0,
    Middle = 1,
    End = 2
}
