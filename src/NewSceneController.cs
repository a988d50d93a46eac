using System.IO;
using UnityEngine;

// Starts a new, empty property, and knows whether the current one is new (never saved).
public class NewSceneController : MonoBehaviour
{
    public const string NEW_SCENE_NAME = "Untitled";

    /// <summary>
    /// Starts true, so the property at startup counts as new.
    /// </summary>
    public bool isNewScene { get; private set; } = true;

    public void SetIsNewScene(bool isNew)
    {
        isNewScene = isNew;
    }

    // The "New" menu item and the "Create New" entry of the scene browser
    public void OnNewSceneClicked()
    {
        // With unsaved changes the user is asked first: discard and start, or save and then start.
        if (SceneModified.isModified)
        {
            PopupUtilityExtensions.ShowSceneHaveChanges(StartNewScene, SaveAndStartNewScene);
            return;
        }
        StartNewScene();
    }

    // True when the scene can be saved in place to this path; false when the user must name it first
    public bool IsPathNeedsSaveScreen(string path)
    {
        return !isNewScene && !string.IsNullOrEmpty(path) && File.Exists(path);
    }

    void StartNewScene()
    {
        SceneModified.Clear();
        QueuedPopupViews.CloseAll();
        CameraController.self.StartNewScene();
    }

    /// <summary>
    /// StartNewScene is the callback of either save, so the new scene follows the save. An existing
    /// saved file is saved in place. Otherwise the changes popup closes and Save As opens.
    /// </summary>
    void SaveAndStartNewScene()
    {
        CameraController cc = CameraController.self;
        SaveSceneController saveController = cc.saveSceneController;
        if (IsPathNeedsSaveScreen(cc.GetSceneFile()))
        {
            saveController.TrySave(StartNewScene);
        }
        else
        {
            QueuedPopupViews.CloseAll();
            saveController.TrySaveAs(StartNewScene);
        }
    }
}
