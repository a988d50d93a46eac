using UnityEngine;

namespace Walkthrough2D.Sketch
{
public class SelectStairs : ISelect
{
    private SketchStructure _sketcher;
    private Stairs2D _stairs;

    private Rotation2DWidget _rotation2DWidget;

    private bool _isSelected;

    /// <summary>
    /// Valid only after Show, because the widget field is null until ShowRotationWidget runs.
    /// </summary>
    public Selectable selectable { get { return _rotation2DWidget.GetSelectable(); } }
    public bool isSelected { get { return _isSelected; } }

    public SelectStairs(SketchStructure sketcher, Stairs2D stairs)
    {
        _sketcher = sketcher;
        _stairs = stairs;
    }

    public void Hide()
    {
        _isSelected = false;

        // Needs an earlier Show, since the widget is created there.
        _rotation2DWidget.Destroy();
    }

    public void Show()
    {
        _isSelected = true;
        ShowRotationWidget();
    }

    public void ShowRotationWidget()
    {
        // In this case, we need to be looking at the apex parent that's not the 3D or 2D stair parent, so we can crawl it to rotate it
        GameObject rotationTarget = _stairs.stairs3D.gameObject.transform.parent.parent.gameObject;

        Rotation2DWidget rotation2DWidget = Rotation2DWidget.Create(
            _sketcher, CameraController.self.rotationWidget, rotationTarget, _stairs.GetSelectable());
        // Also records the stairs' main object as the camera's 2D selection.
        CameraController.self.selected2DObj = CameraController.GetMainObject(_stairs.stairs3D.gameObject);
        _rotation2DWidget = rotation2DWidget;
        _rotation2DWidget.Show();
    }

    public void DestroyRotationWidget()
    {
        Hide();
    }
}
}
