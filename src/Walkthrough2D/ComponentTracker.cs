using System.Collections.Generic;

namespace Walkthrough2D
{
    /// <summary>
    /// Keeps the items that are alive, and the ones added and removed since the last <see cref="ClearState"/>.
    /// </summary>
    public class ComponentTracker<T> : IComponentTracker
    {
        public HashSet<T> alive { get; private set; }
        public HashSet<T> addedItems { get; private set; }
        public HashSet<T> removeItem { get; private set; }

        public ComponentTracker()
        {
            alive = new HashSet<T>();
            addedItems = new HashSet<T>();
            removeItem = new HashSet<T>();
        }

        public void AddComponent(T item)
        {
            if (item == null)
                return;

            // An item that is already alive is not reported as added again.
            if (!alive.Add(item))
                return;

            // If an item is removed and then added again before ClearState, only the add is
            // reported.
            removeItem.Remove(item);
            addedItems.Add(item);
        }

        public void RemovedComponent(T item)
        {
            if (item == null)
                return;

            // Reported as removed even if it was never alive; if it was added and then removed
            // before ClearState, only the removal shows.
            alive.Remove(item);
            addedItems.Remove(item);
            removeItem.Add(item);
        }

        public bool HasNewItem()
        {
            return addedItems.Count > 0;
        }

        public bool HasRemovedItem()
        {
            return removeItem.Count > 0;
        }

        /// <summary>
        /// Forgets what was added and removed; called once the frame's systems have seen it.
        /// </summary>
        public void ClearState()
        {
            addedItems.Clear();
            removeItem.Clear();
        }

        /// <summary>
        /// Forgets everything, the alive items included.
        /// </summary>
        public void Clean()
        {
            alive.Clear();
            ClearState();
        }
    }
}
