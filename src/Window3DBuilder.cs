/*
 * Base for 3D window builders. SetData takes the metadata, derives the opening rectangle and lets
 * the subclass fill in panel lines. Create builds a holder object at the opening's middle, lets
 * the subclass add geometry through OnCreate3D and tags every child "Window". CreatePanelChild is
 * the shared helper that scales, places and rotates one prefab panel between two points and sets
 * up its collider. Refresh destroys the last view and creates a new one.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Window builder used for in-wall window
/// </summary>
public abstract class Window3DBuilder : Walkthrough2D.ViewCreator, Walkthrough2D.ViewRefresher, Walkthrough2D.ViewDestroyer
{     
    #region Properties
    /// <summary>
    /// These properties derive from metadata, so they are usable only after SetData.
    /// </summary>
    public string typeID => metadata.type.id;
    protected ArchWindowMetadata metadata { get; private set; }
    protected Window window => opening.window;
    public Opening opening => metadata.openingParent;
    protected Wall wall => metadata.wallParent;
    protected Rect openingRect { get; private set; }
    protected GameObject holderGameobject { get; private set; }
    protected Transform holderTransform { get; private set; }

    public GameObject createdView { get; private set; }
    public Transform viewTransform => createdView.transform;

    public List<Panel2D> panels { get; private set; }

    protected bool addColliderPerPanel = false;
    #endregion

    #region Methods
    public static T NewBuilder<T>(ArchWindowMetadata metadata) where T: Window3DBuilder, new()
    {
        var newObj = new T();
        newObj.SetData(metadata);
        return newObj;
    }

    #region 3D Builder
    protected const float THICKNESS_3D = 0.05f;

    /// <summary>
    /// Create a building block set for 3D representation, including a holder and panes
    /// </summary>
    protected abstract void OnCreate3D();

    public void Create()
    {
        // Create replaces createdView without removing an earlier view; Refresh calls Destroy
        // first.
        createdView = Create3D(metadata);
    }

    GameObject Create3D(ArchWindowMetadata data)
    {
        holderGameobject = new GameObject("WindowHolder");
        holderTransform = holderGameobject.transform;

        // SetData runs again here, rebuilding panels and resetting addColliderPerPanel. A subclass
        // must therefore set that flag in PopulatePanel or OnCreate3D for it to apply.
        SetData(data);

        PositionHolder();
        OnCreate3D();
        SetChildrenAsWindow();

        return holderGameobject;
    }

    public void SetData(ArchWindowMetadata data)
    {
        metadata = data;
        openingRect = opening.GetParametricRect();
        panels = new List<Panel2D>();
        addColliderPerPanel = false;
        PopulatePanel(panels);
    }

    protected abstract void PopulatePanel(List<Panel2D> panel);

    void PositionHolder()
    {
        var midPt = (opening.GetWorldStartPt() + opening.GetWorldEndPt()) / 2;
        var height = opening.wall.transform.position.y + opening.GetHeightOffset();
        // The holder sits at the midpoint of the opening's ends, raised to the wall's y plus the
        // opening offset and the opening's center height.
        midPt.y = height + opening.GetCenter().y;
        holderTransform.position = midPt;
    }

    void SetChildrenAsWindow()
    {
        foreach (var child in holderGameobject.transform.GetComponentsInChildren<Transform>())
        {
            child.gameObject.tag = "Window";
        }
    }

    protected virtual GameObject CreatePanel()
    {
        return (GameObject)GameObject.Instantiate(metadata.type.panelPrefab);
    }

    /// <summary>
    /// Create a panel object
    /// </summary>
    /// <param name="startPt">panel begin in world point, minus holder transform</param>
    /// <param name="endPt">panel end in world point, minus holder transform</param>
    /// <returns>the standard panel</returns>
    protected GameObject CreatePanelChild(Vector3 startPt, Vector3 endPt)
    {
        var paneTransform = CreatePanel();

        var bound = metadata.type.panelBound;
        var panelLength = Vector3.Distance(startPt, endPt);
        var targetScaleValue = new Vector3(panelLength, openingRect.height, THICKNESS_3D);
        // For example, prefab extents (0.5,1,0.1) mean a size of (1,2,0.2). A 1.5 long panel in a
        // 2.4 high opening then gives scale (1.5,1.2,0.25), since thickness is fixed at 0.05.
        var newScaleValue = ComputeScale(targetScaleValue, bound.extents);
        paneTransform.transform.localScale = newScaleValue;
        paneTransform.transform.position = (endPt + startPt) / 2;
        // The world midpoint is set before parenting; SetParent keeps the world position by
        // default, and the local y is replaced afterwards.
        paneTransform.transform.SetParent(holderTransform.transform);

        SetLocalYPosition(opening, paneTransform.transform, bound, newScaleValue);
        RotatePanel(startPt, endPt, paneTransform.transform);

        var collider = paneTransform.GetComponent<BoxCollider>();
        if (addColliderPerPanel)
        {
            if (collider == null)
            {
                collider = paneTransform.AddComponent<BoxCollider>();
            }

            // Dividing by the scale makes the collider's world size match the panel length and the
            // opening height; its depth is 0.25 in local units.
            var size = collider.size;
            size.x = panelLength / newScaleValue.x;
            size.y = openingRect.height / newScaleValue.y;
            size.z = 0.25f;
            var colliderPos = collider.center;
            var worldBoundCenter = Utils.GetTotalBounds(paneTransform.transform).center;
            var localBoundCenter = paneTransform.transform.InverseTransformPoint(worldBoundCenter);
            // The collider is centered vertically on the rendered bounds and keeps its local x and
            // z center.
            colliderPos.y = localBoundCenter.y;
            collider.center = colliderPos;
            collider.size = size;
        }


        // Without per-panel colliders, any collider on the prefab is removed at once.
        if(collider != null && !addColliderPerPanel)
        {
            Object.DestroyImmediate(collider);
        }

        return paneTransform;
    }

    void SetLocalYPosition(Opening opening, Transform panel, Bounds bound, Vector3 localScale)
    {
        var pos = panel.transform.localPosition;
        pos.y = (opening.top - opening.bottom) / 2;
        // Subtracting the scaled bounds center puts the prefab's visual center half the opening
        // height above the holder origin.
        pos.y -= bound.center.y * localScale.y;
        panel.transform.localPosition = pos;
    }

    /// <summary>
    /// Rotate the panel according to the startPt and endPt
    /// </summary>
    void RotatePanel(Vector3 startPt, Vector3 endPt, Transform panel)
    {
        var lengthVector = endPt - startPt;

        // For example, going from start (0,0,0) to end (0,0,1), atan2 gives 90, so the panel turns
        // -90 degrees about Y, which points its local x along world +z.
        var angleInDegree = -Mathf.Atan2(lengthVector.z, lengthVector.x) * Mathf.Rad2Deg;
        panel.transform.Rotate(new Vector3(0, angleInDegree, 0));
    }

    /// <summary>
    /// Compute panel's local scale for a target extents
    /// </summary>
    Vector3 ComputeScale(Vector3 targetExtents, Vector3 sourceExtents)
    {
        var newScaleValue = Vector3.zero;
        newScaleValue.x = targetExtents.x / (sourceExtents.x * 2);
        newScaleValue.y = targetExtents.y / (sourceExtents.y * 2);
        newScaleValue.z = targetExtents.z / (sourceExtents.z * 2);

        return newScaleValue;
    }
    #endregion
    #endregion

    #region ViewDestroyer
    public virtual void Destroy()
    {
        if(createdView != null)
        {
            Utils.DestroyObject(createdView);
        }
    }
    #endregion

    #region ViewRefresher
    public virtual void Refresh()
    {
        Destroy();
        Create();
    }
    #endregion
}
