/// <summary>
/// Kinds of selectable item, numbered 0 to 17; NONE is 7, in the middle of the list rather than at
/// the end, so it cannot be used as an upper bound.
/// </summary>
public enum SelectionGroupType
{
    PLACEOBJECT = 0,
    WALL = 1,
    CEILING = 2,
    FLOOR = 3,
    DOOR = 4,
    WINDOW = 5,
    KITCHENBENCH = 6,
    NONE = 7,
    SKETCHOBJECT = 8,
    SKETCHDOOR = 9,
    SKETCHWALL = 10,
    SKETCHWINDOW = 11,
    EMPTY_OPENING = 12,
    SKETCH_EMPTY_OPENING = 13,
    SKETCH_STAIRS = 14,
    STAIRS = 15,
    COLUMN = 16,
    BEAM = 17
}
