using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// DrawModeIndicator is a Singleton in charge of:
/// 
/// Updating the Drawing Cursor position.
/// Showing/Hiding the Mouse Cursor.
/// Showing Touch Splash on UI.
/// </summary>
public class DrawModeIndicator : MonoBehaviour
{
	/// <summary>
	/// Created lazily through sharedInstance; there is one instance per load, not one per scene
	/// object.
	/// </summary>
	private static DrawModeIndicator _sharedInstance;

    public const string RES_PATH = "DrawModeIndicator";
    public const string CURSOR_PATH = "Minimap/pen_black";

	private Vector2 cursorPosition = Vector2.zero;
	private static readonly Vector3 emphasizedScale = Vector3.one * 1.5f;
	
	private const float splashSizeWithMouse = 0.7f;
	private const float splashSizeWithTouch = 1.5f;
	
	public const float penSizeWithMouse = 0.7f;
	public const float penSizeWithTouch = 1.0f;

	public RectTransform splashRectTransform;
	public RectTransform penRectTransform;
		
	private bool hasOverrideCursor;
	private Vector3 screenPosition;

	private Rect cursorRect;

	// Singleton Access --------------------------
	public static DrawModeIndicator sharedInstance
	{
		get
		{
			// Unity's overloaded != treats a destroyed object as null, so a destroyed instance is
			// loaded again rather than returned.
			_sharedInstance = _sharedInstance != null ? _sharedInstance : CreateInstance();
			return _sharedInstance;
		}
	}

    // Singleton Inner Workings. ------------------
    public static DrawModeIndicator CreateInstance()
    {
        // A prefab named RES_PATH must exist under a Resources folder for this to succeed.
        GameObject go = GameObject.Instantiate(Resources.Load<GameObject>(RES_PATH));
        // The component may sit on a child of the prefab root, not on the root itself.
        return go.GetComponentInChildren<DrawModeIndicator>();
    }

	// Touch Splash ------------------------------

	/// <summary>
	/// Shows the Touch Splash. The Splash persits during the time of the drawing and vanishes after.
    ///
    /// Arguments:
    ///
    /// seconds: duration of the grow animation.
	/// </summary>
	public void ShowSplash(float seconds)
	{
		SetSplashVisibility(true);
		GrowSplash(seconds);
	}
	
    /// <summary>
	/// Grows the splash. In a single smooth motion, then pulsates while the drawing is taking place.
	/// When the drawing is completed, the splash disappears.
    /// 
    /// Arguments:
    /// 
    /// seconds: duration of the grow animation.
	/// </summary>
	private void GrowSplash(float second)
	{
		// Start Animation
		float cursorSize;
		// Touch or mouse sizing is decided once, when the splash starts, from whether any finger
		// is down at that moment.
		if(Input.touchCount > 0){
			cursorSize = ScalarConversion.CentimeterToPixels(splashSizeWithTouch);
		} else {
			cursorSize = ScalarConversion.CentimeterToPixels(splashSizeWithMouse);
		}
		
		splashRectTransform.sizeDelta = Vector2.one * cursorSize;
		// sizeDelta fixes the final pixel size; scale then animates from zero up to one.
		splashRectTransform.localScale = Vector3.zero;
		
		// Stops a previous grow or pulse first, so two tweens never drive the same scale.
		splashRectTransform.DOKill();
		// OnStepComplete fires when the single grow step ends, and Pulsate then takes over.
		this.splashRectTransform.DOScale(Vector3.one, second)
			.SetEase(Ease.InOutQuad).OnStepComplete(Pulsate);

	}

	/// <summary>
	/// While the drawing takes place, the splash pulsates.
	/// </summary>
	private void Pulsate()
	{
		splashRectTransform.DOKill();
		// Loops forever between scale 1 and 1.5, 0.15 s per half cycle, until HideSplash or
		// another grow kills it.
		this.splashRectTransform.DOScale(emphasizedScale, 0.15f)
			.SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
	}
	
	/// <summary>
	/// Sets the screen position. Must be called each time the touch position changes.
    /// 
    /// Arguments:
    /// 
    /// screenPos: position in screen coordinates whre the splash must be center.
	/// </summary>
	public void SetScreenPosition(Vector2 screenPos)
	{
		screenPosition = screenPos;
		this.splashRectTransform.position = screenPosition;
	}
	
	/// <summary>
	/// Hides the splash when the drawing is completed.
	/// </summary>
	public void HideSplash()
	{
		// The endless pulse is killed before the object is hidden so no tween keeps running on it.
		splashRectTransform.DOKill();
		SetSplashVisibility(false);
	}

	/// <summary>
	/// Sets the visibility of the splash.
	/// </summary>
	private void SetSplashVisibility(bool state)
	{
		splashRectTransform.gameObject.SetActive(state);
	}

	/// <summary>
	/// Replaces the default mouse cursor with a cursor. Used in DrawingMode, the drawing size is display on the fly.
	/// </summary>
	public void ChangeToDrawCursor()
	{
		OverrideCursorVisibility(true);
	}

	/// <summary>
	/// Replaces the cursor with the default cursor. Used after the drawing is completed.
	/// </summary>
	public void ReturnToDefaultCursor()
	{
		OverrideCursorVisibility(false);
	}

	/// <summary>
	/// Overrides the cursor visibility.
	/// </summary>
	private void OverrideCursorVisibility(bool state)
	{
		hasOverrideCursor = state;
		// The system cursor and the pen are mutually exclusive: the pen shows exactly when the
		// system cursor is hidden.
		Cursor.visible = !state;

		// SetActive is only called when the state actually changes; the result is always pen
		// active == state.
		if (!penRectTransform.gameObject.activeSelf & state){ penRectTransform.gameObject.SetActive(state); }
		else if (penRectTransform.gameObject.activeSelf & !state){ penRectTransform.gameObject.SetActive(state); }
	}

	private void Update()
	{
		// The pen follows screenPosition only while the override is on, so SetScreenPosition must
		// keep being called.
		if(hasOverrideCursor == true)
		{
			ComputeCursorPosition();
		}
	}

	private void ComputeCursorPosition()
	{
		cursorPosition.x = screenPosition.x;
		// Flips to a top-left origin; with Screen.height 1080, a screen y of 100 becomes 980.
		cursorPosition.y = Screen.height - screenPosition.y;

		float cursorSize = 0.0f;
		if(Input.touchCount > 0){
			cursorSize = ScalarConversion.CentimeterToPixels(penSizeWithTouch);
		} else {
			cursorSize = ScalarConversion.CentimeterToPixels(penSizeWithMouse);
		}
		
		// The pen uses the unflipped screenPosition; the flipped cursorPosition only feeds
		// ComputeCursorRect.
		penRectTransform.position = screenPosition; 
		penRectTransform.sizeDelta = Vector2.one * cursorSize;
	}

	private void ComputeCursorRect()
	{
		float cursorSize = 0.0f;
		if(Input.touchCount > 0){
			cursorSize = ScalarConversion.CentimeterToPixels(penSizeWithTouch);
		} else {
			cursorSize = ScalarConversion.CentimeterToPixels(penSizeWithMouse);
		}
		
		// In top-left coordinates the rect spans from cursorSize above the cursor point down to
		// the point itself.
		cursorRect.x = cursorPosition.x;
		cursorRect.y = cursorPosition.y - cursorSize;
		cursorRect.width = cursorSize;
		cursorRect.height = cursorSize;
	}

}
