/// <summary>
/// A UI theme as a tree of DataNodes: one section node per "#SECTION" of the theme sheet, each holding
/// its values, and the optional RESOURCES section of downloadable images (logos).
/// </summary>
public abstract class ThemeReference
{
    /// <summary>
    /// Keys of the theme's sections; RESOURCES is the optional one.
    /// </summary>
    public const string RESOURCES_KEY = "RESOURCES";
    public const string MAIN_KEY = "MAIN";
    public const string SELECTION_KEY = "SELECTION";
    public const string MINIMAP_KEY = "MINIMAP";
    public const string ROOM_PHOTO_KEY = "ROOM_PHOTO";
    public const string PLACEOBJECT_KEY = "PLACE_OBJECT";
    public const string SCROLLBAR_KEY = "SCROLLBAR";
    public const string SELECT_OBJECT_KEY = "SELECT_OBJECT";
    public const string TOOLBAR_KEY = "TOOLBAR";

    /// <summary>Root of the colour lookups: "SECTION/key/color" leads to a ColorNode.</summary>
    public DataNode rootColorNode;

    /// <summary>The RESOURCES section, when the theme has one.</summary>
    public DataNode resources;

    public DataNode main;
    public DataNode selection;
    public DataNode minimap;
    public DataNode roomPhoto;
    public DataNode placeObject;
    public DataNode scrollbar;
    public DataNode selectObject;
    public DataNode toolbar;

    /// <summary>
    /// Resolves the sections of the tree once it is built.
    /// </summary>
    public void Init()
    {
        // Only forwards to OnInitialize, where subclasses set the section fields, so call it only
        // after the tree is built.
        OnInitialize();
    }

    protected abstract void OnInitialize();
}
