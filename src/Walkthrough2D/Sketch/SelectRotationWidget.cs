/*
 * Selection behaviour for a rotation widget that stands in for a rotated object in a sketch or
 * preview structure's selection. Show grabs the underlying 3D rotation widget and makes the
 * widget's own selectable the only selection. Hide releases it and puts the rotated object's
 * selectable back as the only selection. Structures of any other type only see the grab and the
 * flag change.
 */
using UnityEngine;

namespace Walkthrough2D.Sketch
{
public class SelectRotationWidget : ISelect
{
    private bool _isSelected;
    private SketchStructure _sketcher;
    private Walkthrough2D.Preview.PreviewStructure _preview;
    private Rotation2DWidget _rotation2DWidget;
    private Selectable _rotatedObjectSelectable;
    public bool isSelected { get { return _isSelected; } }

    public SelectRotationWidget(Walkthrough2D.W2DStructure structure,
        Rotation2DWidget rotation2DWidget, Selectable rotatedObjectSeletable)
    {
        _isSelected = false;
        // Both casts use "as"; whichever one succeeds decides which selected list gets rewritten.
        _sketcher = structure as SketchStructure;
        _preview = structure as Walkthrough2D.Preview.PreviewStructure;
        _rotation2DWidget = rotation2DWidget;
        _rotatedObjectSelectable = rotatedObjectSeletable;
    }

    public void Hide()
    {
        _isSelected = false;
        // Release runs on every Hide, whether or not Show grabbed the widget.
        _rotation2DWidget.rotation3DWidget.Release();
        if(_sketcher != null)
        {
            _sketcher.selectedObjects.Clear();
            _sketcher.selectedObjects.Add(_rotatedObjectSelectable);
        }
        else if (_preview != null)
        {
            _preview.selectedObjects.Clear();
            _preview.selectedObjects.Add(_rotatedObjectSelectable);
        }

    }

    public void Show()
    {
        // A repeated Show does nothing, so Grab runs once per selection.
        if (!_isSelected)
        {
            _isSelected = true;
            _rotation2DWidget.rotation3DWidget.Grab();
            if (_sketcher != null)
            {
                _sketcher.selectedObjects.Clear();
                _sketcher.selectedObjects.Add(_rotation2DWidget.GetSelectable());
            }
            else if (_preview != null)
            {
                _preview.selectedObjects.Clear();
                _preview.selectedObjects.Add(_rotation2DWidget.GetSelectable());
            }
        }
    }
}
}
