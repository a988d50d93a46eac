/*
 * Wraps a rotation-widget GameObject as a Widget entity tied to one target object, and registers
 * the selectables used to move and select it. The rest is XZ-plane line geometry. LineBase raises
 * an event whenever an endpoint is assigned, and has straight and circular-arc implementations.
 * EdgeXZLine and NodeLineJunction form a small graph in which each edge lists its junctions and
 * each junction lists its edges, so the two sides are linked and unlinked together.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Sketch;

public class Rotation2DWidget : Widget
{
    /// <summary>
    /// Target object; Show does nothing while this is null.
    /// </summary>
    GameObject _objectToRotate;
    RotationWidget _rotation3DWidget;
    /// <summary>
    /// Fetched lazily from go when first needed; Initialise also fills it eagerly.
    /// </summary>
    public RotationWidget rotation3DWidget
    {
        get
        {
            if (_rotation3DWidget == null)
            {
                _rotation3DWidget = go.GetComponent<RotationWidget>();
            }

            return _rotation3DWidget;
        }
    }

    /// <summary>
    /// go must be assigned before Initialise, because Initialise reads the RotationWidget component
    /// from it. The entity core is pointed at the widget GameObject only after setup.
    /// </summary>
    public static Rotation2DWidget Create(W2DStructure sketcher, GameObject rotationWidgetGO, GameObject objectToRotateGO, Selectable rotatedObjectSelectable)
    {
        var newEntity = BaseEntity.Create();
        var typedEntity = newEntity.AddComponent<Rotation2DWidget>();
        typedEntity.go = rotationWidgetGO;
        typedEntity.collider = null;
        typedEntity.type = WidgetType.Rotation;
        typedEntity.Initialise(sketcher, objectToRotateGO, rotatedObjectSelectable);

        newEntity.core.SetCore(rotationWidgetGO);

        return typedEntity;

    }

    /// <summary>
    /// The RotationWidget gets its radius and follow target before any selectables are added. The
    /// move selectable depends on the structure: SketchStructure gets MoveRotationWidget and any
    /// other structure gets MoveRotationWidgetObject, while the select selectable is added in both
    /// cases.
    /// </summary>
    public void Initialise(W2DStructure sketcher, GameObject objectToRotate, Selectable rotatedObjectSeletable)
    {
        _rotation3DWidget = go.GetComponent<RotationWidget>();
        _objectToRotate = objectToRotate;
        _rotation3DWidget.UpdateObjectRadius(_objectToRotate);
        _rotation3DWidget.SetObjectToFollow(_objectToRotate);

        this.AddWidgetOnStructure(sketcher);
        this.AddSelectableOnRotationWidget(sketcher, _objectToRotate);

        if (sketcher is SketchStructure)
        {
            entity.AddSelectable(new MoveRotationWidget(this, _objectToRotate));
        }
        else
        {
            entity.AddSelectable(new MoveRotationWidgetObject(this, _objectToRotate));
        }

        entity.AddSelectable(new SelectRotationWidget(sketcher, this, rotatedObjectSeletable));
    }

    public void Show()
    {
        if (_objectToRotate == null)
            return;

        go.SetActive(true);
        // Re-syncs the widget to its target each time it becomes visible.
        _rotation3DWidget.FollowSelectedObject();
    }

    public void Hide()
    {
        go.SetActive(false);
    }

    /// <summary>
    /// Does not destroy the GameObject: it deactivates it, resets its layer to "Widgets" and clears
    /// the entity core.
    /// </summary>
    public void Destroy()
    {
        go.SetActive(false);
        _rotation3DWidget.gameObject.layer = LayerMask.NameToLayer("Widgets");
        entity.core.SetCore(null);
    }

    /// <summary>
    /// A widget whose type is Rotation but is not a Rotation2DWidget casts to null and is skipped;
    /// the list itself is not modified.
    /// </summary>
    public static void RemoveAllRotation2DWidget(List<Widget> widgets)
    {
        foreach (var item in widgets)
        {
            if (item.type == WidgetType.Rotation)
            {
                var rotationWidget = item as Rotation2DWidget;
                rotationWidget?.Destroy();
            }
        }
    }
}

/// <summary>
/// Each endpoint setter raises OnChangeEndpoints after storing the value, so setting both
/// endpoints, as the Create methods do, raises it twice.
/// </summary>
public abstract class LineBase
{
    Vector3 _startPt;
    Vector3 _endPt;

    public Vector3 startPt
    {
        get { return _startPt; }
        set { _startPt = value; OnChangeEndpoints?.Invoke(); }
    }

    public Vector3 endPt
    {
        get { return _endPt; }
        set { _endPt = value; OnChangeEndpoints?.Invoke(); }
    }

    public event System.Action OnChangeEndpoints;


    // abstract function to be implemented differently by parameteric and straight line
    public abstract Vector3 GetPoint(float ratio);
    public abstract Vector3 GetNormal(float ratio);


    /// <summary>
    /// WhichEnd.Start returns startPt, and any other value returns endPt.
    /// </summary>
    public static Vector3 GetPoint(LineBase line, WhichEnd whichEnd)
    {
        if (whichEnd == WhichEnd.Start)
            return line.startPt;
        else
            return line.endPt;
    }

    /// <summary>
    /// Points from the chosen end toward the opposite end; equal endpoints give the zero vector.
    /// </summary>
    public static Vector3 GetDirection(LineBase line, WhichEnd whichEnd)
    {
        if (whichEnd == WhichEnd.Start)
            return (line.endPt - line.startPt).normalized;
        else
            return (line.startPt - line.endPt).normalized;
    }

    /// <summary>
    /// Draws the line as steps straight segments by sampling ratios 0, 1/steps, … 1. It uses
    /// Gizmos, so it only draws during gizmo drawing.
    /// </summary>
    public static void DebugDraw(LineBase instance, int steps = 10)
    {
        var ratio = 1f / steps;

        for (var i = 1; i <= steps; i++)
        {
            var p1 = instance.GetPoint((i - 1) * ratio);
            var p2 = instance.GetPoint(i * ratio);
            Gizmos.DrawLine(p1, p2);
        }
    }
}

public sealed class StraightXZLine : LineBase
{
    /// <summary>
    /// Midpoint of the two endpoints, including y.
    /// </summary>
    public Vector3 midpoint { get { return (startPt + endPt) / 2f; } }

    public static StraightXZLine Create(Vector3 start, Vector3 end)
    {
        return new StraightXZLine
        {
            startPt = start,
            endPt = end
        };
    }

    public override Vector3 GetPoint(float ratio)
    {
        // Ratios outside 0–1 snap to the endpoints.
        ratio = Mathf.Clamp(ratio, 0f, 1f);
        return Vector3.Lerp(startPt, endPt, ratio);
    }

    /// <summary>
    /// Rotates the direction toward endPt by 90° in XZ, turning (x, z) into (−z, x), so (1, 0, 0)
    /// gives (0, 0, 1). At ratio 1 the direction is zero, so the normal is zero.
    /// </summary>
    public override Vector3 GetNormal(float ratio = 0f)
    {
        Vector3 dir = endPt - GetPoint(ratio);
        Vector3 normal = new Vector3(-dir.z, 0, dir.x);
        normal.Normalize();

        return normal;
    }

    /// <summary>
    /// Returns a new translated line; the original and its event subscribers are untouched.
    /// </summary>
    public StraightXZLine CreateMovedLine(Vector3 move)
    {
        return new StraightXZLine
        {
            startPt = this.startPt + move,
            endPt = this.endPt + move
        };
    }
}

public sealed class CircularArcXZLine : LineBase
{
    /// <summary>
    /// This is the chord midpoint; the true circle centre comes from GetCircleCenter.
    /// </summary>
    public Vector3 arcCentre { get { return (startPt + endPt) / 2; } }
    public bool arcClockwise { get; internal set; }
    public float radius { get; internal set; }

    public CircularArcXZLine(float radius, bool arcClockwise)
    {
        this.radius = radius;
        this.arcClockwise = arcClockwise;
    }

    /// <summary>
    /// Offsets the chord midpoint along the chord's perpendicular by √(r² − (e/2)²). For start (0,
    /// 0, 0), end (2, 0, 0) and r = √2, this gives centre (1, 0, 1). The side chosen does not
    /// depend on arcClockwise, and y is always 0.
    /// </summary>
    Vector3 GetCircleCenter()
    {
        float r2 = radius * radius;
        float x1 = startPt.x;
        float x2 = endPt.x;
        float z1 = startPt.z;
        float z2 = endPt.z;
        float e = Mathf.Sqrt((x2 - x1) * (x2 - x1) + (z2 - z1) * (z2 - z1));
        float x = (x1 + x2) / 2 + Mathf.Sqrt(r2 - (e / 2) * (e / 2)) * ((z1 - z2) / e);
        float z = (z1 + z2) / 2 + Mathf.Sqrt(r2 - (e / 2) * (e / 2)) * ((x2 - x1) / e);

        return new Vector3(x, 0, z);
    }

    public override Vector3 GetPoint(float ratio)
    {
        Vector3 circleCenter = GetCircleCenter();
        Vector3 start_rad = startPt - circleCenter;
        Vector3 end_rad = endPt - circleCenter;

        // Calculate the angles of start and end
        float start_angle = Mathf.Atan2(start_rad.z, start_rad.x) * Mathf.Rad2Deg;
        float end_angle = Mathf.Atan2(end_rad.z, end_rad.x) * Mathf.Rad2Deg;
        // DeltaAngle keeps the sweep within ±180°, so the arc takes the shorter way round. For
        // example, start 170° and end −170° become 170° to 190°.
        end_angle = start_angle + Mathf.DeltaAngle(start_angle, end_angle);

        // Lerp between those values based on ratio
        float lerp_angle = Mathf.Lerp(start_angle, end_angle, ratio) * Mathf.Deg2Rad;

        // The result takes y = 0 from the centre whatever the endpoints' heights, and the ratio is
        // not clamped here.
        Vector3 pt = circleCenter;
        pt.x += Mathf.Cos(lerp_angle) * radius;
        pt.z += Mathf.Sin(lerp_angle) * radius;

        return pt;
    }

    bool IsCurvedConvex()
    {
        return !arcClockwise;
    }

    /// <summary>
    /// The radial direction points away from the centre when arcClockwise is false and is flipped
    /// toward the centre when it is true.
    /// </summary>
    public override Vector3 GetNormal(float ratio)
    {
        Vector3 normal = GetPoint(ratio) - GetCircleCenter();
        normal.y = 0;
        normal.Normalize();

        if (!IsCurvedConvex())
            normal = -normal;

        return normal;
    }
}

public class EdgeXZLine
{
    public string name;
    public StraightXZLine line { get; private set; }
    /// <summary>
    /// Junctions that reference this edge; AddJunction keeps the list free of duplicates.
    /// </summary>
    List<NodeLineJunction> junctions;

    public static EdgeXZLine Create(Vector3 start, Vector3 end, string name)
    {
        EdgeXZLine ret = new EdgeXZLine();
        ret.line = new StraightXZLine();
        ret.line.startPt = start;
        ret.line.endPt = end;
        ret.name = name;
        ret.junctions = new List<NodeLineJunction>();
        return ret;
    }

    public Vector3 GetDirection()
    {
        return (line.endPt - line.startPt).normalized;
    }


    /// <summary>
    /// Produces two new edges that meet at the point at ratio and are named with _1 and _2
    /// suffixes. Junctions are not copied, and the source edge is unchanged.
    /// </summary>
    public static void SplitLine(EdgeXZLine edge, out EdgeXZLine line1, out EdgeXZLine line2, float ratio)
    {
        line1 = line2 = null;
        Vector3 point = edge.line.GetPoint(ratio);

        line1 = EdgeXZLine.Create(edge.line.startPt, point, edge.name + "_1");
        line2 = EdgeXZLine.Create(point, edge.line.endPt, edge.name + "_2");
    }

    /// <summary>
    /// Each side keeps the endpoint not shared with the other line, compared with Utils.AlmostEqual
    /// at 0.001. For example, edges 0→1 and 1→2 give 0→2, and the names are joined with no
    /// separator.
    /// </summary>
    public static EdgeXZLine MergeLine(EdgeXZLine lineOne, EdgeXZLine lineTwo)
    {
        Vector3 start = Utils.AlmostEqual(lineOne.line.startPt, lineTwo.line.endPt, 0.001f) ||
                        Utils.AlmostEqual(lineOne.line.startPt, lineTwo.line.startPt, 0.001f) ? lineOne.line.endPt : lineOne.line.startPt;
        Vector3 end = Utils.AlmostEqual(lineTwo.line.startPt, lineOne.line.endPt, 0.001f) ||
                        Utils.AlmostEqual(lineTwo.line.startPt, lineOne.line.startPt, 0.001f) ? lineTwo.line.endPt : lineTwo.line.startPt;

        return EdgeXZLine.Create(start, end, lineOne.name + lineTwo.name);
    }

    public void AddJunction(NodeLineJunction junction)
    {
        if (junctions.Contains(junction))
            return;

        junctions.Add(junction);
    }

    /// <summary>
    /// Unlinks this edge from every junction, then clears its own list. RemoveLine only edits the
    /// junction's edges, so the iteration is unaffected.
    /// </summary>
    public void RemoveFromJunctions()
    {
        for (int i = junctions.Count - 1; i >= 0; --i)
        {
            junctions[i].RemoveLine(this);
        }
        junctions.Clear();
    }
}

public class NodeLineJunction
{
    public List<NodeLineJunction> adjacentJunction { get; private set; }
    public Vector3 position;
    public List<EdgeXZLine> edges { get; private set; }

    public NodeLineJunction()
    {
        adjacentJunction = new List<NodeLineJunction>();
        edges = new List<EdgeXZLine>();
    }

    /// <summary>
    /// Links each edge both ways, skipping edges already present; passing the same edge twice adds
    /// it once.
    /// </summary>
    public void AddLines(EdgeXZLine lineOne, EdgeXZLine lineTwo)
    {
        if (!edges.Contains(lineOne))
        {
            edges.Add(lineOne);
            lineOne.AddJunction(this);
        }

        if (!edges.Contains(lineTwo))
        {
            edges.Add(lineTwo);
            lineTwo.AddJunction(this);
        }
    }

    /// <summary>
    /// Only neighbouring pairs in list order are compared. |dot| &gt; 0.98 treats parallel and
    /// opposite directions within about 11.5° as collinear. No edges, or a single edge, returns
    /// false.
    /// </summary>
    public bool IsCollinear()
    {
        bool isCollinear = false;

        int edgeCount = edges.Count;

        if (edgeCount == 1)
        {
            Debug.Log("Junction Has only one line");
            return false;
        }

        for (int i = 0; i < edgeCount - 1; ++i)
        {
            EdgeXZLine lineOne = edges[i];
            EdgeXZLine lineTwo = edges[i + 1];
            if (Mathf.Abs(Vector3.Dot(lineOne.GetDirection(), lineTwo.GetDirection())) > 0.98f)
            {
                isCollinear = true;
                break;
            }
        }

        return isCollinear;
    }

    public void RemoveLine(EdgeXZLine line)
    {
        if (!edges.Contains(line))
            return;

        edges.Remove(line);
    }

    /// <summary>
    /// Compares squared distances, and a tie returns End.
    /// </summary>
    public static WhichEnd GetClosestEndWithJunction(NodeLineJunction junction, LineBase line)
    {
        var vecToJnStart = junction.position - line.startPt;
        var vecToJnEnd = junction.position - line.endPt;
        var distToJnStart = vecToJnStart.sqrMagnitude;
        var distToJnEnd = vecToJnEnd.sqrMagnitude;

        if (distToJnStart < distToJnEnd)
            return WhichEnd.Start;
        else
            return WhichEnd.End;
    }

    /// <summary>
    /// Uses the endpoint farther from the junction, so the vector runs away from it along the edge.
    /// The angle is measured in XZ from +x toward +z within [0, 360); for example (0, 0, −1) gives
    /// −90, which becomes 270.
    /// </summary>
    public static float GetAngle(NodeLineJunction junction, EdgeXZLine edge)
    {
        Vector3 n = junction.position;
        Vector3 v = edge.line.startPt - n;
        Vector3 u = edge.line.endPt - n;
        Vector3 e = Vector3.SqrMagnitude(v) > Vector3.SqrMagnitude(u) ? v : u;
        var angle = Mathf.Atan2(e.z, e.x) * Mathf.Rad2Deg;
        if (angle < 0)
            angle += 360;
        return angle;
    }

}
