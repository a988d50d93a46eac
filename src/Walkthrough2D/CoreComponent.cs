/*
 * Pairs a GameObject with its Transform; SetCore assigns both together and sets transform to null
 * when the GameObject is null.
 */
using UnityEngine;

namespace Walkthrough2D
{
    public sealed class CoreComponent : BaseComponent
    {
        public Transform transform;
        public GameObject gameObject;
    }

    internal static class BasicExtension
    {
        public static void SetCore(this CoreComponent component, GameObject gameObject)
        {
            component.gameObject = gameObject;
            component.transform = gameObject != null ? gameObject.transform : null;
        }
    }
}
