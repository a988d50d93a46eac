/*
 * Static callbacks for the wall resize panel of a free-layout select view. On open, setup waits
 * for a post-mesh callback. It then binds three height sliders and a thickness radio group to the
 * selected wall's current values, and subscribes OnWallResizeValueChanged to the handler's change
 * event. Value changes are routed by the changed variable's shown name, either to a height setter
 * or to a thickness change. The close callback removes that same delegate and the wall height
 * representations, so open and close are meant to be called as a pair.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This class handles the common delegates within all SelectElementViewHandlers in the scene
/// </summary>
public static class SelectElementFreeDelegatesHandler {
	/// <summary>
	/// Indices of the thickness radio buttons. OnWallThicknessChange(wall, float, int) compares the
	/// chosen index with the left and right values to pick a side, and the centre index or any
	/// other index falls through to AnchorSide.Middle.
	/// </summary>
	private const int LEFT_ANCHOR = 0;
	private const int CENTRE_ANCHOR = 1;
	private const int RIGHT_ANCHOR = 2;

	#region Open Callbacks
	public static void OnWallResizeOpen(SelectElementViewHandler viewHandler) {
		// The handler is cast with as, so a handler of another type gives null here and the next
		// line throws. The map lookups below need entries shown as "Wall Height", "Wall Height A",
		// "Wall Height B" and "Wall Thickness".
		var wallFreeViewHandler = viewHandler as SelectElementFreeViewHandler;
		var viewInstancesMap = wallFreeViewHandler.viewInstanceMap;

		// Called in post windows callback since mesh thickness is only updated in the editor in OnPostRender()
		CameraController.self.postRenderController.AddPostMeshCallbacks(() => {
			Wall wall = wallFreeViewHandler.GetGameObject().GetComponent<Wall>();
			if(wall != null) {
				AccordionUI.SliderViewInstance heightSlider, heightSliderA, heightSliderB;
				AccordionUI.RadioButtonsViewInstance wallThicknessViewInstance;
				// Every height slider runs from 0 to 20 base units, converted to the current
				// display unit.
				float maxValue = MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(20f);

				// Set Wall Height Slider
				heightSlider = viewInstancesMap["Wall Height"] as AccordionUI.SliderViewInstance;
				heightSlider.SetInputFieldToNumpad();
				heightSlider.UpdateSliderRange(0f, maxValue);
				// The wall's height is written into the drawable variable before UpdateView. This
				// makes the slider show the real value rather than the -1 that slider item refs
				// start with.
				heightSlider.drawableVariable.numValue = wall.internalHeight;
				heightSlider.UpdateView();
				// Pointer down starts an undo long action and resize slider input, and pointer up
				// ends the slider input, so every drag is wrapped by these two calls.
				heightSlider.AddSliderPointerDownListener(OnSliderPointerDown);
				heightSlider.AddSliderPointerUpListener(OnSliderPointerUp);

				// Set Wall Height A Slider
				heightSliderA = viewInstancesMap["Wall Height A"] as AccordionUI.SliderViewInstance;
				heightSliderA.SetInputFieldToNumpad();
				heightSliderA.UpdateSliderRange(0f, maxValue);
				heightSliderA.drawableVariable.numValue = wall.startHeight;
				heightSliderA.UpdateView();
				heightSliderA.AddSliderPointerDownListener(OnSliderPointerDown);
				heightSliderA.AddSliderPointerUpListener(OnSliderPointerUp);

				// Set Wall Height B Slider
				heightSliderB = viewInstancesMap["Wall Height B"] as AccordionUI.SliderViewInstance;
				heightSliderB.SetInputFieldToNumpad();
				heightSliderB.UpdateSliderRange(0f, maxValue);
				heightSliderB.drawableVariable.numValue = wall.endHeight;
				heightSliderB.UpdateView();
				heightSliderB.AddSliderPointerDownListener(OnSliderPointerDown);
				heightSliderB.AddSliderPointerUpListener(OnSliderPointerUp);

				// set wall thickness UI
				wallFreeViewHandler.UpdateWallThicknessIcons(wall);

				wallThicknessViewInstance = viewInstancesMap["Wall Thickness"] as AccordionUI.RadioButtonsViewInstance;
				// Index -1 leaves no toggle selected, while the input field shows the current
				// thickness converted to display units.
				wallThicknessViewInstance.SetIndexAndInputFieldTextWithUnits(-1, 
					MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(wall.thickness), false);
				// The listener captures this wall and view instance. A toggle therefore applies
				// the radio variable's baseValue with its selected index.
				wallThicknessViewInstance.AddListenerToToggles(()=> { OnWallThicknessChange(wall, wallThicknessViewInstance); });

				// The height representations are shown only outside 2D mode, and OnWallResizeClose
				// destroys them.
				if(!CameraController.self.is2DMode) {
					wall.ShowWallHeightRepresentations();
				}

				// The subscription happens inside the deferred callback, so changes reach the
				// router only after the setup above. OnWallResizeClose removes the same method
				// group.
				wallFreeViewHandler.AddListener(OnWallResizeValueChanged);
			}
		});
	}

	public static void OnWallThicknessChange(Wall wall, AccordionUI.RadioButtonsViewInstance rbViewInstance) {
		OnWallThicknessChange(wall, rbViewInstance.drawableVariable.baseValue, rbViewInstance.drawableVariable.intValue);
	}

	/// <summary>
	/// In any apply-to mode other than SINGLE, the per-end A and B sliders are made
	/// non-interactable. The overall "Wall Height" change still goes through ApplyToWallHeight with
	/// the current mode.
	/// </summary>
	public static void OnWallResizeApplyToChange(SelectElementViewHandler viewHandler) {
		var cameraController = CameraController.self;
		var viewInstancesMap = (viewHandler as SelectElementFreeViewHandler).viewInstanceMap;
		bool isSingleApplyTo = cameraController.mApplyTo == ApplyTo.SINGLE;

		// Set Wall Height A Slider
		var heightSliderA = viewInstancesMap["Wall Height A"] as AccordionUI.SliderViewInstance;
		heightSliderA.SetInputFieldToNumpad();
		heightSliderA.SetInteractableState(isSingleApplyTo);
		heightSliderA.UpdateView();

		// Set Wall Height B Slider
		var heightSliderB = viewInstancesMap["Wall Height B"] as AccordionUI.SliderViewInstance;
		heightSliderB.SetInputFieldToNumpad();
		heightSliderB.SetInteractableState(isSingleApplyTo);
		heightSliderB.UpdateView();
	}
	#endregion

	#region Close Callbacks
	public static void OnWallResizeClose(SelectElementViewHandler viewHandler) {
		// The listener is removed even if the object no longer has a Wall.
		viewHandler.RemoveListener(OnWallResizeValueChanged);
		var wall = viewHandler.GetGameObject().GetComponent<Wall>();
		if(wall != null) { wall.DestroyWallHeightRepresentations(); }
	}
	#endregion

	#region Grid UI Value Change
	private static void OnSliderPointerDown(AccordionUI.VariableViewData variableViewData) {
		// The undo long action is started before slider input, and pointer up ends only the slider
		// input.
		UndoAction.StartLongAction();
		ResizeHandler.StartSliderInput();
	}

	private static void OnSliderPointerUp(AccordionUI.VariableViewData variableViewData) {
		ResizeHandler.EndSliderInput();
	}

	/// <summary>
	/// Unknown shown names are ignored, and so is a missing Wall. "Wall Height" goes through the
	/// camera controller's apply-to logic, while A and B set this wall's start or end height only.
	/// </summary>
	public static void OnWallResizeValueChanged(SelectElementFreeViewHandler viewHandler, Component uiElement, AccordionUI.VariableViewData drawableVariable) {
		var cameraController = CameraController.self;
		Wall wall = viewHandler.GetGameObject().GetComponent<Wall>();

		if(wall == null) { return; }

		var varName = drawableVariable.shownName;
		switch(varName) {
			case "Wall Height": cameraController.ApplyToWallHeight(cameraController.mApplyTo, wall, drawableVariable.baseValue); break;
			case "Wall Height A": wall.SetStartHeight(drawableVariable.baseValue); break;
			case "Wall Height B": wall.SetEndHeight(drawableVariable.baseValue); break;
			case "Wall Thickness":
			// If the "enable_inputfield_value" flag in the data node is false, the change is
			// rejected with a warning and the toggles shake. No resize happens.
			if(!drawableVariable.dataValueNode.FindChild<DataNode<bool>>("enable_inputfield_value").Value) {
				NotificationController.ShowNonPersistent("Please select a direction to resize", "warning", UITheme.Colors.error_color.color);
				(viewHandler.viewInstanceMap["Wall Thickness"] as AccordionUI.RadioButtonsViewInstance).ShakeToggles();
				return;
			}

			// A negative index, such as the -1 set on open, skips the resize. So does a change
			// that comes from the input field.
			if(drawableVariable.intValue < 0 || uiElement is InputField) { return; };

			OnWallThicknessChange(wall, drawableVariable.baseValue, drawableVariable.intValue);
			break;
		}
	}
	#endregion

	#region Wall Thickness Resize
	public static void OnWallThicknessChange(Wall wall, float newThickness) {
		// This overload lets SetThickness choose the side itself through AnchorSide.Auto.
		wall.SetThickness(newThickness, AnchorSide.Auto, false, true);
	}

	/// <summary>
	/// Negative values return early, as do values within 0.001 of the current thickness, so 0.2 to
	/// 0.2005 is ignored. Anchor 0 gives Positive and anchor 2 gives Negative when
	/// isWallUIOnNormalAnchor is true. When it is false, the two are swapped. Anchor 1 gives
	/// Middle.
	/// </summary>
	public static void OnWallThicknessChange(Wall wall, float newThickness, int anchor) {
		float oldThickness = wall.thickness;
		if(newThickness < 0 || Utils.AlmostEqual(newThickness, oldThickness, 0.001f)) { return; }

		AnchorSide anchorSide = AnchorSide.Middle;
		var isNormalAnchor = SelectElementFreeViewHandler.isWallUIOnNormalAnchor;
		if(anchor == LEFT_ANCHOR) {
			anchorSide = isNormalAnchor ? AnchorSide.Positive : AnchorSide.Negative;
		}
		else if(anchor == RIGHT_ANCHOR) {
			anchorSide = isNormalAnchor ? AnchorSide.Negative : AnchorSide.Positive;
		}

		wall.SetThickness(newThickness, anchorSide, false, true);
	}
	#endregion
}
