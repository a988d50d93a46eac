/*
 * Declares two enums, each beginning with NONE, so NONE is the default value of both; this
 * SideType is separate from the global one.
 */
using UnityEngine;

namespace Walkthrough2D.AreaModule
{
    public enum Inclusion
    {
        NONE,

        EXCLUDE,

        INCLUDE,

        EXCLUDE_UNUSABLE
    }

    public enum SideType
    {
        NONE,

        DOMINANT,

        INSIDE,

        MIDDLE,

        OUTSIDE
    }
}
