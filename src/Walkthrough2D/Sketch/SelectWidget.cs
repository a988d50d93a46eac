/*
 * Selection behaviours for widget handles, openings, room dimension lines and walls. Each keeps an
 * isSelected flag, and most act by rewriting a structure's selectedObjects list. Showing a widget
 * or opening puts the widget's selectable into the selection. On hide, an opening restores its
 * target as the only selection, while a plain widget empties the list. Showing a wall instead
 * creates a handle at each joint, wired with SelectWidget and a joint mover. Hiding the wall
 * destroys those handles, and both steps are skipped while a joint is moving.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
    public class SelectHandleWidget : ISelect
    {
        private bool _isSelected;
        private Selectable _selectable;

        public bool isSelected { get { return _isSelected; } }

        public SelectHandleWidget(Selectable selected)
        {
            _selectable = selected;
        }

        public void Hide()
        {
            _isSelected = false;
            // Hide destroys the whole entity's game object; Show only sets the flag.
            MonoBehaviour.Destroy(_selectable.entity.core.gameObject);
        }

        public void Show()
        {
            _isSelected = true;
        }
    }


    public class SelectWidget : ISelect
    {
        private bool _isSelected;
        private W2DStructure _sketcher;
        private Selectable	_widgetSelectable;

        public bool isSelected { get { return _isSelected; } }
        public Selectable widgetSelectable { get { return _widgetSelectable; } }

        public SelectWidget(W2DStructure sketcher, Selectable widgetSelectable)
        {
            _sketcher = sketcher;
            _widgetSelectable = widgetSelectable;
        }

        public void Hide()
        {
            _isSelected = false;
            // Clears the whole selected list, not just this widget.
            _sketcher.selectedObjects.Clear();
        }

        public void Show()
        {
            // Does nothing, not even set the flag, when the widget is already selected.
            if (!_sketcher.selectedObjects.Contains(_widgetSelectable))
            {
                _isSelected = true;

                // Remove any other widget selection
                for (int i = 0; i < _sketcher.selectedObjects.Count; ++i)
                {
                    Selectable selected = _sketcher.selectedObjects[i];
                    // Room-label selections are never removed here, so a label can stay selected
                    // alongside its handle.
                    if (selected != null && !(selected.select is SelectRoomLabel))
                    {
                        _sketcher.selectedObjects.Remove(selected);
                    }
                }
                _sketcher.selectedObjects.Add(_widgetSelectable);
            }
        }
    }

    public class SelectOpeningWidget : ISelect
    {
        private bool _isSelected;
        private SketchStructure _sketcher;
        private Selectable _targetSelectable;
        private Selectable _widgetSelectable;

        public bool isSelected { get { return _isSelected; } }
        public Selectable widgetSelectable { get { return _widgetSelectable; } }
        public Selectable targetSelectable { get { return _targetSelectable; } }
        public MeasureView viewMeasurable { get; private set; }

        public SelectOpeningWidget(SketchStructure sketcher,
            Selectable targetSelectable, Selectable widgetSelectable, MeasureView view)
        {
            _sketcher = sketcher;
            _targetSelectable = targetSelectable;
            _widgetSelectable = widgetSelectable;
            viewMeasurable = view;
        }

        public void Hide()
        {
            _isSelected = false;
            _sketcher.selectedObjects.Clear();
            // Restores the opening's target as the only selection.
            _sketcher.selectedObjects.Add(_targetSelectable);
        }

        public void Show()
        {
            // A repeated Show does nothing while selected.
            if (_isSelected)
            {
                return;
            }
            _isSelected = true;
            _sketcher.selectedObjects.Clear();
            _sketcher.selectedObjects.Add(_widgetSelectable);
        }
    }

    public class SelectLineWidget : ISelect
    {
        private bool _isSelected;
        private Selectable _selected;
        private RoomDimensions _roomDimension;
        private LineWidget _widget;

        public bool isSelected { get { return _isSelected; } }

        public SelectLineWidget(RoomDimensions roomDimension, Widget widget)
        {
            _roomDimension = roomDimension;
            _widget = widget as LineWidget;
        }

        public void Hide()
        {
            // retain is true only while selected. Show also highlights the room, but Hide leaves
            // that highlight alone.
            _roomDimension.retain = false;
            _isSelected = false;
        }

        public void Show()
        {
            _roomDimension.roomReference.GetSelectable().highlight.Show();
            _roomDimension.retain = true;
            _isSelected = true;
        }
    }

    public class SelectWall : ISelect
    {
        private SketchStructure _sketcher;
        private WallReference _wallRef;

        private List<HandleWidget> _widgets;
        private bool _isSelected;

        public bool isSelected { get { return _isSelected; } }

        public SelectWall(SketchStructure sketcher,
                          WallReference wallRef)
        {
            _sketcher = sketcher;
            _wallRef = wallRef;

            _isSelected = false;
        }

        public void Hide()
        {
            // While a joint is being moved, handles are neither destroyed nor rebuilt, so the
            // dragged handle survives deselection. The flag is still updated.
            if (!WallJoint.isMoving)
            {
                DestroyCornerJoints();
            }
            _isSelected = false;
        }

        public void Show()
        {
            if (!WallJoint.isMoving)
            {
                ShowCornerJoints();
            }
            
            _isSelected = true;
        }

        public void DestroyCornerJoints()
        {
            if (_widgets != null)
            {
                foreach (HandleWidget widget in _widgets)
                {
                    MonoBehaviour.Destroy(widget.GetGameObject());
                }
                _widgets = null;
            }
        }

        public void ShowCornerJoints()
        {
            _widgets = new List<HandleWidget>();
            foreach (WallJoint joint in _wallRef.wall.GetJoints())
            {
                // Null joints are skipped; each other joint gets one handle at its point.
                if ( joint != null)
                {
                    HandleWidget widget = HandleWidget.Create(WidgetType.JointHandle);
                    widget.GetTransform().SetParent(_sketcher.widgetHolder.transform);
                    widget.SetWidgetColor(UITheme.Colors.scene_widgets.color);
                    widget.AddWidgetOnStructure(_sketcher);
                    widget.AddSelectableOnMovementWidgetOnStructure(_sketcher, false);

                    widget.SetPos(joint.pt);

                    var entity = widget.entity;
                    // SelectWidget makes the handle the selection when picked, and
                    // MoveWallJointWidget drags the joint.
                    entity.AddSelectable(new SelectWidget(_sketcher, widget.GetSelectable()));
                    entity.AddSelectable(new MoveWallJointWidget(joint, widget));

                    widget.Show(true);

                    _widgets.Add(widget);
                }
            }
        }
    }
}
