/// <summary>
/// The apply types a selection view compares its handlers' combined apply type with.
/// </summary>
public static class SelectionApplyType
{
    /// <summary>The handler applies nothing.</summary>
    public const ApplyType NONE = ApplyType.NONE;
}
