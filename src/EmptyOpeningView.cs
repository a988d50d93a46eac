using Walkthrough2D;

/// <summary>
/// Redraws the 2D view of an empty opening after its opening changed.
/// </summary>
public sealed class EmptyOpeningView : ViewRefresher
{
    private readonly EmptyOpeningReference openingReference;
    private readonly MmCamera camera;

    public EmptyOpeningView(EmptyOpeningReference openingReference, MmCamera camera)
    {
        this.openingReference = openingReference;
        this.camera = camera;
    }

    public void Refresh()
    {
        // A missing camera is passed on as null rather than dereferenced, so the view can still
        // refresh without one.
        CreateEmptyOpeningRepresentation.UpdateOpeningReference(openingReference, camera != null ? camera.unityCamera : null);
    }
}
