using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The load scene popup (Resources/UI/LoadScenePopup): the scene file browser, its header, sort dropdown
/// and close button.
/// </summary>
public class LoadSceneModelView : MonoBehaviour
{
    [SerializeField]
    private SceneFilesBrowseView sceneFileBrowser;

    [SerializeField]
    private APEXDropdown sortDropdown;

    [SerializeField]
    private Text headerText;

    [SerializeField]
    private APEXButton closeButton;

    public SceneFilesBrowseView FileBrowser
    {
        get { return sceneFileBrowser; }
    }

    /// <summary>
    /// Whether the popup can be closed; not while choosing the first scene at start-up.
    /// </summary>
    public bool IsCloseActive
    {
        // activeSelf reports the button's own flag even while the popup itself is hidden.
        get { return closeButton.gameObject.activeSelf; }
        set { closeButton.gameObject.SetActive(value); }
    }

    void Start()
    {
        // Runs in Start, once the serialized references are assigned.
        FileBrowser.Init("Open...", headerText, sortDropdown, closeButton);
    }
}
