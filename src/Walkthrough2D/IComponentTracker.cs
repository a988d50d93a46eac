/*
 * Contract for tracking added and removed items, with two separate reset methods.
 */
namespace Walkthrough2D
{
    public interface IComponentTracker
    {
        bool HasNewItem();

        bool HasRemovedItem();

        void Clean();

        void ClearState();
    }
}
