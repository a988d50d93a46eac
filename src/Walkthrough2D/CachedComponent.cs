/*
 * Component that stores direct references to an entity's other components and element references,
 * one public field per type: core, visibility, selection, wall, opening, door, room, window,
 * labels, storey, user, object, area and image. Any field left unassigned is null.
 */
using Walkthrough2D.AreaModule;

namespace Walkthrough2D
{
    internal class CachedComponent : BaseComponent
    {

        public CoreComponent core;
        public VisibleComponent visible;
        public Selectable selectable;
        public WallReference wallReference;

        /// <summary>
        /// 2D opening cache
        /// </summary>
        public RawOpening rawOpening2D;

        public EmptyOpeningReference openingReference;

        public DoorReference doorReference;

        public RoomReference roomReference;

        public WindowReference windowReference;

        public RoomLabel roomLabelReference;

        public FloorName floorNameReference;

        public UserReference userReference;

        public ObjectReference objectReference;

        public StoreyReference storeyReference;

        public ProceduralView proceduralView;

        public RoomLabelBase labelReference;

        public AreaElement areaElement;

        public ImageReference imageReference;
    }
}
