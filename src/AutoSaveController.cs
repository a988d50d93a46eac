/*
 * Writes a timestamped backup of the current scene while the scene has unsaved auto-save changes.
 * Update counts down saveDuration seconds and then calls SaveSceneBackup, and losing application
 * focus forces a save too. SaveSceneBackup builds the file name, silences save popups and marks
 * the camera controller as auto-saving around the SaveScene call, then restores both. On WebGL it
 * also sends the file to the portal.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class AutoSaveController : MonoBehaviour
{
    public const string PREFIX_SAVED = "auto-save";
    public const string PREFIX_UNSAVED = "auto-save unsaved";

    /// <summary>
    /// Turning this off stops timed and focus-loss saves; Update keeps the timer full meanwhile.
    /// </summary>
    public bool _autoSaveEnabled = true;

    public float saveDuration = 300.0f;
    /// <summary>
    /// Seconds left until the next timed save, starting at saveDuration.
    /// </summary>
    float _timeCtr = 0.0f;

    public void EnableAutoSave(bool enable = true)
    {
        _autoSaveEnabled = enable;
    }

    // Use this for initialization
    void Start()
    {
        _timeCtr = saveDuration;
    }

    // Update is called once per frame
    void Update()
    {
        // Nothing counts down while there is nothing new to back up or while the screen is being
        // touched, so a save never starts in the middle of a touch.
        if (!SceneModified.isModifiedAutoSave || Input.touchCount > 0)
        {
            return;
        }

        if (_autoSaveEnabled)
        {
            _timeCtr -= Time.deltaTime;
            if (_timeCtr < 0.0f)
            {
                SaveSceneBackup();
                // Restarted after every attempt, including a failed one, so a failing save is
                // retried once per period rather than every frame.
                _timeCtr = saveDuration;
            }
        }
        else
        {
            _timeCtr = saveDuration;
        }
    }


    public bool SaveSceneBackup()
    {
        if (!_autoSaveEnabled || !SceneModified.isModifiedAutoSave)
        {
            return false;
        }

        CameraController cameraController = CameraController.self;

        if (cameraController.isAutoSave)
        {
            return false;  // already saving
        }

        // A scene still carrying the new-scene name gets the unsaved prefix and no scene name;
        // otherwise the name is "<scene> auto-save".
        string prefix = (cameraController.sceneName.Equals(NewSceneController.NEW_SCENE_NAME)) ? PREFIX_UNSAVED : PREFIX_SAVED;
        string backupDateTime = "{0}-{1}-{2}T{3}{4}{5}";
        DateTime now = System.DateTime.Now;
        // Date and time fields are not zero-padded, so month 3 gives "3", not "03".
        string formattedBackupDateTime = string.Format(backupDateTime, now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
        string backupName = ((cameraController.sceneName.Equals(NewSceneController.NEW_SCENE_NAME)) ? "" : (cameraController.sceneName + " ")) + prefix;
        backupName = backupName.EscapeFileName();
        formattedBackupDateTime = formattedBackupDateTime.EscapeFileName();
        var fileName = cameraController.GetBackUpFolder() + "/" + backupName + " " + formattedBackupDateTime + CameraController.sceneExt;
        // The previous debug level is kept so it can be restored after the save.
        var iodl = CameraController.self.ioDebugLevel;
        CameraController.self.ioDebugLevel = ApexDebugLevel.None; // suppress popup
        cameraController.TagAsAutoSave(true);
        var success = cameraController.SaveScene(fileName, false, false);
        cameraController.ioDebugLevel = iodl;

        if (success)
        {
            if (Application.platform == RuntimePlatform.WebGLPlayer
                && cameraController.portalHandler != null 
                && cameraController.portalHandler.IsPortal 
                && SceneModified.isModifiedAutoSave) 
            {
                cameraController.portalHandler.SendAutoSaveToServer(fileName, cameraController.sceneName);
            }
            // The auto-save modified flag is cleared only on success, so a failed save is
            // attempted again later.
            SceneModified.ClearAutoSave();
        }
        else
        {
            Utils.LogError("Error auto saving " + fileName);
        }

        // Cleared on both success and failure so the next call is not refused by the isAutoSave
        // check.
        cameraController.TagAsAutoSave(false);
        return success;
    }

    void OnApplicationFocus(bool focus)
    {
        CameraController cameraController = CameraController.self;
        if (!focus)
        {
            SaveSceneBackup();
            // After a focus-loss save the timed countdown starts again from full.
            _timeCtr = saveDuration;
        }
    }
}
