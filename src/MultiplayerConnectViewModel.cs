/*
 * Adds a Multiplayer item to the site menu that leaves a running session or opens the connect
 * popup, finding that popup's view under the canvas or creating it there.
 */
using UnityEngine;

// The multiplayer entry of the site menu and the texts shared by the multiplayer popups.
public static class MultiplayerConnectViewModel
{
    public const string leaveMultiplayerText = "Leave Multiplayer";

    public static void SetupMultiplayerMenuItem(MenuHelper siteMenu, Canvas canvas)
    {
        if (siteMenu == null)
            return;

        MultiplayerConnectView view = null;
        if (canvas != null)
        {
            // Inactive children are searched too, so a hidden view already on the canvas is
            // reused.
            view = canvas.GetComponentInChildren<MultiplayerConnectView>(true);
            if (view == null)
            {
                GameObject go = new GameObject("MultiplayerConnectView", typeof(RectTransform));
                go.transform.SetParent(canvas.transform, false);
                view = go.AddComponent<MultiplayerConnectView>();
            }
        }

        // The view is looked up once, here; with no canvas the item can only leave a session.
        siteMenu.AddItem("Multiplayer", UITheme.multiplayer.sprite, () =>
        {
            if (Multiplayer.isConnected)
                Multiplayer.LeaveMultiplayer();
            else if (view != null)
                view.Open();
        });
    }
}
