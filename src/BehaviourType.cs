// Bits of ApexFormat.exclusionFlags: kinds of records that are skipped when reading.
public enum BehaviourType
{
    /// <summary>
    /// Each kind is a single bit, so several kinds combine into one mask with bitwise OR.
    /// </summary>
    Door = 1 << 0,
    Windows = 1 << 1,
    Object = 1 << 3,
}
