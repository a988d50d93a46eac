// What an undo record of a deleted object holds: the record flags passed to UndoAction.
public enum UndoBound
{
    // The object alone (its child objects get their own records)
    ThisObject = ApexFormat.isDeleting,
}
