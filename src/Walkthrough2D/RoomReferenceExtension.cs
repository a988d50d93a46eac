/*
 * Finds the RoomReference in a structure that wraps a given ArchRoom. It checks for the same
 * object in list order and returns the first match, or null when none matches.
 */
using UnityEngine;

namespace Walkthrough2D
{
    public static class RoomReferenceExtension
    {
        public static RoomReference GetRoomReferenceOfRoom(this W2DStructure structure, ArchRoom room)
        {
            foreach (var roomRef in structure.rooms)
            {
                if (roomRef.archRoom == room)
                    return roomRef;
            }
            return null;
        }
    }
}
