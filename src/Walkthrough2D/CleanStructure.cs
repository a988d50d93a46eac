/*
 * Tears down a generated 2D structure. It destroys the drawn lines and views of openings, doors,
 * windows, stairs and 2D objects, empties every entity, label and tracker collection, destroys the
 * global holder GameObject, and nulls the holder and camera references. Generate runs this so a
 * build starts from empty, and Clean also clears the target. Because globalHolder is nulled at the
 * end and checked at the start, a second call does nothing.
 */
using System;
using Walkthrough2D.Sketch;
using UnityEngine;
using System.Collections.Generic;

namespace Walkthrough2D
{
	public class CleanStructure : IGenerateWalkthrough2D, ICleanWalkthrough2D
	{
		public void Generate(W2DStructure structure)
		{
			GeneralClean(structure);
		}

		public void Clean(W2DStructure structure)
		{
			GeneralClean(structure);
			structure.target = null;
		}

		private void GeneralClean(W2DStructure structure)
		{
			if(structure.globalHolder == null)
				return;
			
			// Openings are held in a local and cleared only after their lines are destroyed, since
			// the list is what the destroy loop walks.
			var openingEntities = structure.openings;
			// Per-entity destruction runs before the lists below are cleared, because those lists
			// are how the loops reach the entities.
			DeleteOpeningLines(structure.openings);
			DeleteDoorLines(structure.doors);
			DeleteWindows(structure.windows);
			DeleteStairs(structure.stairs);
			DeleteObject2D(structure.object2D);
			openingEntities.Clear();

			structure.walls.Clear();
			structure.rooms.Clear();
			structure.doors.Clear();
			structure.windows.Clear();
			structure.roomLabels.Clear();
			structure.metricLabels.Clear();
			structure.imperialLabels.Clear();
			structure.widgets.Clear();
			structure.stairs.Clear();
			structure.object2D.Clear();
			structure.roomLabels3D.Clear();
			structure.sceneElements.Clear();
			structure.storeys.Clear();

			// DestroyImmediate removes the holder and its children at once rather than at the end
			// of the frame.
			UnityEngine.Object.DestroyImmediate(structure.globalHolder);

			structure.holders = null;
			structure.globalHolder = null;
			structure.roomHolder = null;
			structure.wallHolder = null;
			structure.doorHolder = null;
			structure.windowHolder = null;
			structure.openingHolder = null;
			structure.roomLabelHolder = null;
			structure.floorNameHolder = null;
			structure.widgetHolder = null;
			structure.measurementHolder = null;
			structure.alignmentHolder = null;
			structure.roomLabel3DHolder = null;

			structure.camera = null;
			structure.initialCam = null;
			// The structure is marked inactive along with losing its cameras.
			structure.isActive = false;

			structure.addedRooms.Clear();
			structure.addedWalls.Clear();
			structure.addedStairs.Clear();
			structure.addedObject2D.Clear();
			structure.addedOpening.Clear();
			structure.resizedTracker.Clean();
			structure.selectedTracker.Clean();
			structure.openingTracker.Clean();
			structure.placeableRoomLabels.Clean();
		}

		private void DeleteWindows(List<WindowReference> windows)
		{
			foreach(WindowReference ent in windows)
			{
				ent.builder2D.Destroy();
			}
		}

		private void DeleteStairs(List<Stairs2D> stairs)
		{
			foreach(var ent in stairs)
			{
				ent.view.destroyer.Destroy();
			}
		}

		private void DeleteObject2D(List<Object2D> object2D)
		{
			foreach(var ent in object2D)
			{
				ent.view.destroyer.Destroy();
			}
		}

		private static void DeleteOpeningLines(List<EmptyOpeningReference> openings)
		{
			foreach(EmptyOpeningReference ent in openings)
			{
				if(ent.line != null)
					Vectrosity.VectorLine.Destroy(ref ent.line);
			}
		}

		private static void DeleteDoorLines(List<DoorReference> doors)
		{
			foreach(DoorReference ent in doors)
			{
				ent.DestroyLines();
			}
		}
	}
}
