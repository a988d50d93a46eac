/*
 * Buffers changes that require area meshes to be refreshed, plus highlight requests for area
 * groups, between frames. Walls, openings, placed columns and stairs are queued as update sources.
 * Rooms are queued only while a room-changing user action is under way.
 * PopulateForUpdatesAreaMeshes expands queued interior rooms into their related meshes, resolves
 * every still-valid source to an area mesh, and drains both queues. Highlight requests and the
 * room-action flag last one frame and are cleared by OnLateUpdate, while OnResetScene discards
 * only the queued sources.
 */
using System.Collections.Generic;
using HasChangedRooms = Walkthrough2D.ArchOpening.HasChangedInternalRooms;

namespace Walkthrough2D.AreaModule
{
    public sealed class RecentUpdatedArea
    {
        
        /// <summary>
        /// Groups asked to show their highlight since the last OnLateUpdate, exposed read-only
        /// through onShowGroupHighlight.
        /// </summary>
        private HashSet<AreaGroup> _onShowGroupHighlight = new HashSet<AreaGroup>();
        public IEnumerable<AreaGroup> onShowGroupHighlight => _onShowGroupHighlight;
        
        private HashSet<AreaGroup> _onHideGroupHighlight = new HashSet<AreaGroup>();
        public IEnumerable<AreaGroup> onHideGroupHighlight => _onHideGroupHighlight;
        
        private HashSet<ArchRoom> updatedRooms = new HashSet<ArchRoom>();
        private HashSet<IUpdateMeshSource> updatedMeshes = new HashSet<IUpdateMeshSource>();
        private bool hasRoomUpdateAction;
        /// <summary>
        /// Undo types that count as room-changing actions. Only these let TryAddRoom queue a room.
        /// </summary>
        private static readonly HashSet<UndoType> ROOM_UPDATE_TRIGGER = new HashSet<UndoType>
            {UndoType.DeleteWall, UndoType.MergeWalls, UndoType.MoveRoom, UndoType.ChangeRoom};


        public IEnumerable<AreaMesh> PopulateForUpdatesAreaMeshes()
        {
            //Since this check is ran every frame, and at late update both, as well as user can delete the room
            updatedRooms.RemoveNull();
            
            // Rooms are expanded before the source queue is read, so the meshes they add come back
            // in this same call. Rooms that are not interior add nothing.
            foreach (var updatedRoom in updatedRooms)
            {
                if (updatedRoom.isInterior)
                {
                    var result = new RoomRelatedObjects(updatedRoom);
                    result.Populate(includeStoreyColumns: false);
                    foreach (var mesh in result.all)
                    {
                        AddAreaMesh(mesh);
                    }
                }
            }

            updatedRooms.Clear();


            updatedMeshes.RemoveNull();
            
            // A set, so a mesh reached through several sources is returned once.
            var areaMeshes = new HashSet<AreaMesh>();
            foreach (var updatedMesh in updatedMeshes)
            {
                // Invalid sources are skipped silently and are cleared with the rest below.
                if (!updatedMesh.IsValid())
                {
                    continue;
                }

                areaMeshes.Add(updatedMesh.Get());
            }

            // Clearing after reading means each queued source is reported once, and the caller
            // receives a new set on every call.
            updatedMeshes.Clear();

            return areaMeshes;
        }

        public void AddWall(Wall wall, bool ignoreOpening = false)
        {
            if (wall == null)
            {
                return;
            }

            // Both directions of the wall are queued as WallVecSource entries, which resolve to an
            // area mesh only when the queue is drained.
            AddUpdatedSource(new WallVecSource(wall.wallVecs[0]));
            AddUpdatedSource(new WallVecSource(wall.wallVecs[1]));

            // With ignoreOpening set, only the two wall sources are queued.
            if (ignoreOpening)
            {
                return;
            }

            foreach (var opening in wall.openings)
            {
                AddOpening(opening);
            }
        }

        public void AddOpening(Opening opening)
        {
            // Each opening contributes both of its sides, at index 0 and 1.
            AddAreaMesh(opening.oSides[0].areaMesh);
            AddAreaMesh(opening.oSides[1].areaMesh);
        }

