using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule
{
    public sealed class SelectionResolver
    {
        /// <summary>
        /// Returns every group whose contents may have changed: the groups of affected floors plus
        /// the groups the meshes were removed from. Null and duplicate meshes are ignored.
        /// </summary>
        public static HashSet<AreaGroup> ResolveMeshGroups(
            IEnumerable<AreaMesh>       updatedMesh           , 
            ExplicitSideSelections      explicitSelections = null
        )
        {
            var affectedGroups = new HashSet<AreaGroup>();
            // Copying into a set drops duplicates. It also fixes the sequence once, since the
            // later steps enumerate it several times.
            var validMesh = new HashSet<AreaMesh>(updatedMesh);
                validMesh.RemoveNull();
                updatedMesh = validMesh;
                
            // 1. First collect single-instances, non area-assigned meshes and see if it overlaps with
            //    any of our area-assigned rooms...
            HashSet<AreaMesh> areaAssignedRooms = FindAreaAssignedRooms(updatedMesh);
            foreach (var room in areaAssignedRooms)
            {
                // Floor groups are captured before any changes, so groups that only gain meshes
                // are still reported.
                CollectionExtensions.AddRange(affectedGroups, room.groups);
            }

            // 2. Then remove MESH from ALL GROUPS except its parent's groups.
            //    Denied areas also belong to this category...
            foreach(var mesh in updatedMesh)
            {
                // Collecting the removed groups lets groups that lose a mesh be refreshed too.
                var oldGroups = mesh.RemoveAllAssignedGroups();
                
                // NOTE: This is a question of GUI appearance vs. internal logic.
                CollectionExtensions.AddRange(affectedGroups, oldGroups);
            }

            // 3. Then goes for area-assigned rooms, update related and unrelated meshes...
            ResolveUpdatedMesh(areaAssignedRooms, updatedMesh);

            // 4. Then go for explicit selection...
            TryRetainExplicitSelection(updatedMesh, explicitSelections);
            
            return affectedGroups;
        }
        
        // It could happen that you updated a perimeter side, and its being used on both parent's floor and some other floor...
        // in these case, you should take them both into account when you have changed something on the area...
        static HashSet<AreaMesh> FindAreaAssignedRooms(IEnumerable<AreaMesh> updatedMesh)
        {
            var areaAssignedRooms = new HashSet<AreaMesh>();
            
            foreach (var perimeterSide in updatedMesh)
            {
                // update those meshes that could be impacted by this area...
                var dependency = perimeterSide.areaDependency;
                // Meshes without a room have no floor to resolve against and are skipped.
                var parent = dependency.GetRoom();
                if (parent == null)
                    continue;
                    
                var floor = parent.floorAreaMesh;
                if (floor == null)
                {
                    Debug.LogError("Something has clearly went wrong that the Floor can't generate an AreaMesh");
                    continue;
                }

                // Only floors that already carry a group can drive reselection.
                if (!floor.hasGroup)
                    continue;
                    
                areaAssignedRooms.Add(floor);
            }

            return areaAssignedRooms;
        }

        // Role of this function was simply to:
        //      1. Reselect all 'related' perimeter side for area-asssigned-floor if it doesn't exists...
        //      2. Deselect "unrelateed" perimeter side for all area-assigned-floor.
        static void ResolveUpdatedMesh(
            HashSet<AreaMesh>           areaAssignedRooms      , 
            IEnumerable<AreaMesh>       updatedMesh
        )
        {
            // If this floor has previously assigned an Area, then selects "related" meshes and then
            // deselects all "unrelated" meshes...
            foreach (var room in areaAssignedRooms)
            {
                foreach (var area in room.groups)
                {
                    var roomSel = RoomGroupSelection.GetResult(area, room, true);
                    
                    foreach(var mesh in updatedMesh)
                    {
                        if (roomSel.related.Contains(mesh))
                        {
                            area.AddToGroup(mesh);
                        }

                        // This check runs after the add. A mesh listed as both related and
                        // unrelated or denied therefore ends up removed.
                        if (roomSel.unrelated.Contains(mesh) || roomSel.denied.Contains(mesh))
                        {
                            area.RemoveFromGroup(mesh);
                        }
                    }
                }
            }
        }

        // NOTE: This function was copied from the previous method...
        // to fetch all explicit selections from the object and select them again...
        static void TryRetainExplicitSelection(
            IEnumerable<AreaMesh>       resolvedMeshes       , 
            ExplicitSideSelections      explicitSelection
        )
        {
            // Null is the default and means there are no explicit selections to reapply.
            if (explicitSelection == null) 
                return;

            foreach (var mesh in resolvedMeshes)
            {
                var list = explicitSelection.GetExplicitArea(mesh);
                if (list == null) 
                    continue;
                    
                foreach (var wanted in list)
                {
                    var oldGroup = mesh.GetConfictGroup(wanted);
                    // Runs after automatic resolution. A wanted group is applied only when nothing
                    // conflicts or when it outranks the conflicting group.
                    if (oldGroup == null || wanted.IsPriorityThan(oldGroup))
                    {
                        mesh.AddGroup(wanted);
                    }
                }
            }
        }

        // Used by editor, to update all mesh when they are needed to be fixed.
        public static void ResolveAllUpdatedMesh()
        {
            // No explicit selections are passed, so only automatic resolution applies. The
            // returned groups are discarded.
            ResolveMeshGroups(
                MainSystem.recentUpdatedArea.PopulateForUpdatesAreaMeshes()
                );
        }
    }
}
