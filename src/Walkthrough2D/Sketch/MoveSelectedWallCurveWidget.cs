/*
 * Bends a wall into an arc by dragging its curve handle. The first move subscribes to the
 * joint-handle select event, so grabbing a joint hides this handle, and opens a long undo action
 * recording the wall. Each move measures the pointer's distance from the midpoint of the first
 * wall vector's stable side along that side's normal. It corrects this by half the wall thickness,
 * snaps small values to zero and stores the result as the wall's arc height. Stopping moves once
 * more and fixes the neighbouring side lengths.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Walkthrough2D.Sketch
{ 
    public class MoveSelectedWallCurveWidget : IMovable
    {
        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }
        private List<Selectable> _selectables;
        private HandleWidget _curvingHandle { get; set; }
        private WallReference _wallReference { get; set; }
        private Wall _wall => _wallReference.wall;

        public MoveSelectedWallCurveWidget(HandleWidget curvingHandle, WallReference wallRef, List<Selectable> selectables)
        {
            _wallReference = wallRef;
            _selectables = selectables;
            _curvingHandle = curvingHandle;
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure structure)
        {
            MoveWallJointWidget.onJointHandleSelect += HideHandle;
            UndoAction.StartLongAction();

            if (_wall != null)
            {
                UndoAction.Add(UndoType.ChangeWall, _wall.gameObject);
            }

            initialWorldClickPosition = _wall.midpoint;
        }

        public void OnStop(Vector3 position, W2DStructure structure)
        {
            Move(position, structure);
            _wall.FixNeighbouringSideLengths(false);
        }

        public void Move(Vector3 position, W2DStructure structure)
        {
            Vector3 normal;

            WallVec wallVec = _wall.wallVecs[0];
            // The normal is the stable side turned 90 degrees counter-clockwise, so the arc
            // height's sign tells which way the wall bows.
            normal = Utils.CounterClock90(wallVec.stableSideEndPt - wallVec.stableSidePt).normalized;
            initialWorldClickPosition = (wallVec.stableSidePt + wallVec.stableSideEndPt) / 2f;

            position.y = initialWorldClickPosition.y;
            float diff = Vector3.Dot((position - initialWorldClickPosition), normal);

            // Half the thickness is subtracted or added depending on which side is stable. For
            // example, with thickness 0.2, stable index 0 and the pointer 0.5 along the normal,
            // the height is 0.5 - 0.1 = 0.4.
            if (_wall.stableSideIndex == 0)
            {
                diff -= _wall.thickness / 2f;
            }
            else
            {
                diff += _wall.thickness / 2f;
            }

            // Heights that Utils.AlmostZero judges near zero with a tolerance of 0.2 become 0, so
            // a small drag leaves the wall straight.
            diff = SnapToOrigin(diff);

            _wall.sideArcHeight = diff;
            _curvingHandle.SetPos(_wall.wallVecs[0].arcMidPt);
        }

        public void HideHandle()
        {
            // It unsubscribes itself, so it runs at most once for each drag start that subscribed
            // it.
            _curvingHandle.Show(false);
            MoveWallJointWidget.onJointHandleSelect -= HideHandle;
        }

        private bool IsParallelToOrigin(Vector3 normal1, Vector3 normal2)
        {
            bool isParallel = false;
            float dotProduct = Vector3.Dot(normal1, normal2);
            dotProduct = Mathf.Abs(dotProduct);

            if (dotProduct == 1 || dotProduct == 0)
            {
                isParallel = true;
            }

            return isParallel;
        }

        private float SnapToOrigin(float arcHeight, float snapDist = 0.2f)
        {
            if (Utils.AlmostZero(arcHeight, snapDist))
            {
                return 0f;
            }

            return arcHeight;
        }
    }
}
