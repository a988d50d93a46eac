/*
 * Creates a draggable text input from a prefab under the main canvas, then keeps the field's width
 * fitted to its text as the user types. CreateDraggableInputField must run first, since it fills
 * the fields that the getters and the width handler read.
 */
using UnityEngine;
using UnityEngine.UI;

public class DraggableInputField
{

    private APEXInputField _editInputField;
    public APEXInputField editInputField
    {
        get { return _editInputField; }
    }

    private FlexibleDraggableObject _draggableButton;
    public FlexibleDraggableObject draggableButton
    {
        get { return _draggableButton; }
    }

    private Text _inputText;
    public Text inputText
    {
        get { return _inputText; }
    }
    public Transform draggableTransform;
    public RectTransform draggableInputFieldRect;

    private int maxLength = 200;

    public void CreateDraggableInputField()
    {
        // The layer is set on the whole hierarchy before parenting; SetAsFirstSibling puts the
        // field first in the canvas draw order, so later siblings render over it.
        GameObject g = Object.Instantiate(Resources.Load<GameObject>("UI/DraggableInputField"));
        draggableTransform = g.transform;
        Utils.SetRecursiveLayer(g.transform, "Preview");
        _editInputField = g.GetComponentInChildren<APEXInputField>();
        _draggableButton = draggableTransform.FindObject<FlexibleDraggableObject>("DraggableButton");
        draggableInputFieldRect = _editInputField.transform as RectTransform;
        g.transform.SetParent(CameraController.self.newCanvas.transform);
        g.transform.localScale = Vector3.one;
        g.transform.SetAsFirstSibling();

        Text text = _editInputField.inputField.textComponent;
        // Overflow on both axes stops the text from wrapping or clipping, so the rect can be
        // widened to hold it on one line.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        text.verticalOverflow = VerticalWrapMode.Overflow;
        text.alignment = TextAnchor.MiddleCenter;
        ApplyTextTheme.ApplyArialH2(text);

        _inputText = text;

        ApplyButtonTheme.ApplyInputFieldColor(_editInputField.GetComponent<EInputField>());
        // Each edit to the text calls UpdateSizeDelta.
        _editInputField.GetComponent<EInputField>().onValueChanged.AddListener(UpdateSizeDelta);
        _editInputField.GetComponent<EInputField>().characterLimit = maxLength;
    }

    private void UpdateSizeDelta(string valueText)
    {
        var textInput = editInputField;
        var rectTransform = editInputField.transform as RectTransform;

        Text text = editInputField.inputField.textComponent;

        float extraSpaceX = 30.0f;
        float sizeDeltaY = rectTransform.sizeDelta.y;

        // Width is the larger of the layout's preferred width and the summed glyph advances, plus
        // 30 units of padding; height is kept. For example, advances totalling 120 give a width of
        // 150.
        var textWidth = Mathf.Max(text.preferredWidth, CalculateTextWidth(text, textInput.inputField.text));
        float sizeDeltaX = textWidth + extraSpaceX;
        rectTransform.sizeDelta = new Vector2(sizeDeltaX, sizeDeltaY);
    }
    private float CalculateTextWidth(Text textComponent, string textValue)
    {

        int fontSize = textComponent.fontSize;
        FontStyle fontStyle = textComponent.fontStyle;
        var font = textComponent.font;
        // Glyphs must be in the font texture before their metrics are read, so they are requested
        // first.
        font.RequestCharactersInTexture(textValue, fontSize, fontStyle);

        CharacterInfo characterInfo = new CharacterInfo();
        var width = 0f;
        var totalCount = textValue.Length;
        for (int i = 0; i < totalCount; i++)
        {
            font.GetCharacterInfo(textValue[i], out characterInfo, fontSize, fontStyle);
            width += characterInfo.advance;
        }
        return width;
    }

}
