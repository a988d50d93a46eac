using UnityEngine;
using DG.Tweening;

/// <summary>
/// MoveCornerIndicator is a Singleton in charge of:
/// 
/// Showing/Hiding the Move Corner Widget UI Canvas and UI Item (Imae button).
/// Updating the Move Corner UI Item position.
/// </summary>
public class MoveCornerIndicator : MonoBehaviour
{
    /// <summary>
    /// Created lazily through sharedInstance from the RES_PATH prefab.
    /// </summary>
    private static MoveCornerIndicator _sharedInstance;

    private const string RES_PATH = "MoveCornerIndicator";
	private float DEFAULT_SIZE = 15.0f; // in pixel at UIIScale 1.0f

    private APEXButton moveCornerButton;
    private RectTransform rectMoveCorner;
	
	private Vector3 screenPosition;

    // Singleton Access --------------------------
    public static MoveCornerIndicator sharedInstance
    {
        get
        {
			// Unity's != treats a destroyed instance as null, so it is loaded again.
			_sharedInstance = _sharedInstance != null ? _sharedInstance : CreateInstance();
            return _sharedInstance;
        }
    }

    // Singleton Inner Workings. ------------------
    public static MoveCornerIndicator CreateInstance()
    {
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>(RES_PATH));
        MoveCornerIndicator indicator = go.GetComponentInChildren<MoveCornerIndicator>();
        // The first APEXButton in the prefab is the bullet; every setter below goes through its
        // RectTransform.
        indicator.moveCornerButton = go.GetComponentInChildren<APEXButton>();
        indicator.rectMoveCorner = indicator.moveCornerButton.gameObject.GetComponent<RectTransform>();
        // DEFAULT_SIZE is in pixels at UI scale 1; SetSize applies the canvas scale.
        indicator.SetSize(indicator.DEFAULT_SIZE);
        return indicator;
    }

    /// <summary>
    /// Shows the corner. Displays UI red X bullet at the center of the walls intersection. 
    /// </summary>
    /// <param name="show">If set to <c>true</c> show.</param>
    public void ShowCorner(bool show)
    {
        this.rectMoveCorner.gameObject.SetActive(show);
    }
	
	/// <summary>
	/// Sets the screen position. Must be called each time the touch position changes.
    /// 
    /// Arguments:
    /// 
    /// screenPos: position in screen coordinates where the corner bullet must be repositioned.
	/// </summary>
	public void SetScreenPosition(Vector2 screenPos)
	{
		screenPosition = screenPos;
		this.rectMoveCorner.position = screenPosition;
	}

    public void SetCornerIndicator(bool show, Vector2 screenPos)
    {
        ShowCorner(show);
        // The position is updated even when hiding, so the next show appears at the latest point.
        SetScreenPosition(screenPos);
    }

    public void SetSize(float size)
    {
        // With a canvas scale factor of 2, a size of 15 becomes 30 px square.
        this.rectMoveCorner.sizeDelta = Vector2.one * (size * UIHelper.canvasScaleFactor);
    }

}
