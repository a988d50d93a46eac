/*
 * Passes begin-drag, drag, end-drag and scroll events to the ScrollRect found on this object or
 * its nearest ancestor. Dragging or wheeling over this object therefore moves that scroll view.
 * Start replaces any serialized reference.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollRectEvent : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
	[SerializeField]
	private ScrollRect MainScroll;

	public void Start()
	{
		MainScroll = gameObject.GetComponentInParent<ScrollRect>();
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		MainScroll.OnBeginDrag(eventData);
	}

	public void OnDrag(PointerEventData eventData)
	{
		MainScroll.OnDrag(eventData);
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		MainScroll.OnEndDrag(eventData);
	}

	public void OnScroll(PointerEventData data)
	{
		MainScroll.OnScroll(data);
	}
}
