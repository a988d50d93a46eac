using UnityEngine;

// Logs each user action as it is recorded for undo.
public class ActionLogger : MonoBehaviour
{
    UndoAction lastLogged;

    void LateUpdate()
    {
        UndoAction newest = UndoAction.newest;
        // Polled once per frame, so when several undo actions are added in one frame only the
        // newest is logged.
        if (newest == null || newest == lastLogged)
            return;
        lastLogged = newest;
        Utils.Log("Action: " + newest.type);
    }
}
