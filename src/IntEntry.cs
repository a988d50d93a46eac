/*
 * A theme entry holding a single integer value, serialized with the theme.
 */
using System;

[Serializable]
public class IntEntry : ThemeEntry
{
    public int value;
}
