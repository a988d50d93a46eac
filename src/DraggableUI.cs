/*
 * Extension methods that set up a DraggableUIView: they copy layout settings into the layout group
 * on its content or tab panel, set its rect's position and size, and show or hide its filler,
 * resize and drag controls. Each method reads a component that must already exist on the view's
 * rects; none adds one.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class DraggableUI
{

    /// <summary>
    /// Labels the three layout kinds with fixed values 0 to 2.
    /// </summary>
    public enum LayoutGroupType
    {
        VERTICAL = 0,
        HORIZONTAL = 1,
        GRID = 2
    }
    /// <summary>
    /// Copies every argument onto the content panel's GridLayoutGroup; the defaults start at the
    /// upper left, fill along rows first and let the column count adapt.
    /// </summary>
    public static void SetUpGridLayoutGroup(this DraggableUIView draggableUIView, RectOffset padding, Vector2 cellsize, Vector2 spacing, TextAnchor alignment = TextAnchor.UpperLeft, GridLayoutGroup.Corner corner = GridLayoutGroup.Corner.UpperLeft, GridLayoutGroup.Axis axis = GridLayoutGroup.Axis.Horizontal, GridLayoutGroup.Constraint constraint = GridLayoutGroup.Constraint.Flexible)
    {
        // The content panel must already carry a GridLayoutGroup; otherwise the lookup returns
        // null and the assignments below fail.
        GridLayoutGroup grid = draggableUIView.contentPanelRect.GetComponent<GridLayoutGroup>();
        grid.padding = padding;
        grid.cellSize = cellsize;
        grid.spacing = spacing;
        grid.startCorner = corner;
        grid.startAxis = axis;
        grid.constraint = constraint;
        grid.childAlignment = alignment;
    }

    /// <summary>
    /// Control flags let the group set children's sizes; force-expand flags make children share
    /// spare space.
    /// </summary>
    public static void SetUpVerticalLayoutGroup(this DraggableUIView draggableUIView, RectOffset padding, float spacing, TextAnchor alignment, bool childControlSizeWidth, bool childControlSizeHeight, bool childForceExpandWidth, bool childForceExpandHeight)
    {
        VerticalLayoutGroup vLayoutGroup = draggableUIView.contentPanelRect.GetComponent<VerticalLayoutGroup>();
        vLayoutGroup.padding = padding;
        vLayoutGroup.spacing = spacing;
        vLayoutGroup.childAlignment = alignment;
        vLayoutGroup.childControlWidth = childControlSizeWidth;
        vLayoutGroup.childControlHeight = childControlSizeHeight;
        vLayoutGroup.childForceExpandWidth = childForceExpandWidth;
        vLayoutGroup.childForceExpandHeight = childForceExpandHeight;
    }

    public static void SetUpHorizontalLayoutGroup(this DraggableUIView draggableUIView, RectOffset padding, float spacing, TextAnchor alignment, bool childControlSizeWidth, bool childControlSizeHeight, bool childForceExpandWidth, bool childForceExpandHeight)
    {
        HorizontalLayoutGroup hLayoutGroup = draggableUIView.contentPanelRect.GetComponent<HorizontalLayoutGroup>();
        hLayoutGroup.padding = padding;
        hLayoutGroup.spacing = spacing;
        hLayoutGroup.childAlignment = alignment;
        hLayoutGroup.childControlWidth = childControlSizeWidth;
        hLayoutGroup.childControlHeight = childControlSizeHeight;
        hLayoutGroup.childForceExpandWidth = childForceExpandWidth;
        hLayoutGroup.childForceExpandHeight = childForceExpandHeight;
    }

    /// <summary>
    /// Works like SetUpHorizontalLayoutGroup but targets the tab panel, so tabs and content are
    /// laid out separately.
    /// </summary>
    public static void SetUpTabHorizontalLayout(this DraggableUIView draggableUIView, RectOffset padding, float spacing, TextAnchor alignment, bool childControlSizeWidth, bool childControlSizeHeight, bool childForceExpandWidth, bool childForceExpandHeight)
    {
        HorizontalLayoutGroup hLayoutGroup = draggableUIView.tabPanelRect.GetComponent<HorizontalLayoutGroup>();
        hLayoutGroup.padding = padding;
        hLayoutGroup.spacing = spacing;
        hLayoutGroup.childAlignment = alignment;
        hLayoutGroup.childControlWidth = childControlSizeWidth;
        hLayoutGroup.childControlHeight = childControlSizeHeight;
        hLayoutGroup.childForceExpandWidth = childForceExpandWidth;
        hLayoutGroup.childForceExpandHeight = childForceExpandHeight;
    }

    /// <summary>
    /// Position is relative to the rect's anchors, and sizeDelta equals the real size only when the
    /// anchors coincide.
    /// </summary>
    public static void SetSizeAndPosition(this DraggableUIView draggableUIView, Vector2 position, Vector2 size)
    {
        draggableUIView.draggableRect.anchoredPosition = position;
        draggableUIView.draggableRect.sizeDelta = size;
    }

    /// <summary>
    /// Showing and hiding toggles the whole GameObject, which also hides its children.
    /// </summary>
    public static void ShowFiller(this DraggableUIView draggableUIView, bool show)
    {
        draggableUIView.fillerRect.gameObject.SetActive(show);
    }

    public static void ShowResizeButton(this DraggableUIView draggableUIView, bool show)
    {
        draggableUIView.resizeableButton.gameObject.SetActive(show);
    }

    public static void ShowDragButton(this DraggableUIView draggableUIView, bool show)
    {
        draggableUIView.draggableButton.gameObject.SetActive(show);
    }
}
