// A selection object that selects and highlights itself in its own way.
public interface ISpecialSelectionObject : ISelectionObject
{
    /// <summary>
    /// Both receive the calling view handler and a flag for the state.
    /// </summary>
    void Select(SelectElementViewHandler viewHandler, bool flag);
    void Highlight(SelectElementViewHandler viewHandler, bool flag);
}
