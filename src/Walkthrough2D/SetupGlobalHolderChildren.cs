/*
 * Moves the global holder to the target's position and parents each holder under it, stacking them
 * 0.1 apart in local Y in list order. It records the alignment holder's Y in the static
 * W2DStructure.alignmentY, then parents both cameras to the global holder.
 */
using UnityEngine;

namespace Walkthrough2D
{
	public class SetupGlobalHolderChildren : IGenerateWalkthrough2D
	{
		public void Generate(W2DStructure structure)
		{
			var globalHolder = structure.globalHolder.transform;
			globalHolder.position = structure.target.transform.position;

            float alignmentYIndex = 0.0f;
            foreach(var obj in structure.holders)
            {
                obj.transform.SetParent(globalHolder);
				SetLocalY(obj.transform, alignmentYIndex);

				if (obj.transform == structure.alignmentHolder.transform)
				{
					W2DStructure.alignmentY = alignmentYIndex;
				}

                // The first holder sits at 0, the second at 0.1 and the third at 0.2.
                alignmentYIndex += 0.1f;
            }
			
			structure.ParentToGlobalHolder(structure.camera.transform);
			structure.ParentToGlobalHolder(structure.initialCam.transform);
		}

		public static void SetLocalY(Transform target, float yValue)
		{
			var pos = target.transform.localPosition;
			pos.y = yValue;
			target.transform.localPosition = pos;
		}
	}
}
