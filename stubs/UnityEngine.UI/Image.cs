// Stand-in for Unity UI (UnityEngine.UI): Image and RawImage.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ICanvasRaycastFilter, ILayoutElement
    {
        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] Sprite m_Sprite;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] float m_FillAmount = 1.0f;
        [SerializeField] bool m_FillClockwise = true;
        [SerializeField] int m_FillOrigin;
        Sprite m_OverrideSprite;
        float m_AlphaHitTestMinimumThreshold;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set { m_Sprite = value; }
        }

        public Sprite overrideSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
            set { m_OverrideSprite = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public bool fillClockwise
        {
            get { return m_FillClockwise; }
            set { m_FillClockwise = value; }
        }

        public int fillOrigin
        {
            get { return m_FillOrigin; }
            set { m_FillOrigin = value; }
        }

        // An image asks for its sprite's size.
        float SpriteSize(int axis)
        {
            Sprite s = overrideSprite;
            if (s == null) return 0;
            // This stub uses the sprite's rect size as it is, while Unity divides it by the
            // image's pixelsPerUnit and uses the sprite's minimum size for sliced and tiled
            // images.
            return axis == 0 ? s.rect.width : s.rect.height;
        }

        float ILayoutElement.minWidth { get { return 0; } }
        float ILayoutElement.preferredWidth { get { return SpriteSize(0); } }
        float ILayoutElement.flexibleWidth { get { return -1; } }
        float ILayoutElement.minHeight { get { return 0; } }
        float ILayoutElement.preferredHeight { get { return SpriteSize(1); } }
        float ILayoutElement.flexibleHeight { get { return -1; } }
        int ILayoutElement.layoutPriority { get { return 0; } }
        void ILayoutElement.CalculateLayoutInputHorizontal() { }
        void ILayoutElement.CalculateLayoutInputVertical() { }

        // No pixels are kept, so every point of the rectangle counts as opaque.
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // With no public threshold setter in this stub the value stays 0, so this returns
            // true.
            return m_AlphaHitTestMinimumThreshold <= 1f;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture
        {
            get { return m_Texture; }
            set { m_Texture = value; }
        }
    }
}
