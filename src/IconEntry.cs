/*
 * A theme entry holding a sprite, serialized with the theme.
 */
using System;
using UnityEngine;

[Serializable]
public class IconEntry : ThemeEntry
{
    public Sprite sprite;
}
