/*
 * Bit flags of an opening; Default sets no bit.
 */
using System;

[Flags]
public enum OpeningFlags
{
    Default = 0
}
