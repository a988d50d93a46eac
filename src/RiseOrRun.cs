/// <summary>
/// Picks between two values, Rise as 0 and Run as 1.
/// </summary>
public enum RiseOrRun
{
    Rise = 0,
    Run = 1
}
