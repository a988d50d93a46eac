// How much a scene reader or writer (and the collision checks) log.
public enum ApexDebugLevel
{
    None = 0,
    /// <summary>
    /// Off has the same value, 0, as None, below Full.
    /// </summary>
    Off = None,
    Full = 1,
}
