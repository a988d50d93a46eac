/*
 * Extension helpers that find the EmptyOpeningReference attached to an entity or to a selectable's
 * entity. Every lookup reads entity.cached.openingReference, which is set by
 * EmptyOpeningReference.Create. Any entity not made that way reports no opening and returns null.
 */
using UnityEngine;
using Walkthrough2D;

namespace Walkthrough2D
{
    public static class OpeningDataExtension
    {
        public static bool HasEmptyOpening(this BaseEntity entity)
        {
            return entity.GetEmptyOpening() != null;
        }

        public static bool TryGetEmptyOpening(this BaseEntity entity, out Walkthrough2D.EmptyOpeningReference emptyOpening)
        {
            // The assignment inside the comparison both fills the out parameter and gives the
            // result, so emptyOpening is null whenever false is returned.
            return (emptyOpening = entity.GetEmptyOpening()) != null;
        }

        public static Walkthrough2D.EmptyOpeningReference GetEmptyOpening(this BaseEntity entity)
        {
            return entity.cached.openingReference;
        }

        public static bool HasEmptyOpening(this Selectable selectable)
        {
            return HasEmptyOpening(selectable.entity);
        }


        public static Walkthrough2D.EmptyOpeningReference GetEmptyOpening(this Selectable selectable)
        {
            return GetEmptyOpening(selectable.entity);
        }
    }
}
