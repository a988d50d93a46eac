using System.Collections.Generic;

// Finds the rooms that an element of the building touches.
public abstract class FindRelatedRooms
{
    /// <summary>
    /// This takes no arguments, so each subclass must hold the element it searches from.
    /// </summary>
    public abstract List<ArchRoom> FindRooms();
}
