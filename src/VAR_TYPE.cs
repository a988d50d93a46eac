/// <summary>
/// Four variable types, int, string, float and bool, numbered 0 to 3.
/// </summary>
public enum VAR_TYPE
{
    INT = 0,
    STRING = 1,
    FLOAT = 2,
    BOOL = 3
}
