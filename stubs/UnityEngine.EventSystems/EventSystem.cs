// Stand-in for Unity UI (UnityEngine.EventSystems): EventSystem with the standalone input module's mouse part.
// Each frame it reads the engine's Input and delivers the pointer events to the UI object hit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            set
            {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0)
                {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        [SerializeField] int m_DragThreshold = 10;

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        GameObject m_CurrentSelected;
        bool m_SelectionGuard;
        BaseEventData m_DummyData;

        public GameObject currentSelectedGameObject
        {
            get { return m_CurrentSelected; }
        }

        public bool alreadySelecting
        {
            get { return m_SelectionGuard; }
        }

        BaseEventData baseEventDataCache
        {
            get { return m_DummyData ?? (m_DummyData = new BaseEventData(this)); }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, baseEventDataCache);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected)
            {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        /// <summary>
        /// Unlike Unity, which first orders hits from different raycasters by camera depth when
        /// both have an event camera, and compares sorting layers by their layer value, this stub
        /// skips the camera depth step and compares the raw sorting layer IDs.
        /// </summary>
        static int RaycastComparer(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
            }
            if (lhs.sortingLayer != rhs.sortingLayer)
                return rhs.sortingLayer.CompareTo(lhs.sortingLayer);
            if (lhs.sortingOrder != rhs.sortingOrder)
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            if (lhs.depth != rhs.depth)
                return rhs.depth.CompareTo(lhs.depth);
            if (lhs.distance != rhs.distance)
                return lhs.distance.CompareTo(rhs.distance);
            return lhs.index.CompareTo(rhs.index);
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.s_Raycasters.ToArray())
            {
                if (raycaster == null || !raycaster.IsActive()) continue;
                raycaster.Raycast(eventData, raycastResults);
            }
            raycastResults.Sort(RaycastComparer);
        }

        // Whether the mouse pointer is over a UI object that takes raycasts.
        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        /// <summary>
        /// Unity answers from the pointer data its input module kept at the last processed event,
        /// where -2 and -3 are the right and middle buttons. This stub instead raycasts the current
        /// mouse or touch position, caching one result per frame, and treats every negative id as
        /// the mouse.
        /// </summary>
        public bool IsPointerOverGameObject(int pointerId)
        {
            Vector2 position = Input.mousePosition;
            if (pointerId >= 0)
            {
                bool found = false;
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Touch touch = Input.GetTouch(i);
                    if (touch.fingerId == pointerId)
                    {
                        position = touch.position;
                        found = true;
                        break;
                    }
                }
                if (!found) return false;
            }
            return RaycastFirst(position).gameObject != null;
        }

        int m_OverFrame = -1;
        Vector2 m_OverPosition;
        RaycastResult m_OverResult;
        readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        RaycastResult RaycastFirst(Vector2 position)
        {
            if (m_OverFrame == Time.frameCount && m_OverPosition == position) return m_OverResult;
            var data = new PointerEventData(this) { position = position };
            RaycastAll(data, m_RaycastResultCache);
            m_OverResult = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            m_OverFrame = Time.frameCount;
            m_OverPosition = position;
            return m_OverResult;
        }

        static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult r in candidates)
            {
                if (r.gameObject != null) return r;
            }
            return new RaycastResult();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable()
        {
            // Unity clears the current selection when the event system is disabled. Here the
            // selected object is left as it is.
            ReleasePointers();
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        public override string ToString()
        {
            return "<b>Selected:</b>" + currentSelectedGameObject;
        }

        // ---- the input module (mouse) ----

        PointerEventData[] m_Pointers;
        Vector2 m_LastMousePosition;
        bool m_HasLastMousePosition;

        protected virtual void Update()
        {
            if (current != this) return;
            ProcessMouseEvent();
        }

        /// <summary>
        /// Only the mouse is processed. Unlike Unity's standalone input module, no touch events, no
        /// move, submit or cancel navigation and no updateSelected event to the selected object are
        /// sent.
        /// </summary>
        void ProcessMouseEvent()
        {
            if (m_Pointers == null)
            {
                m_Pointers = new PointerEventData[3];
                for (int i = 0; i < 3; i++)
                {
                    m_Pointers[i] = new PointerEventData(this) { pointerId = -1 - i, button = (PointerEventData.InputButton)i };
                }
            }

            Vector2 position = Input.mousePosition;
            Vector2 delta = m_HasLastMousePosition ? position - m_LastMousePosition : Vector2.zero;
            m_LastMousePosition = position;
            m_HasLastMousePosition = true;

            var probe = new PointerEventData(this) { position = position };
            RaycastAll(probe, m_RaycastResultCache);
            RaycastResult raycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            m_OverResult = raycast;
            m_OverFrame = Time.frameCount;
            m_OverPosition = position;

            foreach (PointerEventData data in m_Pointers)
            {
                data.Reset();
                data.position = position;
                data.delta = delta;
                data.scrollDelta = Vector2.zero;
                data.pointerCurrentRaycast = raycast;
            }
            PointerEventData left = m_Pointers[0];
            left.scrollDelta = Input.mouseScrollDelta;

            GameObject currentOverGo = raycast.gameObject;

            for (int i = 0; i < 3; i++)
            {
                ProcessMousePress(m_Pointers[i], currentOverGo, Input.GetMouseButtonDown(i), Input.GetMouseButtonUp(i));
                if (i == 0) HandlePointerExitAndEnter(left, currentOverGo);
                if (Input.GetMouseButton(i)) ProcessDrag(m_Pointers[i]);
            }

            if (left.scrollDelta.sqrMagnitude > 0.0f)
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(currentOverGo);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, left, ExecuteEvents.scrollHandler);
            }
        }

        void DeselectIfSelectionChanged(GameObject currentOverGo, BaseEventData pointerEvent)
        {
            GameObject selectHandlerGO = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
            if (selectHandlerGO != m_CurrentSelected) SetSelectedGameObject(null, pointerEvent);
        }

        void ProcessMousePress(PointerEventData pointerEvent, GameObject currentOverGo, bool pressed, bool released)
        {
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

                DeselectIfSelectionChanged(currentOverGo, pointerEvent);

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);
                if (newPressed == null) newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                float time = Time.unscaledTime;
                if (newPressed == pointerEvent.lastPress)
                {
                    float diffTime = time - pointerEvent.clickTime;
                    if (diffTime < 0.3f) ++pointerEvent.clickCount;
                    else pointerEvent.clickCount = 1;
                }
                else
                {
                    pointerEvent.clickCount = 1;
                }
                pointerEvent.clickTime = time;

                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = currentOverGo;
                // Unlike Unity, no initializePotentialDrag event is sent to the drag handler on
                // press.
                pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            }

            // Unity's module also sends a drop event up the hierarchy of the object under the
            // pointer when a drag ends here. This stub sends none.
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                GameObject pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (pointerEvent.pointerPress != null && pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                }

                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;

                if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);

                pointerEvent.dragging = false;
                pointerEvent.pointerDrag = null;
            }
        }

        void ProcessDrag(PointerEventData pointerEvent)
        {
            // Unity also returns here while the cursor is locked. This stub ignores the cursor
            // lock state.
            if (pointerEvent.pointerDrag == null || !pointerEvent.IsPointerMoving()) return;

            if (!pointerEvent.dragging)
            {
                bool startDrag = !pointerEvent.useDragThreshold ||
                    (pointerEvent.pressPosition - pointerEvent.position).sqrMagnitude >= (float)pixelDragThreshold * pixelDragThreshold;
                if (startDrag)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                    pointerEvent.dragging = true;
                }
            }

            if (pointerEvent.dragging)
            {
                if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                    pointerEvent.eligibleForClick = false;
                    pointerEvent.pointerPress = null;
                    pointerEvent.rawPointerPress = null;
                }
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
            }
        }

        static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (Transform t1 = g1.transform; t1 != null; t1 = t1.parent)
            {
                for (Transform t2 = g2.transform; t2 != null; t2 = t2.parent)
                {
                    if (t1 == t2) return t1.gameObject;
                }
            }
            return null;
        }

        void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (GameObject go in currentPointerData.hovered.ToArray())
                    ExecuteEvents.Execute(go, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }

            if (currentPointerData.pointerEnter == newEnterTarget) return;

            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);

            if (currentPointerData.pointerEnter != null)
            {
                for (Transform t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }

            currentPointerData.pointerEnter = newEnterTarget;
            for (Transform t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }

        void ReleasePointers()
        {
            if (m_Pointers == null) return;
            PointerEventData left = m_Pointers[0];
            HandlePointerExitAndEnter(left, null);
            foreach (PointerEventData data in m_Pointers)
            {
                if (data.pointerPress != null)
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                if (data.pointerDrag != null && data.dragging)
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerDrag = null;
                data.dragging = false;
                data.eligibleForClick = false;
            }
        }
    }
}
