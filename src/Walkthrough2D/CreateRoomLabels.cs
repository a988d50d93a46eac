/*
 * Rebuilds room name labels. CleanAndCreateAll destroys the existing label objects, empties the
 * room, metric and imperial label lists, and then creates a label for each room through
 * CreateRoomName. Interior rooms with a visible floor get a label with metric and imperial
 * sub-labels, each made selectable when the structure has a selectables list. Other rooms get a
 * plain label that is refreshed at once. _forceLayerName is static and is overwritten with the
 * preview-mode flag on each CleanAndCreateAll, replacing any value set by the constructor.
 */
using System;
using Walkthrough2D.Sketch;
using System.Collections.Generic;

namespace Walkthrough2D
{
	class CreateRoomLabels : IGenerateWalkthrough2D
	{
		private static bool _forceLayerName;
		public CreateRoomLabels(bool forceLayerName = false)
		{
			_forceLayerName = forceLayerName;
		}

		public void Generate(W2DStructure structure)
		{
			CleanAndCreateAll(structure, structure.rooms);
		}

		public static void CleanAndCreateAll(W2DStructure structure, List<RoomReference> rooms)
		{
			_forceLayerName = MainSystem.shared.preview.isOnPreviewMode;
			var holder = structure.roomLabelHolder.transform;
			var roomLabels = structure.roomLabels;
			var metricLabels = structure.metricLabels;
			var imperialLabels = structure.imperialLabels;

			// Label objects are destroyed through the roomLabels list only; the metric and
			// imperial lists are just cleared.
			if(roomLabels.Count > 0)
			{
				for(int i = 0, count = roomLabels.Count; i < count; i++)
				{
					UnityEngine.Object.Destroy(W2DUtils.GetGameObject(roomLabels[i].entity));
					roomLabels[i] = null;
				}
				roomLabels.Clear();
				metricLabels.Clear();
				imperialLabels.Clear();
			}

			{
				var count = rooms.Count;
				for(int i = 0; i < count; i++)
				{
					// Each room entity is resolved to its main object's ArchRoom, and rooms
					// without one are skipped by the null check in CreateRoomName.
					CreateRoomName(CameraController.GetMainObject(W2DUtils.GetGameObject(rooms[i].entity)).GetComponent<ArchRoom>(), structure);
				}
			}
		}

		public static void CreateRoomName(ArchRoom room, W2DStructure structure)
		{
			if(room == null)
				return;
			// Exterior rooms and rooms with a hidden floor only get a room label added to
			// roomLabels, so the three label lists can differ in length.
			if(room == null || !room.isInterior || room.IsFloorHidden())
			{
				var rLabel = RoomLabel.CreateRoomLabels(room, structure.camera, structure.roomLabelHolder.transform,
					structure, true, true, true);
				rLabel.view.SetNeedsModifyChecker(new IsSourceModified(room.gameObject, structure.modified3Ds));
				rLabel.Refresh();

				structure.roomLabels.Add(rLabel);
				return;
			}

			var rl = RoomLabel.CreateRoomLabels(room, structure.camera, structure.roomLabelHolder.transform,
				structure, true, true, true);
			rl.view.SetNeedsModifyChecker(new IsSourceModified(room.gameObject, structure.modified3Ds));
			var ml = rl.metricLabel;
			var il = rl.imperialLabel;

			// Each of the three labels gets a touch highlight and a single-select handler that is
			// not auto-deselected; the Contains check keeps a handler from being listed twice.
			if(structure.selectables != null)
			{
				rl.entity.AddSelectable(new TouchLabel(rl), Selectable.defaultHighlight);
				var select = rl.entity.AddSelectable(new Walkthrough2D.Sketch.SelectRoomLabel(structure, rl));
				select.AllowMultiselect(false);
				select.AllowAutoDeselect(false);
				if(!structure.selectables.Contains(select))
					structure.selectables.Add(select);

				ml.entity.AddSelectable(new TouchLabel(ml), Selectable.defaultHighlight);
				select = ml.entity.AddSelectable(new Walkthrough2D.Sketch.SelectRoomLabel(structure, ml));
				select.AllowMultiselect(false);
				select.AllowAutoDeselect(false);
				if(!structure.selectables.Contains(select))
					structure.selectables.Add(select);

				il.entity.AddSelectable(new TouchLabel(il), Selectable.defaultHighlight);
				select = il.entity.AddSelectable(new Walkthrough2D.Sketch.SelectRoomLabel(structure, il));
				select.AllowMultiselect(false);
				select.AllowAutoDeselect(false);
				if(!structure.selectables.Contains(select))
					structure.selectables.Add(select);
			}

			// In preview mode the label refreshes now, and every child of the label holder,
			// inactive ones included, moves to the global holder's layer; otherwise the refresh
			// waits a frame.
			if(_forceLayerName)
			{
				rl.Refresh();
				var childs = structure.roomLabelHolder.GetComponentsInChildren<UnityEngine.Transform>(true);
				for(int i = 0, count = childs.Length; i < count; i++)
				{
					childs[i].gameObject.layer = structure.globalHolder.layer;
				}
			}
			else
			{
				Utils.CallMethodNextFrame(() =>
				{
					rl.Refresh();
				});
			}

			structure.roomLabels.Add(rl);
			structure.metricLabels.Add(ml);
			structure.imperialLabels.Add(il);
		}
	}
}
