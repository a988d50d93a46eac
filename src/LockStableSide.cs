// How long the stable sides of curved walls stay locked (Wall.LockStableCurveSides).
public enum LockStableSide
{
    /// <summary>
    /// Zero, so a default-initialised field reads as Off.
    /// </summary>
    Off,
    UntilLateUpdate,
    UntilEndOfOperation
}
