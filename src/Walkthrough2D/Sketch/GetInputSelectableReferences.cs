/*
 * Each frame, turns pointer state into three hit-tested selectables stored on the structure: the
 * one under the press point, the one under the pointer while held, and the one under the release
 * point. Screen positions are converted to world space with the structure's camera. They are then
 * passed to GetTouched, which checks the element lists in a fixed priority and returns the first
 * hit. GetSelectedObjects reads the press and release results to decide selection and long-hold
 * multi-select. The structure field is valid only during Update.
 */
using Walkthrough2D;
using UnityEngine;
using System.Linq;
using AccordionUI;
using Walkthrough2D.Preview;

namespace Walkthrough2D.Sketch
{
	public class GetInputSelectableReferences : IUpdateWalkthrough2D
	{
		private W2DStructure _structure;

		public void Update(W2DStructure structure)
		{
			_structure = structure;

			var inputState = _structure.input;

			// A press that began on an accordion panel section leaves all three results untouched
			// for this frame.
			if (inputState.clickStartRaycastResults != null && inputState.clickStartRaycastResults.HasComponent<AccordionViewSection>())
			{
				return;
			}

			// Press and release results persist while a click cycle is active and are dropped once
			// it is not; the held result is cleared every frame.
			if (!inputState.clickCycleActive)
			{
				_structure.inputClickStartSelectable = _structure.inputClickUpSelectable = null;
			}

			_structure.inputClickDownSelectable = null;

			// A press on a Dimension2D counts as a scene click even when it is not flagged as a
			// non-UI click.
			var isValidDimensionClick = inputState.clickStart && inputState.clickStartRaycastResults != null &&
			                            inputState.clickStartRaycastResults.HasComponent<Dimension2D>();

			if (inputState.isNonUIClickStart || isValidDimensionClick)
			{
				var worldClickPos = GetWorldClickPosition(inputState.clickStartScreenPosition);

				// On a hit, the press screen position is kept for pasting. A wall hit asks the
				// copy-paste controller whether a paste fits at that point, and the selectable
				// records the world position clicked.
				var touched = _structure.inputClickStartSelectable = GetTouched(worldClickPos);
				if (touched != null)
				{
					inputState.clickStartPasteScreenPosition = inputState.clickStartScreenPosition;
					var wallReference = touched.entity.GetComponent<WallReference>();
					if (wallReference != null)
					{
						CameraController.self.copyPasteController.CheckIfPossibleToPaste(wallReference.wall.gameObject, worldClickPos);
					}
					touched.SetSelectWorldPosition(worldClickPos);
				}
			}
			else if (inputState.clickStart && !inputState.wasClickDownOverUI)
			{
				// While a press continues off UI, the object under the current pointer position
				// becomes the held result.
				var worldClickPos = GetWorldClickPosition(inputState.clickCurrentScreenPosition);

				_structure.inputClickDownSelectable = GetTouched(worldClickPos);
			}

			// A release counts only when it is off UI and the pointer did not drag; otherwise no
			// release hit is computed this frame.
			if (inputState.clickEnd && !inputState.wasClickUpOverUI && !inputState.didDrag)
			{
				var worldClickPos = GetWorldClickPosition(inputState.clickUpScreenPosition);

				_structure.inputClickUpSelectable = GetTouched(worldClickPos);
			}

			_structure = null;
		}

		/// <summary>Provide structure explicitly so call doesn't depend on _structure being not null</summary>
		private Selectable GetTouched(W2DStructure structure, Vector3 worldClickPos)
		{
			// Lists are checked in a fixed order and the first hit wins, so a click on a door
			// inside a room returns the door, not the room. The order is widgets, 2D objects,
			// stairs, doors, windows, openings, the three label lists, walls, then rooms.
			Selectable bestBoundMatch;

			// In preview, each storey's widgets and labels are checked storey by storey before any
			// of the structure's own lists.
			if(structure is Walkthrough2D.Preview.PreviewStructure previewStructure)
			{
				var storeys = previewStructure.storeyStructures;

				foreach (var storey in storeys)
				{
					bestBoundMatch = storey.widgets.GetBestTouchedObject(worldClickPos);
					if (bestBoundMatch != null)
						return bestBoundMatch;

					bestBoundMatch = storey.roomLabels.GetBestTouchedObject(worldClickPos);
					if (bestBoundMatch != null)
						return bestBoundMatch;

					bestBoundMatch = storey.imperialLabels.GetBestTouchedObject(worldClickPos);
					if (bestBoundMatch != null)
						return bestBoundMatch;

					bestBoundMatch = storey.metricLabels.GetBestTouchedObject(worldClickPos);
					if (bestBoundMatch != null)
						return bestBoundMatch;
				}
			}

			bestBoundMatch = structure.widgets.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.object2D.GetBestTouchedObject2D(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.stairs.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.doors.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.windows.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.openings.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.roomLabels.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.imperialLabels.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.metricLabels.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.walls.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			bestBoundMatch = structure.rooms.GetBestTouchedObject(worldClickPos);
			if (bestBoundMatch != null)
				return bestBoundMatch;

			// Only preview adds two fallbacks after rooms: active image references, then storeys,
			// whose result is returned even when null.
			if(structure is Walkthrough2D.Preview.PreviewStructure previewStructure2)
			{
				bestBoundMatch = (previewStructure2.imgReference.Values.Where(x => x.gameObject.activeSelf)
					.ToList()).GetBestTouchedObject(worldClickPos);
				if (bestBoundMatch != null)
					return bestBoundMatch;

				bestBoundMatch = structure.storeys.GetBestTouchedObject(worldClickPos);
				return bestBoundMatch;
			}

			return bestBoundMatch;
		}
	    
		private Selectable GetTouched(Vector3 worldClickPos)
		{
			return GetTouched(_structure, worldClickPos);
		}

		private Vector3 GetWorldClickPosition(Vector3 screenClickPosition)
		{
			// ScreenToWorldPoint uses the z of the screen position as the depth along the camera's
			// view.
			return _structure.camera.unityCamera.ScreenToWorldPoint(screenClickPosition);
		}
	}
}
