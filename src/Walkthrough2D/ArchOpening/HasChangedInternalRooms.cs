using System.Collections.Generic;

namespace Walkthrough2D.ArchOpening
{
    /// <summary>
    /// Whether a change of an element concerns interior rooms: the rooms the element was related to when the change
    /// was recorded, or the ones it is related to now. An area mesh of an element that has neither needs no update.
    /// </summary>
    public sealed class HasChangedInternalRooms : StateChecker
    {
        private readonly FindRelatedRooms relatedRooms;
        private readonly List<ArchRoom> recordedRooms;

        public HasChangedInternalRooms(FindRelatedRooms relatedRooms)
        {
            this.relatedRooms = relatedRooms;
            // The rooms are taken once, when the change is recorded. A null finder gives an empty
            // list.
            recordedRooms = relatedRooms != null ? relatedRooms.FindRooms() : new List<ArchRoom>();
        }

        public bool IsTrue()
        {
            // Rooms destroyed since then compare equal to null and no longer count.
            recordedRooms.RemoveAll(room => room == null);
            if (recordedRooms.Count > 0)
                return true;

            // The current rooms are looked up again on every call.
            return relatedRooms != null && relatedRooms.FindRooms().Count > 0;
        }
    }
}
