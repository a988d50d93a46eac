/*
 * Creates the empty GameObjects that hold each kind of 2D element of a W2DStructure and stores
 * them on the structure. Every holder except globalHolder also goes into structure.holders through
 * Add. In preview mode the room holder is built without rooms, and Create2DRooms fills it instead.
 * Walls are drawn into the wall holder last, and only when the constructor allowed it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D
{
    public class CreateHolders : IGenerateWalkthrough2D
    {
        private readonly string _globalHolderName;

        private W2DStructure targetStructure;

        private bool willCreateWalls;
        private bool willCreateRooms;

        public CreateHolders(string globalHolderName, bool willCreateWalls = true, bool willCreateRooms = true) {
            this.willCreateWalls = willCreateWalls;
            this.willCreateRooms = willCreateRooms;
            _globalHolderName = globalHolderName;
        }

        public void Generate(W2DStructure structure)
        {
            bool preview = MainSystem.shared.preview.isOnPreviewMode;

            targetStructure = structure;

            //Initialize holders list
            structure.globalHolder = new GameObject(_globalHolderName);
            // A new list is made on each run, so holders from an earlier Generate are not carried
            // over.
            structure.holders = new List<GameObject>();

            // Rooms are created with the holder only outside preview; in preview, 2D rooms are
            // added just below.
            structure.roomHolder = Add(RoomReference.CreateHolderAndRooms(structure.rooms, willCreateRooms && !preview));
            if (willCreateRooms && preview) {
                RoomReference.Create2DRooms(structure.roomHolder.transform, structure.rooms);
            }

            structure.wallGhostsHolder = Add("WallGhosts");
            structure.wallHolder = Add(WallReference.CreateWallHolder());

            structure.doorHolder = Add(DoorReference.CreateDoorHolder(structure.doors));
            
            structure.windowHolder = Add(WindowReference.CreateWindowHolder(structure.windows));

            structure.openingHolder = Add(EmptyOpeningReference.CreateEmptyOpenings(structure.openings));

			structure.roomLabelHolder = Add(RoomLabel.CreateRoomNameHolder());
			structure.floorNameHolder = Add(FloorName.CreateFloorNameHolder());

            structure.widgetHolder = Add (Sketch.HandleWidget.CreateWidgetHolder());

            structure.measurementHolder = Add("MeasurementHolder");
            structure.alignmentHolder = Add("AlignmentHolder");
			structure.roomLabel3DHolder = Add(RoomLabel.CreateRoomName3DHolder());

            // Create Wall
            if (willCreateWalls) {
                WallReference.DrawWalls(structure.walls, structure.wallHolder.transform);
            }      
        }

        /// <summary>
        /// Named empty holder, registered like any other.
        /// </summary>
        GameObject Add(string name)
        {
            return Add(new GameObject(name));
        }

        GameObject Add(GameObject holder)
        {
            // Relies on targetStructure, which Generate sets before its first Add call.
            targetStructure.holders.Add(holder);
            return holder;
        }
    }
}
