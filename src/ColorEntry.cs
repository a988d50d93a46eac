/*
 * Serializable theme entry holding one colour, white until set.
 */
using System;
using UnityEngine;

[Serializable]
public class ColorEntry : ThemeEntry
{
    public Color color = Color.white;
}
