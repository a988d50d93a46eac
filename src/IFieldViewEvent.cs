/// <summary>
/// Listener of a text field view: text changed, editing finished, text selected.
/// </summary>
public interface IFieldViewEvent
{
    void OnChange(string text);
    void OnFinishChange(string text);
    /// <summary>
    /// start and end give the selected range within text.
    /// </summary>
    void OnTextSelection(int start, int end, string text);
}
