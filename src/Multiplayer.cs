/*
 * Runs a Photon session and keeps the scene and undo history of every player in step with the
 * master client. It starts offline; StartMultiplayer requests an avatar, then connects, and the
 * room-list callback either joins the named room or creates it. A static map links network ids to
 * GameObjects, with ids taken from a shared counter or from a 100000-wide block per player.
 * Non-master clients send scene, action and undo events only to the master. The master checks each
 * event's state id, applies it, writes its own state id into the payload, passes it on to the
 * other players and confirms back to the sender, queueing incoming events while a scene downloads
 * or an undo action is open.
 */
using System.Collections;
using System.Collections.Generic;
using Photon;
using UnityEngine;
using System;
using System.Linq;

/* Core multiplayer script. */
public class Multiplayer : PunBehaviour {

  /// <summary>
  /// Values are cast to byte and used as Photon event codes; ProcessEvent matches the received byte
  /// against them, and codes it has no branch for are logged as unknown.
  /// </summary>
  public enum Event {
    NewScene = 0,
    LoadScene = 1,
    LoadSceneViaData = 2,
    Action = 3,
    ConfirmAction = 4,
    RejectAction = 5,
    UndoneAction = 6,
    UndoRedo = 7,
    ConfirmUndoRedo = 8,
    RejectUndoRedo = 9
  };

  public PhotonLogLevel photonLogLevel = PhotonLogLevel.Informational;
  public bool isPlayerTargetsShown = true;


  /// <summary>
  /// Zero means "no network id": GetNetId returns it for objects without a PhotonView, and SetNetId
  /// does nothing when given it.
  /// </summary>
  public const int NetIdUndefined = 0;
  /// <summary>
  /// Width of each player's id block, so a netId is playerId * 100000 + localId; player 3's ids
  /// start at 300000, and 300042 splits into player 3, local 42.
  /// </summary>
  private const int MaxIDsPerPlayer = 100000;

  /// <summary>
  /// Fixed view ids below firstNetId are kept for singleton views; Awake gives this component's own
  /// view 99, and the shared counter starts at 100 so it never hands these out.
  /// </summary>
  public const int UndoMultiplayerDelegatesNetId = 97;
  public const int PozyxNetId = 98;
  public const int MultiplayerNetId = 99;
  public const int firstNetId = 100;
 

  /// <summary>
  /// Set in Awake; the static methods and callbacks reach instance state such as playerPrefab and
  /// children through it.
  /// </summary>
  public static Multiplayer self = null;
  /// <summary>
  /// Becomes true in OnReceivedRoomListUpdate just before the join request and false on disconnect;
  /// SendEvent and SendActionEvent do nothing while it is false.
  /// </summary>
  public static bool isConnected = false;
  public static bool isInRoom = false;
  [HideInInspector]
  public UnityEngine.GameObject playerPrefab;
  public UnityEngine.GameObject targetPrefab;
  public UnityEngine.GameObject teleportPrefab;
  public static string localScene = null;
  public static string masterScene = null;

  /// <summary>
  /// Kept from StartMultiplayer so the room-list callback knows which room to look for and join,
  /// and so the disconnect notice can name the room.
  /// </summary>
  private static string targetRoomName;


  public static int nextNetId { get; private set; } = firstNetId;

  /// <summary>
  /// True whenever not connected, so a client working offline acts as master and takes the
  /// master-only branches.
  /// </summary>
  public static bool isMaster {
    get { return !isConnected || PhotonNetwork.player.IsMasterClient; }
  }


  /// <summary>
  /// Photon ID of the last player whose action or undo the master applied; the master still accepts
  /// a stale state id from this player, because their next change may be sent before the
  /// confirmation arrives.
  /// </summary>
  public int activePlayerId = -1;

  /// <summary>
  /// Network id to object lookup filled by SetNetId; it is static and shared by all instances.
  /// </summary>
  private static Dictionary<int, GameObject> idMap = new Dictionary<int, GameObject>();
  /// <summary>
  /// Set when this client refuses to create a room; OnDisconnectedFromPhoton then skips its notice
  /// and cleanup, so the warning popup is the only message the user sees.
  /// </summary>
  private static bool createRoomFailedFlag  = false;


  /// <summary>
  /// Starts in offline mode with its own view on the reserved id and no avatar, so StartMultiplayer
  /// must succeed before any player prefab is set.
  /// </summary>
  private void Awake() {
    self = this;

    PhotonNetwork.logLevel  = photonLogLevel;
    PhotonNetwork.offlineMode = true;

    photonView.viewID       = Multiplayer.MultiplayerNetId;

    RemovePlayer();
  }

  /* Do a local Utils.Log only if we're logging multiplayer. */
  public static void Log(string message) {
    if (CameraController.self.logMultiplayer != LogMultiplayer.None) Utils.Log(message);
  }

  /// <summary>
  /// Raised events reach OnEvent only while this component is enabled; OnDisable unsubscribes the
  /// same handler.
  /// </summary>
  public void OnEnable() {
    PhotonNetwork.OnEventCall += this.OnEvent;
  }

  public void OnDisable() {
    PhotonNetwork.OnEventCall -= this.OnEvent;
  }

