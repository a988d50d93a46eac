/*
 * Turns the click results from GetInputSelectableReferences into the structure's selected set,
 * supporting single selection and a multi-select mode entered by a long hold. Each frame, Update
 * resets per-click flags, reads the release selectable, applies the click, then tests for a long
 * hold. The two private flags carry state across frames for the length of a click cycle. Every add
 * or remove marks selection and dimensions dirty and updates selectedTracker. For a preview
 * structure, this runs only in 2D view mode.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using Walkthrough2D.Preview;

namespace Walkthrough2D.Sketch
{
	public class GetSelectedObjects : IUpdateWalkthrough2D
	{
		/// <summary>
		/// Values stored in currentSelection. In MULTI_SELECTION, clicking another object keeps the
		/// existing selection.
		/// </summary>
		public const int DEFAULT_SELECTION = 1;
		public const int MULTI_SELECTION = 2;
		private const float LONG_HOLD_TIME = 0.5f;
		private const float MIN_XZ_EXTENT = 0.25f;
		private const float DISTANCE_THRESHOLD = 1f;
		private const string DEBUG_BOUND_MESSAGE = "IsInsideBoundingBox: {0} BoundingBox: {1}\n";

		/// <summary>
		/// True once a long hold has added the pressed object this cycle, which stops the following
		/// release from toggling that object off; reset at the next click start.
		/// </summary>
		private bool _hasMultiSelectAction;
		/// <summary>
		/// Once set, long-hold checks are skipped until a click end. It is set by a drag, an
		/// unsuitable pressed object or a cancelled selection.
		/// </summary>
		private bool _longHoldMultiSelectFailed;
		private InputState _input;
		private W2DStructure _structure;
		private Selectable _selected;

		public void Update(W2DStructure structure)
		{
			_structure = structure;
			_input = structure.input;

			var previewStructure = _structure as PreviewStructure;

			if (previewStructure != null && !previewStructure.isOn2DViewMode)
				return;

			ResetMultiSelectAction();

			UpdateSelected();

			// A cancel from CancelMultiSelection blocks the current hold from re-adding anything
			// and skips this frame's click handling; the flag is consumed here.
			if (structure.cancelSelection)
			{
				_longHoldMultiSelectFailed = true;
				structure.cancelSelection = false;
				return;
			}

			OnMainSelectAction();
			OnLongHoldMultiSelect();
			ResetLongHoldSelectFailedValues(); // ResetLongHoldSelectFailedValue has to be called after OnLongHoldMultiSelect call

			_structure = null;
			_input = null;
			_selected = null;
		}

		/// <summary>
		/// Empties the selection and sets cancelSelection, which the next Update uses to block
		/// long-hold multi-select until the click ends.
		/// </summary>
		public static void CancelMultiSelection(W2DStructure structure)
		{
			structure.selectedObjects.Clear();
			structure.isSelectedObjectDirty = true;
			structure.cancelSelection = true;
		}

		private void ResetLongHoldSelectFailedValues()
		{
			if (_input.clickEnd)
			{
				_longHoldMultiSelectFailed = false;
			}
		}

		private void ResetMultiSelectAction()
		{
			if (_input.clickStart)
			{
				_hasMultiSelectAction = false;
			}

			// Multi-select mode ends when a click finishes with nothing selected.
			if(_structure.currentSelection != MULTI_SELECTION) return;

			if (_input.clickEnd && _structure.selectedObjects.Count == 0)
			{
				_structure.currentSelection = DEFAULT_SELECTION;
			}
		}

		private void UpdateSelected()
		{
			if (!_input.hasLegitimateClick)
			{
				return;
			}

			_selected = _structure.inputClickUpSelectable;
		}

		/// <summary>
		/// Outside multi-select, clicking an unselected object clears the selection and selects it
		/// alone. Clicking a selected object that allows auto-deselect removes it, unless a long
		/// hold added it this cycle. Clicking a selected object that does not allow it shows its
		/// select behaviour again. In multi-select mode, clicks add or toggle without clearing.
		/// Clicking empty space without the multi-select key clears everything and returns to
		/// DEFAULT_SELECTION.
		/// </summary>
		private void OnMainSelectAction()
		{
			if (!_input.hasLegitimateClick || _input.clickCycleOverUI) 
			{
				return;
			}

			var hasSelectable = _selected != null;
			var multiSelectMode = _structure.currentSelection == MULTI_SELECTION;
			var alreadySelected = IsObjSelected(_selected);
			// alreadySelected is computed before any clearing below, so later branches see the
			// selection as it was when the click arrived.
			var removeSelection = hasSelectable && !_hasMultiSelectAction && alreadySelected && _selected.allowAutoDeselect;
			var addSelection = !multiSelectMode && hasSelectable && !_input.onMultiSelectKey &&
				!removeSelection && (!alreadySelected || _selected.allowAutoDeselect);
			var removeSelectionNoObject = !hasSelectable && !_input.onMultiSelectKey;

			if (addSelection)
			{
				RemoveSelection();
			}

			if (removeSelection)
			{
				RemoveObjOnSelection(_selected);
			}
			else if (hasSelectable)
			{
				if(!_selected.allowAutoDeselect && alreadySelected)
				{
					_selected.select.Show();
				}
				else
				{
					SafeAddToSelectedObj(_selected);
				}
			}

			// An empty set after the click also resets the mode, so removing the last selected
			// object leaves multi-select.
			var noSelectedItems = _structure.selectedObjects.Count == 0;
			if (removeSelectionNoObject || noSelectedItems)
			{
				RemoveSelectionAndStopMultiselect();
				Debug.Log("Remove Selection And Stop Multiselect");
			}
		}

		/// <summary>
		/// Only an uninterrupted hold on an unselected multi-selectable object qualifies. Any
		/// failure latches until the click ends, so a hold that drags or starts on empty space
		/// cannot turn into multi-select later in the same press.
		/// </summary>
		private void OnLongHoldMultiSelect()
		{
			if (!_input.clickCycleActive) {
				return;
			}

			if (_longHoldMultiSelectFailed) {
				return;
			}

			var inputClickStartSelectable = _structure.inputClickStartSelectable;

			if (_input.didDrag || inputClickStartSelectable == null || !inputClickStartSelectable.isMultiSelectable ||
				IsObjSelected(inputClickStartSelectable))
			{
				_longHoldMultiSelectFailed = true;
				return;
			}

			// The checks above run on every frame of the hold. Once the object is added, the next
			// frame finds it selected and latches the failed flag, so it is added only once.
			if (!_input.isLongHold)
			{
				return;
			}

			AddSelectedFromMultiSelect();
			_structure.currentSelection = MULTI_SELECTION;
		}

		private void AddSelectedFromMultiSelect()
		{
			AddValidSelectable(_structure.inputClickStartSelectable);
			_hasMultiSelectAction = true;
		}

		private void AddValidSelectable(Selectable selectable)
		{
			if (selectable != null)
			{
				SafeAddToSelectedObj(selectable);
			}
		}

		/// <summary>
		/// Adding an object that is already present does nothing.
		/// </summary>
		private void SafeAddToSelectedObj(Selectable selectable)
		{
			if (IsObjSelected(selectable))
			{
				return;
			}

			selectable.IsSelected = true;

			_structure.selectedObjects.Add(selectable);
			_structure.selectedTracker.AddComponent(selectable);
			_structure.isSelectedObjectDirty = true;
			_structure.isDimensionsDirty = true;
		}

		private bool IsObjSelected(Selectable selectable)
		{
			return _structure.selectedObjects.Contains(selectable);
		}

		private void RemoveObjOnSelection(Selectable selectable)
		{
			_structure.selectedTracker.RemovedComponent(selectable);
			_structure.selectedObjects.Remove(selectable);
			_structure.isSelectedObjectDirty = true;
			_structure.isDimensionsDirty = true;
		}

		private void RemoveSelectionAndStopMultiselect()
		{
			RemoveSelection();
			_structure.currentSelection = DEFAULT_SELECTION;
		}

		private void RemoveSelection()
		{
			Debug.Log("Clear Selection");
			_structure.ClearSelectedObjects();
		}

		private bool IsValidForMultiSelect(Selectable selectable)
		{
			return selectable.entity.core.gameObject.tag != "Widget" && selectable.isMultiSelectable;
		}

		/// <summary>
		/// Static counterpart of the instance removal for callers holding only a SketchStructure;
		/// it does not change currentSelection.
		/// </summary>
		public static void RemoveObjOnSelection(Selectable selectable, SketchStructure sketchStructure)
		{
			sketchStructure.selectedTracker.RemovedComponent(selectable);
			sketchStructure.selectedObjects.Remove(selectable);
			sketchStructure.isSelectedObjectDirty = true;
			sketchStructure.isDimensionsDirty = true;
		}
	}
}
