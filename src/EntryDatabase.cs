using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The theme asset (Resources/UI_Data/DefaultTheme): the theme model as serialized, and its entries by key
/// once UITheme has loaded them (UIThemeModel.LoadAll).
/// </summary>
public class EntryDatabase : ScriptableObject
{
    public UIThemeModel model;

    /// <summary>
    /// This field is not saved with the asset, and it stays null until the entries are loaded.
    /// </summary>
    [NonSerialized]
    public Dictionary<string, ThemeEntry> entries;
}
