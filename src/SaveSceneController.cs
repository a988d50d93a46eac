using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs Save and Save As: the address check, writing the scene, the portal upload, and the per-user
/// copy and sync.
/// </summary>
public class SaveSceneController : MonoBehaviour
{
    private SaveSceneModelView m_modelView;
    /// <summary>
    /// Finds the popup or instantiates it from Resources, and builds a new browse handler in both
    /// cases. sceneBrowseHandler is set only here, so modelView must be read before it is used.
    /// </summary>
    public SaveSceneModelView modelView
    {
        get
        {
            if (m_modelView == null)
            {
                m_modelView = FindObjectOfType<SaveSceneModelView>();
                if (m_modelView == null)
                {
                    GameObject prefab = Resources.Load<GameObject>("UI/SaveScenePopup");
                    m_modelView = Instantiate(prefab).GetComponent<SaveSceneModelView>();
                    sceneBrowseHandler = new SceneBrowseHandler(m_modelView.FileBrowser, m_modelView.GetComponent<PopupView>());
                    // A newly built popup starts hidden and is placed under the popup queue at the
                    // zero position.
                    m_modelView.gameObject.SetActive(false);

                    sceneBrowseHandler.SetupBrowser();

                    QueuedPopupViews.SetChild(m_modelView.transform);
                    m_modelView.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
                else
                {
                    sceneBrowseHandler = new SceneBrowseHandler(m_modelView.FileBrowser, m_modelView.GetComponent<PopupView>());
                    sceneBrowseHandler.SetupBrowser();
                }
            }
            return m_modelView;
        }
    }

    private SceneBrowseHandler sceneBrowseHandler;

    private const float FIND_COMPONENTS_DELAY = 0.15f;

    [SerializeField] private Sprite _tickSprite;
    /// <summary>
    /// Loads the default sprite when none is assigned.
    /// </summary>
    private Sprite tickSprite => _tickSprite ?? (_tickSprite = Resources.Load<Sprite>("Images/DefaultUI/tick"));
    [SerializeField] private Sprite _xSprite;
    private Sprite xSprite => _xSprite ?? (_xSprite = Resources.Load<Sprite>("Images/DefaultUI/x_mark"));

    private Action saveSuccessFinishDelegate;

    /// <summary>
    /// On failure the autosave tag is restored and the Retry popup calls this again with the same
    /// filename.
    /// </summary>
    private void OnSaveReceived(string filename)
    {
        CameraController cameraController = CameraController.self;

        // The autosave tag is dropped before saving and restored only if the save fails.
        bool isAutoSave = cameraController.isAutoSave;

        //Untag this as it's not an autosave now
        if (isAutoSave)
            cameraController.TagAsAutoSave(false);

        string path = cameraController.GetSceneFile(filename);
        if (cameraController.SaveScene(path))
        {
            //Tag this as a non newly scene
            cameraController.newSceneController.SetIsNewScene(false);
            cameraController.DisplaySceneName(filename);

            PopupUtility.Show(new PopupUtility.PopupParameters
            {
                iconSprite = tickSprite,
                description = "File Saved",
                windowWidth = 250f,
                autoHideDur = 1f
            });

            //Using PopupUtility.onFinishShow coroutine instead of OnTaskFinish because onFinishShow did
            // not work when called Hide popup too early - OnTaskFinish calls when popup Hide called for the first time
            if (saveSuccessFinishDelegate != null)
            {
                // Listens on the front queued popup, or on the utility popup if the queue is
                // empty.
                PopupView popupUtility = QueuedPopupViews.Peak() ?? PopupUtility.instance;

                Action onFinishShow = null;
                onFinishShow = () =>
                {
                    //Skip the first call of ShowTaskFinish that occurs when popupUtility.autoHideDur has passed
                    // and PopupUtility called Hide function

                    popupUtility.onFinishShow -= onFinishShow;

                    //Action that calls only when popup has been hided
                    Action onFinishClose = null;
                    onFinishClose = () =>
                    {
                        Utils.CallMethodNextFrame(() =>
                        {
                            //Callback to what component called save
                            saveSuccessFinishDelegate();
                            saveSuccessFinishDelegate = null;
                        });

                        popupUtility.onFinishClose -= onFinishClose;
                    };

                    popupUtility.onFinishClose += onFinishClose;
                };

                popupUtility.onFinishShow += onFinishShow;
            }

            SceneModified.Clear();

            //If in Portal mode, send stuffs to server too
            if (Application.platform == RuntimePlatform.WebGLPlayer
                && cameraController.portalHandler != null)
            {
                if (cameraController.portalHandler.IsPortal == true)
                {
                    cameraController.portalHandler.SendSketchToServer(path);

                    // A manual save deletes server autosaves under the new filename, and an
                    // autosave deletes them under the original scene name.
                    if (!isAutoSave)
                        cameraController.portalHandler.DeleteAllAutoSaveOfSceneInServer(filename);
                    else
                        cameraController.portalHandler.DeleteAllAutoSaveOfSceneInServer(cameraController.originalSceneFileName);

                }
            }

            //Save sketch to user folder

            int userId = 0;
            ScribeLocalDBHandler scribeHandler = null;
            bool connectionState = false;

            // With no session, connectionState stays false and the per-user copy is skipped.
            if(MainSystem.login.currentSession != null)
            {
                userId = MainSystem.login.currentSession.userid;
                scribeHandler = new ScribeLocalDBHandler(userId);
                connectionState = scribeHandler.CheckUserDatabase();
            }

            //Get the local db of current user
            if (connectionState == true)
            {

                // The same file name is written a second time into the user's sketches folder and
                // then registered in the local database.
                string userPath = scribeHandler.UserSketchesPath + "/" + Path.GetFileName(path);

                if (cameraController.SaveScene(userPath) == true)
                {
                    if (scribeHandler.SaveUserSketch(Path.GetFileName(path)) != null)
                    {

                        // Server sync runs only when the local registration succeeded and the app
                        // is online.
                        if (MainSystem.login.connection.isConnectedOnline == true)
                        {
                            ScribeUserDBHandler scribeUserDBHandler = new ScribeUserDBHandler();
                            ScribeServerSyncHandler scribeServerSyncHandler = new ScribeServerSyncHandler();

                            //Start Synchronizing -----------------------------------
                            scribeUserDBHandler.CheckSettingsDatabase();

                            ScribePortalUser user = scribeUserDBHandler.GetPortalUserByID(userId);
                            scribeServerSyncHandler.UserSynchronize(user);

                            //--------------------------------------------------------
                        }
                    }
                }
            }

            SceneModified.Clear();
        }
        else
        {
            //Flag the autosave back to tags
            if (isAutoSave == true)
                cameraController.TagAsAutoSave(isAutoSave);

            PopupUtility.Show(xSprite, "Save Failed", "Retry", delegate { OnSaveReceived(filename); });
        }
    }

    /// <summary>
    /// Offline skips the address check. Online without an address, the address UI runs DoSaveScreen
    /// when it closes.
    /// </summary>
    public void OnClickSave()
    {
        //Check first if the connection is not online
        if(MainSystem.login.connection.isConnectedOnline == false)
        {
            DoSaveScreen();
            return;
        }

        if(TryShowAddressUI(DoSaveScreen) == false)
            DoSaveScreen();
    }
    /// <summary>
    /// Do a save with preset save name and location. When it finished saving, given callback is invoked
    /// either there is save system needs to be called.
    /// </summary>
    /// <param name="onSaveSuccess">Delegate after a file are saved, if given invalid then logs an error and not run.</param>
    public void TrySave(Action onSaveSuccess)
    {
        if (onSaveSuccess == null)
        {
            Debug.LogError("OnSave can't be called without delegates");
            return;
        }

        // Unlike OnClickSave, this checks the address even offline and always saves under the
        // current name, even for a new scene.
        Action show = () => { OpenSaveScreen(onSaveSuccess);  };
        if (TryShowAddressUI(show) == false)
            show.Invoke();
    }

    private void DoSaveScreen()
    {
        // A scene that was never saved goes to Save As so the user picks a name.
        if (CameraController.self.newSceneController.isNewScene)
            NullOpenSaveAsScreen();
        else
            OpenSaveScreen(null);
    }

    /// <summary>
    /// True means the address UI is shown and will run the action when closed, so the caller must
    /// not run it as well.
    /// </summary>
    private bool TryShowAddressUI(Action onAddressClosed)
    {
        AddressPropertyController addressProperty = MainSystem.addressProperty;
        if(addressProperty.hasAssignedAddress == false)
        {
            addressProperty.ShowAddAddress(onAddressClosed);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Save the scene with current name and location. When it finished saving, show
    /// a successful saving.
    /// </summary>
    private void OpenSaveScreen(Action onSaveSuccess)
    {
        CameraController cameraController = CameraController.self;
        // Reading modelView here also builds the browse handler.
        var scenes = SceneFileHelper.GetLocalSavedSceneFiles(modelView.FileBrowser.SortOrder);
        modelView.IsFilenameExisting = () => scenes.Find(x => x.mainName == modelView.targetFilename) != null;
        // Clearing this makes the browser's save button do nothing until Save As sets it again.
        modelView.OnSaveClicked = null;

        saveSuccessFinishDelegate = onSaveSuccess;
        // Saves at once under the current scene name, with no dialog.
        OnSaveReceived(cameraController.sceneName);
    }

    /// <summary>
    /// Save asks user for the name of the file
    /// </summary>
    public void OnClickSaveAs()
    {
        //Check first if the connection is not online
        if (MainSystem.login.connection.isConnectedOnline == false)
        {
            NullOpenSaveAsScreen();
            return;
        }

        if (TryShowAddressUI(NullOpenSaveAsScreen) == false)
            NullOpenSaveAsScreen();
    }
    /// <summary>
    /// Do a save as with preset save name and location. When it finished saving, given callback is invoked
    /// either there is save system needs to be called.
    /// </summary>
    /// <param name="onSaveSuccess">Delegate after a file are saved, if given invalid then logs an error and not run.</param>
    public void TrySaveAs(Action onSaveSuccess)
    {
        if (onSaveSuccess == null)
        {
            Debug.LogError("OnSaveAs can't be called without delegates");
            return;
        }

        Action show = () => { OpenSaveAsScreen(onSaveSuccess); };
        if (TryShowAddressUI(show) == false)
            show.Invoke();
    }

    private void NullOpenSaveAsScreen()
    {
        OpenSaveAsScreen(null);
    }

    /// <summary>
    /// Ask user what should be the name of the file, and when the user is done, save the file
    /// and show success after saving the file.
    /// </summary>
    private void OpenSaveAsScreen(Action onSaveSuccess)
    {
        bool isConnectedOnline = MainSystem.login.connection.isConnectedOnline;
        QueuedPopupViews.ShowTarget(modelView.GetComponent<PopupView>());

        CameraController cameraController = CameraController.self;
        modelView.FileBrowser.ClearOptions();

        // A negative user id skips listing the user's sketches, but the list is still filtered and
        // shown.
        int userID = MainSystem.login.currentUserId;
        if (userID >= 0)
        {
            ScribeLocalDBHandler scribeHandler = new ScribeLocalDBHandler(userID);
            if (scribeHandler.CheckUserDatabase() == true)
            {
                List<string> UserSketchPaths = scribeHandler.GetUserSketchFilenames();
                sceneBrowseHandler.GenerateSceneList(UserSketchPaths.ToArray(), false);
            }
        }

        sceneBrowseHandler.FilterSceneList();
        modelView.SetCurrentSceneName(cameraController.sceneName);
        modelView.IsFilenameExisting = () => sceneBrowseHandler.FindScene(modelView.targetFilename) != null;
        saveSuccessFinishDelegate = onSaveSuccess;

        modelView.FileBrowser.OnOpen();

        // The save runs only when the user confirms in the browser. The callback stored above is
        // read then.
        modelView.OnSaveClicked = OnSaveReceived;
    }
}
