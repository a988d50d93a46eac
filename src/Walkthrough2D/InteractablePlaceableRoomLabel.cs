/*
 * Supplies the touch, highlight and move behaviours that make a room label selectable in the 2D
 * walkthrough. Preview3DTouch and TouchRoomLabels are the two ITouchable hit tests: one through a
 * collider seen by a camera, the other through the individual text labels of the room.
 * HighlightRoomLabel recolours the label's three text meshes and puts the old colours back
 * afterwards. MoveLabel drags the label across the horizontal plane and records the final
 * placement when the drag stops.
 */
using TMPro;
using UnityEngine;

namespace Walkthrough2D
{
    class Preview3DTouch : ITouchable
    {
        private TouchCollider touchCollider;
        private Collider collider;
        private Preview.PreviewStructure preview;

        public Preview3DTouch(Collider collider)
        {
            this.collider = collider;
        }

        /// <summary>
        /// Until this runs, IsTouched always reports false, because the TouchCollider needs the
        /// camera. The preview argument is not used.
        /// </summary>
        public void SetView(Camera cam, Preview.PreviewStructure preview)
        {
            touchCollider = new TouchCollider(cam, collider);
        }

        public float distance => 0f;

        public bool IsTouched(Vector3 worldClick)
        {
            if (touchCollider == null)
            {
                return false;
            }
            return touchCollider.IsTouched(worldClick);
        }
        
    }

    class TouchRoomLabels : ITouchable
    {
        private RoomLabel roomLabel;
        public float distance => 0f;

        public bool IsTouched(Vector3 worldClick)
        {
            // The list is static, so all instances share one buffer that is rebuilt on each call.
            // Labels that are null or have no labelGO are left out.
            labels.Clear();
            foreach (var labelBase in roomLabel.room.labels)
            {
                if (labelBase != null && labelBase.labelGO != null)
                {
                    labels.Add(new TouchLabel(labelBase));
                }
            }
            // Returns true on the first label hit; a room with no usable labels is never touched.
            foreach (var label in labels)
            {
                if (label.IsTouched(worldClick))
                {
                    return true;
                }
            }
            return false;
        }

        private static System.Collections.Generic.List<TouchLabel> labels =
            new System.Collections.Generic.List<TouchLabel>();

        public TouchRoomLabels(RoomLabel roomLabel)
        {
            this.roomLabel = roomLabel;
        }
    }

    class HighlightRoomLabel : IHighlight
    {
        public bool isHighlighted { get; private set; }
        private RoomLabel label;
        private Color32[] colors;
        private TextMeshPro[] tmps;
        private const int SIZE = 3;

        public HighlightRoomLabel(RoomLabel labels)
        {
            colors = new Color32[SIZE];
            tmps = new TextMeshPro[SIZE];
            label = labels;
            // Indices 0 to 2 hold the main, metric and imperial text meshes. SIZE must match this
            // count.
            tmps[0] = label.labelTMP;
            tmps[1] = label.metricLabel.labelTMP;
            tmps[2] = label.imperialLabel.labelTMP;
            isHighlighted = false;
        }
        
        public void Hide()
        {
            // Colours are restored only if Show ran, so calling Hide without Show leaves the
            // current colours alone.
            if (isHighlighted)
            {
                for (var i = 0; i < SIZE; i++)
                {
                    tmps[i].color = colors[i];
                }
            }
            
            isHighlighted = false;
        }

        public void Show()
        {
            isHighlighted = true;
            for (var  i = 0; i < SIZE; i++)
            {
                // Saves each current colour before painting it with the shared highlight colour,
                // so that Hide can restore it.
                colors[i] = tmps[i].color;
                tmps[i].color = HighlightFinalize.sharedColor;
            }
        }
    }
    
    class MoveLabel : IMovable
    {
        private PlaceableRoomLabel label;
        private Vector3 initialLabelPosition;

        public MoveLabel(PlaceableRoomLabel label)
        {
            this.label = label;
        }
        
        public bool multi { get; set; }
        public Vector3 center => Vector3.zero;
        public Vector3 initialWorldClickPosition { get; set; }
        
        /// <summary>
        /// initialWorldClickPosition is set by the caller and initialLabelPosition by
        /// OnInitialMove, which must run first. Example: label at (2,1,3), click at (0,0,0),
        /// pointer at (1,5,1) gives delta (1,5,1), sum (3,6,4), and with y reset to 1 the result is
        /// (3,1,4).
        /// </summary>
        public void Move(Vector3 pos, W2DStructure structure)
        {
            var delta = pos - initialWorldClickPosition;

            var y = initialLabelPosition.y;
            delta = initialLabelPosition + delta;
            delta.y = y;
            label.parent.position = delta;
        }
        
        public void OnInitialMove(Vector3 pos, W2DStructure structure)
        {
            initialLabelPosition = label.parent.position;
            
        }

        public void OnStop(Vector3 position, W2DStructure structure)
        {
            // Persists the dropped position on the room so that ApplyRecordedPlacement can restore
            // it later.
            label.RecordPlacement();
        }
    }
}
