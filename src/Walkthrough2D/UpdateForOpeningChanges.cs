/*
 * Each Update gathers every opening on every wall under the structure's target, inactive walls
 * included, and makes sure the structure holds a matching reference for each one. Openings with a
 * window get a WindowReference that is filled in later by a post-mesh callback. Openings with a
 * door get a DoorReference that is filled in at once with the initial camera. Nothing records
 * which openings were handled, so the list is rebuilt on every call; an opening skipped in one
 * frame is tried again in the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using WindowsReference = Walkthrough2D.WindowReference;

namespace Walkthrough2D
{
	/// <summary>
	/// Update For opening changes will check if any opening on the target's walls has a reference in the structure,
	/// if it doesn't exist, it will try to add one into structure.
	/// </summary>
	public class UpdateForOpeningChanges : IUpdateWalkthrough2D
	{
		/// <summary>
		/// Set on every Update so GenerateUnhandleOpenings can read the structure's reference lists
		/// without taking it as a parameter.
		/// </summary>
		private W2DStructure structure;

		public void Update(W2DStructure structure)
		{
			this.structure = structure;
			if (structure != null && structure.target == null)
			{
				return;
			}

			// The buffer is reused across calls, so it is emptied first; otherwise openings from
			// earlier frames would pile up and be checked again.
			unhandledOpenings.Clear();
			var walls = structure.target.GetComponentsInChildren<Wall>(true);
			foreach (var wall in walls)
			{
				foreach (var opening in wall.openings)
				{
					unhandledOpenings.Add(opening);
				}
			}

			GenerateUnhandleOpenings(unhandledOpenings);
		}

		/// <summary>
		/// A reused buffer, so that the per-frame gathering does not allocate a new list.
		/// </summary>
		private List<Opening> unhandledOpenings = new List<Opening>();

		private void GenerateUnhandleOpenings(List<Opening> allocatedWallList)
		{
			var count = allocatedWallList.Count;
			for (var i = 0; i < count; i++)
			{
				var opening = allocatedWallList[i];

				if (opening.GetGameObject() == null)
				{
					EmptyOpeningReference openingReference = null;
					int openingCount = structure.openings.Count;
					for (int eoi = 0; eoi < openingCount; eoi++)
					{
						if (structure.openings[eoi].opening == opening)
						{
							openingReference = structure.openings[eoi];
						}
					}

					if (openingReference == null)
					{
						throw new NotImplementedException("No Sketcher Opening Updating at the moment");
					}
					continue;
				}

				// A window is handled only once its wall needs no mesh rebuild. Until then it
				// falls through this branch and is tried again on the next Update.
				if (opening.GetGameObject() != null && opening.window != null
				    && opening.window.type != null && !opening.wall.needMeshUpdate)
				{
					WindowReference windowReference = null;
					int windowRefCount = structure.windows.Count;
					for (int eoi = 0; eoi < windowRefCount; eoi++)
					{
						if (structure.windows[eoi].window == opening.window)
						{
							windowReference = structure.windows[eoi];
						}
					}

					if (windowReference == null)
					{
						windowReference = CreateWindowRepresentations.AddWindowReference(opening, structure);
						// The new reference is registered now so later frames find it, but its
						// content is updated only after the post-mesh step has run.
						CameraController.self.postRenderController.AddPostMeshCallbacks(() =>
						{
							CreateWindowRepresentations.UpdateWindowReference(windowReference);
						});
					}

					continue;
				}

				if (opening.GetGameObject() != null && opening.door != null)
				{
					DoorReference doorRef = null;
					int doorCount = structure.doors.Count;
					for (int eoi = 0; eoi < doorCount; eoi++)
					{
						if (structure.doors[eoi].door == opening.door)
						{
							doorRef = structure.doors[eoi];
						}
					}

					if (doorRef == null)
					{
						doorRef = CreateDoorRepresentations.AddDoorReference(opening, structure);
						// Door references are updated right away, using the structure's initial
						// camera rather than its current one.
						CreateDoorRepresentations.UpdateDoorReference(doorRef, structure.initialCam.unityCamera);
						// reason for no post render update here is becasue will be executed right after generation
					}
				}
			}
		}
	}
}
