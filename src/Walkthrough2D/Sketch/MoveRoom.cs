/*
 * Moves the rooms held in the static list, handing each step to MovingRoom. The first move starts
 * a room move only when the list has rooms, with the Control key choosing the mode passed to
 * MovingRoom, and then refreshes the dimensions. Stopping makes a final move, ends the room move
 * and marks the line widgets dirty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveRoom : IMovable
    {
        /// <summary>
        /// This list must be filled before OnInitialMove, which reads its count and hands it to
        /// MovingRoom.
        /// </summary>
        public static List<ArchRoom> rooms;
        
        public bool multi { get; set; }
        public Vector3 center => Vector3.zero;
        public Vector3 initialWorldClickPosition { get; set; }
        
        private MoveRoom() {}

        public MoveRoom(RoomReference roomReference) 
        {}

        public void Move(Vector3 pos, W2DStructure structure)
        {
            MovingRoom.MoveRooms(pos);
        }
        public void OnInitialMove(Vector3 pos, W2DStructure structure)
        {
            SketchStructure sketcher = structure as SketchStructure;

            if (rooms.Count > 0)
            {
                sketcher.isDimensionsDirty = true;
                // Either Control key held at the start is passed on. It is read once per drag, not
                // on each move.
                var ctrl = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
                MovingRoom.StartMovingRooms(rooms, pos, ctrl);
            }
            
            RoomDimensions.Refresh(sketcher.roomDimensions);
            sketcher.isLineWidgetDirty = true;
        }

        public void OnStop(Vector3 position, W2DStructure structure)
        {
            Move(position, structure);
            MovingRoom.EndMovingRooms();
            (structure as SketchStructure).isLineWidgetDirty = true;
        }
    }
}
