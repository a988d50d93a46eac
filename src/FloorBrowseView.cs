using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class FloorBrowseView : MonoBehaviour
{
    [SerializeField]
    private GameObject floorView;

    [SerializeField]
    private ScrollRect floorContent;

    public ReorderableList reorderableList
    {
        get
        {
            // This is fetched with GetComponent on every access and is not cached.
            return floorContent.GetComponent<ReorderableList>();
        }
    }

    public static float FLOOR_ELEMENT_WIDTH = 70.0f;

    private List<FloorView> views = new List<FloorView>();
    /// <summary>
    /// These are the drag-handle icons of the current rows. Awake creates the set, so
    /// CreateFloorView must not run before Awake.
    /// </summary>
    public HashSet<GameObject> reorderableIcons{get; private set;}
    /// <summary>
    /// This is true between a grab and the following drop.
    /// </summary>
    public bool hasGrabbedItem { get; private set; }

    public event System.Action<FloorView> onEditClicked;
    public event System.Action<FloorView> onDeleteClicked;
    public event System.Action<FloorView> onEditDoneClicked;

    /// <summary>
    /// Notifies who ever interacts with this class that the floor list has been updated.
    /// </summary>
    public event System.Action onShowUpdatedFloorList;

    public System.Collections.Generic.List<FloorView> Views => views;

    /// <summary>
    /// Creates Floor View Object.
    /// </summary>
    /// <returns></returns>
    public FloorView CreateFloorView()
    {
        FloorView view = new FloorView();

        GameObject viewObj = GameObject.Instantiate(floorView);
        FloorViewObj script = viewObj.AddComponent<FloorViewObj>();

        // The parent's scale affects the instance on reparenting, so the scale is reset on the
        // next line.
        viewObj.transform.SetParent(floorContent.content.transform);
        viewObj.transform.localScale = Vector3.one;

        view.gameobject = viewObj;

        // The row layout is expected as the first child. All lookups below are by name under it.
        Transform landscape = viewObj.transform.GetChild(0);

        // Initializations
        {
            UIHelper.FindObject<Image>(landscape, "OutlineImage").Bind_Get_MAIN_Miscellaneous();
            // editButton and mainText are both found on "MainName".
            view.editButton =       UIHelper.FindObject<APEXButton>(landscape, "MainName");
            view.deleteButton =     UIHelper.FindObject<APEXButton>(landscape, "Delete");
            view.doneButton =       UIHelper.FindObject<APEXButton>(landscape, "Done");
            view.inputText =        UIHelper.FindObject<InputField>(landscape, "InputEditName");
            view.mainText =         UIHelper.FindObject<Text>(landscape, "MainName");
            ApplyTextTheme.ApplyH2(view.mainText);

            RectTransform iconTransform = UIHelper.FindObject<RectTransform>(landscape, "Icon");
            if (iconTransform == null)
                Debug.LogError("No order Icon");
            else
                reorderableIcons.Add(iconTransform.gameObject);
        }

        view.ShowEditField(false);

        // The link back to the view lets GetStoreyOrder map list children to storeys.
        script.floorView = view;

        return view;
    }

    private void Awake()
    {
        reorderableIcons = new HashSet<GameObject>();
        reorderableList.OnElementGrabbed.AddListener(e => { hasGrabbedItem = true; });
        reorderableList.OnElementDropped.AddListener(e => { hasGrabbedItem = false; });
    }

    /// <summary>
    /// This just sets the values of the view and shows it. Does not affect storey.
    /// </summary>
    public void ShowFloorView()
    {
        // The list is rebuilt from scratch on every call.
        this.ClearFloorView();
        FloorView lastFloorView = null;

        int count = 0;
        // Storeys are walked from highest down through nextBelow, so the rows run top to bottom.
        for (Storey cur = Storey.highest; cur != null; cur = cur.nextBelow)
        {
            FloorView floorView = lastFloorView = CreateFloorView();
            floorView.storey = cur;
            floorView.SetText(cur.transform.name);
            ApplyCallBacks(floorView);
            views.Add(floorView);
            count++;
        }

        // If one then just hide the button delete, there's no mistake of not wanting to delete it.
        if (count == 1)
            lastFloorView.ShowDelete(false);

        // This is raised after every rebuild, including when there are no storeys.
        onShowUpdatedFloorList?.Invoke();
    }

    private void ClearFloorView()
    {
        foreach (FloorView view in this.views)
        {
            if (view.gameobject != null)
            {
                // Unity's null check also skips objects that were already destroyed.
                GameObject.Destroy(view.gameobject);
            }
        }

        views.Clear();
        reorderableIcons.Clear();
    }

    /// <summary>
    /// Apply callbacks to the view.
    /// </summary>
    /// <param name="view"></param>
    private void ApplyCallBacks(FloorView view)
    {
        // Each closure captures its own view, so the handlers report which row was clicked.
        view.deleteButton.onClick.AddListener(() =>
        {
            onDeleteClicked?.Invoke(view);
        });

        view.editButton.onClick.AddListener(() =>
        {
            onEditClicked?.Invoke(view);
        });

        view.doneButton.onClick.AddListener(() =>
        {
            onEditDoneClicked?.Invoke(view);
        });
    }

    public void OnDestroy()
    {
        // Subscribers are dropped so nothing stays referenced after destruction.
        onEditClicked = null;
        onDeleteClicked = null;
        onEditDoneClicked = null;
    }

    /// <summary>
    /// Gets the storeys in the order they are shown in the list.
    /// </summary>
    /// <returns></returns>
    public List<Storey> GetStoreyOrder()
    {
        List<Storey> storeys = new List<Storey>();
        // Order follows the content's child order, so it reflects drag reordering, not the views
        // list. Children without a FloorViewObj are skipped.
        foreach(Transform gameObj in this.floorContent.content)
        {
            FloorViewObj obj = gameObj.GetComponent<FloorViewObj>();
            if (obj != null && obj.floorView != null)
               storeys.Add(obj.floorView.storey);
        }

        return storeys;
    }
}

