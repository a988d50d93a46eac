/*
 * Computes which area meshes around one room the given area group's measurement rules select.
 * GetResult records the group, the room's floor mesh and whether the group is being selected or
 * deselected, then Evaluate runs. Evaluate splits the room's surrounding wall sides into perimeter
 * walls and included walls, the latter being walls that also bound another room already in the
 * group. It sorts their faces and openings into related, unrelated and excludedIncludeType by the
 * group's measurement type, and adds ceiling, unusable area, columns and stairs. Meshes claimed by
 * higher-priority groups of the same layer are then moved to denied, and related meshes still held
 * by other groups are listed in overriden.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule
{
    public sealed class RoomGroupSelection
    {
        /// <summary>
        /// Cap on the wall height used to judge openings. An opening is dominant when it is taller
        /// than half of the lower of this cap and the wall's internal height.
        /// </summary>
        private const float OPENING_MINIMUM = 2.75f;

        public AreaGroup selectingGroup { get; internal set; }

        public AreaMesh selected { get; internal set; }

        /// <summary>
        /// True when the group is being applied to the room. False sends included walls through the
        /// deselect branch of HandleIncludedWall.
        /// </summary>
        private bool isSelecting;

        /// <summary>
        /// Meshes the group should take. Before the result is returned, meshes denied by other
        /// groups and nulls are removed.
        /// </summary>
        public HashSet<AreaMesh> related { get; internal set; }
        public HashSet<AreaMesh> unrelated { get; internal set; }
        /// <summary>
        /// Faces and openings of included walls whose inclusion is EXCLUDE. ExplicitSideSelections
        /// uses this set to strip groups from such meshes.
        /// </summary>
        public HashSet<AreaMesh> excludedIncludeType { get; private set; }

        //Selected sides for external room
        private HashSet<AreaMesh> relatedExternalSide;

        /// <summary>
        /// Meshes removed from related because another group in the layer has priority over them.
        /// </summary>
        public HashSet<AreaMesh> denied { get; internal set; }

        /// <summary>
        /// Maps each other group that conflicts on a related mesh to the related meshes it
        /// conflicts on.
        /// </summary>
        public Dictionary<AreaGroup, HashSet<AreaMesh>> overriden { get; internal set; }

        private MeasurementType measurementType;

        private RoomGroupSelection()
        {
        }

        /// <summary>
        /// The only way to get an instance, since the constructor is private. Every instance is
        /// returned with its sets already evaluated.
        /// </summary>
        public static RoomGroupSelection GetResult(AreaGroup areaGroup, AreaMesh selected, bool isSelecting = true)
        {
            var result = new RoomGroupSelection
            {
                isSelecting = isSelecting, selectingGroup = areaGroup, selected = selected
            };
            result.Evaluate();
            return result;
        }

        private Inclusion includedWallType => measurementType.includedWalls;
        private Inclusion includedDoorType => measurementType.includedDoors;
        private Inclusion includeWindowType => measurementType.includedWindow;

        private void Evaluate()
        {
            // All sets are created before any early return. Callers therefore get empty sets
            // rather than null when the mesh is not a room's or the group has no measurement type.
            overriden = new Dictionary<AreaGroup, HashSet<AreaMesh>>();
            relatedExternalSide = new HashSet<AreaMesh>();

            denied = new HashSet<AreaMesh>();
            related = new HashSet<AreaMesh>();
            unrelated = new HashSet<AreaMesh>();

            excludedIncludeType = new HashSet<AreaMesh>();


            if (selected.sceneElement == null)
            {
                return;
            }

            if (!selected.sceneElement.IsRoom)
            {
                return;
            }


            var type = selectingGroup.areaType;
            if (type == null)
            {
                return;
            }

            measurementType = type.measurementType;
            if (measurementType == null)
            {
                return;
            }

            var perimeterWalls = GetGroupPerimeterWalls(selectingGroup);

            var externalPerimeterWalls = new HashSet<Wall>(selected.sceneElement.floor.GetPerimeterWalls());
            var alteredRoom = selected.sceneElement.floor;

            // A perimeter wall of this room is treated as included when it is also a perimeter
            // wall of another room mesh in the group. Example: if rooms R1 and R2 are both in the
            // group and share wall W, then evaluating R1 treats W as included while R1's other
            // walls stay perimeter.
            var externalExlcudedPerimeterWalls = new HashSet<Wall>();
            foreach (var perimWall in externalPerimeterWalls)
            {
                foreach (var keyPair in perimeterWalls)
                {
                    // The selected mesh itself is skipped, so a room never excludes its own walls.
                    if (keyPair.Key == selected)
                    {
                        continue;
                    }

                    if (keyPair.Value.Contains(perimWall))
                    {
                        externalExlcudedPerimeterWalls.Add(perimWall);
                    }
                }
            }


            //Surrounding Enumeration Sides
            foreach (var iteratedSide in alteredRoom.GetSurroundingSides())
            {
                if (iteratedSide == null)
                {
                    continue;
                }

                var alteredWall = iteratedSide.wall;

                var isPerimeter = !externalExlcudedPerimeterWalls.Contains(alteredWall);

                // The face of the same wall that looks away from this room, taken as the main side
                // of the opposite wall vector.
                var externalSide = iteratedSide.GetWallVec().otherWay.GetWallSide(WallVec.WallSideType.Main);
                if (isPerimeter)
                {
                    HandlePerimeterWalls(alteredWall, iteratedSide, externalSide);
                }
                else
                {
                    HandleIncludedWall(alteredWall, isSelecting, iteratedSide, externalSide);
                }
            }

            if (measurementType.lowHeadHeight == Inclusion.INCLUDE)
            {
                related.Add(alteredRoom.ceilingAreamesh);
            }

            // The unusable area is taken under every columns setting except EXCLUDE_UNUSABLE.
            if (measurementType.columns != Inclusion.EXCLUDE_UNUSABLE)
            {
                related.Add(alteredRoom.unusableAreaMesh);
            }

            AddObjectSelection(alteredRoom,
                measurementType.columns,
                measurementType.stairs,
                related);

            // Conflicts are removed before overrides are found, so denied meshes never appear in
            // overriden.
            RemoveConflicts();
            
            related.RemoveNull();
            FindOverridenSelection(selectingGroup);
        }

        private void HandlePerimeterWalls(Wall wall, WallSide side, WallSide otherSide)
        {
            AddWallOpenings(related,
                wall,
                side,
                otherSide,
                measurementType.perimeterDoors,
                measurementType.perimeterWindows);
            // For wall faces, MIDDLE takes the room-facing side and OUTSIDE takes both faces,
            // marking the outer one as external. Other values add no wall face.
            var type = measurementType.perimeterWalls;
            if (type == SideType.MIDDLE || type == SideType.OUTSIDE)
            {
                related.Add(side.areaMesh);
            }
            if (type == SideType.OUTSIDE)
            {
                AddRelatedExternal(otherSide.areaMesh);
            }
        }

        private void HandleIncludedWall(Wall wall, bool isSelecting, WallSide selectingSide, WallSide externalSide)
        {
            if (isSelecting)
            {
                // INCLUDE takes both faces of the shared wall and EXCLUDE records both as
                // excluded. Any other value leaves them to the unrelated pass below.
                if (includedWallType == Inclusion.INCLUDE)
                {
                    related.Add(selectingSide.areaMesh);
                    AddRelatedExternal(externalSide.areaMesh);
                }
                else if (includedWallType == Inclusion.EXCLUDE)
                {
                    excludedIncludeType.Add(selectingSide.areaMesh);
                    excludedIncludeType.Add(externalSide.areaMesh);
                }

                // Openings are scanned twice over the same wall. Doors and windows set to INCLUDE
                // join related, and those set to EXCLUDE join excludedIncludeType.
                AddIncludedOpening(related,
                    wall,
                    measurementType.includedDoors,
                    measurementType.includedWindow,
                    Inclusion.INCLUDE);
                
                AddIncludedOpening(excludedIncludeType,
                    wall,
                    measurementType.includedDoors,
                    measurementType.includedWindow,
                    Inclusion.EXCLUDE);


                // Every face and opening side of this wall not already in related is listed as
                // unrelated.
                GetUnrelatedSides(related, unrelated, wall, selectingSide, externalSide);
            }
            else
            {
                // Deselecting applies the perimeter rules with the faces swapped, so the other
                // room's face is treated as the inner one, and the results go into unrelated
                // instead of related.
                AddAcquiredSides(unrelated, measurementType.perimeterWalls, externalSide, selectingSide);

                AddWallOpenings(unrelated,
                    wall,
                    externalSide,
                    selectingSide,
                    measurementType.perimeterDoors,
                    measurementType.perimeterWindows);

                // The roles are reversed here: any face or opening side of the wall not placed in
                // unrelated is added to related.
                GetUnrelatedSides(unrelated, related, wall, selectingSide, externalSide);
            }
        }


        private static void AddAcquiredSides(HashSet<AreaMesh> set,
            SideType sideType,
            WallSide selectingSide,
            WallSide externalSide)
        {
            // Same rule as for wall faces in HandlePerimeterWalls: MIDDLE takes selectingSide,
            // OUTSIDE takes both.
            if (sideType == SideType.MIDDLE || sideType == SideType.OUTSIDE)
            {
                set.Add(selectingSide.areaMesh);
            }

            if (sideType == SideType.OUTSIDE)
            {
                set.Add(externalSide.areaMesh);
            }
        }
        
        private static void GetUnrelatedSides(
            HashSet<AreaMesh> related,
            HashSet<AreaMesh> unrelated, 
            Wall wall, 
            WallSide selectingSide, 
            WallSide externalSide)
        {
            if (!related.Contains(selectingSide.areaMesh))
            {
                unrelated.Add(selectingSide.areaMesh);
            }

            if (!related.Contains(externalSide.areaMesh))
            {
                unrelated.Add(externalSide.areaMesh);
            }

            foreach (var opening in wall.openings)
            {
                foreach (var openingSide in opening.oSides)
                {
                    if (!related.Contains(openingSide.areaMesh))
                    {
                        unrelated.Add(openingSide.areaMesh);
                    }
                }
            }
        }

        private void FindOverridenSelection(AreaGroup areaGroup)
        {
            // Runs over the final related set, after denied meshes were removed.
            foreach (var thisMesh in related)
            {
                var conflictGroup = thisMesh.GetConfictGroup(areaGroup);

                if (conflictGroup == null)
                {
                    continue;
                }

                HashSet<AreaMesh> conflictMeshes;
                if (!overriden.TryGetValue(conflictGroup, out conflictMeshes))
                {
                    conflictMeshes = new HashSet<AreaMesh>();
                    overriden.Add(conflictGroup, conflictMeshes);
                }

                conflictMeshes.Add(thisMesh);
            }
        }

        private void RemoveConflicts()
        {
            FindDeniedMesh();

            foreach (var deny in denied)
            {
                related.Remove(deny);
            }
        }
        
        private void FindDeniedMesh()
        {
            // Only groups of the same layer are compared, and order decides priority, with the
            // smaller order winning.
            var labels = selectingGroup.GetOtherAreaFromLayer();
            foreach (var group in labels)
            {
                // A group with lower order keeps every mesh it already has, and those meshes are
                // removed from this selection.
                if (group.order < selectingGroup.order)
                {
                    foreach (var adjacent in group.allMeshes)
                    {
                        if (related.Contains(adjacent))
                        {
                            denied.Add(adjacent);
                        }
                    }
                    
                    continue;
                }

                // A group with equal order keeps only the outer faces this selection reached, so
                // inner faces can still be taken. Groups with higher order block nothing.
                if (group.order == selectingGroup.order)
                {
                    foreach (var adjacent in group.allMeshes)
                    {
                        if (relatedExternalSide.Contains(adjacent))
                        {
                            denied.Add(adjacent);
                        }
                    }
                }
            }
        }

        private void AddWallOpenings(HashSet<AreaMesh> set,
            Wall wall,
            WallSide inside, 
            WallSide outside,
            SideType doorType,
            SideType windowType)
        {
            // INSIDE means no openings of that kind are added to the set.
            var isDoor = doorType != SideType.INSIDE;
            var isWindow = windowType != SideType.INSIDE;

            // Example: a wall of internal height 2.4 gives a threshold of 1.2, so a 2.1 tall door
            // is dominant and a 1.0 tall window is not. A 3.0 wall is capped at 2.75, giving
            // 1.375.
            var height = Mathf.Min(wall.internalHeight, OPENING_MINIMUM);
            var minimumHeight = height / 2f;

            foreach (var opening in wall.openings)
            {
                var op = opening.GetOpeningSide(inside);
                var am = op.areaMesh;

                var am2 = opening.GetOpeningSide(outside).areaMesh;
                var isDominant = op.opening.Height() > minimumHeight;

                // Door rules are tried first. An opening reaches the window branch only when the
                // door branch does not apply.
                if (isDoor && opening.isDoor)
                {
                    AddOpeningSide(set, doorType, isDominant, am, am2);
                }
                else if (isWindow && opening.isWindow)
                {
                    AddOpeningSide(set, windowType, isDominant, am, am2);
                }

                // An outer opening side that ended up in the set is marked external, so
                // FindDeniedMesh can deny it to equal-order groups.
                if (set.Contains(am2))
                {
                    relatedExternalSide.Add(am2);
                }
            }
        }

        private static void AddOpeningSide(HashSet<AreaMesh> set, SideType type, bool isDominant, AreaMesh inside, AreaMesh outside)
        {
            // && binds before ||, so DOMINANT adds the inner side only for a dominant opening,
            // while MIDDLE and OUTSIDE add it regardless.
            if (type == SideType.MIDDLE || type == SideType.OUTSIDE || type == SideType.DOMINANT && isDominant)
            {
                set.Add(inside);
            }

            if (type == SideType.OUTSIDE)
            {
                set.Add(outside);
            }
        }

        private static void AddIncludedOpening(HashSet<AreaMesh> set,
            Wall wall, 
            Inclusion doorType, 
            Inclusion windowType,
            Inclusion inclusionType)
        {
            foreach (var opening in wall.openings)
            {
                var isItem = false;

                if (doorType == inclusionType && opening.isDoor)
                {
                    isItem = true;
                }
                else if (windowType == inclusionType && opening.isWindow)
                {
                    isItem = true;
                }

                if (!isItem)
                {
                    continue;
                }

                // Both sides of a matching opening are added, unlike AddOpeningSide, which chooses
                // sides by side type.
                foreach (var os in opening.oSides)
                {
                    set.Add(os.areaMesh);
                }
            }
        }

        private void AddRelatedExternal(AreaMesh externalSide)
        {
            // Also recorded as external, so equal-order groups can claim it through
            // FindDeniedMesh.
            related.Add(externalSide);
            relatedExternalSide.Add(externalSide);
        }

        private static void AddObjectSelection(
            ArchRoom archRoom,
            Inclusion columnInclusion,
            Inclusion stairInclusion,
            HashSet<AreaMesh> positives)
        {
            // Walks the storey's linked object list and keeps only objects whose room is this one.
            for (var obj = archRoom.storey.firstObject; obj != null; obj = obj.nextInStorey)
            {
                if (obj.GetRoom() != archRoom)
                {
                    continue;
                }

                var column = obj.GetColumn();
                if (column != null)
                {
                    if (columnInclusion == Inclusion.INCLUDE)
                    {
                        positives.Add(column.areaMesh);
                    }

                    // A column is never considered as stairs, whatever the stair setting.
                    continue;
                }


                var stairs = obj.GetStairs();
                if (stairs != null && stairInclusion == Inclusion.INCLUDE)
                {
                    positives.Add(stairs.areaMesh);
                }
            }
        }


        private static Dictionary<AreaMesh, HashSet<Wall>> GetGroupPerimeterWalls(AreaGroup areaGroup)
        {
            var perimeterWalls = new Dictionary<AreaMesh, HashSet<Wall>>();
            // Maps only meshes of rooms, each keyed by the mesh, to the perimeter walls of its
            // room's floor.
            foreach (var areaMesh in areaGroup.allMeshes)
            {
                if (areaMesh.sceneElement == null)
                {
                    continue;
                }

                if (!areaMesh.sceneElement.IsRoom)
                {
                    continue;
                }

                var walls = new HashSet<Wall>(areaMesh.sceneElement.floor.GetPerimeterWalls());
                perimeterWalls.Add(areaMesh, walls);
            }

            return perimeterWalls;
        }
    }
}
