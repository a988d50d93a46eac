/*
 * Drives the scene-load popup: a view created on first use lists scene files through a
 * SceneBrowseHandler, and picking one loads it after any multiplayer or unsaved-changes prompt. At
 * startup, LoadStartupSceneList lays a black blocker over a canvas and subscribes to the ready
 * event. The Awake coroutine waits for the popup queue and that blocker before raising the event.
 * OpenCommand removes the blocker, and the static onInit flag decides whether the list opens as a
 * first screen that cannot be closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
	
public class LoadSceneController : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances and true while the list is shown as the first screen, which has no
	/// close button. OpenSceneList sets it and DestroyInitialBG clears it.
	/// </summary>
	public static bool onInit = true;

	public event Action onLoadSceneReady;

	public bool hasOnLoadSceneReadyEvent => onLoadSceneReady != null;

	/// <summary>
	/// Assigned only inside the modelView getter, so it stays null until modelView has been read
	/// once.
	/// </summary>
	public SceneBrowseHandler sceneBrowseHandler { get; private set; }
	LoadSceneModelView m_modelView;
	/// <summary>
	/// Uses a view already in the scene, or instantiates the prefab, then builds the browse handler
	/// and subscribes the click handler. This runs only while the field is null, so the
	/// subscription is made once per view.
	/// </summary>
	LoadSceneModelView modelView{
		get{
			if(m_modelView == null) {
				m_modelView = FindObjectOfType<LoadSceneModelView>();
				if(m_modelView == null){
				var prefab = Resources.Load<GameObject>(@"UI/LoadScenePopup");
				var gameOb = Instantiate(prefab);
				m_modelView = gameOb.GetComponent<LoadSceneModelView>();
				}

				sceneBrowseHandler = new SceneBrowseHandler(m_modelView.FileBrowser, m_modelView.GetComponent<PopupView>());
				m_modelView.FileBrowser.onPrimaryClicked += OnSceneOptionClicked;

				sceneBrowseHandler.SetupBrowser();
				Resources.UnloadUnusedAssets();
			}

			return m_modelView;
		}
	}

    GameObject initialBG;
    /// <summary>
    /// Static so that OccupyCanvas can create it without an instance. FindPopupCanvas polls it and
    /// OpenCommand destroys it.
    /// </summary>
    static GameObject blocker;

    void Awake()
    {
        onInit = onInit;
        StartCoroutine(FindPopupCanvas());
    }

	public static void OccupyCanvas(Canvas canvas)
	{
		blocker = new GameObject("Blocker");
		var image = blocker.AddComponent<Image>();
		image.color = Color.black;

		// Parenting to the canvas, anchoring from 0 to 1 and using zero offsets stretches the
		// black image over the whole canvas.
		image.transform.SetParent(canvas.transform);
		image.transform.localScale = Vector3.one;
		image.rectTransform.anchorMax = Vector3.one;
		image.rectTransform.anchorMin = Vector2.zero;
		image.rectTransform.offsetMax = image.rectTransform.offsetMin = Vector3.zero;
	}

    /// <summary>
    /// Polls once per frame until the popup queue is initialised and a blocker exists, so the ready
    /// event fires only after OccupyCanvas has run. Until then the coroutine keeps waiting.
    /// </summary>
    IEnumerator FindPopupCanvas()
    {
        while (!QueuedPopupViews.isInitialized || blocker == null) yield return null;

        ActivateInitialBG();

        if (onLoadSceneReady != null)
            onLoadSceneReady();
    }

    public void LoadStartupSceneList()
    {
        var sys = MainSystem.shared;

        OccupyCanvas(sys.newCanvas.GetComponent<Canvas>());
        // Raised by FindPopupCanvas once its wait ends.
        onLoadSceneReady += sys.BrowseToLoadScene;
    }

    public void ActivateInitialBG()
    {
        PopupUtility.ShowBackground();
    }


    public void OpenCommand(string[] rawSceneStrings, bool includeAutoSaves = false)
	{
		// Removes the startup blocker, if there is one, before the list is shown.
		if (blocker)
			DestroyImmediate(blocker);

		modelView.FileBrowser.ClearOptions();
		sceneBrowseHandler.GenerateSceneList(rawSceneStrings);
		OpenSceneList(onInit);
	}

    public void OpenLocalCommand()
    {
        modelView.FileBrowser.ClearOptions();
        sceneBrowseHandler.GenerateSceneList(null);
        // Always opens as a closable list, whatever onInit holds.
        OpenSceneList(false);
    }

    public void IncludeInSceneList(string[] rawSceneStrings, string url)
    {
        sceneBrowseHandler.GenerateAutoSaveSceneList(rawSceneStrings, true, url);
        OpenSceneList(onInit);
    }

    /// <summary>
    /// With isInitLoad true, the close button is hidden, the background stays off and the popup is
    /// shown with false. The options are cleared and refiltered after the popup is shown.
    /// </summary>
    void OpenSceneList(bool isInitLoad)
    {
        modelView.FileBrowser.OnOpen();
        modelView.IsCloseActive = !isInitLoad;

        LoadSceneController.onInit = isInitLoad;

        QueuedPopupViews.SetBackgroundActive(!LoadSceneController.onInit);
        QueuedPopupViews.ShowTarget(modelView.GetComponent<PopupView>(), !LoadSceneController.onInit);

        (modelView.transform as RectTransform).anchoredPosition = Vector2.zero;

        modelView.FileBrowser.ClearOptions();
        sceneBrowseHandler.FilterSceneList();

        modelView.IsCloseActive = !isInitLoad;

        CameraController.self.DeselectWithoutEvent();
    }

    public void GenerateSceneList(string[] rawSceneStrings)
    {
        sceneBrowseHandler.GenerateSceneList(rawSceneStrings);
        modelView.FileBrowser.ClearOptions();
        sceneBrowseHandler.FilterSceneList();
    }

	void OnSceneOptionClicked(SceneFilesBrowseView.SceneFileView fileView)
	{
		// For example, a master client picking a server file gets false and loads directly, while
		// a connected non-master client always gets the prompt.
		bool showMultiplayerLeavePopup = (Multiplayer.isConnected && sceneBrowseHandler.isLocalFile) ||
		(Multiplayer.isConnected && !PhotonNetwork.isMasterClient);
		if(showMultiplayerLeavePopup)
		{
			PopupUtility.PopupParameters popupParams = PopupUtility.CreateParameters();
			popupParams.headerTitle = "Hold On!";
			popupParams.description = $"Leaving this property will remove you from this multiplayer session";
			popupParams.btn1Str= "Cancel";
			popupParams.btn2Str = MultiplayerConnectViewModel.leaveMultiplayerText;
			popupParams.btn2Width = 210f;
			popupParams.btn2Method = () => {
				PhotonNetwork.Disconnect();
				QueuedPopupViews.CloseAll();
				// Disconnects first, then continues through the unsaved-changes check.
				LoadSelectedScene(fileView);

			};
			PopupUtility.Show(popupParams);

			return;
		}
		LoadSelectedScene(fileView);
	}

	void LoadSelectedScene(SceneFilesBrowseView.SceneFileView fileView) {
		var sys = CameraController.self;
		// Both prompt buttons end by clearing the modified flag and calling this method again,
		// which then takes the load branch.
		if (SceneModified.isModified)
		{
			PopupUtilityExtensions.ShowSceneHaveChanges(() => {	OnLeaveWithoutSavingButtonClicked(fileView);}, () => {OnSaveAndLeaveButtonClicked(fileView);});
		}
		else
		{
			var data = fileView.data;
			sys.LoadSceneCB(data.reference as string, fileView.data.isAutoSave, fileView.data.originalSceneFile);
			Close();
		}
	}

    /// <summary>
    /// Also clears onInit through DestroyInitialBG, so later OpenCommand calls open a closable
    /// list.
    /// </summary>
    public void Close()
    {
        var sys = CameraController.self;
        QueuedPopupViews.CloseCurrent();
        DestroyInitialBG();

        modelView.FileBrowser.ClearOptions();
        sys.autoSaveController.EnableAutoSave();
    }

    public void DestroyInitialBG()
    {
        if (LoadSceneController.onInit) 
			LoadSceneController.onInit = false;
        PopupUtility.HideBackground();
    }
    void OnLeaveWithoutSavingButtonClicked(SceneFilesBrowseView.SceneFileView fileView)
    {
		SceneModified.Clear();
		QueuedPopupViews.CloseAll();
		LoadSelectedScene(fileView);
    }

	void OnSaveAndLeaveButtonClicked(SceneFilesBrowseView.SceneFileView fileView)
	{
		var sys = CameraController.self;
		var path = sys.GetSceneFile();

		var saveController = sys.saveSceneController;
		if (sys.newSceneController.IsPathNeedsSaveScreen(path))
		{
			// Compares by display text. When the chosen file is the open scene, a successful save
			// only closes the popups and no reload follows.
			var isSameScene = sys.sceneName == fileView.mainText.text;
			saveController.TrySave(() => {
				if (!isSameScene)
					OnLeaveWithoutSavingButtonClicked(fileView);
				else
					QueuedPopupViews.CloseAll();
			});
		}
		else
		{
			// Popups are closed before the save-as dialog. When it completes, the leave path
			// clears the flag and loads the chosen scene.
			QueuedPopupViews.CloseAll();
			saveController.TrySaveAs(() => { OnLeaveWithoutSavingButtonClicked(fileView); });
		}
	}
}
