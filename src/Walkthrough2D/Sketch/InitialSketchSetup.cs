/*
 * Prepares a sketch structure for editing and restores 3D scene state when editing ends. Generate
 * gives the structure a new InputState, an empty-wall creation state, single selection, and fresh
 * widget, dimension and ghost storey containers; it also disables the room menu and the minimap
 * toggle. Clean cleans the ghost storey and clears dimension UI. It also reinstalls the 3D
 * selection menu, re-enables the room menu and copies the 2D view to the 3D camera.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
	public class InitialSketchSetup : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		private SketchStructure sketcher;

		public void Generate(W2DStructure structure)
		{
			sketcher = structure as SketchStructure;

			sketcher.input = new InputState();
			sketcher.createWallState = CreateWallState.emptyWall;
			Toolbar.roomMenu.SetInteractable(false);
			CameraController.self.bottomUIController.SetMinimapToggleValueNoListener(false);
			SelectionMenuManager.Instance.RemoveAllDelegates();
			InitializeSelection();	
		}

		private void InitializeSelection()
		{
			sketcher.currentSelection = GetSelectedObjects.DEFAULT_SELECTION;
			sketcher.isSelectedObjectDirty = false;
			sketcher.showCurvingHandleWidget = false;
			sketcher.isHelpLinesDirty = false;
			// Dimensions start dirty so they are built on the first update; the other flags start
			// clear.
			sketcher.isDimensionsDirty = true;
			sketcher.widgets = new List<Widget>();
			sketcher.droppables = new List<MenuDroppable>();
			sketcher.dimensionGroup = new DimensionGroup();
			sketcher.roomDimensions = new List<RoomDimensions>();
			sketcher.drawingWallDimensions = new List<Dimension2D>();
			sketcher.ghostStorey = new GhostStorey();
		}

		public void Clean(W2DStructure structure)
		{
			sketcher = structure as SketchStructure;

			if (sketcher.ghostStorey != null)
			{
				sketcher.ghostStorey.Clean();
			}

			CleanDimensions();
			SelectionMenuDelegate3D.Instance.Setup();
			Toolbar.roomMenu.SetInteractable(true);
			ApplyW2DCameraTo3DCamera(structure);
			CheckBayWindowBoundsOnCurrentStorey(structure);
		}

		/// <summary>
		/// Places the 3D camera at the 2D camera's x and z, looking straight down. Its height comes
		/// from the orthographic size and the current storey's ceiling elevation. Nothing happens
		/// without both a camera and a wall holder.
		/// </summary>
		public static void ApplyW2DCameraTo3DCamera(W2DStructure structure)
		{
			if (structure.camera != null && structure.wallHolder != null)
			{
			    var cameraController = CameraController.self;
				var yPos = MmCamera.GetCameraYPositionFromOrthographicSize(structure.camera.unityCamera, cameraController.currentStorey.GetCeilingElevation());
				var cameraPosition = structure.camera.position;
				cameraPosition.y = yPos;
				cameraController.transform.position = cameraPosition;
				cameraController.transform.eulerAngles = new Vector3(90, 0, 0);
			}
		}

		private void CleanDimensions()
		{
			foreach (Transform child in CameraController.self.dimensionsPanel.transform)
			{
				Object.Destroy(child.gameObject);
			}

			CameraController.self.dimensionEditHandler.Clean();
			CameraController.self.dimensionsPanel.SetActive(false);
		}

		/// <summary>
		/// Stores the current storey's total bounds on the structure, replacing bounds whose center
		/// x is negative infinity with the controller's default bounds. Without a current storey,
		/// the stored bounds are left as they were.
		/// </summary>
		public static void CheckBayWindowBoundsOnCurrentStorey(W2DStructure structure)
		{
			var cameraController = CameraController.self;
			if (cameraController.currentStorey != null)
			{
				Bounds currentStoreyBounds = cameraController.currentStorey.transform.GetTotalBounds();
				if (currentStoreyBounds.center.x == float.NegativeInfinity)
				{
					currentStoreyBounds = CameraController.self.DefaultStoreyBounds();
				}

				structure.storey3DBounds = currentStoreyBounds;
			}
		}
	}
}
