/*
 * Keeps one instance, created on first access and kept across scene loads. Each frame it compares
 * Screen with the remembered width, height and full-screen state, and on any difference raises the
 * static onWindowSizeChange. It also switches full screen and quits, offering to save first when
 * the scene has unsaved changes.
 */
using System;
using UnityEngine;

// The application window on desktop: its title, full screen or windowed, quitting; tells listeners
// when the window changes size.
public class WindowsHelper : MonoBehaviour
{
    static WindowsHelper _self;
    public static WindowsHelper self
    {
        get
        {
            if (_self == null)
            {
                GameObject go = new GameObject("WindowsHelper");
                DontDestroyOnLoad(go);
                _self = go.AddComponent<WindowsHelper>();
            }
            return _self;
        }
    }

    public static event Action onWindowSizeChange;

    public string windowTitle { get; private set; }

    int lastWidth = -1;
    int lastHeight = -1;
    bool lastFullScreen;

    void Awake()
    {
        // A scene instance becomes self only if none exists yet; a later one stays but is not
        // self.
        if (_self == null)
            _self = this;
        // Remembering the size at start keeps Update from raising a change on its first frame.
        RememberSize();
    }

    void OnDestroy()
    {
        if (_self == this)
            _self = null;
    }

    void Update()
    {
        if (Screen.width != lastWidth || Screen.height != lastHeight || Screen.fullScreen != lastFullScreen)
        {
            RememberSize();
            RaiseWindowSizeChange();
        }
    }

    public void SetWindowTitle(string title)
    {
        windowTitle = title;
        Utils.Log("Window title: " + title);
    }

    public void DoFullScreen(bool fullScreen)
    {
        if (Screen.fullScreen == fullScreen)
            return;
        Screen.fullScreen = fullScreen;
        // Remembered here so the next Update does not raise the same change twice, unless Screen
        // reports a new size later.
        RememberSize();
        RaiseWindowSizeChange();
    }

    // The Minimise / Maximise menu item: leaves full screen, or goes back to it
    public void MinimizeWindow()
    {
        DoFullScreen(!Screen.fullScreen);
    }

    // The Exit menu item: asks first when the property has unsaved changes
    public void QuitWindow()
    {
        if (!SceneModified.isModified)
        {
            Quit();
            return;
        }
        PopupUtilityExtensions.ShowSceneHaveChangesBeforeQuiting(Quit, SaveAndQuit);
    }

    void Quit()
    {
        Application.Quit();
    }

    void SaveAndQuit()
    {
        CameraController cc = CameraController.self;
        SaveSceneController saveController = cc.saveSceneController;
        // If the scene file passes IsPathNeedsSaveScreen, it is saved in place. Otherwise queued
        // popups are closed and Save As runs; either way Quit is passed as the callback.
        if (cc.newSceneController.IsPathNeedsSaveScreen(cc.GetSceneFile()))
        {
            saveController.TrySave(Quit);
        }
        else
        {
            QueuedPopupViews.CloseAll();
            saveController.TrySaveAs(Quit);
        }
    }

    void RememberSize()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        lastFullScreen = Screen.fullScreen;
    }

    static void RaiseWindowSizeChange()
    {
        if (onWindowSizeChange != null)
            onWindowSizeChange();
    }
}
