/*
 * Sets the layer named at construction on the global holder and all its descendants, but only when
 * the holder's transform reports a change or the opening tracker has gained or lost items. Update
 * runs the same check as Generate.
 */
using UnityEngine;

namespace Walkthrough2D
{
	internal class SetAllLayers : IGenerateWalkthrough2D, IUpdateWalkthrough2D
	{
		private string _layerName;
        public SetAllLayers(string layerName)
        {
			_layerName = layerName;
        }

		private SetAllLayers()
		{
		}

        public void Generate(W2DStructure structure)
		{
			var target = structure.globalHolder.transform;
			bool newObjects = structure.openingTracker.HasNewItem() || structure.openingTracker.HasRemovedItem();
			if (target.hasChanged || newObjects)
			{
				int layer = LayerMask.NameToLayer(_layerName);
				RecursiveLayerSet(target, target.childCount, layer);
			}

		}

		/// <summary>
		/// Works depth-first: it sets target, then each child, recursing only into children that
		/// have children of their own.
		/// </summary>
		private void RecursiveLayerSet(Transform target, int count, int layer)
		{
			target.gameObject.layer = layer;
			for (int i = 0; i < count; i++)
			{
				var child = target.GetChild(i);
				child.gameObject.layer = layer;
				if (child.childCount > 0)
				{
					RecursiveLayerSet(child, child.childCount, layer);
				}
			}
		}

		public void Update(W2DStructure structure)
		{
			Generate(structure);
		}
	}
}
