using UnityEngine;

// The version of the application, as shown to the user and written into scene file headers.
public static class AppVersion
{
    /// <summary>
    /// Reads Unity's Application.version on every access, so it always matches the build's player
    /// settings.
    /// </summary>
    public static string asString
    {
        get { return Application.version; }
    }
}
