using System.Globalization;
using UnityEngine;

public static class ColorConverterUtils
{
    /// <summary>
    /// Colour from hex text: RGB, RGBA, RRGGBB or RRGGBBAA, with or without a leading '#'.
    /// Text that is not a colour gives white, with a warning.
    /// </summary>
    public static Color HexToColor(string hex)
    {
        // Null text becomes empty and so ends up as white with a warning.
        string digits = hex == null ? "" : hex.Trim().TrimStart('#');
        // Short forms double each digit, e.g. "F80" becomes "FF8800".
        if (digits.Length == 3 || digits.Length == 4)
        {
            var expanded = new System.Text.StringBuilder(digits.Length * 2);
            foreach (char c in digits)
            {
                expanded.Append(c).Append(c);
            }
            digits = expanded.ToString();
        }

        uint value;
        // HexNumber accepts only hex digits, so signs, spaces or a "0x" prefix inside the text
        // fail here.
        if ((digits.Length != 6 && digits.Length != 8)
            || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
        {
            Debug.LogWarning("ColorConverterUtils.HexToColor: not a hex colour: " + hex);
            return Color.white;
        }

        if (digits.Length == 6)
        {
            // Six digits get an opaque alpha as the low byte, e.g. 0x336699 becomes 0x336699FF.
            value = (value << 8) | 0xFF;
        }

        // The value is RRGGBBAA, read from the high byte down.
        byte r = (byte)(value >> 24);
        byte g = (byte)(value >> 16);
        byte b = (byte)(value >> 8);
        byte a = (byte)value;
        return new Color32(r, g, b, a);
    }
}