  public delegate void OnJoinedRoomSuccess(bool success);
  /// <summary>
  /// Pending join result; each path that ends a join attempt calls it once and then clears it, so a
  /// second outcome cannot report again.
  /// </summary>
  private static OnJoinedRoomSuccess onJoinedRoomSuccess = null;

  /// <summary>
  /// Starts the chain OnRequestAvatarFinished, ConnectUsingSettings, OnReceivedRoomListUpdate,
  /// JoinOrCreateRoom and OnJoinedRoom; each step runs in a callback, so this method returns before
  /// any connection exists.
  /// </summary>
  public static void StartMultiplayer(string roomName, OnJoinedRoomSuccess onFinished = null) {
    AvatarHandler.RequestAvatar(OnRequestAvatarFinished, self);
    onJoinedRoomSuccess = onFinished;

    Log("Connecting to multiplayer");

    /* Set this to persist level editor databases. */
    PhotonNetwork.autoCleanUpPlayerObjects = false;

    targetRoomName = roomName;

    // Leaving offline mode here does not connect; the connect call waits in
    // OnRequestAvatarFinished until an avatar prefab is available.
    PhotonNetwork.offlineMode = false;
  }

  /// <summary>
  /// Connects only when the request succeeded and a prefab is present; otherwise it goes back to
  /// offline mode and reports false to the waiting join callback.
  /// </summary>
  private static void OnRequestAvatarFinished(bool state) {
    AvatarHandler avatarHandler            = new AvatarHandler();
    if (state && avatarHandler.AvatarPrefab != null) {
      self.playerPrefab = avatarHandler.AvatarPrefab;
      PhotonNetwork.ConnectUsingSettings("v1.0");
    } else {
      PhotonNetwork.offlineMode = true;
      if (onJoinedRoomSuccess != null) {
        onJoinedRoomSuccess(false);
        onJoinedRoomSuccess = null;
      }
    }
  }

  public void RemovePlayer() {
    if (playerPrefab != null) {
      playerPrefab = null;
    }
  }
  public delegate void OnLeaveMultiplayerSuccess(bool success);
  private static OnLeaveMultiplayerSuccess onLeaveMultiplayerSucces = null;

  /// <summary>
  /// Shows a confirmation popup and does nothing else until a button is pressed: Cancel reports
  /// false, and the leave button tears down the session and reports true.
  /// </summary>
  public static void LeaveMultiplayer(OnLeaveMultiplayerSuccess onSuccess = null) {
    onLeaveMultiplayerSucces = onSuccess;

    PopupUtility.PopupParameters popupParam = PopupUtility.CreateParameters();
    popupParam.headerTitle = "Hold On!";
    popupParam.description = "Leaving this property will remove you from this multiplayer session";
    popupParam.btn1Str = "Cancel";
    popupParam.btn1Method = delegate {
      if (onSuccess != null) {
        onLeaveMultiplayerSucces(false);
        onLeaveMultiplayerSucces = null;
      }
    };
    popupParam.btn2Str = MultiplayerConnectViewModel.leaveMultiplayerText;
    popupParam.btn2Width = 210;
    popupParam.btn2Method = delegate {
      // Player target markers are children of this object and are destroyed before the disconnect.
      foreach (Transform t in self.transform) {
        PlayerTarget pt = t.GetComponent<PlayerTarget>();
        if (pt != null) {
          pt.Destroy();
        }
      }

      PhotonNetwork.Disconnect();
      // A client that was viewing a loaded scene goes back to the load-scene browser; a new,
      // unsaved scene stays open.
      if (!MainSystem.shared.newSceneController.isNewScene) {
        CameraController.self.BrowseToLoadScene();
      }

      if (onSuccess != null) {
        onLeaveMultiplayerSucces(true);
        onLeaveMultiplayerSucces = null;
      }

      self.RemovePlayer();
    };
    PopupUtility.Show(popupParam);
  }

  public static void ShowWarningMessage(string warningMessage) {
    PopupUtility.PopupParameters popupParam = PopupUtility.CreateParameters();
    popupParam.headerTitle = "Hold On!";
    popupParam.description = warningMessage;
    popupParam.btn2Str = "Ok";
    PopupUtility.Show(popupParam);
  }

