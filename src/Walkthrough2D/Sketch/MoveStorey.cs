/*
 * Drags a whole storey in the preview by moving a target transform. The first move records the
 * offset between the click and the target. Each move places the target at the pointer minus that
 * offset, at height 0, and refreshes the stairs, objects and room labels of every storey
 * structure. Stopping moves once more and copies the storey reference's position into the Storey
 * component's 2D position.
 */
using Walkthrough2D.Preview;

using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveStorey : IMovable
    {
        private ArchRoom _room;
        private StoreyReference _storeyReference;
        private Transform _target;
        private Vector3 offsetPosition;

        public bool multi { get; set; }
        public Vector3 center => Vector3.zero;
        public Vector3 initialWorldClickPosition { get; set; }
        
        private MoveStorey() {}
        public MoveStorey(StoreyReference storeyReference, Transform target) 
        {
            _storeyReference = storeyReference;
            _target = target;
        }

        public void Move(Vector3 pos, W2DStructure structure)
        {
            // For example, a target at (2,0,3) grabbed at (2.5,0,3.5) gives an offset of
            // (0.5,0,0.5), so a pointer at (4,0,4) puts the target at (3.5,0,3.5).
            Vector3 worldClickPosition = pos - offsetPosition;
            worldClickPosition.y = 0;
            _target.transform.position = worldClickPosition;
            
            UpdateStairsPosition(structure);
        }
        
        public void OnInitialMove(Vector3 pos, W2DStructure structure)
        {
            offsetPosition = pos - _target.transform.position;
        }

        public void OnStop(Vector3 position, W2DStructure structure)
        {
            Move(position, structure);
            // The storey's 2D position is written only on stop, after the final move at the
            // release point.
            _storeyReference.entity.core.gameObject.GetComponent<Storey>().storey2Dposition = _storeyReference.position;
        }
        
        private void UpdateStairsPosition(W2DStructure structure)
        {
            // The structure passed in must be a PreviewStructure, since its storey structures are
            // walked here.
            PreviewStructure preview = structure as PreviewStructure;

            for (int i = 0; i < preview.storeyStructures.Count; i++)
            {
                W2DStructure sketch = preview.storeyStructures[i];

                for (int j = 0; j < sketch.stairs.Count; j++)
                {
                    sketch.stairs[j].view.refresher.Refresh();
                }

                foreach (Object2D object2D in sketch.object2D)
                {
                    object2D.view.refresher.Refresh();
                }

                foreach (RoomLabel label in sketch.roomLabels)
                {
                    label.Refresh();
                }
            }
        }
    }
}
