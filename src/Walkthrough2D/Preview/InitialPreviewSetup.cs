/*
 * Generate disables the room, level and place-objects menus, the undo and redo buttons and the
 * minimap toggle, then resets the preview selection state. Clean sets up the 3D selection
 * delegate, enables the menus and undo and redo again, and hides the building.
 */
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Preview
{
	public class InitialPreviewSetup : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		PreviewStructure preview;
		public void Generate(W2DStructure structure)
		{
			preview = structure as PreviewStructure;
			Toolbar.roomMenu.Enable(false);
			Toolbar.levelMenu.Enable(false);
			Toolbar.placeObjectsMenu.Enable(false);
			UndoManager.instance.ShowUndoRedoButtons(false);
			CameraController.self.bottomUIController.SetMinimapToggleValueNoListener(false);
			// Delete Custom Tag Selection mode menu instance from previous
			SelectionMenuManager.Instance.RemoveAllDelegates();

			InitializeSelection();
		}

		void InitializeSelection()
		{
			// The 2D mode is taken from CameraController.is2DPreview and startModeSwitch is set
			// false, so ChangeViewMode stays idle until a switch is requested. storey3DPosition is
			// cleared so that no stale positions are restored.
			preview.currentSelection = 1;
			preview.isSelectedObjectDirty = false;
			preview.isDimensionsDirty = true;
			preview.isOn2DViewMode = CameraController.self.is2DPreview;
			preview.startModeSwitch = false;
			preview.isOnPreviewMode = true;
			preview.storey3DPosition.Clear();
		}
		public void Clean(W2DStructure structure)
		{
			SelectionMenuDelegate3D.Instance.Setup();
			Toolbar.roomMenu.Enable(true);
			Toolbar.levelMenu.Enable(true);
			Toolbar.placeObjectsMenu.Enable(true);
			UndoManager.instance.ShowUndoRedoButtons(true);
			CameraController.self.building.SetActive(false);
		}
	}
}
