using System;
using Vectrosity;
using UnityEngine;

/// <summary>
/// For generating and retriving bound and bound related info from given
/// data
/// Also provide data caching
/// </summary>
public abstract class ScreenBoundable : IBoundable
{
    private static IBoundable _null = new NullBoundable();

    private class NullBoundable : IBoundable
    {
        static Bounds bound;
        public Bounds GetBounds()
        {
            return bound;
        }
    }

    public static IBoundable Null
    {
        get
        {
            return _null;
        }
    }

    public Camera viewCam { get; private set; }

    protected ScreenBoundable(Camera cam)
    {
        this.viewCam = cam;
    }

    public Bounds cachedBound { get; private set; }
    public Rect cachedScreenRect { get; private set; }

    /// <summary>
    /// Note that bounds needs to be set before generating rect
    /// </summary>
    public Rect GetScreenRect(Camera viewingCamera = null)
    {
        // override camera
        var cam = viewingCamera ?? this.viewCam;
        if (cam == null)
        {
            throw new Exception("Unable to Generate Rect Without assigned cam");
        }

        Bounds bound;
        /// Begin Door Specific
        if(CameraController.self.type == Door.Type.Garage)
        {
            bound = Utils.GetTotalBounds(CameraController.door.transform);
        }        
        else
        {
            bound = GetBounds();
        }
        /// End Door specific

        Vector3 center = bound.center;
        Vector3 extents = bound.extents;

        // Projecting all eight corners is needed because under perspective or rotation any corner
        // can become the extreme on screen.
        Vector2[] pointsOnScreen = new[] {
                WorldToScreenPoint(cam,new Vector3(center.x - extents.x,center.y - extents.y,center.z - extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x + extents.x,center.y - extents.y,center.z - extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x - extents.x,center.y - extents.y,center.z + extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x + extents.x,center.y - extents.y,center.z + extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x - extents.x,center.y + extents.y,center.z - extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x + extents.x,center.y + extents.y,center.z - extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x - extents.x,center.y + extents.y,center.z + extents.z)),
                WorldToScreenPoint(cam,new Vector3(center.x + extents.x,center.y + extents.y,center.z + extents.z))
            };

        var min = pointsOnScreen[0];
        var max = min;
        // The rectangle spans the smallest and largest x and y of the projected corners, in screen
        // pixels.
        foreach(Vector3 point in pointsOnScreen)
        {
            min = Vector3.Min(min, point);
            max = Vector3.Max(max, point);
        }

        return new Rect(x: min.x, y: min.y, width: max.x - min.x, height: max.y - min.y);
    }

    private Vector2 WorldToScreenPoint(Camera cam, Vector3 world)
    {
        return cam.WorldToScreenPoint(world);
    }

    private bool _isDirty;
    public bool IsDirty { get { return _isDirty; } }

    public void SetDirty()
    {
        _isDirty = true;
    }

    /// <summary>
    /// Update internal cached data if dirty
    /// </summary>
    public void Update()
    {
        _isDirty = false;
        this.cachedBound = GetBounds();
        this.cachedScreenRect = this.GetScreenRect();
    }

    /// <summary>
    /// Generate bound of consumer (i.e. like sprite's bound)
    /// </summary>
    public abstract Bounds GetBounds();
}
