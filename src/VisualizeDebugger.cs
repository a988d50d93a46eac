/*
 * Collects timed debug shapes (spheres, direction rays and screen bounds) plus per-object bounds
 * in one lazily created component. Each shape request builds an entry through Create, which stamps
 * its remaining time and adds it to a shared expirables list as well as the shape's own
 * collection.
 */
using UnityEngine;
using System.Collections.Generic;
using Walkthrough2D.AreaModule;

public class VisualDebugger : MonoBehaviour
{

    Dictionary<GameObject, Bounds?> bounds = new Dictionary<GameObject, Bounds?>();

    static VisualDebugger _instance;
    public static VisualDebugger instance
    {
        get
        {
            // The first access creates a GameObject named EZGizmos carrying this component, and
            // later accesses reuse it.
            if (_instance == null)
            {
                GameObject gameObject = new GameObject("EZGizmos");
                _instance = gameObject.AddComponent<VisualDebugger>();
            }
            return _instance;
        }
    }    

    HashSet<SphereDebug> spheres = new HashSet<SphereDebug>();
    HashSet<DirectionDebug> directions = new HashSet<DirectionDebug>();
    Dictionary<ScreenBoundable, BoundDebug> boundables = new Dictionary<ScreenBoundable, BoundDebug>();
    List<IExpirable> expirables = new List<IExpirable>();

    /// <summary>
    /// Every entry lands in expirables, whatever its shape collection.
    /// </summary>
    T Create<T>(float remainingTime) where T : IExpirable, new()
    {
        T exp = new T();
        exp.remainingTime = remainingTime;
        expirables.Add(exp);
        return exp;
    }

    public void DebugSphere(float worldRadius, Vector3 worldPosition, float showTime)
    {
        SphereDebug sphere = Create<SphereDebug>(showTime);
        sphere.radius = worldRadius;
        sphere.position = worldPosition;
        spheres.Add(sphere);
    }

    public void DebugBoundable(ScreenBoundable boundable, float showTime)
    {
        BoundDebug bd = Create<BoundDebug>(showTime);
        bd.boundable = boundable;
        // Only the latest entry per boundable stays in the map, though earlier entries remain in
        // expirables.
        if (boundables.ContainsKey(boundable))
        {
            boundables[boundable] = bd;
        }
        else
        {
            boundables.Add(boundable, bd);
        }
    }

    public void DebugDirection(Vector3 position, Vector3 direction, float showTime)
    {
        DirectionDebug sphere = Create<DirectionDebug>(showTime);
        sphere.position = position;
        sphere.direction = direction;
        directions.Add(sphere);
    }

    /// <summary>
    /// Upserts, so the last bounds given for an object win; null is stored as a value.
    /// </summary>
    public void Add(GameObject id, Bounds? bound)
    {
        if (bounds.ContainsKey(id))
        {
            bounds[id] = bound;
        }
        else
        {
            bounds.Add(id, bound);
        }
    }


    class SphereDebug : IExpirable
    {
        public float remainingTime { get; set; }
        public float radius;
        public Vector3 position;
    }

    class DirectionDebug : IExpirable
    {
        public float remainingTime { get; set; }
        public Vector3 position;
        public Vector3 direction;
    }

    class BoundDebug : IExpirable
    {
        public float remainingTime { get; set; }
        public ScreenBoundable boundable;
    }

    interface IExpirable
    {
        float remainingTime { get; set; }
    }
}
