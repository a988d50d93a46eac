using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
	/// <summary>
	/// Update For wall changes will run per frame to make sure 
	/// the sketch plan is aligned with intended created wall inside the Sketch Mode.
	/// 
	/// It will keep track of any added wall from <see cref="structure.addedWalls"/>
	/// if there's any, it will be added as new wall reference for each representation it has
	/// including selection handler updates, etc.
	/// 
	/// It will also keep track of any removed opening inside, <see cref="structure.openingTracker"/>
	/// to update the opening changes into the wall reference.
	/// </summary>
	public class UpdateForWallChanges : IUpdateWalkthrough2D
	{
		/// <summary>
		/// Runs every frame, in a fixed order: added walls first, then removed openings, then added
		/// openings.
		/// </summary>
		public void Update(W2DStructure structure)
		{
			this.structure = structure;
			sketch = structure as SketchStructure;
			// With no target there is no storey to compare walls against. Returning early also
			// skips the clear below, so queued walls wait for a later frame.
			if (structure != null && structure.target == null)
			{
				return;
			}

			if (structure.addedWalls.Count > 0)
			{
				// Works on a snapshot so the set can be cleared further down.
				var addedWalls = structure.addedWalls.ToArray();
				// Walls are matched by instance ID against the current references. The IDs are
				// cleared after use so the next frame rebuilds them.
				PopulateHandledWalls();
				// The same list is reused every frame. It holds this frame's walls that have no
				// reference yet.
				unhandledWalls = PopulateUnhandledWalls(addedWalls, unhandledWalls);
				GenerateUnhandledWalls(unhandledWalls);
				handledWallIDs.Clear();

				if (sketch != null)
				{
					GhostStorey ghostedStorey = sketch.ghostStorey;
					// Every unhandled wall is offered to the ghost storey, including walls on
					// other storeys that got no reference.
					foreach (var unhandledWall in unhandledWalls)
					{
						if (ghostedStorey.IsWallOnGhostedStorey(unhandledWall))
						{
							ghostedStorey.AddWall(unhandledWall);
						}
					}
				}
			}

			// Cleared even for walls that were skipped, so walls on another storey are dropped,
			// not retried.
			structure.addedWalls.Clear();

			var openingTracker = structure.openingTracker;
			if (openingTracker.HasRemovedItem())
			{
				foreach (var removedOpening in openingTracker.removeItem)
				{
					// Only the first reference holding the opening's wall is marked. The set keeps
					// a wall with several removed openings from being queued twice.
					foreach (var wallReference in structure.walls)
					{
						if (removedOpening.opening.wall == wallReference.wall)
						{
							updatableWalls.Add(wallReference);
							break;
						}
					}
				}

				foreach (var updatableWall in updatableWalls)
				{
					CameraController.self.sketch.AddUpdatedWalls(updatableWall.wall);
				}

				updatableWalls.Clear();
			}

			if (structure.addedOpening.Count > 0)
			{
				var addedOpenings = structure.addedOpening.ToArray();
				foreach (var opening in addedOpenings)
				{
					var allowRefresh = true;
					// An opening that is already tracked alive gets no new RawOpening.
					foreach (var raw in structure.openingTracker.alive)
					{
						if (raw.opening == opening)
						{
							allowRefresh = false;
							break;
						}
					}

					// The opening held for pasting is skipped as well. addedOpening is not cleared
					// here.
					var isNotPasted = MainSystem.copyPaste.pastableOpening != opening;
					if (allowRefresh && isNotPasted)
					{
						RawOpening raw = RawOpening.Create(opening, structure, true);
						raw.view.refresher.Refresh();
					}
				}
			}
		}

		private W2DStructure structure;
		private SketchStructure sketch;

		private List<Wall> unhandledWalls = new List<Wall>();

		private HashSet<int> handledWallIDs = new HashSet<int>();

		private HashSet<WallReference> updatableWalls = new HashSet<WallReference>();

		private void PopulateHandledWalls()
		{
			var wallCount = structure.walls.Count;
			for (var i = 0; i < wallCount; i++)
			{
				handledWallIDs.Add(structure.walls[i].wall.GetInstanceID());
			}
		}

		/// <summary>
		/// Clears the given list, refills it and returns it, so no new list is made.
		/// </summary>
		private List<Wall> PopulateUnhandledWalls(Wall[] walls, List<Wall> allocatedWallList)
		{
			allocatedWallList.Clear();

			var count = walls.Length;
			for (var i = 0; i < count; i++)
			{
				var iteratedWall = walls[i];
				if (!IsWallOnReference(iteratedWall))
				{
					allocatedWallList.Add(iteratedWall);
				}
			}

			return allocatedWallList;
		}

		private bool IsWallOnReference(Wall wall)
		{
			var id = wall.GetInstanceID();
			return handledWallIDs.Contains(id);
		}

		private void GenerateUnhandledWalls(List<Wall> walls)
		{
			foreach (var wall in walls)
			{
				// Only walls on the target's storey get a reference.
				if (wall.IsOnSameStorey(structure.target))
				{
					GenerateWallReference(wall);
				}
			}
		}

		private void GenerateWallReference(Wall wall)
		{
			// An invalid wall, or one whose reference cannot be created, is skipped silently.
			if (!Wall.IsValid(wall)) return;

			// Clone a single wall
			WallReference wallReference = WallReference.Create(wall.GetComponent<MeshRenderer>());
			if (wallReference == null) return;
			WallReference.CreateFullWallViews(wallReference, structure.wallHolder.transform);

			if (!structure.walls.Contains(wallReference))
			{
				if (structure is SketchStructure)
				{
					wallReference.AddSelectableWallOnStructure(structure as SketchStructure);
				}

				// Add the wall reference into the list
				structure.walls.Add(wallReference);
				wallReference.AddMeasureView(structure);

				var sketchStructure = structure as SketchStructure;
				// create Walkthrough2D for wall inside sketch
				if (sketchStructure != null)
				{
					wallReference.entity.AddSelectable(new SelectWall(sketchStructure, wallReference));
					var moveWall = new MoveWallObject(wall, sketchStructure.walls, sketchStructure.selectables);
					wallReference.entity.AddSelectable(moveWall);
					// A wall read this frame (moved room, redo) gets its sides, so its 2D mesh, in LateUpdate: rebuild it then
					CameraController.self.sketch.AddUpdatedWalls(wall);
				}
			}
		}
	}
}
