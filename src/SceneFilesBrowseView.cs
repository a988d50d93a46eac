/*
 * Shows the scene files in a popup list. ShowOptions rebuilds one SceneFileView row per entry in
 * viewedScenes and forwards button clicks to the events the owner subscribes to. Deletion runs
 * from StartDeleteAnimation through staggered tweens to OnDeleteComplete, which raises
 * onDeleteFinished and calls Purge to destroy the rows. The sort order is static and is saved in
 * PlayerPrefs when the view is destroyed.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SceneFilesBrowseView : MonoBehaviour
{
	private const float fileBrowserSpacing = 2f;

	public SearchBarView searchBar;
	/// <summary>
	/// Static, so the chosen order is shared by all instances and survives the popup being
	/// recreated.
	/// </summary>
	private static SceneSortOrder sortOrder;

	APEXDropdown sortDropdown;

	#region Unity Fields
	[SerializeField] GameObject		loadSceneView;
	#endregion

	VerticalSelection               m_verticalSelection;

    public List<SceneOptionData> viewedScenes = new List<SceneOptionData>();
    List<SceneFileView> views = new List<SceneFileView>();

    public event Action<SceneFileView> onPrimaryClicked;
	public event Action<SceneFileView> onDeleteClicked;
	public event Action<SceneOptionData> onDeleteFinished;
    public event Action<SceneSortOrder> onSortChanged;

    /// <summary>
    /// The setter raises onSortChanged on every assignment, even when the value is unchanged.
    /// </summary>
    public SceneSortOrder SortOrder
    {
        get
        {
            return sortOrder;
        }

        set
        {
            sortOrder = value;
            if (null != onSortChanged)
            {
                onSortChanged(sortOrder);
            }
        }
    }

    public void Awake()
	{
        // Restores the saved order, falling back to the current static value when nothing has been
        // saved.
        SortOrder = (SceneSortOrder) PlayerPrefs.GetInt("SceneSortOrder", (int) sortOrder);
    }

	/// <summary>
	/// Options are added as Recent then Name, and the dropdown is selected by the enum's integer
	/// value, so option positions must match the enum values. Closing clears the rows before the
	/// popup closes, and OnCloseClean runs once the popup has finished closing.
	/// </summary>
	public void Init(string title,Text headerText, APEXDropdown _sortDropdown, APEXButton closeButton)
	{
		List<APEXDropdown.OptionData> options = new List<APEXDropdown.OptionData>()
		{
            CreateSortOption(SceneSortOrder.Recent),
            CreateSortOption(SceneSortOrder.Name)
		};

		sortDropdown = _sortDropdown;
        sortDropdown.ClearOptions();
        sortDropdown.AddOptions(options);
        sortDropdown.value = (int)sortOrder;
        sortDropdown.itemText.fontSize = 20;

		headerText.GetComponentInParent<Image>().color = UITheme.modal_top_bg.color;

		ApplyButtonTheme.ApplyButtonColor(closeButton);
		BindCloseIconColor(closeButton);
		closeButton.ForceStateUpdate(APEXSelectState.Normal);

		headerText.text = title;
		headerText.color = UITheme.modal_top_text.color;
		ApplyTextTheme.ApplyH1(headerText);

		closeButton.onClick.AddListener(() =>
		{
            // Clean up Objects
            ClearOptions();

            // Close Popup
            QueuedPopupViews.CloseCurrent();
        });

		ExpandPopup popup = GetComponentInParent<ExpandPopup>();
		if (popup != null)
		{
			popup.onFinishClose += OnCloseClean;
		}
	}

	void OnDestroy()
	{
		// Saves the order, destroys the rows and unsubscribes from the popup before the event
		// handlers are cleared.
		PlayerPrefs.SetInt("SceneSortOrder", (int)sortOrder);
        ClearOptions();

		ExpandPopup popup = GetComponentInParent<ExpandPopup>();
		if (popup != null)
		{
			popup.onFinishClose -= OnCloseClean;
		}

        // Removing callbacks when destroyed because of number of ShowSceneFiles calls.
        this.onPrimaryClicked = null;
		this.onSortChanged = null;
		onPrimaryClicked = null;
		onDeleteClicked = null;
		onDeleteFinished = null;
    }

	private static void BindCloseIconColor(APEXButton targetCloseButton)
	{
		ColorBlock originalColors = targetCloseButton.colors;
		
		APEXButton.AttachIconContent(targetCloseButton, originalColors, targetCloseButton.transform.GetChild(0).GetComponent<Graphic>());
	}

	/// <summary>
	/// Each option captures its own enum value, so clicking it assigns exactly that order.
	/// </summary>
	private APEXDropdown.OptionData CreateSortOption(SceneSortOrder order)
    {
        return new APEXDropdown.OptionData()
        {
            text = order.ToString(),
            onClick = () =>
            {
                SortOrder = order;
            }
        };
    }

	/// <summary>
	/// Created lazily under this transform on first access, with 2-unit spacing between rows.
	/// </summary>
	public VerticalSelection verticalSelection
	{
		get
		{
			if (m_verticalSelection == null)
			{
				m_verticalSelection = VerticalSelection.CreateInstance(transform, 0);
				m_verticalSelection.SetSpacing(fileBrowserSpacing);
			}

			return m_verticalSelection;
		}
	}

	public List<SceneFileView> Views
	{
		get
		{
			return views;
		}
	}

	/// <summary>
	/// Returns the first component whose object name matches and throws if there is none, so the
	/// row prefab must contain the named children.
	/// </summary>
	private static T GetFromName<T>(T[] items, string target) where T : MonoBehaviour
	{
		foreach (T item in items)
		{
			if (item.name == target)
			{
				return item;
			}
		}
		throw new Exception("Invalid Target: " + target);
    }

    /// <summary>
    /// Instantiates the row prefab in the content area and finds its parts by fixed child names. An
    /// empty mainName keeps the prefab's text. The row starts with its icon hidden and its frames
    /// reset to stretch.
    /// </summary>
    private SceneFileView CreateSceneFile(SceneOptionData option)
    {
        SceneFileView view = new SceneFileView();
        GameObject item = Instantiate(loadSceneView, verticalSelection.contentArea);
        item.transform.localScale = Vector3.one;

        UIThemeBindExtension.Bind_Get_MAIN_Miscellaneous(item.transform.Find("MainFrameButton/OutlineImage").GetComponent<Image>());

        view.gameObject = item;
        view.mainFrameRT = item.transform.Find("MainFrameButton").GetComponent<RectTransform>();
        view.redFrameRT = item.transform.Find("RedFrameImage").GetComponent<RectTransform>();
        view.closeLine1 = view.redFrameRT.Find("CloseLineImage1").GetComponent<RectTransform>();
        view.closeLine2 = view.redFrameRT.Find("CloseLineImage2").GetComponent<RectTransform>();

        var buttons = item.GetComponentsInChildren<APEXButton>();
        view.deleteButton = GetFromName(buttons, "Delete");
		view.deleteButton.RemoveNavigationMode();
        view.primaryButton = GetFromName(buttons, "MainFrameButton");
		view.primaryButton.RemoveNavigationMode();
        var texts = item.GetComponentsInChildren<Text>();
        view.mainText = GetFromName(texts, "MainName");

        view.mainText.text = (option.mainName.Length > 0) ? option.mainName : view.mainText.text;
        view.icon = view.mainFrameRT.transform.Find("Icon").GetComponent<RectTransform>();
        view.data = option;

        ShowIcon(view, false);
        view.Reset();
        return view;
    }

    /// <summary>
    /// The icon and the delete button are shown alternately. Showing the icon doubles the text's
    /// left offset to make room, for example 20 becomes 40.
    /// </summary>
    private void ShowIcon(SceneFileView view, bool show)
    {
        RectTransform mainTextRT = view.mainText.GetComponent<RectTransform>();
        view.icon.gameObject.SetActive(show);
        view.deleteButton.gameObject.SetActive(!show);
        var offset = mainTextRT.offsetMin;
        var width = offset.x * 2f;
        offset.x = (show ? width : offset.x);
        mainTextRT.offsetMin = offset;
    }

    /// <summary>
    /// The "Create New" row calls the new-scene controller directly and gets no ApplyCallbacks, so
    /// it never raises onPrimaryClicked or onDeleteClicked.
    /// </summary>
    private void CreateNewScene()
    {
        SceneOptionData data = SceneOptionData.Create("Create New", string.Empty, new System.DateTime(0),null);
        SceneFileView view = CreateSceneFile(data);

        view.primaryButton.onClick.AddListener(CameraController.self.newSceneController.OnNewSceneClicked);
        ShowIcon(view, true);

        views.Add(view);
    }

    /// <summary>
    /// The handlers check the events when clicked, so subscribers added after the row was built are
    /// still notified.
    /// </summary>
    private void ApplyCallbacks(SceneFileView view)
    {
        view.primaryButton.onClick.AddListener(() =>
        {
            if (null != onPrimaryClicked)
            {
                onPrimaryClicked(view);
            }
        });
        view.deleteButton.onClick.AddListener(() =>
        {
            if (null != onDeleteClicked)
            {
                onDeleteClicked(view);
            }
        });
    }

    public void ClearOptions()
	{
        foreach (SceneFileView sceneFileView in views)
		{
			// Skips rows whose GameObject Unity has already destroyed, for example by Purge.
			if(sceneFileView.gameObject!=null)
				sceneFileView.Destroy();
		}
        views.Clear();
	}

    /// <summary>
    /// Always clears the list first. The "Create New" row goes first only while
    /// LoadSceneController.onInit is true.
    /// </summary>
    public void ShowOptions()
    {
		ClearOptions();

        if(viewedScenes!=null)
		{
			if (LoadSceneController.onInit)
			{
				CreateNewScene();
			}

			foreach(SceneOptionData sceneOption in viewedScenes)
			{
				SceneFileView view = CreateSceneFile(sceneOption);
				ApplyCallbacks(view);
				views.Add(view);
			}
		}
		
		verticalSelection.CheckForNoResults();
		//The File Browser does not scroll. This gets around the error of the scrollbar not appearing selected on the left
		Utils.CallMethodNextFrame(() =>
		{
			// Deferred one frame so that the layout has been built before the scrollbar is set to
			// the top.
			verticalSelection.ScrollRect.verticalScrollbar.value = 1f;
		});
    }

	/// <summary>
	/// Switches the layout group and the size fitter together; they are off during a delete so
	/// layout does not overwrite tweened positions.
	/// </summary>
	public void EnableLayoutControl(bool flag)
    {			
		RectTransform content = verticalSelection.ScrollRect.content.gameObject.transform as RectTransform;
		LayoutGroup sizeView = content.GetComponent<LayoutGroup>();
		ContentSizeFitter resizeForPopup = content.GetComponent<ContentSizeFitter>();
		sizeView.enabled = resizeForPopup.enabled = flag;
	}


	public void OnOpen()
	{
		if(sortDropdown != null)
			sortDropdown.value = (int) sortOrder;
		
		searchBar.UpdateSearchPattern();
	}
		
	List<GameObject> _objectsToDelete = new List<GameObject>();

	/// <summary>
	/// Destroys rows whose delete animation has finished, then restores layout so the rows that
	/// were not animated snap into place.
	/// </summary>
	public void Purge()
	{
		if (_objectsToDelete.Count == 0)
		{
			return;
		}

		for (int i = 0; i < _objectsToDelete.Count; i++)
		{
			GameObject.Destroy(_objectsToDelete[i]);
		}

		_objectsToDelete.Clear();

		EnableLayoutControl(true);
	}

	public void OnCloseClean()
	{
		searchBar.CloseInputHolder();
		Purge();
	}

	/// <summary>
	/// onDeleteFinished is raised only for non-null data, but Purge runs in every case.
	/// </summary>
	public void OnDeleteComplete(SceneOptionData data)
	{
		if (data != null)
		{
			if (onDeleteFinished != null)
			{
				onDeleteFinished(data);
			}
		}
		Purge();
	}

	/// <summary>
	/// Runs the callback after delay seconds on this component's coroutine; a null callback is
	/// ignored.
	/// </summary>
	internal void CallTweenCallbackWithDelay(TweenCallback callback, float delay = 0f)
	{
		StopCoroutine(CallTweenCallbackWithDelayCoroutine(callback, delay));
		StartCoroutine(CallTweenCallbackWithDelayCoroutine(callback, delay));
	}

	private IEnumerator CallTweenCallbackWithDelayCoroutine(TweenCallback callback, float delay = 0f)
	{
		yield return new WaitForSeconds(delay);

		if(callback != null)
			callback();
    }

	/// <summary>
	/// The row is removed from views before the loop, so views[i] for i at or after the removed
	/// row's sibling index are the rows below it. Each of those rows moves to the position the row
	/// above it held; positions are read now, before any tween moves them. With the base delay of
	/// 0.3525, the first row below starts at 0.3775 and the second at 0.4025.
	/// </summary>
	public void StartDeleteAnimation(SceneFileView fileView, SceneOptionData data)
	{
		_objectsToDelete.Add(fileView.gameObject);
		EnableLayoutControl(false);

		views.Remove(fileView);
		float delay = fileView.DeleteAnimation();

		var iOfRemovedFile = fileView.gameObject.transform.GetSiblingIndex();
		var scrollRect = verticalSelection.ScrollRect;
		var viewport = scrollRect.GetComponent<RectTransform>().rect.height;
		var scrollOffset = scrollRect.content.anchoredPosition.y;
		var area = viewport + scrollOffset;

		var graceDistance = 50f; // Insure that tweens are out of scope so that screen does not jumps on delete.

		int size = views.Count;
		// The deleted row was last, so only its own animation has to finish before completing.
		if (iOfRemovedFile >= size)
		{
			CallTweenCallbackWithDelay(() => { OnDeleteComplete(data); }, delay);
		}
		else
		{
			float duration = 0.15f;
			float lastDelay = 0.025f;

			Tweener lastTweener = null;

			for (int i = iOfRemovedFile; i < size; i++)
			{
				var view = views[i];

				// Rows below the visible area plus 50 stop the loop; they are placed by layout
				// when Purge re-enables it.
				if (Mathf.Abs(view.gameObject.transform.localPosition.y) > area + graceDistance)
				{
					break;
				}

				var newPos = i == iOfRemovedFile ? fileView.gameObject.transform.localPosition : views[i - 1].gameObject.transform.localPosition;

				lastTweener = view.LocalMoveUpAnimation(newPos, duration, lastDelay * (i - iOfRemovedFile + 1) + delay);
			}

			// Completion is tied to the last tween started; if none started, the base delay is
			// used instead.
			if (lastTweener != null)
				lastTweener.OnComplete(() => { OnDeleteComplete(data); });
			else
				CallTweenCallbackWithDelay(() => { OnDeleteComplete(data); }, delay);
		}
	}

	public class SceneFileView
	{
		internal Text mainText;
		internal Text subText;
		internal APEXButton deleteButton;
		internal APEXButton primaryButton;
		internal GameObject gameObject;
		internal SceneOptionData data;

		internal RectTransform mainFrameRT;
		internal RectTransform redFrameRT;
		internal RectTransform closeLine1;
		internal RectTransform closeLine2;
		internal RectTransform icon;

		/// <summary>
		/// The main frame slides left by 110% of its width over 0.15 s. The close lines rotate ±45°
		/// from 0.0525 s for 0.15 s, and the red frame slides from 0.2475 s. The method returns
		/// 0.15 + 0.15 + 0.15 − 0.0975 = 0.3525 s.
		/// </summary>
		internal float DeleteAnimation()
		{
			float moveAnimationDur1 = 0.15f;
			float moveAnimationDur2 = 0.15f;
			float rotateAnimationDuration = 0.15f;

			redFrameRT.gameObject.SetActive(true);
			SetFrames(true);

			// The default ease is swapped only while these tweens are created, so each of them
			// uses InOutQuad, and then it is restored.
			Ease originalEase = DOTween.defaultEaseType;
			DOTween.defaultEaseType = Ease.InOutQuad;

			Vector3 pos = mainFrameRT.localPosition;
			pos.x -= (mainFrameRT.sizeDelta.x * 1.1f);
			mainFrameRT.DOLocalMove(pos, moveAnimationDur1);

			Vector3 rotation = new Vector3(0f, 0f, 45f);
			float lineRotateDelay = 0.35f;
			float delay1 = (moveAnimationDur1 * lineRotateDelay);

			closeLine1.DOLocalRotate(rotation, rotateAnimationDuration).SetDelay(delay1);
			closeLine2.DOLocalRotate(-rotation, rotateAnimationDuration).SetDelay(delay1);

			redFrameRT.DOLocalMove(pos, moveAnimationDur2).SetDelay(moveAnimationDur1 + (rotateAnimationDuration - delay1));

			DOTween.defaultEaseType = originalEase;
			return moveAnimationDur1 + moveAnimationDur2 + rotateAnimationDuration - (moveAnimationDur1 - delay1);
		}

		internal Tweener LocalMoveUpAnimation(Vector3 newPos, float dur, float delay)
		{
			return gameObject.transform.DOLocalMove(newPos, dur).SetDelay(delay).SetEase(Ease.InOutQuad);
		}

		/// <summary>
		/// Makes both frames the row's size again, clears the line rotations and re-stretches the
		/// frames after an animation.
		/// </summary>
		internal void Reset()
		{
			var mainRT = gameObject.GetComponent<RectTransform>();
			redFrameRT.sizeDelta = mainFrameRT.sizeDelta = mainRT.sizeDelta;

			closeLine2.localRotation = closeLine1.localRotation = Quaternion.identity;
			SetFrames(false);
		}

		/// <summary>
		/// For animation, the anchors collapse to the centre and the frames take the row's size so
		/// they can move freely; otherwise they stretch to fill the row with zero offsets.
		/// </summary>
		private void SetFrames(bool forAnimation)
		{
			var anchorMin = forAnimation ? new Vector2(0.5f, 0.5f) : new Vector2(0, 0);
			var anchorMax = forAnimation ? anchorMin : new Vector2(1, 1);
			mainFrameRT.anchorMin = redFrameRT.anchorMin = anchorMin;
			mainFrameRT.anchorMax = redFrameRT.anchorMax = anchorMax;

			if (forAnimation)
			{
				var mainRT = gameObject.GetComponent<RectTransform>();
				mainFrameRT.sizeDelta = redFrameRT.sizeDelta = mainRT.sizeDelta;
			}
			else
			{
				mainFrameRT.offsetMin = redFrameRT.offsetMin = mainFrameRT.offsetMax = redFrameRT.offsetMax = Vector2.zero;
			}
		}

		/// <summary>
		/// Listeners are removed before the object is destroyed, so no click callbacks remain
		/// attached.
		/// </summary>
		internal void Destroy()
		{
			deleteButton.onClick.RemoveAllListeners();
			primaryButton.onClick.RemoveAllListeners();
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	public class SceneOptionData
	{
		public string mainName;
		public string subName;
		public DateTime date;
		public object reference;

		public bool isAutoSave;
		public string originalSceneFile;

		/// <summary>
		/// The private constructor forces creation through Create, which replaces null names with
		/// "", so mainName.Length and matching never see null.
		/// </summary>
		private SceneOptionData() { }

		/// <summary>
		/// Creates a scene option data instance that takes in the name of the file and creates an object with it.
		/// </summary>

		public static SceneOptionData Create(string main, string sub, DateTime _date,
			object reference,
			bool isAutoSave = false,
			string originalSceneFile = "")
		{
            return new SceneOptionData
			{
				mainName = (main ?? ""),
				subName = (sub ?? ""),
				date = _date,
				reference = reference,
				isAutoSave = isAutoSave,
				originalSceneFile = originalSceneFile
			};
		}

		/// <summary>
		/// Copies the fields into a new instance; reference points to the same object as the
		/// source.
		/// </summary>
		public static SceneOptionData Create(SceneOptionData data)
		{
			return Create(data.mainName, data.subName, data.date, data.reference, data.isAutoSave, data.originalSceneFile);
		}

		/// <summary>
		/// Checks to see if either the main name or the sub name of the file matches with the given search pattern/string.
		/// </summary>
		/// <param name="searchPattern"> 
		/// the given search string/pattern that is entered 
		/// </param>

		public bool Matches(string searchPattern)
		{
			if (SceneFileHelper.MatchesSearchPattern(mainName, searchPattern))
			{
				return true;
			}
			if (SceneFileHelper.MatchesSearchPattern(subName, searchPattern))
			{
				return true;
			}
			return false;
		}
	}
}
