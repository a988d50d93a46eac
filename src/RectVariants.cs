/*
 * Copies or animates a panel's layout to match one of this object's child rects, chosen by child
 * index. The children serve as templates and are looked up again on each call.
 */
using DG.Tweening;
using UnityEngine;

// A set of reference rects (its child RectTransforms, in order) that a panel is switched between,
// e.g. the shrunk and the expanded minimap.
public class RectVariants : MonoBehaviour
{
    public float animationDuration = 0.25f;

    public int Count
    {
        get { return transform.childCount; }
    }

    public RectTransform GetRectVariant(int index)
    {
        if (index < 0 || index >= Count)
            return null;
        // Null for an index out of range or for a child without a RectTransform.
        return transform.GetChild(index) as RectTransform;
    }

    public void AssignRectFromVariant(RectTransform target, int index)
    {
        RectTransform variant = GetRectVariant(index);
        if (target == null || variant == null)
            return;
        // Anchors, pivot, position and size are copied; rotation and scale stay as they are.
        target.anchorMin = variant.anchorMin;
        target.anchorMax = variant.anchorMax;
        target.pivot = variant.pivot;
        target.anchoredPosition = variant.anchoredPosition;
        target.sizeDelta = variant.sizeDelta;
    }

    public void AnimateRectToVariant(RectTransform target, int index)
    {
        RectTransform variant = GetRectVariant(index);
        if (target == null || variant == null)
            return;

        // Start values are taken now, so the tween runs from wherever the target is when called.
        Vector2 fromAnchorMin = target.anchorMin, toAnchorMin = variant.anchorMin;
        Vector2 fromAnchorMax = target.anchorMax, toAnchorMax = variant.anchorMax;
        Vector2 fromPivot = target.pivot, toPivot = variant.pivot;
        Vector2 fromPos = target.anchoredPosition, toPos = variant.anchoredPosition;
        Vector2 fromSize = target.sizeDelta, toSize = variant.sizeDelta;

        DOTween.To((float t) =>
        {
            // The target may be destroyed before the tween ends.
            if (target == null)
                return;
            target.anchorMin = Vector2.Lerp(fromAnchorMin, toAnchorMin, t);
            target.anchorMax = Vector2.Lerp(fromAnchorMax, toAnchorMax, t);
            target.pivot = Vector2.Lerp(fromPivot, toPivot, t);
            target.anchoredPosition = Vector2.Lerp(fromPos, toPos, t);
            target.sizeDelta = Vector2.Lerp(fromSize, toSize, t);
        }, 0f, 1f, animationDuration).SetEase(Ease.OutSine);
    }
}
