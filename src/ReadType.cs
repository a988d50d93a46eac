// Why scene records are being read (ApexFormat.Read): a whole scene, a paste, an undo or redo step.
public enum ReadType
{
    /// <summary>
    /// None is zero, so a default ReadType value means no read reason.
    /// </summary>
    None = 0,
    Full,
    Load,
    Paste,
    Copy,
    PasteProperties,
    Undo,
    Redo,
}
