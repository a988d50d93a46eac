/*
 * Keeps a vertical ScrollRect's up and down arrows in step with its position, and scrolls it while
 * the pointer rests on an arrow. Each frame, Update first shows or hides the arrows based on
 * verticalNormalizedPosition. It then reads the two OnPointer hover flags and eases the position
 * toward a target that increment pushes further every hovered frame. Hiding an arrow clears
 * increment and that arrow's hover flag.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class AutoScroll : MonoBehaviour
{
    private ScrollRect _scrollRect;
    private RectTransform _contentRect;
    private RectTransform _mainRect;

    private Vector2 prevPosition = Vector2.zero;
    private Vector2 normalizePosition = Vector2.one;

    /// <summary>
    /// Rate passed to Vector2.Lerp, scaled by Time.deltaTime; at 60 fps each frame moves about 0.25
    /// * 0.0167 ≈ 0.004 of the remaining gap.
    /// </summary>
    private float scrollSpeed = 0.25f;
    private float scrollValue = 2f;

    private bool isMouseOver = false;
    private bool isDragging  = false;

    private Transform bottomArrow;
    private Transform topArrow;

    private OnPointer bottomPointer;
    private OnPointer topPointer;

    /// <summary>
    /// Target vertical normalized position shared by both arrows; it rises 0.1 per frame while the
    /// up arrow is hovered, falls 0.1 while the down arrow is hovered, and returns to 0 when
    /// neither is.
    /// </summary>
    private float increment;

    private void Awake()
    {
        _scrollRect = GetComponent<ScrollRect>();
        _mainRect   = GetComponent<RectTransform>();
        _contentRect = _scrollRect.content;

        // Expects child objects named ArrowUp and ArrowDown, each carrying OnPointer and Image
        // components, for the GetComponent calls below.
        topArrow    = UIHelper.FindObject<Transform>(transform, "ArrowUp");
        bottomArrow = UIHelper.FindObject<Transform>(transform, "ArrowDown");

        topPointer = topArrow.GetComponent<OnPointer>();
        bottomPointer = bottomArrow.GetComponent<OnPointer>();

        // colors
        topArrow.GetComponent<Image>().color = UITheme.toolbar_bg_color.color;
        bottomArrow.GetComponent<Image>().color = UITheme.toolbar_bg_color.color;

        topArrow.GetComponent<Image>().sprite = UITheme.scrollmenuup.sprite;
        bottomArrow.GetComponent<Image>().sprite = UITheme.scrollmenudown.sprite;
    }

    private void Update()
    {
        CheckArrowVisibility();
        UpdateScrollMovement();
    }

    private void SetTopArrowActive(bool active, bool reset = false)
    {
        topArrow.gameObject.SetActive(active);

        if (!active)
        {
            increment = 0f;
            topPointer.mouseEnter = false;
            
            // With reset, snaps to the top (1), so the view lands exactly on the end where the
            // arrow was hidden.
            if (reset)
                _scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    private void SetBottomArrowActive(bool active, bool reset = false)
    {
        bottomArrow.gameObject.SetActive(active);

        if (!active)
        {
            increment = 0f;
            bottomPointer.mouseEnter = false;

            if (reset)
                _scrollRect.verticalNormalizedPosition = 0f;
        }
    }

    private void CheckArrowVisibility()
    {
        // Between 0.05 and 0.95 both arrows show; near an end, the arrow pointing that way hides.
        // A position of exactly 0.05 or 0.95 matches no branch and leaves the arrows unchanged.
        if (_scrollRect.verticalNormalizedPosition > 0.05f && _scrollRect.verticalNormalizedPosition < 0.95f)
		{
			if (!bottomArrow.gameObject.activeSelf)
				SetBottomArrowActive(true);

			if (!topArrow.gameObject.activeSelf)
				SetTopArrowActive(true);
		}
		else
		{
			if (_scrollRect.verticalNormalizedPosition < 0.05f)
			{
				if (bottomArrow.gameObject.activeSelf)
					SetBottomArrowActive(false, true);
				
				if (!topArrow.gameObject.activeSelf)
					SetTopArrowActive(true);
			}

			if (_scrollRect.verticalNormalizedPosition > 0.95f)
			{
				if (topArrow.gameObject.activeSelf)
                    SetTopArrowActive(false, true);
				
				if (!bottomArrow.gameObject.activeSelf)
					SetBottomArrowActive(true);
			}
		}
    }

    private void UpdateScrollMovement()
    {
        if (topPointer.mouseEnter)
        {
            float tempScrollSpeed = 0.1f;

            // After ten hovered frames increment reaches 1.0, the top, and it keeps climbing past
            // 1, so the target stays ahead of the position.
            increment += tempScrollSpeed;
            _scrollRect.normalizedPosition 
                = Vector2.Lerp(_scrollRect.normalizedPosition, new Vector2(0f, increment), scrollSpeed * Time.deltaTime);
        }
        else if (increment != 0 && !bottomPointer.mouseEnter)
        {
            increment = 0f;
        }

        if (bottomPointer.mouseEnter)
        {
            float tempScrollSpeed = -(0.1f);

            increment += tempScrollSpeed;
            _scrollRect.normalizedPosition 
                = Vector2.Lerp(_scrollRect.normalizedPosition, new Vector2(0f, increment), scrollSpeed * Time.deltaTime);
        }
        else if (increment != 0 && !topPointer.mouseEnter)
        {
            increment = 0f;
        }
    }

    private void OnDisable()
    {
        increment = 0f;
        SetBottomArrowActive(false);
        SetTopArrowActive(false);
    }
}
