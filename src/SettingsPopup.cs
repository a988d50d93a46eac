/*
 * Slides the settings panel in from the right on show and back out on close, each over 0.15
 * seconds. The canvas is turned on before the slide in and off after the slide out.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SettingsPopup : PopupView
{
    [SerializeField]
    RectTransform holder;
    [SerializeField]
    Canvas canvasHolder;

    const float DURATION = 0.15f;

    private void Awake()
    {
        holder.GetComponent<Image>().Bind_Get_MAIN_Background();
    }

    protected override float OnCloseAnimation()
    {
        var pos = holder.anchoredPosition;
        holder
            .DOAnchorPosX(holder.rect.width, DURATION)
            .SetEase(Ease.InOutQuad)
            .OnComplete(() => canvasHolder.enabled = false);
        return DURATION;
    }

    protected override float OnShowAnimation()
    {
        var pos = holder.anchoredPosition;
        // Starts one panel width to the right, so the tween to x = 0 moves it exactly its own
        // width.
        pos.x = holder.rect.width;
        holder.anchoredPosition = pos;

        canvasHolder.enabled = true;

        holder
            .DOAnchorPosX(0, DURATION)
            .SetEase(Ease.InOutQuad);
        return DURATION;
    }
}
