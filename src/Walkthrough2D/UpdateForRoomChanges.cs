/*
 * Keeps a 2D view's room references and labels in step with the scene each frame. When rooms were
 * added, those on the target's storey that have no RoomReference yet get one, with a 2D room, a
 * selectable and a name label. After that, every room's selectable is set up again. Every call
 * then hides the original 2D room renderers, refreshes renamed room labels, recreates changed
 * measurement labels and resizes label fonts while zooming. It also refreshes labels flagged for
 * update, together with their RoomReference. The structure is kept in a field so the helper
 * methods share it.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Walkthrough2D
{
    public class UpdateForRoomChanges : IUpdateWalkthrough2D
    {
        private W2DStructure structure;

        List<ArchRoom> unhandledRooms = new List<ArchRoom>();

        #region Main Update Loop

        public void Update(W2DStructure structure)
        {
            this.structure = structure;

            // Nothing to do without a target.
            if (structure != null && structure.target == null)
            {
                return;
            }

            if (structure.addedRooms.Count > 0)
            {
                // Add new room reference.
                var rooms = structure.addedRooms.ToArray();
                PopulateUnhandledRooms(rooms);
                GenerateUnhandleRoomContent(unhandledRooms);
            }

            // Disable original room renders.
            DisableRoomRenders();

            // Rename room.
            RenameChangedRoomNames();
            RenameChangeMeasurementLabels();

            EvaluateZoomSizing();

            RefreshRooms();
        }

        private void DisableRoomRenders()
        {
            foreach (RoomReference rr in structure.rooms)
            {
                if (rr.view2D != null)
                {
                    rr.view2D.visible.meshRenderer.enabled = false;
                }
            }
        }

        private void PopulateUnhandledRooms(ArchRoom[] rooms)
        {
            // Cleared first so only the rooms from this call are generated.
            unhandledRooms.Clear();

            foreach (var room in rooms)
            {
                // Null rooms and rooms that already have a reference are skipped; of the rest,
                // only those on the target's storey are kept.
                var isRoomUnHandled = (room != null && !IsRoomOnRoomReference(room));
                if (!isRoomUnHandled) continue;
                
                var isOnSameStorey = room.IsOnSameStorey(structure.target);
                if (isOnSameStorey)
                {
                    unhandledRooms.Add(room);
                }
            }
        }

        /// <summary>
        /// Linear search that compares each reference's archRoom by identity.
        /// </summary>
        private bool IsRoomOnRoomReference(ArchRoom room)
        {
            foreach (var reference in structure.rooms)
            {
                if (reference.archRoom == room)
                {
                    return true;
                }
            }
            return false;
        }

        private void GenerateUnhandleRoomContent(List<ArchRoom> rooms)
        {
            foreach (var room in rooms)
            {
                GenerateRoomContent(room);
            }
        }

        private void GenerateRoomContent(ArchRoom room)
        {
            // Rooms whose GameObject is not a valid floor get no reference and no label.
            if (!RoomReference.IsValidFloor(room.gameObject)) return;

            RoomReference roomReference = RoomReference.Create(room.floorObj.GetComponent<MeshRenderer>());
            roomReference.SetRelatedWalls(structure.walls);
            RoomReference.Create2DRoom(structure.roomHolder.transform, roomReference);
            roomReference.AddSelectable(structure.selectables, structure.camera.unityCamera, structure.roomhighlightMaterial);

            CreateRoomLabels.CreateRoomName(room, structure);
            // Guards against adding the same reference twice.
            if (!structure.rooms.Contains(roomReference))
                structure.rooms.Add(roomReference);

            // Reapplies walls and the selectable to every room, not just the new one, so existing
            // rooms pick up the current wall list.
            UpdateRoomSelectables();
        }

        /// <summary>
        /// Initialize the room selectable pref and the selected material to roomRef.
        /// </summary>
        private void UpdateRoomSelectables()
        {
            for (int i = 0; i < structure.rooms.Count; i++)
            {
                var roomRef = structure.rooms[i];
                roomRef.SetRelatedWalls(structure.walls);
                roomRef.AddSelectable(structure.selectables, structure.camera.unityCamera, structure.roomhighlightMaterial);
            }
        }

        private void RenameChangedRoomNames()
        {
            foreach (var targetRoom in SceneTrackers.changedRoomName)
            {
                foreach (var roomLabel in structure.roomLabels)
                {
                    if (roomLabel.room == targetRoom.floor)
                    {
                        roomLabel.RefreshName();
                        // Stops at the first matching label, so each room is expected to have one
                        // label.
                        break;
                    }
                }
            }
        }

        private void RenameChangeMeasurementLabels()
        {
            foreach (var label in structure.metricLabels)
            {
                if (label.IsChanged())
                {
                    label.Recreate();
                }
            }
        }

        private void EvaluateZoomSizing()
        {
            if (structure.zoomPanState.isZooming)
            {
                foreach (var roomLabel in structure.roomLabels)
                {
                    roomLabel.SetFontSize();
                }
            }
        }

        private void RefreshRooms()
        {
            foreach (var roomLabel in structure.roomLabels)
            {
                // Only labels flagged for a modify update are refreshed, together with their room
                // reference.
                if (roomLabel.view.needsModifyUpdate.IsTrue())
                {
                    roomLabel.Refresh();
                    FindRoomReference(roomLabel).Refresh();
                }
            }
        }

        private RoomReference FindRoomReference(RoomLabel label)
        {
            foreach (var reference in structure.rooms)
            {
                if (reference.archRoom == label.room)
                {
                    return reference;
                }
            }
            // Throws when no reference matches, so every label reaching RefreshRooms must have a
            // RoomReference for its room.
            throw new System.Exception("Invalid Use Case: We always expectg a RoomReference with a RoomLabel");
        }

        #endregion
    }
}
