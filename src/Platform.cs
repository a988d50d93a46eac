// The platforms that asset bundles are built for.
public enum Platform
{
    /// <summary>
    /// The values follow declaration order, so reordering changes any stored number.
    /// </summary>
    Windows,
    WebGL,
    Android,
    iOS,
}
