// Which end points Curve.GetOutline adds to the point list.
[System.Flags]
public enum IncludeEnds
{
    None = 0,
    First = 1,
    Last = 2,
    /// <summary>
    /// Both is the two bits combined, so each end can be tested separately with &amp;.
    /// </summary>
    Both = First | Last
}
