/*
 * Holds the minimap's generated state: references to objects, users and views, its holders, and
 * the current-room target with its dirty flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Minimap {
    public sealed class MinimapStructure : W2DStructure {
        internal List<ObjectReference> objs;
        internal UserReference user;
        internal List<UserReference> avatarUsers;
        /// <summary>
        /// Layer name passed to CreateCamera and SetAllLayers in MinimapController.
        /// </summary>
        public const string MINIMAP_LAYER = "Minimap";
        internal GameObject objHolder, userHolder;
        internal List<View2D> followingViews, minimapObjects;
        internal RoomReference currentRoomTarget;
        /// <summary>
        /// Set by MinimapController.UpdateCurrentRoom and cleared by UpdateRoomHighlight once the
        /// highlight is shown.
        /// </summary>
        internal bool isRoomTargetDirty;

        /// <summary>
        /// Every list starts empty, so generators and runners can add to them without null checks.
        /// user and the holders stay null until their generators run.
        /// </summary>
        public MinimapStructure() {
            walls = new List<WallReference>();
            rooms = new List<RoomReference>();
            doors = new List<DoorReference>();
            windows = new List<WindowReference>();
            openings = new List<EmptyOpeningReference>();
            objs = new List<ObjectReference>();
            roomLabels = new List<RoomLabel>();
            metricLabels = new List<MetricLabel>();
            imperialLabels = new List<ImperialLabel>();
            followingViews = new List<View2D>();
            minimapObjects = new List<View2D>();
            avatarUsers = new List<UserReference>();
        }
    }
}
