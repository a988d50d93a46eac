/*
 * Keeps one copied object as a serialized byte buffer and rebuilds it under a chosen parent. Copy
 * writes the object through ApexFormat and records its tag and, when it has an opening, a wall
 * height. Paste loads the buffer back, pushing the parent and wall-side context around the read.
 * CheckIfPossibleToPaste does a trial paste, records the resulting opening, then moves and removes
 * the trial object.
 */
using UnityEngine;

public class CopyPasteController : MonoBehaviour
{
    /// <summary>
    /// Stays null until a write succeeds, and hasCopiedObject tests exactly this.
    /// </summary>
    private byte[] _copiedObject = null;
    public byte[] copiedObject => _copiedObject;
    public string copiedTag { get; private set; }

    public bool hasCopiedObject => _copiedObject != null;
    public bool canPasteObject = false;

    private float _copiedWallHeight = 0;
    public float copiedWallHeight => _copiedWallHeight;
    public Opening pastableOpening { get; private set; } = null;

    public GameObject FindProperParent(GameObject selectedParent)
    {
        var properParent = selectedParent;
        // Only objects copied with the "Swapped" tag are redirected: a floor, floor mesh or
        // ceiling target is swapped for its storey object when one is found.
        if (copiedTag == "Swapped")
        {
            string tag = selectedParent.tag;
            if (tag == "Floor" || tag == "FloorMesh" || tag == "Ceiling")
            {
                var storey = CameraController.self.GetStorey(selectedParent);
                if (storey != null)
                {
                    properParent = storey.gameObject;
                }
            }
        }

        return properParent;
    }

    public void Copy(GameObject obj)
    {
        var copyApex = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
        if (copyApex.StartSave())
        {
            // On a failed write the save is closed and its result dropped, so the earlier buffer,
            // tag and height stay unchanged.
            if (!copyApex.WriteObject(obj, 2048))
            {
                copyApex.Close();
                return;
            }
            _copiedObject = copyApex.Close();
            copiedTag = obj.tag;
            Utils.Notify("Selection copied. Please select a surface to paste.");

            // The height changes only when the copied object has an opening; otherwise the
            // previous value remains.
            GetOpeningHeight(obj);
        }
    }

    public GameObject Paste(GameObject parent)
    {
        if (hasCopiedObject && parent != null)
        {
            Token parentToken = Token.Undefined;
            int wallSideIndex = -1;
            parent = FindProperParent(parent);
            parentToken = ApexFormat.GetGroupToken(parent, out wallSideIndex);

            var pasteApex = new ApexFormat(Vector3.zero, ApexDebugLevel.None);
            if (pasteApex.StartLoad(ref _copiedObject, "Pasting object"))
            {
                // Each group is pushed before Read and popped afterwards in reverse order, and
                // each pop uses its push's condition, keeping the group stack balanced.
                if (parentToken != Token.Undefined)
                {
                    pasteApex.PushGroup(parentToken, parent);
                }
                if (wallSideIndex >= 0)
                {
                    pasteApex.PushGroup(Token.CurrentWallSideIndex, null, wallSideIndex);
                }
                pasteApex.Read(ReadType.Paste, null);
                if (wallSideIndex >= 0)
                {
                    pasteApex.PopGroup();
                }
                if (parentToken != Token.Undefined)
                {
                    pasteApex.PopGroup();
                }
                pasteApex.Close();

                return pasteApex.firstCreatedObject;
            }
        }

        return (null);
    }

    public void CheckIfPossibleToPaste(GameObject parent, Vector3 clickPos)
    {
        if (!hasCopiedObject || parent == null)
        {
            return;
        }

        var controller = CameraController.self;
        GameObject obj = Paste(parent);

        // The trial object exists only to learn this opening; it is positioned at the click and
        // then removed.
        pastableOpening = CameraController.GetOpening(obj, true);

        controller.MovePastedObject(obj, parent, clickPos, false);
        controller.RemoveObject(obj, false);
    }

    private void GetOpeningHeight(GameObject selectedObject)
    {
        Opening opening = CameraController.GetOpening(selectedObject, true);
        if (opening != null)
        {
            var cameraTransform = CameraController.self.GetCameraTransform();
            Vector3 center = opening.GetCenter();
            WallSide side = opening.wall.GetSide(cameraTransform.position, center);
            // With no side found, the stored height keeps its previous value.
            if (side == null)
            {
                return;
            }

            // The opening's centre is mapped to an arc distance along the chosen side, and the
            // height of the wall point at that distance is kept.
            float arcDist = side.ArcDist(center);
            Vector3 ptOnWall = side.GetPtAtDist(arcDist);
            _copiedWallHeight = ptOnWall.y;
        }
    }
}
