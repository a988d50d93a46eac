/*
 * A theme entry holding a single float value, serialized with the theme.
 */
using System;

[Serializable]
public class FloatEntry : ThemeEntry
{
    public float value;
}
