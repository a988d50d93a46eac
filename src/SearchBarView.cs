using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The search bar of a file browser: a search button that opens the input holder, whose text is the
/// search pattern. onTextChanged is raised with the pattern whenever it changes.
/// </summary>
public class SearchBarView : MonoBehaviour
{
    [SerializeField]
    private InputField inputField;

    [SerializeField]
    private GameObject inputHolder;

    [SerializeField]
    private Button searchButton;

    public event Action<string> onTextChanged;

    public string SearchPattern { get; private set; } = "";

    private void Awake()
    {
        // Removed again in OnDestroy; the same method group matches, so the listener is really
        // detached.
        inputField.onValueChanged.AddListener(OnInputChanged);
        if (searchButton != null)
        {
            searchButton.onClick.AddListener(OpenInputHolder);
        }
    }

    private void OnDestroy()
    {
        inputField.onValueChanged.RemoveListener(OnInputChanged);
        // Drops all subscribers so they are neither called nor kept alive after the view is gone.
        onTextChanged = null;
    }

    /// <summary>
    /// Takes the pattern from the input field again.
    /// </summary>
    public void UpdateSearchPattern()
    {
        SearchPattern = inputField.text ?? "";
    }

    public void OpenInputHolder()
    {
        if (inputHolder != null)
        {
            inputHolder.SetActive(true);
        }
        inputField.ActivateInputField();
    }

    /// <summary>
    /// Clears the pattern and closes the input holder.
    /// </summary>
    public void CloseInputHolder()
    {
        inputField.text = "";
        // Reset directly as well, so the pattern is empty even if the field raises no change for
        // the empty text.
        SearchPattern = "";
        if (inputHolder != null)
        {
            inputHolder.SetActive(false);
        }
    }

    private void OnInputChanged(string text)
    {
        SearchPattern = text ?? "";
        if (onTextChanged != null)
        {
            onTextChanged(SearchPattern);
        }
    }
}
