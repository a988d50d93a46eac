/*
 * Computes one world-space box that encloses every renderer under the given objects, for use by
 * the screen-rect logic of the base class.
 */
using UnityEngine;

/// <summary>
/// Calcuate bounds of all object and its children
/// Inclusive of all gameObject
/// </summary>
public class GameObjectBounds : ScreenBoundable
{
    GameObject[] targets;

    public GameObjectBounds(Camera cam, params GameObject[] objs) : base(cam)
    {
        targets = objs;
    }

    /// <summary>
    /// The first renderer found seeds the box and the rest widen it; inactive children are
    /// included. With no renderers, the default Bounds, centred at zero with zero size, is
    /// returned.
    /// </summary>
    public override Bounds GetBounds()
    {
        Bounds totalBound = new Bounds();
        bool isInit = true;

        foreach (var target in targets)
        {
            var renderers = target.GetComponentsInChildren<Renderer>(true);
            foreach (var renderer in renderers)
            {
                var bounds = renderer.bounds;
                if (isInit)
                {
                    totalBound = bounds;
                    isInit = false;
                }
                else
                {
                    totalBound.Encapsulate(bounds);
                }
            }
        }

        return totalBound;
    }
}
