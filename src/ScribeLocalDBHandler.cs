/*
 * Keeps one user's sketch records in a SQLite file at Users/<id>/Scribe.db under the app's
 * persistent data folder, next to a Sketches folder. The constructors create the folders, and
 * CheckUserDatabase must run before any query, because it is the only place the connection string
 * is set for the query methods. Each read opens its own connection and maps rows to ScribeSketch
 * through ScribeDataHelper.PopulateList. Each save looks the sketch up by file name, then either
 * updates that row or inserts one with the next ID, and finally re-reads it by ID. The
 * IsFromServer, IsModified, IsActive and IsDeleted flags record sync state, which the new,
 * modified and removed queries filter on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using System;
using System.IO;
using System.Data;
using Mono.Data.Sqlite;

public class ScribeLocalDBHandler
{
    /// <summary>
    /// Stays 0 when the parameterless constructor is used; the per-user folders are only created
    /// for a positive ID.
    /// </summary>
    private int _UserID;
    /// <summary>
    /// Root of all user data; each user gets a subfolder named after the numeric ID.
    /// </summary>
    private string UsersDataPath = Application.persistentDataPath + "/Users";
    private string _DatabaseFilePath = "";
    /// <summary>
    /// Assigned only when CheckUserDatabase finds the database file; every query method except
    /// PrepareUserDatabase connects with this value.
    /// </summary>
    private string _ConnectionString = "";

    /// <summary>
    /// Leaves _UserID at 0, so only the Users root folder is ensured.
    /// </summary>
    public ScribeLocalDBHandler()
    {
        InitializedUserDirectory();
    }

    public ScribeLocalDBHandler(int UserID)
    {
        this._UserID = UserID;
        InitializedUserDirectory();
    }

    public int CurrentUserID
    {
        get
        {
            return _UserID;
        }
    }

    public string UsersDatabasePath
    {
        get
        {
            return _DatabaseFilePath;
        }
    }

    public string UserFilesPath
    {
        get
        {
            // For user 42 this gives <persistentDataPath>/Users/42, the folder holding Scribe.db
            // and Sketches.
            return UsersDataPath + "/" + _UserID;
        }
    }

    public string UserSketchesPath
    {

        get
        {
            string pPath = UsersDataPath + "/" + _UserID + "/Sketches";
            return pPath;
        }
    }

    /// <summary>
    /// The Users root is always ensured; the user folder and its Sketches subfolder are created
    /// only for IDs above 0.
    /// </summary>
    public void InitializedUserDirectory()
    {
        if (!Directory.Exists(UsersDataPath))
            Directory.CreateDirectory(UsersDataPath);

        if (_UserID > 0)
        {
            if (!Directory.Exists(UserFilesPath))
                Directory.CreateDirectory(UserFilesPath);

            if (!Directory.Exists(UserSketchesPath))
                Directory.CreateDirectory(UserSketchesPath);
        }
    }

    public bool CheckUserDatabase()
    {
        // The path is rebuilt on every call, so it follows the current _UserID.
        _DatabaseFilePath = UsersDataPath + "/" + _UserID + "/Scribe.db";

        bool isFound = File.Exists(_DatabaseFilePath);
        // When the file is missing, the connection string keeps whatever value it had before.
        if (isFound)
        {
            _ConnectionString = "URI=file:" + _DatabaseFilePath;
        }

        return isFound;
    }

    /// <summary>
    /// Scans every user subfolder, not only the current user's, and returns true at the first one
    /// holding either a Scribe.db file or a Sketches folder.
    /// </summary>
    public bool HasUserDataPath()
    {
        bool hasPath = false;
        foreach (string v_Path in Directory.GetDirectories(UsersDataPath))
        {
            string dbPathInspect = v_Path + "/Scribe.db";
            string sketchesPathInspect = v_Path + "/Sketches";
            if (File.Exists(dbPathInspect) || Directory.Exists(sketchesPathInspect))
            {
                hasPath = true;
                break;
            }
        }

        return hasPath;
    }

    /// <summary>
    /// Removes the database file and the Sketches folder from every user subfolder; the user
    /// folders themselves remain.
    /// </summary>
    public void DeleteUserDirectory()
    {
        if (HasUserDataPath())
        {
            foreach (string v_Path in Directory.GetDirectories(UsersDataPath))
            {
                string dbPath = v_Path + "/Scribe.db";
                string sketchesPath = v_Path + "/Sketches";
                if (File.Exists(dbPath))
                    File.Delete(dbPath);

                if (Directory.Exists(sketchesPath))
                    Directory.Delete(sketchesPath, true);
            }
        }
    }

    /// <summary>
    /// Returns the highest ID in the table, or 0 when the table is empty. Inserts use this plus one
    /// as the new ID; with rows 3 and 7 the next insert gets 8.
    /// </summary>
    public int GetLatestID(string TableName)
    {
        int LId = (int)0;
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            IDbCommand dbcmd = dbcon.CreateCommand();
            string sqlQuery = "SELECT ID FROM " + TableName + " ORDER BY ID DESC LIMIT 1 ";
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            if (reader.Read())
            {
                LId = reader.GetInt32(0);
            }
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return LId;
    }

    public List<ScribeSketch> GetUserSketches()
    {
        List<ScribeSketch> Sketches = new List<ScribeSketch>();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            IDbCommand dbcmd = dbcon.CreateCommand();
            // Deleted rows are left out and the newest comes first. Dates written here have the
            // fixed-width form yyyy-MM-ddTHH:mm:ss.000, so sorting them as text matches time
            // order.
            string sqlQuery = "SELECT * FROM Sketch WHERE NOT IsDeleted ORDER BY ModifiedDate desc";
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketches;
    }

    public List<string> GetUserSketchFilenames()
    {
        // Has the same filter and order as GetUserSketches.
        return GetUserSketches().Select(row => row.FileName).ToList();
    }

    public ScribeSketch GetUserSketchByFilename(string SketchFilename)
    {
        // The new instance is always replaced, either by the first match or by null when no row
        // has this file name.
        ScribeSketch Sketch = new ScribeSketch();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            string sqlQuery = "SELECT * FROM Sketch WHERE FileName = @FileName";
            IDbCommand dbcmd = dbcon.CreateCommand();
            dbcmd.CommandText = sqlQuery;
            IDbDataParameter fileNameParam = dbcmd.CreateParameter();
            fileNameParam.ParameterName = "@FileName";
            // The file name is bound as a parameter, and a null name is sent as an empty string.
            fileNameParam.Value = SketchFilename ?? "";
            dbcmd.Parameters.Add(fileNameParam);
            IDataReader reader = dbcmd.ExecuteReader();
            List<ScribeSketch> Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            if (Sketches.Count > 0)
            {
                Sketch = Sketches[0];
            }
            else
            {
                Sketch = null;
            }
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketch;
    }

    /// <summary>
    /// Returns null when the ID is not found; the save methods use this to re-read the row they
    /// just wrote.
    /// </summary>
    public ScribeSketch GetUserSketchByID(int SketchID)
    {
        ScribeSketch Sketch = new ScribeSketch();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            string sqlQuery = "SELECT * FROM Sketch WHERE ID = " + SketchID;
            IDbCommand dbcmd = dbcon.CreateCommand();
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            List<ScribeSketch> Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            if (Sketches.Count > 0)
            {
                Sketch = Sketches[0];
            }
            else
            {
                Sketch = null;
            }
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketch;
    }

    public List<ScribeSketch> GetUserNewSketches()
    {
        List<ScribeSketch> Sketches = new List<ScribeSketch>();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            IDbCommand dbcmd = dbcon.CreateCommand();
            // Selects sketches created locally by SaveUserSketch (IsFromServer false) that are
            // still active.
            string sqlQuery = "SELECT * FROM Sketch WHERE IsFromServer = 0 AND IsActive = 1 ORDER BY ModifiedDate DESC";
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketches;
    }

    public List<ScribeSketch> GetUserModifiedSketches()
    {
        List<ScribeSketch> Sketches = new List<ScribeSketch>();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            IDbCommand dbcmd = dbcon.CreateCommand();
            // Selects sketches that came from the server and were later saved locally, since
            // SaveUserSketch sets IsModified on update.
            string sqlQuery = "SELECT * FROM Sketch WHERE IsFromServer = 1 AND IsModified = 1 AND IsActive = 1  ORDER BY ModifiedDate DESC";
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketches;
    }

    public List<ScribeSketch> GetUserRemovedSketches()
    {
        List<ScribeSketch> Sketches = new List<ScribeSketch>();
        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            IDbCommand dbcmd = dbcon.CreateCommand();
            // Selects sketches that came from the server and are now inactive or flagged deleted.
            string sqlQuery = "SELECT * FROM Sketch WHERE IsFromServer = 1  AND (IsActive = 0 OR IsDeleted = 1)  ORDER BY ModifiedDate DESC";
            dbcmd.CommandText = sqlQuery;
            IDataReader reader = dbcmd.ExecuteReader();
            Sketches = ScribeDataHelper.PopulateList<ScribeSketch>(reader);
            reader.Close();
            dbcmd.Dispose();
            dbcon.Close();
        }
        return Sketches;
    }

    /// <summary>
    /// Records a local save of the file. An existing row gets a new ReferenceID, modifier, modified
    /// date and IsModified. A missing one is inserted as a local, active, unmodified sketch. The
    /// saved row is returned as re-read from the database, or null when no row changed or the
    /// insert failed.
    /// </summary>
    public ScribeSketch SaveUserSketch(string SketchFilename)
    {
        ScribeSketch newSketch = new ScribeSketch();
        ScribePortalUser CurrentUser = new ScribePortalUser();
        ScribeUserDBHandler UserDBHandler = new ScribeUserDBHandler();

        // The settings database is checked before the user lookup below runs on the same handler.
        UserDBHandler.CheckSettingsDatabase();

        int LResult = 0;
        int LCreatedID = 0;
        // Whether this lookup finds a row decides between the update and insert branches.
        ScribeSketch currentSketch = GetUserSketchByFilename(SketchFilename);

        CurrentUser = UserDBHandler.GetPortalUserByID(CurrentUserID);

        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();

            Dictionary<string, object> Paramaters = new Dictionary<string, object>();

            if (currentSketch != null)
            {
                newSketch = currentSketch;
                Paramaters.Add("ReferenceID", SystemInfo.deviceUniqueIdentifier);
                Paramaters.Add("ModifiedBy", CurrentUserID);
                Paramaters.Add("ModifiedDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000"));
                // For a row that came from the server, this puts it in GetUserModifiedSketches. A
                // local-only row keeps IsFromServer 0 and stays in the new list.
                Paramaters.Add("IsModified", true);

                IDbCommand UpdateCommand = ScribeDataHelper.UpdateReferenceCommand(dbcon.CreateCommand(), "Sketch", Paramaters, "FileName", SketchFilename);
                LResult = UpdateCommand.ExecuteNonQuery();
                UpdateCommand.Dispose();
            }
            else
            {
                newSketch = new ScribeSketch();
                // The assignment inside the call both sets newSketch.ID and stores it, so the
                // re-read after the connection closes can find the row.
                Paramaters.Add("ID", newSketch.ID = GetLatestID("Sketch") + 1);
                Paramaters.Add("PortalUserID", CurrentUserID);
                Paramaters.Add("ReferenceID", SystemInfo.deviceUniqueIdentifier);
                Paramaters.Add("FileName", SketchFilename);
                Paramaters.Add("CreatedBy", CurrentUserID);
                Paramaters.Add("ModifiedBy", CurrentUserID);
                Paramaters.Add("ModifiedDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000"));
                Paramaters.Add("CreatedDate", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.000"));
                Paramaters.Add("IsDeleted", false);
                Paramaters.Add("IsFromServer", false);
                Paramaters.Add("IsModified", false);
                Paramaters.Add("IsActive", true);

                IDbCommand InsertCommand = dbcon.CreateCommand();
                InsertCommand = ScribeDataHelper.CreateReferenceCommand(InsertCommand, "Sketch", Paramaters);
                try
                {
                    LResult = InsertCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    // LResult stays 0 in this case, so the check below returns null without
                    // reading newSketch.ID.
                    newSketch = null;
                }

                InsertCommand.Dispose();
            }

            dbcon.Close();
        }

        // ExecuteNonQuery returns the number of affected rows. On the update path newSketch is the
        // row found earlier, so its ID re-reads the updated record.
        if (LResult > 0)
        {
            LCreatedID = newSketch.ID;
            newSketch = GetUserSketchByID(LCreatedID);
        }
        else
        {
            newSketch = null;
        }

        return newSketch;
    }


    /// <summary>
    /// Stores a sketch received from the server, taking its dates from the source object instead of
    /// the clock. Both branches mark it IsFromServer and not modified, so it leaves the modified
    /// list. Unlike SaveUserSketch, ReferenceID is not written.
    /// </summary>
    public ScribeSketch SaveUserSketchFromServer(ScribeSketch sketchSrc)
    {

        string SketchFilename = sketchSrc.FileName;
        ScribeSketch newSketch = new ScribeSketch();
        ScribePortalUser CurrentUser = new ScribePortalUser();
        ScribeUserDBHandler UserDBHandler = new ScribeUserDBHandler();

        UserDBHandler.CheckSettingsDatabase();

        int LResult = 0;
        int LCreatedID = 0;
        ScribeSketch currentSketch = GetUserSketchByFilename(SketchFilename);

        CurrentUser = UserDBHandler.GetPortalUserByID(CurrentUserID);

        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();

            Dictionary<string, object> Paramaters = new Dictionary<string, object>();

            if (currentSketch != null)
            {
                newSketch = currentSketch;
                Paramaters.Add("ModifiedBy", CurrentUserID);
                Paramaters.Add("ModifiedDate", sketchSrc.ModifiedDate);
                Paramaters.Add("IsModified", false);
                Paramaters.Add("IsFromServer", true);

                IDbCommand UpdateCommand = ScribeDataHelper.UpdateReferenceCommand(dbcon.CreateCommand(), "Sketch", Paramaters, "FileName", SketchFilename);
                LResult = UpdateCommand.ExecuteNonQuery();
                UpdateCommand.Dispose();
            }
            else
            {
                newSketch = new ScribeSketch();
                Paramaters.Add("ID", newSketch.ID = GetLatestID("Sketch") + 1);
                Paramaters.Add("PortalUserID", CurrentUserID);
                Paramaters.Add("FileName", SketchFilename);
                Paramaters.Add("CreatedBy", CurrentUserID);
                Paramaters.Add("ModifiedBy", CurrentUserID);
                Paramaters.Add("ModifiedDate", sketchSrc.ModifiedDate);
                Paramaters.Add("CreatedDate", sketchSrc.CreatedDate);
                Paramaters.Add("IsDeleted", false);
                Paramaters.Add("IsFromServer", true);
                Paramaters.Add("IsModified", false);
                Paramaters.Add("IsActive", true);

                IDbCommand InsertCommand = dbcon.CreateCommand();
                InsertCommand = ScribeDataHelper.CreateReferenceCommand(InsertCommand, "Sketch", Paramaters);
                try
                {
                    LResult = InsertCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    newSketch = null;
                }

                InsertCommand.Dispose();
            }

            dbcon.Close();
        }

        if (LResult > 0)
        {
            LCreatedID = newSketch.ID;
            newSketch = GetUserSketchByID(LCreatedID);
        }
        else
        {
            newSketch = null;
        }

        return newSketch;
    }

    /// <summary>
    /// Marks an existing sketch as synced by making it a server sketch that is active and
    /// unmodified. This moves it out of the new and modified lists.
    /// </summary>
    public ScribeSketch SaveUserSketchAfterServer(string SketchFilename)
    {
        ScribeSketch newSketch = new ScribeSketch();
        ScribePortalUser CurrentUser = new ScribePortalUser();
        ScribeUserDBHandler UserDBHandler = new ScribeUserDBHandler();

        UserDBHandler.CheckSettingsDatabase();

        int LResult = 0;
        int LCreatedID = 0;
        ScribeSketch currentSketch = GetUserSketchByFilename(SketchFilename);

        CurrentUser = UserDBHandler.GetPortalUserByID(CurrentUserID);

        using (IDbConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();

            Dictionary<string, object> Paramaters = new Dictionary<string, object>();

            if (currentSketch != null)
            {
                newSketch = currentSketch;
                Paramaters.Add("IsFromServer", true);
                Paramaters.Add("IsModified", false);
                Paramaters.Add("IsActive", true);

                IDbCommand UpdateCommand = ScribeDataHelper.UpdateReferenceCommand(dbcon.CreateCommand(), "Sketch", Paramaters, "FileName", SketchFilename);
                LResult = UpdateCommand.ExecuteNonQuery();
                UpdateCommand.Dispose();
            }


            // When the file name has no row, no command runs and LResult stays 0, so null is
            // returned.
            dbcon.Close();
        }

        if (LResult > 0)
        {
            LCreatedID = newSketch.ID;
            newSketch = GetUserSketchByID(LCreatedID);
        }
        else
        {
            newSketch = null;
        }

        return newSketch;
    }



    /// <summary>
    /// Builds the current user's database from a server list. SQLite creates Scribe.db on open if
    /// it is absent. The Sketch table must not exist yet, because the CREATE TABLE statement has no
    /// existence check and throws otherwise.
    /// </summary>
    public void PrepareUserDatabase(List<ScribeSketch> sketches)
    {
        using (SqliteConnection dbcon = new SqliteConnection("URI=file:" + UserFilesPath + "/Scribe.db"))
        {
            dbcon.Open();

            using (SqliteCommand command = new SqliteCommand(dbcon))
            {

                // Timestamps are stored as text and the flags as integers, which is why the
                // queries above compare the flags with 0 and 1.
                command.CommandText = "CREATE TABLE Sketch (ID INTEGER PRIMARY KEY NOT NULL, PortalUserID INTEGER NULL, ReferenceID VARCHAR(255) NULL, FileName VARCHAR(255) NOT NULL, URL VARCHAR(255) NULL, CreatedBy VARCHAR(50) NOT NULL, CreatedDate VARCHAR(50) NOT NULL, ModifiedBy VARCHAR(50) NOT NULL, ModifiedDate VARCHAR(50) NOT NULL, IsDeleted INTEGER NOT NULL, LastSyncDate VARCHAR(50) NULL,IsFromServer INTEGER NOT NULL, IsModified INTEGER NOT NULL, IsActive INTEGER NOT NULL);";
                command.ExecuteNonQuery();

            }

            foreach (ScribeSketch sketch in sketches)
            {
                Dictionary<string, object> Paramaters = new Dictionary<string, object>();

                // The server's IDs are kept as they are, so later GetLatestID calls continue from
                // the highest of them.
                Paramaters.Add("ID", sketch.ID);
                Paramaters.Add("PortalUserID", sketch.PortalUserID);
                Paramaters.Add("ReferenceID", sketch.ReferenceID);
                Paramaters.Add("FileName", sketch.FileName);
                Paramaters.Add("URL", sketch.URL);
                Paramaters.Add("CreatedBy", sketch.CreatedBy);
                Paramaters.Add("ModifiedBy", sketch.ModifiedBy);
                Paramaters.Add("ModifiedDate", sketch.ModifiedDate);
                Paramaters.Add("CreatedDate", sketch.CreatedDate);
                Paramaters.Add("IsDeleted", false);
                Paramaters.Add("IsFromServer", true);
                Paramaters.Add("IsModified", false);
                Paramaters.Add("IsActive", true);

                IDbCommand InsertCommand = dbcon.CreateCommand();
                InsertCommand = ScribeDataHelper.CreateReferenceCommand(InsertCommand, "Sketch", Paramaters);
                // A failed insert for one sketch, such as a duplicate ID, is caught so the
                // remaining sketches are still inserted.
                try
                {
                    InsertCommand.ExecuteNonQuery();
                }
                catch (Exception)
                {
                    ScribeSketch newSketch = new ScribeSketch();
                }
                InsertCommand.Dispose();
            }

            dbcon.Close();
            dbcon.Dispose();
        }
    }
}
