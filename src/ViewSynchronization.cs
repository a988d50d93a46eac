/// <summary>
/// Four synchronization modes, numbered 0 to 3, with Off as 0.
/// </summary>
public enum ViewSynchronization
{
    Off = 0,
    ReliableDeltaCompressed = 1,
    Unreliable = 2,
    UnreliableOnChange = 3
}
