/// <summary>
/// This class is used to build various windows combine with 2D and view3D component for a'n prototype
/// </summary>
public abstract class ArchWindowFactory
{
    /// <summary>
    /// There are three shared factories, one per window family. ArchWindowTypes assigns them to the
    /// prototypes, so each prototype knows which 2D and 3D builder types to make.
    /// </summary>
    public static ArchWindowFactory<Walkthrough2D.OpeningFiller2DBuilder, OpeningFiller3DBuilder> openingFiller = new ArchWindowFactory<
        Walkthrough2D.OpeningFiller2DBuilder,
        OpeningFiller3DBuilder>();
    public static ArchWindowFactory<Walkthrough2D.BayWindow2DBuilder, BayWindow3DBuilder> bayWindow = new ArchWindowFactory<
        Walkthrough2D.BayWindow2DBuilder,
        BayWindow3DBuilder>();
    public static ArchWindowFactory<Walkthrough2D.InWallWindow2DBuilder, InWallWindow3DBuilder> inWall = new ArchWindowFactory<
        Walkthrough2D.InWallWindow2DBuilder, 
        InWallWindow3DBuilder>();

    public abstract Walkthrough2D.ViewBuilder New2DBuilder(Walkthrough2D.WindowReference window);
    public abstract Window3DBuilder New3DBuilder(ArchWindowMetadata metadata);
}


/// <summary>
/// Binds a 2D and a 3D builder type at compile time. The new() constraints let each call construct
/// a fresh builder through the builders' own NewBuilder helpers, which also hand it the window
/// reference or the metadata.
/// </summary>
public sealed class ArchWindowFactory<D2,D3> : ArchWindowFactory
    where D2 : Walkthrough2D.Window2DBuilder, new()
    where D3 : Window3DBuilder, new()
{
    public override Walkthrough2D.ViewBuilder New2DBuilder(Walkthrough2D.WindowReference window)
    {
        return Walkthrough2D.Window2DBuilder.NewBuilder<D2>(window);
    }

    public override Window3DBuilder New3DBuilder(ArchWindowMetadata metadata)
    {
        return Window3DBuilder.NewBuilder<D3>(metadata);
    }
}
