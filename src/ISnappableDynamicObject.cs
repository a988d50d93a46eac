// An object whose geometry is built from its size and which passes its properties on to the objects
// it is snapped to (kitchen benches, columns, beams, stairs).
public interface ISnappableDynamicObject
{
    void ApplyGeometryUpdate();
    void SendPropertiesToConnectedObjects();
    void OnSelect();
    bool HasPreviouslySelected();
    void InheritProperties();
    /// <summary>
    /// Overload scoped to a single snap junction and the socket being snapped to.
    /// </summary>
    void InheritProperties(SnapJunction junction, SnapSocket toSocket);
}
