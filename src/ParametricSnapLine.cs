/*
 * Models a straight line in a wall's 2D parametric space, with x running along the wall's length
 * and y being height, and carries the Opening it came from. The static factories build an
 * opening's bottom and top lines, which span the wall's length, and its start and end lines, which
 * span the wall's internal height. GetWorldEnds maps a line to storey space. The other members
 * store projection, drawing and nearest-line data that other code reads.
 */
using UnityEngine;

using Vectrosity;

public class ParametricSnapLine {
    /// <summary>
    /// This sentinel is the starting nearestOtherLine of every new line. Its opening is null.
    /// </summary>
    public static readonly ParametricSnapLine Null = new ParametricSnapLine(Vector2.zero, Vector2.zero, null);
    /// <summary>
    /// These are indices into the two-element arrays returned by CreateHorizontalLines and
    /// CreateVerticalLines.
    /// </summary>
    public const int BOTTOM = 0, TOP = 1, START = 0, END = 1;

    public VectorLine drawnLine;
    public Color drawColor = Color.magenta;

    public Vector2 start { get; private set; }
    public Vector2 end { get; private set; }
    public Vector3 drawStart { get; private set; }
    public Vector3 drawEnd { get; private set; }
    public ParametricSnapLine nearestOtherLine { get; private set; }
    public float distanceToNearest { get; private set; }
    public bool isHorizontal { get { return Utils.AlmostEqual(start.y, end.y); } }
    /// <summary>
    /// Rounds start.y to two decimals through a string round trip, so 1.234 and 1.226 both give
    /// 1.23. IsHorizontalAligned compares these keys.
    /// </summary>
    public float horizontalYKey { get { return float.Parse( start.y.ToString("F2") ); } }

    public float verticalXKey { get { return float.Parse(start.x.ToString("F2")); } }
    public bool isVertical { get { return Utils.AlmostEqual(start.x, end.x); } }

    public Opening opening { get; private set; }
    public Wall projectedWall {
        get {
            // When no wall has been set through SetProjectedWall, the line counts as belonging to
            // its opening's own wall.
            return _projectedWall ?? opening.wall;
        }
    }

    private Wall _projectedWall;

    private ParametricSnapLine(Vector2 start, Vector2 end, Opening opening) {
        nearestOtherLine = Null;
        distanceToNearest = float.MaxValue;
        this.opening = opening;
        this.start = start;

        ChangeEnd(end);
    }

    public bool IsHorizontalAligned(ParametricSnapLine line) {
        return horizontalYKey == line.horizontalYKey;
    }

    public bool IsOnSameWall(ParametricSnapLine line) {
        return IsOnSameWall(line.opening.wall);
    }

    public bool IsOnSameWall(Wall wall) {
        return projectedWall == wall;
    }

    public void ChangeEnd(Vector2 end) {
        this.end = end;
    }

    public void FollowEnds(ParametricSnapLine snapLine) {
        start = snapLine.start;
        end = snapLine.end;
    }

    public void SetProjectedWall(Wall wall) {
        _projectedWall = wall;
    }

    public static ParametricSnapLine[] CreateHorizontalLines(Opening opening) {
        ParametricSnapLine[] snapLines = new ParametricSnapLine[2];
        Vector2 start = Vector2.zero;
        Vector2 end = start + new Vector2(opening.wall.Length(), 0);

        Vector2 bottomT = new Vector2(0, opening.bottom);
        snapLines[BOTTOM] = new ParametricSnapLine(start + bottomT, end + bottomT, opening);

        Vector2 topT = new Vector2(0, opening.top);
        snapLines[TOP] = new ParametricSnapLine(start + topT, end + topT, opening);

        return snapLines;
    }

    public static ParametricSnapLine[] CreateVerticalLines(Opening opening) {
        ParametricSnapLine[] snapLines = new ParametricSnapLine[2];
        Vector2 start = Vector2.zero;
        Vector2 end = start + new Vector2(0, opening.wall.internalHeight);

        Vector2 startT = new Vector2(opening.startDist, 0);
        snapLines[START] = new ParametricSnapLine(start + startT, end + startT, opening);

        Vector2 endT = new Vector2(opening.endDist, 0);
        snapLines[END] = new ParametricSnapLine(start + endT, end + endT, opening);

        return snapLines;
    }

    /// <summary>
    /// The copy shares the source's opening and nearest-line data, but it does not carry over the
    /// projected wall, the drawn ends or the draw settings.
    /// </summary>
    public static ParametricSnapLine Duplicate(ParametricSnapLine snapLine) {
        return new ParametricSnapLine(snapLine.start, snapLine.end, snapLine.opening) { 
            nearestOtherLine = snapLine.nearestOtherLine, 
            distanceToNearest = snapLine.distanceToNearest };
    }
    
    /// <summary>
    /// When no wall is passed, the opening's wall is used, not projectedWall.
    /// </summary>
    public void GetWorldEnds(out Vector3 startResult, out Vector3 endResult, Wall wall = null) {
        var useWall = wall ?? opening.wall;
        startResult = useWall.ParametricToStoreySpace(start);
        endResult = useWall.ParametricToStoreySpace(end);
    }

    public void SetDrawnEnds(Vector3 start, Vector3 end) {
        drawStart = start;
        drawEnd = end;
    }
    
    /// <summary>
    /// A distance equal to the current best still replaces it, so the later of two tied candidates
    /// wins. A larger distance is ignored.
    /// </summary>
    public void TrySetNearest(ParametricSnapLine otherOpeningLine, float distance) {
        if (distance > distanceToNearest) {
            return;
        }

        if (otherOpeningLine == this)
            throw new System.InvalidOperationException("Assigning self line, wrong code path");

        distanceToNearest = distance;
        nearestOtherLine = otherOpeningLine;

        // The other line is updated only when this distance is strictly closer than its own best.
        // For example, if the other line's best is 2 and distance is 1.5, both lines now point at
        // each other.
        if ( distance < otherOpeningLine.distanceToNearest ) {
            otherOpeningLine.distanceToNearest = distance;
            otherOpeningLine.nearestOtherLine = this;
        }
    }

    public float GetLineDistance(ParametricSnapLine otherLine) {
        // Only the other line's start point is measured against this line, and the sign is
        // dropped.
        return Mathf.Abs(Walkthrough2D.W2DUtils.GetPointDistanceFromLine(start, end, otherLine.start));
    }
}
