// Stand-in for TextMeshPro (TMPro): TMP_Text, TextMeshProUGUI and TextMeshPro. They hold their text and font
// fields; sizes, bounds, auto-sizing and overflow are measured by plain arithmetic (UnityEngine.UI.TextMetrics).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeBase = 36;
        [SerializeField] protected float m_fontSizeMin = 18;
        [SerializeField] protected float m_fontSizeMax = 72;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected bool m_isOrthographic;
        [SerializeField] protected float m_outlineWidth;

        Material m_fontMaterial;
        bool m_isTextOverflowing;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set { m_fontAsset = value; }
        }

        public virtual Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial == null && m_fontAsset != null) m_sharedMaterial = m_fontAsset.material;
                return m_sharedMaterial;
            }
            set { m_sharedMaterial = value; }
        }

        // The material instance of this text (made from the shared one on first use, as TMP does).
        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null)
                {
                    Material shared = fontSharedMaterial;
                    m_fontMaterial = shared != null ? new Material(shared) : new Material(Shader.Find("TextMeshPro/Distance Field"));
                }
                return m_fontMaterial;
            }
            set { m_fontMaterial = value; }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                m_fontSize = value;
                if (!m_enableAutoSizing) m_fontSizeBase = value;
            }
        }

        public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
        public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
        public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
        public FontStyles fontStyle { get { return m_fontStyle; } set { m_fontStyle = value; } }
        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
        public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
        public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
        public bool isOrthographic { get { return m_isOrthographic; } set { m_isOrthographic = value; } }

        public float outlineWidth
        {
            get { return m_outlineWidth; }
            set
            {
                // Stored and passed to the material unclamped here; TMP clamps the thickness to
                // 0..1 before setting it.
                m_outlineWidth = value;
                fontMaterial.SetFloat("_OutlineWidth", value);
            }
        }

        string MeasuredText
        {
            get { return TextMetrics.StripRichText(m_text); }
        }

        bool IsBold
        {
            get { return (m_fontStyle & FontStyles.Bold) != 0; }
        }

        Rect Area
        {
            get { return rectTransform != null ? rectTransform.rect : new Rect(0, 0, 0, 0); }
        }

        float WrapWidth
        {
            get { return m_enableWordWrapping ? Area.width : 0f; }
        }

        Vector2 SizeAt(float size, float wrapWidth)
        {
            string t = MeasuredText;
            float width = 0f;
            foreach (string line in TextMetrics.Lines(t, size, IsBold, wrapWidth))
                width = Mathf.Max(width, TextMetrics.LineWidth(line, size, IsBold));
            return new Vector2(width, TextMetrics.PreferredHeight(t, size, IsBold, wrapWidth, 1f));
        }

        public virtual float preferredWidth
        {
            get { return TextMetrics.PreferredWidth(MeasuredText, m_enableAutoSizing ? m_fontSizeMax : m_fontSize, IsBold); }
        }

        public virtual float preferredHeight
        {
            get { return SizeAt(m_enableAutoSizing ? m_fontSizeMax : m_fontSize, WrapWidth).y; }
        }

        public bool isTextOverflowing
        {
            get { return m_isTextOverflowing; }
        }

        // Lays the text out again: with auto-sizing the largest size in [fontSizeMin, fontSizeMax] that fits the
        // rect (in whole steps down to a tenth); notes whether the text still overflows the rect.
        public void ForceMeshUpdate()
        {
            Rect area = Area;
            if (m_enableAutoSizing)
            {
                float size = m_fontSizeMax;
                while (size > m_fontSizeMin && !Fits(SizeAt(size, WrapWidth), area))
                    size = Mathf.Max(m_fontSizeMin, size - Mathf.Max(0.1f, size * 0.05f));
                m_fontSize = size;
            }
            // The overflow flag and the auto-sized font size change only when this is called. TMP
            // also updates them each time it rebuilds the text mesh.
            m_isTextOverflowing = !Fits(SizeAt(m_fontSize, WrapWidth), area);
        }

        static bool Fits(Vector2 size, Rect area)
        {
            return size.x <= area.width + 0.001f && size.y <= area.height + 0.001f;
        }

        // The bounds of the laid-out text in the object's local space, placed in its rect by the alignment.
        public Bounds textBounds
        {
            get
            {
                if (string.IsNullOrEmpty(m_text)) return new Bounds();
                Rect area = Area;
                Vector2 size = SizeAt(m_fontSize, WrapWidth);
                int horizontal = (int)m_textAlignment & 0xFF;
                int vertical = ((int)m_textAlignment >> 8) & 0xFF;
                float x = (horizontal & 4) != 0 ? area.xMax - size.x * 0.5f : (horizontal & 1) != 0 ? area.xMin + size.x * 0.5f : area.center.x;
                float y = (vertical & 1) != 0 ? area.yMax - size.y * 0.5f : (vertical & 4) != 0 ? area.yMin + size.y * 0.5f : area.center.y;
                return new Bounds(new Vector3(x, y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        float ILayoutElement.minWidth { get { return 0; } }
        float ILayoutElement.flexibleWidth { get { return -1; } }
        float ILayoutElement.minHeight { get { return 0; } }
        float ILayoutElement.flexibleHeight { get { return -1; } }
        int ILayoutElement.layoutPriority { get { return 0; } }
        void ILayoutElement.CalculateLayoutInputHorizontal() { }
        void ILayoutElement.CalculateLayoutInputVertical() { }
    }

    /// <summary>
    /// Empty body: nothing is built or drawn for a canvas, unlike TMP's UI text component, which
    /// generates its mesh for the CanvasRenderer.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The 3D text component; a fresh one takes TMP's default area of 20 x 5.
    public class TextMeshPro : TMP_Text
    {
        protected override void Awake()
        {
            base.Awake();
            RectTransform rt = rectTransform;
            if (rt != null && rt.sizeDelta == new Vector2(100, 100)) rt.sizeDelta = new Vector2(20, 5);
        }
    }
}
