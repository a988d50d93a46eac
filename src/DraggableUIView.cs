/*
 * Creates a draggable panel by instantiating a prefab from Resources and parenting it under the
 * camera controller's draggable UI canvas. It returns a view that holds references to the panel's
 * named child parts. Create also adds a DraggableUIBoundChecker to the panel and stores it in
 * boundChecker, but leaves the checker's Initialized call to the caller. The content panel gets a
 * layout group that matches the requested layout type, and the drag and resize buttons are then
 * coloured from UITheme.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraggableUIView {

    private const string DRAGGABLE_UI_PATH = "UI_v2/DraggableUI/DraggableUI";

    public RectTransform draggableRect;
    public RectTransform tabPanelRect;
    public RectTransform contentPanelRect;
    public RectTransform fillerRect;
    public APEXButton draggableButton;
    public APEXButton resizeableButton;
    public DraggableUIBoundChecker boundChecker;

    public static DraggableUIView Create(string name, DraggableUI.LayoutGroupType layoutType)
    {
        CameraController cameraController = CameraController.self;
        GameObject draggableUIInstance = GameObject.Instantiate(Resources.Load<GameObject>(DRAGGABLE_UI_PATH));
        DraggableUIBoundChecker boundChecker = draggableUIInstance.AddComponent<DraggableUIBoundChecker>();
        draggableUIInstance.name = name;
        // SetParent keeps the world transform, which changes local scale to suit the canvas.
        // Resetting localScale to one afterwards stops the canvas scale from resizing the panel.
        draggableUIInstance.transform.SetParent(cameraController.draggableUICanvas.transform);
        draggableUIInstance.transform.localScale = Vector3.one;
        // Each part is found by child name, so the prefab's child names must match these strings.
        // The switch below dereferences contentPanelRect for every listed layout type.
        DraggableUIView view = new DraggableUIView()
        {
            draggableRect = draggableUIInstance.GetComponent<RectTransform>(),
            tabPanelRect = UIHelper.FindObject<RectTransform>(draggableUIInstance.transform, "TabPanel"),
            contentPanelRect = UIHelper.FindObject<RectTransform>(draggableUIInstance.transform, "Content"),
            fillerRect = UIHelper.FindObject<RectTransform>(draggableUIInstance.transform, "Filler"),
            draggableButton = UIHelper.FindObject<APEXButton>(draggableUIInstance.transform, "DraggableButton"),
            resizeableButton = UIHelper.FindObject<APEXButton>(draggableUIInstance.transform, "ResizeableButton"),
            boundChecker = boundChecker
        };
        // A layout type with no case here adds no layout group to the content panel.
        switch (layoutType) {
            case DraggableUI.LayoutGroupType.VERTICAL:
                view.contentPanelRect.gameObject.AddComponent<VerticalLayoutGroup>();
                break;
            case DraggableUI.LayoutGroupType.HORIZONTAL:
                view.contentPanelRect.gameObject.AddComponent<HorizontalLayoutGroup>();
                break;
            case DraggableUI.LayoutGroupType.GRID:
                view.contentPanelRect.gameObject.AddComponent<GridLayoutGroup>();
                break;
        }
        BindButtons(view.draggableButton, view.resizeableButton);
        return view;
    }

    /// <summary>
    /// Builds three colour blocks: the drag button's background, the drag button's icon and the
    /// resize button's background. In both button blocks the pressed and selected states share the
    /// focus colour. The icon keeps one colour in every interactive state and uses the plain move
    /// colour when disabled.
    /// </summary>
    private static void BindButtons(APEXButton dragButton,APEXButton resizeButton)
    {
        ColorBlock dragOptions = ColorBlock.defaultColorBlock;
        dragOptions.normalColor = UITheme.move_widget.color;
        dragOptions.pressedColor = dragOptions.selectedColor = UITheme.move_widget_focus.color;
        dragOptions.highlightedColor = UITheme.move_widget_hover.color;
        dragOptions.disabledColor = UITheme.move_widget_disabled.color;
        dragButton.colors = dragOptions;

        ColorBlock iconOptions = ColorBlock.defaultColorBlock;
        iconOptions.highlightedColor = iconOptions.selectedColor = iconOptions.normalColor = iconOptions.pressedColor = UITheme.move_widget_icon.color;
        iconOptions.disabledColor = UITheme.move_widget.color;
        APEXButton.AttachIconContent(dragButton, iconOptions);

        ColorBlock resizeOptions = ColorBlock.defaultColorBlock;
        resizeOptions.normalColor = UITheme.resize_widget.color;
        resizeOptions.pressedColor = resizeOptions.selectedColor = UITheme.resize_widget_focus.color;
        resizeOptions.highlightedColor = UITheme.resize_widget_hover.color;
        resizeOptions.disabledColor = UITheme.resize_widget_disabled.color;
        resizeButton.colors = resizeOptions;
    }
}
