/*
 * Tracks a chain of walls drawn in one gesture. StartWithInitialWall snaps the first end point to
 * the allowed angles and records the wall. On each move, UpdateCurrentWall projects the pointer
 * onto the current wall's direction and returns that point. When the pointer moves mostly sideways
 * and is far enough off the wall, it instead starts a new wall at the current wall's end and
 * returns null. Each new wall's metadata is appended and passed to onNewWall, and End forgets the
 * chain.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Walkthrough2D.Sketch
{
    /// <summary>
    /// Per-wall record of the start, end and unit direction captured when the wall was created;
    /// setters are internal so only this assembly changes it.
    /// </summary>
    public sealed class WallCreateMetadata {
        public Vector3 initialDirection { get; internal set; }
        public Vector3 startingPoint { get; internal set; }
        public Vector3 endingPoint { get; internal set; }
        public bool isBranching { get; internal set; }
    }

    sealed class MultipleWallDraw
    {
        public UnityAction<WallCreateMetadata> onNewWall;
        DrawThresholds threshold;
        WallDirectionOptions snappedAngles;
        public InputState inputState;
        List<WallCreateMetadata> drawnWalls;
        /// <summary>
        /// True once at least one wall has been recorded since construction or the last End.
        /// </summary>
        public bool hasPrevWall => generatedWallCount > 0;
        int generatedWallCount => drawnWalls.Count;

        
        public MultipleWallDraw(DrawThresholds threshold, NewWallGuide cornerWallGuide, WallDirectionOptions snappedAngles) {
            this.threshold = threshold;
            this.snappedAngles = snappedAngles;
            drawnWalls = new List<WallCreateMetadata>();
        }

        public void StartWithInitialWall(Vector3 inputStartWorldPt, Vector3 inputEndWorldPt, Wall fromWall) {
            if (fromWall != null) {
                var resumeDirection = fromWall.GetDirection();
            }

            Vector3 resEndWorldPt = W2DUtils.GetXZAngleSnapPosition(inputEndWorldPt, inputStartWorldPt, snappedAngles);

            CreateNewWall(inputStartWorldPt, resEndWorldPt);
        }

        public void ResetBranching() {
            // Requires at least one recorded wall; on an empty list the index is -1 and the access
            // throws.
            drawnWalls[generatedWallCount - 1].isBranching = false;
        }
        
        public Vector3? UpdateCurrentWall(Vector3 wallStartPt, Vector3 wallEndPt, Vector3 inputEndPt, float perpendicularDistance) {
            var currWallMetadata = drawnWalls[generatedWallCount - 1];
            currWallMetadata.startingPoint = wallStartPt;

            // The pointer is flattened to the wall's height so the projection stays horizontal.
            inputEndPt.y = currWallMetadata.startingPoint.y;

            Vector3 initialDir = currWallMetadata.initialDirection;
            // Example: start (0,0,0), direction (1,0,0) and pointer (3,0,2) project to (3,0,0),
            // which becomes the returned point.
            var projectedEndPoint = Vector3.Project(inputEndPt - currWallMetadata.startingPoint, initialDir);

            Vector3 result = currWallMetadata.startingPoint + projectedEndPoint;
            Vector3 currWallDirection = wallEndPt - wallStartPt;
            // (z, -x) is the wall direction rotated 90 degrees in the XZ plane, giving the wall's
            // normal.
            Vector3 normalCurrWallDir = Utils.To3D(new Vector2(currWallDirection.z, -currWallDirection.x), currWallMetadata.initialDirection.y);

            Vector3 inputDeltaDir = inputState.deltaWorldPosition;
            float inputDeltaMagnitude = inputDeltaDir.magnitude;
            float inDeltaMagnitudeInCM = ScalarConversion.UnityDistanceToCentimeter(threshold.updateCamera, inputDeltaMagnitude);
            inputDeltaDir.Normalize();

            // Compares how much this frame's pointer motion runs along the wall normal versus
            // along the wall. A delta of (0,0,1) against a wall along x scores 1 against 0, so the
            // motion counts as sideways.
            float dotInitialDirection = Mathf.Abs(Vector3.Dot(inputDeltaDir, normalCurrWallDir.normalized));
            float dotPrevDirection = Mathf.Abs(Vector3.Dot(inputDeltaDir, currWallDirection.normalized));

            bool isMovingInitial = dotInitialDirection > dotPrevDirection;
            var inDistPerpCM = ScalarConversion.UnityDistanceToCentimeter(threshold.updateCamera, perpendicularDistance);
            // The perpendicular distance, converted to centimetres with the update camera, must
            // exceed the create threshold before a turn is allowed.
            bool inPerpDistOverMinDist = inDistPerpCM > threshold.create.inCM;
            if (isMovingInitial && inPerpDistOverMinDist) {
                Vector3 resEndWorldPt = W2DUtils.GetXZAngleSnapPosition(inputEndPt, wallEndPt, snappedAngles);
                bool isAlmostColinear = Utils.AlmostColinear(resEndWorldPt, wallEndPt, wallStartPt, 0.001f);

                // A snapped end point nearly in line with the current wall would make no real
                // turn, so the current wall keeps extending instead.
                if (!isAlmostColinear) {
                    CreateNewWall(wallEndPt, resEndWorldPt);
                    return null;
                }
                
            }

            Vector3 resDirection = (inputEndPt - currWallMetadata.startingPoint).normalized;

            // Projecting onto -d gives the same vector as projecting onto d, so the flip does not
            // change the result; it only sets which way initialDirection points for code reading
            // the metadata.
            if (Vector3.Dot(currWallMetadata.initialDirection, resDirection) < 0) {
                currWallMetadata.initialDirection = -currWallMetadata.initialDirection;
            }


            return result;
        }

        void CreateNewWall(Vector3 startWorldPt, Vector3 endWorldPt) {
            var newWallMetadata = new WallCreateMetadata();
            newWallMetadata.startingPoint = startWorldPt;
            newWallMetadata.endingPoint = endWorldPt;

            // Unity returns a zero vector from normalized for a zero-length segment.
            newWallMetadata.initialDirection = (endWorldPt - startWorldPt).normalized;
            drawnWalls.Add(newWallMetadata);
            if (onNewWall != null) {
                onNewWall(newWallMetadata);
            }
        }

        public void End() {
            drawnWalls.Clear();
        }
    }
}
