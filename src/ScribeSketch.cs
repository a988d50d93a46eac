using System;

/// <summary>
/// A row of table Sketch in Users/&lt;id&gt;/Scribe.db, and a sketch as the sync server lists it.
/// </summary>
[Serializable]
public class ScribeSketch
{
    /// <summary>
    /// PrepareUserDatabase keeps the server's ID; other inserts use the local maximum plus one.
    /// </summary>
    public int ID;
    public int PortalUserID;
    public string ReferenceID;
    public string FileName;
    public string URL;
    public string CreatedBy;
    public string CreatedDate;
    public string ModifiedBy;
    public string ModifiedDate;
}
