using UnityEngine;

public static class ISelectionObjectExtensions 
{
	/// <summary>
	/// Objects implementing ISpecialSelectionObject handle their own selection; all others use
	/// DefaultSelect.
	/// </summary>
	public static void Select(this ISelectionObject selectionObject, SelectElementViewHandler viewHandler, bool flag)
	{
		if (selectionObject is ISpecialSelectionObject sSelection) sSelection.Select(viewHandler, flag);
		else selectionObject.DefaultSelect(flag);
	}
	public static void Highlight(this ISelectionObject selectionObject, SelectElementViewHandler viewHandler, bool flag)
	{
		if (selectionObject is ISpecialSelectionObject sSelection) sSelection.Highlight(viewHandler, flag);
		else selectionObject.DefaultHighlight(flag);
	}
	
	
	public static void DefaultSelect(this ISelectionObject selectionObject, bool flag) 
	{
		// Proceed here if the object being called is not a ISpecialSelectionObject (so the DefaultSelect was called)
		GameObject go = selectionObject.selectionObjectGO;
		GameObject lastSelectedObj = CameraController.self.selectedObj;
		if (flag)
		{
			// Selecting the object that is already selected does nothing.
			if (go != lastSelectedObj)
			{
				CameraController.self.SelectWithoutEvent(go);
			}
		}
		else
		{
			CameraController.self.DeselectWithoutEvent();
		}
	}

	public static void DefaultHighlight(this ISelectionObject selectionObject, bool flag)
	{
		// Proceed here if the object being called is not a ISpecialSelectionObject (so the DefaultHighlight was called)
		GameObject go = selectionObject.selectionObjectGO;
		CameraController cameraController = CameraController.self;
		// While the resize panel is open, every highlight request becomes an un-highlight.
		if (SelectionMenuDelegate3D.Instance.IsResizePanelOpen())
			flag = false;
		SceneHighlighter highlighter = CameraController.sceneHighlighter;
		highlighter.Highlight(go,
			flag);
		if (flag)
		{
			highlighter.AddHighlightedObject(go);
			// In multi-select mode, highlighting also adds the object to the selected set;
			// un-highlighting never removes it here.
			if (cameraController.multiSelectMode)
			{
				cameraController.AddSelectedObjects(go);
			}
		}
	}
}
