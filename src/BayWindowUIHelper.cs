/*
 * Keeps a bay window's edit panel and its BayWindow3DBuilder in step. OnToggleOpen waits for a
 * post-mesh callback, then fills the panel count, depth, width, floor and ceiling controls from
 * the window's current values and only then registers OnBayWindowChanged. That handler reads all
 * five controls together, removes floor or ceiling cladding that has been switched off, and does
 * nothing more when every value matches the window. Otherwise it records an undo entry, writes the
 * new values and requests a view rebuild. OnToggleClose unregisters the same handler.
 */
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

using UnityEngine;
using DG.Tweening;
using AccordionUI;


public static class BayWindowUIHelper
{
	private static void OnBayWindowChanged(SelectElementFreeViewHandler viewHandler, Component uiElement,
		VariableViewData drawableVariable)
	{
		Dictionary<string, ViewInstance> viewInstanceMap = viewHandler.viewInstanceMap;
		GameObject gameObject = viewHandler.GetGameObject();
		Window windowAttacmentComponent = gameObject.GetComponent<Window>();
		BayWindow3DBuilder window = windowAttacmentComponent.bayWindow;
		// The keys are the displayed control names and must match the ones OnToggleOpen looks up;
		// all five values are read on every change, not only the control that was edited.
		viewInstanceMap.GetIntValue("Panel Count", out int panelCt)
			.GetNumValue("Depth", out float depth)
			.GetNumValue("Width", out float width)
			.GetBoolValue("Extend to Floor", out bool isOnFloor)
			.GetBoolValue("Extend to Ceiling", out bool isOnCeiling);
		if (windowAttacmentComponent == null || window == null)
		{
			return;
		}

		//Clean up old cladding objects if extend to floor/ceiling is turned off
		if (!isOnFloor)
		{
			// This runs before the unchanged check below, so switching extend-to-floor or
			// extend-to-ceiling off removes the cladding even when nothing else differs.
			MainSystem.inBayObjects.DeleteBayFloorObjects(window);
		}

		if (!isOnCeiling)
		{
			MainSystem.inBayObjects.DeleteBayCeilingObjects(window);
		}

		bool ceilingChanged = window.isOnFloor != isOnFloor;
		bool floorChanged = window.isOnCeiling != isOnCeiling;
		// Only the OR of the two comparisons is used, so a change to either flag requests a floor
		// style change that passes both new flags.
		bool floorFlatTopChanged = ceilingChanged || floorChanged;
		// All four tests must pass to return early. Example: a depth of 1.2 against a stored
		// 1.2004 differs by 0.0004, which is under the 0.001 tolerance, so it counts as unchanged
		// and no undo entry is added.
		if (panelCt == window.sidePanelCount &&
		    Utils.AlmostEqual(depth, window.depth, 0.001f) &&
		    !floorFlatTopChanged &&
		    Utils.AlmostEqual(width, window.width, 0.001f))
			return;

		// The undo entry is added only after a real change is found and before any field below is
		// overwritten.
		UndoAction.Add(UndoType.ChangeBayWindow, gameObject, 0, true);
		window.sidePanelCount = panelCt;
		window.depth = depth;
		window.width = width;
		if (floorFlatTopChanged)
		{
			window.RequestFloorStyleChange(isOnFloor, isOnCeiling);
		}

		windowAttacmentComponent.RequestViewUpdate();
	}

	public static void OnToggleOpen(SelectElementViewHandler viewHandler)
	{
		SelectElementFreeViewHandler freeHandler = viewHandler as SelectElementFreeViewHandler;
		var viewInstanceMap = freeHandler.viewInstanceMap;

		// The controls are filled inside a post-mesh callback that the post-render controller runs
		// later, not immediately.
		CameraController.self.postRenderController.AddPostMeshCallbacks(
			() =>
			{
				Window windowAttacmentComponent = freeHandler.GetGameObject().GetComponent<Window>();
				BayWindow3DBuilder window = windowAttacmentComponent.bayWindow;
				if (windowAttacmentComponent != null && window != null)
				{
					MainSystem.inBayObjects.OnBayToggleOpen(window);


					// A control is set up only when the map holds a view of the requested type
					// under that name.
					if (viewInstanceMap.TryGetView("Panel Count", out SliderViewInstance panelCountView))
					{
						panelCountView.InitializeField(window.sidePanelCount);
						var apexInputField = panelCountView.inputField.GetComponent<APEXInputField>();
						if (apexInputField != null)
						{
							// The panel count field is switched to integer input and its protocol
							// is cleared, then its text is set directly to the count.
							apexInputField.contentType = InputField.ContentType.IntegerNumber;
							apexInputField.protocol = null;
						}
						apexInputField.inputField.text = window.sidePanelCount.ToString();
					}

					if (viewInstanceMap.TryGetView("Depth", out SliderViewInstance depthView))
					{
						depthView.InitializeField(window.depth);
					}

					if (viewInstanceMap.TryGetView("Extend to Floor", out ToggleViewInstance floorView))
					{
						floorView.drawableVariable.boolValue = window.isOnFloor;
						floorView.UpdateView();
					}
					
					if (viewInstanceMap.TryGetView("Extend to Ceiling", out ToggleViewInstance ceilingView))
					{
						ceilingView.drawableVariable.boolValue = window.isOnCeiling;
						ceilingView.UpdateView();
					}

					if (viewInstanceMap.TryGetView("Width", out SliderViewInstance widthView))
					{
						// The range is set before the value, so the width is applied against the
						// window's current minimum and maximum.
						widthView.UpdateSliderRange(window.widthMin, window.widthMax);
						widthView.InitializeField(window.width);
					}

					MainSystem.inBayObjects.OnAccordionOpened(viewHandler, new ViewInstance[] { depthView, widthView });

					// The listener is added last, after every control shows the window's current
					// values.
					freeHandler.AddListener(OnBayWindowChanged);
				}
			}
		);
	}

	/// <summary>
	/// Runs its steps in a fixed order: numpad input, then the value, then the pointer listener,
	/// then a view refresh.
	/// </summary>
	private static void InitializeField(this SliderViewInstance instance, float initialValue)
	{
		instance.SetInputFieldToNumpad();
		instance.SetValue(initialValue);
		instance.AddSliderPointerListener();
		instance.UpdateView();
	}

	public static void OnToggleClose(SelectElementViewHandler viewHandler)
	{
		MainSystem.inBayObjects.OnBayToggleClose();
		MainSystem.inBayObjects.OnAccordionClosed(viewHandler);
		// A delegate of the same static method compares equal to the one added in OnToggleOpen, so
		// this removes that listener.
		viewHandler.RemoveListener(new SelectElementFreeViewHandler.ViewInstanceChanged(OnBayWindowChanged));
	}
}
