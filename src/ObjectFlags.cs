using System;

// State bits of a placed object (ObjectInfo.flags).
[Flags]
public enum ObjectFlags
{
    /// <summary>
    /// Each value is a single bit. SnapTypeMask holds bits 2 and 4, so flags &amp; SnapTypeMask
    /// reads the snap type.
    /// </summary>
    AutoCreated = 1 << 0,
    CentreOnWallSide = 1 << 1,
    CentreOnWall = 1 << 2,
    AutoSink = 1 << 3,
    NeedSnap = 1 << 4,
    NeedGeometry = 1 << 5,
    NeedSkirting = 1 << 6,
    IsPickedUp = 1 << 7,

    // How the object is snapped onto its wall
    SnapTypeMask = CentreOnWallSide | CentreOnWall,
}
