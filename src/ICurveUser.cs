using UnityEngine;

// The element that owns a Curve and supplies its chord.
public interface ICurveUser
{
    /// <summary>
    /// The start and end points define the chord the curve spans.
    /// </summary>
    Vector3 GetCurveStart();
    Vector3 GetCurveEnd();
    Vector3 GetChordDirection();
    string GetCurveName();
}
