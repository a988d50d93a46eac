using System;

/// <summary>
/// One value of the UI theme (UIThemeModel), looked up by its key in EntryDatabase.entries.
/// </summary>
[Serializable]
public abstract class ThemeEntry
{
}
