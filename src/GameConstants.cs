using System;

public static class GameConstants
{
    const string THEMES_FOLDER = "Themes/";
    const string THEME_EXTENSION = ".csv";

    /// <summary>
    /// Where the theme server keeps the theme sheet (ID, KEY, VALUE columns) of a client: a CSV file named after
    /// the client in the Themes folder of the app's configuration site.
    /// </summary>
    public static string GetThemeURL(string clientName)
    {
        if (string.IsNullOrEmpty(clientName))
        {
            throw new ArgumentException("A theme needs a client name", "clientName");
        }
        // The name is trimmed, then escaped, e.g. " My Client " gives webSite +
        // "Themes/My%20Client.csv".
        return CameraController.webSite + THEMES_FOLDER + Uri.EscapeDataString(clientName.Trim()) + THEME_EXTENSION;
    }
}
