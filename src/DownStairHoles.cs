/*
 * Groups a transform, an ArchRoom, an array of hole positions and optional Stairs, all set once by
 * the constructor and read-only from outside.
 */
using UnityEngine;

public class DownStairHoles
{
    public Transform holder { get; private set; }
    public Stairs stairs { get; private set; }
    
    public Vector3[] holes { get; private set; }

    public ArchRoom archRoom { get; private set; }
    
    public DownStairHoles(Transform holder, ArchRoom room, Vector3[] holes, Stairs stairs = null)
    {
        archRoom = room;
        this.holder = holder;
        this.holes = holes;
        this.stairs = stairs;
    }
}