        public void AddFromUndo(UnityEngine.GameObject toCheck, UndoType undoType)
        {
            // Any other undo type queues nothing here.
            if (undoType == UndoType.CreateObject ||
                undoType == UndoType.MoveObject)
            {
                AddPlaceObject(CameraController.GetObjectInfo(toCheck));
            }
        }

        public void AddPlaceObject(ObjectInfo toAdd)
        {
            if (toAdd == null)
            {
                return;
            }

            var column = toAdd.GetColumn();
            // For a column, queues its own mesh plus the unusable area mesh of every room found
            // from the object's related room. Each is tagged with the same HasChangedRooms built
            // from that related room.
            if (column)
            {
                var internalRooms = new HasChangedRooms(toAdd.relatedRoom);

                AddAreaMesh(column.areaMesh, internalRooms);

                foreach (var room in toAdd.relatedRoom.FindRooms())
                {
                    AddAreaMesh(room.unusableAreaMesh, internalRooms);
                }

                return;
            }

            var stairs = toAdd.GetStairs();
            // Stairs queue both their areaMesh and their holeMesh; any other object queues
            // nothing.
            if (stairs)
            {
                var internalRooms = new HasChangedRooms(toAdd.relatedRoom);

                AddAreaMesh(stairs.areaMesh, internalRooms);
                AddAreaMesh(stairs.holeMesh, internalRooms);
                return;
            }
        }

        private void AddAreaMesh(AreaMesh areaMesh, HasChangedRooms hasChangeRoom = null)
        {
            if (areaMesh == null)
            {
                // A null mesh is logged and skipped rather than queued.
                Utils.LogError("AreaMesh will not be updated, use other source for UpdateRequest");
                return;
            }

            AddUpdatedSource(new DefaultSource(areaMesh, hasChangeRoom));
        }

        //Since there maybe case wherein the source field changes anyway (room -> wall, room -> opening)
        private void AddUpdatedSource(IUpdateMeshSource source)
        {
            updatedMeshes.Add(source);
        }

        public void TryAddRoom(ArchRoom archRoom)
        {
            // Rooms reported outside a room-changing action are ignored.
            if (HadRoomUpdateUserAction())
            {
                updatedRooms.Add(archRoom);
            }
        }

        private bool HadRoomUpdateUserAction()
        {
            var roomType = UndoType.Unknown;
            if (UndoAction.current != null)
            {
                roomType = UndoAction.current.type;
            }
            
            // Evaluates as hasRoomUpdateAction || (UndoAction.isOpen && trigger). It is true
            // either when a trigger action was already recorded this frame or when an open undo
            // action currently has a trigger type.
            return hasRoomUpdateAction ||
                   UndoAction.isOpen && ROOM_UPDATE_TRIGGER.Contains(roomType);
        }

        public void OnNewUserAction(UndoType type)
        {
            // Sticky for the frame: once a trigger type is seen, the flag stays true until
            // OnLateUpdate, whatever actions follow.
            hasRoomUpdateAction = hasRoomUpdateAction || ROOM_UPDATE_TRIGGER.Contains(type);
        }

        public void RequestShowHighlight(LayerGroup layer)
        {
            // Null groups inside the layer are skipped by the per-group overload.
            foreach (var group in layer.groups)
            {
                RequestShowHighlight(group);
            }
        }

        public void RequestShowHighlight(AreaGroup group)
        {
            if (group == null)
            {
                return;
            }
            
            _onShowGroupHighlight.Add(group);
        }

        public void RequestHideHighlight(LayerGroup layer)
        {
            foreach (var group in layer.groups)
            {
                RequestHideHighlight(group);
            }
        } 
        
        public void RequestHideHighlight(AreaGroup group)
        {
            if (group == null)
            {
                return;
            }

            _onHideGroupHighlight.Add(group);
        } 

        public void OnResetScene()
        {
            // Only the source queue is cleared; queued rooms and highlight requests stay.
            updatedMeshes.Clear();
        }

        public void OnLateUpdate()
        {
            // Clears highlight requests and the room-action flag so they last one frame. The
            // update queues are not touched here.
            _onShowGroupHighlight.Clear();
            _onHideGroupHighlight.Clear();
            hasRoomUpdateAction = false;
        }
    }
}
