/// <summary>
/// Bit flags for wall state, each a distinct power of two; Default is not zero but ReachesCeiling |
/// AutoReachCeiling, 32 + 64 = 96, so a new default wall starts with those two flags set.
/// </summary>
public enum WallFlags
{
    NeedWallSides = 1,
    NeedMesh = 2,
    NeedCutMesh = 4,
    ThicknessLocked = 8,
    HeightLocked = 16,
    ReachesCeiling = 32,
    AutoReachCeiling = 64,
    IsBeingDeleted = 128,
    IsTransformBasedOnWallVecs = 256,
    NeedOpeningOrder = 512,
    NeedObjectUpdate = 1024,
    CurveStableOtherSide = 2048,
    KeepCentralArc = 4096,
    NeedUpdateCurveFromWallVec = 8192,
    IsMoving = 16384,
    Default = ReachesCeiling | AutoReachCeiling
}
