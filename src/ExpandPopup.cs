/*
 * Popup that scales in from zero and back out to zero over 0.15 seconds.
 */
using DG.Tweening;
using UnityEngine;

public sealed class ExpandPopup : PopupView
{
    private RectTransform m_RectTransform;
    private RectTransform RectTransform
    {
        get
        {
            m_RectTransform = m_RectTransform != null ? m_RectTransform : this.transform as RectTransform;
            return m_RectTransform;
        }
    }

    protected override float OnShowAnimation()
    {
        const float Duration = 0.15f;
        // Starts at zero scale so the tween grows the popup from nothing; the returned value
        // matches the tween length.
        this.RectTransform.localScale = Vector3.zero;
        this.RectTransform.DOScale(Vector3.one, Duration);

        return Duration;
    }

    protected override float OnCloseAnimation()
    {
        const float Duration = 0.15f;
        this.RectTransform.DOScale(Vector3.zero, Duration);

        return Duration;
    }
}
