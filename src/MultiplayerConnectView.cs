/*
 * Shows a popup offering to start a multiplayer session for the open scene, then reports whether
 * joining worked. isOpen stops a second popup from opening and is cleared only when the popup
 * finishes closing.
 */
using UnityEngine;

// Asks the user to share the open property in a multiplayer session, and starts it.
public class MultiplayerConnectView : MonoBehaviour
{
    public bool isOpen { get; private set; }

    public void Open()
    {
        if (isOpen || Multiplayer.isConnected)
            return;
        isOpen = true;

        CameraController cc = CameraController.self;
        string roomName = cc != null ? cc.sceneName : null;

        PopupUtility.PopupParameters p = PopupUtility.CreateParameters();
        p.headerTitle = "Multiplayer";
        p.description = string.IsNullOrEmpty(roomName)
            ? "Open a property to start a multiplayer session."
            : "Start a multiplayer session for " + roomName + "?\nOther users joining it will see and edit this property with you.";
        p.btn1Str = "Cancel";
        p.btn1Method = () => { QueuedPopupViews.CloseAll(); };
        // With no open scene the popup only informs and offers Cancel alone.
        if (!string.IsNullOrEmpty(roomName))
        {
            p.btn2Str = "Connect";
            p.btn2Method = () =>
            {
                QueuedPopupViews.CloseAll();
                Multiplayer.StartMultiplayer(roomName, OnJoined);
            };
        }
        // Cancel and Connect only close the popups; isOpen is reset here once closing has
        // finished.
        p.onFinishClose = () => { isOpen = false; };
        PopupUtility.Show(p);
    }

    void OnJoined(bool success)
    {
        if (success)
            NotificationController.ShowWithInfoIcon("Joined multiplayer session", 3f);
        else
            Multiplayer.ShowWarningMessage("Could not join the multiplayer session.");
    }
}
