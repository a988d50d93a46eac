/*
 * Drives a bottom UI bar holding a minimap toggle, a room-photo toggle with a loader, a no-photos
 * panel and four hold-to-move arrow buttons. ShowRoom points a ScenePhotoReader at a room and, if
 * metadata is missing, loads it first through Initialize and OnDataInitialized. Photo results
 * reach OnGotRoomResultCallback, which feeds SetRoomPhotoNode. That method enables or disables the
 * room toggle and opens or closes the room view and no-photos panel. CloseFromAerialState saves
 * the toggle value and the next SetRoomPhotoNode restores it once. LateUpdate polls the arrow
 * buttons every frame and forwards at most one press to the registered listener.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class BottomUIController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake. The static SetAreaHolder methods dereference it, so calling them
    /// before any instance has woken throws a NullReferenceException.
    /// </summary>
    private static BottomUIController instance;

    public RectTransform areaHolder;
    public WallToggleViewModel WallToggleView => wallToggle;
    [SerializeField] private RoomUIViewModel roomController;
    [SerializeField] private WallToggleViewModel wallToggle;
    [SerializeField] private GameObject minimapViewHolder, noPhotosHolder, arrowHolder;
    [SerializeField] private APEXToggle minimapToggle, roomToggle;

    [SerializeField] private ContinuousButton leftButton, rightButton, forwardButton, downwardButton;
    [SerializeField] private Image roomPhotoLoader;

    [SerializeField] private CanvasGroup _areaHolderCanvasGroup;
    [SerializeField] private CanvasGroup _arrowHolderCanvasGroup;

    private IMoveArrowPressed moveArrowListener;

    /// <summary>
    /// Child index of the room toggle's icon Image. Awake only logs, and does not fail, when that
    /// child is not named "Icon".
    /// </summary>
    private const int ROOM_ICON_INDEX = 1;

    private bool IsRoomToggleOpen => roomToggle.isOn;
    /// <summary>
    /// Set by CloseFromAerialState and cleared by the next SetRoomPhotoNode, together with
    /// preAerialState, which holds the toggle value to restore.
    /// </summary>
    private bool isFromAerial;
    private bool preAerialState;
    /// <summary>
    /// Written only in SetRoomPhotoNode. It is true when the last node array was non-null and
    /// non-empty.
    /// </summary>
    private bool isPhotoAvailable;

    private Image roomToggleIcon;

    private ScenePhotoReader photoReader;

    public void Show(bool state) {
        gameObject.SetActive(state);
    }

    /// <summary>
    /// Applies the same inset to both the minimap UI RectTransform and areaHolder. For the right
    /// edge, pos.x 200 gives offsetMax (-200, 0), which pulls the right edge 200 units in. The left
    /// edge gets offsetMin (200, 0). The y of the changed corner is reset to 0.
    /// </summary>
    public static void SetAreaHolderWidth(Vector2 pos, bool isRight)
    {
        var mapTF = CameraController.self.minimap.uiHandler.transform as RectTransform;
        if (isRight)
        {
            mapTF.offsetMax = instance.areaHolder.offsetMax = new Vector2(pos.x * -1, 0);
        }
        else
        {
            mapTF.offsetMin = instance.areaHolder.offsetMin = new Vector2(pos.x, 0);
        }
    }

    /// <summary>
    /// Vertical counterpart of SetAreaHolderWidth. pos.y 50 with isTop gives offsetMax (0, -50),
    /// and otherwise offsetMin (0, 50). The x of that corner is reset to 0.
    /// </summary>
    public static void SetAreaHolderHeight(Vector2 pos, bool isTop)
    {
        var mapTF = CameraController.self.minimap.uiHandler.transform as RectTransform;
        if (isTop)
        {
            mapTF.offsetMax = instance.areaHolder.offsetMax = new Vector2(0, pos.y * -1);
        }
        else
        {
            mapTF.offsetMin = instance.areaHolder.offsetMin = new Vector2(0, pos.y);
        }
    }

    /// <summary>
    /// DOKill stops any running fill tween so repeated calls never stack loops. When on, the fill
    /// runs 0 to 1 over one second, yoyos forever and flips fillClockwise at each step end.
    /// </summary>
    private void ActivateLoader(bool state) {
        roomPhotoLoader.DOKill();
        roomPhotoLoader.gameObject.SetActive(state);
        Debug.Log("LOADER STATE: " + state);
        roomPhotoLoader.fillAmount = 0;
        if (state)
        {
            roomPhotoLoader.DOFillAmount(1, 1).SetLoops(-1, LoopType.Yoyo).OnStepComplete(() => {
                roomPhotoLoader.fillClockwise = !roomPhotoLoader.fillClockwise;
            }).SetEase(Ease.InOutQuad);
        }
    }

    private void Awake() {
        if (instance == null) instance = this;
        if (areaHolder == null) areaHolder = transform.Find("AreaHolder") as RectTransform;

        // Starts the area flush with its parent until the SetAreaHolder methods inset it.
        areaHolder.offsetMax = areaHolder.offsetMin = Vector3.zero;

        ApplyButtonTheme.ApplyDefaultToggleColor(minimapToggle);
        minimapToggle.RemoveNavigationMode();

        ApplyButtonTheme.ApplyDefaultToggleColor(roomToggle);
        roomToggle.RemoveNavigationMode();

        // Each ContinuousButton needs an APEXButton on the same GameObject. Otherwise GetComponent
        // returns null and the loop below throws.
        var left = leftButton.GetComponent<APEXButton>();
        var right = rightButton.GetComponent<APEXButton>();
        var forward = forwardButton.GetComponent<APEXButton>();
        var downward = downwardButton.GetComponent<APEXButton>();

        var allAPEXButtons = new APEXButton[] { left, right, forward, downward };
        foreach (var button in allAPEXButtons)
        {
            button.RemoveNavigationMode();
            ApplyButtonTheme.ApplyButtonColor(button);
            button.ForceStateUpdate(APEXSelectState.Normal);
        }

        roomToggleIcon = roomToggle.transform.GetChild(ROOM_ICON_INDEX).GetComponent<Image>();

        if (roomToggleIcon.name != "Icon")
            Utils.Log("Room Toggle Icon might have been change in the hierarchy");

        // Guarantees both canvas groups exist, so SetInteractable and
        // SetInteractableExcludingArrowButtons can write to them without null checks.
        _areaHolderCanvasGroup = areaHolder.GetComponent<CanvasGroup>();
        if (_areaHolderCanvasGroup == null) _areaHolderCanvasGroup = areaHolder.gameObject.AddComponent<CanvasGroup>();
            _arrowHolderCanvasGroup = arrowHolder.GetComponent<CanvasGroup>();
            if (_arrowHolderCanvasGroup == null)
                _arrowHolderCanvasGroup = arrowHolder.AddComponent<CanvasGroup>();
    }

    private void Start() {
        SetupRoomPhotoView();
        SetupMinimapView();
        SetupNoPhotoView();
    }

    private void DoDownloadingState() {
        ActivateLoader(true);
        DisableRoomToggle();
    }

    /// <summary>
    /// One ScenePhotoReader is shared with the room controller's panoramic elements. The
    /// full-screen viewer downloads through that same reader.
    /// </summary>
    private void SetupRoomPhotoView() {
        photoReader = roomController.panoramicElements.photoDownloader = new ScenePhotoReader();

        // Keeps the toggle unusable until SetRoomPhotoNode receives photos.
        DisableRoomToggle();
        roomToggle.onValueChanged.AddListener(state => {
            if (state) roomController.Open(true);
            else {
                roomController.Close();
                // Passing true hides the no-photos panel whenever the room view is closed by the
                // user.
                OpenCloseNoPhoto(true);
            }

            // A closed toggle with no photos is disabled again here.
            HandleDisableState();
        });
    }

    /// <summary>
    /// On success, requests icons for the room already chosen by SetRoom in ShowRoom. On failure,
    /// only the loader is hidden and the toggle stays disabled.
    /// </summary>
    private void OnDataInitialized(bool state) {
        Debug.Log("FINISHED STATE: " + state);
        if (state) photoReader.RequestIconPhotoNode(OnGotRoomResultCallback);
        else ActivateLoader(false);
    }

    private void OnGotRoomResultCallback(ScenePhotoReader.SceneRoomPhotoResult result)
    {
        // A null array counts as 0. Any empty result skips SetRoomPhotoNode and leaves the toggle
        // as the downloading state set it.
        int resultSize = result.photoNode != null ? result.photoNode.Length : 0;
        Debug.Log($"{result.resultCode} : {result.resultString} : {resultSize}");
        if (resultSize > 0) SetRoomPhotoNode(result.photoNode);
        ActivateLoader(false);
    }


    /// <summary>
    /// Waits one frame, then feeds six test nodes mixing JPG_NORMAL and JPG_360 through the normal
    /// SetRoomPhotoNode path.
    /// </summary>
    private IEnumerator WaitCreate()
    {
        yield return null;
        List<PhotoNode> nodes = new List<PhotoNode>();
        nodes.Add(QuickCreate("two", PhotoNode.TYPE.JPG_NORMAL));
        nodes.Add(QuickCreate("one", PhotoNode.TYPE.JPG_360));
        nodes.Add(QuickCreate("three", PhotoNode.TYPE.JPG_NORMAL));
        nodes.Add(QuickCreate("four", PhotoNode.TYPE.JPG_360));
        nodes.Add(QuickCreate("five", PhotoNode.TYPE.JPG_360));
        nodes.Add(QuickCreate("six", PhotoNode.TYPE.JPG_NORMAL));
        SetRoomPhotoNode(nodes.ToArray());
    }

    /// <summary>
    /// Builds a 1x1 ARGB32 photo node whose single child is a sprite node. The sprite is loaded
    /// from Resources at "TestPhotos/&lt;name&gt;", and Resources.Load returns null when no such
    /// asset exists.
    /// </summary>
    private PhotoNode QuickCreate(string name, PhotoNode.TYPE type)
    {
        var photoNode = PhotoNode.CreatePhotoNode(name, type, 1, 1, TextureFormat.ARGB32);

        Sprite sprite = Resources.Load<Sprite>("TestPhotos/" + name);
        var sNode = SpriteNode.CreateSpriteNode("sprite", sprite);

        photoNode.AddChild(sNode);
        return photoNode;
    }

    /// <summary>
    /// Destroys the placeholder holder before the minimap initializes against the toggle. Toggle
    /// changes are forwarded only while the camera has a storey.
    /// </summary>
    private void SetupMinimapView() {
        DestroyImmediate(minimapViewHolder);
        CameraController.self.minimap.Initialize(minimapToggle);
        minimapToggle.onValueChanged.AddListener(state => {
            if (CameraController.self.hasStorey) CameraController.self.minimap.DoMinimapToggle(state);
        });
    }


    private void SetupNoPhotoView() {
        noPhotosHolder.SetActive(false);
    }

    /// <summary>
    /// True shrinks the panel's X scale to 0 over 0.15 s and then deactivates it. False resets X to
    /// 0, activates the panel and grows it to 1.
    /// </summary>
    private void OpenCloseNoPhoto(bool hasPhoto) {
        if (hasPhoto) noPhotosHolder.transform.DOScaleX(0, 0.15f).OnComplete(() => {
            noPhotosHolder.SetActive(false);
        });
        else {
            noPhotosHolder.transform.localScale = new Vector3(0, 1, 1);
            noPhotosHolder.SetActive(true);
            noPhotosHolder.transform.DOScaleX(1, 0.15f);
        }
    }

    public void SetRoomImages(Sprite[] sprites) {
    }


    /// <summary>
    /// HandleFromAerialState runs before the toggle is re-enabled. Setting isOn fires the toggle
    /// listener when the value changes. Example: empty array with the toggle on: HandleDisableState
    /// returns early, then HandleNoPhotoPopState closes the room view and shows the no-photos
    /// panel.
    /// </summary>
    private void SetRoomPhotoNode(PhotoNode[] photoNode) {
        isPhotoAvailable = photoNode != null && photoNode.Length > 0;
        HandleFromAerialState();
        if (isPhotoAvailable) {
            roomController.PopulateRoomPhotos(photoNode);
            roomToggleIcon.color = Color.white;
            roomToggle.interactable = true;
        }

        HandleDisableState();
        HandleNoPhotoPopState();
    }

    /// <summary>
    /// preAerialState is captured before isOn is forced false. That assignment fires the listener,
    /// which closes the view and hides the no-photos panel.
    /// </summary>
    public void CloseFromAerialState()
    {
        photoReader.CancelAllRequest();
        ActivateLoader(false);
        isFromAerial = true;
        preAerialState = roomToggle.isOn;
        DisableRoomToggle();
        roomToggle.isOn = false;
        roomController.Close();
    }

    /// <summary>
    /// One-shot restore: the flag is cleared before isOn is set, so later calls do nothing.
    /// </summary>
    private void HandleFromAerialState()
    {
        if (!isFromAerial)
            return;
        isFromAerial = false;
        roomToggle.isOn = preAerialState;
    }

    /// <summary>
    /// Closes the room view and greys the icon, but leaves isOn unchanged.
    /// </summary>
    private void DisableRoomToggle() {
        roomController.Close();
        roomToggleIcon.color = roomToggle.colors.disabledColor;
        roomToggle.interactable = false;
    }

    private void HandleDisableState() {
        if (IsRoomToggleOpen) return;
        if (!isPhotoAvailable) DisableRoomToggle();
    }

    /// <summary>
    /// Acts only while the toggle is on. It syncs the room view and no-photos panel with photo
    /// availability.
    /// </summary>
    private void HandleNoPhotoPopState() {
        if (!IsRoomToggleOpen) return;
        if (!isPhotoAvailable) roomController.Close();
        else roomController.Open(true);
        OpenCloseNoPhoto(isPhotoAvailable);
    }

    /// <summary>
    /// A null room or an unknown room clears the photos and cancels requests. Missing metadata
    /// starts initialization first. A known room starts an icon download directly. SetRoom runs
    /// before these checks, so OnDataInitialized later requests this room.
    /// </summary>
    public void ShowRoom(ArchRoom room)
    {
        if (room == null)
        {
            Utils.Log("Photos: Unable to Select Room due to NULL room");
            ActivateLoader(false);
            SetRoomPhotoNode(null);
            photoReader.CancelAllRequest();
            return;
        }

        photoReader.SetRoom(room.name);

        if (!photoReader.HasMetadata)
        {
            photoReader.Initialize(this, OnDataInitialized);
            DoDownloadingState();
        }
        else if (!photoReader.HasRoom(room.name))
        {
            ActivateLoader(false);
            SetRoomPhotoNode(null);
            photoReader.CancelAllRequest();
            Utils.Log("Photos: Unable to Select Room due to No Room " + room.name);
        }
        else
        {
            DoDownloadingState();
            Utils.Log("Downloading room photos: " + room.name);
            ForceCloseRoomForDownload();
            photoReader.RequestIconPhotoNode(OnGotRoomResultCallback);
        }
    }

    private void ForceCloseRoomForDownload()
    {
        roomController.Close();
        OpenCloseNoPhoto(true);
    }

    public void SetMinimapToggleValueNoListener(bool flag)
    {
        minimapToggle.SetValue(flag);
    }

    /// <summary>
    /// Holds a single listener, so a later call replaces the earlier one. Passing null stops
    /// LateUpdate from forwarding presses.
    /// </summary>
    public void ListenToMovePress(IMoveArrowPressed moveArrowListener)
    {
        this.moveArrowListener = moveArrowListener;
    }
    
    /// <summary>
    /// With ignoreParentGroups false, the arrow group inherits interactable from parent canvas
    /// groups. The excluding variant sets it true, so the arrows keep their own setting whatever
    /// flag is. The setting persists until the other method is called.
    /// </summary>
    public void SetInteractable(bool flag)
    {
        _areaHolderCanvasGroup.interactable = flag;
        _arrowHolderCanvasGroup.ignoreParentGroups = false;
    }
    
    public void SetInteractableExcludingArrowButtons(bool flag)
    {
        _areaHolderCanvasGroup.interactable = flag;
        _arrowHolderCanvasGroup.ignoreParentGroups = true;
    }

    /// <summary>
    /// Checks run in the order forward, left, right, downward. Only the first held button is
    /// reported each frame, and it is reported again every frame while held.
    /// </summary>
    private void LateUpdate()
    {
        if(moveArrowListener == null)
            return;
        
        if (forwardButton.isPressing)
        {
            moveArrowListener.OnForwardPressed();
            return;
        }

        if (leftButton.isPressing)
        {
            moveArrowListener.OnLeftPressed();
            return;
        }

        if (rightButton.isPressing)
        {
            moveArrowListener.OnRightPressed();
            return;
        }
        
        if (downwardButton.isPressing)
        {
            moveArrowListener.OnDownwardPressed();
        }
    }
}
