using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Responsible for the UI VM interaction.
/// </summary>
public class AddFloorModelView : MonoBehaviour
{
    [SerializeField]
    private ButtonOptionView footerButtons;

    [SerializeField]
    private UnityEngine.UI.Image headerBG;

    [SerializeField]
    private UnityEngine.UI.Text headerText;

    [SerializeField]
    private APEXButton closeButton;

    [SerializeField]
    private AddFloorBrowseView addFloorBroswerView;

    /// <summary>
    /// Reference to the AddFloorBrowseView script instance.
    /// </summary>
    public AddFloorBrowseView AddFloorBrowser => addFloorBroswerView;

    /// <summary>
    /// Creates cancel label.
    /// </summary>
    /// <returns>Returns the new OptionData.</returns>
    private ButtonOptionView.OptionData CreateCancel()
    {
        ButtonOptionView.OptionData data = new ButtonOptionView.OptionData()
        {
            label = "Cancel",
            onClick = QueuedPopupViews.CloseCurrent
        };

        return data;
    }

    /// <summary>
    /// Creates save label with the subscription method attached.
    /// </summary>
    /// <returns>Returns the new OptionData.</returns>
    private ButtonOptionView.OptionData CreateSave()
    {
        // The target filename is read from AddFloorBrowser when the button is clicked, not when
        // this option is built.
        ButtonOptionView.OptionData data = new ButtonOptionView.OptionData()
        {
            label = "Save",
            onClick = () => OnSaveClicked?.Invoke(this.AddFloorBrowser.targetFilename) // Don't close this popup, let the VM intercept the actual file saving first and close the popup if file saving succeeds.
        };

        return data;
    }

    /// <summary>
    /// Start is called before the first frame update.
    /// </summary>
    private void Start()
    {
        List<ButtonOptionView.OptionData> optionsList = new List<ButtonOptionView.OptionData>
        {
            CreateCancel(),
            CreateSave()
        };

        // Footer
        footerButtons.AddOptions(optionsList);
        // The styling loop below reads createdItems, so it must stay after AddOptions and Show.
        footerButtons.Show();

        // Styling
        foreach (ButtonOptionView.ButtonItemInstance instance in footerButtons.createdItems)
        {
            // This matches on the label text, so renaming "Cancel" in CreateCancel would silently
            // drop the warning styling.
            if (instance.text.text == "Cancel")
            {
                instance.button.BindSelectableWarning();
            }
            instance.text.fontSize = 30;
        }

        // Body
        {
            closeButton.onClick.AddListener(() =>
            {
                // Only the close button raises OnClose. The footer Cancel closes the popup without
                // notifying.
                QueuedPopupViews.CloseCurrent();
                OnClose?.Invoke();
            });
            closeButton.BindSelectableColor();
            BindCloseIconColor(closeButton);
            closeButton.ForceStateUpdate(APEXSelectState.Normal);
        }

        // Header
        {
            headerText.text = "Add Floor";
            ApplyTextTheme.ApplyH1(headerText);
            // This is set after ApplyH1 so the header stays white whatever colour the theme
            // applies.
            headerText.color = Color.white;
            headerBG.Bind_Get_MAIN_Background();
        }
    }

    /// <summary>
    /// Applies the close button colors to its icon.
    /// </summary>
    /// <param name="targetCloseButton"></param>
    private static void BindCloseIconColor(APEXButton targetCloseButton)
    {
        ColorBlock colors = targetCloseButton.colors;
        // The icon is assumed to be the close button's first child. Reordering its children would
        // colour the wrong graphic.
        APEXButton.AttachIconContent(targetCloseButton, colors, targetCloseButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Graphic>());
    }

    /// <summary>
    /// Called when the save button is clicked.
    /// First parameter - File name.
    /// </summary>
    public Action<string> OnSaveClicked;

    /// <summary>
    /// Called when the popup is closed via pressing the x field at the top.
    /// </summary>
    public Action OnClose;
}
