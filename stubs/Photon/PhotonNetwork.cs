// Stand-in for Photon PUN 1 classic: PhotonNetwork, an in-process game server with this machine's one player.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum PhotonLogLevel { ErrorsOnly, Informational }

public enum DisconnectCause { }

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum ReceiverGroup { Others = 0, All = 1, MasterClient = 2 }

public class RaiseEventOptions
{
    public ReceiverGroup Receivers;
    public int[] TargetActors;
}

public class RoomOptions
{
    public bool IsVisible = true;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>A room on the server. PhotonNetwork.room is one of these (the app has its own Room class).</summary>
public class RoomInfo
{
    public string Name { get; internal set; }
    public bool IsVisible { get; internal set; }
    public int PlayerCount { get; internal set; }

    public override string ToString()
    {
        return "Room: '" + Name + "' " + (IsVisible ? "visible" : "hidden") + ", " + PlayerCount + " player(s)";
    }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }

    internal PhotonPlayer(int id)
    {
        ID = id;
    }

    public bool IsMasterClient
    {
        get { return PhotonNetwork.masterClient != null && PhotonNetwork.masterClient.ID == ID; }
    }

    internal static PhotonPlayer Find(int id)
    {
        return id == PhotonNetwork.player.ID && PhotonNetwork.inRoom ? PhotonNetwork.player : null;
    }

    public override string ToString()
    {
        return "#" + ID.ToString("00") + (IsMasterClient ? " (master)" : "");
    }
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Called for each event RaiseEvent sends to this player.</summary>
    public static EventCallback OnEventCall;

    /// <summary>
    /// Neither setting is read anywhere in this stub. In PUN the log level sets how much the
    /// network layer logs, and autoCleanUpPlayerObjects removes a leaving player's instantiated
    /// objects.
    /// </summary>
    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static bool autoCleanUpPlayerObjects = true;

    enum State { Disconnected, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined }

    static State state = State.Disconnected;
    static bool offline;
    static RoomInfo currentRoom;
    static RoomInfo offlineRoom;
    static int masterClientId;
    static readonly List<RoomInfo> serverRooms = new List<RoomInfo>();

