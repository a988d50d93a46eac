/*
 * Selectable bundles an entity's touch, highlight, move, select and accordion behaviors, each
 * defaulting to a shared object that does nothing. Every AddSelectable overload in
 * SelectableExtension goes through AddOrGetSelectable, which creates the component once and caches
 * it in entity.cached.selectable; GetSelectable reads that cache. The GetBestTouched helpers
 * choose which selectable a world click hits: the highest touched Object2D, the nearest touched
 * wall for wall collections, or otherwise the first touched item.
 */
using UnityEngine;
using System.Collections.Generic;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	public class Selectable : BaseComponent
	{
		public ITouchable touch;
		public IHighlight highlight;
		public IMovable move;
		public ISelect select;
		/// <summary>
		/// These are shared static instances; name compares move and select against them by
		/// reference.
		/// </summary>
		public readonly static ITouchable defaultTouch = new Untouchable ();
		public readonly static IHighlight defaultHighlight = new Unhighlightable ();
		readonly static IMovable defaultMove = new Unmovable ();
		readonly static ISelect defaultSelect = new UnSelectable ();
		public readonly static IAccordionInfo defaultAccordionInfo = new NoAccordionInfo();
		public Vector3 selectWorldPosition {get; private set;}
		public ScreenBoundable screenBoundable {get; private set;}

		sealed class Untouchable : ITouchable
		{
			/// <summary>
			/// distance is never assigned, so it reads 0.
			/// </summary>
			public float distance { get; private set; }

			public bool IsTouched (Vector3 pos)
			{
				return false;
			}
		}

		sealed class Unhighlightable : IHighlight
		{
			public bool isHighlighted { get; private set; }

			public void Show ()
			{

			}

			public void Hide ()
			{

			}
		}

		sealed class Unmovable : IMovable
		{
			public Vector3 center {
				get {
					return Vector3.zero;
				}
			}

			public Vector3 initialWorldClickPosition { get; set; }

			public bool multi { get; set; }

			public void OnInitialMove (Vector3 offsetFromCenter, W2DStructure sketcher = null)
			{

			}

			public void Move (Vector3 mouseWorldClick, W2DStructure sketcher = null)
			{

			}

			public void OnStop (Vector3 mouseWorldClick, W2DStructure sketcher = null)
			{

			}
		}

		sealed class UnSelectable : ISelect
		{
			public bool isSelected { get; private set; }

			public void Show ()
			{

			}

			public void Hide ()
			{

			}
		}
		
		sealed class NoAccordionInfo : IAccordionInfo
		{
			public string selectAccordionKey
			{
				get { return null; }			
			}
			
			public SelectionGroupType selectAccordionGroup
			{
				get { return SelectionGroupType.NONE; }
			}
			
			public Vector3 AccordionPositionDelegate()
			{
				return Vector3.zero;
			}
			
			public void OnAccordionOpen(SelectElementViewHandler viewHandler)
			{
				
			}
			
			public void OnAccordionClose(SelectElementViewHandler viewHandler)
			{
				
			}
		}

		public SceneElement sceneElement { get; private set; }

		public IAccordionInfo accordionInfo = defaultAccordionInfo;

		public Selectable SetScreenBoundable(ScreenBoundable screenBoundable)
		{
			this.screenBoundable = screenBoundable;
			return this;
		}

		public bool isMultiSelectable { get; private set; }
		public bool allowAutoDeselect { get; private set; }
		private bool _isSelected;

		public bool IsSelected
		{
			get { return _isSelected; }
			set
			{
				_isSelected = value;
			}
		}

		/// <summary>
		/// Falls back in order: the core GameObject's name, then a non-default move, then a
		/// non-default select (the room label for SelectRoomLabel), and finally the component
		/// itself.
		/// </summary>
		public string name {
			get {
				if (entity != null && entity.core != null) {
					if (entity.core.gameObject != null)
						return entity.core.gameObject.name;
				}
				if (move != null && (move != defaultMove)) {
					return "" + move;	
				}
				if (select != null && (select != defaultSelect)) {
					if (select is SelectRoomLabel) {
						return "" + (select as SelectRoomLabel).iRoomLabel;
					}
					return "" + select;	
				}

				return "" + this;
			}
		}

		/// <summary>
		/// Multiselect and auto-deselect both start as allowed.
		/// </summary>
		public Selectable ()
		{
			touch = defaultTouch;
			highlight = defaultHighlight;
			move = defaultMove;
			select = defaultSelect;
			accordionInfo = defaultAccordionInfo;
			AllowMultiselect (true);
			AllowAutoDeselect (true);
		}

		public void SetElement (SceneElement element)
		{
			sceneElement = element;
		}

		public void AllowMultiselect (bool allowMulti)
		{
			isMultiSelectable = allowMulti;
		}

		public void AllowAutoDeselect (bool autoDeselect)
		{
			allowAutoDeselect = autoDeselect;
		}

		public void SetSelectWorldPosition (Vector3 worldPosition)
		{
			selectWorldPosition = worldPosition;
		}
	}


	public static class SelectableExtension
	{
		internal static Selectable SetOpeningSceneElement (this Selectable selectable, SceneElement element)
		{
			selectable.SetElement (element);

			// The RawOpening found on the entity is added to the element as returned.
			var opening = selectable.entity.GetComponent<RawOpening> ();
			element.Add (opening);
			return selectable;
		}

        public static bool HasSelectable(this BaseComponent component) {
            return component != null && component.GetSelectable () != null;
		}

		/// <summary>
		/// Removes the entity's selectable from both the structure's selectables and its
		/// selectedObjects.
		/// </summary>
		public static void RemoveSelectables (this BaseComponent component, W2DStructure structure)
		{
			var selectable = component.GetSelectable ();
			structure.selectables.Remove (selectable);
			structure.selectedObjects.Remove (selectable);
		}

		public static Selectable GetSelectable (this BaseComponent component)
		{
			return component.entity.cached.selectable;
		}

		public static Selectable AddSelectable (this BaseEntity entity, ITouchable touch, IHighlight highlight)
		{
			var selectable = entity.AddOrGetSelectable ();
			// The highlight goes through the overload that substitutes the default for null; touch
			// is not substituted, so a null touch is stored as it is.
			entity.AddSelectable (highlight);
			selectable.touch = touch;
			return selectable;
		}

		public static Selectable AddSelectable (this BaseEntity entity, IHighlight highlight)
		{
			var selectable = entity.AddOrGetSelectable ();
			selectable.highlight = highlight ?? Selectable.defaultHighlight;
			return selectable;
		}

		public static Selectable AddSelectable (this BaseEntity entity, IMovable move)
		{
			var selectable = entity.AddOrGetSelectable ();
			selectable.move = move;
			return selectable;
		}

		public static Selectable AddSelectable (this BaseEntity entity, ISelect select)
		{
			var selectable = entity.AddOrGetSelectable ();
			selectable.select = select;
			return selectable;
		}

		public static Selectable AddSelectable(this BaseEntity entity, IAccordionInfo accordionInfo)
		{
			var selectable = entity.AddOrGetSelectable();
			selectable.accordionInfo = accordionInfo;
			return selectable;
		}

		public static Selectable AddSelectable(this BaseEntity entity, ScreenBoundable boundable)
		{
			var selectable = entity.AddOrGetSelectable().SetScreenBoundable(boundable);
			return selectable;
		}

		private static Selectable AddOrGetSelectable (this BaseEntity entity)
		{
			var selectable = entity.GetOrAddComponent<Selectable> ();
			entity.cached.selectable = selectable;
			return selectable;
		}

		/// <summary>
		/// Shared across calls and cleared at the start of each call.
		/// </summary>
		static HashSet<Object2D> validTouchedObjects = new HashSet<Object2D> ();

		public static Selectable GetBestTouchedObject2D (this ICollection<Object2D> obj2Ds, Vector3 worldClickPos)
		{
			if (obj2Ds.Count == 0)
				return null;
			validTouchedObjects.Clear ();
			foreach (var entity in obj2Ds) {
				if (entity.HasSelectable () && entity.GetSelectable ().touch.IsTouched (worldClickPos)) {
					validTouchedObjects.Add (entity);
				}
			}
			
			// The highest y wins; with equal heights, the first object in set order is kept. For
			// example, objects at y 0 and y 2.5 that are both touched yield the one at 2.5.
			float highestObjectAltitude = float.NegativeInfinity;
			Object2D objecToSelect = null;            
            foreach (var entity in validTouchedObjects) {
                
                float objectAltitude = entity.objectInfo.transform.position.y;
                
				if (objectAltitude > highestObjectAltitude) {
					highestObjectAltitude = objectAltitude;
					objecToSelect = entity;
				}
			}
			if (objecToSelect != null) {
				return objecToSelect.GetSelectable ();
			}

            return null;
		}

		static List<Selectable> tempSelectables = new List<Selectable> ();

		public static Selectable GetBestTouchedObject<T> (this ICollection<T> entities, Vector3 worldClickPoint) where T : BaseComponent
		{
			if (entities.Count == 0)
				return null;

			SelectableExtension.tempSelectables.Clear ();
			var tempSelectables = SelectableExtension.tempSelectables;
			foreach (var entity in entities) {
				if (entity.HasSelectable ()) {
					tempSelectables.Add (entity.GetSelectable ());
				}
			}
			var selectablesCount = tempSelectables.Count;

			if (tempSelectables.Count == 0)
				return null;

			// handle walls differently since they have area under and we only
			// want to search the visible parts
			if (tempSelectables [0].touch is TouchWall) {
				Selectable closest = null;
				var bestDistance = float.MaxValue;
				for (int i = 0; i < selectablesCount; i++) {
					var entity = tempSelectables [i];
					var touched = entity.touch.IsTouched (worldClickPoint);
					// distance is read after IsTouched has run for this click point.
					var betterDistance = entity.touch.distance < bestDistance;
					if (touched && betterDistance) {
						closest = entity;
						bestDistance = entity.touch.distance;
					}
				}
				return closest;
			} else {
				// In the non-wall case, the first touched item in collection order is returned.
				for (int i = 0; i < selectablesCount; i++) {
					var entity = tempSelectables [i];
					if (entity.touch.IsTouched (worldClickPoint)) {
						return entity;
					}
				}
			}
			return null;
		}
	}
}
