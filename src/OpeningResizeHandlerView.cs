using Walkthrough2D;
using Walkthrough2D.Sketch;

/// <summary>
/// Keeps a resize handle of an opening at the end of the opening it moves, and the opening's dimension up to date.
/// </summary>
public sealed class OpeningResizeHandlerView : ViewRefresher
{
    private readonly HandleWidget handle;
    private readonly RawOpening rawOpening;
    private readonly bool isStartJoint;
    private readonly MeasureView view;

    public OpeningResizeHandlerView(HandleWidget handle, RawOpening rawOpening, bool isStartJoint, MeasureView view)
    {
        this.handle = handle;
        this.rawOpening = rawOpening;
        this.isStartJoint = isStartJoint;
        this.view = view;
    }

    /// <summary>
    /// Returns silently while the handle object is gone or the opening is unset. A start-joint
    /// handle follows the opening's start point, others the end point.
    /// </summary>
    public void Refresh()
    {
        var opening = rawOpening.opening;
        if (handle == null || handle.go == null || opening == null)
            return;

        handle.SetPos(isStartJoint ? opening.GetWorldStartPt() : opening.GetWorldEndPt());

        if (view != null)
        {
            view.measurable.Refresh();
        }
    }
}
