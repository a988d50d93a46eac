// Stand-in for TextMeshPro (TMPro): plain text measurement (no font is rendered), with the
// engine's FontMetrics glyph advances; a line is 1.15 font sizes high.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
    internal static class TextMetrics
    {
        /// <summary>
        /// A fixed multiple of the font size. TMP takes line height from the font asset's face
        /// metrics and its line spacing settings.
        /// </summary>
        internal const float LineHeight = 1.15f;
        /// <summary>
        /// Tags not in this list, such as the &lt;#rrggbb&gt; colour shorthand and &lt;br&gt;, are
        /// left in and measured as text; TMP parses them.
        /// </summary>
        static readonly Regex s_RichTag = new Regex(@"</?(b|i|u|s|color|size|material|quad|font|sup|sub|mark|alpha|cspace|voffset|align|nobr|noparse|lowercase|uppercase|smallcaps|sprite|link|style|line-height|indent|margin|pos|width|mspace)(=[^>]*)?>", RegexOptions.IgnoreCase);

        internal static string StripRichText(string text)
        {
            return string.IsNullOrEmpty(text) ? "" : s_RichTag.Replace(text, "");
        }

        internal static float LineWidth(string line, float fontSize, bool bold)
        {
            return FontMetrics.Width(line, 1, bold ? FontStyle.Bold : FontStyle.Normal) * fontSize;
        }

        // The lines the text breaks into; with a wrap width > 0 long lines break at spaces (or anywhere in a long word).
        internal static List<string> Lines(string text, float fontSize, bool bold, float wrapWidth)
        {
            var lines = new List<string>();
            foreach (string raw in (text ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                if (wrapWidth <= 0f || LineWidth(raw, fontSize, bold) <= wrapWidth)
                {
                    lines.Add(raw);
                    continue;
                }
                string current = "";
                foreach (string word in raw.Split(' '))
                {
                    string candidate = current.Length == 0 ? word : current + " " + word;
                    if (LineWidth(candidate, fontSize, bold) <= wrapWidth)
                    {
                        current = candidate;
                        continue;
                    }
                    if (current.Length > 0) lines.Add(current);
                    current = word;
                    while (current.Length > 1 && LineWidth(current, fontSize, bold) > wrapWidth)
                    {
                        int n = 1;
                        while (n < current.Length && LineWidth(current.Substring(0, n + 1), fontSize, bold) <= wrapWidth) n++;
                        lines.Add(current.Substring(0, n));
                        current = current.Substring(n);
                    }
                }
                lines.Add(current);
            }
            return lines;
        }

        internal static float PreferredWidth(string text, float fontSize, bool bold)
        {
            float width = 0f;
            foreach (string line in Lines(text, fontSize, bold, 0f))
                width = Mathf.Max(width, LineWidth(line, fontSize, bold));
            return width;
        }

        internal static float PreferredHeight(string text, float fontSize, bool bold, float wrapWidth, float lineSpacing)
        {
            if (string.IsNullOrEmpty(text)) return 0f;
            int count = Lines(text, fontSize, bold, wrapWidth).Count;
            return fontSize * LineHeight * (1f + (count - 1) * lineSpacing);
        }
    }
}
