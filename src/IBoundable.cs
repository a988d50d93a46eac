/*
 * Something that can report its bounding box as Unity Bounds.
 */
using UnityEngine;

public interface IBoundable
{
    Bounds GetBounds();
}
