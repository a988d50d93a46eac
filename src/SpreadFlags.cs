/// <summary>
/// Flag enum of spread options, each a distinct bit, with Default as 0; ChangingAngleMask bundles
/// four of them, 2 + 8 + 16 + 32 = 58, so one mask sets them all together.
/// </summary>
[System.FlagsAttribute]
public enum SpreadFlags
{
    DontSpreadFromFirstToSecondNode = 1,
    DontSpreadFromFirstNode = 2,
    IgnoreLockValues = 4,
    IgnoreLocksCompletely = 8,
    IgnoreConflictWithFirstNode = 16,
    BreakSpanAtStart = 32,
    UseAlignmentAtFirstNode = 64,
    UseAlignmentAtSecondNode = 128,
    SpreadFromAlignmentNodes = 256,
    LockedOnly = 512,
    UnlockedOnly = 1024,
    Default = 0,
    ChangingAngleMask = DontSpreadFromFirstNode | IgnoreLocksCompletely | IgnoreConflictWithFirstNode | BreakSpanAtStart
}
