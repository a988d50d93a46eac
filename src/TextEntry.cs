/*
 * A serializable theme value that holds an integer size and a Unity Font.
 */
using System;
using UnityEngine;

[Serializable]
public class TextEntry : ThemeEntry
{
    public int size;
    public Font font;
}
