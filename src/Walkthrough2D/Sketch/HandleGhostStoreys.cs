/*
 * Each update mirrors a ghost storey's pending changes into the scene. Walls of destroyed scene
 * elements that were ghosted are first removed from the ghost storey. Added storeys then
 * contribute their walls, and added walls get ghost views. Removed storeys give up their walls,
 * and removed walls lose their ghost flag and are destroyed. Updated walls are refreshed before
 * the ghost storey's state is cleared. The sketch structure is cast once and cached, while the
 * ghost storey is re-read from it on every update.
 */
using UnityEngine;
using System.Linq;

namespace Walkthrough2D.Sketch
{
public class HandleGhostStoreys : IGenerateWalkthrough2D, IUpdateWalkthrough2D, ICleanWalkthrough2D
{
	private SketchStructure sketch = null;
	private GhostStorey ghostTarget;

	void IUpdateWalkthrough2D.Update(W2DStructure structure)
	{
		// The cast runs only while sketch is still null, so once a SketchStructure is cached,
		// later structures passed in are not checked. If the cast fails, the update does nothing.
		if (sketch == null && !structure.TryCast<SketchStructure>(structure, out sketch))
			return;

		ghostTarget = sketch.ghostStorey;

		// Destroyed elements are handled first, then additions, then removals. Within additions,
		// storeys add their walls before the views for added walls are built.
		RemoveGhostedElements();
		HandleAddedElements();
		HandleRemovedElements(ghostTarget);

		foreach (WallReference item in ghostTarget.updatedWalls)
			WallReference.UpdateWallReference(item);

		// Runs last, after every pending list and the updated walls have been read.
		ghostTarget.ClearState();
	}

	private void RemoveGhostedElements()
	{
		if (SceneTrackers.destroyed.Count < 1)
			return ;

		foreach (SceneElement e in SceneTrackers.destroyed)
		{
			// Destroyed elements that are not both ghosted and walls are skipped.
			if (!e.IsGhosted || !e.IsWall)
				continue ;

			ghostTarget.RemoveWall(e.wall);
		}
	}

	void ICleanWalkthrough2D.Clean(W2DStructure structure)
	{
		SketchStructure sketcher = null;

		if (structure.TryCast<SketchStructure>(structure, out sketcher))
		{
			// ghostTarget is set only by Update, so Clean does nothing until an update has run on
			// a sketch structure.
			if (this.ghostTarget != null) {
				this.ghostTarget.RemoveCurrentStorey();
				HandleRemovedElements(sketcher.ghostStorey);
				this.ghostTarget.Clean();
			}
		}
		else 
		{
			Utils.LogError("Unable to Cleanup the Ghost Storey Due to wrong supported mode");
		}
	}

	private void HandleAddedElements()
	{
		foreach (StoreyReference element in ghostTarget.storeys.addedItems)
			GeneratateWallReferences(element);

		foreach (WallReference element in ghostTarget.walls.addedItems)
			AddWallView(element);
	}

	private static void HandleRemovedElements(GhostStorey ghostStorey)
	{
		foreach (StoreyReference element in ghostStorey.storeys.removeItem)
			RemoveWallReferences(element, ghostStorey);

		foreach (WallReference element in ghostStorey.walls.removeItem)
		{
			// Reverses the SetIsGhosted(true) done in AddWallView before the reference is
			// destroyed.
			element.element.SetIsGhosted(false);
			element.Destroy();
		}
	}

	private void AddWallView(WallReference wallReference)
	{
		WallReference.CreateFullWallViews(wallReference, sketch.wallGhostsHolder.transform);
		// Views are created under wallGhostsHolder first; then the shared ghost material replaces
		// the visible renderer's material, and the scene element is flagged as ghosted.
		wallReference.wall2D.visible.meshRenderer.sharedMaterial = WallReference.sharedGhostMaterial;
		wallReference.element.SetIsGhosted(true);
	}

	private void GeneratateWallReferences(StoreyReference storeyRef)
	{
		// Walls are a linked list from firstWall through nextWall. A storey with no walls adds
		// nothing.
		for (Wall wall = storeyRef.storey.firstWall; wall != null; wall = wall.nextWall)
			ghostTarget.AddWall(wall);
	}

	private static void RemoveWallReferences(StoreyReference storeyRef, GhostStorey ghostStorey)
	{
		for (Wall wall = storeyRef.storey.firstWall; wall != null; wall = wall.nextWall)
			ghostStorey.RemoveWall(wall);
	}

	void IGenerateWalkthrough2D.Generate(W2DStructure structure)
	{
	}
}
}
