// Stand-in for TextMeshPro (TMPro): FontStyles, TextOverflowModes, TextAlignmentOptions.
using System;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Strikethrough = 0x40
    }

    public enum TextOverflowModes
    {
        Overflow = 0
    }

    // The low byte is the horizontal part (1 left, 2 center, 4 right, 8 justified, 16 flush, 32 geometry center),
    // the next the vertical one (1 top, 2 middle, 4 bottom, 8 baseline, 16 midline, 32 capline).
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Left = 513,
        Center = 514
    }
}
