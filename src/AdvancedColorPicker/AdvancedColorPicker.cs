/*
 * Defines two flag enums for color channels, each channel a single bit, so several can be combined
 * with OR.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AdvancedColorPicker
{
    /// <summary>
    /// Specifies color value types, including alpha.
    /// </summary>
    [System.FlagsAttribute]
    public enum ColorValueType 
    { 
        Alpha = 1 << 0, 
        RGB_R = 1 << 1, 
        RGB_G = 1 << 2, 
        RGB_B = 1 << 3,
        HSV_H = 1 << 4, 
        HSV_S = 1 << 5, 
        HSV_V = 1 << 6,
        HSL_H = 1 << 7,
        HSL_S = 1 << 8,
        HSL_L = 1 << 9
    }

    /// <summary>
    /// Specifies color type 
    /// </summary>
    [System.FlagsAttribute]
    public enum ColorType
    {
        /// <summary>
        /// Numbering starts at bit 1 and leaves bit 0 unused, so each member has the same value as
        /// the ColorValueType member of the same name, and casting between the two keeps the
        /// channel.
        /// </summary>
        RGB_R = 1 << 1,
        RGB_G = 1 << 2,
        RGB_B = 1 << 3,
        HSV_H = 1 << 4,
        HSV_S = 1 << 5,
        HSV_V = 1 << 6,
        HSL_H = 1 << 7,
        HSL_S = 1 << 8,
        HSL_L = 1 << 9
    }
}
