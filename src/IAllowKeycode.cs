/// <summary>
/// An object that can stop the app's keyboard shortcuts, e.g. while its text is being edited.
/// Register it with InputExtension.AddKeycodeInterface; InputExtension.AreKeycodesAllowed asks every one.
/// </summary>
public interface IAllowKeycode
{
    bool IsKeyCodeAllowed();

    /// <summary>
    /// Default implementation; unregisters this object so InputExtension stops asking it.
    /// </summary>
    void RemoveKeycodeInterface()
    {
        InputExtension.RemoveKeycodeInterface(this);
    }
}
