/*
 * Holds the state of the main camera controller: references to the helper components it creates
 * and owns, selection and touch state, layer masks, tuning values, debug switches and the current
 * view mode. Awake builds the object graph. It resets the display options, adds most helper
 * controllers as components on this GameObject, places the rect-variant canvas, initialises the
 * main system and the popup and loading utilities, then starts a database version check whose
 * callback tries the startup login. The integer modeStatus decides which mode predicates are true
 * and which 2D controller w2dController returns. Several members cache a lookup on first read, and
 * the static self reference lets static accessors such as sceneHighlighter reach the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class CameraController : MonoBehaviour, IMoveArrowPressed {

    [Header("Object Connections")]
    [SerializeField] private VRController vrRef;
    public Multiplayer multiplayer;

    /// <summary>
    /// These controller properties have private setters and are filled in Awake. Before Awake runs
    /// they read as null.
    /// </summary>
    public PortalHandler portalHandler { get; private set; }
    public SaveSceneController saveSceneController { get; private set; }
    public LoadSceneController loadSceneController { get; private set; }
    public NewSceneController newSceneController { get; private set; }
    public PostRenderController postRenderController { get; private set; }
    public Walkthrough2D.TMPVisibility textMeshHideController { get; private set; }
    public AddFloorController addFloorController { get; private set; }
    public ManageFloorController manageFloorController { get; private set; }
    public FloorNameController floorNameController { get; private set; }
    public POController poController { get; private set; }
    public ActionLogger actionLogger { get; private set; }
    public AutoSaveController autoSaveController { get; private set; }
    public CopyPasteController copyPasteController { get; private set; }

    public SVGObjectController svgObject { get; private set; }

    /// <summary>
    /// Backing field for skirtingPointsEvaluator. It stays null until the property is first read.
    /// </summary>
    private SkirtingAssetEvaluator _skirtingCache;
    public SkirtingAssetEvaluator skirtingPointsEvaluator {
        get {
            // The evaluator is created on the first read and reused afterwards. It does not depend
            // on Awake, so it can be read at any time.
            _skirtingCache = _skirtingCache ?? new SkirtingAssetEvaluator();
            return _skirtingCache;
        }
    }
    private SceneHighlighter highlighter          { get; set; }
    /// <summary>
    /// Static route to the instance's highlighter through self. Self is set by the constructor, but
    /// highlighter is only assigned in Awake, so a read before Awake returns null.
    /// </summary>
    public static SceneHighlighter sceneHighlighter {
        get {
            return self.highlighter;
        }
    }
    public SettingsController settings { get; private set; }
    public Walkthrough2D.Minimap.MinimapController minimap { get; private set; }
    public Walkthrough2D.Sketch.SketchController sketch { get; private set; }
    public Walkthrough2D.Preview.PreviewController preview { get; private set; }
    private HotspotHandler hotSpotHandler;

    /// <summary>
    /// Picks the 2D controller from the mode. Sketch mode gives sketch, area mode gives
    /// MainSystem.area2D, and every other mode gives preview, including aerial, walkthrough and the
    /// unset value -1. For example, modeStatus 5 makes areaMode true and returns area2D.
    /// </summary>
    public Walkthrough2D.W2DController w2dController {
        get {
            if (sketchMode) {
                return sketch;
            } else if (areaMode) {
                return MainSystem.area2D;
            } else {
                return preview;
            }
        }
    }
    /// <summary>
    /// Returns null instead of throwing when w2dController is null, so callers need only one null
    /// check.
    /// </summary>
    public Walkthrough2D.W2DStructure w2dStructure {
        get {
            Walkthrough2D.W2DController controller = w2dController;
            return controller == null ? null : controller.structure;
        }
    }
    
    public RectVariants rectVariant { get; private set; }
    public BayWindowWidget bayWindowWidget { get; private set; }

    public OpeningHandler openingHandler { get; private set; }
    public ResizeHandler resizeHandler { get; private set; }
    public DimensionEditHandler dimensionEditHandler { get;  private set; }
    public AspectRatioHandler aspectRationHandler { get; private set; }
    public DisclaimerController disclaimerController { get; private set; }
    public LeicaController leica { get; private set; }

    /// <summary>
    /// Read-only view of the serialized vrRef. HeadHeight and ForwardSpd call IsVR on it without a
    /// null check, so the inspector link must be set.
    /// </summary>
    public VRController VR {
        get {
            return vrRef;
        }
    }

    public GameObject newCanvas;
    public GameObject draggableUICanvas;

    public Light        sunlight;

    public bool hasMoved { get; private set; }
    
    public GameObject selectedObj { get; private set; }
    public GameObject selected2DObj;

    /// <summary>
    /// Chooses between the two selection fields by is2DMode. In sketch, preview or area mode it
    /// returns selected2DObj; in the other modes it returns selectedObj.
    /// </summary>
    public GameObject selected2Dor3DObj { get { return is2DMode ? selected2DObj : selectedObj; } }
    [NonSerialized]
    public Material selectedMaterial;
    /// <summary>
    /// Kept apart from selectedObj; multiSelectMode tells which of the two selection stores
    /// applies.
    /// </summary>
    public List<GameObject> selectedObjs { get; private set; }
    public bool multiSelectMode { get; private set; }

    //EXTERNAL OBJS
    [NonSerialized]
    public Storey currentStorey;
    [NonSerialized]
    public ArchRoom currentRoom;
    [NonSerialized]
    public ArchRoom previousRoom;
    public ArchRoom _selectedRoom { get; private set; }

    Wall currentWall;
    public Text debugText;
    //UI canvas
    public GameObject fpsText;
    public GameObject building;
    public GameObject walkButton;
    public GameObject stopButton;
    public ScaleWidget scaleWidget;
    public GameObject widgetRoot;
    public GameObject moveWallWidget;
    public GameObject startWallWidget;
    public GameObject endWallWidget;
    public GameObject rotationWidget;
    public GameObject markerWidget;
    public GameObject movingRoomsWidget;
    public GameObject movingArrowWidgets;
    public GameObject forwardWidget;
    public GameObject backwardWidget;
    public GameObject turningArrowWidgets;
    public GameObject leftWidget;
    public GameObject rightWidget;
    public GameObject ObjectMenu;
    public GameObject objectView;
    public GameObject objectFolderView;
    public GameObject placeObjectsMenu;
    public Material filledHighlightMaterial;
    public Material hollowHighlightMaterial;
    float cameraStartAngle;
    Vector3 strafeVector;
    [NonSerialized]
    public HeadCapsule headCapsule;

    GameObject currentDoorSelected;
    GameObject previousDoorSelected;
    public Door.Type type;
    public static Door door;

    Opening prevDraggedOpening;
    Opening prevOpeningSelected;
    ObjectInfo prevObjectInfoSelected;

    //moving related
    Vector3 moveDirection;
    public bool createdNewItem;

    public bool isPlacingObject { get; private set; }
    public bool isMovingExistingObject { get; private set; }

    public RaycastHit attachObjectToMouseHit { get; private set; }

    //autolook keep looking timer
    float lookTimer;
    bool isAutoForward;

    //HighLight of the selected object related
    Renderer widgetRenderer;

    bool isFpsActive;
    bool isLookedAt;
    
    [Header("Dimensions")]
    public Camera camDimension;
    public GameObject dimensionsPanel;

    [Header("Prefabs")]
    public GameObject prefabHighlight;
    public GameObject prefabDropdownButton;
    public GameObject prefabMenuItem;
    public GameObject prefabPhotoThumbnail;
    public GameObject prefabIconThumbnail;
    public GameObject prefabFolderThumbnail;
    public GameObject prefabMenuButton;
    public GameObject prefabVListDialog;
    public GameObject prefabVListButton;
    public GameObject prefabVListInput;
    public GameObject prefabObjectButton;
    public GameObject prefabSelectionWindowButton;
    public GameObject prefabSmallColorBox;
    public GameObject prefabDataItem;
    public GameObject prefabDDSelection;
    public GameObject prefabCutGeom;
    public GameObject prefabColorButton;
    public GameObject prefabDimensionLabel;
    public GameObject prefabVoidButton;

    //Photo
    [Header("Thumbnail Creator")]
    public GameObject thumbnailCamera;

    private BottomUIController _bottomUIController;
    public BottomUIController bottomUIController { get { return _bottomUIController; } }
    [NonSerialized]
    public Toolbar toolbar;
    
    public bool isObjectOutOfBounds;
    [NonSerialized]
    public bool isObjectColliding;
    [NonSerialized]
    public bool tooManyWallSideCollisions;
    [NonSerialized]
    public WallSide wallSideCollision1;
    [NonSerialized]
    public WallSide wallSideCollision2;
    [NonSerialized]
    public WallSide wallSideCollision3;

    //https://web.archive.org/web/20150520192105/http://forum.unity3d.com/threads/119840-Physics.IgnoreLayerCollision-amp-RaycastHit.layer?p=1571086&viewfull=1#post1571086
    //We want each 'pseudo-layer' to be a bit flag, so left shift 1 by each id to get our binary bit

    //Different layers. A layer is just an int, counter that is used to define what is in each layer. one for architecture, object, ignore etc..
    //If you do LayerMask.NameToLayer("Toggled") when you close archtecture. This leads to wierd effect, with a lot of ray casting.
    //So we give different layer masks to objects that dont want to collide with each other, but give each object parents. It is not the best solution, but it fixed this issue caused by toggling.
    [NonSerialized]
    public int SketchLayerMask; //SketchLayer
    [NonSerialized]
    public int MinimapLayerMask; //Minimap Layer
    int UILayerMask; // UI Layer
    int WidgetLayerMask; // UI Layer
    int DoorwayLayerMask; //DoorwayLayer
    [NonSerialized]
    public int SceneLayerMask; //SceneLayer
    /// <summary>
    /// Layer mask values. Their private setters mean only this class assigns them, outside Awake.
    /// </summary>
    public int ArchitecturalLayerMask { get; private set; } //ArchitectureLayer
    public int AreaLayerMask { get; private set; } //AreaLayer

    public float outerWallThickness = 0.2f; //The thickness of our outer walls
    public float innerWallThickness = 0.1f; //The thickness of our inner walls
    public float minNewWallLength3D = 0.6f; //The shortest wall we can create
    public float moveWallSnapDist3D = 0.2f;
    public float moveHandleSnapDistCM = 0.5f;
    public SnapOpening snapOpening = new SnapOpening(); //Distance for snapping one wall to another.

    public float cameraDampen = 0.5f;   //Defines the dampening effect
    public float mouseMoveSpeed = 0.3f; //Mouse movement speed, when move the camera with arrows, inc pitch Yaw, Fast and slow speed.
    public float pinchSpeed = 8f;
    public float pinchMaxDist = 1f;
    public float cameraMoveSpeed = 2f; //How fast the camera moves
    public float pixelTurnSpeed = 2f;  //How fast the camera rotates
    public float maxVelocityChange = 10f;
    public float orthoZoomScale = 0.05f; //Default Ortho rect is 1

    public float cameraJumpTime = 1; //when choosing different options the cameras moves with jump, this is how long it takest o jump from on plc to antoher
    public float uiListSlideTime = 0.4f;
    public float photoEnlargeTime = 0.6f;
    public float aerialPitch = 90f; //Angle at which the camera faces down when aerial mode starts
    public float highlightOutline = 0.2f; //The size of the outline when we select an item.
    [NonSerialized]
    public Color highlightColor = Color.yellow; //Default Highlight for selection of object
    [NonSerialized]
    public Color highlightSnapColor = Color.yellow; //Default Highlight for selection of object, if pressed control - snap.
    [NonSerialized]
    public float highlightEmissionScale = 0.5f; //A factor used to adjust the highlight color without changing its opacity.
    public float openDistance = 2f;
    public float closeDistance = 1.2f;
    public float objectPlacementDist = 3f;  //The initial distance away from the ground for placing objects.

    public bool is2DPreview { get; set; }
    public bool showMetricMeasurement { get; set; }
    public bool showImperialMeasurement { get; set; }
    public bool showDisclaimerText { get; set; }
    public string disclaimerText { get; set; }
    public Vector3 northPointPosition { get; set; }
    public float northPointAngle { get; set; }
    public bool showFirstLogo { get; set; }
    public bool showSecondLogo { get; set; }
    public bool showThirdLogo { get; set; }
    public bool showWatermark { get; set; }
    public bool show2DColour { get; set; }
    public GameObject pastedObject { get; set; }

    //Debugging
    [Header("Debugging")]
    public bool enableAutoWallThickness = true; //Dev Toggle: On/Off ajusting the thickness of the walls when snap
    public bool enableOptimiseJoints = true;
    public bool preventLockBreaking = true; //If true, creating wall will stop if breaks a locked wall; if false will break it
    public bool enableNewLocking = true; //Which type of locking to perform
    public bool fallbackOldLocking = true; //Fallback to attempting old locking if new fails (same behaviour as previous version)
    public int breakWhenSpreadFrom = -1;
    public int breakWhenSpreadTo = -1;
    public int breakWhenChangeJoint = -1;
    [Tooltip("0 or 1 to show half-walls on that side, 2 for both sides, 3 for full wall")]
    public int showHalfWallPolygons = -1;
    [Tooltip("> 0 to see low-ceiling area, < 0 to see high area (above the absolute value)")]
    public float showLowCeilingHeight = 1f;
    public bool useFailedNewLocking;
    public bool recordJointNodesEveryStep;
    public bool showWallJoints;
    public bool showJointPts;
    public bool showJointHeights;
    public float showUnusableAreas;
    public bool showWallIds;
    public bool showWallLengths;
    public bool showThicknessLocks;
    public bool showHeightLocks;
    public bool showAlreadyBrokenFlags;
    public bool showEndOfLockedSpans;
    public bool showAllIds;
    public bool showSnapShapes;
    public bool visualizeSnapping;
    public bool showRoomLabelBounds;
    public int maxWallMerge = 9999999;
    public float holeToDisplay = -1;
    public ApexDebugLevel logCollisions;
    public bool logUpdates;
    public bool logUpdateOverview;
    public bool ioLoggingEnabled;
    public ApexDebugLevel ioDebugLevel;
    public LogMultiplayer logMultiplayer;
    public bool logJointOptimise;
    public bool wallSketchLoggingEnabled;
    public bool wallSplitLoggingEnabled;
    public bool wallMergeLoggingEnabled;
    public bool jointLoggingEnabled;
    public bool jointNodeLoggingEnabled;
    public bool triangulationLoggingEnabled;
    public bool holeLoggingEnabled;
    public bool undoLoggingEnabled;
    public float F11MoveWallDist = 1;
    public float F11MoveWallSideways = 0;
    public RiseOrRun ShiftF11RiseOrRun;
    public float ShiftF11SideLength = 2;
    [Tooltip("Limit walls created to debug moving rooms")]
    public int roomMoveWallDropStart = 0;
    [Tooltip("Limit walls created to debug moving rooms")]
    public int roomMoveWallDropEnd = 999999;
    [Tooltip("Maximum number of walls to have their thickness auto-changed")]
    public int maxAutoThicknessWalls = 9999999;
    [Tooltip("Fake download latency for Objects.ids file")]
    public float objectIdsDownloadLatency = 0;
    [Tooltip("Fake download latency for object thumbnails")]
    public float thumbnailDownloadLatency = 0;
    [Tooltip("Fake download latency for objects")]
    public float objectDownloadLatency = 0;
    [Tooltip("Maximum number of objects to download at one time")]
    public int maxActiveDownloads = 4;

    public int resWidth = 256;
    public int resHeight = 256;

    /// <summary>
    /// Pending asset downloads. maxActiveDownloads, set in the inspector above, caps how many run
    /// at once.
    /// </summary>
    public List<AssetDownloadData> downloadQueue = new List<AssetDownloadData>();

    //misc
    const int cMDLFileVersion = 46; //mdl file version
    public const string webSite = "https://configs.vendor.example/configs/";
    public const int cAssetVersion = 7;
    //Paths
    private const string sharedAssetsFolder = "AssetsShared/"; //Root Directory for Asset Shared.

    public const string scenesFolder = "Scenes/";               //Floorplan Scenes directory

    public string SaveDir;
    public string ObjDir;

    [NonSerialized]
    public bool isDownloadingScene;

    Vector3 prevTouchPos = Vector3.zero;

    int prevScreenWidth = -1;
    int prevScreenHeight = -1;

    public ApplyTo prevApplyTo;
    public bool prevIncludeLocked = true;

    public ApplyTo mApplyTo = ApplyTo.SINGLE;

    public bool isOverrideLockedPopupOpen = false;

    GameObject listBrowser;

    //'reset to default' is now represented with a solid color
    public Color latestColorSelected;

    public List<BaseObject> prevUnlocked;

    [NonSerialized]
    public bool isInLateUpdate;
    [NonSerialized]
    public bool abortTouch;

    /// <summary>
    /// Nullable, so "no force" can be told apart from a zero vector.
    /// </summary>
    Vector3? forwardForce = null;
    [NonSerialized]
    public GameObject touchingObj;
    [NonSerialized]
    public GameObject touchingParent;
    [NonSerialized]
    public bool touchingCanSitOnParent;
    [NonSerialized]
    public bool touchingCanSnapToParent;
    [NonSerialized]
    public Vector3 touchingNormal;
    /// <summary>
    /// Last accepted position, rotation, size, parent and snap sides of the touched object. They
    /// start at zero, identity and unit size until a good placement is recorded.
    /// </summary>
    Vector3 touchingObjLastGoodPos = Vector3.zero;
    Quaternion touchingObjLastGoodRot = Quaternion.identity;
    Vector3 touchingObjLastGoodSize = Vector3.one;
    Vector3 touchingObjPixelOffset;
    [NonSerialized]
    public GameObject touchingLastGoodParent;
    WallSide touchingLastGoodSnap;
    WallSide touchingLastGoodSnap2;
    WallSide touchingLastGoodSnap3;
    [NonSerialized]
    public Vector3 startHitPt = Vector3.zero;
    WallJoint movingJoint;

    private bool wantNewWall = false; //Flag to indicates creating a new wall for Turbo
    float startAngle;
    bool isOverUI = false;
    [NonSerialized]
    public AnimateVector camPosAnim;
    AnimateVector camRotAnim;
    int currentPhotoIdx;
    bool moveMode;
    /// <summary>
    /// Threshold stored as a squared distance, so it can be compared with sqrMagnitude without a
    /// square root.
    /// </summary>
    float minMoveDistanceSq = 1; //when moving the camera object around, it determine the distance required to make an action ie, touch and drag walls,object, distance are squared for optmisation for squareroot
    const float minMoveDistance = 0.16f;

    //What folders we are currently in
    [NonSerialized]
    public string currentFolder;
    string currentMaterialFolder;
    string currentProfileFolder;
    string currentDoorStyleFolder;

    //The toggled window that opens up by the asset animation
    SideBarType currentSideBarType;

    //current camera object
    [NonSerialized]
    public Camera cam;

    private float snapCamAngle = 30; //How angled the camera is when the mode is selected

    GameObject currentOpenDoor;
    Animator currentMenuAnimator;

    [NonSerialized]
    public List<ObjectInfo> objectCollisions = new List<ObjectInfo>();

    bool onDeselect;
    [NonSerialized]
    public bool isDragAndDroppingObject = false;
    /// <summary>
    /// True only while an object is being placed by drag and drop at the same time.
    /// </summary>
    public bool isDragAndDroppingPlaceObject { get { return isPlacingObject && isDragAndDroppingObject; } }
    /// <summary>
    /// Narrows the drag-and-drop placement case to the one where the touched object exists but is
    /// inactive. A null touchingObj makes it false instead of throwing.
    /// </summary>
    public bool isTapDroppingPlaceObject { get { return isDragAndDroppingPlaceObject && touchingObj != null && !touchingObj.activeSelf; } }
    public bool isNewTouch;

    float mouseWheelCameraDistance = 0;
    float mouseWheelCameraDistanceOffset = 0;
    Vector3 cameraStoreyPosition;

    bool isDoubleClick, doubleClicked;
    /// <summary>
    /// The double-click window is 0.25, in the same unit as clickTime.
    /// </summary>
    float clickTime, doubleClickDuration = 0.25f;

    byte[] copiedObject;
    [NonSerialized]
    public Vector3 touchPosition;

    public bool isFinishLoadinObjectIDs { get; private set; }

    public Camera mCamera {
        get {
            return cam;
        }
    }

    /// <summary>
    /// -1 means no mode is set yet. It matches none of the 0 to 5 checks below, so every mode
    /// predicate is false until the first assignment.
    /// </summary>
    private int _modeStatus = -1;
    private int _previousModeStatus = -1;
    public int modeStatus {
        get {
            return _modeStatus;
        }

        // The previous value is always overwritten, even when the new value is the same. Setting 1
        // and then 1 again leaves _previousModeStatus at 1. The mode menu is told only if
        // Toolbar.modeMenu exists at that moment.
        set {
            _previousModeStatus = _modeStatus;
            _modeStatus = value;
            if (Toolbar.modeMenu != null) {
                Toolbar.modeMenu.OnModeUpdate(value);
            }            
        }
    }
    /// <summary>
    /// Each predicate compares with a fixed number: 0 aerial, 1 sketch, 2 walkthrough, 3 VR, 4
    /// preview, 5 area. Only one can be true at a time.
    /// </summary>
    public bool aerialMode { get { return modeStatus == 0; } }
    public bool sketchMode { get { return modeStatus == 1; } }
    public bool walkThroughMode { get { return modeStatus == 2; } }
    public bool vrMode { get { return modeStatus == 3; } }
    public bool previewMode { get { return modeStatus == 4; } }
    public bool areaMode { get { return modeStatus == 5; } } 
    /// <summary>
    /// The 2D modes are sketch, preview and area. It drives selected2Dor3DObj, w2dController's
    /// neighbours and the distance used in ScreenCMToWorld.
    /// </summary>
    public bool is2DMode { get { return sketchMode || previewMode || areaMode; } } 

    // The modeStatus values, as other code names them
    public const int AERIAL_VIEW_MODE = MenuHelper.AERIAL_MODE;
    public const int SKETCH_MODE = MenuHelper.SKETCH_MODE;
    public const int VR_MODE_ON = MenuHelper.VR_MODE;
    public const int PREVIEW_MODE = MenuHelper.PREVIEW_MODE;
    public const int AREA_CALC_MODE = MenuHelper.AREA_MODE;
    public const int modePreview = MenuHelper.PREVIEW_MODE;
    public static class SofaStatus {
        public const int onAreaMode = MenuHelper.AREA_MODE;
    }

    // Cached Transform, lazy-get
    Transform _transform;
    /// <summary>
    /// Hides MonoBehaviour.transform and caches base.transform on the first read. The
    /// null-coalescing operator tests a plain C# null, so once filled the cache is never fetched
    /// again.
    /// </summary>
    public new Transform transform {
        get {
            return _transform ?? (_transform = base.transform);
        }
    }

    // Cached Rigidbody, lazy-get
    Rigidbody _rigidbody;
    /// <summary>
    /// Same caching as transform, for the Rigidbody on this GameObject. If there is none,
    /// GetComponent returns nothing and the lookup is repeated on each read.
    /// </summary>
    public new Rigidbody rigidbody {
        get {
            return _rigidbody ?? (_rigidbody = GetComponent<Rigidbody>());
        }
    }
    public bool hasStorey { get { return currentStorey != null; } }

    /// <summary>
    /// The setting is chosen by vrRef.IsVR(). It depends on settings, which Awake creates, so a
    /// read before Awake fails.
    /// </summary>
    public float HeadHeight {
        get {
            return vrRef.IsVR() ? settings.vrHeadHeight.FloatValue : settings.defaultHeadHeight.FloatValue;
        }
    }

    /// <summary>
    /// Walking speed uses the same VR or desktop split as HeadHeight.
    /// </summary>
    public float ForwardSpd {
        get {
            return vrRef.IsVR() ? settings.vrWalkSpeedForward.FloatValue : settings.walkSpdForward.FloatValue;
        }
    }

    /// <summary>
    /// Turns a physical screen length into world units at a given depth. Centimetres times
    /// 0.39370078 give inches, times UIHelper.dpi give pixels, and dividing by the pixels per world
    /// unit at that depth gives world units. For example, 1 cm at 96 dpi is about 37.8 pixels; if
    /// WorldToPixel reports 100 pixels per unit, the result is about 0.378.
    /// </summary>
    public float ScreenCMToWorld(float cm, float distanceFromCam = 5f) {
        Camera camera = GetCamera();
        float worldPerPixel = 1f / ScalarConversion.WorldToPixel(camera, distanceFromCam);
        return cm * 0.39370078f * UIHelper.dpi * worldPerPixel;
    }

    /// <summary>
    /// In 3D the depth is the point's distance along the camera's forward axis. A point 4 units
    /// ahead gives distance 4, and a point behind the camera gives a negative depth. In 2D the
    /// depth is fixed at 1, so the point is ignored. The mode is read through self, not this.
    /// </summary>
    public float ScreenCMToWorld(float cm, Vector3 inPlaneThroughPt) {
        Transform cameraTransform = GetCameraTransform();
        float distance = 1f;
        if (!self.is2DMode) {
            distance = Vector3.Dot(inPlaneThroughPt - cameraTransform.position, cameraTransform.forward);
        }
        return ScreenCMToWorld(cm, distance);
    }

    /// <summary>
    /// Sets the static self as soon as the instance is constructed, so static accessors can reach
    /// it before Awake; Awake assigns it again.
    /// </summary>
    CameraController() {
        self = this;
    }

    /// <summary>
    /// Order matters here. Components are added before MainSystem.Initialize, and
    /// floorNameController.Init and the event subscriptions come after the components and scene
    /// objects they use exist.
    /// </summary>
    void Awake() {
        is2DPreview = true;
        showMetricMeasurement = true;
        showImperialMeasurement = true;
        showDisclaimerText = false;
        disclaimerText = null;
        northPointPosition = Vector3.one;
        northPointAngle = -1;
        // A new dictionary with one TransformMeta for each of the five overlay images.
        // Dictionary.Add throws on a duplicate key, so the five key constants must all differ.
        imageReference = new Dictionary<string, TransformMeta>();
        imageReference.Add(ImageReference.FIRST_LOGO_STRING, new TransformMeta());
        imageReference.Add(ImageReference.SECOND_LOGO_STRING, new TransformMeta());
        imageReference.Add(ImageReference.THIRD_LOGO_STRING, new TransformMeta());
        imageReference.Add(ImageReference.WATERMARK_STRING, new TransformMeta());
        imageReference.Add(ImageReference.NORTH_POINT_STRING, new TransformMeta());
        showFirstLogo = false;
        showSecondLogo = false;
        showThirdLogo = false;
        showWatermark=false;
        show2DColour = false;
        isFinishLoadinObjectIDs = false;

        // Caps rendering at 30 frames per second.
        Application.targetFrameRate = 30;

        self = this;

        // Requires an OnScreenKeyboard in the scene. If none is found, FindObjectOfType returns
        // null and the next line throws, stopping the rest of Awake.
        onScreenKeyboard = FindObjectOfType<OnScreenKeyboard>();
        onScreenKeyboard.Show(false);

        gameObject.AddComponent<InputSimulate>();

        portalHandler = PortalHandler.instance;

        bayWindowWidget = BayWindowWidget.instance;

        // These handlers are added to this GameObject, so they share its lifetime.
        // aspectRationHandler and disclaimerController come from their own factory methods
        // instead.
        hotSpotHandler = gameObject.AddComponent<HotspotHandler>();
        openingHandler = gameObject.AddComponent<OpeningHandler>();
        resizeHandler = gameObject.AddComponent<ResizeHandler>();
        dimensionEditHandler = gameObject.AddComponent<DimensionEditHandler>();
        aspectRationHandler = AspectRatioHandler.CreateCanvas();
        disclaimerController = DisclaimerController.CreateInstance();
        settings = gameObject.AddComponent<SettingsController>();
        // Loads the prefab from Resources, instantiates it and moves its RectVariants under
        // newCanvas. Passing false to SetParent keeps the local layout, not the world position.
        // Stretch anchors with zero offsets make it fill the canvas, and it starts hidden.
        GameObject rectVariantCanvas = Instantiate(Resources.Load<GameObject>("UI/RectVariantCanvas"));
        rectVariant = rectVariantCanvas.GetComponentInChildren<RectVariants>();
        rectVariant.transform.SetParent(newCanvas.transform, false);
        rectVariant.transform.localScale = Vector3.one;        
        var rectTransform = rectVariant.transform as RectTransform;
        UIHelper.ChangeAnchor(rectTransform, UIAnchor.ALLSTRETCH, Vector2.one * 0.5f);
        rectTransform.offsetMax = rectTransform.offsetMin = Vector3.zero;
        rectVariant.gameObject.SetActive(false);

        saveSceneController = gameObject.AddComponent<SaveSceneController>();
        loadSceneController = gameObject.AddComponent<LoadSceneController>();
        newSceneController = gameObject.AddComponent<NewSceneController>();
        textMeshHideController = gameObject.AddComponent<Walkthrough2D.TMPVisibility>();
        postRenderController = gameObject.AddComponent<PostRenderController>();
        addFloorController = gameObject.AddComponent<AddFloorController>();
        manageFloorController = gameObject.AddComponent<ManageFloorController>();
        floorNameController = gameObject.AddComponent<FloorNameController>();
        poController = gameObject.AddComponent<POController>();
        highlighter = gameObject.AddComponent<SceneHighlighter>();
        minimap = gameObject.AddComponent<Walkthrough2D.Minimap.MinimapController>();
        sketch = gameObject.AddComponent<Walkthrough2D.Sketch.SketchController>();
        preview = gameObject.AddComponent<Walkthrough2D.Preview.PreviewController>();
        actionLogger = gameObject.AddComponent<ActionLogger>();
        autoSaveController = gameObject.AddComponent<AutoSaveController>();
        copyPasteController = gameObject.AddComponent<CopyPasteController>();
        svgObject = gameObject.AddComponent<SVGObjectController>();

        // Runs after all the controllers above are added. The next line reads MainSystem only
        // indirectly, through area2D elsewhere.
        MainSystem.Initialize();

        // The three 2D controllers start disabled. w2dScaleFactor then falls back to
        // w3dScaleFactor unless one of them is enabled later or a capture preview is running.
        minimap.enabled = sketch.enabled = preview.enabled = false;

        leica = gameObject.AddComponent<LeicaController>();

        // Adds the 3D selection delegate only if one is not already on the GameObject, so there is
        // never a second copy.
        if (this.GetComponent<SelectionMenuDelegate3D>() == null) {
            gameObject.AddComponent<SelectionMenuDelegate3D>();
        }

        // Init the popup utility
        PopupUtility.Initialize();
        // The loading overlay is parented to newCanvas and hidden straight away.
        LoadingUtility.Initialize(newCanvas.transform);
        LoadingUtility.Hide();

        // The startup login runs only from the callback of the database version check, so it waits
        // for the coroutine to reach that callback.
        StartCoroutine(CheckDBVersion(() => {
            MainSystem.login.TryStartupLogin();
        }));
        floorNameController.Init();
        NotificationController.viewer.SetPositionOnParent(newCanvas.transform);
        hasMoved = false;
        isObjectOutOfBounds = false;
        movingArrowWidgets.SetActive(false);
        turningArrowWidgets.SetActive(false);
        walkButton.SetActive(false);
        stopButton.SetActive(false);
        fpsText.SetActive(isFpsActive);
        thumbnailCamera.SetActive(false);
        // Requires a BottomUIController in the scene. Its WallToggleView event is subscribed two
        // lines below, which throws if none was found.
        _bottomUIController = FindObjectOfType<BottomUIController>();
        toolbar = FindObjectOfType<Toolbar>();

        _bottomUIController.WallToggleView.OnChangeView += WallToggleView_OnChangeView;

        dimensionsPanel.SetActive(false);

        // The footstep marker and the two line textures are set up last, after the canvases and
        // controllers exist.
        InitializeFootstepsMarker();

        InitializeLineTexture();
        InitializeArrowLineTexture();
    }

    int collisionPauseFrameCount;
    CameraController.StandingAtCallback _onStandingAtFinished;
    bool _isStandingAt;

    /// <summary>
    /// A separate fixed pitch from the inspector field aerialPitch, which defaults to 90.
    /// </summary>
    const float defaultAerialPitch = 70;

    // Preview Scene Capture Settings
    public Vector2 screenCaptureAspectRatio;
    [Header("Preview Scene Capture Settings")]
    public bool baseOnWidth = true;
    public Vector3 prevPosition = Vector3.zero;
    public Vector3 prevRotation = Vector3.zero;

    public OnScreenKeyboard onScreenKeyboard;

    public bool hasViewChanged = false;
    public Dictionary<string, TransformMeta> imageReference;
    public string originalSceneFileName = "";

    public float w3dScaleFactor = 1f;
    /// <summary>
    /// Returns the scale factor of the first active 2D view, checked in this order: preview
    /// (active, or in a capture preview even while disabled), then sketch, then minimap, then
    /// area2D. If none is active it returns w3dScaleFactor. For example, with only the minimap
    /// enabled it returns minimap.scaleFactor.
    /// </summary>
    public float w2dScaleFactor {
        get {
            float factor = w3dScaleFactor;
            if (preview.isActiveAndEnabled || preview.isCapturePreview) {
                factor = preview.scaleFactor;
            } else if (sketch.isActiveAndEnabled) {
                factor = sketch.scaleFactor;
            } else if (minimap.isActiveAndEnabled) {
                factor = minimap.scaleFactor;
            } else if (MainSystem.area2D.isActiveAndEnabled) {
                factor = MainSystem.area2D.scaleFactor;
            }
            return factor;
        }
    }

    public string sceneFileName = "";
    public string sceneName = "";
    float isStillLookedAtTimer;

    public bool isAutoSave = false;

    /// <summary>
    /// Fetches and caches the GraphicRaycaster on newCanvas on the first read. draggableCanvasGr
    /// does the same for draggableUICanvas, using the backing fields declared below.
    /// </summary>
    public GraphicRaycaster newCanvasGr {
        get {
            return _newCanvasGr ?? (_newCanvasGr = newCanvas.GetComponent<GraphicRaycaster>()); 
        }
    }
    public GraphicRaycaster draggableCanvasGr {
        get {
            return _draggableCanvasGr ?? (_draggableCanvasGr = draggableUICanvas.GetComponent<GraphicRaycaster>());
        }
    }

    GraphicRaycaster _newCanvasGr;
    GraphicRaycaster _draggableCanvasGr;
}
