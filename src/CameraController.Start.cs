/*
 * Sets up the camera controller when the scene starts, handles deleting the building and starting
 * an empty scene, and reads saved data back from a scene file. Start builds raycast layer masks
 * and reconnects openings to their windows, doors and trim. It then starts the helper systems,
 * builds the four move-arrow widgets from one shared mesh, and applies the user settings.
 * DeleteBuilding clears selections, trackers, objects and undo history, and StartNewScene calls it
 * before building an empty sketch-mode scene. The load helpers read values from a FileStreamer in
 * a fixed order, and the stream's version decides which fields are present.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using System.Linq;
using Walkthrough2D.Sketch;
using UnityEngine.PostProcessing;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed
{
    /************************************************
    * Start()
    * This function runs whenever the camera loads
    ************************************************/
    private void Start()
    {
        // prepare masks used in raycasts
        AreaLayerMask = 1 << LayerMask.NameToLayer("Area");
        // Each mask has a single bit set at the layer's index, so a layer at index 8 gives 256.
        // Masks can then be combined with | and passed to raycasts.
        UILayerMask = 1 << LayerMask.NameToLayer("UI");
        WidgetLayerMask = 1 << LayerMask.NameToLayer("Widgets");
        SketchLayerMask = 1 << LayerMask.NameToLayer("Sketch");
        MinimapLayerMask = 1 << LayerMask.NameToLayer("Minimap");
        DoorwayLayerMask = 1 << LayerMask.NameToLayer("Doorway");
        ArchitecturalLayerMask = 1 << LayerMask.NameToLayer("Architectural");

        // when clicking in scene, ignore anything in UI, minimap or doorway layers
        SceneLayerMask = Physics.DefaultRaycastLayers;
        // Scene clicks start from Unity's default raycast layers, and the UI, minimap and doorway
        // bits are then removed together as one combined mask.
        Utils.ClearBits(ref SceneLayerMask, UILayerMask | MinimapLayerMask | DoorwayLayerMask);

        // initialise some globals
        selectedObjs = new List<GameObject>();
        multiSelectMode = false;

        SnapItems.GlobalInit();

        // restore the links from windows, doors, arches, sills and aprons to their openings
        foreach (Transform storey in building.transform)
        {
            // The building's children are storeys and their children include walls. Any child
            // without a Wall component is skipped.
            foreach (Transform wall in storey)
            {
                Wall w = wall.GetComponent<Wall>();
                if (w != null)
                {
                    // Each opening's window, door, arches, sills and aprons get their opening
                    // field pointed back at it. Null slots are left alone.
                    for (int i = 0; i < w.openings.Count; i++)
                    {
                        Opening o = w.openings[i];
                        if (o.window != null) o.window.opening = o;
                        if (o.door != null) o.door.opening = o;
                        // Arch, sill and apron each have two entries, indices 0 and 1, and both
                        // are checked.
                        for (int j = 0; j < 2; j++)
                        {
                            if (o.arch[j] != null) o.arch[j].opening = o;
                            if (o.sill[j] != null) o.sill[j].opening = o;
                            if (o.apron[j] != null) o.apron[j].opening = o;
                        }
                    }
                }
            }
        }

        // Builds the BasicMaterial list from the asset named MaterialList. The load methods below
        // look materials up through BasicMaterial.
        BasicMaterial.BuildListFromAsset("MaterialList");

        cam = Camera.main;
        // The animators start from the camera's current local position and euler angles, and they
        // hand each animated value to their callback.
        camPosAnim = new AnimateVector(transform.localPosition, SetCamPosAnimCB);
        camRotAnim = new AnimateVector(transform.eulerAngles, SetCamRotAnimCB);
        ApexTouch.Init();
        ObjectIdMap.Init();
        // Debug text is shown only in the Editor or when multiplayer logging is turned on.
        debugText.gameObject.SetActive(Application.isEditor || logMultiplayer != LogMultiplayer.None);
        debugText.text = "";
        UIHelper.Init();
        // The minimum move distance is converted from centimetres to pixels and then squared, so
        // it can be compared with squared pixel distances without a square root. If the conversion
        // gives 20 pixels, the stored threshold is 400.
        minMoveDistanceSq = ScalarConversion.CentimeterToPixels(minMoveDistance);
        minMoveDistanceSq *= minMoveDistanceSq;

        // Post-processing stays off on mobile platforms and in WebGL builds.
        cam.GetComponent<PostProcessingBehaviour>().enabled = (!Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer);

        // The handler is subscribed before InitializeVR so that a VR change raised during
        // initialisation reaches it.
        VR.OnSetVR += OnSetVR;
        VR.InitializeVR();

        scaleWidget.InitialiseMaterials();
        // Every manipulation widget starts hidden.
        moveWallWidget.SetActive(false);
        startWallWidget.SetActive(false);
        endWallWidget.SetActive(false);
        rotationWidget.SetActive(false);
        scaleWidget.gameObject.SetActive(false);
        markerWidget.SetActive(false);
        movingRoomsWidget.SetActive(false);

        // move arrows mesh
        Mesh arrowMesh = Utils.CreateCone(0.4f, 0.15f, 24, true);
        // The seven points outline an arrow in the XZ plane with its tip at the origin, pointing
        // along +Z. The shaft is 0.072 wide and runs from z = -0.18 to -0.108, and the head is
        // 0.144 wide. The arguments 0 and 0.036 fit the 0.018 collider height used below, which is
        // half of 0.036.
        arrowMesh = Utils.CreateExtrusion(new Vector3[] {
        new Vector3(-0.036f, 0f, -0.18f),
        new Vector3(-0.036f, 0f, -0.108f),
        new Vector3(-0.072f, 0f, -0.108f),
        new Vector3(0f, 0f, 0f),
        new Vector3(0.072f, 0f, -0.108f),
        new Vector3(0.036f, 0f, -0.108f),
        new Vector3(0.036f, 0f, -0.18f),
    }, Vector3.up, 0f, 0.036f, false);

        // All four arrows share one mesh. Only their transforms make them point in different
        // directions.
        Utils.SetObjectMesh(forwardWidget, arrowMesh);
        Utils.SetObjectMesh(backwardWidget, arrowMesh);
        Utils.SetObjectMesh(leftWidget, arrowMesh);
        Utils.SetObjectMesh(rightWidget, arrowMesh);

        // The collider centre at z = -0.09 is halfway along the 0.18-long arrow, and y = 0.018 is
        // half its thickness. A radius of 0.09 reaches from the tip to the tail.
        var fSphereCo = forwardWidget.GetComponent<SphereCollider>();
        fSphereCo.center = new Vector3(0f, 0.018f, -0.09f);
        fSphereCo.radius = 0.09f;
        var bSphereCo = backwardWidget.GetComponent<SphereCollider>();
        bSphereCo.center = new Vector3(0f, 0.018f, -0.09f);
        bSphereCo.radius = 0.09f;
        var lSphereCo = leftWidget.GetComponent<SphereCollider>();
        lSphereCo.center = new Vector3(0f, 0.018f, -0.09f);
        lSphereCo.radius = 0.09f;
        var rSphereCo = rightWidget.GetComponent<SphereCollider>();
        rSphereCo.center = new Vector3(0f, 0.018f, -0.09f);
        rSphereCo.radius = 0.09f;

        // arrow positions
        forwardWidget.transform.localPosition = new Vector3(0f, 0f, 0.216f);
        // Each arrow sits 0.216 from the centre. Because the mesh tip is at its origin, the tip is
        // 0.216 out and the tail is 0.036 out (0.216 - 0.18).
        backwardWidget.transform.localPosition = new Vector3(0f, 0f, -0.216f);
        leftWidget.transform.localPosition = new Vector3(-0.216f, 0f, 0f);
        rightWidget.transform.localPosition = new Vector3(0.216f, 0f, 0f);

        // arrow rotations
        backwardWidget.transform.eulerAngles = new Vector3(0f, 180f, 0f);
        // Forward keeps the mesh's +Z direction, and the others turn it about Y. Setting
        // eulerAngles changes world rotation, so these angles are measured against world axes, not
        // the parent's.
        leftWidget.transform.eulerAngles = new Vector3(0f, -90f, 0f);
        rightWidget.transform.eulerAngles = new Vector3(0f, 90f, 0f);

        SkyboxHandler.AssignDefault();

        // This throws if the bottom UI controller is missing, and the exception ends Start, so the
        // toolbar, loading, popup and settings steps below would not run.
        SetupMoveArrowListener();
        ArchRoom.CheckDuplicateRoomNames();
        toolbar.Init(persistent: true);
        LoadingUtility.Initialize(newCanvas.transform);
        LoadingUtility.Hide();
        PopupUtility.Initialize();
        // ApplyUserSettings writes cam.fieldOfView, so it depends on cam having been set earlier
        // in Start.
        ApplyUserSettings();
        // Logs the screen, device, input and path details once at startup.
        Utils.Log("Screen " + Screen.width + " x " + Screen.height + ", " + Screen.dpi + " DPI, " + UIHelper.dpi + " true DPI");
        Utils.Log("Device: " + SystemInfo.deviceModel);
        Utils.Log("Mouse present: " + Input.mousePresent.ToString() + ", touch supported: " + Input.touchSupported.ToString());
        Utils.Log("Company: " + Application.companyName);
        Utils.Log("Product: " + Application.productName + " " + AppVersion.asString);
        Utils.Log("Bundle: " + Application.identifier);
        Utils.Log("Public: " + Utils.GetPublicPath());
        Utils.Log("persistentDataPath: " + Application.persistentDataPath);
        Utils.Log("dataPath: " + Application.dataPath);
    }

    /// <summary>
    /// Checks database version.
    /// </summary>
    private IEnumerator CheckDBVersion(Action callback)
    {
        // A missing key reads as 0, so a first run is treated as an old database.
        int databaseVersion = PlayerPrefs.GetInt("DATABASE_VERSION", 0);

        // Below version 2, the settings database and user directory are deleted, and the coroutine
        // then waits for both to disappear.
        if (databaseVersion < 2)
        {
            ScribeLocalDBHandler userDB = new ScribeLocalDBHandler();
            ScribeUserDBHandler settingsDB = new ScribeUserDBHandler();

            settingsDB.DeleteSettingsDB();
            userDB.DeleteUserDirectory();
            float elapsedTime = 0f;
            bool hasTimedOut = false;
            // The loop polls once per frame and adds each frame's deltaTime. At 0.016 seconds per
            // frame, about 625 frames make up the 10-second limit.
            while (userDB.HasUserDataPath() || settingsDB.HasSettingsDataExist())
            {
                elapsedTime += Time.deltaTime;

                if (elapsedTime >= 10.0f)
                {
                    hasTimedOut = true;
                    break;
                }

                yield return null;
            }

            // On timeout the application quits without storing a version or calling back. The
            // version is only stored as 2 once both stores are gone.
            if (hasTimedOut)
            {
                Application.Quit();
            }
            else
            {
                PlayerPrefs.SetInt("DATABASE_VERSION", 2);
                if (callback != null)
                {
                    callback();
                }
            }
        }
        else
        {
            // A database already at version 2 or above calls back straight away, in the same
            // frame.
            if (callback != null)
            {
                callback();
            }
        }
    }

    /************************************************
    * InitializeFootstepsMarker()
    * This function initializes the Footstep Marker
    * to be used in the scene.
    ************************************************/
    void InitializeFootstepsMarker()
    {
        // The marker is only instantiated from the MarkerWidget2 resource when the field is empty.
        // It is parented under the Widgets object with its local transform reset, and it starts
        // inactive.
        if (markerWidget == null)
        {
            markerWidget = Instantiate<GameObject>(Resources.Load<GameObject>("MarkerWidget2"));
            Transform markerTran = markerWidget.transform;
            markerTran.SetParent(Utils.FindObjectOfType<Transform>("Widgets"));
            markerTran.localScale = Vector3.one;
            markerTran.localPosition = Vector3.zero;
            markerTran.localEulerAngles = Vector3.zero;
            markerWidget.gameObject.SetActive(false);
        }

        // This runs on both paths. It needs child objects named Footsteps and Disc under the
        // marker.
        Transform tran2 = markerWidget.transform;
        Renderer footStepsRenderer = tran2.Find("Footsteps").GetComponent<Renderer>();
        Renderer discRenderer = tran2.Find("Disc").GetComponent<Renderer>();

        // Set the look for both footsteps and Disc object
        footStepsRenderer.material.BindMaterialColorSelectionIconNormal();
        // Renderer.material gives each renderer its own material instance, so the colours bound
        // here do not change the shared asset.
        discRenderer.material.BindMaterialSelectionBackgroundNormal();
    }


    // <summary>
    /// Initializes the dimension panel.
    /// </summary>
    void InitDimensionPanel()
    {
        // Destroy takes effect at the end of the frame, so the children stay in place while this
        // loop walks them.
        foreach (Transform child in dimensionsPanel.transform)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        // Zeroing both offsets makes the panel's rectangle match its anchors exactly.
        RectTransform rect = dimensionsPanel.GetComponent<RectTransform>();
        rect.offsetMin = Vector2.zero;
        rect.offsetMax = Vector2.zero;
    }

    /// <summary>
    /// Initializes the line texture.
    /// </summary>
    void InitializeLineTexture()
    {
        // The start and middle use glow textures and the end does not. The Bars end cap is only
        // registered when all three textures load.
        Texture2D middleTex = Resources.Load("Dimensions/DimensionMiddleLine_Glow") as Texture2D;
        Texture2D startTex  = Resources.Load("Dimensions/DimensionStartLine_Glow") as Texture2D;
        Texture2D endTex    = Resources.Load("Dimensions/DimensionEndLine") as Texture2D;
        if (middleTex != null && startTex != null && endTex != null)
        {
            VectorLine.SetEndCap("Bars", EndCap.Mirror, -1, middleTex, startTex, endTex);
        }
    }

    /// <summary>
    /// Registers two Vectrosity end caps from the arrow textures, but only when every texture
    /// loads. Arrows is mirrored and uses the same texture at both ends, while SimpleArrow has a
    /// cap only at the front.
    /// </summary>
    void InitializeArrowLineTexture()
    {
        Texture2D middleTex = Resources.Load("Dimensions/arrowMiddleLine2") as Texture2D;
        Texture2D startTex = Resources.Load("Dimensions/arrowStart") as Texture2D;
        Texture2D endTex = Resources.Load("Dimensions/arrowStart") as Texture2D;
        if (middleTex != null && startTex != null && endTex != null)
        {
            VectorLine.SetEndCap("Arrows", EndCap.Mirror, -1, middleTex, startTex, endTex);
            VectorLine.SetEndCap("SimpleArrow", EndCap.Front, -1, middleTex, startTex);
        }
    }

    /// <summary>
    /// Applies the user settings.
    /// </summary>
    public void ApplyUserSettings()
    {
        // Settings must be initialised and their data applied before the field of view and wall
        // thicknesses are read from them below.
        settings.Initialize();
        GetUserSettingReference();

        cam.fieldOfView = settings.cameraViewAngle.FloatValue;

        // The camera's Y angle at the moment settings are applied becomes the reference angle.
        cameraStartAngle = transform.eulerAngles.y; // The  Y angle from the camera, is the default starting angle when zooming in & out

        // Thickness
        outerWallThickness = settings.outerWallThickness.GetBaseUnitValue();
        // Both thicknesses are stored in base units. DeleteBuilding later writes these stored
        // values back into the settings.
        innerWallThickness = settings.innerWallThickness.GetBaseUnitValue();

        settings.ApplyAspectRatio();
        settings.ApplySettingsChanges();
    }

    private void WallToggleView_OnChangeView(int obj)
    {
        // Index 0 raises all walls, 1 lowers all walls, and 2 lowers only the front ones. Any
        // other value leaves the render method unchanged.
        switch (obj)
        {
            case 0:
                Wall.SetRenderMethod(Wall.RenderMethod.AllUp);
                break;
            case 1:
                Wall.SetRenderMethod(Wall.RenderMethod.AllDown);
                break;
            case 2:
                Wall.SetRenderMethod(Wall.RenderMethod.FrontDown);
                break;
        }
    }

    private void SetupMoveArrowListener()
    {
        // The Unity object test is false when the controller is null or destroyed.
        if (_bottomUIController)
            _bottomUIController.ListenToMovePress(this);
        else
            throw new Exception("BottomUIController is not existing, unable to use the arrow button");
    }

    public void LoadSettingScene()
    {
        // Toggles the settings panel: it closes if open and opens otherwise.
        if (settings.isOpen)
        {
            settings.Close();
        }
        else
        {
            settings.Open();
        }
    }

    /// <summary>
    /// Gets the user setting reference.
    /// </summary>
    private void GetUserSettingReference()
    {
        // Applies the stored data first, then the environment settings, then the advanced
        // settings.
        settings.ApplyDataOnVariables();
        settings.ApplyEnvironmentSetting();
        settings.ApplyAdvanceSettings();
    }

    /************************************************
    * TestOpenings()
    * This function runs through the scene
    * to check that all windows/doors of the openings
    * refer back to their opening, and logs
    * whether the references are ok.
    ************************************************/
    public static void TestOpenings(string title)
    {
        // Only window and door back-references are checked here. Arch, sill and apron links are
        // not tested. Any single mismatch makes the whole result BAD.
        bool badRef = false;
        foreach (Transform storeyTran in self.building.transform)
        {
            foreach (Transform wallTran in storeyTran)
            {
                Wall w = wallTran.GetComponent<Wall>();
                if (w == null)
                    continue;
                for (int i = 0; i < w.openings.Count; i++)
                {
                    Opening o = w.openings[i];
                    if (o.window != null && o.window.opening != o)
                        badRef = true;
                    if (o.door != null && o.door.opening != o)
                        badRef = true;
                }
            }
        }
        if (badRef)
            Utils.Log(title + ": Opening references BAD");
        else
            Utils.Log(title + ": Opening references ok");
    }


    /************************************************
    * OnReceiveUserInfo()
    * This function logs the received user info
    ************************************************/

    void OnReceiveUserInfo(string data)
    {
        Utils.Log("OnReceiveUserInfo: " + data);
    }

    void OnApplicationQuit()
    {
        // Disconnects from the multiplayer session if connected, then saves the scene to the
        // default file.
        if (PhotonNetwork.connected)
            PhotonNetwork.Disconnect();
        SaveScene(GetDefaultSceneFile(), true, false);
    }

    /// <summary>
    /// Deletes the building when loading a new scene.
    /// </summary>
    public void DeleteBuilding(bool aboutToReadScene)
    {
        // The new-scene flag is the inverse of aboutToReadScene: an empty scene sets it, and
        // loading a file clears it.
        newSceneController.SetIsNewScene(!aboutToReadScene);

        // Downloads, selections, holes and object IDs are cleared before the objects themselves
        // are destroyed.
        SceneTrackers.OnSceneDeleted();
        CancelObjectDownloads();
        DeselectWithoutEvent();
        sketch.structure.ClearSelectedObjects();
        preview.structure.ClearSelectedObjects();
        floorNameController.ResetFloor();
        RecordedJointNodes.Clear();
        RemoveAllHoles();
        ObjectIdMap.RemoveAllInstances();


        sceneFileName = "";
        sceneName = "";
        WallVec.wallSidesHaveBeenSet = true;		// allow access to wallVectors when deleting whole building

        // destroy objects
        Transform parent = building.transform;
        // The loop walks backwards because DestroyImmediate removes each child at once, so a
        // forward index would skip every other child.
        for (int i = parent.childCount - 1; i >= 0; i--)
            DestroyImmediate(parent.GetChild(i).gameObject);
        WallJoint.DeleteAllJoints();
        // Every cached reference is cleared so nothing points at a destroyed storey, wall, opening
        // or room.
        currentStorey = null;
        currentWall = null;
        prevDraggedOpening = null;
        createdNewItem = false;
        previousRoom = null;
        currentRoom = null;
        Storey.ClearList();
        // The next network ID reset depends on whether a file is about to be read.
        Multiplayer.ResetNextNetId(aboutToReadScene);
        Multiplayer.ClearIdMap();
        UndoAction.DeleteAll();

        // Reset snapping thickness value
        settings.SetOuterWallThickness(outerWallThickness);
        // Snapping thickness goes back to the values captured in ApplyUserSettings.
        settings.SetInnerWallThickness(innerWallThickness);

        MainSystem.addressProperty.ResetProperty();

        // The minimap may be absent here, so it is only told about the change when it exists.
        if (minimap != null)
            minimap.InformChangeScene();

        MainSystem.LoadUserPrefs();

        // Frees assets that are no longer referenced now that the building's objects are gone.
        Resources.UnloadUnusedAssets();
    }

    /************************************************
     * StartNewScene()
     * When loading a new scene, ceate a new scene with
     * no walls or objects and enter first floor level
     ************************************************/
    public void StartNewScene(bool sendEvent = true)
    {
        LoadingUtility.Hide();
        SceneModified.Clear();
        SceneModified.ClearAutoSave();
        self.newSceneController.SetIsNewScene(true);
        // DeleteBuilding runs with aboutToReadScene false, so the scene is treated as new and no
        // file follows.
        DeleteBuilding(aboutToReadScene: false);
        Toolbar.self.Init(true);
        Toolbar.self.CollapseToolbarPersistent();
        // The storey list was cleared by DeleteBuilding, so the current storey is taken from
        // Storey.newStorey afterwards.
        currentStorey = Storey.newStorey;
        northPointPosition = Vector3.one;
        northPointAngle = 0.0f;

        TagAsAutoSave(false);
        // All five image slots, three logos, watermark and north point, are reset to empty
        // TransformMeta entries, and all four of the logo and watermark display flags are turned
        // off.
        imageReference = new Dictionary<string, TransformMeta>() {
                { ImageReference.FIRST_LOGO_STRING , new TransformMeta() },
                { ImageReference.SECOND_LOGO_STRING , new TransformMeta() },
                { ImageReference.THIRD_LOGO_STRING , new TransformMeta() },
                { ImageReference.WATERMARK_STRING , new TransformMeta() },
                { ImageReference.NORTH_POINT_STRING, new TransformMeta() }
            };

        showFirstLogo = false;
        showSecondLogo = false;
        showThirdLogo = false;
        showWatermark = false;

        DisplaySceneName(NewSceneController.NEW_SCENE_NAME, 20);
        // Hides the area and preview views, shows the sketch, and enters sketch mode.
        SetAreaActive(false, true);
        SetPreviewActive(false, true);
        SetSketchActive(true, true);
        OnSketchMode();
        // The minimap is given the new current storey, so this has to come after it is assigned.
        minimap.DoOnSceneLoad(currentStorey.transform);
        loadSceneController.DestroyInitialBG();
        Toolbar.levelMenu.PopulateLevelsMenu();
        // Undo history is cleared once more after the setup calls, so the new scene starts with
        // none.
        UndoAction.DeleteAll();
        float notificationDelay = 1.0f; // show floor/level name before saying how to draw walls
        if (sendEvent)
            Multiplayer.SendEvent(Multiplayer.Event.NewScene, UndoAction.stateId);
        // The drawing hint waits 1 second, so the floor or level name can show first.
        this.CallMethodAfterDelay(() =>
        {
            NotificationController.ShowWithInfoIcon("Tap and hold then drag to draw a wall.", -1);
        },
        notificationDelay);
    }

    /************************************************
    * CreateAllWindowsAndDoors()
    * This funciton is to create all windows and doors
    * inside a wall
    ************************************************/
    public void CreateAllWindowsAndDoors()
    {
        // Walks every storey from highest to lowest and every wall in each storey's linked list.
        // The current storey is set to each one in turn and restored at the end.
        Storey save = currentStorey;

        for (Storey d = Storey.highest; d != null; d = d.nextBelow) {
            currentStorey = d;

            for (Wall w = d.firstWall; w != null; w = w.nextWall) {
                w.CreateWindowsAndDoors();
            }
        }

        currentStorey = save;
    }

    /************************************************
     * FixCeilingObjectHeights()
     * This funciton is to reset the heights of objects
     * that are associated with ceilings, since they are
     * causing issues when loading in the scene.
     ************************************************/
    public void FixCeilingObjectHeights()
    {
        // Only children tagged Swapped are moved. Their Y becomes the ceiling height for that
        // object, and X and Z are kept.
        Storey saveStorey = currentStorey;

        for (Storey storey = Storey.highest; storey != null; storey = storey.nextBelow) {
            currentStorey = storey;
            foreach (Transform childTransform in storey.transform) {
                GameObject childGameObject = childTransform.gameObject;
                if (childGameObject.CompareTag("Swapped")) {
                    Vector3 position = childTransform.localPosition;
                    position.y = GetObjectOnCeilingHeight(childGameObject);
                    childTransform.localPosition = position;
                }
            }
        }

        currentStorey = saveStorey;
    }

    #region Save / Load
    //######################################################################
    // Save/Load functions
    //######################################################################

    /// <summary>
    /// Gets the scenes folder.
    /// </summary>
    /// <returns>The scenes folder.</returns>
    public static string GetScenesFolder()
    {
        // The folder is created on first use. GetBackUpFolder does the same for the Backup
        // subfolder.
        string dir = Application.persistentDataPath + "/Scenes";
        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }
        return dir;
    }

    public string GetBackUpFolder()
    {
        string dir = GetScenesFolder() + "/Backup";
        if (!System.IO.Directory.Exists(dir))
        {
            System.IO.Directory.CreateDirectory(dir);
        }
        return dir;
    }

    public string GetPlansFolder()
    {
        // The plans and photo paths are only built here and are not created. The photo folder is a
        // subfolder of Photos named after the current scene.
        string dir = GetScenesFolder() + "/Photos";
        return dir;
    }

    public string GetPhotoFolder()
    {
        string dir = GetScenesFolder() + "/Photos/"
            + sceneName;
        return dir;
    }

    /// <summary>
    /// Gets the default scene file.
    /// </summary>
    /// <returns>The default scene file.</returns>
    public static string GetDefaultSceneFile()   // for use in the Editor
    {
        // Static, so it works without an instance. It names a Default file in persistent data
        // using the current scene extension.
        return Application.persistentDataPath + "/Default" + sceneExt;
    }

    /// <summary>
    /// Gets the scene file.
    /// </summary>
    /// <returns>The scene file.</returns>
    /// <param name="name">Name.</param>
    public string GetSceneFile(string name = null)
    {
        // With no argument, the current scene name is used. The name is escaped for the path, but
        // its extension is checked on the unescaped name.
        if (name == null) {
            name = sceneName;
        }
        string fileName = name.EscapeFileName();
        string path = GetScenesFolder() + "/" + fileName;
        string ext = System.IO.Path.GetExtension(name);
        // If it's an invalid extension, we add the latest extension - otherwise we keep the existing extension
        if (Utils.StrSame(ext, sceneExt) == false 
            && Utils.StrSame(ext, oldSceneExt) == false) 
        {
            path += sceneExt;
        }
        return path;
    }

    public void ioLog(string str)
    {
        // Ordinary IO messages appear only when IO logging is enabled, but ioLogError always logs.
        if (ioLoggingEnabled)
            Utils.Log(str);
    }

    public void ioLogError(string str)
    {
        Utils.Log(str);
    }

    /// <summary>
    /// Loads the material.
    /// </summary>
    public void LoadMaterial(FileStreamer io, Material material = null, GameObject obj = null, int index = 0)
    {
        // Values are read in a fixed order whether or not they are used, so the stream stays
        // aligned. Version 10, for example, reads colour, texture, offset, scale, metallic and
        // smoothness, and leaves the normal map null and bump scale at 1.
        MaterialReference ml = GetMaterialReference(obj);
        Color col = io.LoadColor();
        string texName = io.LoadString();
        string texNameNormal = null;
        float bumpScale = 1.0f;
        if (io.version >= 14)
        {
            texNameNormal = io.LoadString();
            bumpScale = (float)io.Deserialize();
        }
        Vector2 texOffset = Vector2.zero;
        Vector2 texScale = new Vector2(1.0f, 1.0f);
        if (io.version >= 5)
        {
            texOffset = io.LoadVector2();
            texScale = io.LoadVector2();
        }
        float metallic = (float)io.Deserialize();
        float smoothness = (float)io.Deserialize();
        // With a material reference, the closest stored variant is chosen. Index 0 applies it
        // through ApplyMaterialReference, and other indices apply it to that slot. If both the
        // reference and the material are null, the values are read and discarded.
        if (ml != null)
        {
            MaterialVariant variant = BasicMaterial.FindBestMatch(col, texName, 
                texNameNormal, metallic, smoothness);
            ml.Set(variant);
            if (index == 0)
                ApplyMaterialReference(obj, ml);
            else
                ml.ApplyMaterial(obj, index);
        }
        else if (material != null)
        {
            // Without a reference, the values are written straight onto the given material through
            // the Standard shader properties.
            material.color = col;
            if (string.IsNullOrEmpty(texName))
                material.mainTexture = null;
            else
            {
                // Textures load from Resources/Textures, and a missing one gives null.
                Texture texture = Resources.Load("Textures/" + texName) as Texture;
                material.mainTexture = texture;
            }
            if (string.IsNullOrEmpty(texNameNormal))
                material.SetTexture("_BumpMap", null);
            else
            {
                Texture texture = Resources.Load("Textures/" + texNameNormal) as Texture;
                material.SetTexture("_BumpMap", texture);
                // The normal-map keyword is only enabled when a normal texture name is present.
                material.EnableKeyword("_NORMALMAP");
            }
            material.SetFloat("_BumpScale", bumpScale);
            material.mainTextureOffset = texOffset;
            material.mainTextureScale = texScale;
            material.SetFloat("_Metallic", metallic);
            material.SetFloat("_Glossiness", smoothness);
        }
    }

    public MaterialVariant LoadMaterialVariant(FileStreamer io)
    {
        string typeName = io.LoadString();
        MaterialVariant mv = null;
        BasicMaterial bm = BasicMaterial.Find(typeName);
        // From version 44 a colour follows the type name and is always read, even when the type is
        // unknown. Older files take the first variant. The result is null when the type or variant
        // isn't found.
        if (io.version >= 44)
        {
            Color col = io.LoadColor();
            if (bm != null)
                mv = bm.Find(col);
        }
        else
        {
            if (bm != null)
                mv = bm.GetFirstVariant();
        }
        return mv;
    }

    public Material LoadMaterialRef(FileStreamer io)
    {
        // A null variant gives a null material.
        MaterialVariant mv = LoadMaterialVariant(io);
        if (mv == null)
            return null;
        return mv.material;
    }

    public void LoadSkirting(FileStreamer io, Skirting skirting)
    {
        string name = io.LoadString();
        float scaleY = 1.0f;
        // A scale follows only when the profile name is non-empty. It is read even when skirting
        // is null, which keeps the stream aligned.
        if (!string.IsNullOrEmpty(name))
            scaleY = (float)io.Deserialize();
        if (skirting != null)
            skirting.SetProfile(name, scaleY);
    }
    #endregion
}
