/// <summary>
/// Side, start cap and end cap as 0 to 2; Count is 3, the number of real members.
/// </summary>
public enum SideRefType
{
    Side = 0,
    StartCap = 1,
    EndCap = 2,
    Count = 3
}
