/*
 * Creates on first use a persistent object that runs background jobs for the app. It checks
 * whether the network is reachable by downloading a small file, and records whether the app has
 * been opened before. The reachability check runs as a coroutine whenever the app gains focus, or
 * when asked, and one check at a time can run. Its result is exposed through isConnectedOnline and
 * isOffline.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class BackgroundRoutines : MonoBehaviour
{
    private const string FIRST_APP_LOAD = "first_laod";
    private const float TIMEOUT = 10f;
    private const float PROGRESS_DROP_THRESHOLD = 0.5f;

    public bool isCheckingConnection { get; private set; }
    /// <summary>
    /// Before the first check finishes, isConnectedOnline is false, so this reads as offline.
    /// </summary>
    public bool isOffline { get { return !isConnectedOnline; } }
    public bool isConnectedOnline { get; private set; }

    // First app open checker
    public bool isFirstLoad
    {
        // True until HasUseTheApp stores 1 under the same key.
        get { return PlayerPrefs.GetInt(FIRST_APP_LOAD, 0) == 0; }
    }

    private static BackgroundRoutines _instance;
    public static BackgroundRoutines instance
    {
        get
        {
            if (_instance == null)
            {
                // Lazily built on a new "BGRoutines" object and kept across scene loads with
                // DontDestroyOnLoad.
                _instance = Create();
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }

    private static BackgroundRoutines Create()
    {
        int isFirstLoad = PlayerPrefs.GetInt(FIRST_APP_LOAD, 0);
        GameObject go = new GameObject("BGRoutines");
        var brInstance = go.AddComponent<BackgroundRoutines>();
        return brInstance;
    }

    #region Connection Check

    public void RequestConnectionCheck()
    {
        // A request made while a check is running is dropped rather than queued.
        if (isCheckingConnection) { return; }

        StartCoroutine(CheckConnection("https://downloads.example/configs/Reachable.jpg"));
    }

    IEnumerator CheckConnection(string url)
    {
        isCheckingConnection = true;
        WWW www = new WWW(url);

        float elapsedTime = 0;
        while (!www.isDone)
        {
            elapsedTime += Time.deltaTime;
            // The request is abandoned only when TIMEOUT seconds have passed and it has reached no
            // more than half its progress; a slow download past half keeps waiting.
            if (elapsedTime >= TIMEOUT && www.progress <= PROGRESS_DROP_THRESHOLD) { break; } // timeout reach

            yield return null;
        }

        // A timed-out request is still not done, so it counts as offline just like an error.
        if (!www.isDone || !string.IsNullOrEmpty(www.error)) // consider as not connected
        {
            isConnectedOnline = false;
            isCheckingConnection = false;
            yield break;
        }

        isConnectedOnline = true;
        isCheckingConnection = false;
    }
    #endregion

    public void HasUseTheApp()
    {
        PlayerPrefs.SetInt(FIRST_APP_LOAD, 1);
    }

    /// <summary>
    /// Each focus change starts a new reachability check.
    /// </summary>
    private void OnApplicationFocus()
    {
        RequestConnectionCheck();
    }
}
