/// <summary>
/// Two ways of pairing sides; this global enum is separate from the SideType in
/// Walkthrough2D.AreaModule.
/// </summary>
public enum SideType
{
    InnerAndOuter = 0,
    ForwardAndBackward = 1
}
