
/*
 * Generate and Clean both destroy the stair and 2D-object views of every storey through their
 * destroyer, then empty storeyStructures and imgReference, so the next generation starts from
 * empty lists.
 */
namespace Walkthrough2D.Preview
{
	public class PreviewCleaner : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		PreviewStructure previewStructure;
		public void Clean(W2DStructure structure)
		{
			previewStructure = structure as PreviewStructure;
			Clean();
		}

		public void Generate(W2DStructure structure)
		{
			previewStructure = structure as PreviewStructure;
			Clean();
		}

		void Clean()
		{
			foreach (var storeyStructure in previewStructure.storeyStructures)
			{
				foreach (var stair in storeyStructure.stairs)
				{
					stair.view.destroyer.Destroy();
				}

				foreach (var item in storeyStructure.object2D)
				{
					item.view.destroyer.Destroy();
				}
			}

			// The lists are cleared only after the loop, because the views are reached through
			// storeyStructures.
			previewStructure.storeyStructures.Clear();
			previewStructure.imgReference.Clear();
		}
	}
}
