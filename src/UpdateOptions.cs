/// <summary>
/// When to update: not at all as 0, Later as 1, Now as 2.
/// </summary>
public enum UpdateOptions
{
    DontUpdate = 0,
    Later = 1,
    Now = 2
}
