using System;

// State bits of a BaseObject. Created and Deleted are the same bits as the creating and deleting
// flags of scene file records (ApexFormat.isCreating, ApexFormat.isDeleting), as they are passed as such.
[Flags]
public enum BaseFlags
{
    NO_BIT = 0,
    AddedToUndo = 1 << 0,
    AddedToUndoRecursive = 1 << 1,
    /// <summary>
    /// Use this mask to test or clear both undo bits together.
    /// </summary>
    AddedToUndoMask = AddedToUndo | AddedToUndoRecursive,
    Deleted = ApexFormat.isDeleting,
    Created = ApexFormat.isCreating,
}
