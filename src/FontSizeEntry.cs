/*
 * A theme entry adding no fields of its own to ThemeEntry.
 */
using System;

[Serializable]
public class FontSizeEntry : ThemeEntry
{
}
