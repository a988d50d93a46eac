/*
 * Clears the selection when a click began over UI, unless one of the UI objects under the pointer
 * is exempt. The pointer objects come from an event-system raycast at the mouse position. If that
 * finds nothing, each touch is raycast against newCanvasGr instead. An object is exempt if it sits
 * under a SelectionMenuManager or is on one of the layers "Dimension", "OSK" or
 * "SketchDeselectExempted".
 */
using System.Collections.Generic;
using Walkthrough2D.Sketch;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Walkthrough2D.Preview
{

public class RemoveSelectionOnUIClicks : IUpdateWalkthrough2D
{
	void IUpdateWalkthrough2D.Update(W2DStructure structure)
	{
		var input = structure.input;

		if (structure.selectedObjects.Count < 1)
			return;

		if (!input.wasClickStartOverUI)
			return;

		if (!ArePointerUIGameObjectsExempted())
			structure.ClearSelectedObjects();
	}

	private bool ArePointerUIGameObjectsExempted()
	{
		GameObject[] gameObjects = GetCurrentUIEventSystemPointerGameObjects();

		if (gameObjects == null)
		{
			return false;
		}

		foreach (GameObject go in gameObjects)
		{
			if (IsPointerUIGameObjectExempted(go))
			{
				return true;
			}
		}

		return false;
	}

	private bool IsPointerUIGameObjectExempted(GameObject go)
	{
		int exemptedUILayerMask = LayerMask.GetMask
			(
				"Dimension",
				"OSK",
				"SketchDeselectExempted"
			);
		// OR-ing in the object's layer bit leaves the mask unchanged only if that bit is already
		// set. For example, with bits 8 and 9 in the mask, layer 9 is exempt and layer 5 is not.
		return (go.GetComponentInParent<SelectionMenuManager>())
			|| (exemptedUILayerMask == (exemptedUILayerMask | (1 << go.layer)));
	}

	private GameObject[] GetCurrentUIEventSystemPointerGameObjects()
	{
		PointerEventData pointerEventData = new PointerEventData(UnityEngine.EventSystems.EventSystem.current)
		{
			position = Input.mousePosition
		};
		// for mouse
		List<RaycastResult> results = new List<RaycastResult>();
		EventSystem.current.RaycastAll(pointerEventData, results);

		// for touch
		if (results.Count == 0)
		{	
			int count = Input.touchCount;
			// Hits from all touches are added to the same results list.
			for (int i = 0; i < count; i++)
			{
				Touch touch = Input.GetTouch(i);
				PointerEventData pEData = new PointerEventData(null);
				pEData.position = touch.position;
				CameraController.self.newCanvasGr.Raycast(pEData, results);
			}
		}

		// When nothing is hit, null is returned instead of an empty array, and the caller treats
		// null as not exempt, so the selection is cleared.
		GameObject[] gameObjects = null;

		if (results.Count > 0)
		{
			gameObjects = new GameObject[results.Count];

			for (int i = 0; i < results.Count; i++)
			{
				gameObjects[i] = results[i].gameObject;
			}
		}

		return gameObjects;
	}
}
}
