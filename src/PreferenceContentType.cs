/// <summary>
/// Which part of the user preference a selection view lists instead of its own contents.
/// </summary>
public enum PreferenceContentType
{
    /// <summary>
    /// Zero, so an unset field lists the view's own contents.
    /// </summary>
    NONE = 0,
    ROOM_TYPE = 1
}
