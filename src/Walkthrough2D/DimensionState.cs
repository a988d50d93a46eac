/*
 * Four dimension states; NONE is an alias for NORMAL, both 0, so the default is NORMAL.
 */
using UnityEngine;

namespace Walkthrough2D
{
    public enum DimensionState
    {
        NORMAL = 0,
        LOCKED = 1,
        FAILED_LOCK = 2,
        SELECTED = 3,
        NONE = NORMAL
    }
    
}
