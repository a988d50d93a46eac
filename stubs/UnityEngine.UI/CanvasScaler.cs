// Stand-in for Unity UI (UnityEngine.UI): CanvasScaler, which sets its root canvas's scaleFactor from the
// screen size each frame.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }
        public enum Unit { Centimeters, Millimeters, Inches, Points, Picas }

        [SerializeField] protected ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100;
        [SerializeField] protected float m_ScaleFactor = 1;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [Range(0, 1)] [SerializeField] protected float m_MatchWidthOrHeight;
        [SerializeField] protected Unit m_PhysicalUnit = Unit.Points;
        [SerializeField] protected float m_FallbackScreenDPI = 96;

        Canvas m_Canvas;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }

        protected override void OnDisable()
        {
            // Only scaleFactor is reset in this stub, while Unity's CanvasScaler also sets
            // referencePixelsPerUnit back to 100 on disable.
            if (m_Canvas != null) m_Canvas.scaleFactor = 1;
            base.OnDisable();
        }

        protected virtual void Update()
        {
            Handle();
        }

        protected virtual void Handle()
        {
            if (m_Canvas == null || !m_Canvas.isRootCanvas) return;
            // A world-space canvas is left unchanged in this stub, while Unity's CanvasScaler sets
            // that canvas's dynamicPixelsPerUnit and referencePixelsPerUnit.
            if (m_Canvas.renderMode == RenderMode.WorldSpace) return;

            float factor;
            switch (m_UiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    factor = ScaleWithScreenSize();
                    break;
                case ScaleMode.ConstantPhysicalSize:
                    factor = ConstantPhysicalSize();
                    break;
                default:
                    factor = m_ScaleFactor;
                    break;
            }
            m_Canvas.scaleFactor = factor;
            // In ConstantPhysicalSize mode Unity scales referencePixelsPerUnit by the target DPI
            // over the default sprite DPI, but this stub always copies the plain serialized value.
            m_Canvas.referencePixelsPerUnit = m_ReferencePixelsPerUnit;
        }

        float ScaleWithScreenSize()
        {
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            switch (m_ScreenMatchMode)
            {
                case ScreenMatchMode.Expand:
                    return Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                case ScreenMatchMode.Shrink:
                    return Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                default:
                    const float kLogBase = 2;
                    float logWidth = (float)System.Math.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                    float logHeight = (float)System.Math.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                    float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                    return Mathf.Pow(kLogBase, logWeightedAverage);
            }
        }

        float ConstantPhysicalSize()
        {
            float currentDpi = Screen.dpi;
            float dpi = currentDpi == 0 ? m_FallbackScreenDPI : currentDpi;
            float targetDPI = 1;
            switch (m_PhysicalUnit)
            {
                case Unit.Centimeters: targetDPI = 2.54f; break;
                case Unit.Millimeters: targetDPI = 25.4f; break;
                case Unit.Inches: targetDPI = 1; break;
                case Unit.Points: targetDPI = 72; break;
                case Unit.Picas: targetDPI = 6; break;
            }
            return dpi / targetDPI;
        }
    }
}
