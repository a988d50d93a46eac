using UnityEngine;

// An object that a selection menu edits; the menu selects and highlights its game object.
public interface ISelectionObject
{
    /// <summary>
    /// Read-only; the menu acts on this game object rather than on the implementer.
    /// </summary>
    GameObject selectionObjectGO { get; }
}
