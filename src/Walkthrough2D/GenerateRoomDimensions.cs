/*
 * Rebuilds the pair of dimension lines for each selected room whenever the sketch marks its line
 * widgets dirty. Update first clears the retain flag on existing dimensions, unless the selection
 * is empty or is a single object carrying a Widget. DestroyRoomDimensions then drops every
 * dimension that is not retained, and CreateRoomDimensions builds a horizontal and a vertical line
 * for each selected room. The chosen intersection points are stored on the RoomReference, so later
 * rebuilds reuse them instead of searching again. The sketch structure is held in a field only
 * while one Update call runs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Walkthrough2D
{
    public class GenerateRoomDimensions : IUpdateWalkthrough2D
    {
        public void Update(W2DStructure structure)
        {
            // Assumes the structure is a SketchStructure; the helper methods read it through this
            // field.
            _sketcher = structure as Sketch.SketchStructure;

            if (!_sketcher.isLineWidgetDirty) return;

            // Calling Refresh more than once only sets the same flags again. Retain flags survive
            // only for an empty selection or for one object with a Widget component.
            if (_sketcher.selectedObjects.Count > 1)
                RoomDimensions.Refresh(_sketcher.roomDimensions);

            foreach (var so in _sketcher.selectedObjects)
            {
                if (so.entity.GetComponent<Sketch.Widget>() == null)
                    RoomDimensions.Refresh(_sketcher.roomDimensions);
            }
            // Destroy must run before Create, because new dimensions start with retain false and
            // would be removed in the same pass.
            DestroyRoomDimensions();
            CreateRoomDimensions();

            _sketcher.isLineWidgetDirty = false;
            _sketcher = null;
        }

        Sketch.SketchStructure _sketcher;

        void CreateRoomDimensions()
        {
            foreach (var selectable in _sketcher.selectedObjects)
            {
                var roomReference = BaseEntity.GetComponent<RoomReference>(selectable.entity);

                if (roomReference != null)
                {
                    // When stored points exist, each line goes through its own remembered point;
                    // otherwise both lines start from one shared valid point.
                    var pt = roomReference.GetValidStartPtOfDimensions();
                    var xDimIsectPt = roomReference.hasLastKnownGoodPoints ? roomReference.hLineLastKnownGoodPos : pt;
                    var yDimIsecPt = roomReference.hasLastKnownGoodPoints ? roomReference.vLineLastKnownGoodPos : pt;
                    List<Vector3> pointsX; List<Vector3> pointsY;
                    List<WallVec> wallVecsX; List<WallVec> wallVecsY;
                    roomReference.GetDimensionLineEndPoints(out pointsX, out wallVecsX, xDimIsectPt, Vector3.right);
                    roomReference.GetDimensionLineEndPoints(out pointsY, out wallVecsY, yDimIsecPt, Vector3.forward);

                    // First time only: the longer dimension stays, and the shorter one moves to
                    // where its perpendicular span is longest. For example, with X 6 long and Y 3
                    // long, the Y line is re-placed by sampling along the X line, and its end
                    // points are recomputed.
                    if (!roomReference.hasLastKnownGoodPoints)
                    {
                        var lengthX = (pointsX[1] - pointsX[0]).magnitude;
                        var lengthY = (pointsY[1] - pointsY[0]).magnitude;

                        if (lengthX > lengthY)
                        {
                            yDimIsecPt = GetLongestPerpendicularIsectPt(roomReference, pointsX, yDimIsecPt, Vector3.forward);
                            roomReference.GetDimensionLineEndPoints(out pointsY, out wallVecsY, yDimIsecPt, Vector3.forward);
                        }
                        else
                        {
                            xDimIsectPt = GetLongestPerpendicularIsectPt(roomReference, pointsY, xDimIsectPt, Vector3.right);
                            roomReference.GetDimensionLineEndPoints(out pointsX, out wallVecsX, xDimIsectPt, Vector3.right);
                        }
                    }
                    // Saved before hasLastKnownGoodPoints is set, so the next rebuild of this room
                    // skips the search.
                    roomReference.hLineLastKnownGoodPos = xDimIsectPt;
                    roomReference.vLineLastKnownGoodPos = yDimIsecPt;    

                    var roomDimensions = RoomDimensions.Create(roomReference, _sketcher,
                        pointsX, pointsY, wallVecsX, wallVecsY);
                    roomReference.hasLastKnownGoodPoints = true;

                    roomDimensions.AddMeasureView(_sketcher);
                    _sketcher.roomDimensions.Add(roomDimensions);
                    _sketcher.isDimensionsDirty = true;
                }
            }
        }

        /// <summary>
        /// Samples points one unit apart along refPts, starting at refPts[0], and measures the line
        /// through each point in lineDirection. It returns the point with the longest line, or
        /// isectPt when no sample beats the length at isectPt. Sampling stops after the first point
        /// outside the room, and that point's length is never compared. Reassigning refPts through
        /// out replaces only the local reference, not the caller's list.
        /// </summary>
        Vector3 GetLongestPerpendicularIsectPt(RoomReference roomRef, List<Vector3> refPts, Vector3 isectPt, Vector3 lineDirection)
        {
            Debug.Log("Getting longest line in an intersection.");
            List<WallVec> wvs; // We have no use of this in this function.

            var dimDir = refPts[1] - refPts[0];
            // Coincident end points give no direction, so the scan falls back to world right.
            if (dimDir.AlmostZero())
                dimDir = Vector3.right;
            var currDimLineDir = dimDir.normalized;
            Vector3 currIsectPt = refPts[0];
            const float increment = 1f;

            roomRef.GetDimensionLineEndPoints(out refPts, out wvs, isectPt, lineDirection);
            var maxLength = (refPts[1] - refPts[0]).magnitude;

            do
            {
                if ((refPts[1] - refPts[0]).magnitude > maxLength)
                {
                    isectPt = currIsectPt;
                    maxLength = (refPts[1] - refPts[0]).magnitude;
                }
                currIsectPt += currDimLineDir * increment;
                dimDir = refPts[1] - refPts[0];
                roomRef.GetDimensionLineEndPoints(out refPts, out wvs, currIsectPt, lineDirection);
                
            } while (roomRef.archRoom.IsPointInRoom(currIsectPt));
            
            return isectPt;
        }

        void DestroyRoomDimensions()
        {
            // ToList iterates a copy, since removing from the list while enumerating it would
            // throw.
            foreach(var rd in _sketcher.roomDimensions.ToList())
            {
                if (!rd.retain)
                {
                    _sketcher.roomDimensions.Remove(rd);
                    rd.Clean();
                }
            }
        }
        
    }
}
