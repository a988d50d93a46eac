/*
 * Runs the area name popup: its three buttons forward to a single listener, Save passing the field
 * text, while the header and field text are set by the caller before it is shown.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CreateNewView : MonoBehaviour
{
    [SerializeField] private Text header;
    [SerializeField] private TMP_InputField field;
    [SerializeField] private Button exit;
    [SerializeField] private Button cancel;
    [SerializeField] private Button save;

    Event listener;

    private void Awake()
    {
        cancel.onClick.AddListener(OnCancelClicked);
        save.onClick.AddListener(OnSaveClicked);
        exit.onClick.AddListener(OnExitClicked);
    }

    void OnExitClicked()
    {
        listener.OnExitClicked();
    }

    void OnSaveClicked()
    {
        listener.OnSaveAreaClicked(field.text);
    }

    void OnCancelClicked()
    {
        listener.OnCancelClicked();
    }

    public void SetAsEdit()
    {
        header.text = "Edit Area";
    }

    public void SetAsNew()
    {
        header.text = "New Area";
    }

    /// <summary>
    /// Needs to be called before any button is clicked, because each click handler calls the
    /// listener directly.
    /// </summary>
    public void SetListener(Event evt)
    {
        listener = evt;
    }

    public void SetText(string label)
    {
        field.text = label;
    }

    /// <summary>
    /// Implemented by the owner of the popup, which decides what Save, Cancel and Exit do.
    /// </summary>
    public interface Event
    {
        void OnSaveAreaClicked(string name);
        void OnCancelClicked();
        void OnExitClicked();
    }
}
