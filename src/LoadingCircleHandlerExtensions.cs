/*
 * Creates a loading circle under a RectTransform, then positions and scales it in one call.
 */
using UnityEngine;

public static class LoadingCircleHandlerExtensions
{
    public static LoadingCircleHandler AddLoadingCircle(this RectTransform rt, Vector2 anchoredPosition = default, float scaleFactor = 1f) {
        var throbber = LoadingCircleHandler.Create(rt);
        throbber.SetAnchoredPosition(anchoredPosition);
        throbber.SetScaleFactor(scaleFactor);
        return throbber;
    }
}
