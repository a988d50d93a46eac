/*
 * Thin wrapper around an InputFieldView: SetFieldText and resultText forward straight to the
 * wrapped field.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class IconFieldView : MonoBehaviour
{
    public InputFieldView field;
    [SerializeField] private Image iconLabel;
    public void SetFieldText(string text, bool canInvoke = true)
    {
        field.SetText(text, canInvoke);
    }

    public string resultText
    {
        get { return field.resultText; }
    }

    /// <summary>
    /// No-op IFieldViewEvent. The shared NULL_EVENT instance is the default value of fieldEvent, so
    /// a handler object is present even when none has been assigned.
    /// </summary>
    private class DefaultEvent : IFieldViewEvent
    {

        void IFieldViewEvent.OnChange(string text)
        {
        }

        void IFieldViewEvent.OnFinishChange(string text)
        {
        }

        void IFieldViewEvent.OnTextSelection(int start, int end, string text)
        {
        }
    }
    public static readonly IFieldViewEvent NULL_EVENT = new DefaultEvent();
    private IFieldViewEvent fieldEvent = NULL_EVENT;
    

}
