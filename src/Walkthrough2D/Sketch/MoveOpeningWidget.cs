/*
 * Resizes an opening by dragging one of its end handles along the wall. The first move records
 * both end distances and the handle position, then starts a resize. Each move projects the drag
 * onto the opening's start-to-end direction and shifts only the chosen end by that amount. It then
 * moves the handle to match and resizes the opening, and refreshes the walls, rooms and any
 * measure view. Stopping hides the handle's selection and ends the resize.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class MoveOpeningWidget : IMovable
    {
        private float initialStartDist;
        private float initialEndDist;
        private bool _isMovingStartPt; //else end point
        private RawOpening _rawOpening;
        private HandleWidget _widget;
        private Opening _opening => _rawOpening.opening;
        private MeasureView _view;
        public Vector3 center { get; set; }
        public Vector3 initialWorldClickPosition { get; set; }
        public bool multi { get; set; }

        public MoveOpeningWidget(RawOpening rawOpening, HandleWidget widget, bool isMovingStartPt, MeasureView view)
        {
            _rawOpening = rawOpening;
            _widget = widget;
            _isMovingStartPt = isMovingStartPt;
            _view = view;
        }

        public void Move(Vector3 position, W2DStructure sketcher)
        {
            // Flattening to the start height keeps vertical pointer motion out of the projection.
            position.y = initialWorldClickPosition.y;
            Vector3 dir = (_opening.GetWorldEndPt() - _opening.GetWorldStartPt());
            dir.Normalize();
            // This is a signed distance along the opening. For example, with an opening running
            // along +x, a drag from x=2 to x=2.3 gives 0.3, and moving the start end makes
            // startDist 0.3 larger.
            float dist = Vector3.Dot((position - initialWorldClickPosition), dir);

            float startDist;
            float endDist;

            if (_isMovingStartPt)
            {
                startDist = initialStartDist + dist;
                endDist = _opening.endDist;
            }
            else
            {
                startDist = _opening.startDist;
                endDist = initialEndDist + dist;
            }

            // The handle follows only the along-wall part of the drag, so sideways pointer motion
            // does not pull it off the opening line.
            _widget.go.transform.position = initialWorldClickPosition + (dir * dist);
            
            if (startDist < endDist || endDist > startDist)
            {
                OpeningHandler.ResizeOpening(_opening, startDist, endDist, _opening.top, _opening.bottom, Vector3.zero, 0, false);
            }
            
            _opening.RequestWallRoomUpdates();
            MainSystem.shared.InformOpeningRefresh(_rawOpening.opening);

            if (_view != null)
            {
                _view.measurable.Refresh();
            }
        }

        public void OnInitialMove(Vector3 offsetFromCenter, W2DStructure sketcher)
        {
            initialStartDist = _opening.startDist;
            initialEndDist = _opening.endDist;
            initialWorldClickPosition = _widget.go.transform.position;
            ResizeHandler.StartResizeOpening(_opening, UndoType.ResizeOpening, false);
        }
        
        public void OnStop(Vector3 position, W2DStructure sketcher)
        {
            _widget.GetSelectable().select.Hide();
            ResizeHandler.EndResizeOpening(_opening);
        }
    }
}
