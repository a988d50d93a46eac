/*
 * Selection behaviour for an image in a preview structure. Show marks the image selected and, when
 * its reference shows widgets, builds rotate, move and resize handles placed by ratio against the
 * image's renderer, each with its own select and movement behaviour. The move handle is built only
 * for movable images. Hide marks the image unselected and destroys those handles. When a move,
 * rotate or resize drag stops, SaveTransformMeta copies the image's position ratio, angle and
 * scale into the shared image reference table, keyed by the game object's name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Walkthrough2D.Sketch
{
public class SelectImage : ISelect
{
    private Walkthrough2D.Preview.PreviewStructure _previewStructure;
    private Renderer _renderer;
    private ImageReference _imgReference;
    private List<HandleWidget> _widgets;
    private bool _isSelected;

    public bool isSelected { get { return _isSelected; } }

    public SelectImage(Walkthrough2D.Preview.PreviewStructure structure, ImageReference imgReference)
    {
        _previewStructure = structure;
        _imgReference = imgReference;
        // The renderer is looked up once, from the image's children, and is handed to every
        // handle's updater for placement.
        _renderer = _imgReference.gameObject.GetComponentInChildren<Renderer>();

        _isSelected = false;
    }

    private void ShowWidgets(bool show)
    {
        // Does nothing for images that do not show widgets, even if handles exist.
        if (!_imgReference.isWidgetsShown)
        {
            return;
        }
        if (_widgets != null)
        {
            foreach (HandleWidget widget in _widgets)
            {
                widget.Show(show);
            }
        }
    }

    public void Hide()
    {
        _isSelected = false;
        ShowWidgets(false);

        // The handles are destroyed and the list is emptied, but the list object is kept; Show
        // replaces it with a new one.
        if (_widgets != null)
        {
            foreach (HandleWidget widget in _widgets)
            {
                MonoBehaviour.Destroy(widget.GetGameObject());
            }
            _widgets.Clear();
        }
    }

    public void Show()
    {
        _isSelected = true;

        // isSelected is already true here, even when no handles get built.
        if (!_imgReference.isWidgetsShown)
        {
            return;
        }

        _widgets = new List<HandleWidget>();

	    // Three passes: 0 builds rotate at ratio (0,0), 1 builds move at (0.5,0), and 2 builds
	    // resize at (1,0).
	    for (int i = 0; i < 3; ++i)
	    {
		    WidgetType widgetType;
		    Vector2 ratioPosition;
		    Color color = UITheme.Colors.scene_widgets.color;

		    if (i == 0)
		    {
			    widgetType = WidgetType.Rotate;
			    ratioPosition = new Vector2( 0, 0 );
		    }
		    else if (i == 1)
		    {
			    widgetType = WidgetType.Move;
			    ratioPosition = new Vector2( 0.5f, 0 );
		    }
		    else
		    {
			    widgetType = WidgetType.Resize;
			    ratioPosition = new Vector2( 1, 0 );
		    }
		    // The move pass (i == 1) is skipped for images that are not movable, which leaves two
		    // handles.
		    if (_imgReference.isMovable==true || i != 1)
		    {
			    HandleWidget widget = HandleWidget.Create( widgetType );
			    widget.GetTransform(  ).SetParent( _previewStructure.widgetHolder.transform );
			    widget.SetWidgetColor( color );
			    widget.AddWidgetOnStructure( _previewStructure );
			    widget.AddSelectableOnMovementWidgetOnStructure( _previewStructure, false );

			    LabelWidgetUpdater updater = widget.go.GetComponent<LabelWidgetUpdater>(  );
			    updater.handle = widget;
			    updater.renderer = _renderer;
			    updater.placementRatio = ratioPosition;
			    // Rotate and resize handles turn with the image; the move handle does not.
			    updater.rotateWithLabel =  (widgetType == WidgetType.Rotate || widgetType == WidgetType.Resize);

			    // In preview mode the handle's selection goes to the shared main structure;
			    // otherwise it goes to this preview structure.
			    ISelect widgetSelect = new SelectWidget(
				    MainSystem.shared.preview.isOnPreviewMode
					    ? MainSystem.shared.w2dStructure
					    : _previewStructure, widget.GetSelectable(  ) );

			    var entity = widget.entity;
			    entity.AddSelectable( widgetSelect );

			    // Adding movable
			    IMovable movable = null;
			    if (widgetType == WidgetType.Move)
			    {
				    movable = new MoveWidget( _imgReference, widget );
				    (movable as MoveWidget).onStopAction += SaveTransformMeta;
			    }
			    else if (widgetType == WidgetType.Rotate)
			    {
				    movable = new RotateWidget( _imgReference, widget );
				    (movable as RotateWidget).onStopAction += SaveTransformMeta;
			    }
			    else if (widgetType == WidgetType.Resize)
			    {
				    movable = new ResizeWidget( _imgReference, widget );
				    (movable as ResizeWidget).onStopAction += SaveTransformMeta;
			    }

			    if (movable != null)
				    entity.AddSelectable( movable );

			    widget.Show( true );
			    _widgets.Add( widget );
			    // Each handle is kept both in the local list and in the preview structure's
			    // widgets.
			    _previewStructure.widgets.Add( widget );
		    }
	    }
    }
    public void SaveTransformMeta()
    {
        // Looks up the stored entry by the image game object's name and copies the current
        // position ratio, angle and scale into it.
        MainSystem.shared.imageReference[_imgReference.gameObject.name].ratioPosition = _imgReference.ratioPos;
        MainSystem.shared.imageReference[_imgReference.gameObject.name].angle = _imgReference.angle;
        MainSystem.shared.imageReference[_imgReference.gameObject.name].scale = _imgReference.scale;
    }
}
}
