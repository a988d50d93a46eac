/*
 * Resets a minimap structure by dropping its object holder, user holder and user references and
 * emptying its avatar, object, view and minimap-object lists; Generate and Clean both do this, and
 * nothing happens while globalHolder is null.
 */
using Walkthrough2D.Minimap;
using UnityEngine;

namespace Walkthrough2D
{
	public class CleanMinimapStructure : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		public void Generate(W2DStructure structure)
		{
			Clean(structure);
		}

		public void Clean(W2DStructure structure)
		{
			if(structure.globalHolder == null)
				return;

			(structure as MinimapStructure).objHolder = null;
			(structure as MinimapStructure).userHolder = null;
			(structure as MinimapStructure).user = null;

			MinimapStructure minimap = structure as MinimapStructure;
			minimap.avatarUsers.Clear();
			minimap.objs.Clear();
			minimap.followingViews.Clear();
			minimap.minimapObjects.Clear();
		}
	}
}
