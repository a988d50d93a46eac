/// <summary>
/// Three alignments, 0 to 2: forward side, centre, backward side.
/// </summary>
public enum WallAlign
{
    ForwardSide = 0,
    Centre = 1,
    BackwardSide = 2
}
