/*
 * Rebuilds the set of 3D room labels for a W2DStructure. Generate and CleanAndCreateAll first
 * destroy every label already held in structure.roomLabels3D, then create one label per room
 * through CreateRoomName, which parents each label under structure.roomLabel3DHolder and appends
 * it to that same list. When layer forcing is on, each creation also moves the whole holder
 * hierarchy onto the global holder's layer.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Transform = UnityEngine.Transform;
using Walkthrough2D.Sketch;

namespace Walkthrough2D
{
    
    class CreateRoomLabels3D : IGenerateWalkthrough2D
    {
        public CreateRoomLabels3D(bool forceLayerName = false)
        {
            _forceLayerName = forceLayerName;
        }
        
        public void Generate(W2DStructure structure)
        {
            CleanAndCreateAll(structure, structure.rooms);
        }
        
        /// <summary>
        /// Static, so the value passed to the most recently constructed instance also governs the
        /// static CleanAndCreateAll and CreateRoomName calls.
        /// </summary>
        private static bool _forceLayerName;

        public static void CleanAndCreateAll(W2DStructure structure, List<RoomReference> rooms)
        {
            var tf = structure.roomLabel3DHolder.transform;
            
            //Remove Existing RoomLabel
            var labels = structure.roomLabels3D;
            if (labels.Count > 0)
            {
                // Each slot's game object is destroyed and the slot nulled before the list is
                // cleared, leaving it empty for the rebuild below.
                var count = labels.Count;
                for (int i = 0; i < count; i++)
                {
                    GameObject.Destroy(labels[i].entity.GetGameObject());
                    labels[i] = null;
                }
                labels.Clear();
            }
            
            var count2 = rooms.Count;
            for (var i = 0; i < count2; i++)
            {
                // The ArchRoom is looked up on the main object that CameraController resolves for
                // the room's game object; a room without one yields null and is skipped.
                CreateRoomName(CameraController.GetMainObject(rooms[i].entity.GetGameObject()).GetComponent<ArchRoom>(), structure);
            }
        }
        
        public static void CreateRoomName(ArchRoom room, W2DStructure structure)
        {
            if (room == null)
            {
                return;
            }
            var label = RoomLabel.CreateRoomLabels(room, structure.camera, structure.roomLabel3DHolder.transform,
                structure, true, true, true, true);
            if (_forceLayerName)
            {
                label.Refresh();
                // GetComponentsInChildren includes the holder itself and inactive children, and it
                // re-layers every label under the holder, not only the one just created.
                var values = structure.roomLabel3DHolder.GetComponentsInChildren<Transform>(true);
                var count = values.Length;
                for (var i = 0; i < count; i++)
                {
                    values[i].gameObject.layer = structure.globalHolder.layer;
                }
            }
            structure.roomLabels3D.Add(label);
        }
    }
}
