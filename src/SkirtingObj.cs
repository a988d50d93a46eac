/*
 * SkirtingObj marks a scene object as belonging to a Skirting; Skirting.GetGameObject fills its
 * field when it creates the object. SliderEventTrigger forwards Unity's begin-drag, drag and
 * end-drag callbacks to static events, passing its own GameObject as sender.
 */
using UnityEngine;

public class SkirtingObj:BaseObject{
	public Skirting		skirting;
	
}

public class SliderEventTrigger:MonoBehaviour, UnityEngine.EventSystems.IBeginDragHandler, 
		UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IEndDragHandler{
	public delegate void OnSliderDragStartDelegate(UnityEngine.EventSystems.PointerEventData data, GameObject sliderObject);
	public delegate void OnSliderDraggingDelegate(UnityEngine.EventSystems.PointerEventData data, GameObject sliderObject);
	public delegate void OnSliderEndDragDelegate(UnityEngine.EventSystems.PointerEventData data, GameObject sliderObject);
	/// <summary>
	/// Static, so every slider shares the same listeners and handlers tell sliders apart by the
	/// sender object.
	/// </summary>
	public static event OnSliderDragStartDelegate _onSliderDragStart;
	public static event OnSliderDraggingDelegate _onSliderDragging;
	public static event OnSliderEndDragDelegate _onSliderEndDrag;

	public GameObject	sliderObj;

	/// <summary>
	/// Clears the listeners for all sliders, not only this one.
	/// </summary>
	public void RemoveSliderListener(){
		_onSliderDragStart = null;
		_onSliderDragging = null;
		_onSliderEndDrag = null;
	}

	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData data){
		if (_onSliderDragStart != null)
			_onSliderDragStart(data, gameObject);
	}

	public void OnDrag (UnityEngine.EventSystems.PointerEventData data){
		if (_onSliderDragging != null)
			_onSliderDragging(data, gameObject);
	}

	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData data){
		if (_onSliderEndDrag != null)
			_onSliderEndDrag(data, gameObject);
	}
}
