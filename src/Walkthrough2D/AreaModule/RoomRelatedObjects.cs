/*
 * Gathers the area meshes tied to one room into category sets plus one combined set. Populate
 * clears every set, then adds the optional floor mesh and the room's perimeter wall sides with
 * their openings on both faces. It next adds storey objects in the room (optionally every storey
 * column) and the room's ceiling and unusable meshes. Each mesh put in a category also lands in
 * the combined set, and outer-face meshes are also recorded as external. The sets hold results
 * only after Populate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.AreaModule
{
    public sealed class RoomRelatedObjects
    {
        public ArchRoom archRoom { get; private set; }

        /// <summary>
        /// The union of every category plus the ceiling, unusable and optional floor meshes; as a
        /// HashSet it counts a mesh reached twice once.
        /// </summary>
        private HashSet<AreaMesh> allMesh = new HashSet<AreaMesh>();

        private HashSet<AreaMesh> _columns        = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _unusableAreas  = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _stairs         = new HashSet<AreaMesh>();

        private HashSet<AreaMesh> _perimeterWallSides     = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _perimeterOpenings      = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _perimeterDoors         = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _perimeterWindows       = new HashSet<AreaMesh>();
        private HashSet<AreaMesh> _externalSides          = new HashSet<AreaMesh>();

        public RoomRelatedObjects(ArchRoom room)
        {
            archRoom = room;
        }

        public IEnumerable<AreaMesh> all
        {
            get { return allMesh; }
        }
        
        public void Populate(bool includeFloor = false, bool includeStoreyColumns = false)
        {
            // Clearing all sets first makes each Populate call replace the previous results rather
            // than add to them.
            allMesh.Clear();
            _columns.Clear();
            _unusableAreas.Clear();
            _stairs.Clear();
            _perimeterWallSides.Clear();
            _perimeterOpenings.Clear();
            _perimeterDoors.Clear();
            _perimeterWindows.Clear();
            _externalSides.Clear();
            
            if(includeFloor)
                allMesh.Add(archRoom.floorAreaMesh);

            AddPerimeterSides();
            AddObjects(includeStoreyColumns);
            AddRoomMeshes();

            // Only the combined set goes through RemoveNull; the category sets are left as filled.
            allMesh.RemoveNull();
        }


        //===============================================================================
        // Structures in room...
        public IEnumerable<AreaMesh> columns      { get { return _columns;        } }
        public IEnumerable<AreaMesh> unusable     { get { return _unusableAreas;  } }
        public IEnumerable<AreaMesh> stairs       { get { return _stairs;         } }
        
        // Scan for inner objects that reside in same room...
        // such as column, stairs, unusable, etc.
        private void AddObjects(bool includeStoreyColumns)
        {
            var storey = archRoom.storey;
            if (storey == null)
                return;
            
            // Walks the storey's linked list of objects until nextInStorey is null.
            for (var obj = storey.firstObject; obj != null; obj = obj.nextInStorey)
            {
                var room = obj.GetRoom();
                var stair = obj.GetStairs();
                // This check runs before the room test, so stairs whose ceiling hole belongs to
                // this room add their hole mesh even when the stairs stand in another room.
                if (stair && stair.ceilingHole != null && stair.ceilingHole.archRoom == archRoom)
                {
                    AddMesh(_stairs, stair.holeMesh);
                }

                // Objects from other rooms add only their column, and only when
                // includeStoreyColumns is set.
                if (room != archRoom)
                {
                    if (includeStoreyColumns && obj.GetColumn() != null)
                        AddMesh(_columns, obj.GetColumn().areaMesh);
                    continue;
                }
                
                // 1. Column
                var column = obj.GetColumn();
                if (column != null)
                {
                    AddMesh(_columns, column.areaMesh);
                }
                
                // 2. Stairs
                if (stair != null)
                {
                    AddMesh(_stairs, stair.areaMesh);
                }
            }
        }

        public void AddRoomMeshes()
        {
            // A null list puts these meshes in the combined set only, not in any category.
            AddMesh(null, archRoom.ceilingAreamesh);
            AddMesh(null, archRoom.unusableAreaMesh);
        }
        
        //===============================================================================
        // Wall sides...
        //
        public IEnumerable<AreaMesh> perimeterWallSides { get { return _perimeterWallSides; } }
        
        // Scan for perimeter sides.
        private void AddPerimeterSides()
        {
            // Each side's outer face is the main side of the opposite wall vector.
            foreach (var wall in archRoom.GetSurroundingSides())
            {
                if (wall == null)
                    continue;
                    
                var otherWay = wall.GetWallVec().otherWay;
                var otherWallSide = otherWay.GetWallSide(WallVec.WallSideType.Main);
                AddPerimeterSides(wall.wall.openings, wall, otherWallSide);
            }
        }
        
        //===============================================================================
        // Openings at wall sides.
        //
        public IEnumerable<AreaMesh> perimeterOpenings    { get { return _perimeterOpenings;    } }
        public IEnumerable<AreaMesh> perimeterDoors       { get { return _perimeterDoors;       } }
        public IEnumerable<AreaMesh> perimeterWindows     { get { return _perimeterWindows;     } }
        public IEnumerable<AreaMesh> externalSides        { get { return _externalSides;        } }

        private void AddPerimeterSides(IEnumerable<Opening> openings, WallSide inside, WallSide outside)
        {
            // If either face is missing, nothing from that wall is added, its openings included.
            if(inside  == null ||
               outside == null)
                return;
                
            AddMesh(_perimeterWallSides, inside.areaMesh);
            // The outer face goes into perimeterWallSides and externalSides as well as the
            // combined set.
            AddExternalMesh(_perimeterWallSides, outside.areaMesh);

            foreach (var opening in openings)
            {
                var insideOpeningSide = opening.GetOpeningSide(inside);
                var isDoor = opening.isDoor;
                var isWindow = opening.isWindow;
                // An opening flagged as both door and window is added to both sets.
                if (insideOpeningSide)
                {
                    AddMesh(_perimeterOpenings, insideOpeningSide.areaMesh);
                    if (isDoor)
                    {
                        AddMesh(_perimeterDoors, insideOpeningSide.areaMesh);
                    }
                    if (isWindow)
                    {
                        AddMesh(_perimeterWindows, insideOpeningSide.areaMesh);
                    }
                }

                var outsideOpeningSide = opening.GetOpeningSide(outside);
                if (outsideOpeningSide)
                {
                    AddExternalMesh(_perimeterOpenings, outsideOpeningSide.areaMesh);
                    if (isDoor)
                    {
                        AddExternalMesh(_perimeterDoors, outsideOpeningSide.areaMesh);
                    }
                    if (isWindow)
                    {
                        AddExternalMesh(_perimeterWindows, outsideOpeningSide.areaMesh);
                    }
                }
            }
        }

        /// <summary>
        /// Adds to the given set and the combined set, and always to externalSides.
        /// </summary>
        private void AddExternalMesh(HashSet<AreaMesh> list, AreaMesh mesh)
        {
            AddMesh(list, mesh);
            _externalSides.Add(mesh);
        }

        private void AddMesh(HashSet<AreaMesh> list, AreaMesh mesh)
        {
            // Callers pass null for meshes that belong to no category.
            if(list != null)
                list.Add(mesh);
            
            allMesh.Add(mesh);
        }
    }
}
