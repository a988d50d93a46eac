/*
 * Drives a save-as dialog where the user picks or types a scene name and a Save footer button
 * hands that name to whoever set OnSaveClicked. Start wires up the file browser, the Cancel and
 * Save buttons, and a click handler that copies a browsed file's name into the input field. Save
 * first asks IsFilenameExisting. A true result routes through an overwrite confirmation popup
 * before DoSaveProcess runs; otherwise DoSaveProcess runs at once.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;


public class SaveSceneModelView : MonoBehaviour
{
    [SerializeField]
    private ButtonOptionView footerButtons;

    [SerializeField]
    private APEXDropdown sortDropdown;

    [SerializeField]
    private SceneFilesBrowseView sceneFileBrowser;

    public SceneFilesBrowseView FileBrowser
    {
        get{return sceneFileBrowser;}
    }

    [SerializeField]
    private InputField targetFileInputField;
    public string targetFilename
    {
        get { return targetFileInputField.text; }
    }

    [SerializeField]
    private Text headerText;

    [SerializeField]
    private APEXButton closeButton;

    /// <summary>
    /// Receives the input field's text at the moment saving proceeds; if left unset, saving only
    /// closes the popups.
    /// </summary>
    public Action<string> OnSaveClicked;

    /// <summary>
    /// Optional; when unset, Save never asks for overwrite confirmation.
    /// </summary>
    public Func<bool> IsFilenameExisting;

    private ButtonOptionView.OptionData CreateCancel()
    {
        return new ButtonOptionView.OptionData()
        {
            label = "Cancel",
            onClick = QueuedPopupViews.CloseCurrent
        };
    }

    private void DoOverwriteConfirmation()
    {
        PopupUtility.PopupParameters pm = PopupUtility.CreateParameters();
        pm.headerTitle = "Hold on!";
        pm.description = "This filename already exists. Are you sure you want to overwrite it?";
        pm.btn1Str = "Cancel";
        pm.btn1Width = 100f;
        // A null handler means Cancel only dismisses the popup and nothing is saved.
        pm.btn1Method = null;
        pm.btn2Str = "Overwrite File";
        pm.btn2Width = 200f;
        pm.btn2Method = DoSaveProcess;

        PopupUtility.Show(pm);
    }

    private void DoSaveProcess()
    {
        Debug.Log("Starting Save Process");
        // Closes every queued popup, including this dialog and any overwrite confirmation, before
        // handing off the name.
        QueuedPopupViews.CloseAll();
        if (OnSaveClicked != null)
        {
            OnSaveClicked(targetFileInputField.text);
        }
    }

    private ButtonOptionView.OptionData EvaluateSave()
    {
        ButtonOptionView.OptionData d;
        d = new ButtonOptionView.OptionData()
        {
            label = "Save",
            onClick = delegate
            {
                Debug.Log("Handle Save!");
                if (IsFilenameExisting != null)
                {
                    if (IsFilenameExisting())
                    {
                        DoOverwriteConfirmation();
                        return;
                    }
                }

                DoSaveProcess();
            }
        };

        return d;
    }
    
    void Start ()
    {
        targetFileInputField.GetComponent<APEXInputField>().AllowAlphaNumericsOnly();
        FileBrowser.Init("Save As...", headerText, sortDropdown, closeButton);
        List<ButtonOptionView.OptionData> options = new List<ButtonOptionView.OptionData>()
        {
            CreateCancel(),
            EvaluateSave()
        };

        footerButtons.AddOptions(options);
        footerButtons.Show();

        foreach (ButtonOptionView.ButtonItemInstance opt in footerButtons.createdItems)
        {
            // Matches by label text, so this string must stay equal to the label set in
            // CreateCancel or the Cancel button loses its warning binding.
            if (opt.text.text == "Cancel")
            {
                opt.button.BindSelectableWarning();
            }


            opt.text.fontSize = 30;

        }

        // Clicking a file fills the input with its mainName, so saving then targets that name and
        // goes through the overwrite check.
        sceneFileBrowser.onPrimaryClicked += OnFileClicked;
    }




    public void SetCurrentSceneName(string name, DateTime? appendDateTime = null)
    {
        string result = "";

        if (appendDateTime.HasValue)
        {
            // With a date, the result is the name, a space, then the day and month as two digits
            // and the year as four, joined by dots; without one, the name is used unchanged.
            string format = "{0} {1}";
            string dtStr = appendDateTime.Value.ToString("dd.MM.yyyy");
            result = string.Format(format, name, dtStr);
        }
        else
            result = name;

        targetFileInputField.text = result;
    }

    private void OnFileClicked(SceneFilesBrowseView.SceneFileView fileView)
    {
        SceneFilesBrowseView.SceneOptionData data = fileView.data;
        targetFileInputField.text = data.mainName;
    }
}
