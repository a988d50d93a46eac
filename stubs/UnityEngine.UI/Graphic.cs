// Stand-in for Unity UI (UnityEngine.UI): Graphic and MaskableGraphic. Nothing is drawn; the fields are held
// and the raycast test is real.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        // The tint the CanvasRenderer would draw with (set by CrossFadeColor / CrossFadeAlpha).
        internal Color m_RendererColor = Color.white;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        static Material s_DefaultUI;

        public static Material defaultGraphicMaterial
        {
            get { return s_DefaultUI != null ? s_DefaultUI : (s_DefaultUI = Canvas.GetDefaultCanvasMaterial()); }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set { m_Material = value; }
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        /// <summary>
        /// The color is set at once in this stub and duration and ignoreTimeScale are ignored,
        /// while Unity tweens the CanvasRenderer color over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha) return;
            Color c = m_RendererColor;
            if (useRGB)
            {
                c.r = targetColor.r;
                c.g = targetColor.g;
                c.b = targetColor.b;
            }
            if (useAlpha) c.a = targetColor.a;
            m_RendererColor = c;
        }

        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            CrossFadeColor(new Color(1f, 1f, 1f, alpha), duration, ignoreTimeScale, true, false);
        }

        // Whether a raycast at the screen point reaches this graphic: the parents' CanvasGroups must block
        // raycasts and the parents' masks must contain the point.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            bool ignoreParentGroups = false;
            bool continueTraversal = true;
            for (Transform t = transform; t != null && continueTraversal; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    Canvas canvasComponent = c as Canvas;
                    if (canvasComponent != null && canvasComponent.overrideSorting) continueTraversal = false;

                    if (c is CanvasGroup group)
                    {
                        if (ignoreParentGroups || !group.enabled) continue;
                        if (group.ignoreParentGroups) ignoreParentGroups = true;
                        if (!group.blocksRaycasts) return false;
                        continue;
                    }

                    if (c is ICanvasRaycastFilter filter)
                    {
                        Behaviour b = c as Behaviour;
                        if (b != null && !b.isActiveAndEnabled) continue;
                        if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                    }
                }
            }
            return true;
        }
    }

    /// <summary>
    /// This class is empty in this stub, while Unity's MaskableGraphic adds masking and clipping,
    /// such as maskable and onCullStateChanged.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    // A component that decides whether a raycast at a screen point reaches its object and children.
    internal interface ICanvasRaycastFilter
    {
        /// <summary>
        /// This interface is internal and in UnityEngine.UI in this stub, while Unity's
        /// ICanvasRaycastFilter is public in the UnityEngine namespace, so code outside the UI
        /// library can implement it.
        /// </summary>
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }
}
