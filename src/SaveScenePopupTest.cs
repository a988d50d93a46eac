/*
 * Test harness for popups: Awake closes every ExpandPopup, then an immediate-mode GUI draws one
 * button per popup that shows it through QueuedPopupViews, plus a button that closes the current
 * one.
 */
using UnityEngine;

public class SaveScenePopupTest : MonoBehaviour
{
    [SerializeField] ExpandPopup start;
    [SerializeField] ExpandPopup confirm;
    [SerializeField] ExpandPopup status;
    [SerializeField] ExpandPopup addFloor;
    [SerializeField] ExpandPopup manageFloor;

    /// <summary>
    /// Closing all five first makes each start hidden, so only the ones requested through the
    /// buttons appear.
    /// </summary>
    private void Awake()
    {
        start.Close();
        confirm.Close();
        status.Close();
        addFloor.Close();
        manageFloor.Close();
    }

    void DrawOption(ExpandPopup popup, string name)
    {
        if (GUILayout.Button("Show " + name))
        {
            QueuedPopupViews.ShowTarget(popup, true);
        }
    }

    private void OnGUI()
    {
        DrawOption(start, "Main View");
        DrawOption(confirm, "Confirmation");
        DrawOption(status, "Status");
        DrawOption(addFloor, "Add Floor");
        DrawOption(manageFloor, "Manage Floor");

        if (GUILayout.Button("Close"))
        {
            QueuedPopupViews.CloseCurrent();
        }
    }
}
