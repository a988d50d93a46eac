using System;
using UnityEngine;

/// <summary>
/// This used for in-wall window and bay window
/// </summary>
[Serializable]
public sealed class ArchWindowPrototype : ArchOpeningPrototype
{
    /// <summary>
    /// used to compute the 3D mesh bound
    /// </summary>
    public Bounds panelBound
    {
        get
        {
            // Computed from the prefab once and cached. A later panelPrefab change does not update
            // it.
            _panelBounds = _panelBounds ?? Utils.GetTotalBounds(panelPrefab.transform);
            return _panelBounds.Value;
        }
    }
    /// <summary>
    /// Private and nullable, so it is not serialized and is rebuilt after each load.
    /// </summary>
    Bounds? _panelBounds = null;
    public GameObject panelPrefab;
    public float ratio = -1;
    public bool isAttachableOnCurveWall;
    public ArchWindowFactory factory;
}
