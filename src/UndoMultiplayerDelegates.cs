/*
 * Receives the ownership-lost RPC on its own PhotonView. If the object with that view ID is
 * selected here, it drops its state, deselects it and aborts the current touch.
 */
using UnityEngine;


public class UndoMultiplayerDelegates : Photon.PunBehaviour
{
	/// <summary>
	/// Must match the RPC method's name exactly, because the RPC is called by this string.
	/// </summary>
	public const string RPCOwnershipLostMethod = "OnObjectOwnershipLost";

	private static UndoMultiplayerDelegates _instance;
	public static UndoMultiplayerDelegates instance => _instance;
	public PhotonView cachedPhotonView => _cachedPhotonView ??= photonView;

	private PhotonView _cachedPhotonView;

	private void Awake()
	{
		_instance = this;

		_cachedPhotonView = gameObject.AddComponent<PhotonView>();
		// A fixed view ID gives every client's instance the same view, so RPCs sent from one reach
		// the others.
		_cachedPhotonView.viewID = 97;
	}

	[PunRPC]
	void OnObjectOwnershipLost(int viewID)
	{
		GameObject go = Multiplayer.Find(viewID);
		if(go != null) {
			if(go == CameraController.self.selectedObj) {
				CameraController.self.DropObjectState();
				CameraController.self.Deselect();
				CameraController.self.abortTouch = true;
			}
		}
	}
}
