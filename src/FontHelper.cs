/*
 * Applies fonts to UI Text from names of the form "family+child", compared in lower case. Families
 * are loaded from Resources under FontOptions by family key and cached in a static dictionary. A
 * family or child that cannot be found falls back to the regular child of the family cached under
 * "arial". That family is created from FontFamily.Default unless a loaded "arial" family already
 * holds the key.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class FontHelper
{
    private const string                    OPTION_RES_PATH = "FontOptions";
    private const char                      DATA_SPLITTER = '+';
    private const string                    DEFAULT_FAMILY_CHILD = "regular";
    private const string                    DEFAULT_FAMILY_KEY = "arial";

    private static Dictionary<string, FontFamily>       availableFamilies = new Dictionary<string, FontFamily>();

    #region Helper Methods

    private static bool HasValidFontName(string fontName, out string familyKey, out string childKey)
    {
        familyKey = null;
        childKey = null;

        if (fontName == null || fontName.Length == 0) { return false; }

        fontName = fontName.ToLower();
        // Splitting on '+' must give exactly two pieces. "Arial+Bold" gives family "arial" and
        // child "bold"; "arial" and "a+b+c" are both rejected.
        var fontNamePieces = fontName.Split(DATA_SPLITTER);
        if (fontNamePieces.Length != 2) { return false; }
        familyKey = fontNamePieces[0];
        childKey = fontNamePieces[1];
        return true;
    }

    public static void ApplyFont(string fontName, Text textObject)
    {
        string familyKey, childKey;
        // The result is ignored. An invalid name leaves both keys null, so the family falls back
        // to the default, HasChild(null) returns false, and the default regular child is used.
        HasValidFontName(fontName, out familyKey, out childKey);

        FontFamily family = SafeGetFontFamily(familyKey);
        FontFamily.FontChild child = SafeGetFontChild(childKey, family);

        textObject.font = child.Normal;
    }

    public static void ApplyFontStyle(string fontName, Text textObject, FontStyle style)
    {
        string familyKey, childKey;
        // Unlike ApplyFont, an invalid name leaves the text unchanged.
        if (!HasValidFontName(fontName, out familyKey, out childKey)) { return; }

        FontFamily family = SafeGetFontFamily(familyKey);
        ApplyFontStyle(SafeGetFontChild(childKey, family), textObject, style);
    }

    private static void ApplyFontStyle(FontFamily.FontChild child, Text textObject, FontStyle fontStyle)
    {
        if (child == null)
        {
            Debug.Log("Unable to Apply Style with Null Font Child, Using Arial+Regular");
            child = SafeGetFontFamily("").GetChild(DEFAULT_FAMILY_CHILD);
            return;
        }

        // Starts from the normal font and swaps in a styled font only if the child has that asset.
        // Font converts to bool as a Unity null check. So Bold with no bold asset keeps the normal
        // font, with fontStyle still set to Bold.
        textObject.fontStyle = fontStyle;
        textObject.font = child.Normal;

        if (fontStyle == FontStyle.Bold && child.Bold) textObject.font = child.Bold;
        else if (fontStyle == FontStyle.Italic && child.Italic) textObject.font = child.Italic;
        else if (fontStyle == FontStyle.BoldAndItalic && child.BoldItalic) textObject.font = child.BoldItalic;
    }

    private static FontFamily.FontChild SafeGetFontChild(string key, FontFamily fontFamily)
    {
        return fontFamily == null || !fontFamily.HasChild(key) ? availableDefaultFontFamily.GetChild(DEFAULT_FAMILY_CHILD) : fontFamily.GetChild(key);
    }

    #endregion

    #region Accessors / Retrievers

    private static FontFamily availableDefaultFontFamily
    {
        get
        {
            FontFamily family = null;
            // The default family is created on first use and cached, so later calls get the same
            // instance.
            if (availableFamilies.ContainsKey(DEFAULT_FAMILY_KEY)) family = availableFamilies[DEFAULT_FAMILY_KEY];
            else
            {
                family = FontFamily.Default;
                availableFamilies.Add(DEFAULT_FAMILY_KEY, family);
            }
            return family;
        }
    }

    private static FontFamily GetFontFamily(string fontKey)
    {
        FontFamily family = null;
        if (availableFamilies.ContainsKey(fontKey)) family = availableFamilies[fontKey];
        else
        {
            // Only families that are found get cached, so a missing key calls Resources.Load again
            // on every request.
            family = Resources.Load<FontFamily>(OPTION_RES_PATH + "/" + fontKey);
            if (family != null) availableFamilies.Add(fontKey, family);
        }
        return family;
    }

    private static FontFamily SafeGetFontFamily(string fontKey)
    {
        // A null key skips the dictionary, whose ContainsKey would throw on null.
        if (fontKey == null) return availableDefaultFontFamily;

        FontFamily family = GetFontFamily(fontKey);
        return family != null ? family : availableDefaultFontFamily;
    }

    #endregion

}
