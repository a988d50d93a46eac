/*
 * Keeps a user's sketches in step between the portal web API and local storage, using WebClient.
 * On login, a user with no usable local profile gets one built by downloading every sketch and the
 * sketch preference file. A full sync runs in a fixed order: upload new local sketches, upload
 * locally modified ones, download sketches changed on the server since the last sync date,
 * download preferences, then stamp the new sync date in the settings database. Local paths and
 * per-sketch records come from ScribeLocalDBHandler, which is created fresh for each step.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

public class ScribeServerSyncHandler
{
    /// <summary>
    /// Base address put in front of every request. API calls add /v1, while sketch and preference
    /// file downloads use /Users paths directly.
    /// </summary>
    string API_URL = "https://portal.example/API";

    public ScribeServerSyncHandler()
    {
    }

    /// <summary>
    /// Reports whether a usable local profile exists. It returns false if the user files folder or
    /// the sketches folder is missing, or if the sketches folder holds no files, so an emptied
    /// sketches folder makes AuthorizeAsync rebuild the profile.
    /// </summary>
    public bool CheckUserProfile(int UserID)
    {
        bool resp = true;

        ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);

        if (Directory.Exists(localDB.UserFilesPath) == false)
        {
            resp = false;
        }
        else if (Directory.Exists(localDB.UserSketchesPath) == false)
        {
            resp = false;
        }
        else if (Directory.GetFiles(localDB.UserSketchesPath).Length == 0)
        {
            resp = false;
        }

        return resp;
    }

    public async Task<List<ScribeSketch>> GetUserOnlineSketchesAsync(int UserID)
    {
        List<ScribeSketch> resp = new List<ScribeSketch>();

        WebClient web = new WebClient();
        web.Headers[HttpRequestHeader.ContentType] = "application/json";

        // The body is expected to be a raw JSON array, so it is wrapped under Items for
        // ScribeJsonHelper to parse; an empty body gives an empty list.
        string respText = await web.DownloadStringTaskAsync(API_URL + "/v1/Users/Sketches?UserID=" + UserID);

        if (respText.Length > 0)
        {
            ScribeSketch[] respSketches = ScribeJsonHelper.FromJson<ScribeSketch>("{\"Items\":" + respText + "}");
            if (respSketches.Length > 0)
            {
                resp = respSketches.ToList();
            }
        }

        return resp;
    }

    public async Task<List<ScribeSketch>> GetUserOnlineModifiedSketchesAsync(int UserID, string LastSyncDate)
    {
        List<ScribeSketch> resp = new List<ScribeSketch>();

        WebClient web = new WebClient();
        web.Headers[HttpRequestHeader.ContentType] = "application/json";

        // The server is asked only for sketches changed since LastSyncDate, and this device's
        // unique identifier is sent along with the query.
        string respText = await web.DownloadStringTaskAsync(API_URL + "/v1/Users/ModifiedSketches?UserID=" + UserID + "&LastSyncDate=" + LastSyncDate
                + "&DeviceID=" + SystemInfo.deviceUniqueIdentifier);

        if (respText.Length > 0)
        {
            ScribeSketch[] respSketches = ScribeJsonHelper.FromJson<ScribeSketch>("{\"Items\":" + respText + "}");
            if (respSketches.Length > 0)
            {
                resp = respSketches.ToList();
            }
        }

        return resp;
    }

    /// <summary>
    /// Saves the file under the user's sketches folder with the same name. Returns "done", or
    /// "error" if any exception occurs, so callers must check the string; the starting
    /// "downloading" value is never returned.
    /// </summary>
    public async Task<string> DownloadSketchFileAsync(int UserID, string Filename)
    {
        string respMsg = "downloading";
        string storageLattitudeUrl = API_URL + "/Users/{0}/Sketches/{1}";

        try
        {
            ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);

            await new WebClient().DownloadFileTaskAsync(string.Format(storageLattitudeUrl, UserID, Filename), localDB.UserSketchesPath + "/" + Filename);

            respMsg = "done";
        }
        catch (Exception)
        {
            respMsg = "error";
        }

        return respMsg;
    }

    /// <summary>
    /// Creates the local database from the online sketch list if it does not exist yet. It then
    /// downloads each sketch whose file name has no special characters and fetches the preference
    /// file. Download results do not change the return value, which is 0 in every case, including a
    /// null user.
    /// </summary>
    public async Task<int> UserProfileBuildAsync(ScribePortalUser User)
    {
        int resp = 0;

        if (User != null)
        {
            List<ScribeSketch> OnlineSketches = await GetUserOnlineSketchesAsync(User.ID);

            ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(User.ID);

            if (localDB.CheckUserDatabase() == false)
            {
                //create db and insert all synced files
                localDB.PrepareUserDatabase(OnlineSketches);
            }

            foreach (ScribeSketch itm in OnlineSketches)
            {
                if (InputExtension.HasSpecialCharacters(itm.FileName) == false)
                {
                    string dwnResp = await DownloadSketchFileAsync(User.ID, itm.FileName);
                }
            }

            string annoResp = await SyncDownSketchPref(User.ID);
        }

        return resp;
    }

    public async Task<ScribePortalUser> AuthorizeAsync(string _Username, string _Password)
    {
        ScribePortalUser resp = null;

        // The password reaches here already Base64-encoded by the caller and is posted with the
        // username as JSON.
        string jsonString = Json.Serialize(new Dictionary<string, string>
        {{ "Username", _Username },
            { "Password", _Password }
        });

        WebClient web = new WebClient();
        web.Headers[HttpRequestHeader.ContentType] = "application/json";
        string respText = await web.UploadStringTaskAsync(API_URL + "/v1/Users/Login", jsonString);

        // A literal "null" body means the portal found no user, and null is returned.
        if (respText != "null")
        {
            resp = ScribeDataHelper.JSONToObject<ScribePortalUser>(respText);
        }

        // On a successful login, a missing or empty local profile is rebuilt before returning, so
        // that first login waits for every sketch download.
        if (resp != null && CheckUserProfile(resp.ID) == false)
        {
            ScribeSharedSpace.NotifyAsync("User Profile created.");
            await UserProfileBuildAsync(resp);
        }

        return resp;
    }

    /// <summary>
    /// Runs the four sync steps one after another and logs each result. The last sync date is
    /// stamped only after all of them finish, so an exception in any step propagates and leaves the
    /// stored date as it was.
    /// </summary>
    public async Task<string> UserSynchronize(ScribePortalUser User)
    {
        string syncnewresp = await SyncUpNewSketches(User.ID);
        Debug.Log(syncnewresp);
        string syncmodresp = await SyncUpModifiedSketches(User.ID);
        Debug.Log(syncmodresp);
        string syncdownresp = await SyncDownModifiedSketches(User.ID, User.LastSyncDate);
        Debug.Log(syncdownresp);
        string annodownresp = await SyncDownSketchPref(User.ID);
        Debug.Log(annodownresp);

        ScribeUserDBHandler userDB = new ScribeUserDBHandler();
        userDB.CheckSettingsDatabase();
        userDB.UpdatePortalUserLastSyncDate(User.ID);

        ScribeSharedSpace.NotifyAsync("User Sync successfully");

        return "DONE";
    }

    /// <summary>
    /// Uploads the local file of that name, with the user ID, the file name and this device's
    /// identifier in the query string. It returns "done" once the upload completes; failures
    /// surface as exceptions.
    /// </summary>
    public async Task<string> UploadSketchAsync(int UserID, string Filename)
    {
        string SCRIBE_UPLOAD_SKETCH_URL = API_URL + "/v1/Users/UserUploadSketch?PortalUserID={0}&FileName={1}&ReferenceID={2}";

        ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);

        await new WebClient().UploadFileTaskAsync(string.Format(SCRIBE_UPLOAD_SKETCH_URL, UserID, Filename, SystemInfo.deviceUniqueIdentifier), localDB.UserSketchesPath + "/" + Filename);

        return "done";
    }

    /// <summary>
    /// Uploads each sketch the local database lists as new, then calls SaveUserSketchAfterServer
    /// for it. A failed upload throws before that record is touched. Returns an empty string when
    /// there was nothing to upload.
    /// </summary>
    public async Task<string> SyncUpNewSketches(int UserID)
    {
        string resp = "";

        ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);
        localDB.CheckUserDatabase();

        List<ScribeSketch> dbNewSketches = localDB.GetUserNewSketches();

        foreach (ScribeSketch itm in dbNewSketches)
        {
            await UploadSketchAsync(UserID, itm.FileName);
            localDB.SaveUserSketchAfterServer(itm.FileName);
        }
        if (dbNewSketches.Count > 0)
        {
            resp = "SyncUpNewSketches - DONE";
        }

        return resp;
    }

    /// <summary>
    /// Same flow as SyncUpNewSketches, for sketches the local database lists as modified.
    /// </summary>
    public async Task<string> SyncUpModifiedSketches(int UserID)
    {
        string resp = "";

        ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);
        localDB.CheckUserDatabase();

        List<ScribeSketch> dbModSketches = localDB.GetUserModifiedSketches();

        foreach (ScribeSketch itm in dbModSketches)
        {
            await UploadSketchAsync(UserID, itm.FileName);
            localDB.SaveUserSketchAfterServer(itm.FileName);
        }

        if (dbModSketches.Count > 0)
        {
            resp = "SyncUpModifiedSketches - DONE";
        }

        return resp;
    }

    /// <summary>
    /// Downloads each server-changed sketch whose file name has no special characters. It records a
    /// sketch locally only when its download returned "done"; failed downloads are skipped. The
    /// result reports DONE whenever the server listed any sketch, even if every download failed.
    /// </summary>
    public async Task<string> SyncDownModifiedSketches(int UserID, string LastSyncDate)
    {
        string resp = "";

        List<ScribeSketch> onlineSketches = await GetUserOnlineModifiedSketchesAsync(UserID, LastSyncDate);

        foreach (ScribeSketch itm in onlineSketches)
        {
            if (!InputExtension.HasSpecialCharacters(itm.FileName))
            {
                string dwnResp = await DownloadSketchFileAsync(UserID, itm.FileName);
                if (dwnResp != "done")
                {
                    continue;
                }

                ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);
                localDB.CheckUserDatabase();
                localDB.SaveUserSketchFromServer(itm);
            }
        }

        if (onlineSketches.Count > 0)
        {
            resp = "SyncDownModifiedSketches - DONE";
        }

        return resp;
    }

    /// <summary>
    /// Fetches the user's preference JSON into the user files folder. Unlike
    /// DownloadSketchFileAsync, it catches no errors, so a failed download propagates to the
    /// caller.
    /// </summary>
    public async Task<string> SyncDownSketchPref(int UserID)
    {
        string storageLattitudeUrl = API_URL + "/Users/{0}/SketchPreference.json";

        ScribeLocalDBHandler localDB = new ScribeLocalDBHandler(UserID);
        await new WebClient().DownloadFileTaskAsync(string.Format(storageLattitudeUrl, UserID), localDB.UserFilesPath + "/SketchPreference.json");

        return "done";
    }
}
