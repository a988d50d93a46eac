/*
 * Wraps a Unity InputField to add on-screen keyboard handling, per-frame callbacks while focused,
 * and character filtering done by editing the text after each change. Start binds the InputField
 * from the same object, hooks keyboard show/hide handlers on touch devices, and registers with
 * InputExtension. OnDestroy removes that registration. An EditProtocol can be attached to receive
 * click, value-change and end-edit events. Attaching a new protocol unhooks the previous one
 * first. Show and hide work through CameraController.self's onScreenKeyboard when one exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.EventSystems;

public sealed class APEXInputField : MonoBehaviour, IPointerClickHandler, IAllowKeycode
{
    #region PUBLICVAR
    public InputField inputField;
    public EditProtocol protocol;
    #endregion

    #region PRIVATEVAR
    private OnUpdateDelegate _OnUpdateListener;
    #endregion

    #region DELEGATEMETHOD
    public delegate void OnUpdateDelegate();
    #endregion

 
    #region METHOD

    // CREATE INSTANCES HERE
    public static APEXInputField CreateDefaultInstance()
    {
        return Instantiate(Resources.Load<GameObject>("UI/Apex Input Field")).GetComponent<APEXInputField>();
    }

    public static APEXInputField CreateThemedInstance()
    {
        return Instantiate(Resources.Load<GameObject>("UI/Apex Input Field Themed")).GetComponent<APEXInputField>();
    }

    private static VirtualKeyboard _virtualKeyboard;
    private static VirtualKeyboard virtualKeyboard
    {
        get
        {
            // Created lazily on first access and then shared by every APEXInputField instance.
            return _virtualKeyboard ?? (_virtualKeyboard = new VirtualKeyboard());
        }
    }

    public TouchScreenKeyboardType keyboardType
    {
        get { return inputField.keyboardType; }
        set { inputField.keyboardType = value; }
    }

    public InputField.ContentType contentType
    {
        get { return inputField.contentType; }
        set { inputField.contentType = value; }
    }

    private void Start()
    {
        // Overwrites any inspector-assigned inputField with the one on this GameObject; a missing
        // component aborts setup with an exception.
        inputField = GetComponent<InputField>();
        if (inputField == null)
        {
            throw new Exception("Script cant be used without an input field component");
        }
        ReApplyVirtualKeyboardDelegates();
        InputExtension.AddKeycodeInterface(this);
    }

    void Update()
    {
        // The delegate runs once per frame, but only while the field has focus.
        if (_OnUpdateListener != null && inputField.isFocused)
        {
            _OnUpdateListener();
        }
    }

    public void AddOnUpdateListener(OnUpdateDelegate listener)
    {
        // Removing before adding means registering the same delegate twice still leaves one
        // subscription.
        RemoveOnUpdateListener(listener);
        _OnUpdateListener += listener;
    }

    public void RemoveOnUpdateListener(OnUpdateDelegate listener)
    {
        _OnUpdateListener -= listener;
    }

    private void OnDestroy()
    {
        InputExtension.RemoveKeycodeInterface(this);
    }

    public bool IsKeyCodeAllowed()
    {
        // Reports key codes as not allowed while the field has focus, so typing into it is kept
        // apart from key-code handling that consults this interface.
        return !inputField.isFocused;
    }

    public void AddProtocol<T>(T newProtocol) where T : EditProtocol
    {
        if (newProtocol == null)
        {
            throw new NullReferenceException("Invalid Protocol State");
        }
        // The old protocol's listeners are unhooked before the new protocol is wired, so only one
        // protocol reacts to edits.
        if (protocol != null) { protocol.Destruct(); }

        protocol = newProtocol;
        // Construct reads field to attach listeners, so field must be assigned before calling it.
        protocol.field = inputField;
        protocol.Construct();
    }

    public void ActivateInputField()
    {
        inputField.ActivateInputField();
        // Activating or selecting through these wrappers also asks the on-screen keyboard to focus
        // this field, whatever the touch support.
        OnApexInputFieldShowTouchKeyboard(null);
    }

    public void Select()
    {
        inputField.Select();
        OnApexInputFieldShowTouchKeyboard(null);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (protocol != null)
        {
            protocol.OnClicked();
        }
        CameraController cameraController = CameraController.self;
        if (cameraController.onScreenKeyboard != null)
        {
            // Repositions the on-screen keyboard relative to this field after any protocol click
            // handling.
            cameraController.onScreenKeyboard.AdjustInputFieldPosition();
        }
    }

    public void DeactivateInputField()
    {
        inputField.DeactivateInputField();
        InputField.SubmitEvent endEditDelegate = inputField.onEndEdit;
        int methodCnt = endEditDelegate.GetPersistentEventCount();
        bool autoRemoveUnSeenMethods = false;
        for (int i = 0; i < methodCnt; i++)
        {
            if (endEditDelegate.GetPersistentMethodName(i) == "OnAPEXInputFieldHideTouchKeyboard")
            {
                if (autoRemoveUnSeenMethods) { break; }
            }
        }

        // Deactivating always ends by running the hide handler with the current text.
        if (!autoRemoveUnSeenMethods) { OnAPEXInputFieldHideTouchKeyboard(inputField.text); }
    }

    public void SetToNumberPadDecimal()
    {
        keyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;
        contentType = InputField.ContentType.DecimalNumber;
    }

    public void SetToDefaultAlphaNumeric()
    {
        keyboardType = TouchScreenKeyboardType.Default;
        contentType = InputField.ContentType.Alphanumeric;
    }

    public void SetToNumberPadCustom()
    {
        keyboardType = TouchScreenKeyboardType.NumbersAndPunctuation;
        contentType = InputField.ContentType.Custom;
    }

    public void ReApplyVirtualKeyboardDelegates()
    {
        // Listeners are attached only on touch-capable devices. Each one is removed before being
        // added, so repeated calls don't stack duplicates.
        if (Input.touchSupported)
        {
            inputField.onEndEdit.RemoveListener(OnAPEXInputFieldHideTouchKeyboard);
            inputField.onEndEdit.AddListener(OnAPEXInputFieldHideTouchKeyboard);

            // Only EInputField exposes select and deselect events, so plain InputFields get
            // hide-on-end-edit alone.
            if (inputField is EInputField)
            { 
                EInputField eInputField = inputField as EInputField;
                eInputField.onSelect.RemoveListener(OnApexInputFieldShowTouchKeyboard);
                eInputField.onDeselect.RemoveListener(OnAPEXInputFieldHideTouchKeyboard);
                eInputField.onSelect.AddListener(OnApexInputFieldShowTouchKeyboard);
                eInputField.onDeselect.AddListener(OnAPEXInputFieldHideTouchKeyboard);
            }
        }
    }

    private void OnApexInputFieldShowTouchKeyboard(string text)
    {
        CameraController cameraController = CameraController.self;
        if (cameraController.onScreenKeyboard != null)
        {
            cameraController.onScreenKeyboard.SetFocus(inputField);
        }
        // Focus is set whenever a keyboard exists, but the keyboard is actively shown only while a
        // touch is in progress.
        if (Input.touchCount > 0 && cameraController.onScreenKeyboard != null)
        {            
            cameraController.onScreenKeyboard.SetActiveFocus(inputField, keyboardType);
        }
    }

    private void OnAPEXInputFieldHideTouchKeyboard(string text)
    {
        CameraController cameraController = CameraController.self;
        if (cameraController.onScreenKeyboard != null)
        {
            cameraController.onScreenKeyboard.ReturnToOriginalPosition();
            cameraController.onScreenKeyboard.RemoveFocus();
        }
        // The keyboard is hidden only on touch-supported devices; elsewhere it is just
        // repositioned and unfocused.
        if (Input.touchSupported && cameraController.onScreenKeyboard != null)
        {
            cameraController.onScreenKeyboard.SetActive(false);
        }
    }

    public void AllowNumbersOnly()
    {
        // Each call adds another listener; ResetCharacterValidation is the only way shown here to
        // remove them.
        inputField.onValueChanged.AddListener((string a) =>
        {
            HandleNumbersOnly();
        });
    }

    public void AllowAlphaNumericsOnly()
    {
        inputField.onValueChanged.AddListener((string a) =>
        {
            HandleAlphaNumericsOnly();
        });
    }

    public void AllowSpecificCharactersOnly(char character)
    {
        inputField.onValueChanged.AddListener((string a) =>
        {
            HandleSpecificCharacter(character);
        });
    }

    public void ResetCharacterValidation()
    {
        // RemoveAllListeners clears every runtime listener on onValueChanged, including one added
        // by an attached EditProtocol's Construct.
        inputField.onValueChanged.RemoveAllListeners();
        inputField.characterValidation = InputField.CharacterValidation.None;
    }

    /// <summary>
    /// Makes sure the char supplied here are handled correctly on the input field and not overidden,
    /// Speical characters does not work on mobile due to vk type chaning in runtime, and since type doesnt control
    /// this feature , we have to handle this ourselves.
    /// </summary>
    void HandleSpecificCharacter(char character)
    {
        // Only the character just before the caret is checked. For allowed character 'x', text
        // "ab" with the caret at 2 becomes "a" with the caret at 1, while "ax" is kept.
        int nextIndex = inputField.caretPosition;
        if (nextIndex >= 1)
        {
            char lastChar = inputField.text[nextIndex - 1];
            if (lastChar.Equals(character))
            {
                return;
            }
        }
        int index = nextIndex - 1;
        int target = 1;
        // At caret 0, Remove(0, 0) leaves the text unchanged and only resets the caret to 0.
        if (index < 0)
        {
            target = 0;
            index = 0;
        }
        inputField.text = inputField.text.Remove(index, target);
        inputField.caretPosition = index;
    }

    void HandleNumbersOnly()
    {
        int nextIndex = inputField.caretPosition;
        // The empty branch keeps accepted characters. For example, "12a" with the caret at 3
        // becomes "12" with the caret at 2, because 'a' is not in AcceptedKeyOnNumpad.
        if (nextIndex >= 1 &&
              IsKeyAcceptedOnNumpad(inputField.text[nextIndex - 1]))
        {

        }
        else if (nextIndex >= 1)
        {
            inputField.text = inputField.text.Remove(nextIndex - 1, 1);
            inputField.caretPosition = nextIndex - 1;
        }
    }

    void HandleAlphaNumericsOnly()
    {
        int nextIndex = inputField.caretPosition;
        // Here the test is inverted: a character is removed when it is found in
        // InputExtension.SpecialCharacters. At caret 0, nothing is removed and the caret is set to
        // 0.
        if (nextIndex < 1 || IsKeyAcceptedSpecialCharacters(inputField.text[nextIndex - 1]))
        {
            int index = nextIndex - 1;
            int target = 1;
            if (index < 0)
            {
                target = 0;
                index = 0;
            }
            inputField.text = inputField.text.Remove(index, target);
            inputField.caretPosition = index;
        }
    }
        

    bool IsKeyAcceptedOnNumpad(char key)
    {
        var accpetedKeys = AcceptedKeyOnNumpad();
        for (int i = 0; i < accpetedKeys.Length; i++)
        {
            if (key == accpetedKeys[i])
            {
                return true;
            }
        }
        return false;
    }


    bool IsKeyAcceptedSpecialCharacters(char key)
    {
        var accpetedKeys = InputExtension.SpecialCharacters();
        for (int i = 0; i < accpetedKeys.Length; i++)
        {
            if (key == accpetedKeys[i])
            {
                return true;
            }
        }
        return false;
    }

    char[] AcceptedKeyOnNumpad()
    {
        // Digits plus the sign, decimal point and equals characters; a new array is built on every
        // call.
        return new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-', '+', '.', '=' };
    }
    #endregion


    #region  SUBCLASS
    /// <summary>
    /// Base class for editing behaviour driven by the owning APEXInputField. Construct and Destruct
    /// add and remove the end-edit and value-changed listeners as a pair, and OnClicked is called
    /// from OnPointerClick.
    /// </summary>
    public abstract class EditProtocol
    {
        internal UnityEngine.UI.InputField field { get; set; }
        internal void Construct()
        {
            field.onEndEdit.AddListener(OnEndEdit);
            field.onValueChanged.AddListener(OnValueChanged);
        }

        internal void Destruct()
        {
            field.onEndEdit.RemoveListener(OnEndEdit);
            field.onValueChanged.RemoveListener(OnValueChanged);

        }
        internal abstract void OnClicked();
        internal abstract void OnEndEdit(string str);
        internal abstract void OnValueChanged(string str);
    }
    #endregion
}

public static class ApexInputFieldExtension
{
    /// <summary>
    /// Builds an EditValueProtocol for the given unit and attaches it through AddProtocol,
    /// replacing any protocol already attached.
    /// </summary>
    public static void AddEditValueProtocol(this APEXInputField field, string unit)
    {
        var protocol = new EditValueProtocol(unit);
        field.AddProtocol<EditValueProtocol>(protocol);
    }
    
}
