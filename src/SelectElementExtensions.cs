/*
 * Extension helpers over AccordionUI view instances and the map that holds them by key. They cover
 * typed lookup, reading number and bool values with an error logged for a missing key, switching
 * an input field to a numpad, and wiring slider press and release to undo and resize input. The
 * value getters return the map, so calls can be chained one after another.
 */
using System.Collections.Generic;
using AccordionUI;
using UnityEngine;

public static class SelectElementExtensions
{
    #region VIEW INSTANCE RETRIEVAL

    //TRY GET ELEMENT RETRIEVE ELEMENT
    public static bool TryGetView<T>(this Dictionary<string, ViewInstance> instanceMap, string key, out T result) where T : ViewInstance
    {
        ViewInstance viewInstance = null;

        result = default(T);
        if (instanceMap.TryGetValue(key, out viewInstance))
        {
            // A key found with the wrong view type still returns false, and result stays null.
            result = viewInstance as T;
            if (result != null) return true;
        } 

        return false;
    }


    public static Dictionary<string, ViewInstance> GetNumValue(this Dictionary<string, ViewInstance> instanceMap, string key, out float result)
    {
        // -1 is the fallback for a missing key, so a caller cannot tell it apart from a stored -1.
        result = -1;

        //null check old value
        ViewInstance viewInstance;
        if (instanceMap.TryGetValue(key, out viewInstance))
        {
            //retrieve old value to restore
            result = viewInstance.drawableVariable.baseValue;

        }
        else Utils.LogError("Unable to get field with key: " + key);

        return instanceMap;
    }

    public static Dictionary<string, ViewInstance> GetIntValue(this Dictionary<string, ViewInstance> instanceMap,
            string key,
            out int result)
    {

        float floatResult;
        instanceMap.GetNumValue(key, out floatResult);
        // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2, while a missing
        // key gives -1.
        result = (int) floatResult;
        return instanceMap;
    }

    public static Dictionary<string, ViewInstance> GetBoolValue(this Dictionary<string, ViewInstance> instanceMap,
                                                                string key,
                                                                out bool result)
    {
        // false is the fallback for a missing key, and the error is logged as in GetNumValue.
        result = false;

        ViewInstance viewInstance;
        if (instanceMap.TryGetValue(key, out viewInstance))
        {
            //retrieve old value to restore
            result = viewInstance.drawableVariable.boolValue;
        }
        else Utils.LogError("Unable to get field with key: " + key);

        return instanceMap;
    }

    #endregion VIEW INSTANCE RETRIEVAL

    #region VIEW INSTANCE EXTENSIONS

    public static APEXInputField SetInputFieldToNumpad(this ViewInstance instance)
    {
        APEXInputField inputField = instance.view.GetComponentInChildren<APEXInputField>();

        // When the view has no input field, it is left unchanged and null is returned.
        if (inputField != null)
        {
            inputField.SetToNumberPadCustom();
        }
        return inputField;
    }

    #region POINTER DOWN EVENT HANDLE

    public static void AddSliderPointerListener (this SliderViewInstance instance)
    {
        instance.AddSliderPointerDownListener(OnSliderPointerDown);
        instance.AddSliderPointerUpListener(OnSliderPointerUp);
    }

    /// <summary>
    /// The call goes through an as-cast, so it only reaches handlers that are
    /// SelectElementFreeViewHandler instances.
    /// </summary>
    public static void RemoveListener(this SelectElementViewHandler viewHandler, SelectElementFreeViewHandler.ViewInstanceChanged onClose)
    {
        (viewHandler as SelectElementFreeViewHandler).RemoveListener(onClose);
    }

    /// <summary>
    /// A press starts a long undo action and slider resize input, while a release ends only the
    /// resize input.
    /// </summary>
    static void OnSliderPointerDown(VariableViewData viewData)
    {
        UndoAction.StartLongAction();
        ResizeHandler.StartSliderInput();
    }

    static void OnSliderPointerUp(VariableViewData viewData)
    {
        ResizeHandler.EndSliderInput();
    }
    #endregion
    #endregion VIEW INSTANCE EXTENSIONS
}
