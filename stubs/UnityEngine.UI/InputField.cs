// Stand-in for Unity UI (UnityEngine.UI): InputField. Holds its text (validated by content type and limited by
// characterLimit), shows it in textComponent, raises onValueChanged and onEndEdit; while focused it takes the
// typed characters from Input.inputString (backspace, enter to end, escape to cancel).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ILayoutElement
    {
        public enum ContentType
        {
            Standard,
            Autocorrected,
            IntegerNumber,
            DecimalNumber,
            Alphanumeric,
            Name,
            EmailAddress,
            Password,
            Pin,
            Custom
        }

        public enum InputType
        {
            Standard,
            AutoCorrect,
            Password
        }

        public enum CharacterValidation
        {
            None,
            Integer,
            Decimal,
            Alphanumeric,
            Name,
            EmailAddress
        }

        public enum LineType
        {
            SingleLine,
            MultiLineSubmit,
            MultiLineNewline
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] InputType m_InputType = InputType.Standard;
        [SerializeField] char m_AsteriskChar = '*';
        [SerializeField] TouchScreenKeyboardType m_KeyboardType = TouchScreenKeyboardType.Default;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] OnValidateInput m_OnValidateInput;
        [SerializeField] Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] bool m_ReadOnly;

        protected int m_CaretPosition;
        protected int m_CaretSelectPosition;
        bool m_AllowInput;
        bool m_ShouldActivateNextUpdate;
        bool m_WasCanceled;
        string m_OriginalText = "";
        int m_ActivatedFrame = -1;

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public Text textComponent
        {
            get { return m_TextComponent; }
            set { m_TextComponent = value; }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set { m_Placeholder = value; }
        }

        public Color selectionColor
        {
            get { return m_SelectionColor; }
            set { m_SelectionColor = value; }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                int limit = Math.Max(0, value);
                if (m_CharacterLimit == limit) return;
                m_CharacterLimit = limit;
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text;
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                if (m_ContentType == value) return;
                m_ContentType = value;
                EnforceContentType();
            }
        }

        public LineType lineType
        {
            get { return m_LineType; }
            set
            {
                if (m_LineType == value) return;
                m_LineType = value;
                SetToCustomIfContentTypeIs(ContentType.Standard, ContentType.Autocorrected);
            }
        }

        public TouchScreenKeyboardType keyboardType
        {
            get { return m_KeyboardType; }
            set
            {
                if (m_KeyboardType == value) return;
                m_KeyboardType = value;
                SetToCustom();
            }
        }

        public CharacterValidation characterValidation
        {
            get { return m_CharacterValidation; }
            set
            {
                if (m_CharacterValidation == value) return;
                m_CharacterValidation = value;
                SetToCustom();
            }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set
            {
                m_CaretPosition = m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length);
            }
        }

        public void SetTextWithoutNotify(string input)
        {
            SetText(input, false);
        }

        void SetText(string value, bool sendCallback = true)
        {
            if (m_Text == value) return;
            if (value == null) value = "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");

            if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
            {
                m_Text = "";
                OnValidateInput validatorMethod = m_OnValidateInput ?? Validate;
                m_CaretPosition = m_CaretSelectPosition = value.Length;
                int charactersToCheck = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < charactersToCheck; ++i)
                {
                    char c = validatorMethod(m_Text, m_Text.Length, value[i]);
                    if (c != 0) m_Text += c;
                }
            }
            else
            {
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            }

            if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            if (m_CaretSelectPosition > m_Text.Length) m_CaretSelectPosition = m_Text.Length;

            if (sendCallback) SendOnValueChanged();
            UpdateLabel();
        }

        void SendOnValueChanged()
        {
            if (m_OnValueChanged != null) m_OnValueChanged.Invoke(m_Text);
        }

        void SendOnEndEdit()
        {
            if (m_OnEndEdit != null) m_OnEndEdit.Invoke(m_Text);
        }

        // Shows the text (or asterisks for a password) in the text component, and the placeholder when empty.
        protected void UpdateLabel()
        {
            bool isEmpty = string.IsNullOrEmpty(m_Text);
            if (m_Placeholder != null) m_Placeholder.enabled = isEmpty;
            if (m_TextComponent == null) return;
            string processed = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            // This stub shows the whole text and draws no caret or selection, while Unity shows
            // only the part that fits the text rectangle, scrolled to the caret, and draws the
            // caret and the selection in selectionColor.
            m_TextComponent.text = processed;
        }

        public void ForceLabelUpdate()
        {
            UpdateLabel();
        }

        // The size of the whole text in the text component's font.
        public virtual float preferredWidth
        {
            get
            {
                if (m_TextComponent == null) return 0;
                TextGenerationSettings settings = m_TextComponent.GetGenerationSettings(Vector2.zero);
                return m_TextComponent.cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, settings) / m_TextComponent.pixelsPerUnit;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                if (m_TextComponent == null) return 0;
                TextGenerationSettings settings = m_TextComponent.GetGenerationSettings(new Vector2(m_TextComponent.rectTransform.rect.size.x, 0.0f));
                return m_TextComponent.cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, settings) / m_TextComponent.pixelsPerUnit;
            }
        }

        float ILayoutElement.minWidth { get { return 0; } }
        float ILayoutElement.flexibleWidth { get { return -1; } }
        float ILayoutElement.minHeight { get { return 0; } }
        float ILayoutElement.flexibleHeight { get { return -1; } }
        int ILayoutElement.layoutPriority { get { return 1; } }
        void ILayoutElement.CalculateLayoutInputHorizontal() { }
        void ILayoutElement.CalculateLayoutInputVertical() { }

        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.Default;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Autocorrected:
                    m_InputType = InputType.AutoCorrect;
                    m_KeyboardType = TouchScreenKeyboardType.Default;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.NumberPad;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Alphanumeric:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.ASCIICapable;
                    m_CharacterValidation = CharacterValidation.Alphanumeric;
                    break;
                case ContentType.Name:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.NamePhonePad;
                    m_CharacterValidation = CharacterValidation.Name;
                    break;
                case ContentType.EmailAddress:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Standard;
                    m_KeyboardType = TouchScreenKeyboardType.EmailAddress;
                    m_CharacterValidation = CharacterValidation.EmailAddress;
                    break;
                case ContentType.Password:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_KeyboardType = TouchScreenKeyboardType.Default;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.Pin:
                    m_LineType = LineType.SingleLine;
                    m_InputType = InputType.Password;
                    m_KeyboardType = TouchScreenKeyboardType.NumberPad;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                default:
                    return;
            }
            UpdateLabel();
        }

        void SetToCustomIfContentTypeIs(params ContentType[] allowedContentTypes)
        {
            if (m_ContentType == ContentType.Custom) return;
            foreach (ContentType allowed in allowedContentTypes)
            {
                if (m_ContentType == allowed) return;
            }
            m_ContentType = ContentType.Custom;
        }

        void SetToCustom()
        {
            if (m_ContentType == ContentType.Custom) return;
            m_ContentType = ContentType.Custom;
        }

        // The character as the field takes it at that position, or 0 if the content type refuses it.
        protected char Validate(string text, int pos, char ch)
        {
            if (m_CharacterValidation == CharacterValidation.None) return ch;

            if (m_CharacterValidation == CharacterValidation.Integer || m_CharacterValidation == CharacterValidation.Decimal)
            {
                bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
                if (!cursorBeforeDash)
                {
                    if (ch >= '0' && ch <= '9') return ch;
                    if (ch == '-' && pos == 0) return ch;
                    if ((ch == '.' || ch == ',') && m_CharacterValidation == CharacterValidation.Decimal && text.IndexOfAny(new[] { '.', ',' }) == -1) return ch;
                }
            }
            else if (m_CharacterValidation == CharacterValidation.Alphanumeric)
            {
                if (ch >= 'A' && ch <= 'Z') return ch;
                if (ch >= 'a' && ch <= 'z') return ch;
                if (ch >= '0' && ch <= '9') return ch;
            }
            else if (m_CharacterValidation == CharacterValidation.Name)
            {
                char lastChar = pos > 0 ? text[pos - 1] : ' ';
                char nextChar = pos < text.Length ? text[pos] : '\n';
                if (char.IsLetter(ch))
                {
                    if (char.IsLower(ch) && lastChar == ' ') return char.ToUpper(ch);
                    if (char.IsUpper(ch) && lastChar != ' ' && lastChar != '\'') return char.ToLower(ch);
                    return ch;
                }
                if (ch == '\'')
                {
                    if (lastChar != ' ' && lastChar != '\'' && nextChar != '\'' && !text.Contains("'")) return ch;
                }
                else if (ch == ' ')
                {
                    if (pos != 0 && lastChar != ' ' && lastChar != '\'' && nextChar != ' ' && nextChar != '\'') return ch;
                }
            }
            else if (m_CharacterValidation == CharacterValidation.EmailAddress)
            {
                if (ch >= 'A' && ch <= 'Z') return ch;
                if (ch >= 'a' && ch <= 'z') return ch;
                if (ch >= '0' && ch <= '9') return ch;
                if (ch == '@' && text.IndexOf('@') == -1) return ch;
                const string kEmailSpecialCharacters = "!#$%&'*+-/=?^_`{|}~";
                if (kEmailSpecialCharacters.IndexOf(ch) != -1) return ch;
                if (ch == '.')
                {
                    char lastChar = text.Length > 0 ? text[Mathf.Clamp(pos, 0, text.Length - 1)] : ' ';
                    char nextChar = text.Length > 0 ? text[Mathf.Clamp(pos + 1, 0, text.Length - 1)] : '\n';
                    if (lastChar != '.' && nextChar != '.') return ch;
                }
            }
            return (char)0;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        public void ActivateInputField()
        {
            if (m_TextComponent == null || !IsActive() || !IsInteractable()) return;
            m_ShouldActivateNextUpdate = true;
        }

        void ActivateInputFieldInternal()
        {
            if (EventSystem.current == null) return;
            if (EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            m_AllowInput = true;
            m_ActivatedFrame = Time.frameCount;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            // In Unity, onFocusSelectAll, which is on by default, selects the whole text on focus,
            // and a touch keyboard of keyboardType opens where supported; in this stub the caret
            // goes to the end with nothing selected and no touch keyboard opens.
            m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            m_ShouldActivateNextUpdate = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            if (m_TextComponent != null && IsInteractable())
            {
                if (m_WasCanceled) text = m_OriginalText;
                m_CaretPosition = m_CaretSelectPosition = 0;
            }
            SendOnEndEdit();
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable() || m_TextComponent == null) return;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            // When the field is already focused, Unity moves the caret to the clicked character
            // and lets a drag select text, and neither happens in this stub.
            base.OnPointerDown(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        protected virtual void LateUpdate()
        {
            if (m_ShouldActivateNextUpdate)
            {
                m_ShouldActivateNextUpdate = false;
                if (!isFocused)
                {
                    ActivateInputFieldInternal();
                    return;
                }
            }
            if (!isFocused || m_ActivatedFrame == Time.frameCount) return;
            // This stub reads only typed characters, Backspace, Enter and Escape, while Unity's
            // field also moves the caret with the arrow, Home and End keys, deletes forward with
            // Delete, and supports the select-all, copy, cut and paste shortcuts.
            ProcessTyping(TypedThisFrame());
            if (m_AllowInput && Input.GetKeyDown(KeyCode.Escape))
            {
                m_WasCanceled = true;
                DeactivateInputField();
            }
        }

        // The typed characters, with backspace and enter added for those keys when the typed string lacks them.
        static string TypedThisFrame()
        {
            string typed = Input.inputString ?? "";
            if (Input.GetKeyDown(KeyCode.Backspace) && typed.IndexOf('\b') < 0) typed += "\b";
            if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) && typed.IndexOf('\n') < 0 && typed.IndexOf('\r') < 0) typed += "\n";
            return typed;
        }

        // Applies the typed characters at the caret: backspace deletes, enter ends the edit of a single line.
        void ProcessTyping(string typed)
        {
            if (string.IsNullOrEmpty(typed)) return;
            foreach (char c in typed)
            {
                if (!m_AllowInput) return;
                if (c == '\b')
                {
                    if (m_ReadOnly) continue;
                    int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
                    int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
                    if (start == end && start > 0) start--;
                    if (end > start)
                    {
                        m_Text = m_Text.Remove(start, end - start);
                        m_CaretPosition = m_CaretSelectPosition = start;
                        SendOnValueChanged();
                        UpdateLabel();
                    }
                    continue;
                }
                if (c == '\n' || c == '\r')
                {
                    if (m_LineType != LineType.MultiLineNewline)
                    {
                        DeactivateInputField();
                        return;
                    }
                }
                // A tab typed into a single-line field is inserted in this stub, while Unity drops
                // it.
                if (m_ReadOnly) continue;
                if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit) continue;
                int pos = Math.Min(m_CaretPosition, m_CaretSelectPosition);
                int selEnd = Math.Max(m_CaretPosition, m_CaretSelectPosition);
                string baseText = m_Text.Remove(pos, selEnd - pos);
                char ch = c == '\r' ? '\n' : c;
                OnValidateInput validator = m_OnValidateInput ?? Validate;
                ch = validator(baseText, pos, ch);
                if (ch == 0) continue;
                string inserted = baseText.Insert(pos, ch.ToString());
                m_Text = inserted;
                m_CaretPosition = m_CaretSelectPosition = pos + 1;
                SendOnValueChanged();
                UpdateLabel();
            }
        }
    }
}
