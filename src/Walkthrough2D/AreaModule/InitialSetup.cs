/*
 * Switches the editor into and out of the 2D area mode. Generate gives the structure a new input
 * state, locks the room and object menus and drops the selection delegates, then for area
 * structures creates a fresh highlighter, element set and tracking sets. Clean restores the menus,
 * selection setup and undo buttons, copies the 2D camera onto the 3D one and empties the drawable
 * mesh set.
 */
using System.Collections.Generic;

namespace Walkthrough2D.AreaModule
{
	public class InitialSetup : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		void ICleanWalkthrough2D.Clean(W2DStructure structure)
		{
			SelectionMenuDelegate3D.Instance.Setup();
			Toolbar.roomMenu.SetInteractable(true);
			Toolbar.placeObjectsMenu.SetInteractable(true);
			Walkthrough2D.Sketch.InitialSketchSetup.ApplyW2DCameraTo3DCamera(structure);
			Walkthrough2D.Sketch.InitialSketchSetup.CheckBayWindowBoundsOnCurrentStorey(structure);
			UndoManager.instance.ShowUndoRedoButtons(true);
			
			var areaStructure = structure as AreaModuleStructure;
			// Structures that are not area structures stop after the shared steps.
			if (areaStructure == null) return;
			
			if (areaStructure.drawableAreaMesh != null)
				areaStructure.drawableAreaMesh.Clear();
		}
		
		void IGenerateWalkthrough2D.Generate(W2DStructure structure)
		{
			structure.input = new InputState();
			Toolbar.roomMenu.SetInteractable(false);
			Toolbar.placeObjectsMenu.SetInteractable(false);
			MainSystem.shared.bottomUIController.SetMinimapToggleValueNoListener(false);
			SelectionMenuManager.Instance.RemoveAllDelegates();
			var areaStructure = structure as AreaModuleStructure;
			if (areaStructure == null) 
				return;
			areaStructure.highlighter2D = new HighlightGenerator();
			areaStructure.elements = new Area2DElements(areaStructure, areaStructure.highlighter2D);
			areaStructure.drawableAreaMesh = new HashSet<AreaMesh>();
			areaStructure.hasSelected = new HashSet<AreaElement>();
			areaStructure.hasDeselected = new HashSet<AreaElement>();
			areaStructure.needEntryUpdates = new HashSet<AreaGroup>();
		}
	}
}
