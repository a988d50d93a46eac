using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Button = UnityEngine.UI.Button;

/// <summary>
/// This class serves as a helper to check if some keycodes are currently stopped/not allowed, example: when editing input field text don't use keycodes
/// or when controlling avatar, don't use leg arrow control. <br/> <br/>
/// 
/// To add allowance checker, use the <see cref="IAllowKeycode"/> on its respective classes <br/>
/// 
/// To check allowance in a MonoBehaviour class use keycodes like KeyCode.Space it will automatically check if all registered <see cref="IAllowKeycode"/> can use it.
/// </summary>
public static class InputExtension
{
    /// <summary>
    /// Shared by all callers; an evaluator stays registered until RemoveKeycodeInterface is called
    /// for it.
    /// </summary>
    static List<IAllowKeycode> allowedInterface = new List<IAllowKeycode>();

    /// <summary>
    /// Add interface to the checker
    /// </summary>
    public static void AddKeycodeInterface(IAllowKeycode evaluator)
    {
        // Duplicate registrations are ignored, so one evaluator is checked once.
        if (allowedInterface.Contains(evaluator))
            return;
        allowedInterface.Add(evaluator);
    }

    /// <summary>
    /// Remove interface from checker
    /// </summary>
    public static void RemoveKeycodeInterface(IAllowKeycode evaluator)
    {
        allowedInterface.Remove(evaluator);
    }

    /// <summary>
    /// A new array is built on every call, so callers may change it freely.
    /// </summary>
    public static char[] SpecialCharacters()
    {
        return new char[] { ',', '!', '@', '#', '$', '&', '{', '}', '[', ']', ';', '%', '<', '>', '?', '*', '"' };
    }

    /// <summary>
    /// Returns true on the first listed character found; name must not be null.
    /// </summary>
    public static bool HasSpecialCharacters(string name)
    {
        var specialCharacters = SpecialCharacters();
        for (int i = 0; i < specialCharacters.Length; i++)
        {
            if (name.Any(x => x == specialCharacters[i]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// check if every registered <see cref="IAllowKeycode"/> object is currently allowed to use keycodes
    /// </summary>
    /// <returns><see langword="true"/> if every object allows the use of keycode, otherwise <see langword="false"/></returns>
    public static bool AreKeycodesAllowed()
    {
        // Every evaluator must allow; with none registered this check passes.
        foreach (var keyEval in allowedInterface)
        {
            if (!keyEval.IsKeyCodeAllowed())
                return false;
        }

        // A focused text field blocks keycodes even when every evaluator allows them.
        if (IsPointerSelectedInputField())
            return false;

        // Requires CameraController.self and its settings to be assigned before this is called.
        SettingsController settingsc = CameraController.self.settings;
        if (settingsc.gameObject.activeSelf && settingsc.isFocused)
            return false;

        return true;
    }

    static bool IsPointerSelectedInputField()
    {
        GameObject obj = EventSystem.current.currentSelectedGameObject;
        // Nothing selected means no input field can be receiving text.
        if (obj == null)
            return false;

        if (obj.GetComponent<UnityEngine.UI.InputField>() || obj.GetComponent<APEXInputField>() || obj.GetComponent<TMP_InputField>())
            return true;

        return false;
    }


}
