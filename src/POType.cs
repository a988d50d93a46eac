// The tabs of the place-objects menu.
public enum POType
{
    /// <summary>
    /// Members take implicit sequential values, so inserting one shifts the value of every member
    /// after it.
    /// </summary>
    NONE = 0,
    BATHROOM,
    BED,
    ELECTRICAL,
    FURNITURE,
    KITCHEN,
    LIVINGROOM,
    MADE,
    PILLARS,
    STAIRS,
    DOOR,
    WINDOW,
    ROOMLABEL,
    PREVIEWSETUP,
}
