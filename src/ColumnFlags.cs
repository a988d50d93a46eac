using System;

// Shape and state bits of a Column.
[Flags]
public enum ColumnFlags
{
    Undefined = 0,
    Round = 1 << 0,
    Rectangular = 1 << 1,
    /// <summary>
    /// Mask with this to get the shape bits alone.
    /// </summary>
    ShapeMask = Round | Rectangular,
    AutoGeometry = 1 << 2,
    AllowMaterial = 1 << 3,
    NeedHeight = 1 << 4,
    // A column sized on its own ("columnAuto" in the catalogue) builds its own geometry and takes materials.
    AutoArrangeX = 1 << 5 | AutoGeometry | AllowMaterial,
    AutoArrangeY = 1 << 6 | AutoGeometry | AllowMaterial,
}
