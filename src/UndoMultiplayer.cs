/*
 * Sends a Photon RPC to other players through the PhotonView of UndoMultiplayerDelegates, and can
 * request ownership of an object's PhotonView before telling others it has lost ownership. Awake
 * adds the delegates component if the GameObject lacks it.
 */
using UnityEngine;

[RequireComponent(typeof(UndoMultiplayerDelegates))]
public class UndoMultiplayer : MonoBehaviour
{
	public enum RPCMethodType {
		RequestOwnershipAndSendLostOwnership,
	}

	private static UndoMultiplayer _instance;
	public static UndoMultiplayer instance => _instance;

	private UndoManager undoRedoManagerRef => UndoManager.instance;
	private UndoMultiplayerDelegates _undoMultiplayerDelegates;


	private void Awake()
	{
		_instance = this;

		_undoMultiplayerDelegates = GetComponent<UndoMultiplayerDelegates>();
		if(_undoMultiplayerDelegates == null)
		{
			_undoMultiplayerDelegates = this.gameObject.AddComponent<UndoMultiplayerDelegates>();
		}
	}

	void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Does nothing when not connected. Otherwise it sends to every other player by method name.
	/// </summary>
	public void PredefinedRPC(RPCMethodType methodType, params object[] parameters)
	{
		if(Multiplayer.isConnected) {
			_undoMultiplayerDelegates.cachedPhotonView.RPC(GetMethodName(methodType), PhotonTargets.Others, parameters);
		}
	}

	/// <summary>
	/// Any type without an entry maps to a null name.
	/// </summary>
	string GetMethodName(RPCMethodType type)
	{
		return type switch
		{
			RPCMethodType.RequestOwnershipAndSendLostOwnership => UndoMultiplayerDelegates.RPCOwnershipLostMethod,
			_ => null
		};
	}

	/// <summary>
	/// Ownership is requested only when the view belongs to someone else. The RPC with the view ID
	/// is sent whenever the object has a PhotonView, even if it is already ours.
	/// </summary>
	public void RequestOwnershipAndSendLostOwnership(GameObject go)
	{
		if(!Multiplayer.isConnected) {
			return;
		}

		PhotonView photon = go.GetComponent<PhotonView>();
		if(photon != null && !photon.isMine) {
			photon.RequestOwnership();
		}
		
		if(photon != null) {
			PredefinedRPC(RPCMethodType.RequestOwnershipAndSendLostOwnership, photon.viewID);
		}
	}
}
