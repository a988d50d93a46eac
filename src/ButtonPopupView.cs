/*
 * Holds the references for a popup with a header, a close button, body text and a row of option
 * buttons. It themes the header and close button on Awake and can clear the buttons so the popup
 * can be reused.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonPopupView : MonoBehaviour
{
    #region Serialization
    [SerializeField]
    private Text headerText;

    [SerializeField]
    private APEXButton closeButton;

    [SerializeField]
    private Text bodyText;

    [SerializeField]
    private ButtonOptionView options;

    [SerializeField]
    private Image headerBG;
    #endregion

    #region Properties
    public Text HeaderText => headerText;

    public APEXButton CloseButton => closeButton;

    public Text BodyText => bodyText;

    public ButtonOptionView Options => options;

    public Image HeaderBackground => headerBG;
    #endregion

    #region Unity
    private void Awake()
    {
        this.CloseButton.BindSelectableColor();
        this.HeaderBackground.Bind_Get_MAIN_Background();

        this.HeaderText.color = Color.white;
    }
    #endregion

    #region Methods
    /// <summary>
    /// Reset the button onclick and the options.
    /// </summary>
    public void ResetButtons()
    {
        // Clears both the queued option data and the already shown items; otherwise the next Show
        // would create the old options again alongside the new ones.
        this.CloseButton.onClick.RemoveAllListeners();
        this.Options.ClearOptions();
        this.Options.RemoveShownItems();
    }
    #endregion
}
