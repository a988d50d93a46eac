/*
 * Types into one focused input field from on-screen buttons. Awake wires each labelled key to
 * insert its label at the caret, and wires the enter key to WriteSpecialKey, which both simulates
 * the key press and edits the field. SetActiveFocus sets the field, shows the keyboard and lifts
 * the panel holding the field above the keyboard; hiding the keyboard puts that panel back. The
 * moved panel and its original position are the state these calls share.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The on-screen keyboard of touch screens (a scene object). Its keys are child buttons named
// "Key N": a key types the text of its label into the focused input field; "Key 53" is the enter key,
// which input fields may give another job for a while (SetDefaultKey53Listener gives it back).
public class OnScreenKeyboard : MonoBehaviour
{
    const string KEY_PREFIX = "Key ";
    const string ENTER_KEY_NAME = "Key 53";

    // Special keys, by the number WriteSpecialKey is given
    static readonly KeyCode[] specialKeys =
    {
        KeyCode.Backspace, KeyCode.Delete, KeyCode.Return, KeyCode.Space, KeyCode.LeftArrow, KeyCode.RightArrow,
        KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.Escape, KeyCode.CapsLock, KeyCode.Tab,
    };
    /// <summary>
    /// Index of KeyCode.Return in specialKeys.
    /// </summary>
    const int SPECIAL_RETURN = 2;

    public InputField focus { get; private set; }
    public TouchScreenKeyboardType keyboardType { get; private set; }

    public bool isActive
    {
        get { return gameObject.activeSelf; }
    }

    RectTransform movedPanel;
    Vector2 movedPanelOriginalPosition;

    void Awake()
    {
        Button[] keys = GetComponentsInChildren<Button>(true);
        for (int i = 0; i < keys.Length; i++)
        {
            Button key = keys[i];
            // The enter key gets its own listener below, and buttons without the prefix are not
            // keys.
            if (key.name == ENTER_KEY_NAME || !key.name.StartsWith(KEY_PREFIX))
                continue;
            Text label = key.GetComponentInChildren<Text>(true);
            // The listener reads the label when clicked, so a label changed later types its new
            // text; keys without a Text get no listener.
            if (label != null)
                key.onClick.AddListener(() => WriteText(label.text));
        }
        SetDefaultKey53Listener();
    }

    public void Show(bool show)
    {
        // The lifted panel is put back before the keyboard hides.
        if (!show)
            ReturnToOriginalPosition();
        gameObject.SetActive(show);
    }

    public void SetActive(bool active)
    {
        Show(active);
    }

    public void SetFocus(InputField inputField)
    {
        focus = inputField;
    }

    public void SetActiveFocus(InputField inputField, TouchScreenKeyboardType type)
    {
        SetFocus(inputField);
        keyboardType = type;
        Show(true);
        AdjustInputFieldPosition();
    }

    public void RemoveFocus()
    {
        focus = null;
    }

    public GameObject GetSpecialKeyGO(string keyName)
    {
        Transform key = FindDescendant(transform, keyName);
        return key != null ? key.gameObject : null;
    }

    public void SetDefaultKey53Listener()
    {
        GameObject enterKey = GetSpecialKeyGO(ENTER_KEY_NAME);
        if (enterKey == null)
            return;
        Button button = enterKey.GetComponent<Button>();
        if (button == null)
            return;
        // Clearing first drops any job a field gave the key and keeps repeated calls from stacking
        // listeners.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => WriteSpecialKey(SPECIAL_RETURN));
    }

    // Presses a special key: it is seen by InputSimulate as pressed this frame, and edits the focused field
    public void WriteSpecialKey(int index)
    {
        // Out-of-range numbers do nothing; a valid key is reported as pressed even with no focused
        // field.
        if (index < 0 || index >= specialKeys.Length)
            return;
        KeyCode key = specialKeys[index];
        InputSimulate.SetKeyDown(key);
        if (focus == null)
            return;

        string text = focus.text ?? "";
        // The caret is clamped into the text, so edits never index past its end.
        int caret = Mathf.Clamp(focus.caretPosition, 0, text.Length);
        switch (key)
        {
            case KeyCode.Backspace:
                if (caret > 0)
                {
                    // E.g. "abc" with the caret at 2 becomes "ac" with the caret at 1, and
                    // listeners hear of the change after the caret has moved.
                    focus.SetTextWithoutNotify(text.Remove(caret - 1, 1));
                    focus.caretPosition = caret - 1;
                    focus.onValueChanged.Invoke(focus.text);
                }
                break;
            case KeyCode.Delete:
                if (caret < text.Length)
                    focus.text = text.Remove(caret, 1);
                break;
            case KeyCode.Space:
                WriteText(" ");
                break;
            case KeyCode.LeftArrow:
                focus.caretPosition = Mathf.Max(caret - 1, 0);
                break;
            case KeyCode.RightArrow:
                focus.caretPosition = Mathf.Min(caret + 1, text.Length);
                break;
            // Return and Escape hide the keyboard, putting a lifted panel back, then end editing
            // of the field; up, down, caps lock and tab only count as pressed.
            case KeyCode.Return:
            case KeyCode.Escape:
                InputField field = focus;
                Show(false);
                field.DeactivateInputField();
                break;
        }
    }

    // Keeps the focused field above the keyboard: moves the panel holding it up when the keyboard covers it
    public void AdjustInputFieldPosition()
    {
        if (focus == null || !isActive)
            return;
        RectTransform keyboardRect = transform as RectTransform;
        RectTransform fieldRect = focus.transform as RectTransform;
        if (keyboardRect == null || fieldRect == null)
            return;

        Vector3[] corners = new Vector3[4];
        keyboardRect.GetWorldCorners(corners);
        // World corners run bottom-left, top-left, top-right, bottom-right, so this is the
        // keyboard's top and the next lookup gives the field's bottom.
        float keyboardTop = corners[1].y;
        fieldRect.GetWorldCorners(corners);
        float fieldBottom = corners[0].y;
        if (fieldBottom >= keyboardTop)
            return;

        RectTransform panel = FindPanel(fieldRect);
        if (panel == null)
            return;
        // Lifting a different panel first puts the earlier one back, so at most one panel is moved
        // at a time.
        if (movedPanel != panel)
        {
            ReturnToOriginalPosition();
            movedPanel = panel;
            movedPanelOriginalPosition = panel.anchoredPosition;
        }
        float scale = panel.lossyScale.y != 0f ? panel.lossyScale.y : 1f;
        // The world gap divided by the panel's world scale gives local units: a 50 unit gap at
        // scale 0.5 lifts the panel by 100.
        panel.anchoredPosition += new Vector2(0f, (keyboardTop - fieldBottom) / scale);
    }

    public void ReturnToOriginalPosition()
    {
        if (movedPanel != null)
            movedPanel.anchoredPosition = movedPanelOriginalPosition;
        movedPanel = null;
    }

    void WriteText(string s)
    {
        if (focus == null || string.IsNullOrEmpty(s))
            return;
        string text = focus.text ?? "";
        int caret = Mathf.Clamp(focus.caretPosition, 0, text.Length);
        // E.g. "ab" with the caret at 1 and "X" gives "aXb" with the caret at 2.
        focus.SetTextWithoutNotify(text.Insert(caret, s));
        focus.caretPosition = caret + s.Length;   // the caret moves before the change is told, as in typing
        focus.onValueChanged.Invoke(focus.text);
    }

    // The topmost rect under the canvas that holds the field
    static RectTransform FindPanel(RectTransform fieldRect)
    {
        Transform tr = fieldRect;
        // With no canvas above, the root of the hierarchy is returned, or null if that root is not
        // a RectTransform.
        while (tr.parent != null && tr.parent.GetComponent<Canvas>() == null)
            tr = tr.parent;
        return tr as RectTransform;
    }

    static Transform FindDescendant(Transform root, string name)
    {
        List<Transform> stack = new List<Transform> { root };
        while (stack.Count > 0)
        {
            // Depth first, with the list used as a stack: later children are looked at first, and
            // the root itself never matches.
            Transform tr = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            if (tr != root && tr.name == name)
                return tr;
            for (int i = 0; i < tr.childCount; i++)
                stack.Add(tr.GetChild(i));
        }
        return null;
    }
}
