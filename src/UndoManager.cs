/*
 * Singleton MonoBehaviour that loads the undo/redo toolbar prefab from Resources under the main
 * toolbar's parent, connects its buttons to UndoAction.DoUndo and DoRedo, and enables them from
 * CanUndo and CanRedo. UndoAction's current setter calls UpdateButtonAvailabilities, so the
 * buttons must exist before any action is built. CreateSingletonInstance is the entry point, and
 * it also adds the UndoMultiplayer component.
 */
using UnityEngine;
using UnityEngine.UI;

public class UndoManager : MonoBehaviour
{
	private static UndoManager _instance;
	
	private const string TOOLBAR_PREFAB = "UI_v2/UndoRedoToolbar";
	private const string UNDO_BUTTON = "UndoButton";
	private const string REDO_BUTTON = "RedoButton";

	private GameObject toolbarGO;
	private APEXButton undoButton;
	private APEXButton redoButton;
	
	private UndoMultiplayer _undoMultiplayerRef;
	private UndoMultiplayer undoMultiplayerRef => _undoMultiplayerRef ??= GetComponent<UndoMultiplayer>();

	public static UndoManager instance => _instance;

	public enum Status { OnUndo, OnRedo, None }

	private void Awake()
	{
		_instance = this;
	}

	void OnDestroy()
	{
		Destroy(toolbarGO);
		_instance = null;
	}

	/// <summary>
	/// A second call logs an error and keeps the existing instance.
	/// </summary>
	public static void CreateSingletonInstance()
	{
		if(_instance != null) {
			Debug.LogError("Already has a singleton instance: " + _instance);
			return;
		}
		GameObject go = new GameObject("UndoManager");
		UndoManager undoManager = go.AddComponent<UndoManager>();
		undoManager._undoMultiplayerRef = undoManager.gameObject.AddComponent<UndoMultiplayer>();
		// Awake sets _instance before the UI is built.
		undoManager.Awake();
		undoManager.InstantiateUI();
	}

	/// <summary>
	/// Does nothing once a toolbar exists, so the toolbar and its click listeners are added only
	/// once.
	/// </summary>
	public void InstantiateUI()
	{
		if(toolbarGO != null) {
			return;
		}

		InitializeToolbarGameObject();
		InitializeButtons();
		AddButtonDelegates();
		UpdateButtonAvailabilities();
	}

	void InitializeToolbarGameObject()
	{
		GameObject toolbar = Resources.Load(TOOLBAR_PREFAB) as GameObject;
		toolbarGO = Instantiate(toolbar);
		// The toolbar is placed first among its siblings and offset by 25 units left and down,
		// because Vector2.one times -25 gives (-25, -25).
		toolbarGO.transform.SetParent(Toolbar.self.transform.parent);
		toolbarGO.transform.SetAsFirstSibling();
		toolbarGO.GetComponent<RectTransform>().anchoredPosition = Vector2.one * -25;
	}

	void InitializeButtons()
	{
		undoButton = toolbarGO.transform.Find(UNDO_BUTTON).GetComponent<APEXButton>();
		redoButton = toolbarGO.transform.Find(REDO_BUTTON).GetComponent<APEXButton>();

		ApplyButtonTheme.ApplyButtonColor(undoButton);
		ApplyButtonTheme.ApplyButtonColor(redoButton);

		// The disabled colour becomes the themed normal colour at half alpha. Both buttons share
		// this colour block, so a button that can't be used looks dimmed.
		ColorBlock colors = undoButton.colors;
		Color normalColor = colors.normalColor;
		normalColor.a = .5f;
		colors.disabledColor = normalColor;
		undoButton.colors = redoButton.colors = colors;

		undoButton.SetNavigationMode(Navigation.Mode.None);
		redoButton.SetNavigationMode(Navigation.Mode.None);
	}

	void AddButtonDelegates()
	{
		undoButton.onClick.AddListener(InternalOnClickUndo);
		redoButton.onClick.AddListener(InternalOnClickRedo);
	}

	public void ShowUndoRedoButtons(bool show)
	{
		undoButton.gameObject.SetActive(show);
		redoButton.gameObject.SetActive(show);
	}

	void InternalOnClickUndo()
	{
		UndoAction.DoUndo();
	}

	void InternalOnClickRedo()
	{
		UndoAction.DoRedo();
	}

	/// <summary>
	/// Reads UndoAction's static state, so it is only correct once current and isOpen are up to
	/// date.
	/// </summary>
	public void UpdateButtonAvailabilities()
	{
		undoButton.interactable = UndoAction.CanUndo();
		redoButton.interactable = UndoAction.CanRedo();
	}
}
