/*
 * Loads the default avatar prefab once from a remote asset bundle and caches it in a static field
 * for every caller. RequestAvatar answers at once with true when the prefab is already cached, and
 * otherwise starts the download as a coroutine on the given MonoBehaviour. The callback receives
 * true on success and false on a download error or if starting the coroutine throws.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class AvatarHandler 
{
    /// <summary>
    /// Bundle folder with the avatar version number 7 built into it.
    /// </summary>
    private static string assetBundlePath = string.Format("AvatarV{0}/AssetBundles/", 7);
    private static string platformPath = string.Empty;
    private static string folderAvatar = "character/";
    private static string avatarName = "default";
    /// <summary>
    /// Getter always writes and returns the Windows folder, whatever the running platform.
    /// </summary>
    private static string platfromPath
    {
        get
        {
            platformPath = "Windows/";
            return platformPath;
        }
    }

    private static GameObject avatarPrefab;

    /// <summary>
    /// Returns the shared static prefab, which stays null until a download succeeds.
    /// </summary>
    public GameObject AvatarPrefab { get { if (avatarPrefab != null) { return avatarPrefab; } return null; } }

    private MonoBehaviour monoHandler;

    private static IEnumerator DownloadAvatar(UnityAction<bool> onFinishedDownload)
    {
        string baseUrl = string.Format("https://downloads.example/configs/{0}{1}{2}{3}", assetBundlePath, platfromPath, folderAvatar, avatarName);
        var www = new WWW(baseUrl);

        yield return www;

        var ab = www.assetBundle;
        // Success needs both no WWW error and a bundle that loaded.
        if (www.error == null && ab != null)
        {
            avatarPrefab = ab.LoadAsset<GameObject>(avatarName);
            onFinishedDownload(true);
        }
        else
        {
            Debug.Log(www.error);
            onFinishedDownload(false);
            yield break;
        }

        // With false, the bundle is unloaded but objects already loaded from it, such as
        // avatarPrefab, stay usable.
        ab.Unload(false); // need true if reload scene
    }

    public static void RequestAvatar(UnityAction<bool> onFinishedRequest, MonoBehaviour mono)
    {
        // A null callback means nothing is started at all.
        if (onFinishedRequest != null)
        {
            if (avatarPrefab != null)
            {
                onFinishedRequest(true);
                return;
            }
            try
            {
                mono.StartCoroutine(DownloadAvatar(onFinishedRequest));
            }
            catch (System.Exception ex)
            {
                Debug.LogError(ex.Message);
                onFinishedRequest(false);
            }
        }
    }
}
