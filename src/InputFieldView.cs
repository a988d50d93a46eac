using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A text field: its input field and placeholder, as plain or password text.
/// </summary>
public class InputFieldView : MonoBehaviour
{
    [SerializeField]
    private InputField inputField;

    /// <summary>
    /// Read live from the field each time, so it reflects user edits.
    /// </summary>
    public string resultText
    {
        get { return inputField.text; }
    }

    /// <summary>
    /// Sets the text; with canInvoke the field's change listeners hear of it.
    /// </summary>
    public void SetText(string text, bool canInvoke = true)
    {
        // Assigning text raises the field's change event; SetTextWithoutNotify updates it
        // silently.
        if (canInvoke)
        {
            inputField.text = text;
        }
        else
        {
            inputField.SetTextWithoutNotify(text);
        }
    }

    public void SetPlaceHolderText(string text)
    {
        // The placeholder is only known as a Graphic; non-Text placeholders are left unchanged.
        Text placeholder = inputField.placeholder as Text;
        if (placeholder != null)
        {
            placeholder.text = text;
        }
    }

    public void SetTypeAsPassword()
    {
        SetContentType(InputField.ContentType.Password);
    }

    public void SetTypeAsStandard()
    {
        SetContentType(InputField.ContentType.Standard);
    }

    private void SetContentType(InputField.ContentType contentType)
    {
        inputField.contentType = contentType;
        // Redraws the label now so a switch to or from password masking shows at once.
        inputField.ForceLabelUpdate();
    }
}
