/// <summary>
/// A notification that expires, or is closed with its CLOSE button.
/// </summary>
public class NonPersistentView : NotificationItemViewInstance
{
}
