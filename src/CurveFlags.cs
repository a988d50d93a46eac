// Options for tracing a wall curve's outline.
[System.Flags]
public enum CurveFlags
{
    /// <summary>
    /// A bit flag, so later options can be combined with it by OR.
    /// </summary>
    UseCurveZ = 1
}
