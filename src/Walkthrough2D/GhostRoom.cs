/*
 * Makes a lightweight entity that stands in for a room while it is being moved. The entity carries
 * a selectable driven by a MoveRoom action on the given room and tied to that room's scene tracker
 * element.
 */
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
    public sealed class GhostRoom : BaseComponent
    {
        public RoomReference room2D { get; private set; }
        public Selectable selectable { get; private set; }
        public static GhostRoom Create(RoomReference room)
        {
            BaseEntity entity = BaseEntity.Create();

            var comp = entity.AddComponent<GhostRoom>();
            comp.room2D = room;

            comp.selectable = entity.AddSelectable(new MoveRoom(room));
            // Tags the selectable with the room's tracked element so selection logic can map it
            // back to the ArchRoom.
            comp.selectable.SetElement(SceneTrackers.GetRoom(room.archRoom));

            return comp;
        }
    }
}
