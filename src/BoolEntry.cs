/*
 * Serializable theme entry that carries one bool in value.
 */
using System;

[Serializable]
public class BoolEntry : ThemeEntry
{
    public bool value;
}
