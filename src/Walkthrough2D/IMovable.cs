/*
 * Contract for moving an object in three calls: OnInitialMove receives the offset from center,
 * Move receives each new position, and OnStop receives the final one. Each call can also take a
 * W2DStructure, which defaults to null.
 */
using UnityEngine;


namespace Walkthrough2D
{
    public interface IMovable
    {
        Vector3 center { get; }

        Vector3 initialWorldClickPosition { get; set; }

        bool multi { get; set; }

        void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher = null);

        void Move(Vector3 position, W2DStructure sketcher = null);

        void OnStop(Vector3 position, W2DStructure sketcher = null);
    }
}
