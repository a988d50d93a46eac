// Stand-in for the Unity engine (UnityEngine): Font, text layout enums, TextGenerator (plain metrics: no glyphs are drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }
    public enum HorizontalWrapMode { Wrap = 0, Overflow = 1 }
    public enum VerticalWrapMode { Truncate = 0, Overflow = 1 }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int bearing { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    // Plain glyph metrics shared by Font and TextGenerator: advance widths as fractions of the font size.
    public static class FontMetrics
    {
        public static float Advance(char c, int fontSize, FontStyle style)
        {
            float f;
            if (c == ' ') f = 0.28f;
            else if ("iljI.,:;|!'`".IndexOf(c) >= 0) f = 0.26f;
            else if ("frt()[]{}\"-".IndexOf(c) >= 0) f = 0.36f;
            else if ("mwMW@%".IndexOf(c) >= 0) f = 0.85f;
            else if (char.IsUpper(c) || char.IsDigit(c)) f = char.IsDigit(c) ? 0.56f : 0.66f;
            else if (c == '\t') f = 1.12f;
            else if (char.IsControl(c)) f = 0f;
            else f = 0.54f;
            if (style == FontStyle.Bold || style == FontStyle.BoldAndItalic) f *= 1.06f;
            return f * fontSize;
        }
        public static float Width(string text, int fontSize, FontStyle style)
        {
            float w = 0f;
            foreach (char c in text ?? "") w += Advance(c, fontSize, style);
            return w;
        }
        public static float LineHeight(int fontSize, float lineSpacing = 1f) => fontSize * 1.15f * lineSpacing;
    }

    public sealed class Font : Object
    {
        public Font() { }
        public int fontSize { get; set; } = 16;

        public bool HasCharacter(char c) => !char.IsControl(c) || c == '\t';
        /// <summary>
        /// The body is empty, so no glyphs are added to any font texture, unlike Unity, which
        /// rasterises the requested characters at that size and style.
        /// </summary>
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        /// <summary>
        /// Metrics come from the fixed FontMetrics fractions for any character, with no
        /// RequestCharactersInTexture needed first. Unity returns false for a glyph not yet in the
        /// font texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            int s = size <= 0 ? fontSize : size;
            int adv = Mathf.RoundToInt(FontMetrics.Advance(ch, s, style));
            info = new CharacterInfo
            {
                index = ch, size = s, style = style, advance = adv, glyphWidth = adv, glyphHeight = s,
                minX = 0, maxX = adv, minY = 0, maxY = s, bearing = 0
            };
            return HasCharacter(ch);
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public FontStyle fontStyle;
        public TextAnchor textAnchor;
        public bool alignByGeometry;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize;
        public int resizeTextMaxSize;
        public bool updateBounds;
        public VerticalWrapMode verticalOverflow;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
        public Vector2 pivot;
        public bool generateOutOfBounds;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    // Lays text out in lines (wrapping at spaces when the settings ask for it) with the plain metrics above.
    public sealed class TextGenerator
    {
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        readonly List<UICharInfo> m_Chars = new List<UICharInfo>();
        Rect m_Extents;

        public TextGenerator() { }
        public int fontSizeUsedForBestFit { get; private set; }

        static string Strip(string text, bool rich) =>
            rich ? System.Text.RegularExpressions.Regex.Replace(text ?? "", "<[^>]+>", "") : text ?? "";

        static float Scale(TextGenerationSettings s) => s.scaleFactor <= 0f ? 1f : s.scaleFactor;
        static int Size(TextGenerationSettings s) => s.fontSize <= 0 ? (s.font != null ? s.font.fontSize : 14) : s.fontSize;

        // Sizes come out in pixels: the settings' scaleFactor times local units, as in Unity.
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float max = 0f;
            foreach (string line in Strip(str, settings.richText).Split('\n'))
                max = Math.Max(max, FontMetrics.Width(line, Size(settings), settings.fontStyle));
            return max * Scale(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return m_Lines.Count * FontMetrics.LineHeight(Size(settings), settings.lineSpacing == 0 ? 1f : settings.lineSpacing) * Scale(settings);
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            m_Lines.Clear();
            m_Chars.Clear();
            int size = Size(settings);
            float scale = Scale(settings);
            // resizeTextForBestFit, resizeTextMinSize and resizeTextMaxSize are not read, so the
            // requested size is always reported. Unity picks the largest size in that range that
            // fits the extents.
            fontSizeUsedForBestFit = size;
            float lineH = FontMetrics.LineHeight(size, settings.lineSpacing == 0 ? 1f : settings.lineSpacing) * scale;
            bool wrap = settings.horizontalOverflow == HorizontalWrapMode.Wrap && settings.generationExtents.x > 0f;
            float maxWidth = settings.generationExtents.x * scale;
            string text = Strip(str, settings.richText);
            // Lines always start at x 0 and run down from y 0, and verticalOverflow is not read.
            // textAnchor, pivot and the vertical extent therefore change nothing, while Unity
            // aligns the lines inside the extents and, under Truncate, drops those past their
            // height.
            float x = 0f, y = 0f, widest = 0f;
            void NewLine(int start)
            {
                widest = Math.Max(widest, x);
                if (m_Lines.Count > 0) y -= lineH;
                x = 0f;
                m_Lines.Add(new UILineInfo { startCharIdx = start, height = (int)lineH, topY = y });
            }
            NewLine(0);
            int i = 0;
            while (i < text.Length)
            {
                if (text[i] == '\n')
                {
                    m_Chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = 0f });
                    NewLine(++i);
                    continue;
                }
                // One word and the spaces after it; words move whole to the next line when they don't fit.
                int end = i;
                while (end < text.Length && text[end] != ' ' && text[end] != '\n') end++;
                float wordWidth = 0f;
                for (int k = i; k < end; k++) wordWidth += FontMetrics.Advance(text[k], size, settings.fontStyle) * scale;
                if (wrap && x > 0f && x + wordWidth > maxWidth) NewLine(i);
                while (end < text.Length && text[end] == ' ') end++;
                for (; i < end; i++)
                {
                    float adv = FontMetrics.Advance(text[i], size, settings.fontStyle) * scale;
                    if (wrap && x > 0f && x + adv > maxWidth && text[i] != ' ') NewLine(i);
                    m_Chars.Add(new UICharInfo { cursorPos = new Vector2(x, y), charWidth = adv });
                    x += adv;
                }
            }
            widest = Math.Max(widest, x);
            m_Extents = new Rect(0f, y - lineH, widest, -y + lineH);
            return true;
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public override string ToString() => "RectOffset (l:" + left + " r:" + right + " t:" + top + " b:" + bottom + ")";
    }
}
