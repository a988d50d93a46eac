using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// A popup window, shown and closed through QueuedPopupViews. Subclasses animate by overriding
/// OnShowAnimation / OnCloseAnimation, which return the animation's duration; onFinishShow and
/// onFinishClose are raised once that duration has passed.
/// </summary>
public class PopupView : MonoBehaviour
{
    public event Action onFinishShow;
    public event Action onFinishClose;

    /// <summary>
    /// Activates the popup and plays its show animation.
    /// </summary>
    public void Show()
    {
        gameObject.SetActive(true);
        float duration = OnShowAnimation();
        AfterDelay(duration, RaiseFinishShow);
    }

    /// <summary>
    /// Hides the popup: at once (deactivated) when immediate, otherwise with its close animation.
    /// </summary>
    public void Close(bool immediate = true)
    {
        // The default skips OnCloseAnimation entirely, so any cleanup an override does there is
        // skipped too. QueuedPopupViews passes false.
        if (immediate)
        {
            gameObject.SetActive(false);
            RaiseFinishClose();
            return;
        }

        float duration = OnCloseAnimation();
        AfterDelay(duration, RaiseFinishClose);
    }

    /// <summary>Shows the popup as it is; returns the duration of the animation, none here.</summary>
    protected virtual float OnShowAnimation()
    {
        gameObject.SetActive(true);
        return 0f;
    }

    /// <summary>Hides the popup; returns the duration of the animation, none here.</summary>
    protected virtual float OnCloseAnimation()
    {
        gameObject.SetActive(false);
        return 0f;
    }

    void RaiseFinishShow()
    {
        if (onFinishShow != null)
        {
            onFinishShow();
        }
    }

    void RaiseFinishClose()
    {
        if (onFinishClose != null)
        {
            onFinishClose();
        }
    }

    /// <summary>
    /// A delay of zero or less runs the callback at once. With the base class's own animations, the
    /// finish events fire before Show or Close returns.
    /// </summary>
    static void AfterDelay(float delay, TweenCallback callback)
    {
        if (delay <= 0f)
        {
            callback();
            return;
        }
        // A tween keeps time even when the popup deactivates itself at the end of its animation.
        DOTween.Sequence().AppendInterval(delay).AppendCallback(callback);
    }
}
