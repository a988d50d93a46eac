/*
 * Extension helpers for strings and floats. File names are URL-escaped, then a set of readable
 * characters is restored. Float values are formatted through ScalarConversion with spaces
 * stripped. A few casing and containment checks round it out. The two dictionaries are only read,
 * by EscapeFileName, in a fixed order of passes.
 */
using System.Collections.Generic;
using UnityEngine;

public static class StringExtensions
{
    private static Dictionary<string, string> _unescapedDict = new Dictionary<string, string> {
                                                { "%20", " " },
                                                { "+", " " },
                                                { "%2c", "," },
                                                { "%27", "'" },
                                                { "%21", "!" },
                                                { "%40", "@" },
                                                { "%23", "#" },
                                                { "%24", "$" },
                                                { "%26", "&" },
                                                { "%28", "{" },
                                                { "%29", "}" },
                                                { "%5b", "[" },
                                                { "%5d", "]" },
                                                { "%3b", ";" }
                                            };
    /// <summary>
    /// Maps each escaped form to its plain character; EscapeFileName uses it in reverse, replacing
    /// each plain character with its escaped key.
    /// </summary>
    private static Dictionary<string, string> _unhandledEscapeDict = new Dictionary<string, string> {
                                                { "%2a", "*" },
                                                { "%7e", "~" },
                                            };
    public static string EscapeFileName(this string fileName)
    {
        // first apply unity's url encoding
        string escaped = WWW.EscapeURL(fileName);

        // cornercase handling: Unity's escape URL doesn't escape * or  ~ characters
        foreach (KeyValuePair<string, string> entry in _unhandledEscapeDict) {
            // Runs before the restoring pass below; neither plain character here appears as a key
            // there, so the two passes don't undo each other.
            escaped = escaped.Replace(entry.Value, entry.Key);
        }
        // turn some escaped characters back into plain ones
        foreach (KeyValuePair<string, string> entry in _unescapedDict) {
            // Each escaped key becomes its plain value, so a "%20" or "+" in the escaped text ends
            // up as a space.
            escaped = escaped.Replace(entry.Key, entry.Value);
        }

        return escaped;
    }
    public static string UnescapeFilename(this string fileName)
    {
        string unescaped = WWW.UnEscapeURL(fileName);
        return unescaped;
    }

    public static string ConcatValueAndUnit(this float value, string unit)
    {
        // Every space is removed from the joined text, including spaces inside the unit or the
        // formatted number.
        return (ScalarConversion.ShowAsDecimal(value) + unit).Replace(" ", "");
    }

    public static string ConcatValue(this float value)
    {
        return ScalarConversion.ShowAsDecimal(value);
    }

    public static bool HasValidUnit(string unit)
    {
        // A unit made only of whitespace still counts as valid; only null and empty fail.
        return unit != null && unit.Length > 0;
    }
    
    public static string FirstLetterToUpper(this string str)
    {
        if (str == null)
            return null;
        // Strings of length 0 or 1 fall through to ToUpper, so an empty string comes back empty
        // and a single letter is uppercased.
        if (str.Length > 1) {
            return char.ToUpper(str[0]) + str.Substring(1);
        }
        return str.ToUpper();
    }

    public static bool IsLowerContains(this string str, string containedString)
    {
        // Only str is lowered, so containedString must already be lowercase to match; a null str
        // throws.
        return str.ToLower().Contains(containedString);
    }

    public static string UppercaseWords(this string str)
    {
        char[] array = str.ToCharArray();
        // Handle the first letter in the string.
        if (array.Length >= 1) {
            if (char.IsLower(array[0])) {
                array[0] = char.ToUpper(array[0]);
            }
        }
        // Scan through the letters, checking for spaces.
        // ... Uppercase the lowercase letters following spaces.
        for (int i = 1; i < array.Length; i++) {
            // Only the space character marks a word start, so a letter after a tab or hyphen stays
            // as it is; for example "new york-city" becomes "New York-city".
            if (array[i - 1] == ' ') { 
                if (char.IsLower(array[i])) {
                    array[i] = char.ToUpper(array[i]);
                }
            }
        }
        return new string(array);
    }
}
