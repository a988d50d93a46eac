/*
 * Drags a room dimension line across its room. Each move pins the drag point to the line's own
 * height and asks the room reference for the wall-to-wall end points through that point along the
 * line's direction. The new ends are applied only when the point and both ends lie inside the
 * room's flat mesh. The first move removes the dimension line running the other way. Stopping
 * reselects the room and marks both the line widgets and the dimensions for rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveLineWidget : IMovable
    {
        private RoomReference _roomRef;
        private RoomDimensions _roomDimensions;
        private LineWidget _line;

        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }

        public MoveLineWidget(LineWidget line, RoomReference roomRef, RoomDimensions roomDimensions)
        {
            _line = line;
            _roomRef = roomRef;
            _roomDimensions = roomDimensions;
        }

        public void Move(Vector3 position, W2DStructure structure)
        {
            SketchStructure sketcher = structure as SketchStructure;
            SetLineEndPoints(position, sketcher);
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure structure)
        {
            SketchStructure sketcher = structure as SketchStructure;
            initialWorldClickPosition = sketcher.input.clickCurrentWorldPosition;
            // Only the two axis directions are handled, so a line with any other direction removes
            // neither perpendicular widget.
            if (_line.direction == Vector3.right)
            {
                _roomDimensions.DestroyVerticalLineWidget();
            }
            else if (_line.direction == Vector3.forward)
            {
                _roomDimensions.DestroyHorizontalLineWidget();
            }
        }

        public void OnStop(Vector3 position, W2DStructure structure)
        {
            SketchStructure sketcher = structure as SketchStructure;
            SetLineEndPoints(position, sketcher);
            // The selection is replaced with the room itself, so the dragged line is no longer the
            // selected object once the drag ends.
            sketcher.selectedObjects.Clear();
            sketcher.selectedObjects.Add(_roomRef.GetSelectable());
            sketcher.isLineWidgetDirty = true;
            sketcher.isDimensionsDirty = true;
        }

        private void SetLineEndPoints(Vector3 position, SketchStructure sketcher)
        {
            Vector3 centre = position;
            // The height comes from the line's start point, so the dimension keeps its drawn level
            // whatever the drag height. The room-mesh test below still uses the raw position.
            centre = new Vector3(centre.x, _line.startPt.y, centre.z);
            // Outside the room nothing changes, so the line stays at its last accepted spot.
            if (!_roomRef.archRoom.IsPointInFlatMesh(position)) return;

            _roomRef.GetDimensionLineEndPoints(out List<Vector3> lineEnds, out List<WallVec> lineWalls, centre, _line.direction);
            if (!_roomRef.archRoom.IsPointInFlatMesh(lineEnds[0]) || !_roomRef.archRoom.IsPointInFlatMesh(lineEnds[1])) return;

            _line.UpdateLine(lineEnds[0], lineEnds[1], _line.direction, lineWalls[0], lineWalls[1]);

            // The accepted centre is stored per direction as the room's last known good position:
            // right for the horizontal line, forward for the vertical one.
            if (_line.direction == Vector3.right)
            {
                _roomRef.hLineLastKnownGoodPos = centre;
            }
            else if (_line.direction == Vector3.forward)
            {
                _roomRef.vLineLastKnownGoodPos = centre;
            }

            sketcher.isDimensionsDirty = true;
        }
    }
}
