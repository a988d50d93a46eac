/*
 * Loads scene files and asset bundles into the camera controller, and keeps the placement state
 * used when objects are dropped or pasted. DownloadFile starts DownloadFileRoutine, which fetches
 * the file through an ApexFormat and waits for the object-id map unless the file is an .ids list.
 * It then hands the stream to the finisher for its extension: IFC, legacy MDL, native scene, scene
 * list or revision list. Asset bundles go through the shared downloadQueue: QueueAssetDownload
 * adds entries, UpdateDownloadQueue imports finished ones and starts up to maxActiveDownloads
 * DownloadAssetBundle coroutines, and the cancel methods drop entries. SetLastGoodPos and
 * ReturnToLastGoodPos form a save/restore pair for the dragged object, and MovePastedObject
 * positions a pasted object or opening against the parent it hit.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;


public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    #region Load scene

    /// <summary>
    /// Coroutine that builds the building from an IFC stream that has already been loaded. It first
    /// loads a companion file at the same path with an .xml extension, then passes both streams to
    /// ReadIFC.Read. If Read fails or throws, it logs and stops, leaving sceneFileName untouched
    /// and skipping PostSceneLoad. On success it records the scene name, passes the room returned
    /// by ForEachRoom(null, false) to RoomButtonCB, and finishes with PostSceneLoad.
    /// </summary>
    public IEnumerator FinishLoadingIFC(ApexFormat io)
    {
        // A null io ends the coroutine at once, with no state changed.
        if (io == null) yield break;

        ReadIFC ifc = building.GetComponent<ReadIFC>();

        // Fake what the load process does to avoid walls changing their thickness as they load and mess up the positions
        string xmlURL = Utils.ChangeExtension(io.url, ".xml");
        // A separate ApexFormat is used so the main io stream is left as it is; yielding on Load
        // waits for the XML download to finish.
        ApexFormat ioXML = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
        yield return ioXML.Load(xmlURL);


        // Raised just before Read creates the walls; FinishLoadingMDL raises the same flag before
        // its load passes.
        WallVec.blockAutoWallThicknessForOneFrame = true;
        bool ok;
        try
        {
            // The third argument is passed as false, and the XML stream is handed over alongside
            // the IFC stream.
            ok = ifc.Read(io.stream, io.url, false, ioXML.stream);
            ioXML.Close();
        }
        catch (Exception e)
        {
            Utils.LogError("Failed to load: " + e);
            ok = false;
        }
        if (!ok)
        {
            Utils.Log("Error loading IFC: " + io.url);
            yield break;
        }

        sceneFileName = io.url;
        // The scene name is the file name without folder or extension, so "models/house.ifc" gives
        // "house".
        sceneName = Path.GetFileNameWithoutExtension(sceneFileName);

        // Only a non-null result is passed on to RoomButtonCB, so a building with no rooms skips
        // this step.
        ArchRoom room = ForEachRoom(null, false);
        if (room != null)
        {
            RoomButtonCB(room);
        }

        PostSceneLoad(null, true);
    }

    /// <summary>
    /// Loads the native scene format synchronously. It first checks the version header, then does a
    /// full read that collects non-fatal problems into errors. A false result or an exception
    /// counts as fatal and is handled by StartNewScene(true). Non-fatal errors are logged only when
    /// the load succeeded. Unlike the IFC and MDL finishers, this method does not call
    /// PostSceneLoad.
    /// </summary>
    public bool FinishLoadingScene(ApexFormat io, bool loadFileNameFromFile = false)
    {
        if (io == null) return false;

        List<string> errors = new List<string>();
        bool ok = true;
        try
        {
            // Set before any reading, so the flag is in place for the whole read.
            io.loadFileNameFromFile = loadFileNameFromFile;

            // A failed version check skips the full read and is handled as a fatal failure.
            ok = io.ReadVersion();
            if (ok)
            {
                ok = io.Read(ReadType.Full, errors);
            }
        }
        catch (Exception e)
        {
            Utils.LogError("Failed to load: " + e);
            ok = false;
        }
        if (!ok)
        {
            StartNewScene(true);
        }
        else if (errors.Count > 0)
        {
            Utils.LogError("There were non-fatal errors loading " + io.url);
            for (int i = 0; i < errors.Count; i++)
            {
                Utils.LogError("  " + errors[i]);
            }
        }
        return ok;
    }

    /// <summary>
    /// Loads the legacy format by wrapping oldIO's stream in a FileStreamer. Header fields are read
    /// according to the file version. Then come storeys with their objects, connections, geometry
    /// built per storey, materials and the view mode. After the try block, which runs on success
    /// and failure alike, it reports collected errors, restores the saved storey, sets wall sides
    /// and calls PostSceneLoad. Returns false only on a null input, a bad version or an exception.
    /// </summary>
    public bool FinishLoadingMDL(ApexFormat oldIO, bool loadFileNameFromFile = false)
    {
        if (oldIO == null) return false;

        FileStreamer io = new FileStreamer();
        io.StartLoad(oldIO.stream, oldIO.url);
        io.debug = ioLoggingEnabled;

        // An unreadable version returns here, before the current building is deleted.
        if (!io.LoadVersion()) return false;

        WallVec.blockAutoWallThicknessForOneFrame = true;

        List<string> errors = new List<string>();
        // Stays -1 when the file is older than the top-down storey field; the value is looked up
        // after loading to choose the active storey.
        int savedAsTopDown = -1;
        bool ok = true;

        // Each constant is the file version at which a field was added. A field is read only when
        // io.version is at least its constant, so reads must stay in the order they were written.
        // For example, a version-30 file reads sketch mode, preview mode and the file name, but
        // not the top-down index or the 2D preview flag, and it gets AutoSnapAllObjects because 30
        // < 31.
        const int xLoadSceneGuiVersion = 2;
        const int xLoadSceneStateVersion = 3;
        const int xLoadSceneFormatOutdoorMode = 26;
        const int xLoadSceneFormatRemovingCountertopGapsAndNotches = 31;
        const int xLoadSceneTopDownStorey = 32;
        const int xLoadStoreyPosition = 39;
        const int xLoadSceneFormatStaircaseCompetition = 45;

        try
        {

            // Runs inside the try, so a later failure leaves the old building already gone and
            // falls back to StartNewScene(true).
            this.DeleteBuilding(true);

            // File name - this is different from the file name variable for backwards compatibility
            sceneFileName = io.url;
            // The first two values in the stream are the camera's local position and rotation.
            this.transform.localPosition = io.LoadVector3();
            this.transform.localRotation = io.LoadQuaternion();

            // Cleared so that, after the connection pass, the code can tell whether wall sides
            // were set; if they were not, WallJoint.CreateJointStructure builds them.
            WallVec.wallSidesHaveBeenSet = false;


            bool sketchMode = false;
            bool previewMode = false;
            // Defaults to true, so files older than the 2D-preview field load with it on.
            is2DPreview = true;
            if (io.version >= xLoadSceneGuiVersion)
            {
                // Deserialize returns an object that is cast here; a value of another type throws,
                // and the general catch handles it as a failed load.
                sketchMode = (bool)io.Deserialize();
            }
            if (io.version >= xLoadSceneFormatOutdoorMode)
            {
                previewMode = (bool)io.Deserialize();
            }
            if (io.version >= xLoadSceneStateVersion)
            {
                // Always read, even when it is not used, so the stream position stays in step with
                // the writer.
                String readFileName = io.LoadString();
                // The stored name replaces the URL-derived name only when the caller asks for it
                // and the stored value is not null.
                if (loadFileNameFromFile && readFileName != null)
                {
                    sceneFileName = readFileName;
                }
            }

            // The stored scene name is read to advance the stream and then replaced by a name
            // derived from sceneFileName.
            sceneName = io.LoadString();
            sceneName = Path.GetFileNameWithoutExtension(sceneFileName).UnescapeFilename();

            if (io.version >= xLoadSceneTopDownStorey)
            {
                savedAsTopDown = (int)io.Deserialize();
            }

            if (io.version >= xLoadSceneFormatStaircaseCompetition)
            {
                is2DPreview = (bool)io.Deserialize();
            }

            ioLog("Load file " + Path.GetFileNameWithoutExtension(sceneFileName) + ", Scene " + sceneName + ", version " + io.version);

            // *** First Pass - Create all storeys and objects and load all data

            ioLog(" Stage 1: load data");
            List<GameObject> objsLoaded = new List<GameObject>();
            string id;
            // A null string from LoadString ends the storey list, and the inner loop below ends
            // each storey's object list the same way.
            while ((id = io.LoadString()) != null)
            {
                ioLog(" Storey " + id);
                Storey newStorey = Storey.AddStorey(id);

                io.Deserialize(); // read and discard, the saved height below is used instead
                Vector3 p = newStorey.transform.localPosition;
                // Only y comes from the file; x and z keep the values AddStorey gave the new
                // storey.
                p.y = (float)io.Deserialize();
                newStorey.transform.localPosition = p;

                if (io.version >= xLoadStoreyPosition)
                {
                    // Files from version 39 onward also store the storey's 2D position.
                    newStorey.storey2Dposition = io.LoadVector3();
                }

                // Set before this storey's objects load; currentRoom is cleared so no room from
                // the previous storey stays current.
                currentStorey = newStorey;
                currentRoom = null;

                string strString;
                while ((strString = io.LoadString()) != null)
                {
                    LoadMdlObject(io, strString, newStorey, objsLoaded);
                }
            }

            /// * Second Pass - Load the Connections

            ioLog(" Stage 2: load connections");
            GameObject o;
            // Each call resolves the next object reference, using FixOldObjectPath for paths and
            // adding unresolved ones to errors; the loop ends when it returns false.
            while (io.LoadGameObject(out o, "Create connections", errors, FixOldObjectPath))
            {
                LoadObjectConnections(io, o, null);
            }
            // If these haven't been loaded, then setup walljoints structures. Otherwise, skip.
            if (!WallVec.wallSidesHaveBeenSet)
            {
                WallJoint.CreateJointStructure();
            }

            // *** Third Pass - Assign data


            // Create the rooms & walls on each storey
            Storey nextStorey = Storey.lowest;
            // Walks storeys from the lowest upward through nextAbove, taking the link before the
            // current storey is processed.
            while (nextStorey != null)
            {
                currentStorey = nextStorey;
                nextStorey = nextStorey.nextAbove;

                ArchRoom room = currentStorey.firstRoom;
                ArchRoom nextRoom;
                // The next link is taken before CreateGeometry runs, so the walk follows the room
                // chain as it was loaded.
                while ((nextRoom = room) != null)
                {
                    room = nextRoom.nextRoom;
                    nextRoom.CreateGeometry(true);
                }

                Wall nextWall = currentStorey.firstWall;
                while (nextWall != null)
                {
                    WallSide wallSide = null;
                    while ((wallSide = nextWall.ForEachWallSide(wallSide)) != null)
                    {
                        // Assign a room to wall sides that were loaded without one
                        if (wallSide.room == null)
                        {
                            // A side without a room takes the room of its previous neighbour
                            // first, and otherwise that of its next neighbour; a side with neither
                            // keeps null.
                            if (wallSide.prevInRoom != null)
                            {
                                wallSide.room = wallSide.prevInRoom.room;
                            }
                            if (wallSide.room == null && wallSide.nextInRoom != null)
                            {
                                wallSide.room = wallSide.nextInRoom.room;
                            }
                        }
                    }

                    // Meshes are built only after every side of this wall has had its room filled
                    // in.
                    nextWall.CreateMesh(ReadIFC.self, float.MaxValue);
                    nextWall = nextWall.nextWall;
                }
            }
            // Skirting, windows and doors are built once, after all walls on all storeys have
            // meshes.
            WallVec.UpdateAllSkirting();

            this.CreateAllWindowsAndDoors();

            // Fourth pass - Assign Materials - MUST be done after the geometry is built
            ioLog(" Stage 3: load materials");
            // This is a third object list in the stream, read only after the geometry passes
            // above.
            while (io.LoadGameObject(out o, "Load materials", errors, FixOldObjectPath))
            {
                LoadObjectMaterials(io, o, errors);
            }

            // If both flags are set, sketchMode wins: sketchMode leads to OnAerialMode,
            // previewMode alone leads to OnSketchMode, and neither leads to OnWalkthroughMode.
            if (sketchMode)
            {
                OnAerialMode();
            }
            else if (previewMode)
            {
                OnSketchMode();
            }
            else
            {
                OnWalkthroughMode();
            }


            // Only files older than version 31 are re-snapped after load.
            if (io.version < xLoadSceneFormatRemovingCountertopGapsAndNotches)
            {
                SnapShape.AutoSnapAllObjects();
            }

        }
        catch (SerializationException e)
        {
            // Both catch blocks do the same thing: log the error, replace the scene with
            // StartNewScene(true) and report failure.
            Utils.LogError("Failed to load: " + e);
            StartNewScene(true);
            ok = false;
        }
        catch (Exception e)
        {
            Utils.LogError("Failed to load: " + e);
            StartNewScene(true);
            ok = false;
        }
        // Non-fatal errors are logged even when the load failed.
        if (errors.Count > 0)
        {
            Utils.LogError("There were non-fatal errors loading " + io.url);
            for (int i = 0; i < errors.Count; i++)
            {
                Utils.LogError("  " + errors[i]);
            }
        }

        // Runs after success and after failure; when savedAsTopDown is still -1, the result of the
        // lookup decides whether the storey changes.
        Storey savedStorey = Storey.FindStoreyByTopDownIndex(savedAsTopDown);
        if (savedStorey != null)
        {
            OnChangeStorey(savedStorey.transform);
        }

        Wall.SetAllWallVecSides(null);

        // Runs on every path that got past the version check, including failed loads.
        PostSceneLoad(null, true);
        return ok;
    }

    // Called when files are opened by the user from the LoadScene dialog
    public bool LoadSceneCB(string fileName, bool isAutoSave = false, string originalSceneFileName = "", bool sendEvent = true)
    {
        // Synbchronnize to show first sketch button all the time after load  
        sketch.IsFirstSketchView = true;

        // Any active sketch, preview or area mode is turned off before the new scene replaces the
        // building.
        if (sketchMode)
        {
            SetSketchActive(false);
        }
        if (previewMode)
        {
            SetPreviewActive(false);
        }
        if (areaMode)
        {
            SetAreaActive(false);
        }


        if (sendEvent)
        {
            // The event carries the file name as the caller passed it, before the portal and
            // user-folder rewrites below.
            Multiplayer.SendLoadSceneEvent(fileName);
        }

        #region For Scribe Portal use only

        if (Application.platform == RuntimePlatform.WebGLPlayer && portalHandler != null && portalHandler.IsPortal)
        {
            // The rewrite runs only in a WebGL build with an active portal handler that reports
            // IsPortal.
            fileName = PortalHandler.GetFileNameFromPortalUser(fileName, isAutoSave, originalSceneFileName);
        }
        #endregion

        int id = MainSystem.login.currentUserId;

        // For a non-negative user id whose database check passes, only the file name is kept and
        // placed in that user's sketches folder; for example, "a/b/house.mdl" becomes
        // UserSketchesPath + "/house.mdl".
        if (id >= 0)
        {
            ScribeLocalDBHandler db = new ScribeLocalDBHandler(id);

            if (db.CheckUserDatabase())
            {
                fileName = db.UserSketchesPath + "/" + Path.GetFileName(fileName);
            }
        }

        // DownloadFile only starts a coroutine, so the building is cleared and modifications are
        // reset before the load finishes, and true is returned whatever the outcome.
        DeleteBuilding(true);
        DownloadFile(fileName);

        // Clear all modifications
        SceneModified.Clear();

        return true;
    }

    // Called when files are saved/exported by the user from the SaveScene dialog
    public bool SaveSceneCB(string fileName)
    {
        return SaveScene(fileName, false, true);
    }

    /// <summary>
    /// In a WebGL portal session it only sends the portal user. Otherwise, a user whose local
    /// database passes the check sees the local sketch list at once. When online, it awaits a
    /// server sync and regenerates the list from the database. Users without a database, and
    /// non-positive ids, instead download the site's Files.txt, which DownloadFileRoutine routes
    /// through its .txt branch. ApplyUserSettings runs after that, which follows the sync when one
    /// happens.
    /// </summary>
    public async void BrowseToLoadScene()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer && portalHandler != null && portalHandler.IsPortal)
        {
            portalHandler.SendPortalUser();
        }
        else
        {
            int id = MainSystem.login.currentUserId;

            if (id >= 0)
            {
                ScribeLocalDBHandler db = new ScribeLocalDBHandler(id);

                if (db.CheckUserDatabase())
                {
                    List<String> sketchList = db.GetUserSketchFilenames();

                    loadSceneController.OpenCommand(sketchList.ToArray());

                    if (MainSystem.login.connection.isConnectedOnline)
                    {
                        ScribeUserDBHandler usdb = new ScribeUserDBHandler();
                        ScribeServerSyncHandler ssdb = new ScribeServerSyncHandler();

                        usdb.CheckSettingsDatabase();

                        ScribePortalUser pou = usdb.GetPortalUserByID(id);

                        // Because the method is async void, the caller continues before the sync
                        // completes; the list is refreshed when it does.
                        await ssdb.UserSynchronize(pou);

                        sketchList = db.GetUserSketchFilenames();

                        loadSceneController.GenerateSceneList(sketchList.ToArray());
                    }
                }
                else
                {
                    //directention for guest
                    DownloadFile(CameraController.webSite + "Files.txt");
                }
            }
            else
            {
                //directention for guest
                DownloadFile(CameraController.webSite + "Files.txt");
            }
            ApplyUserSettings();
        }
    }

    public void BrowseToLoadSceneForUser(string path)
    {
        // The .txt extension sends this list through DownloadFileRoutine's .txt branch.
        DownloadFile(path + "/files.txt");
    }

    public void ApplyDownloadedUserSettings(string path)
    {
        // The timestamp query string makes each request URL differ from earlier ones, so a cached
        // copy is not reused; two calls within the same second produce the same URL.
        StartCoroutine(DownloadUserSettings(path + "/Settings.txt?c=" + DateTime.Now.ToString("MMddyyyyhhmmss")));
    }

    IEnumerator DownloadUserSettings(string url)
    {
        // The using block disposes the WWW object on success and when the error path throws.
        using (var www = new WWW(url))
        {
            yield return www;

            // On a download error the current settings are still applied before the exception ends
            // the coroutine.
            if (!string.IsNullOrEmpty(www.error))
            {
                Utils.LogError("WWW download error: " + www.error);
                Utils.LogError("  URL: " + url);
                ApplyUserSettings();
                throw new Exception("WWW download error: " + www.error);
            }

            // The settings text is handed to the portal handler before ApplyUserSettings runs.
            portalHandler.ReceivedSettingData(www.text);
            ApplyUserSettings();
        }
    }

    public void BrowseToAutoSaveSceneForUser(string path)
    {
        // Fetches the revisions index file, which also goes through the .txt branch of
        // DownloadFileRoutine.
        DownloadFile(path + "/Revisions/all.txt");
    }

    public void LoadSharedSceneFile(string path)
    {
        // Passes loadFileNameFromFile as true, so a file name stored in the scene can replace the
        // URL as sceneFileName; the dialog is closed at once, before the download finishes.
        DownloadFile(path, -1, true, 0);

        loadSceneController.Close();
    }

    /// <summary>
    /// forceLocal switches the base from webSite to localWebSite; assetsFolder is appended in both
    /// cases.
    /// </summary>
    public static string AssetsFolder(bool forceLocal=false)
    {
        if (forceLocal)
        {
            return localWebSite + assetsFolder;
        }
        return webSite + assetsFolder;
    }

    public static string SharedAssetsFolder(bool forceLocal = false)
    {
        return AssetsFolder(forceLocal) + sharedAssetsFolder;
    }

    /// <summary>
    /// Maps each known platform to its bundle subfolder under the assets folder; any other value
    /// returns null.
    /// </summary>
    public static string GetBundleFolderName(Platform platform, bool forceLocal = false)
    {
        switch (platform)
        {
            case Platform.Windows:
                return AssetsFolder(forceLocal) + "AssetsWindows";
            case Platform.WebGL:
                return AssetsFolder(forceLocal) + "AssetsWebGL";
            case Platform.Android:
                return AssetsFolder(forceLocal) + "AssetsAndroid";
            case Platform.iOS:
                return AssetsFolder(forceLocal) + "AssetsIOS";
            default:
                return null;
        }
    }

    /// <summary>
    /// This overload always uses the Windows folder, and it is the one DownloadAssetBundle calls.
    /// </summary>
    public static string GetBundleFolderName(bool forceLocal = false)
    {
        return GetBundleFolderName(Platform.Windows, forceLocal);
    }

    /// <summary>
    /// An empty name becomes "-root-.thumb" and "chair" becomes "chair.thumb"; a null name yields
    /// ".thumb", because C# concatenation treats null as empty.
    /// </summary>
    public static string ToThumbnailAssetName(string name)
    {
        if (name == "")
        {
            name = "-root-";
        }
        name += ".thumb";
        return name;
    }

    /// <summary>
    /// Coroutine that fetches one asset bundle and reports back through data: downloadedObject
    /// holds the loaded asset, or null on failure or cancellation, and isDownloading is cleared at
    /// the end. UpdateDownloadQueue polls these two fields. A version of 0 or more uses Unity's
    /// bundle cache; UpdateDownloadQueue always passes such a version.
    /// </summary>
    public IEnumerator DownloadAssetBundle<T>(AssetDownloadData data, int version=-1)
    where T : UnityEngine.Object
    {
        string asset = data.url;

        if (data.isDownloading || data.downloadedObject != null)
        {
            yield return null;
        }
        data.isDownloading = true;
        UnityEngine.Object resultObj = null;


        // The lower-cased path is used both in the URL and in the prefab name inside the bundle.
        asset = asset.ToLower();


        if (objectDownloadLatency > 0f)
        {
            // objectDownloadLatency adds an optional delay before each download starts.
            yield return new WaitForSeconds(objectDownloadLatency);
        }

        // Download the file from the server
        string webPrefix = GetBundleFolderName() + "/";

        // Wait for Unity to finish initializing the cache
        while (!Caching.ready)
        {
            // Polls once per frame until Unity's cache system is ready, since the cached download
            // path depends on it.
            yield return null;
        }

        // The asset path is escaped only after being joined to the bundle folder prefix.
        string url = Utils.EscapeForWWW(webPrefix + asset);
        WWW www;
        if (version >= 0)
        {
            www = WWW.LoadFromCacheOrDownload(url, version);
        }
        else
        {
            www = new WWW(url);
        }

        if (string.IsNullOrEmpty(www.error) && Caching.IsVersionCached(url, version))
        {
            yield return null;
        }

        yield return www;

        try {

	        if (!string.IsNullOrEmpty(www.error))
	        {
	            throw new Exception("WWW download error: " + www.error + " | " + asset);
	        }

	        var bundle = www.assetBundle;
	
	        // CancelObjectDownload clears isDownloading, so a cancelled download still finishes
	        // but loads no asset and leaves resultObj null.
	        if (data.isDownloading)
	        {
	            // An empty asset path takes the bundle's main asset. Otherwise the prefab path is
	            // built from webAssets, so "chairs/oak" is loaded as webAssets +
	            // "chairs/oak.prefab".
	            if (string.IsNullOrEmpty(asset))
	            {
	                resultObj = bundle.mainAsset;
	            }
	            else
	            {
		            asset = webAssets + asset + ".prefab";
		            resultObj = bundle.LoadAsset<T>(asset);
	            }
	        }

			Resources.UnloadUnusedAssets();

	        // Unload(false) releases the bundle but keeps the asset already loaded from it.
	        bundle.Unload(false);
	        bundle = null;

        } catch (Exception e) {

	        // Any failure, including a download error, is logged and flagged on the UI handler;
	        // resultObj stays null.
	        Utils.LogError("DownloadAssetBundle Failed: " + e);
            poController.pouiHandler.hasErrorDownloadingObjects = true;

        }

        // These steps run after success, failure and cancellation alike, and the queue reads the
        // outcome from them.
        www.Dispose();
        data.downloadedObject = resultObj;
        data.isDownloading = false;
        data.downloadAssetBundleFunc = null;
    }

    public static bool IsSceneFile(string url)
    {
        string ext = Path.GetExtension(url);
        // The extension comparison goes through Utils.StrSame, and IFC, the legacy extension and
        // the current scene extension all count as scenes.
        return Utils.StrSame(ext, ".ifc") || Utils.StrSame(ext, oldSceneExt) || Utils.StrSame(ext, sceneExt);
    }

    /// <summary>
    /// Loads url into io, then routes the stream by extension once it is available. A .list file
    /// ends the routine right after loading, so the flag reset and event flush at the bottom do not
    /// run for it. A null stream skips routing but still clears isDownloadingScene and flushes
    /// queued multiplayer events. IFC is awaited as a nested coroutine, while MDL and native scenes
    /// finish in the same frame and their return values are ignored.
    /// </summary>
    public IEnumerator DownloadFileRoutine(ApexFormat io, string url, int version = -1, bool loadFileNameFromFile = false)
    {

        if (IsSceneFile(url))
        {
            // The flag is raised only for scene files and is cleared at the end of the routine.
            isDownloadingScene = true;
        }

        yield return io.Load(url, version);

        if (io.stream != null)
        {
            String ext = Path.GetExtension(url);
            String fileName = Path.GetFileNameWithoutExtension(url);
            Debug.Log("DownloadFileRoutine(): " + fileName);

            if (Utils.StrSame(ext, ".list")) //server folder info, dont need to load
            {
                yield break;
            }

            // Every extension except .ids polls once per frame until ObjectIdMap reports it has
            // downloaded; an .ids file skips the wait and goes to FinishLoadingObjectIds.
            while (!Utils.StrSame(ext, ".ids") && !ObjectIdMap.HasDownloaded())
            {
                yield return null;
            }

            if (Utils.StrSame(ext, ".ids"))
            {
                FinishLoadingObjectIds(io);
            }
            else if (Utils.StrSame(ext, ".txt")) //use this to indentify Sketch file as .txt
            {

                // A .txt file named after the portal backup folder is read as a revisions list;
                // any other .txt file is read as a scene list.
                if (Utils.StrSame(fileName, PortalHandler.PORTAL_BACKUP_FOLDER))
                {
                    FinishLoadingRevisionsList(io);
                }
                else
                {
                    FinishLoadingSceneList(io);
                }
            }
            else if (Utils.StrSame(ext, ".ifc"))
            {
                yield return FinishLoadingIFC(io);
            }
            else if (Utils.StrSame(ext, oldSceneExt))
            {
                FinishLoadingMDL(io, loadFileNameFromFile);
            }
            else
            {
                // Any extension not matched above is treated as the native scene format.
                FinishLoadingScene(io, loadFileNameFromFile);
            }
        }
        isDownloadingScene = false;
        Multiplayer.self.FlushEventQueue();
    }

    /// <summary>
    /// Owns the ApexFormat for one download. It binds the progress display to io.GetProgress,
    /// applies the optional delay, runs the routing overload, then marks progress complete and
    /// closes io.
    /// </summary>
    public IEnumerator DownloadFileRoutine(string url, int version = -1, bool loadFileNameFromFile = false, float delay = 0f)
    {
        var io = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
        LoadingUtility.ShowDeterminate(io.GetProgress);

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        yield return DownloadFileRoutine(io, url, version, loadFileNameFromFile);

        LoadingUtility.UpdateDeterminate(1, true);
        io.Close();
    }

    // file can start with http:// or file://
    public void DownloadFile(string url, int version = -1, bool loadFileNameFromFile = false, float delay = 0f)
    {
        // Starts the download and returns at once; the result is seen only through the finishers'
        // side effects.
        StartCoroutine(DownloadFileRoutine(url, version, loadFileNameFromFile, delay));
    }

    #endregion

    #region Download Queue

    // Ignore if the asset is trivial or already in the queue
    public void QueueAssetDownload(string url, GameObject obj = null)
    {
        // An empty or null URL is logged with the object's name and not queued.
        if (string.IsNullOrEmpty(url))
        {
            Utils.LogError("QueueAssetDownload: url empty, obj " + (obj ? obj.name : "null"));
            return;
        }

        AssetDownloadData.Add(downloadQueue, url, obj);
    }

    // Find the queue index for a downloaded asset - the result is not valid if the queue is modified (UpdateDownloadQueue() removes from the queue)
    public int FindQueuedAsset(string url)
    {
        // Linear search using Utils.StrSame; returns -1 when no entry matches.
        for (int i = 0; i < downloadQueue.Count; i++)
        {
            if (Utils.StrSame(downloadQueue[i].url, url))
            {
                return i;
            }
        }
        return -1;
    }

    public void LogAssetQueue()
    {
        Utils.Log("Asset queue: " + downloadQueue.Count + " items");
        for (int i = 0; i < downloadQueue.Count; i++)
        {
            AssetDownloadData data = downloadQueue[i];
            string msg = " " + i + ": " + data.url + ", refObjs: ";
            // Lists the name of every object waiting on this entry.
            foreach (GameObject refObj in data.refObjs)
            {
                msg += refObj.name + ", ";
            }
            Utils.Log(msg);
        }
    }


    /// <summary>
    /// Works in two phases. The first walks from the front of the queue: it imports and removes
    /// finished entries, counts in-flight ones, and stops at the first entry that is neither. The
    /// second continues from that index: it prunes deleted referrers, clones from an existing
    /// instance where one is ready, drops entries left with no referrers, and starts downloads
    /// while fewer than maxActiveDownloads are active. Example with no ready instances and a limit
    /// of 2: the queue [done, downloading, idle, idle] imports "done", counts 1 active, starts the
    /// first idle entry, and leaves the last one waiting.
    /// </summary>
    public void UpdateDownloadQueue()
    {


        // Import and remove already downloaded assets, up to the first entry that is not downloading yet
        int i;
        int downloadCounter;
        downloadCounter = 0;
        for (i = 0; i < downloadQueue.Count; i++)
        {
            AssetDownloadData down = downloadQueue[i];
            if (down.downloadedObject != null)
            {
                Utils.Log("Downloading " + i + ": " + down.downloadedObject.name);
                // A downloaded asset that is not a GameObject is discarded without importing.
                GameObject asset = down.downloadedObject as GameObject;
                if (asset != null)
                {
                    Utils.Log(" Import downloaded object " + asset.name);
                    if (down != null && down.refObjs != null)
                    {
                        foreach (GameObject refObj in down.refObjs)
                        {
                            if (refObj != null)
                            {
                                this.ImportObject(asset, refObj, false);
                            }
                        }
                    }
                }
                down.downloadedObject = null;
                // The index is decremented after RemoveAt so the entry shifted into this slot is
                // not skipped.
                downloadQueue.RemoveAt(i); i--;
            }
            else if (down.isDownloading)
            {
                downloadCounter++;
            }
            else
            {
                break;
            }
        }

        // Start downloading new assets if needed.
        for (; i < downloadQueue.Count; i++)
        {
            AssetDownloadData down = downloadQueue[i];

            // Is any copy of the asset ready to be duplicated instead of downloaded? This check is important, because the
            // mere presence of a ObjectInfo object in sharedObjects[] does not mean the target is an instantaiable object
            // it could be waiting for an asynchronous server request of a file id.

            int assetVersion = 7;
            GameObject instance = null;
            SharedObjectInfo info = ObjectIdMap.FindByURL(down.url);
            if (info != null)
            {
                assetVersion = info.version;
                instance = info.GetInstance();

                // For legacy files
                if (assetVersion < 0)
                {
                    assetVersion = 7;
                }
            }

            // Remove referenced objects that have been deleted while their asset download requests were still in the queue
            for (int r = 0; r < down.refObjs.Count; r++)
            {
                // Unity's null check catches referrers that were destroyed while they waited.
                GameObject obj = down.refObjs[r];
                if (obj == null)
                {
                    down.refObjs.RemoveAt(r); r--;
                }
                else if (instance != null)
                {
                    // Use a prototype object for instantiation. AssetBundles cannot be instantiated when still downloading from Unity Cloud.
                    Utils.Log("Duplicate download " + down.url + ", queue " + i + "/" + downloadQueue.Count + ", " + downloadCounter + " active");
                    this.ImportObject(instance, obj, false);
                    down.refObjs.RemoveAt(r); r--;
                }
            }
            // Entries whose referrers were all deleted or served from an instance are removed,
            // without a download.
            if (down.refObjs.Count == 0)
            {
                downloadQueue.RemoveAt(i); i--;
            }
            else if (downloadCounter < maxActiveDownloads)
            {
                Utils.Log("Start download " + down.url + ", queue " + i + "/" + downloadQueue.Count + ", " + downloadCounter + " active");
                // The stored enumerator marks that a coroutine was started for this entry;
                // CancelObjectDownload checks it.
                down.downloadAssetBundleFunc = this.DownloadAssetBundle<UnityEngine.Object>(down, assetVersion);
                StartCoroutine(down.downloadAssetBundleFunc);
                downloadCounter++;
            }
        }
    }

    /// <summary>
    /// queueIndex must be a valid index. The entry is removed at once, and an in-flight download
    /// only has its isDownloading flag cleared, so DownloadAssetBundle later discards its asset.
    /// </summary>
    public void CancelObjectDownload(int queueIndex)
    {
        AssetDownloadData down = downloadQueue[queueIndex];
        if (down.isDownloading && down.downloadAssetBundleFunc != null)
        {
            Utils.Log("Stop download " + down.url);
            // Instead of canceling the routine, which messes things up and might block us from ever loading that object again, let it finish and then ignore the result
            down.isDownloading = false;
        }

        downloadQueue.RemoveAt(queueIndex);
    }

    public void CancelObjectDownloads()
    {
        if (downloadQueue.Count > 0)
        {
            Utils.Log("CancelObjectDownloads, queue size " + downloadQueue.Count);
        }
        // Cancels from the end until the queue is empty, so each removal leaves the remaining
        // indices unchanged.
        for (; downloadQueue.Count > 0; ) // Do last ones first, otherwise it seems Unity defers object unloading
        {
            CancelObjectDownload(downloadQueue.Count - 1);
        }
    }
    #endregion

    #region Drag and Drop

    /// <summary>
    /// Sets a new object's yaw from the camera heading; objects without ObjectInfo are left
    /// unchanged. Curved stairs add half their arc in the direction of the curve, all stairs
    /// subtract 90, and the result is snapped by SnapAngle(r.y, 90, 45). Example: with a camera yaw
    /// of 30 and clockwise stairs with a 90-degree arc, 30 + 45 - 90 = -15 goes into SnapAngle.
    /// </summary>
    private void OrientNewObject(GameObject obj)
    {
        if (obj == null) return;
        ObjectInfo info = obj.GetComponent<ObjectInfo>();
        if (info == null) return;

        // Orient the object along the camera's heading
        Transform camTrans = GetCameraTransform();
        Vector3 r = obj.transform.eulerAngles;
        r.y = camTrans.eulerAngles.y;

        // If this is a curved staircase, turn it by half of its arc angle
        if (info != null)
        {
            Stairs stairs = info.GetStairs();
            if (stairs != null)
            {
                if (stairs.curve.IsCurved())
                {
                    float S = stairs.curve.arcClockwise ? 1f : -1f;
                    // ArcAngle is converted from radians to degrees before it is halved.
                    float A = Utils.RadToDeg(stairs.curve.ArcAngle())/2;
                    r.y += S*A;
                }
                r.y -= 90;
            }

            r.y = info.SnapAngle(r.y, 90, 45);
        }

        obj.transform.eulerAngles = r;
    }

    #endregion

    #region Collisions

    void PrepareInteractivePlacement(GameObject obj)
    {
        OrientNewObject(obj);

        // Start out off screen
        this.touchingObj = obj;

        // Prevent all states from updating
        this.isPlacingObject = true;
        this.isDragAndDroppingObject = true;

        // make the object invisible, so that when we drop it,
        // it doesn't cause it's normal to be calculated negative!
        // normal -> cross product(AC, AB)

        this.touchingObj.SetActive(false);
        // The pixel offset is reset so the first drag frame starts with no carried-over offset.
        this.touchingObjPixelOffset = Vector3.zero;
        Deselect();
    }

    /// <summary>
    /// Objects tagged "Swapped" ask their shared object info whether the hit point can be sat on,
    /// and return false when there is none; all other objects use CanStandOn(hit).
    /// </summary>
    public bool CanSitOn(GameObject obj, RaycastHit hit)
    {
        if (obj.CompareTag("Swapped"))
        {
            SharedObjectInfo info = ObjectIdMap.Find(obj);
            if (info != null)
            {
                if (info.CanSitOn(hit))
                {
                    return true;
                }
            }
        }
        else
        {
            if (CanStandOn(hit))
                return true;
        }
        return false;
    }

    void DebugCollisions(string name, ObjectInfo objInfo)
    {
    }
    #endregion

    #region Collision Code
    /// <summary>
    /// Records the placement that ReturnToLastGoodPos restores, defaulting to touchingObj.
    /// Position, rotation and touchingParent are always saved. Size and the three snapped walls are
    /// saved only when the object has ObjectInfo, so otherwise those fields keep earlier values.
    /// </summary>
    public void SetLastGoodPos(GameObject obj = null)
    {
        if (obj == null)
        {
            obj = touchingObj;
        }

        touchingObjLastGoodPos = obj.transform.position;
        touchingObjLastGoodRot = obj.transform.rotation;
        touchingLastGoodParent = touchingParent;

        ObjectInfo info = obj.GetComponent<ObjectInfo>();
        if (info != null)
        {
            touchingObjLastGoodSize = info.dimensions;
            touchingLastGoodSnap = info.snappedWall;
            touchingLastGoodSnap2 = info.snappedWall2;
            touchingLastGoodSnap3 = info.snappedWall3;
        }
    }

    /// <summary>
    /// Restores the state saved by SetLastGoodPos, defaulting to touchingObj; when the object is a
    /// widget, the selected object is restored instead. The transform is reset first. Then a wall
    /// holding an opening is marked for update, and ObjectInfo objects get their size, wall
    /// snapping, parent, holes, connected-object properties and gizmo reapplied. Drop state and
    /// highlight are updated for every object.
    /// </summary>
    public void ReturnToLastGoodPos(GameObject obj = null)
    {
        if (obj == null)
        {
            obj = touchingObj;
        }

        if (IsWidget(obj))
        {
            obj = selectedObj;
        }

        obj.transform.position = touchingObjLastGoodPos;
        obj.transform.rotation = touchingObjLastGoodRot;

        Opening opening = GetOpening(obj, true);
        if (opening != null)
        {
            opening.wall.NeedUpdate();
        }

        ObjectInfo info = obj.GetComponent<ObjectInfo>();
        if (info != null)
        {
            info.SetSize(touchingObjLastGoodSize);
            info.SnapToWall(touchingLastGoodSnap, touchingLastGoodSnap2, touchingLastGoodSnap3, true);
            info.PutDown(touchingLastGoodParent, true, true);

            info.UpdateHoles();
            ISnappableDynamicObject snap = info.GetSnappableDynamicObject();
            if (snap != null)
            {
                snap.SendPropertiesToConnectedObjects();
            }

            // Update 3-axis gizmo
            scaleWidget.UpdateChildPositions(obj.transform);
            scaleWidget.UpdateWidget();
        }

        DropObjectState();
        highlighter.UpdateHighlight(obj, false);
    }
    #endregion

    /// <summary>
    /// Stores and returns true when the object collides, touches too many wall sides, or can
    /// neither sit on nor snap to its parent. For example, no collision, no sitting but allowed
    /// snapping gives false.
    /// </summary>
    public bool UpdateObjectOutOfBoundsValue()
    {
        // return whether the object can be placed where it is
        return isObjectOutOfBounds = isObjectColliding || tooManyWallSideCollisions || (!touchingCanSitOnParent && !touchingCanSnapToParent);
    }
    #region Paste

    /// <summary>
    /// Places a pasted object at hitPos on parent and sets copyPasteController.canPasteObject.
    /// Openings pasted onto a wall are moved along the wall first. Any object with ObjectInfo then
    /// sets canPasteObject again from CanMoveTo, overriding the opening result. When moveObject is
    /// false, only the placement checks run and nothing is moved.
    /// </summary>
    public void MovePastedObject(GameObject pastedObject, GameObject parent, Vector3 hitPos, bool moveObject = true)
    {
        Opening opening = GetOpening(pastedObject, true);

        // The parent counts as a wall when it or any child has a WallSide or Wall component.
        bool isParentOpening = parent != null && (parent.GetComponentInChildren<WallSide>() != null || parent.GetComponentInChildren<Wall>() != null);
        if (opening != null && isParentOpening)
        {
            bool isWindow = opening.window != null || (opening.emptyOpening != null && opening.emptyOpening.isWindowOpening);
            Vector3 p = hitPos;
            Wall wall = opening.wall;
            Transform camTrans = GetCameraTransform();
            // The wall side is chosen from the camera position and the hit point.
            WallSide touchingWallSide = wall.GetSide(camTrans.position, p);
            bool ok = CanMoveOpening(opening, touchingWallSide, p);

            // Move the hole / window
            MoveOpening(opening, touchingWallSide, p, isWindow);

            if (moveObject)
            {
                // Update 3D bay window positioning
                BayWindow3DBuilder bay = opening.bay;
                if (bay != null)
                {
                    bay.RequestFloorStyleChange(bay.isOnFloor, bay.isOnCeiling);
                }
                UndoAction.Add(UndoType.Paste, pastedObject);
            }
            else
            {
                // Check the position the item will be placed without clicking the mouse
                float y = wall.GetDistanceFromWorldPt(opening.GetTransform().position) + opening.Height() / 2;
                Vector3 p2 = new Vector3(p.x, y, p.z);
                ok = CanMoveOpening(opening, touchingWallSide, p2, true);
            }
            copyPasteController.canPasteObject = ok;
        }

        // Update the regular object position now
        ObjectInfo info = GetObjectInfo(pastedObject);
        if (info != null)
        {
            copyPasteController.canPasteObject = info.CanMoveTo(parent, hitPos);
            if (moveObject)
            {
                if (parent.CompareTag("Swapped"))
                {
                    // On a "Swapped" parent the object sits on top; a parent at y 0.5 with a
                    // height dimension of 0.75 puts the object at y 1.25.
                    float y = parent.GetComponent<ObjectInfo>().dimensions.y + parent.transform.position.y;
                    info.transform.position = new Vector3(hitPos.x, y, hitPos.z);
                }
                else
                {
                    info.transform.position = hitPos;
                }

                // First, initialize according to the wall mount info
                info.UpdateWallMount();


                // First snap distance, so the mouse placement reflects where it would be put down
                if (IsAllowedOnWallBottom(info.gameObject))
                {
                    // Objects allowed on a wall's bottom take the parent's y and snap to the
                    // parent's WallSide.
                    float y = parent.transform.position.y;
                    info.transform.position = new Vector3(hitPos.x, y, hitPos.z);
                    info.SnapToWall(parent.GetComponent<BaseObject>().GetComponent<WallSide>());
                }


                // Save the collision normal for orientation purposes later
                this.touchingNormal = Vector3.up;
                WallSide soc = parent.GetComponent<WallSide>();
                if (soc != null)
                {
                    touchingNormal = soc.GetNormal(hitPos);
                }
                else if (parent.GetComponent<Ceiling>() != null)
                {
                    touchingNormal = -Vector3.up;
                }

                // Pass by reference to dropInSceneObject below
                this.touchingParent = parent;

                // Mimic dropInSceneObject structure by cascading to find proper parent
                parent = copyPasteController.FindProperParent(parent);

                // Updates all openings on that wall
                ObjectInfo parentInfo = parent.GetComponent<ObjectInfo>();
                if (parentInfo != null)
                {
                    parentInfo.UpdateHoles();
                }

                /// This is to tell DropObjInScene() not to call DupAndHardAttach(),
                /// which would make a copy of the object that won't be deleted
                /// if the user eventually noitifies Scribe to cancel this operation.
                /// (Scribe should only call DupAndHardAttachObject() when the object
                /// is actually proven to be a part of the scene which is after
                /// OnCopyAndPasteClick() returns to Update().
                this.pastedObject = pastedObject;
                EnableCollisionDetection(this.pastedObject, true);
                // The pastedObject marker holds only until the next frame.
                Utils.CallMethodNextFrame(() => this.pastedObject = null);
                UndoAction.Add(UndoType.Paste, pastedObject);
                // Collision detection is switched on above and switched off again about 0.1
                // seconds later.
                StartCoroutine(DisableCollisionDetection(info));
            }
        }
    }

    IEnumerator DisableCollisionDetection(ObjectInfo objInfo)
    {
        yield return new WaitForSeconds(0.1f);
        // A null ObjectInfo passes null to EnableCollisionDetection.
        EnableCollisionDetection(objInfo != null ? objInfo.gameObject : null, false);
    }

    #endregion
}