    /// <summary>This machine's player: ID -1 until it is in a room (1 in offline mode).</summary>
    public static readonly PhotonPlayer player = new PhotonPlayer(-1);

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            offline = value;
            offlineRoom = null;
            if (value)
            {
                player.ID = 1;
                masterClientId = 1;
            }
            else
            {
                player.ID = -1;
                masterClientId = 0;
            }
        }
    }

    public static bool connected
    {
        get { return offline || (state != State.Disconnected && state != State.Connecting); }
    }

    public static bool inRoom { get { return room != null; } }

    public static RoomInfo room
    {
        get { return offline ? offlineRoom : (state == State.Joined ? currentRoom : null); }
    }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (offline) return player;
            return inRoom && masterClientId == player.ID ? player : null;
        }
    }

    public static bool isMasterClient
    {
        get { return offline || (inRoom && masterClientId == player.ID); }
    }

    /// <summary>Nobody else plays on this server.</summary>
    public static PhotonPlayer[] otherPlayers { get { return new PhotonPlayer[0]; } }

    /// <summary>Connects to the server here; the callbacks follow over the next frames, as the network's would:
    /// OnConnectedToMaster, OnJoinedLobby, OnReceivedRoomListUpdate.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        // No server is contacted and gameVersion is ignored. The state steps through the
        // connection over the next three frames, one posted step per PhotonHandler.Update, and
        // always ends in the lobby. PUN connects to the configured server and joins the lobby only
        // when autoJoinLobby is on.
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        if (offline)
        {
            offlineMode = false;
            Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
        }
        state = State.Connecting;
        PhotonHandler.Post(() =>
        {
            if (state != State.Connecting) return;
            state = State.ConnectedToMaster;
            PhotonHandler.SendToBehaviours(b => b.OnConnectedToMaster());
            PhotonHandler.Post(() =>
            {
                if (state != State.ConnectedToMaster) return;
                state = State.JoinedLobby;
                PhotonHandler.SendToBehaviours(b => b.OnJoinedLobby());
                PhotonHandler.Post(() =>
                {
                    if (state != State.JoinedLobby) return;
                    PhotonHandler.SendToBehaviours(b => b.OnReceivedRoomListUpdate());
                });
            });
        });
        return true;
    }

    /// <summary>The rooms open on the server, as the lobby lists them.</summary>
    public static RoomInfo[] GetRoomList()
    {
        // Only rooms that this process created are kept in serverRooms, so no other client's room
        // is ever listed. PUN lists the visible rooms that the lobby reports.
        if (offline || state != State.JoinedLobby) return new RoomInfo[0];
        return serverRooms.FindAll(r => r.IsVisible && r.PlayerCount > 0).ToArray();
    }

    /// <summary>Joins the named room, making it (with this player as master client) when it doesn't exist.</summary>
    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offline)
        {
            if (offlineRoom != null)
            {
                Debug.LogError("JoinOrCreateRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            offlineRoom = MakeRoom(roomName, roomOptions);
            PhotonHandler.Post(() => PhotonHandler.SendToBehaviours(b => b.OnJoinedRoom()));
            return true;
        }
        if (state != State.ConnectedToMaster && state != State.JoinedLobby)
        {
            Debug.LogError("JoinOrCreateRoom failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
            return false;
        }
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinOrCreateRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        state = State.Joining;
        PhotonHandler.Post(() =>
        {
            if (state != State.Joining) return;
            // The typedLobby argument is ignored, and RoomOptions carries only IsVisible. The
            // joining player's actor number is set to the room's new player count, and that player
            // is made master client.
            RoomInfo r = serverRooms.Find(x => x.Name == roomName);
            if (r == null)
            {
                r = MakeRoom(roomName, roomOptions);
                serverRooms.Add(r);
            }
            r.PlayerCount++;
            currentRoom = r;
            player.ID = r.PlayerCount;
            masterClientId = player.ID;
            state = State.Joined;
            PhotonHandler.SendToBehaviours(b => b.OnJoinedRoom());
        });
        return true;
    }

    static RoomInfo MakeRoom(string roomName, RoomOptions options)
    {
        return new RoomInfo
        {
            Name = roomName,
            IsVisible = options == null || options.IsVisible,
        };
    }

    /// <summary>Leaves the room and the server (or offline mode); OnLeftRoom and OnDisconnectedFromPhoton follow.</summary>
    public static void Disconnect()
    {
        if (offline)
        {
            bool wasInRoom = offlineRoom != null;
            offlineMode = false;
            PhotonHandler.Post(() =>
            {
                if (wasInRoom) PhotonHandler.SendToBehaviours(b => b.OnLeftRoom());
                PhotonHandler.SendToBehaviours(b => b.OnDisconnectedFromPhoton());
            });
            return;
        }
        if (state == State.Disconnected) return;
        bool leftRoom = state == State.Joined;
        LeaveServerRoom();
        state = State.Disconnected;
        player.ID = -1;
        masterClientId = 0;
        PhotonHandler.Post(() =>
        {
            if (leftRoom) PhotonHandler.SendToBehaviours(b => b.OnLeftRoom());
            PhotonHandler.SendToBehaviours(b => b.OnDisconnectedFromPhoton());
        });
    }

    static void LeaveServerRoom()
    {
        if (currentRoom == null) return;
        currentRoom.PlayerCount--;
        if (currentRoom.PlayerCount <= 0) serverRooms.Remove(currentRoom);
        currentRoom = null;
    }

    /// <summary>Sends an event to the receivers named in the options. The only player here gets it (on a later
    /// frame, through the server) when the options take in All, or MasterClient while master, or its own ID.</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (!inRoom || eventCode >= 200)
        {
            Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room and the eventCode must be less than 200 (0..199).");
            return false;
        }
        if (options == null) options = new RaiseEventOptions();
        bool toMe;
        if (options.TargetActors != null)
            toMe = Array.IndexOf(options.TargetActors, player.ID) >= 0;
        else if (options.Receivers == ReceiverGroup.All)
            toMe = true;
        else if (options.Receivers == ReceiverGroup.MasterClient)
            toMe = isMasterClient;
        else
            toMe = false;
        if (toMe)
        {
            int sender = player.ID;
            PhotonHandler.Post(() =>
            {
                if (OnEventCall != null) OnEventCall(eventCode, eventContent, sender);
            });
        }
        return true;
    }

    internal static bool WillReach(PhotonTargets target)
    {
        switch (target)
        {
            case PhotonTargets.All:
            case PhotonTargets.AllBuffered:
            // In this stub, AllViaServer and AllBufferedViaServer reach this player at once, as
            // All does. In PUN they are executed only when they come back from the server, in the
            // server's order for everyone.
            case PhotonTargets.AllViaServer:
            case PhotonTargets.AllBufferedViaServer:
                return true;
            case PhotonTargets.MasterClient:
                return isMasterClient;
            default:
                return false;
        }
    }
}
