/*
 * Wraps a RoomLabel as an entity component that can be selected, highlighted, dragged and placed
 * back where the user left it. Create links the label to its 2D room view, registers it with the
 * structure, and then wires up selection. Touch testing uses a BoxCollider on the label's
 * transform for 3D labels and per-text hit tests for 2D labels. The placement of the label is
 * stored on and read from its ArchRoom.
 */
using TMPro;
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Preview;

namespace Walkthrough2D
{
    public class PlaceableRoomLabel : BaseComponent
    {
        public Transform parent => roomLabel.GetTransform();
        private BoxCollider collider;
        private W2DStructure structure;
        public ArchRoom room3D => roomLabel.room;
        
        public RoomLabel roomLabel { get; private set; }
        public Transform room2DTransform { get; private set; }
        internal Preview3DTouch touchCollider { get; private set; }

        public Transform virtualStorey { get; private set; }

        public static PlaceableRoomLabel Create(W2DStructure structure, RoomLabel label2D, 
            Transform virtualStorey)
        {
            var component = BaseEntity.Create().AddComponent<PlaceableRoomLabel>();
            component.roomLabel = label2D;
            // If several rooms match, the last one wins; if none matches, room2DTransform stays
            // null.
            foreach (var  room in structure.rooms)
            {
                if (room.archRoom == component.room3D)
                {
                    component.room2DTransform = room.view2D.GetTransform();
                }
            }
            structure.placeableRoomLabels.AddComponent(component);
            // structure must be assigned before AddSelection, which adds to structure.selectables.
            component.structure = structure;
            component.virtualStorey = virtualStorey;
            component.AddSelection();
            return component;
        }
        
        public void RemoveTouchableCollider()
        {
            if (collider != null)
            {
                // The field is cleared so that a later GenerateTouchableCollider call adds a new
                // collider instead of reusing the destroyed one.
                Destroy(collider);
                collider = null;
            }
        }

        public void AddSelection()
        {
            Selectable selectable = null;
            var touchable = GenerateTouchableCollider();
            var highlight = new HighlightRoomLabel(roomLabel);
            selectable = entity.AddSelectable(touchable, highlight);
            // Only the selectable returned by this second call, the one carrying MoveLabel, is
            // added to structure.selectables.
            selectable = entity.AddSelectable(new MoveLabel(this));
            structure.selectables.Add(selectable);
        }

        private ITouchable GenerateTouchableCollider()
        {
            // An existing collider is reused. The BoxCollider is added to the label's transform
            // even when the label uses the 2D touch path.
            collider = collider ?? parent.gameObject.AddComponent<BoxCollider>();
            ITouchable toucheable = null;
            if (roomLabel.is3D)
            {
                toucheable = touchCollider = new Preview3DTouch(collider);
            }
            else
            {
                toucheable = new TouchRoomLabels(roomLabel);
            }

            return toucheable;
        }
        
        public void ApplyRecordedPlacement()
        {
            if (room3D.hasUserPositionedLabel)
            {
                var position = room3D.GetLabelPosition(this);
                // The stored position supplies only x and z; the label keeps its current height.
                position.y = parent.position.y;
                parent.position = position;
            }
            // The angle is applied around z whether or not a user position was recorded.
            parent.localEulerAngles = new Vector3(0, 0, room3D.roomLabelAngle);
        }
        
        public void RecordPlacement()
        {
            room3D.RecordLabelPlacement(this);
        }
    }
}
