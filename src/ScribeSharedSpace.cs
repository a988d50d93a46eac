/*
 * Static holders for the app base path and a loading utility, plus a notification call that
 * forwards straight to Utils.Notify.
 */
using UnityEngine;

/// <summary>
/// Scribe Shared Space
/// </summary>
public static class ScribeSharedSpace
{
    public static string AppBasePath;
    
    public static LoadingUtility _LoadingUtility;

    public static async void NotifyAsync(string Message)
    {
        Utils.Notify(Message);
    }
}
