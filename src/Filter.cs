/// <summary>
/// Undo record flags (UndoAction.Add) for what a view creates.
/// </summary>
public static class Filter
{
    /// <summary>A storey added in the storey view: recorded as created.</summary>
    public const short StoreyView = ApexFormat.isCreating;
}
