/// <summary>
/// State of an APEX control. The first five have the values of Selectable.SelectionState, so the two
/// convert by cast; SelectDisabled and Deselected are the APEX states of a selectable item in a list.
/// </summary>
public enum APEXSelectState
{
    Normal = 0,
    Highlighted = 1,
    Pressed = 2,
    Selected = 3,
    Disabled = 4,
    /// <summary>
    /// SelectDisabled and Deselected have no SelectionState counterpart, so a cast from a
    /// SelectionState never yields them.
    /// </summary>
    SelectDisabled = 5,
    Deselected = 6
}
