using UnityEngine;




namespace Walkthrough2D.Sketch
{
    /// <summary>
    /// Current types of widget. Currently defaults to Generic for legacy widgets.
    /// </summary>
    public enum WidgetType
    {
        /// <summary>
        /// Keep Generic first: as implicit 0 it is the default for legacy widgets.
        /// </summary>
        Generic,
        /// <summary>
        /// Used to resize curved walls
        /// </summary>
        CurveHandle,
        JointHandle,
        WallHeightIndicator,
        ResizeFace,
        Move,
        Rotate,
        Resize,
        Rotation
        
    }
}
