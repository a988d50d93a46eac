/// <summary>
/// Bit flags for room state, each a distinct power of two, so several can be combined with OR;
/// Default is 0, meaning no flag is set.
/// </summary>
public enum RoomFlags
{
    IsInterior = 1,
    IsOutdoor = 2,
    IsUnclosed = 4,
    NeedGeometry = 8,
    NeedSkirting = 16,
    NeedCornice = 32,
    NeedDeletionTest = 64,
    Done = 128,
    FixCeilingObjectHeights = 256,
    IsCeilingHorizontal = 512,
    HideFloor = 1024,
    HideCeiling = 2048,
    PrevHideFloor = 4096,
    PrevHideCeiling = 8192,
    Default = 0
}
