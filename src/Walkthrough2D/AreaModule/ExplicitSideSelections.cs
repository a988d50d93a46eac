/*
 * Works out, for a set of area meshes checked against one room, which area groups each mesh
 * carries that the room's own group selection would not produce by itself. For each non-null mesh,
 * Find compares the mesh's groups with the groups of the room's floor mesh. A group the floor
 * lacks is recorded directly. A shared group is recorded only when RoomGroupSelection for that
 * group does not list the mesh as related. After each mesh, RemoveExcludedIncludeType strips
 * recorded groups from meshes that the group's selection excludes by include type, and
 * GetExplicitArea reads the accumulated map.
 */
using System.Collections.Generic;

namespace Walkthrough2D.AreaModule
{
    public sealed class ExplicitSideSelections
    {
        private ArchRoom archRoom;
        
        /// <summary>
        /// Maps a checked mesh to the groups recorded as explicit on it. A mesh gets an entry only
        /// when a group is first recorded for it, and the key stays even if later removals empty
        /// its set.
        /// </summary>
        private Dictionary<AreaMesh, HashSet<AreaGroup>> explicitElements = new Dictionary<AreaMesh, HashSet<AreaGroup>>();
        
        /// <summary>
        /// Scratch set reused for every checked mesh. PopulateTempAreas refills it, so the set it
        /// returns is valid only until its next call.
        /// </summary>
        private HashSet<AreaGroup> tempAreas = new HashSet<AreaGroup>();

        private ExplicitSideSelections() { }

        /// <summary>
        /// The only way to get an instance, since the constructor is private. The whole result is
        /// computed before it is returned.
        /// </summary>
        public static ExplicitSideSelections GetResult(ArchRoom targetRoom, IEnumerable<AreaMesh> toCheck)
        {
            var result = new ExplicitSideSelections { archRoom = targetRoom };
            result.Find(toCheck);
            return result;
        }
        
        /// <summary>
        /// Returns null both for a null mesh and for a mesh with nothing recorded. A mesh whose
        /// groups were all removed returns an empty set instead.
        /// </summary>
        public HashSet<AreaGroup> GetExplicitArea(AreaMesh areaMesh)
        {
            if (areaMesh == null)
            {
                return null;
            }

            HashSet<AreaGroup> groups = null;
            explicitElements.TryGetValue(areaMesh, out groups);
            return groups;
        }
        

        private void Find(IEnumerable<AreaMesh> toCheck)
        {
            foreach (var meshToCheck in toCheck)
            {
                if (meshToCheck == null)
                {
                    continue;
                }

                var toCheckGrps = meshToCheck.groups;
                // With no room or no floor mesh, every iteration skips and the map stays empty.
                var alteredRoom = archRoom;
                if (alteredRoom == null)
                {
                    continue;
                }

                var floorMesh = alteredRoom.floorAreaMesh;
                if (floorMesh == null)
                {
                    continue;
                }

                var roomAreas = floorMesh.groups;

                var roomGroups = PopulateTempAreas(roomAreas);
                
                TryFromIsolatedRoom(meshToCheck, roomGroups, toCheckGrps);
                TryFromIgnoredRoom(alteredRoom, meshToCheck, roomGroups, toCheckGrps);

                // Runs after every mesh over everything recorded so far, so groups recorded for
                // earlier meshes are checked again against this floor mesh.
                RemoveExcludedIncludeType(floorMesh);
            }
        }

        private void RemoveExcludedIncludeType(AreaMesh floorMesh)
        {
            // Collects the distinct groups across all meshes first, so each group's
            // RoomGroupSelection is computed once per pass even when many meshes carry it.
            var includedGroups = new HashSet<AreaGroup>();
            foreach (var areaIncluded in explicitElements)
            {
                foreach (var includedGroup in areaIncluded.Value)
                {
                    includedGroups.Add(includedGroup);
                }
            }

            foreach (var group in includedGroups)
            {
                var relatedSides = RoomGroupSelection.GetResult(group, floorMesh);

                foreach (var neededRemoval in relatedSides.excludedIncludeType)
                {
                    HashSet<AreaGroup> setAssignedAreas;
                    // Only meshes that already have an entry are touched. An excluded mesh with no
                    // entry is skipped rather than given one.
                    if (!explicitElements.TryGetValue(neededRemoval, out setAssignedAreas))
                    {
                        continue;
                    }

                    setAssignedAreas.Remove(group);
                }
            }
        }

        private void TryFromIsolatedRoom(
            AreaMesh element, 
            HashSet<AreaGroup> roomArea, 
            IEnumerable<AreaGroup> elementAreas)
        {
            // Example: mesh groups {A, B} and floor groups {B}. Only A is recorded here; B is left
            // to TryFromIgnoredRoom.
            foreach (var area in elementAreas)
            {
                if (!roomArea.Contains(area))
                {
                    AddExplicitElement(element, area);
                }
            }
        }

        private void TryFromIgnoredRoom(
            ArchRoom room, 
            AreaMesh element, 
            HashSet<AreaGroup> roomAreas, 
            IEnumerable<AreaGroup> elementAreas)
        {
            var result = new RoomRelatedObjects(room);
            result.Populate(includeStoreyColumns: false);

            foreach (var area in elementAreas)
            {
                
                // Only groups the floor shares are considered. For such a group, the mesh is
                // recorded when that group's selection around this room's floor does not count it
                // as related.
                if (roomAreas.Contains(area))
                {
                    if (!RoomGroupSelection.GetResult(area, room.floorAreaMesh).related
                        .Contains(element))
                    {
                        AddExplicitElement(element, area);
                    }
                }
            }
        }

        private HashSet<AreaGroup> PopulateTempAreas(IEnumerable<AreaGroup> areas)
        {
            tempAreas.Clear();
            foreach (var area in areas)
            {
                tempAreas.Add(area);
            }
            return tempAreas;
        }
        
        private void AddExplicitElement(AreaMesh mesh, AreaGroup area)
        {
            HashSet<AreaGroup> assignedAreas;
            // The set is created on the first group recorded for a mesh, and duplicate groups
            // collapse in it.
            if (!explicitElements.TryGetValue(mesh, out assignedAreas))
            {
                assignedAreas = new HashSet<AreaGroup>();
                explicitElements.Add(mesh, assignedAreas);
            }
            
            assignedAreas.Add(area);
        }
    }
}
