// How a placed object's geometry is made. Written as a byte into scene files: keep the values.
public enum ObjectGeomType
{
    /// <summary>
    /// Stored as a byte, so values must stay within 0 to 255.
    /// </summary>
    Normal = 0,
    KitchenBench = 1,
    Stairs = 2,
    ColumnAuto = 3,
    ColumnAsset = 4,
    Beam = 5,
}
