// State bits of a WallJoint.
[System.Flags]
public enum JointFlags
{
    /// <summary>
    /// Distinct powers of two, so several bits can be set at once.
    /// </summary>
    HaveVisited = 1,
    NeedOptimise = 2,
    NeedUpdate = 4
}
