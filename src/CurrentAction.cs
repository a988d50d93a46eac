/// <summary>
/// Actions a 2D view's current selection mode (W2DStructure.currentSelection) can hold, beside the default (1)
/// and multiple (2) selection modes of GetSelectedObjects.
/// </summary>
public static class CurrentAction
{
    /// <summary>
    /// Kept above 1 and 2 so it never collides with a selection mode.
    /// </summary>
    public const int DrawRoom = 3;
}
