/*
 * Describes one opening to be placed in a wall, built from a resource path by the static factories
 * as a door, a window or an empty opening. Each factory looks up a prototype by the id left after
 * the folder prefix is stripped, sets only the matching prototype field, and copies its size axes
 * and thumbnail. The Is* flags are derived from which prototype field is non-null. The path itself
 * is filled in afterwards by OpeningHandler.CreateOpeningDataFromPath.
 */
using System;
using UnityEngine;

[Serializable]
public sealed class OpeningCreateData
{
    public string path;
    
    /// <summary>
    /// Falls back to Door.Type.Single when no door prototype is set, so callers can read it without
    /// checking IsDoor first.
    /// </summary>
    public Door.Type doorType
    {
        get { return doorPrototype == null ? Door.Type.Single : doorPrototype.type; }
    }

    public ArchDoorPrototype doorPrototype { get; private set; }

    public ArchWindowPrototype windowType { get; private set; }

    public ArchEmptyOpeningPrototype openingType { get; private set; }
    
    public SizeEvaluator.Axes sizeProtocol { get; private set; }

    public Texture2D thumbnail { get; private set; }

    /// <summary>
    /// Private so instances only come from the static factories, whose object initializers reach
    /// the private setters.
    /// </summary>
    private OpeningCreateData()
    {
        
    }

    public bool IsDoor { get { return doorPrototype != null; } }
    public bool IsWindow { get { return windowType != null; } }

    /// <summary>
    /// Real doors and empty door openings both count as floor openings;
    /// OpeningHandler.SetOpeningPlacement uses this to run them from 0 to their height.
    /// </summary>
    public bool IsOnFloor { get { return IsDoor || IsEmptyDoor; } }
    /// <summary>
    /// Compares by reference against the shared door-opening prototype, so only that exact instance
    /// counts as an empty door.
    /// </summary>
    public bool IsEmptyDoor { get { return IsEmptyOpening && openingType == ArchEmptyOpeningTypes.emptyOpenings.doorOpening; } }
    public bool IsEmptyWindow { get { return IsEmptyOpening && openingType == ArchEmptyOpeningTypes.emptyOpenings.windowOpening; } }
    public bool IsEmptyOpening { get { return openingType != null; } }

    /// <summary>
    /// Returns null instead of throwing when no basic door prototype matches the id, which lets
    /// CreateOpeningDataFromPath retry the path as an empty opening.
    /// </summary>
    public static OpeningCreateData CreateDoor(string path)
    {
        string id = OpeningHandler.GetDoorIDFromPath(path);
        ArchDoorPrototype proto = ArchDoorTypes.basicDoors.GetType(id);
        if (proto == null)
        {
            return null;
        }
        return CreateDoor(proto);
    }
    private static OpeningCreateData CreateDoor(ArchDoorPrototype prototype)
    {
        return new OpeningCreateData
        {
            doorPrototype = prototype,
            windowType = null,
            sizeProtocol = prototype.defaultSize,
            thumbnail = prototype.texture2D
        };
    }

    public static OpeningCreateData CreateWindow(string path)
    {
        string id = OpeningHandler.GetWindowIDFromPath(path);
        ArchWindowPrototype proto = ArchWindowTypes.basicWindows.GetType(id);
        if (proto == null)
        {
            return null;
        }
        return CreateWindow(proto);
    }
    private static OpeningCreateData CreateWindow(ArchWindowPrototype type)
    {
        return new OpeningCreateData
        {
            windowType = type,
            doorPrototype = null,
            sizeProtocol = SizeEvaluator.Axes.CreateDefaultAxes(1f, 1f),
            thumbnail = type.texture2D
        };
    }
    /// <summary>
    /// The door folder is checked before the window folder; a path matching neither throws.
    /// </summary>
    public static OpeningCreateData CreateEmptyOpening(string path)
    {
        string id = null;

        if (OpeningHandler.IsDoorPath(path))
        {
            id = OpeningHandler.GetDoorIDFromPath(path);
        }
        else if (OpeningHandler.IsWindowPath(path))
        {
            id = OpeningHandler.GetWindowIDFromPath(path);
        }

        if (id == null)
        {
            throw new Exception("Unable to retrieve id of Empty Opening");
        }

        return CreateEmptyOpening(ArchEmptyOpeningTypes.emptyOpenings.GetType(id));
    }

    public const float DEFAULT_WINDOW_BOTTOM = 1.1f;
    /// <summary>
    /// AssignTarget must run first because GetHeight reads whatever target was assigned last.
    /// Example: a window 1.2 tall gets a centre of 1.1 + 0.6 = 1.7.
    /// </summary>
    public float GetDefaultWindowCenter(Opening opening)
    {
        SizeEvaluator.AssignTarget(opening, sizeProtocol);
        float windowHeight = SizeEvaluator.GetHeight();
        float windowCenter = DEFAULT_WINDOW_BOTTOM + windowHeight / 2;
        return windowCenter;
    }
    private static OpeningCreateData CreateEmptyOpening(ArchEmptyOpeningPrototype prototype)
    {
        return new OpeningCreateData
        {
            openingType = prototype,
            windowType = null,
            doorPrototype = null,
            sizeProtocol = prototype.defaultSize,
            thumbnail = prototype.texture2D
        };
    }
}
