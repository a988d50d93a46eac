// The shape settings of a curve, as written with the object that owns it.
public class CurveState
{
    public CurveModifier modifier;

    /// <summary>
    /// A null curve converts to a null state, not to an empty one.
    /// </summary>
    public static implicit operator CurveState(Curve curve)
    {
        if (curve == null)
            return null;
        return new CurveState { modifier = curve.modifier };
    }
}
