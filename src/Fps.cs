/*
 * Writes a debug line into a Text on every frame. It shows the frame rate, or "Pause" when the
 * time scale is not 1, then screen size, DPI, device model and canvas scale factor. When
 * multiplayer logging is on and a session is connected, it adds player, state and network id
 * details.
 */
using UnityEngine;

public class Fps : MonoBehaviour
{
    public UnityEngine.UI.Text text;

    void Update()
    {
        if(Time.timeScale == 1)
        {
            // Taken from the last frame alone, not averaged: a 0.02 s frame shows 50.
            float fps = 1f / Time.deltaTime;
            text.text = "FPS: " + Mathf.Round(fps);
        }
		else
		{
			text.text = "Pause";
		}
        text.text += ", " + Screen.width + "x" + Screen.height
             + ", DPI " + Screen.dpi + "->" + UIHelper.dpi
             + ", " + SystemInfo.deviceModel
             + ", SF: " + UIHelper.canvasScaleFactor;
        text.text += "\n";
        if (CameraController.self.logMultiplayer != LogMultiplayer.None && Multiplayer.isConnected)
        {
            text.text += ", player " + PhotonNetwork.player.ID + " " + (Multiplayer.isMaster ? "master" : "slave")
                  + ", stateId " + UndoAction.stateId
                  + ", nextId " + Multiplayer.nextNetId;
            if (Multiplayer.isMaster)
                text.text += ", activePlayer " + Multiplayer.self.activePlayerId;
        }
    }
}
