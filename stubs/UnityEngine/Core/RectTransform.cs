// Stand-in for the Unity engine (UnityEngine): RectTransform (anchors, pivot, size; rect computed from the parent rect).
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// This stub declares no members, unlike Unity's Horizontal and Vertical.
        /// SetSizeWithCurrentAnchors reads the value as an index: 0 means width and 1 means height.
        /// </summary>
        public enum Axis { }

        internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        internal Vector2 m_AnchoredPosition = Vector2.zero;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        // The area the anchors refer to: the parent's rect; without a RectTransform parent, none (the size is sizeDelta).
        internal Rect ParentRect() => m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        // A root canvas that isn't in world space covers the screen; its rect follows the screen size.
        Canvas ScreenCanvas()
        {
            if (m_Parent != null || m_GameObject == null) return null;
            Canvas c = m_GameObject.GetComponent<Canvas>();
            return c != null && c.enabled && c.renderMode != RenderMode.WorldSpace ? c : null;
        }

        void SyncScreenCanvas()
        {
            Canvas c = ScreenCanvas();
            if (c == null) return;
            float f = c.scaleFactor <= 0f ? 1f : c.scaleFactor;
            m_AnchorMin = Vector2.zero;
            m_AnchorMax = Vector2.zero;
            m_Pivot = new Vector2(0.5f, 0.5f);
            m_SizeDelta = new Vector2(Screen.width / f, Screen.height / f);
            m_AnchoredPosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            m_LocalPosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            m_LocalScale = new Vector3(f, f, f);
            m_LocalRotation = Quaternion.identity;
        }

        Vector2 AnchorReference(Rect pr) => new Vector2(
            pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
            pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));

        internal override Vector3 LocalPositionGet()
        {
            SyncScreenCanvas();
            if (m_Parent is RectTransform)
            {
                Vector2 r = AnchorReference(ParentRect());
                return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z);
            }
            return m_LocalPosition;
        }
        internal override void LocalPositionSet(Vector3 v)
        {
            if (ScreenCanvas() != null) return;
            m_LocalPosition = v;
            if (m_Parent is RectTransform)
            {
                Vector2 r = AnchorReference(ParentRect());
                m_AnchoredPosition = new Vector2(v.x - r.x, v.y - r.y);
            }
            else m_AnchoredPosition = new Vector2(v.x, v.y);
        }

        // Keeps the rect's size when it moves to another parent (world position stays).
        internal void KeepSize(Vector2 size)
        {
            Rect pr = ParentRect();
            m_SizeDelta = new Vector2(size.x - pr.width * (m_AnchorMax.x - m_AnchorMin.x), size.y - pr.height * (m_AnchorMax.y - m_AnchorMin.y));
        }

        public Rect rect
        {
            get
            {
                SyncScreenCanvas();
                Rect pr = ParentRect();
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 anchorMin { get { SyncScreenCanvas(); return m_AnchorMin; } set { m_AnchorMin = value; Changed(); } }
        public Vector2 anchorMax { get { SyncScreenCanvas(); return m_AnchorMax; } set { m_AnchorMax = value; Changed(); } }
        public Vector2 pivot { get { SyncScreenCanvas(); return m_Pivot; } set { m_Pivot = value; Changed(); } }
        public Vector2 sizeDelta { get { SyncScreenCanvas(); return m_SizeDelta; } set { m_SizeDelta = value; Changed(); } }
        public Vector2 anchoredPosition
        {
            get { SyncScreenCanvas(); return m_AnchoredPosition; }
            set
            {
                m_AnchoredPosition = value;
                if (!(m_Parent is RectTransform)) m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z);
                hasChanged = true;
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_SizeDelta -= d;
                m_AnchoredPosition += Mul(d, Vector2.one - m_Pivot);
                Changed();
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_SizeDelta += d;
                m_AnchoredPosition += Mul(d, m_Pivot);
                Changed();
            }
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        void Changed()
        {
            if (!(m_Parent is RectTransform)) m_LocalPosition = new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z);
            hasChanged = true;
            if (m_GameObject != null)
                foreach (Component c in m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Running) Messages.Call(mb, "OnRectTransformDimensionsChange");
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Rect pr = ParentRect();
            float parentSize = i == 0 ? pr.width : pr.height;
            Vector2 sd = m_SizeDelta;
            sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }

        /// <summary>
        /// The body is empty because rect and localPosition are computed again on every read here,
        /// so nothing is cached to refresh.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