[System.Serializable]
public class FloorView
{
    internal GameObject gameobject;
    internal GameObject dragIcon;
    internal GameObject border;
    internal GameObject outline;

    internal Text mainText;

    // Note: Not the best approach but it handles getting the components easy.
    [SerializeField]
    internal UnityEngine.UI.InputField inputText;

    [SerializeField]
    internal APEXButton deleteButton;

    [SerializeField]
    internal APEXButton editButton;

    [SerializeField]
    internal APEXButton doneButton;

    public FloorViewObj floorViewObj;

    public Storey storey;

    /// <summary>
    /// Set the text on the text view.
    /// </summary>
    /// <param name="name"></param>
    public void SetText(string name)
    {
        this.mainText.text = name;

        if (inputText != null)
            inputText.text = name;
    }

    /// <summary>
    /// Show the modifiable input field.
    /// </summary>
    /// <param name="show"></param>
    public void ShowEditField(bool show)
    {
        if (inputText == null)
        {
            Debug.Log(("Show: " + show.ToString()));
        }

        this.inputText.gameObject.SetActive(show);
        // The edit field and the label's container are shown exclusively of each other.
        this.mainText.transform.parent.gameObject.SetActive(!show);
        this.editButton.gameObject.SetActive(!show);

        var apexInput = this.inputText.gameObject.GetComponent<APEXInputField>();
        if (show)
        {
            // The field is focused when shown and deactivated when hidden.
            apexInput.Select();
        }
        else
        {
            apexInput.DeactivateInputField();
        }
    }

    /// <summary>
    /// Disable or enable the delete button.
    /// </summary>
    /// <param name="show"></param>
    public void ShowDelete(bool show)
    {
        this.deleteButton.gameObject.SetActive(show);
    }

    /// <summary>
    /// Shows whether or not the view is set to be dragged.
    /// </summary>
    /// <param name="show"></param>
    public void ShowIcon(bool show)
    {
        // The drag icon and border show together. The outline shows only when they are hidden.
        dragIcon.SetActive(show);
        border.SetActive(show);
        outline.SetActive(!show);
    }
}
