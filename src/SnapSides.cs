/// <summary>
/// Bit flags for snap sides in three groups of four; HasRotateSnap combines the first group,
/// 1+2+4+8 = 15, and All combines all twelve bits, 4095.
/// </summary>
public enum SnapSides
{
    Back = 1,
    Left = 2,
    Right = 4,
    Front = 8,
    ObjectBack = 16,
    ObjectLeft = 32,
    ObjectRight = 64,
    ObjectFront = 128,
    TeeBack = 256,
    TeeLeft = 512,
    TeeRight = 1024,
    TeeFront = 2048,
    HasRotateSnap = Back | Left | Right | Front,
    All = HasRotateSnap | ObjectBack | ObjectLeft | ObjectRight | ObjectFront | TeeBack | TeeLeft | TeeRight | TeeFront
}
