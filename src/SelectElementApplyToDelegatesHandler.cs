/*
 * Drives a stair's support and style-beneath panel. On open, a post-mesh callback reads the
 * stair's supportType and underType, sets both checkbox groups to those indices, and then
 * registers OnStairValueChanged. On close, that listener is removed. A change sends the chosen
 * index to ApplyMaterialDelegatesHandler, using an apply type chosen from the control's name.
 */
using AccordionUI;
using UnityEngine;

public class SelectElementApplyToDelegatesHandler
{

	public static void OnStairSupportClose(SelectElementViewHandler viewHandler)
	{
		var stairSupportViewHandler = viewHandler as SelectElementApplyToViewHandler;
		stairSupportViewHandler.RemoveListener(OnStairValueChanged);
	}
	
	public static void OnStairSupportOpen(SelectElementViewHandler viewHandler)
	{
		SelectElementApplyToViewHandler stairSupportViewHandler = viewHandler as SelectElementApplyToViewHandler;
		var viewInstancesMap = stairSupportViewHandler.viewInstanceMap;
		
		CameraController.self.postRenderController.AddPostMeshCallbacks(() => 
		{
			Stairs stair = CameraController.GetStairs(stairSupportViewHandler.GetGameObject());
			var curSupport = (int)stair.supportType;
			// The enum values, cast to int, serve as toggle indices; both the drawable variable
			// and the toggle state are set so they agree.
			var stairSupportView = viewInstancesMap["Stair Support"] as CheckBoxButtonsViewInstance;
			stairSupportView.drawableVariable.intValue = (int)stair.supportType;
			stairSupportView.SetToggleIndex(curSupport, true);
			var curBeneath = (int)stair.underType;
			var stairUnderView = viewInstancesMap["Style Beneath"] as CheckBoxButtonsViewInstance;
			stairUnderView.drawableVariable.intValue = (int)stair.underType;
			stairUnderView.SetToggleIndex(curBeneath, true);
			stairSupportViewHandler.AddListener(OnStairValueChanged);
		});
	}

	private static void OnStairValueChanged(SelectElementApplyToViewHandler viewHandler, Component uiElement, VariableViewData drawableVariable)
	{
		// Only true toggle values go on to apply a change.
		if (!drawableVariable.boolValue) return; // Ignore false toggles
		
		SelectElementApplyToViewHandler svh = viewHandler;
		var go = svh.GetGameObject();
		if (go != null)
		{
			// The cases match on the same names used in OnStairSupportOpen; any other control name
			// does nothing.
			switch (drawableVariable.shownName)
			{
				case "Stair Support":
					ApplyMaterialDelegatesHandler.OnSelectElementViewHandlerCellClicked(svh, ApplyType.STAIR_SUPPORT_TYPE, go, drawableVariable.intValue);
					break;
				case "Style Beneath":
					ApplyMaterialDelegatesHandler.OnSelectElementViewHandlerCellClicked(svh, ApplyType.STAIR_BENEATH_TYPE, go, drawableVariable.intValue);
					break;
			}
		}
	}
}
