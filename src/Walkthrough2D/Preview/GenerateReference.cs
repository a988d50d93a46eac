/*
 * Builds one W2DStructure for each storey, walking from Storey.highest down through nextBelow, so
 * index 0 is always the highest storey. Each structure copies the layer and both cameras from the
 * preview structure and runs the generator list. It is then wrapped in a StoreyReference and
 * appended to both storeyStructures and storeys. After the loop a widget holder is created under
 * the preview's global holder.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D;
using Walkthrough2D.Sketch;

namespace Walkthrough2D.Preview
{
	public class GenerateReference : IGenerateWalkthrough2D
	{
		private List<IGenerateWalkthrough2D> generators =
			new List<IGenerateWalkthrough2D>()
			{
			new CleanMinimapStructure(),
			new CleanStructure(),
			new GetSurfaceReferences(),
			new CreateHolders("Preview-Holder", true, true),
			new GetOpeningReferences(),
			new SetupGlobalHolderChildren(),
			};

		PreviewStructure previewStructure;
		public void Generate(W2DStructure structure)
		{
			previewStructure = structure as PreviewStructure;
			// Object.Destroy takes effect at the end of the frame, and the holders list itself is
			// not emptied here.
			DestroyUnusedHolders(structure);

			for (Storey storey = Storey.highest; storey != null; storey = storey.nextBelow)
			{
				W2DStructure storeyStructure = new W2DStructure();
				storeyStructure.assignedLayer = previewStructure.assignedLayer;
				storeyStructure.camera = structure.camera;
				storeyStructure.initialCam = structure.initialCam;
				storeyStructure.target = storey.transform;

				foreach (var g in generators)
				{
					g.Generate(storeyStructure);
				}

				// This comes after the generators because it uses the globalHolder that they set
				// on storeyStructure.
				StoreyReference sr = StoreyReference.Create(storey.gameObject, storeyStructure.globalHolder);
				storeyStructure.storey = sr;
				previewStructure.storeyStructures.Add(storeyStructure);
				structure.storeys.Add(storeyStructure.storey);
			}

			previewStructure.widgetHolder = HandleWidget.CreateWidgetHolder();
			previewStructure.widgetHolder.gameObject.transform.SetParent(previewStructure.globalHolder.transform);
		}

		void DestroyUnusedHolders(W2DStructure structure)
		{
			foreach (var item in structure.holders)
			{
				Object.Destroy(item);
			}
		}

	}
}
