/*
 * Keeps the full scene list for a file browser, plus a filtered copy that it pushes into the
 * browser for display. SetupBrowser must run once to subscribe to the browser's search, sort and
 * delete events. Each of those events, and each finished delete, ends in FilterSceneList, which
 * refilters _allScenes by the search pattern and redraws. The list comes from local saved files or
 * from server paths. isLocalFile records which source the latest generate call used, and that
 * choice steers how deletes behave.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SceneBrowseHandler
{
    private SceneFilesBrowseView browser;

    /// <summary>
    /// Master list; every filter, find and delete works from it, while _filteredScenes only mirrors
    /// the last filter result.
    /// </summary>
    private List<SceneFilesBrowseView.SceneOptionData> _allScenes;
    private List<SceneFilesBrowseView.SceneOptionData> _filteredScenes;

    public PopupView popupView { get; private set; }

    public bool isLocalFile { get; private set; }

    public SceneBrowseHandler(SceneFilesBrowseView viewer, PopupView popupView)
    {
        _allScenes = new List<SceneFilesBrowseView.SceneOptionData>();
        _filteredScenes = new List<SceneFilesBrowseView.SceneOptionData>();
        browser = viewer;
        this.popupView = popupView;
    }

    public void SetupBrowser()
    {
        browser.onDeleteClicked += onSceneOptionDeleteClicked;
        popupView.onFinishShow += () =>
        {
            browser.ShowOptions();
        };

        browser.searchBar.onTextChanged += OnSearchPatternChanged;
        browser.onSortChanged += OnSortChanged;
        browser.onDeleteFinished += OnDeleteFinished;
    }

    public void GenerateSceneList(string[] sceneNames = null, bool addToExistingList = false)
    {
        // A null array means local files; anything else is treated as server paths and replaces
        // the whole list.
        isLocalFile = sceneNames == null;
        if (isLocalFile)
        {
            _allScenes = SceneFileHelper.GetLocalSavedSceneFiles(browser.SortOrder);
            return;
        }

        _allScenes =
            SceneFileHelper.GetScenesFromServerPath(sceneNames, browser.SortOrder);
    }

    List<SceneFilesBrowseView.SceneOptionData> tempAllScenes = new List<SceneFilesBrowseView.SceneOptionData>();

    /// <summary>
    /// Does nothing unless server paths are given and addToExistingList is true; a null array only
    /// marks the source as local.
    /// </summary>
    public void GenerateAutoSaveSceneList(string[] autoSaveScenes = null, bool addToExistingList = false, string url = "")
    {
        isLocalFile = autoSaveScenes == null;
        if (!isLocalFile)
        {
            if (addToExistingList)
            {
                List<SceneFilesBrowseView.SceneOptionData> tempAllScenes = new List<SceneFilesBrowseView.SceneOptionData>(_allScenes);
                _allScenes.Clear();

                foreach (string scene in autoSaveScenes)
                {
                    string[] splitScenePath = scene.Split(new char[] { '/' });

                    string serverSceneName = Path.GetFileNameWithoutExtension(scene);
                    // Example: "Kitchen-auto-save" gives index 8, which is stepped back to 7 to
                    // drop the separator, and Remove keeps "Kitchen". A name starting with the
                    // marker gives 0, an empty prefix, which becomes "New". A name without the
                    // marker gives -1, then -2, which makes Remove throw.
                    int splitIndex = serverSceneName.IndexOf("auto-save");

                    if (splitIndex != 0)
                    {
                        --splitIndex;
                    }

                    var firstPart = serverSceneName.Remove(splitIndex);
                    if (splitIndex == 0)
                    {
                        firstPart = "New";
                    }

                    _allScenes.AddRange(SceneFileHelper.GetScenesFromServerPath(new string[] { scene }, browser.SortOrder, true, firstPart));
                }

                // Previously listed scenes are appended after the new auto-save entries.
                _allScenes.AddRange(tempAllScenes);
            }
        }
    }

    public List<SceneFilesBrowseView.SceneOptionData> GetOriginalScenes()
    {
        return _allScenes.FindAll(x => x.isAutoSave == false);
    }



    public void IncludeLocalAutoSavesInSceneList()
    {
    }

    public void FilterSceneList()
    {
        _filteredScenes = SceneFileHelper.FilterSceneList(_allScenes, browser.searchBar.SearchPattern);
        browser.viewedScenes.Clear();
        browser.viewedScenes.AddRange(_filteredScenes);
        browser.ShowOptions();
    }

    public SceneFilesBrowseView.SceneOptionData FindScene(string name)
    {
        return _allScenes.Find(x => x.mainName == name);
    }

    public void OnDeleteFinished(SceneFilesBrowseView.SceneOptionData data)
    {
        if (data != null)
        {
            // Looking the entry up by mainName removes the instance actually held in _allScenes,
            // even when the passed object is a different instance with the same name.
            data = FindScene(data.mainName);
        }
        _allScenes.Remove(data);
        FilterSceneList();
    }

    public void OnSearchPatternChanged(string text)
    {
        // Skips refiltering while the search bar is hidden.
        if (browser.searchBar.gameObject.activeInHierarchy)
        {
            FilterSceneList();
        }
    }

    public void OnSortChanged(SceneSortOrder order)
    {
        SortSceneList(order);
        FilterSceneList();
    }

    void SortSceneList(SceneSortOrder order)
    {

        if (order == SceneSortOrder.Name)
        {
            // Name order sorts the master list in place. Other orders reload it from the current
            // user's sketch filenames in the local database, which also sets isLocalFile to false,
            // and leave the list unchanged when that database check fails.
            SceneFileHelper.SortSceneList(browser.SortOrder, ref _allScenes);
            return;
        }

        ScribeLocalDBHandler sldb = new ScribeLocalDBHandler(MainSystem.login.currentUserId);   
        if (sldb.CheckUserDatabase())
        {
            List<string> savedSketchPath = sldb.GetUserSketchFilenames();
            GenerateSceneList(savedSketchPath.ToArray(), true);
        }
    }

    private void onSceneOptionDeleteClicked(SceneFilesBrowseView.SceneFileView fileView)
    {
        CameraController cc = CameraController.self;
        SceneFilesBrowseView.SceneOptionData d = fileView.data;
        // The entry's reference is taken as the file path; a non-string reference gives null.
        string fileName = d.reference as string;
        bool readOnlyFile = false;
        if (isLocalFile)
        {
            // Read-only status is checked only for local files, so server entries are never
            // treated as read-only.
            readOnlyFile = new FileInfo(fileName).IsReadOnly;
        }

        if (readOnlyFile)
        {
            PopupUtility.Show("Oops!", "You do not have permission to delete this walkthrough", "Got It!", null, 475f);
        }
        else
        {
            // Only auto-saves and local files can be deleted; other entries get a notice instead.
            if (fileView.data.isAutoSave || isLocalFile)
            {
                PopupUtility.Show(
                    "Hold On!",
                    "Are you sure you want to delete this walkthrough?",
                    "Cancel",
                    null,
                    "Delete",
                    delegate
                    {
                        // In a WebGL portal, auto-saves are removed on the server, and a reported
                        // error returns before the animation so the entry stays listed. Outside
                        // the portal, the file path is deleted from disk.
                        if (Application.platform == RuntimePlatform.WebGLPlayer && cc.portalHandler != null && cc.portalHandler.IsPortal)
                        {
                            if (fileView.data.isAutoSave)
                            {
                                cc.portalHandler.DeleteAllAutoSaveOfSceneInServer(fileView.data.originalSceneFile);
                                if (cc.portalHandler.IsDownloadError)
                                {
                                    NotificationController.ShowPersistent("Error in deleting file.");
                                    return;
                                }
                            }
                        }
                        else
                        {
                                File.Delete(fileName);
                                
                        }

                        browser.StartDeleteAnimation(fileView, d);
                        
                    },
                    475f
                );
            }
            else
            {
                PopupUtility.Show(
                    "Oops!",
                    "Deleting a walkthrough is currently unavailable",
                    "Got It!",
                    null, 
                    475f
                );
            }
        }
    }
}
