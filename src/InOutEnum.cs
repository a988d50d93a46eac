// Result of a point-in-polygon test.
public enum InOutEnum
{
    IN,
    OUT,
    /// <summary>
    /// TOUCHING is a separate outcome, so callers must handle it explicitly.
    /// </summary>
    TOUCHING
}
