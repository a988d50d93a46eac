using UnityEngine;

// Ends a drag-and-drop from the place-objects menu that is still going on, e.g. when the user taps the
// 3D view or deletes the selection while dragging.
public static class DropDraggable
{
    // False when the last DoDropAndResetMenu() had something to drop: the tap that dropped it does nothing else
    public static bool isOtherActionAllowed { get; private set; } = true;

    public static void DoDropAndResetMenu()
    {
        bool dropped = false;

        // Only active DragAndDropUI objects are found. Inactive ones keep their isDragging.
        DragAndDropUI[] draggables = Object.FindObjectsOfType<DragAndDropUI>();
        for (int i = 0; i < draggables.Length; i++)
        {
            if (draggables[i].isDragging)
            {
                draggables[i].isDragging = false;
                dropped = true;
            }
        }

        CameraController cc = CameraController.self;
        // cc is null when no CameraController exists, and then only the menu items are reset.
        if (cc != null && cc.isDragAndDroppingObject)
        {
            // The object being placed was picked up when the drag began (CameraController.InformDragObject); a tapped one was not
            ObjectInfo placed = cc.touchingObj != null ? cc.touchingObj.GetComponent<ObjectInfo>() : null;
            if (placed != null)
                placed.PutDown(cc.touchingParent, true, true, true);
            // Called even when nothing was picked up, so the camera always leaves drag-and-drop
            // mode.
            cc.InformDragObjectFinished();
            dropped = true;
        }

        // Recomputed on every call, so one tap is swallowed at most once.
        isOtherActionAllowed = !dropped;
    }
}
