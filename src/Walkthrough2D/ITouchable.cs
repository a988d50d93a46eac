/*
 * Contract for testing a world-space click against an object, along with a distance value.
 */
using UnityEngine;

namespace Walkthrough2D
{
    public interface ITouchable
    {
        float distance { get; }

        bool IsTouched(Vector3 worldClick);
    }
}
