/*
 * Represents the pair of dimension lines shown for one room in the sketch: a horizontal line along
 * world right and a vertical one along world forward. Create builds both as selectable, movable
 * line widgets under the sketch's widget holder and registers them with the sketch; Clean destroys
 * them again. The retain flag, cleared for a whole list by Refresh, decides whether
 * GenerateRoomDimensions keeps an instance on its next rebuild. An extension method attaches a
 * measure view for the dimensions.
 */
using System.Collections.Generic;
using UnityEngine;
using Walkthrough2D.Sketch;

namespace Walkthrough2D {

    public class RoomDimensions : BaseComponent
    {
        /// <summary>
        /// Defaults to false; GenerateRoomDimensions destroys any instance whose flag is false when
        /// it rebuilds.
        /// </summary>
        public bool retain;
        public RoomReference roomReference;
        public LineWidget verticalLineWidget { get; private set; }
        public LineWidget horizontalLineWidget { get; private set; }

        public Sketch.HandleWidget linesHandleWidget { get; private set; }

        #region Create & Clean

        public static RoomDimensions Create(RoomReference roomReference, Sketch.SketchStructure sketcher,
             List<Vector3> hPts, List<Vector3> vPts, List<WallVec> hEndWalls, List<WallVec> vEndWalls)
        {
            var roomDimensions = BaseEntity.AddComponent<RoomDimensions>(BaseEntity.Create());
            roomDimensions.roomReference = roomReference;
            roomDimensions.horizontalLineWidget = roomDimensions.CreateLineWidget(sketcher, hPts, hEndWalls, Vector3.right);
            roomDimensions.verticalLineWidget = roomDimensions.CreateLineWidget(sketcher, vPts, vEndWalls, Vector3.forward);

            return roomDimensions;
        }

        /// <summary>
        /// pts and wallVecs each need at least two entries: the line's start and end points and the
        /// walls at those ends.
        /// </summary>
        public LineWidget CreateLineWidget(Sketch.SketchStructure sketcher, List<Vector3> pts, List<WallVec> wallVecs, Vector3 dir)
        {
            var length = (pts[1] - pts[0]).magnitude;
            var holder = sketcher.widgetHolder.transform;

            var lw = LineWidget.Create(pts[0], pts[1], dir, wallVecs[0], wallVecs[1]);
            lw.go.transform.SetParent(holder);
            lw.go.transform.localPosition = Vector3.zero;

            if (dir == Vector3.forward)
                lw.collider.size = new Vector3(0.3f, 0.05f, length);
            else lw.collider.size = new Vector3(length, 0.05f, 0.3f);

            lw.AddSelectableHandleOnStructure(sketcher);
            lw.GetSelectable().accordionInfo = Selectable.defaultAccordionInfo;
            // Selection and moving are attached as separate selectables, both bound to this
            // instance.
            lw.entity.AddSelectable(new Sketch.SelectLineWidget(this, lw));
            lw.entity.AddSelectable(new Sketch.MoveLineWidget(lw, this.roomReference, this));
            sketcher.widgets.Add(lw);

            return lw;
        }

        public void Clean()
        {
            // Each part is null-checked because the single-line destroy methods below set their
            // property to null.
            if (verticalLineWidget != null)
            {
                verticalLineWidget.Destroy();
                Object.Destroy(verticalLineWidget.go);
            }
            if (horizontalLineWidget != null)
            {
                horizontalLineWidget.Destroy();
                Object.Destroy(horizontalLineWidget.go);
            }
            if (linesHandleWidget != null)
            {
                Object.Destroy(linesHandleWidget.go);
            }
        }
        #endregion

        public static void Refresh(List<RoomDimensions> roomDimensions)
        {
            foreach(var rmDim in roomDimensions)
            {
                rmDim.retain = false;
            }
        }

        public void DestroyHorizontalLineWidget()
        {
            // Nulling the property makes a later Clean skip this line; its GameObject is not
            // destroyed here.
            horizontalLineWidget.Destroy();
            horizontalLineWidget = null;
        }

        public void DestroyVerticalLineWidget()
        {
            verticalLineWidget.Destroy();
            verticalLineWidget = null;
        }
    }

    public static class RoomDimensionsExtension
    {
        public static void AddMeasureView(this RoomDimensions roomDimensions, Sketch.SketchStructure sketcher)
        {
            var measureView = roomDimensions.entity.GetComponent<MeasureView>();
            if (measureView == null)
                measureView = roomDimensions.entity.AddComponent<MeasureView>();
            // A MeasureView already on the entity is reused, but its measurable is replaced on
            // every call.
            measureView.measurable = new RoomDimensionsMeasurable(sketcher, roomDimensions);
        }
    }

}
