/*
 * Manages the local settings SQLite database in the app's persistent data folder, which holds a
 * User table of portal accounts. CheckSettingsDatabase must run before any query because it is the
 * only place that sets the connection string, and it creates the file, table and default account
 * when the file is missing. Login tries the portal first when online and falls back to the local
 * table. The other methods read users by remembered flag, name or ID, insert or update a user row,
 * and stamp the last sync time. Each method opens its own connection and closes it before
 * returning.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

public class ScribeUserDBHandler
{
    /// <summary>
    /// The connection string below stays empty until CheckSettingsDatabase builds it from this
    /// path.
    /// </summary>
    private string _SettingsDBPath = Application.persistentDataPath + "/Settings.db";
    private string _ConnectionString = "";

    public ScribeUserDBHandler()
    {
    }

    /// <summary>
    /// Returns "ACCESSED" if the file already exists, or "CREATED" after building it. In both cases
    /// the connection string is set first, which PrepareSettingDatabase relies on.
    /// </summary>
    public string CheckSettingsDatabase()
    {
        string resp = "";

        bool fileExist = File.Exists(_SettingsDBPath);

        _ConnectionString = "URI=file:" + _SettingsDBPath;
        if (fileExist)
        {
            resp = "ACCESSED";
        }
        else
        {
            //create setting db and prepare
            PrepareSettingDatabase();
            resp = "CREATED";
        }

        return resp;
    }

    public bool HasSettingsDataExist()
    {
        return File.Exists(_SettingsDBPath);
    }

    /// <summary>
    /// After deletion, the next CheckSettingsDatabase call recreates the table and the default
    /// account.
    /// </summary>
    public void DeleteSettingsDB()
    {
        if (HasSettingsDataExist())
        {
            File.Delete(_SettingsDBPath);
        }
    }

    /// <summary>
    /// When online, asks the portal with the Base64-encoded password; only if the portal returns no
    /// user is the local table searched by name and the same encoded password. When offline, only
    /// the local search runs. Returns null when neither finds a match. A successful portal login is
    /// not written to the local table by this method.
    /// </summary>
    public async Task<ScribePortalUser> LoginAsync(string Username, string Password)
    {
        ScribePortalUser resp = null;

        //Online auth take priority
        if (MainSystem.login.connection.isConnectedOnline)
        {
            //AUTHORIZE online
            //Portal Auth
            ScribeServerSyncHandler syncHandler = new ScribeServerSyncHandler();
            resp = await syncHandler.AuthorizeAsync(Username, ScribeDataHelper.SimpleEncrypt(Password));
            if (resp == null)
            {
                using (IDbConnection conn = new SqliteConnection(_ConnectionString))
                {
                    conn.Open();

                    string encPass = ScribeDataHelper.SimpleEncrypt(Password);

                    // Username and encoded password are bound as parameters, so both must match
                    // one stored row exactly.
                    string sqlQuery = "SELECT * FROM User WHERE Username = @Username "
                        + "AND Password = @Password ";

                    var dbcmd = conn.CreateCommand();
                    dbcmd.CommandText = sqlQuery;
                    dbcmd.Parameters.Add(new SqliteParameter("@Username", Username));
                    dbcmd.Parameters.Add(new SqliteParameter("@Password", encPass));
                    var datareader = dbcmd.ExecuteReader();

                    var datarows = ScribeDataHelper.PopulateList<ScribePortalUser>(datareader);

                    if (datarows.Count > 0)
                    {
                        resp = datarows[0];
                    }
                    else
                    {
                        resp = null;
                    }

                    datareader.Close();

                    dbcmd.Dispose();

                    conn.Close();
                    conn.Dispose();
                }
            }
        }
        else //AUTHORIZE offline
        {
            //Portal Auth
            using (IDbConnection conn = new SqliteConnection(_ConnectionString))
            {
                conn.Open();

                string encPass = ScribeDataHelper.SimpleEncrypt(Password);

                string sqlQuery = "SELECT * FROM User WHERE Username = @Username "
                    + "AND Password = @Password ";

                var dbcmd = conn.CreateCommand();
                dbcmd.CommandText = sqlQuery;
                dbcmd.Parameters.Add(new SqliteParameter("@Username", Username));
                dbcmd.Parameters.Add(new SqliteParameter("@Password", encPass));
                var datareader = dbcmd.ExecuteReader();

                var datarows = ScribeDataHelper.PopulateList<ScribePortalUser>(datareader);

                if (datarows.Count > 0)
                {
                    resp = datarows[0];
                }
                else
                {
                    resp = null;
                }

                datareader.Close();

                dbcmd.Dispose();

                conn.Close();
                conn.Dispose();
            }
        }

        return resp;
    }

    /// <summary>
    /// Returns the first row whose IsRemembered is 1, or null if there is none. The query text
    /// reads IsRemembered = '1', and SQLite converts that text to the integer 1 because the column
    /// has INTEGER affinity.
    /// </summary>
    public ScribePortalUser GetPortalUserIsRemembered()
    {
        ScribePortalUser UserData = new ScribePortalUser();

        using (IDbConnection conn = new SqliteConnection(_ConnectionString))
        {
            conn.Open();

            string sqlQuery = "SELECT * FROM User WHERE IsRemembered = '" + 1 + "'";

            var dbcmd = conn.CreateCommand();
            dbcmd.CommandText = sqlQuery;
            var datareader = dbcmd.ExecuteReader();

            var datarows = ScribeDataHelper.PopulateListAsDictionary(datareader);

            datareader.Close();

            if (datarows.Count > 0)
            {
                UserData = ScribeDataHelper.DictionaryToObject<ScribePortalUser>(datarows[0]);
            }
            else
            {
                UserData = null;
            }

            dbcmd.Dispose();
            
            conn.Close();
            conn.Dispose();
        }

        return UserData;
    }

    /// <summary>
    /// Looks the user up by exact Username through a bound parameter and returns the first matching
    /// row, or null.
    /// </summary>
    public ScribePortalUser GetPortalUserByUsername(string Username)
    {
        ScribePortalUser UserData = new ScribePortalUser();

        using (IDbConnection conn = new SqliteConnection(_ConnectionString))
        {
            conn.Open();

            string sqlQuery = "SELECT * FROM User WHERE Username = @Username";

            var dbcmd = conn.CreateCommand();
            dbcmd.CommandText = sqlQuery;
            dbcmd.Parameters.Add(new SqliteParameter("@Username", Username));
            var datareader = dbcmd.ExecuteReader();

            var datarows = ScribeDataHelper.PopulateListAsDictionary(datareader);

            datareader.Close();

            if (datarows.Count > 0)
            {
                UserData = ScribeDataHelper.DictionaryToObject<ScribePortalUser>(datarows[0]);
            }
            else
            {
                UserData = null;
            }

            dbcmd.Dispose();
            
            conn.Close();
            conn.Dispose();
        }

        return UserData;
    }

    /// <summary>
    /// The int ID goes straight into the SQL text. A null result, when no row has that ID, is what
    /// SaveEditNewPortalUser and UpdatePortalUserLastSyncDate use to choose between inserting,
    /// updating or doing nothing.
    /// </summary>
    public ScribePortalUser GetPortalUserByID(int UserID)
    {
        ScribePortalUser UserData = new ScribePortalUser();

        using (IDbConnection conn = new SqliteConnection(_ConnectionString))
        {
            conn.Open();

            string sqlQuery = "SELECT * FROM User WHERE ID = " + UserID;

            var dbcmd = conn.CreateCommand();
            dbcmd.CommandText = sqlQuery;
            var datareader = dbcmd.ExecuteReader();

            var datarows = ScribeDataHelper.PopulateListAsDictionary(datareader);

            if (datarows.Count > 0)
            {
                UserData = ScribeDataHelper.DictionaryToObject<ScribePortalUser>(datarows[0]);
            }
            else
            {
                UserData = null;
            }

            datareader.Close();

            dbcmd.Dispose();
            
            conn.Close();
            conn.Dispose();
        }

        return UserData;
    }

    /// <summary>
    /// Creates the User table, then inserts a default account with ID 1 and username admin, whose
    /// password is stored in its SimpleEncrypt form. It runs only when CheckSettingsDatabase finds
    /// no file, since a second CREATE TABLE on an existing table would fail.
    /// </summary>
    private void PrepareSettingDatabase()
    {
        using (SqliteConnection dbcon = new SqliteConnection(_ConnectionString))
        {
            dbcon.Open();
            using (SqliteCommand dbcmd = new SqliteCommand(dbcon))
            {
                dbcmd.CommandText = "CREATE TABLE User "
                        + "(ID INTEGER PRIMARY KEY  NOT NULL, "
                        + "Username VARCHAR(50) NOT NULL, "
                        + "Password VARCHAR(50) NOT NULL,"
                        + "DisplayName VARCHAR(50) ,"
                        + "Email VARCHAR(150) ,"
                        + "LastIPAddress VARCHAR(50) ,"
                        + "CreatedBy VARCHAR(50) NOT NULL, "
                        + "CreatedDate VARCHAR(50) NOT NULL, "
                        + "ModifiedBy VARCHAR(50) NOT NULL, "
                        + "ModifiedDate VARCHAR(50) NOT NULL, "
                        + "IsDeleted INTEGER NOT NULL, "
                        + "IsRemembered INTEGER NOT NULL,  "
                        + "LastLoginDate VARCHAR(50) NULL, "
                        + "LastSyncDate VARCHAR(50) NULL );";
                dbcmd.ExecuteNonQuery();

                //Default Account
                string defUser = ScribeDataHelper.SimpleEncrypt("admin");
                // CreatedDate and ModifiedDate come from SQLite's current_timestamp, which is UTC
                // like the C# timestamps elsewhere but has no millisecond part.
                dbcmd.CommandText = "INSERT INTO User(ID,Username,Password,CreatedBy,ModifiedBy,CreatedDate,ModifiedDate,IsDeleted, IsRemembered) "
                    + "VALUES(1,'admin'"
                    + ", '" + defUser + "'"
                    + ", 'admin'"
                    + ", 'admin',current_timestamp,current_timestamp, 0,0)";
                dbcmd.ExecuteNonQuery();

                dbcmd.Dispose();
            }
            dbcon.Close();
            dbcon.Dispose();
        }
    }

    /// <summary>
    /// Inserts the user if no row has its ID. Otherwise it updates only ModifiedDate, IsRemembered
    /// and LastLoginDate, leaving username, password and the other columns as they were. The ID
    /// lookup uses its own connection, which is closed before this one opens.
    /// </summary>
    public void SaveEditNewPortalUser(ScribePortalUser currentUser)
    {
        ScribePortalUser checkuser = GetPortalUserByID(currentUser.ID);

        using (IDbConnection conn = new SqliteConnection(_ConnectionString))
        {
            conn.Open();

            var param = new Dictionary<string, object>();
            if (checkuser != null)
            {
                //update record
                param.Add("ModifiedDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));
                param.Add("IsRemembered", currentUser.IsRemembered);
                param.Add("LastLoginDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));

                var cmdObj = conn.CreateCommand();
                var cmd = ScribeDataHelper.UpdateReferenceCommand(cmdObj, "User", param, "ID",currentUser.ID.ToString());

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            else
            {
                //save new record
                var cmdObj = conn.CreateCommand();
                param.Add("ID", currentUser.ID);
                param.Add("Username", currentUser.Username);
                param.Add("Password", currentUser.Password);
                param.Add("DisplayName", currentUser.DisplayName);
                param.Add("Email", currentUser.Email);
                param.Add("LastIPAddress", currentUser.Username);
                param.Add("CreatedBy", currentUser.Username);
                param.Add("CreatedDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));
                param.Add("ModifiedBy", currentUser.Username);
                param.Add("ModifiedDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));
                param.Add("IsDeleted", currentUser.IsDeleted);
                param.Add("IsRemembered", currentUser.IsRemembered);
                param.Add("LastLoginDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));
                param.Add("LastSyncDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));

                // Every key in param becomes a column of the INSERT, so each name must exist in
                // the User table.
                var cmd = ScribeDataHelper.CreateReferenceCommand(cmdObj, "User", param);

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }

            conn.Close();
            conn.Dispose();
        }
    }

    /// <summary>
    /// Stamps LastSyncDate with the current UTC time for an existing user; if no row has that ID,
    /// nothing is written. UserSynchronize calls this after all of its sync steps.
    /// </summary>
    public void UpdatePortalUserLastSyncDate(int UserID)
    {
        ScribePortalUser checkuser = GetPortalUserByID(UserID);

        using (IDbConnection conn = new SqliteConnection(_ConnectionString))
        {
            conn.Open();

            var param = new Dictionary<string, object>();
            if (checkuser != null)
            {
                //update record
                param.Add("LastSyncDate", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.000"));

                var cmdObj = conn.CreateCommand();
                var cmd = ScribeDataHelper.UpdateReferenceCommand(cmdObj, "User", param, "ID", UserID.ToString());

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }

            conn.Close();
            conn.Dispose();
        }
    }
}
