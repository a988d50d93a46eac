/// <summary>
/// Flags of the data an undo step keeps of an object, beside the creation flags of <see cref="ApexFormat"/>.
/// </summary>
public static class UndoDataFlags
{
    /// <summary>The object keeps its data and only moves (its transform changes).</summary>
    public const short Transform = 1 << 0;
}
