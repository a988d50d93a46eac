// Which objects a change made to the selected object is applied to.
public enum ApplyTo
{
    /// <summary>
    /// UNDEFINED is -1, so the real scopes start at 0, from one object up to the whole building.
    /// </summary>
    UNDEFINED = -1,
    SINGLE = 0,
    ROOM,
    STOREY,
    BUILDING,
}
