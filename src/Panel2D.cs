using UnityEngine;

/// <summary>
/// storing a panel's position in 2 endpoints
/// </summary>
public class Panel2D
{
    /// <summary>
    /// The property is read-only, but the line's endpoints can still be changed.
    /// </summary>
    public StraightXZLine line { get; private set; }

    public Panel2D(Vector3 start, Vector3 end)
    {
        line = new StraightXZLine();
        line.startPt = start;
        line.endPt = end;
    }

    public void DebugDraw()
    {
        Utils.DebugDrawLine(line.startPt, line.endPt, Color.blue);
    }
}
