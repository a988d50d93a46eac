using System;
using UnityEngine;

/// <summary>
/// to store window type and metadata that is relevant to its opening parent
/// </summary>
public sealed class ArchWindowMetadata
{
    /// <summary>
    /// Read through openingParent on each access, so it follows the opening's current wall.
    /// </summary>
    public Wall wallParent => openingParent.wall;
    public ArchWindowPrototype type { get; private set; }
    public int panelCount { get; private set; }

    public Opening openingParent { get; private set; }

    /// <summary>
    /// Private so instances only come from Create, which checks for a wall.
    /// </summary>
    ArchWindowMetadata() { }

    /// <summary>
    /// Create a window reference
    /// </summary>
    public static ArchWindowMetadata Create(Opening opening, ArchWindowPrototype type, int panelCount)
    {
        if (opening.wall == null)
        {
            throw new Exception("Unable to proceed without wall attachment");
        }

        return new ArchWindowMetadata()
        {
            openingParent = opening,
            type = type,
            panelCount = panelCount
        };
    }
}