  public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
    Log("Failed to connect to multiplayer: " + cause);
  }

  public override void OnConnectionFail(DisconnectCause cause) {
    Log("Connection failed: " + cause);
  }

  public override void OnConnectedToMaster() {
    Log("Connected to master");
  }

  /// <summary>
  /// When room creation was refused, the disconnect was asked for by OnReceivedRoomListUpdate,
  /// which has already warned the user. In that case this handler returns early.
  /// </summary>
  public override void OnDisconnectedFromPhoton() {
    if (createRoomFailedFlag) {
      return;
    }

    NotificationController.ShowMultiplayerConnect("You have left multiplayer session " + Multiplayer.targetRoomName, false);

    Log("Disconnected from multiplayer");
    Utils.Log("OnDisconnectedFromPhoton()");
    isConnected = false;

    // Every child of this object is treated as a player marker and removed along with its
    // generated meshes.
    foreach (Transform child in this.gameObject.transform) {
      /* Reclaim the memory we wasted on an instantiated mesh or texture. */
      Utils.DestroyMeshes(child.gameObject);
      Destroy(child.gameObject);
    }
  }

  /// <summary>
  /// Only the master brings a newcomer up to date: it recreates each existing player marker for
  /// them, then sends the scene and the whole undo stack to that one player.
  /// </summary>
  public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
    Log("Player connected: " + newPlayer);
    NotificationController.ShowMultiplayerConnect(newPlayer + " has joined the session", true);

    if (isMaster) {
      Log("Master sends update to new player");

      foreach (Transform t in this.transform) {
        PlayerTarget ptc = t.GetComponent<PlayerTarget>();
        if (ptc != null) {
          ptc.InstantiateForOtherPlayer(newPlayer);
        }
      }

      SendLoadSceneEvent(CameraController.self.sceneFileName, true, newPlayer.ID);
    }
  }

  public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
    Log("Player disconnected: " + otherPlayer);
    NotificationController.ShowMultiplayerConnect(otherPlayer + " has left the session", false);

    // The leaving player's marker is looked up by their Photon ID and removed if present.
    PlayerTarget playerTarget = PlayerTarget.Find(otherPlayer.ID);
    if (playerTarget != null) {
      playerTarget.Destroy();
    }
  }

  public override void OnJoinedLobby() {
  }

  /// <summary>
  /// Decides between joining and creating. If the room is not listed, this client would create it,
  /// which is refused for a local file or when the undo history has moved from its oldest entry. In
  /// that case it disconnects, reports false and warns. Otherwise the undo history is cleared
  /// before creating. An existing room is joined whatever the local state.
  /// </summary>
  public override void OnReceivedRoomListUpdate() {
    if (!RoomExists(targetRoomName)) {
      if (CameraController.self.IsSceneLocal() || UndoAction.current != UndoAction.oldest) {
        createRoomFailedFlag = true;
        PhotonNetwork.Disconnect();
        PhotonNetwork.offlineMode = false;
        if (onJoinedRoomSuccess != null) {
          onJoinedRoomSuccess(false);
          onJoinedRoomSuccess = null;
        }

        string reason = "Cannot create a multiplayer session ";
        if (CameraController.self.IsSceneLocal()) {
          reason += "because property is a local file.";
        } else {
          reason += "because changes have been made to the scene.";
        }
        ShowWarningMessage(reason);
        return;
      }

      /* A new room is being created.  If we made some changes since we last joined the session,
        revert all those changes. */
      UndoAction.DeleteAll();
    }

    createRoomFailedFlag = false;

    Log("Joined multiplayer lobby");
    // Connected is set here, before the room is joined, so SendEvent works from this point.
    isConnected = true;

    RoomOptions roomOptions = new RoomOptions();
    roomOptions.IsVisible = true;
    PhotonNetwork.JoinOrCreateRoom(targetRoomName, roomOptions, TypedLobby.Default);
  }

  public override void OnJoinedRoom() {
    isInRoom = true;
    Log("Joined multiplayer room: " + PhotonNetwork.room.Name);
    PlayerTarget.InstantiateAndSend();

    // The first client in a new room becomes master, so being master right after joining means
    // this client created the session.
    string roomStatus = isMaster ? "created" : "joined";
    NotificationController.ShowMultiplayerConnect("You have " + roomStatus + " multiplayer session " + PhotonNetwork.room.Name, true);

    if (onJoinedRoomSuccess != null) {
      onJoinedRoomSuccess(true);
      onJoinedRoomSuccess = null;
    }
  }

  public override void OnPhotonJoinRoomFailed(object[] codeAndMsg) {
    isInRoom = false;
    Log("Failed to join room: " + codeAndMsg[0] + ", " + codeAndMsg[1]);

    if (onJoinedRoomSuccess != null) {
      onJoinedRoomSuccess(false);
      onJoinedRoomSuccess = null;
    }
  }

  public override void OnLeftRoom() {
    isInRoom = false;
    Log("Left room");
  }


  /* Call this whenver the idMap is cleared so that reference numbers start again. */
  public static void ResetNextNetId(bool sharedBetweenPlayers) {
    if (sharedBetweenPlayers) {
      nextNetId = Multiplayer.firstNetId;
    } else {
      int playerId = PhotonNetwork.player.ID;
      if (playerId <= 0) playerId = 1;
      nextNetId = playerId * MaxIDsPerPlayer;
    }
  }

  /// <summary>
  /// Integer division and remainder by the block width: 250017 gives player 2, local 50017; any id
  /// under 100000 gives player 0.
  /// </summary>
  public static void SeparateNetId(
    int netId, out int playerId, out int localId)
  {
    playerId = netId / MaxIDsPerPlayer;
    localId  = netId % MaxIDsPerPlayer;
  }

  /// <summary>
  /// Negative ids are printed unchanged, and player 0 is left out: 150 prints "150" and 200007
  /// prints "2-7".
  /// </summary>
  public static string NetIdToString(int netId)
  {
    if (netId < 0) return "" + netId;

    int playerId, localId;
    SeparateNetId(netId, out playerId, out localId);
    string s = "";
    if (playerId != 0) s += playerId + "-";
    return s + localId;
  }

  /// <summary>
  /// Post-increment returns the current counter and moves it on by one, so back-to-back calls from
  /// 100 give 100, 101 and so on.
  /// </summary>
  public static int AllocateLocalId() {
    int localId = nextNetId++;
    return localId;
  }

  /* Get the PhotonView ID as a string, or null if not defined. */
  public static string GetNetIdString(GameObject obj) {
    int netId = GetNetId(obj);
    if (netId == NetIdUndefined) return null;
    return NetIdToString(netId);
  }

  /// <summary>
  /// A null object or one without a PhotonView gives NetIdUndefined rather than throwing.
  /// </summary>
  public static int GetNetId(GameObject obj) {
    if (obj == null) return NetIdUndefined;

	  PhotonView photonView = obj.GetComponent <PhotonView>();
    if (photonView != null) return photonView.viewID;
    return NetIdUndefined;
  }

  /// <summary>
  /// The Equals(null) test uses UnityEngine.Object's overridden equality, which is true for a
  /// destroyed component. A duplicate id is logged and its old map entry replaced, so the object
  /// set last wins the lookup. A MissingReferenceException is ignored without logging.
  /// </summary>
  public static void SetNetId(GameObject obj, int netId) {
	  PhotonView photonView = obj.GetComponent <PhotonView>();
    if (photonView != null && !photonView.Equals(null)) {
      if (netId != NetIdUndefined) {
        try {
          if (idMap.ContainsKey(netId)) {
            Utils.LogError("SetNetId for " + obj.name + ": already got id " + netId);
            idMap.Remove(netId);
          }
          idMap.Add(netId, obj);
          photonView.viewID = netId;
        } catch (MissingReferenceException) {
        } catch (System.Exception ex) {
          Utils.LogError("SetNetId failed for " + obj.name + ", id " + netId
            + "\n  Error: " + ex);
        }
      }
    }
  }

  /// <summary>
  /// Only the map entry is removed; the view keeps its viewID.
  /// </summary>
  public static void RemoveNetId(GameObject obj) {
    PhotonView photonView = obj.GetComponent<PhotonView>();
    if (photonView != null && photonView.viewID != NetIdUndefined) {
      idMap.Remove(photonView.viewID);
    }
  }

  public static void ClearIdMap() {
    idMap.Clear();
  }

  /// <summary>
  /// Returns null for an id that was never registered or has been removed or cleared.
  /// </summary>
  public static GameObject Find(int netId) {
    GameObject found = null;
    idMap.TryGetValue(netId, out found);
    return found;
  }

  /* Like Find, but returns the transform of the object found, or null. */
  public static Transform FindTransform(int netId) {
    GameObject found = Find(netId);
    if (found == null) return null;
    return found.transform;
  }

  /// <summary>
  /// Does nothing outside a room or when the view is already ours. Otherwise any ObjectInfo on the
  /// object is told it is losing ownership before Photon's request is sent.
  /// </summary>
  public static void RequestOwnership(GameObject obj) {
    if (!isInRoom) return;
    PhotonView photonView = obj.GetComponent<PhotonView>();
    if (photonView != null && !photonView.isMine) {
      Log("RequestOwnership for " + obj.name);
      ObjectInfo info = obj.GetComponent<ObjectInfo> ();
      if (info != null)
        info.SendLostOwnership ();
      photonView.RequestOwnership();
    }
  }

  /// <summary>
  /// Searches the room list Photon keeps from the lobby, so the result is only as current as the
  /// last OnReceivedRoomListUpdate.
  /// </summary>
  public static bool RoomExists(string roomName) {
    RoomInfo[] infos = PhotonNetwork.GetRoomList();
    for (int i = 0; i < infos.Length; ++i) {
      if (infos[i].Name == roomName) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Creates the marker for another player from the values sent over the RPC and adds it to the
  /// minimap.
  /// </summary>
  [PunRPC]
  public void OnInstantiatePlayer(int netId, int targetPlayerId, bool aerial, string storeyShortName, PhotonMessageInfo info) {
    PlayerTarget pt = PlayerTarget.Instantiate(netId, targetPlayerId, aerial, storeyShortName);
    CameraController.self.minimap.AddMultiplayerUser(pt);
  }

  /// <summary>
  /// A viewId of -1 means a new local id is allocated; any other value is used as given. Objects
  /// without a PhotonView are returned without an id.
  /// </summary>
  public static GameObject Instantiate (GameObject prefab, string name = null,
    Transform parent = null, int viewId = -1)
  {
    GameObject obj = Instantiate (prefab, parent);
    if (obj == null)
      return null;
    if (!String.IsNullOrEmpty (name))
      obj.name = name;
    if (obj.GetComponent<PhotonView> () != null) {
    SetNetId (obj,
      viewId == -1 ? AllocateLocalId() : viewId);
    }
    return obj;
  }

  /// <summary>
  /// Payload layout is the scene file string followed by the int state id; an empty or null file
  /// name gives null, and SendLoadSceneEvent then sends nothing.
  /// </summary>
  public static byte[] ToLoadSceneData (string sceneFile, int stateId)
  {
    if (string.IsNullOrEmpty (sceneFile))
      return null;
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartSave (null, -1)) {
      Utils.LogError ("ToLoadSceneData: failed to open stream");
      return null;
    }
    streamer.WriteString (sceneFile);
    streamer.WriteInt (stateId);
    return streamer.Close ();
  }

  /// <summary>
  /// Besides decoding, it returns stateIdPos, the byte offset of the state id, so the master can
  /// overwrite that int in place with ApexStreamer.ReplaceInt. On failure the outputs keep their
  /// defaults: no file, the local state id, position -1.
  /// </summary>
  public static bool FromLoadSceneData (ref byte[] data,
  out string sceneFile, out int stateId, out int stateIdPos)
  {
    sceneFile = null;
    stateId = UndoAction.stateId;
    stateIdPos = -1;
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartLoad (ref data, "LoadSceneData data")) {
      Utils.LogError ("FromLoadSceneData: failed to open stream");
      return false;
    }
    sceneFile = streamer.ReadString ("sceneFile");
    stateId   = streamer.ReadInt ("stateId");
    stateIdPos = streamer.position      // got position after ReadInt
      - sizeof(int);             // because stateId not updated in data []
    return true;
  }

  /// <summary>
  /// Payload layout is the undo flag followed by the int state id, read back in that order by
  /// FromUndoRedoData.
  /// </summary>
  public static byte[] ToUndoRedoData (bool isUndo, int stateId)
  {
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartSave (null, -1)) {
      Utils.LogError ("ToUndoRedoData: failed to open stream");
      return null;
    }
    streamer.WriteBool (isUndo);
    streamer.WriteInt (stateId);
    return streamer.Close ();
  }

  public static bool FromUndoRedoData (ref byte[] data, out bool isUndo,
    out int stateId, out int stateIdPos)
  {
    isUndo = true;
    stateId = UndoAction.stateId;
    stateIdPos = -1;
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartLoad (ref data, "UndoRedoData data")) {
      Utils.LogError ("FromUndoRedoData: failed to open stream");
      return false;
    }
    isUndo          = streamer.ReadBool ("isUndo");
    stateId         = streamer.ReadInt ("stateId");
    stateIdPos = streamer.position      // got position after ReadInt
      - sizeof(int);             // because stateId not updated in data []
    return true;
  }

  /// <summary>
  /// Sends the scene first, then, on the master when asked, replays the undo stack from oldest to
  /// newest so the receiver rebuilds the same history. Actions from current onward are marked
  /// undone so they are recorded but not run, and the replay stops at current while an undo action
  /// is still open.
  /// </summary>
  public static void SendLoadSceneEvent (
    string fileName, bool includeUndoStack = false, int singleReceiver = -1,
      int excludeSingleReceiver = -1)
  {
    if (!Multiplayer.isConnected) return;
    byte[] data = Multiplayer.ToLoadSceneData (fileName, UndoAction.stateId);
    if (data == null) return;
    Multiplayer.SendEvent (Event.LoadScene, data, singleReceiver, excludeSingleReceiver);

    if (includeUndoStack && isMaster) {
      /* Send the current undo stack. */
      bool alreadyUndone = false;
      // With a stack A, B, C and current B: A goes as Action, then B and C go as UndoneAction.
      for (UndoAction action = UndoAction.oldest; action != null; action = action.newer) {
        if (action == UndoAction.current) {
          if (UndoAction.isOpen) break;
          /* Flag the rest of the undo stack as undone. */
          alreadyUndone = true;
        }
        SendActionEvent (action, alreadyUndone, singleReceiver, excludeSingleReceiver);
      }
    }
  }

  /// <summary>
  /// The undone flag decides both the reverse flag written into the action and the event code, so
  /// receivers know whether to execute it.
  /// </summary>
  public static void SendActionEvent (UndoAction action, bool alreadyUndone,
    int singleReceiver = -1, int excludeSingleReceiver = -1)
  {
    if (!Multiplayer.isConnected || action == null) return;
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartSave (null, -1)) {
      Utils.LogError ("Multiplayer.SendActionEvent: failed to open stream");
      return;
    }
    /* If alreadyUndone is true, then this action is already undone so it is
       sent with reverse = false so that it does not execute.  Otherwise, it
       is executed. */
    action.WriteAction (streamer, !alreadyUndone);
    byte[] data = streamer.Close ();

    if (alreadyUndone)
      SendEvent (Event.UndoneAction, data, singleReceiver, excludeSingleReceiver);
    else
      SendEvent (Event.Action, data, singleReceiver, excludeSingleReceiver);
  }

  /// <summary>
  /// Clients send only to the master, and the master sends to all others. A singleReceiver replaces
  /// that group with one target. An excluded receiver turns into an explicit list of every other
  /// player, and nothing is sent if that list would be empty.
  /// </summary>
  public static void SendEvent (Event eventCode, object content,
    int singleReceiver = -1, int excludeSingleReceiver = -1)
  {
    if (!Multiplayer.isConnected)
      return;
    bool reliable = true;
    var local = new RaiseEventOptions();
    if (isMaster)
      local.Receivers = ReceiverGroup.Others;
    else
      local.Receivers = ReceiverGroup.MasterClient;
    if (singleReceiver >= 0)
      local.TargetActors = new int[] {singleReceiver};
    else if (excludeSingleReceiver >= 0) {
      /* Exclude excludeSingleReceiver, otherwise send to everyone. */
      var players = PhotonNetwork.otherPlayers;

      // The first pass only counts, so the array can be sized exactly: others 2, 3 and 4 with 3
      // excluded gives the targets [2, 4].
      int numberOfReceivers = 0;
      for (int i = 0; i < players.Length; ++ i) {
        if (players[i].ID != excludeSingleReceiver)
          ++numberOfReceivers;
      }

      if (numberOfReceivers == 0)
        return;

      int[] receivers = new int[numberOfReceivers];
      numberOfReceivers = 0;
      for (int i = 0; i < players.Length; ++ i) {
        if (players[i].ID != excludeSingleReceiver)
          receivers[numberOfReceivers++] = players[i].ID;
      }

      local.TargetActors = receivers;
    }

    // Builds a readable routing summary only when multiplayer logging is on; the explicit list
    // printed is the one built above.
    if (CameraController.self.logMultiplayer != LogMultiplayer.None) {
      string s = "SendEvent: " + eventCode + ", send to ";
      if (singleReceiver >= 0)
        s += "player " + singleReceiver;
      else if (excludeSingleReceiver >= 0) {
        s += "all but player " + excludeSingleReceiver + ": [";
        for (int i = 0; i < local.TargetActors.Length; ++i) {
          if (i > 0)
            s += ",";
          s += local.TargetActors[i];
        }
        s += "]";
      }
      else if (local.Receivers == ReceiverGroup.Others)
        s += "all others";
      else if (local.Receivers == ReceiverGroup.MasterClient)
        s += "master";
      else
        s += "UNKNOWN";
      Utils.Log(s);
    }

    // Events go as reliable, so Photon resends them and keeps their order.
    bool raiseSuccess = PhotonNetwork.RaiseEvent((byte)eventCode, content, reliable, local);
    if (!raiseSuccess)
      Utils.LogError("SendEvent: RaiseEvent failed");
  }

  /// <summary>
  /// Events held back by ProcessEvent, replayed oldest first by FlushEventQueue.
  /// </summary>
  Queue<PhotonEvent> eventQueue = new Queue<PhotonEvent>();
  /// <summary>
  /// Replays with isFlushing set, so the dequeued event is not put behind itself. It stops, leaving
  /// the rest queued, if a scene download starts again partway through.
  /// </summary>
  public void FlushEventQueue() {
    while (eventQueue.Count > 0) {
      if (CameraController.self.isDownloadingScene)
        return;
      PhotonEvent e = eventQueue.Dequeue();
      ProcessEvent (e.code, ref e.content, e.senderId, true);
    }
  }

  /// <summary>
  /// The master accepts events from anyone; other clients drop any event not from the current
  /// master, including when no master is known.
  /// </summary>
  public void OnEvent (byte eventCode, object content, int senderId) {
    /* Other players only send to the master; everyone else only takes events from the master. */
    if (!isMaster && (PhotonNetwork.masterClient == null ||
          senderId != PhotonNetwork.masterClient.ID)) {
      Utils.LogWarning ("OnEvent: ignored event " + eventCode + " from " + senderId +
        " because sender is not the master");
      return;
    }
    ProcessEvent (eventCode, ref content, senderId, false);
  }

  /// <summary>
  /// The three queue checks keep events in arrival order. A new event waits behind any already
  /// queued, and also while a scene downloads or an undo action is open, since applying it then
  /// would interleave with that work.
  /// </summary>
  public void ProcessEvent (byte eventCode, ref object content, int senderId,
    bool isFlushing)
  {
    if (!isFlushing && eventQueue.Count > 0) {
      Log ("OnEvent: queued event " + eventCode + " from  " + senderId +
        " because queue not empty");
      eventQueue.Enqueue (new PhotonEvent (eventCode, ref content, senderId));
      return;
    }
    if (CameraController.self.isDownloadingScene) {
      Log ("OnEvent: queued event " + eventCode + " from  " + senderId +
        " because scene is downloading");
      eventQueue.Enqueue (new PhotonEvent (eventCode, ref content, senderId));
      return;
    }
    if (UndoAction.isOpen) {
      Log ("OnEvent: queued event " + eventCode + " from  " + senderId +
        " because an undo action is open");
      eventQueue.Enqueue (new PhotonEvent (eventCode, ref content, senderId));
      return;
    }
    if (eventCode == (byte)Event.NewScene) {
      OnNewSceneEvent (content, senderId);
    } else if (eventCode == (byte)Event.LoadScene) {
      OnLoadSceneEvent (content, senderId);
    } else if (eventCode == (byte)Event.Action) {
      OnActionEvent (content, senderId, false);
    } else if (eventCode == (byte)Event.UndoneAction) {
      OnActionEvent (content, senderId, true);
    } else if (eventCode == (byte)Event.ConfirmAction) {
      OnConfirmActionEvent (content, senderId);
    } else if (eventCode == (byte)Event.UndoRedo) {
      OnUndoRedoEvent (content, senderId);
    } else if (eventCode == (byte)Event.ConfirmUndoRedo) {
      OnConfirmUndoRedoEvent (content, senderId);
	}
    else {
      Utils.LogError("OnEvent: received unknown event " + (Event)eventCode + " (" + eventCode + ")");
    }
  }

  /// <summary>
  /// Every receiver starts a fresh scene, but only non-masters take the sent state id; the master
  /// keeps its own.
  /// </summary>
  private void OnNewSceneEvent (object content, int senderId) {
    int sentStateId = (int)content;
    Log ("OnNewSceneEvent: sentStateId " + sentStateId);
    CameraController.self.StartNewScene (false);
    if (!Multiplayer.isMaster) {
      UndoAction.stateId = sentStateId;
    }
  }

  /// <summary>
  /// Events that fail to decode are dropped. Otherwise the scene is loaded and non-masters adopt
  /// the master's state id.
  /// </summary>
  private void OnLoadSceneEvent (object content, int senderId) {
    byte[] data = (byte[])content;
    string sceneFile;
    int sentStateId, stateIdPos;
    if (!Multiplayer.FromLoadSceneData (
      ref data, out sceneFile, out sentStateId, out stateIdPos))
      return;

    Log ("OnLoadSceneEvent: received scene " + sceneFile + ", sentStateId "
      + sentStateId + ", local stateId " + UndoAction.stateId);

    CameraController.self.LoadSceneCB (sceneFile, false, "", false);
    if (!Multiplayer.isMaster) {
      UndoAction.stateId = sentStateId;
    }
  }

  /// <summary>
  /// Applies one received undo action. For an undone action, current is set to null while it is
  /// read and restored afterwards, and it is never redone.
  /// </summary>
  private void OnActionEvent (object content, int senderId, bool isUndone) {
    byte[] data = (byte[])content;

    /* Get the reverse flag, stateId, position before changing the details. */
    ApexStreamer streamer = new ApexStreamer();
    if (!streamer.StartLoad (ref data, "Multiplayer data")) {
      Utils.LogError("OnReceiveData: failed to open stream");
      return;
    }

    Log ("OnActionEvent: received " + data.Length + " bytes");

    UndoAction savedCurrent = UndoAction.current;
    if (isUndone) {
      UndoAction.current = null;
    }

    int sentStateId, stateIdPos;
    UndoAction changes = UndoAction.ReadAction (streamer, out sentStateId, out stateIdPos);
    streamer.Close ();
    streamer = null;

    if (changes == null) {
      if (isUndone) {
        UndoAction.current = savedCurrent;
      }
      return;
    }

    Log (" OnActionEvent: action has " + changes.numNodes + " nodes");
    if (CameraController.self.logMultiplayer == LogMultiplayer.Full) {
      Multiplayer.Log (">>Received data");
      changes.LogOne (false, true);
    }

    // The master rejects a change made against an older state unless it came from the player it
    // last accepted from. With master state 10, a change from player 2 tagged 9 is dropped when
    // player 5 was last active, but applied when player 2 was.
    if (Multiplayer.isMaster && sentStateId != UndoAction.stateId &&
            senderId != activePlayerId) {
      Utils.LogWarning ("Master rejects data: state " + UndoAction.stateId +
        ", sentState " + sentStateId +
        ", sender " + senderId +
        ", activePlayer " + activePlayerId);
      changes.Delete();
      return;
    }

    if (isUndone) {
      // This just logs the action so revert back to current
      UndoAction.current = savedCurrent;
    } else {
      // Redoing the received action can change activePlayerId, so it is saved before DoRedo and
      // put back afterwards.
      int savedActivePlayer = activePlayerId;
      UndoAction.current = changes;
      UndoAction.DoRedo();

      // Restore the savedActivePlayer since actions in UndoAction
      // modify the activePlayerId to the creator of the changes.
      activePlayerId = savedActivePlayer;
    }

    // The master writes its new state id into the unchanged payload and records the sender as
    // active. It relays the action to everyone except the sender and confirms to the sender alone
    // with that state id.
    if (Multiplayer.isMaster) {
      ApexStreamer.ReplaceInt (ref data, stateIdPos, UndoAction.stateId);
      activePlayerId = senderId;
      Multiplayer.SendEvent (Event.Action, data, -1, senderId);
      Multiplayer.SendEvent (Event.ConfirmAction, UndoAction.stateId, senderId);
    } else {
      // A non-master takes the state id the master stamped into the relayed payload.
      UndoAction.stateId = sentStateId;
    }
  }

  /// <summary>
  /// Confirmation sent by the master to the player whose change it accepted; only non-masters adopt
  /// the state id.
  /// </summary>
  private void OnConfirmActionEvent (object content, int senderId) {
    int sentStateId = (int)content;
    Log ("OnConfirmActionEvent: sentStateId " + sentStateId);
    if (!Multiplayer.isMaster) {
      UndoAction.stateId = sentStateId;
    }
  }

  /// <summary>
  /// Same pattern as OnActionEvent for an undo or redo step: decode, check the state id on the
  /// master, apply, then relay and confirm on the master or adopt the state id on a client.
  /// </summary>
  private void OnUndoRedoEvent (object content, int senderId) {
    byte[] data = (byte[])content;
    bool isUndo;
    int sentStateId, stateIdPos;
    if (!Multiplayer.FromUndoRedoData (
      ref data, out isUndo, out sentStateId, out stateIdPos))
      return;

    Log ("OnUndoRedoEvent: received undo " + isUndo.ToString() + ", sentStateId " + sentStateId +
      ", local stateId " + UndoAction.stateId);
    if (Multiplayer.isMaster && sentStateId != UndoAction.stateId &&
            senderId != activePlayerId) {
      Utils.LogWarning ("Master rejects UndoRedo: state " + UndoAction.stateId +
        ", sentState " + sentStateId +
        ", sender " + senderId +
        ", activePlayer " + activePlayerId);
      return;
    }

    UndoAction.DoUndoRedo (isUndo);
    // Recorded on every client, not only the master, so any of them knows who changed the scene
    // last.
    activePlayerId = senderId;

    if (Multiplayer.isMaster) {
      ApexStreamer.ReplaceInt (ref data, stateIdPos, UndoAction.stateId);
      activePlayerId = senderId;
      Multiplayer.SendEvent (Event.UndoRedo, data, -1, senderId);
      Multiplayer.SendEvent (Event.ConfirmUndoRedo, UndoAction.stateId, senderId);
    } else {
      UndoAction.stateId = sentStateId;
    }
  }

  private void OnConfirmUndoRedoEvent (object content, int senderId) {
    int sentStateId = (int)content;
    Log ("OnConfirmUndoRedoEvent: sentStateId " + sentStateId);
    if (!Multiplayer.isMaster) {
      UndoAction.stateId = sentStateId;
    }
  }

  /// <summary>
  /// Every child of this object is a player marker, so toggling the children shows or hides all
  /// markers at once.
  /// </summary>
  public void ShowPlayerTargets(bool show) {
    foreach (Transform child in this.gameObject.transform) {
      child.gameObject.SetActive(show);
    }
    isPlayerTargetsShown = show;
  }

  /* For testing, show the network id labels on objects. */
  void Update() {
    if (!CameraController.self.showAllIds)
      return;

    Transform building = CameraController.self.building.transform;
    Transform ot = building;
    while ((ot = Utils.NextInTree(ot, building, true)) != null) {
      string s = GetNetIdString(ot.gameObject);
      if (s != null) {
        if (ot.GetComponent<Wall>() != null)
          s = "W:" + s;
        else if (ot.GetComponent<WallSide>() != null)
          s = "WS:" + s;
        else if (ot.GetComponent<ArchRoom>() != null)
          s = "F:" + s;
        else if (ot.CompareTag("Ceiling"))
          s = "Ceil:" + s;
        else if (ot.GetComponent<ObjectInfo>() != null)
          s = "O:" + s;
        else if (ot.GetComponent<Door>() != null)
          s = "D:" + s;
        else if (ot.GetComponent<Window>() != null)
          s = "Win:" + s;
        else if (ot.GetComponent<EmptyOpening>() != null)
          s = "Empty:" + s;
        else {
          SkirtingObj so = ot.GetComponent<SkirtingObj>();
          if (so != null) {
            if (so.skirting.type == ProfileType.SKIRTING)
              s = "Skirt:" + s;
            else if (so.skirting.type == ProfileType.CORNICE)
              s = "Corn:" + s;
            else if (so.skirting.type == ProfileType.SILL)
              s = "Sill:" + s;
            else if (so.skirting.type == ProfileType.APRON)
              s = "Apron:" + s;
            else
              s = "Arch:" + s;
          }
        }

        Utils.DebugDrawText(Utils.GetObjectCentre(ot.gameObject), s);
      }
    }
  }

  /// <summary>
  /// Writes every PhotonView id with its object path. Sorting puts equal ids next to each other, so
  /// comparing the text before the first colon of neighbouring lines finds duplicates: "3-42: A"
  /// followed by "3-42: B" is flagged.
  /// </summary>
  public static void LogAllIds() {
    Utils.Log("");
    Utils.Log("All network ids");

    /* Scan the scene database so we log everything. */
    Transform building = CameraController.self.building.transform;
    Transform ot = building;
    List<string> log = new List<string>();
    while ((ot = Utils.NextInTree(ot, building, true)) != null) {
      PhotonView pv = ot.GetComponent<PhotonView>();
      if (pv != null) {
        log.Add(NetIdToString (pv.viewID) + ": " + Utils.GetObjectPath(ot.gameObject));
      }
    }
    log.Sort();

    for (int i = 0; i < log.Count; ++i) {
      if (i > 0 && log [i].Substring (0, log [i].IndexOf (':')) ==
        log [i - 1].Substring (0, log [i - 1].IndexOf (':')))
        Utils.Log ("  DUPLICATE FOUND!");
      Utils.Log (log [i]);
    }
  }
}

/// <summary>
/// Holds a received event that ProcessEvent deferred, keeping its code, payload and sender for
/// FlushEventQueue.
/// </summary>
public class PhotonEvent {
  public byte code;
  public object content;
  public int senderId;

  public PhotonEvent (byte code, ref object content, int senderId) {
    this.code      = code;
    this.content   = content;
    this.senderId  = senderId;
  }
}
