/*
 * Runs a fixed list of generators on every storey structure. After that, it refreshes any outdated
 * 2D and 3D room-label names and parents the storey's global holder under the main holder, renamed
 * to the storey's short name. Finally it rebuilds the preview's list of selectables. For a new
 * scene with no walls in any storey, it only reparents the holders and returns before generating
 * anything.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Walkthrough2D.Preview
{
	public class GenerateMultipleStoreys : IGenerateWalkthrough2D
	{
		private List<IGenerateWalkthrough2D> generators =
			new List<IGenerateWalkthrough2D>()
			{
			            new CreateRoomLabels3D(true),
						new CreateRoomLabels(true),
						new CreateEmptyOpeningRepresentation(),
						new CreateDoorRepresentations(),
						new CreateWindowRepresentations(false),
						new DrawStairs(false),
						new DrawObject2D(false)
			};

		PreviewStructure previewStructure;

		public void Generate(W2DStructure structure)
		{
			previewStructure = structure as PreviewStructure;
			// storeyCount is the loop bound that ChangeViewMode uses when indexing
			// storeyStructures.
			previewStructure.storeyCount = Storey.GetNumStoreys();

			if (CameraController.self.newSceneController.isNewScene)
			{
				// Check if all storeys is empty
				Wall[] walls = structure.target.GetComponentsInChildren<Wall>(true);
				foreach (W2DStructure storeyStructure in previewStructure.storeyStructures)
				{
					SetParentStorey(storeyStructure, structure);
				}

				if (walls.Length == 0)
				{
					return;
				}
			}

			foreach (var storeyStructure in previewStructure.storeyStructures)
			{
				foreach (var g in generators)
				{
					g.Generate(storeyStructure);
				}

				foreach (RoomLabel item in storeyStructure.roomLabels)
				{
					if (item.IsNameOutdated())
					{
						item.RefreshName();
					}
				}
				foreach (RoomLabel item in storeyStructure.roomLabels3D)
				{
					if (item.IsNameOutdated())
					{
						item.RefreshName();
					}
				}

				SetParentStorey(storeyStructure, structure);
			}

			GenereteSelectable();
		}

		void SetParentStorey(W2DStructure storeyStructure, W2DStructure mainStructure)
		{
			Storey storey = storeyStructure.target.GetComponent<Storey>();
			Transform globalHolderTransform = storeyStructure.globalHolder.transform;
			globalHolderTransform.name = storey.ShortName();
			globalHolderTransform.SetParent(mainStructure.globalHolder.transform);
		}

		void GenereteSelectable()
		{
			Camera camera = previewStructure.camera.unityCamera;
			// The highlight material is assigned before AddSelectable uses it. Clearing the list
			// first keeps a regeneration from duplicating selectables.
			previewStructure.roomhighlightMaterial = HighlightFinalize.sketchHighlightMaterial;
			previewStructure.selectables.Clear();
			foreach (var storeyStructure in previewStructure.storeyStructures)
			{
				storeyStructure.storey.AddSelectable(previewStructure.selectables, camera, previewStructure.roomhighlightMaterial, storeyStructure);
			}
		}
	}
}
