/*
 * Door lookups read the entity's cached doorReference, which DoorReference.Create fills in. They
 * do not search the entity's components. The Selectable overloads go through the selectable's
 * entity.
 */
namespace Walkthrough2D
{
    public static class DoorDataExtension
    {
        public static bool HasDoor(this BaseEntity entity)
        {
            return entity.GetDoor() != null;
        }

        public static bool TryGetDoor(this BaseEntity entity, out DoorReference door)
        {
            return (door = entity.GetDoor()) != null;
        }

        public static DoorReference GetDoor(this BaseEntity entity)
        {
            // This is null for any entity that was not made by DoorReference.Create.
            return entity.cached.doorReference;
        }

        public static bool HasDoor(this Selectable selectable)
        {
            return selectable.entity.HasDoor();
        }

        public static DoorReference GetDoor(this Selectable selectable)
        {
            return selectable.entity.GetDoor();
        }
    }
}
