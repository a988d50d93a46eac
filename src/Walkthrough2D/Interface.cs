using UnityEngine;

namespace Walkthrough2D
{
    public interface StateChecker 
    {
        /// <summary>
        /// Invokes when state changed
        /// </summary>
        /// <returns>Return reaction to state changing</returns>
        bool IsTrue();
    }

    public interface ViewCreator
    {
        GameObject createdView { get; }

        /// <summary>
        /// Create view. 
        /// Call only one time
        /// </summary>
        void Create();
    }

    public interface ViewRefresher
    {
        /// <summary>
        /// Invokes automatically every frame
        /// </summary>
        void Refresh();
    }

    public interface ViewDestroyer
    {
        /// <summary>
        /// Destroy created view
        /// </summary>
        void Destroy();
    }

    /// <summary>
    /// Y offsets that stack 2D elements: walls at 0, windows, openings and room names at 0.05,
    /// doors above them at 0.1.
    /// </summary>
    public static class W2DLayer 
    {
        public const float ROOM_NAMES = 0.05f;
        public const float WALL_Y_OFFSET = 0;
        public const float WINDOW_Y_OFFSET = 0.05f;
        public const float OPENING_Y_OFFSET = 0.05f;
        public const float DOOR_Y_OFFSET = 0.1f;
        public const float ROOM_NAMES_3D = 2.4f;
    }
}
