using System;

/// <summary>
/// A row of table User in Settings.db, and the user the portal answers a login with.
/// </summary>
[Serializable]
public class ScribePortalUser
{
    public int ID;
    public string Username;
    public string Password;
    public string DisplayName;
    public string Email;
    public bool IsDeleted;
    /// <summary>
    /// Marks the row GetPortalUserIsRemembered returns; stored as integer 1.
    /// </summary>
    public bool IsRemembered;
    public string LastLoginDate;
    public string LastSyncDate;
}
