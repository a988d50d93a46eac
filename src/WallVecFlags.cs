/// <summary>
/// Bit flags for wall vector state, each a distinct power of two; Default is 0, meaning no flag is
/// set.
/// </summary>
public enum WallVecFlags
{
    DirectionLocked = 1,
    ConnectivityChanged = 2,
    NeedInteriorExterior = 4,
    PinchedSide = 8,
    NeedLockTest = 16,
    LockBroke = 32,
    LockAlreadyBroken = 64,
    NeedSkirting = 128,
    NeedCornice = 256,
    WasInterior = 512,
    Default = 0
}
