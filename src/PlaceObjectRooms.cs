using System.Collections.Generic;
using UnityEngine;

// The rooms a placed object touches: the room it stands in, the rooms whose floor its outline reaches,
// and, when it is sunk into a wall, the rooms on both sides of that wall.
public class PlaceObjectRooms : FindRelatedRooms
{
    readonly ObjectInfo obj;

    public PlaceObjectRooms(ObjectInfo obj)
    {
        this.obj = obj;
    }

    public override List<ArchRoom> FindRooms()
    {
        var rooms = new List<ArchRoom>();
        if (obj == null)
            return rooms;

        // Add skips null, non-interior and duplicate rooms, so the list holds each interior room
        // once.
        Add(rooms, obj.GetRoom());

        bool sunk = obj.IsSunk();
        // Passing the previous side returns the next one; null starts the walk and ends it.
        for (WallSide side = null; (side = obj.ForEachSnappedWallSide(side)) != null;)
        {
            Add(rooms, side.room);
            // A sunk object also reaches through the wall, into the room on the wall's other side.
            if (sunk)
            {
                WallVec wallVec = side.GetWallVec();
                if (wallVec != null && wallVec.otherWay != null)
                    Add(rooms, wallVec.otherWay.room);
            }
        }

        Storey storey = obj.storey;
        Vector2[] outline = obj.GetOutline();
        if (storey != null && outline != null)
        {
            for (ArchRoom room = null; (room = storey.ForEachInteriorRoom(room)) != null;)
            {
                // Rooms already in the list, or with fewer than two sides, are not tested.
                if (rooms.Contains(room) || room.NumSides() < 2)
                    continue;
                for (int i = 0; i < outline.Length; i++)
                {
                    // One outline corner inside the room, tested at height 0, is enough to add the
                    // room.
                    if (room.IsPointInRoom(Utils.To3D(outline[i], 0f)))
                    {
                        rooms.Add(room);
                        break;
                    }
                }
            }
        }
        return rooms;
    }

    static void Add(List<ArchRoom> rooms, ArchRoom room)
    {
        if (room != null && room.isInterior && !rooms.Contains(room))
            rooms.Add(room);
    }
}
