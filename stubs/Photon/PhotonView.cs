// Stand-in for Photon PUN 1 classic: PhotonView, PunRPC, PhotonMessageInfo, PhotonStream, PunBehaviour.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
public class PunRPC : Attribute
{
}

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;

    public PhotonMessageInfo(PhotonPlayer sender, PhotonView view)
    {
        this.sender = sender;
        this.photonView = view;
    }
}

/// <summary>The values a view's observed components write and read in OnPhotonSerializeView.</summary>
public class PhotonStream
{
    readonly Queue<object> data = new Queue<object>();

    /// <summary>
    /// isWriting is never set in this stub, so it stays false. SendNext only logs its error, and
    /// ReceiveNext dequeues from a queue that nothing fills, which throws
    /// InvalidOperationException. In PUN the stream is writing on the owner and reading on the
    /// others.
    /// </summary>
    public bool isWriting { get; private set; }

    public void SendNext(object obj)
    {
        if (!isWriting)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is in reading mode");
            return;
        }
        data.Enqueue(obj);
    }

    public object ReceiveNext()
    {
        if (isWriting)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return data.Dequeue();
    }
}

public class PhotonView : MonoBehaviour
{
    int viewIdField;

    public int viewID
    {
        get { return viewIdField; }
        set { viewIdField = value; }
    }

    /// <summary>Actor number of the owner; 0 for an object of the scene, which the master client controls.</summary>
    public int ownerId { get; private set; }

    public PhotonPlayer owner
    {
        get { return PhotonPlayer.Find(ownerId); }
    }

    public bool isMine
    {
        get
        {
            if (PhotonNetwork.offlineMode) return true;
            return ownerId == PhotonNetwork.player.ID || (ownerId == 0 && PhotonNetwork.isMasterClient);
        }
    }

    /// <summary>Takes this view over for the local player (there is no one else to ask).</summary>
    public void RequestOwnership()
    {
        // Ownership is taken at once, whatever the view's ownership option. In PUN the request
        // goes to the current owner, and a view with Fixed ownership refuses it.
        if (PhotonNetwork.inRoom) ownerId = PhotonNetwork.player.ID;
    }

    /// <summary>Calls the [PunRPC] method of that name on this GameObject's components, on every player the
    /// targets take in: here that is this player for All (at once) and MasterClient when master.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!CanSend(methodName)) return;
        if (PhotonNetwork.WillReach(target)) ExecuteRpc(methodName, parameters);
    }

    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
    {
        if (!CanSend(methodName)) return;
        if (targetPlayer == null)
        {
            Debug.LogError("RPC \"" + methodName + "\" not sent: the target player is null.");
            return;
        }
        if (targetPlayer == PhotonNetwork.player) ExecuteRpc(methodName, parameters);
    }

    bool CanSend(string methodName)
    {
        if (!PhotonNetwork.connected)
        {
            Debug.LogError("Could not execute RPC " + methodName + ". Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return false;
        }
        return true;
    }

    void ExecuteRpc(string methodName, object[] parameters)
    {
        if (parameters == null) parameters = new object[0];
        var info = new PhotonMessageInfo(PhotonNetwork.player, this);
        bool found = false;
        foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                    object[] args = MatchArguments(m.GetParameters(), parameters, info);
                    if (args == null) continue;
                    found = true;
                    try
                    {
                        m.Invoke(mb, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                }
            }
        }
        if (!found)
            Debug.LogError("PhotonView with ID " + viewID + " has no method \"" + methodName + "\" marked with the [PunRPC] attribute that takes " + parameters.Length + " argument(s)!");
    }

    static object[] MatchArguments(ParameterInfo[] ps, object[] parameters, PhotonMessageInfo info)
    {
        bool withInfo = ps.Length == parameters.Length + 1 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
        if (ps.Length != parameters.Length && !withInfo) return null;
        var args = new object[ps.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            object p = parameters[i];
            Type pt = ps[i].ParameterType;
            if (p == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(p))
                return null;
            args[i] = p;
        }
        if (withInfo) args[args.Length - 1] = info;
        return args;
    }
}

/// <summary>The hidden runner that plays the network's part: what the server answers arrives on a later frame.</summary>
internal class PhotonHandler : MonoBehaviour
{
    static PhotonHandler instance;
    static List<Action> pending = new List<Action>();

    internal static void Post(Action action)
    {
        pending.Add(action);
        if (instance == null)
        {
            var go = new GameObject("PhotonMono");
            go.hideFlags = HideFlags.HideInHierarchy;
            DontDestroyOnLoad(go);
            instance = go.AddComponent<PhotonHandler>();
        }
    }

    void Update()
    {
        if (pending.Count == 0) return;
        List<Action> now = pending;
        pending = new List<Action>();
        foreach (Action a in now)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>A callback goes to every live PunBehaviour, as PUN's messages do.</summary>
    internal static void SendToBehaviours(Action<Photon.PunBehaviour> callback)
    {
        foreach (Photon.PunBehaviour b in FindObjectsOfType<Photon.PunBehaviour>())
        {
            try
            {
                callback(b);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

namespace Photon
{
    public class PunBehaviour : UnityEngine.MonoBehaviour
    {
        PhotonView pvCache;

        /// <summary>The PhotonView on this GameObject.</summary>
        public PhotonView photonView
        {
            get
            {
                if (pvCache == null) pvCache = GetComponent<PhotonView>();
                return pvCache;
            }
        }

        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnReceivedRoomListUpdate() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnPhotonJoinRoomFailed(object[] codeAndMsg) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnPhotonPlayerConnected(PhotonPlayer newPlayer) { }
        public virtual void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) { }
    }
}
