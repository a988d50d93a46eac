// Shading of an area fill; the order matches FillShading.typeNames.
public enum FillType
{
    /// <summary>
    /// None comes first, so a default FillType means no shading.
    /// </summary>
    None,
    Horizontal,
    Vertical,
    DiagonalLeft,
    DiagonalRight,
    Hatch,
    AngleHatch
}
