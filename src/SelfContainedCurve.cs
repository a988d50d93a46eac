using UnityEngine;

// A curve that carries its own end points, for curves that belong to no wall or object
// (a snap side, a dimension line, a copy of an object's curve taken before scaling).
public class SelfContainedCurve : ICurveUser
{
    Vector3 startPt;
    Vector3 endPt;
    public Curve curve;

    public float radius { get { return curve.radius; } }
    public bool arcClockwise { get { return curve.arcClockwise; } }

    public SelfContainedCurve()
    {
        // Every constructor chains here, so curve exists before any end point or arc value is
        // written to it.
        curve = new Curve(this);
    }

    public SelfContainedCurve(Vector3 start, Vector3 end, float arcHeight) : this()
    {
        DefineCurve(start, end, arcHeight);
    }

    public SelfContainedCurve(Vector3 start, Vector3 end, Vector3 arcCentre, float radius, bool arcClockwise) : this()
    {
        startPt = start;
        endPt = end;
        curve.arcCentre = arcCentre;
        curve.radius = radius;
        curve.arcClockwise = arcClockwise;
    }

    // Define the curve by its chord and the height of its arc above the chord (0 for a straight line).
    public void DefineCurve(Vector3 start, Vector3 end, float arcHeight)
    {
        startPt = start;
        endPt = end;
        curve.arcHeight = arcHeight;
    }

    public Vector3 GetCurveStart() { return startPt; }

    public Vector3 GetCurveEnd() { return endPt; }

    public Vector3 GetChordDirection()
    {
        Vector3 d = endPt - startPt;
        // Height is dropped so the direction lies in the ground plane: start (0,0,0), end (3,5,4)
        // gives (0.6,0,0.8). Equal ends give zero.
        d.y = 0;
        return d.normalized;
    }

    public string GetCurveName() { return "Curve" + startPt.ToString("f2") + "-" + endPt.ToString("f2"); }
}
