// The placement bits that objects inside a bay window are told apart by.
public enum Placement
{
    /// <summary>
    /// These values are the same as PlaceOn's, so the two enums cast into each other.
    /// </summary>
    FLOOR = PlaceOn.Floor,
    CEILING = PlaceOn.Ceiling,
}
