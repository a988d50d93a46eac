/*
 * Holds the eleven window prototypes as one asset, loaded from Resources on first use of
 * basicWindows. That first use also wires each prototype to its factory and bars the bay types
 * from curved walls. allTypes rebuilds its array on every read in a fixed order: five in-wall
 * types, five bay types, then the single pane. The keyboard type cycling steps through that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// WINDOW_TYPES MUST CORRELATE WITH PROPERTY (size, no/s of panes) INSIDE Window.cs and WindowScript.cs
/// </summary>
[CreateAssetMenu(fileName = "BasicWindowTypes", menuName = "Opening/Window Types")]
public sealed class ArchWindowTypes : ScriptableObject
{
    public ArchWindowPrototype casement1, casement2, common, sash, slide;
    public ArchWindowPrototype bayCasement1, bayCasement2, bayCommon, baySash, baySlide;
    public ArchWindowPrototype singlePane;

    static ArchWindowTypes _instance;

    /// <summary>
    /// These arrays are new on each read but hold the same prototype objects, so setting factory
    /// through them changes the asset's prototypes.
    /// </summary>
    public ArchWindowPrototype[] inWallTypes => new ArchWindowPrototype[] { casement1, casement2, common, sash, slide };
    public ArchWindowPrototype[] bayWallTypes => new ArchWindowPrototype[] { bayCasement1, bayCasement2, bayCommon, baySash, baySlide };

    /// <summary>
    /// Does a linear search by id over allTypes; it logs and returns null when nothing matches.
    /// </summary>
    public ArchWindowPrototype GetType(string id)
    {
        foreach (var type in allTypes)
        {
            if (type.id == id)
            {
                return type;
            }
        }

        Debug.Log("Unable to Get Window Type: " + id);
        return null;
    }

    public ArchWindowPrototype[] allTypes
    {
        get
        {
            var types = new List<ArchWindowPrototype>();
            types.AddRange(inWallTypes);
            types.AddRange(bayWallTypes);
            types.Add(singlePane);

            return types.ToArray();
        }
    }

    public static ArchWindowTypes basicWindows
    {
        get
        {
            if(_instance == null)
            {
                _instance = Resources.Load<ArchWindowTypes>("Openings/BasicWindowTypes");
                _instance.InitializeInWalls();
                _instance.InitializeBayWalls();
                _instance.InitializeSinglePane();
            }

            return _instance;
        }
    }

    void InitializeSinglePane()
    {
        _instance.singlePane.factory = ArchWindowFactory.openingFiller;
    }

    void InitializeInWalls()
    {
        foreach (var type in inWallTypes)
        {
            type.factory = ArchWindowFactory.inWall;
        }
    }

    void InitializeBayWalls()
    {
        foreach (var bay in bayWallTypes)
        {
            // This overrides whatever the asset stores, so the type cycling skips every bay type
            // on a curved wall.
            bay.isAttachableOnCurveWall = false;
            bay.factory = ArchWindowFactory.bayWindow;
        }
    }
}
