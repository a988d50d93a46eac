/*
 * Keeps a draggable UI panel inside its canvas by clamping the panel's anchored position on every
 * frame. Initialized must run before Update, because it caches the two RectTransforms that Update
 * reads. The canvas comes from MainSystem.shared.newCanvas.
 */
using UnityEngine;

public class DraggableUIBoundChecker : MonoBehaviour
{
    Vector2 canvasSize;
    Vector2 draggableUIPosition;
    Vector2 draggableSize;
    RectTransform draggableRect;
    RectTransform canvasRect;
    float dragButtonOffset;

    public void Initialized()
	{
        draggableRect = gameObject.GetComponent<RectTransform>();
        canvasRect = MainSystem.shared.newCanvas.GetComponent<RectTransform>();

        canvasSize = canvasRect.sizeDelta;
        draggableSize = draggableRect.sizeDelta;
        draggableUIPosition = draggableRect.anchoredPosition;
        dragButtonOffset = 20;
	}

    void Update()
    {
        if (canvasSize != canvasRect.sizeDelta) 
        {
            canvasSize = canvasRect.sizeDelta;
        }

        if (draggableSize != draggableRect.sizeDelta)
        {
            draggableSize = draggableRect.sizeDelta;
        }

        // x is clamped between 20 and the canvas width minus half the panel width, and y between
        // minus the canvas height plus half the panel height and 0. For a 1000x800 canvas and a
        // 200x100 panel this gives x in [20, 900] and y in [-750, 0].
        var high = -canvasSize.y + draggableSize.y / 2;
        var right = canvasSize.x - draggableSize.x / 2;
        draggableUIPosition = draggableRect.anchoredPosition;

        draggableUIPosition.x = Mathf.Clamp(draggableUIPosition.x, dragButtonOffset, right);
        draggableUIPosition.y = Mathf.Clamp(draggableUIPosition.y, high, 0);
        draggableRect.anchoredPosition = draggableUIPosition;
    }
}
