// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): ReorderableList, ReorderableListElement, NicerOutline.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI.Extensions
{
    /// <summary>An outline around a UI graphic; its colour follows what the code sets.</summary>
    public class NicerOutline : UIBehaviour
    {
        /// <summary>
        /// Only the colour is kept; nothing is drawn, unlike the UI Extensions effect, which adds
        /// outline geometry to the graphic's mesh.
        /// </summary>
        [SerializeField]
        Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }
    }

    /// <summary>A list whose children (its ContentLayout's, or its own) are reordered by dragging them.</summary>
    public class ReorderableList : MonoBehaviour
    {
        [Serializable]
        public struct ReorderableListEventStruct
        {
            public GameObject DroppedObject;
            public int FromIndex;
            public ReorderableList FromList;
            public GameObject SourceObject;
            public int ToIndex;
            public ReorderableList ToList;
        }

        [Serializable]
        public class ReorderableListHandler : UnityEvent<ReorderableListEventStruct>
        {
        }

        public LayoutGroup ContentLayout;
        public bool IsDraggable = true;

        /// <summary>Raised when an element is picked up (FromIndex set).</summary>
        public ReorderableListHandler OnElementGrabbed = new ReorderableListHandler();

        /// <summary>Raised when an element is let go at its new place (FromIndex, ToIndex).</summary>
        public ReorderableListHandler OnElementDropped = new ReorderableListHandler();

        internal Transform Content
        {
            get { return ContentLayout != null ? ContentLayout.transform : transform; }
        }

        void Update()
        {
            Transform content = Content;
            for (int i = 0; i < content.childCount; i++)
            {
                GameObject child = content.GetChild(i).gameObject;
                if (child.GetComponent<ReorderableListElement>() == null) child.AddComponent<ReorderableListElement>();
            }
        }
    }

    /// <summary>An element of a ReorderableList: a drag moves it among its siblings to where the pointer is let go.</summary>
    public class ReorderableListElement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        ReorderableList list;
        int fromIndex;
        bool dragging;
        Vector2 pointer;

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = false;
            if (!enabled) return;
            list = GetComponentInParent<ReorderableList>();
            if (list == null || !list.IsDraggable || transform.parent != list.Content) return;
            dragging = true;
            fromIndex = transform.GetSiblingIndex();
            pointer = eventData.position;
            list.OnElementGrabbed.Invoke(new ReorderableList.ReorderableListEventStruct
            {
                DroppedObject = gameObject,
                SourceObject = gameObject,
                FromIndex = fromIndex,
                FromList = list,
                ToIndex = fromIndex,
            });
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Only the pointer is recorded and the element stays in place until the drop. In UI
            // Extensions the element follows the pointer while a placeholder holds its slot.
            if (dragging) pointer = eventData.position;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging || list == null) return;
            dragging = false;
            pointer = eventData.position;
            Transform content = list.Content;
            bool horizontal = content.GetComponent<HorizontalLayoutGroup>() != null;
            Camera cam = eventData.pressEventCamera;

            // The new place: before the first other active sibling that lies past the pointer.
            int toIndex = content.childCount - 1;
            int place = 0;
            for (int i = 0; i < content.childCount; i++)
            {
                Transform sibling = content.GetChild(i);
                if (sibling == transform) continue;
                if (!sibling.gameObject.activeInHierarchy)
                {
                    place++;
                    continue;
                }
                Vector2 centre = ScreenCentre(sibling, cam);
                bool past = horizontal ? centre.x > pointer.x : centre.y < pointer.y;
                if (past)
                {
                    toIndex = place;
                    break;
                }
                place++;
            }
            transform.SetSiblingIndex(toIndex);
            // The drop always lands back in the same list. The UI Extensions element can also move
            // an item into another ReorderableList under the pointer.
            list.OnElementDropped.Invoke(new ReorderableList.ReorderableListEventStruct
            {
                DroppedObject = gameObject,
                SourceObject = gameObject,
                FromIndex = fromIndex,
                FromList = list,
                ToIndex = transform.GetSiblingIndex(),
                ToList = list,
            });
        }

        static Vector2 ScreenCentre(Transform t, Camera cam)
        {
            var rt = t as RectTransform;
            Vector3 centre = rt != null ? rt.TransformPoint(rt.rect.center) : t.position;
            Canvas canvas = t.GetComponentInParent<Canvas>();
            bool world = canvas != null && canvas.rootCanvas.renderMode == RenderMode.WorldSpace;
            if (world && cam != null) centre = cam.WorldToScreenPoint(centre);
            return new Vector2(centre.x, centre.y);
        }
    }
}
