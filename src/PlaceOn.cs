using System;

// Where an object of the catalogue may be placed (the "place=" bits of Objects.ids).
[Flags]
public enum PlaceOn
{
    Floor = 1 << 0,
    Ceiling = 1 << 1,
    WallsFront = 1 << 2,
    WallsBack = 1 << 3,
    /// <summary>
    /// Wall matches either face of a wall, so test it with a mask rather than with equality.
    /// </summary>
    Wall = WallsFront | WallsBack,
    ObjectSide = 1 << 4,
    WallBottom = 1 << 5,
    Doors = 1 << 6,
    Mouldings = 1 << 7,
    Objects = 1 << 8,
}
