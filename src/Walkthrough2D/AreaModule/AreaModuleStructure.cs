/*
 * State shared by the area mode's generator and runner steps. It holds transition flags, highlight
 * bookkeeping, collider lookup tables that DrawElements fills during generation, and the lines and
 * meshes that DrawElements destroys when cleaning.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;
using Walkthrough2D.AreaModule;

namespace Walkthrough2D.AreaModule
{
    public class AreaModuleStructure: W2DStructure
    {
        internal bool isTransitioningWhileActive;
        internal bool isTransitionAnimated;
        internal bool isTransitioning;

        internal Vector3 aerialViewPos;

        internal Area2DElements elements;
        internal HighlightGenerator highlighter2D;
        internal Dictionary<Collider, ObjectInfo> columnColliders;
        internal Dictionary<Collider, ArchRoom> unusableAreaCollider;
        /// <summary>
        /// Maps each collider DrawElements creates for walls, opening sides, floating bays, stairs,
        /// room floors and ceilings back to its AreaMesh.
        /// </summary>
        internal Dictionary<Collider, AreaMesh> raycastableMeshColliders;

        internal HashSet<AreaMesh> drawableAreaMesh;
        internal HashSet<RawOpening> rawOpenings;

        internal AreaSideBar sideBar;
        internal HashSet<AreaElement> hasSelected;
        internal HashSet<AreaElement> hasDeselected;
        internal HashSet<AreaGroup> needEntryUpdates;
        /// <summary>
        /// Meshes instantiated during generation; DrawElements destroys every one and clears the
        /// list on clean.
        /// </summary>
        internal List<Mesh> createdMesh;

        internal VectorLine wallLines, openingLines;
    }
}
