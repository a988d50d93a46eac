/// <summary>
/// A notification that stays until it is closed (NotificationController.ClosePersistent).
/// </summary>
public class PersistentView : NotificationItemViewInstance
{
}
