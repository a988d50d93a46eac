using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// The sketch preference of the signed-in user (SketchPreference.json, synced down into the user's folder):
/// floor names, room types, area and measurement types, layers, default materials and colours, area
/// thresholds, logos and watermarks. Without a preference file the defaults below apply and hasData is false.
/// A scene file carries the preference it was made with (jsonText), which GetDataFromJSONString applies on load.
/// </summary>
public class UserPreference
{
    public const string FILE_NAME = "SketchPreference.json";

    const float DEFAULT_UNUSABLE_AREA_THRESHOLD = 0.25f;
    const float DEFAULT_LOW_HEAD_HEIGHT_DISTANCE = 1.5f;

    public string jsonText { get; private set; }
    public bool hasData { get; private set; }

    public FloorName[] floorNames { get; private set; }
    public RoomType[] roomTypes { get; private set; }
    public AreaTypePrefs[] areaTypes { get; private set; }
    public LayerPref[] layerTypes { get; private set; }
    public LogosAndWatermark[] logos { get; private set; }

    public string defaultFloorMaterial { get; private set; }
    public Color defaultFloorMaterialColor { get; private set; }
    public string defaultCeilingMaterial { get; private set; }
    public Color defaultCeilingMaterialColor { get; private set; }
    public string defaultInteriorWallMaterial { get; private set; }
    public Color defaultInteriorWallColor { get; private set; }
    public string defaultExteriorWallMaterial { get; private set; }
    public Color defaultExteriorWallColor { get; private set; }

    /// <summary>Gaps narrower than this (metres) between an object and a wall are unusable floor area.</summary>
    public float unusableAreaThreshold { get; private set; }

    /// <summary>Floor under a ceiling lower than this (metres) counts as low head height.</summary>
    public float lowHeadHeightDistance { get; private set; }

    public UserPreference()
    {
        SetDefaults();
    }

    /// <summary>
    /// Loads the preference file of the signed-in user, or the defaults when nobody is signed in or the
    /// user has no preference file.
    /// </summary>
    public void LoadJSON()
    {
        string path = PreferencePath();
        if (path != null && File.Exists(path))
        {
            GetDataFromJSONString(File.ReadAllText(path));
        }
        else
        {
            // The area data is rebuilt here too, since GetDataFromJSONString is not called.
            SetDefaults();
            Walkthrough2D.AreaModule.AreaPortalData.InitializeFromUserPreference();
        }
    }

    /// <summary>Applies a preference JSON, then rebuilds the area groups and layers from it.</summary>
    public void GetDataFromJSONString(string json)
    {
        ReadJSON(json);
        Walkthrough2D.AreaModule.AreaPortalData.InitializeFromUserPreference();
    }

    /// <summary>
    /// Defaults are set first, so keys missing from the JSON keep their defaults. An empty,
    /// unparsable or non-object JSON leaves jsonText null and hasData false.
    /// </summary>
    void ReadJSON(string json)
    {
        SetDefaults();
        if (string.IsNullOrEmpty(json))
        {
            return;
        }

        JSONNode root;
        try
        {
            root = JSON.Parse(json);
        }
        catch (Exception e)
        {
            Debug.LogError("UserPreference: unable to read the preference JSON: " + e.Message);
            return;
        }
        if (root == null || !root.IsObject)
        {
            Debug.LogError("UserPreference: the preference JSON is not an object");
            return;
        }

        // jsonText is kept only once the JSON has parsed as an object.
        jsonText = json;

        floorNames = ReadArray(root["FloorNames"], n => new FloorName(n));
        roomTypes = ReadArray(root["RoomTypes"], n => new RoomType(n));
        layerTypes = ReadArray(root["LayerTypes"], n => new LayerPref(n));
        logos = ReadArray(root["LogosAndWatermarks"], n => new LogosAndWatermark(n));

        // Measurement types serve only to link area types. Each area type takes the first one
        // whose name equals its MeasurementType value; without a match it keeps what its
        // constructor gave.
        MeasurementType[] measurementTypes = ReadArray(root["MeasurementTypes"], n => new MeasurementType(n));
        areaTypes = ReadArray(root["AreaTypes"], n => new AreaTypePrefs(n));
        foreach (AreaTypePrefs areaType in areaTypes)
        {
            string measurementName = areaType.GetValue("MeasurementType");
            foreach (MeasurementType measurement in measurementTypes)
            {
                if (measurementName != null && measurement.data.name == measurementName)
                {
                    areaType.measurement = measurement;
                    areaType.model.measurementType = measurement.data;
                    break;
                }
            }
        }

        defaultFloorMaterial = MapMaterial(root["DefaultFloorMaterial"]);
        defaultFloorMaterialColor = ReadColor(root["DefaultFloorMaterialColour"]);
        defaultCeilingMaterial = MapMaterial(root["DefaultCeilingMaterial"]);
        defaultCeilingMaterialColor = ReadColor(root["DefaultCeilingMaterialColour"]);
        defaultInteriorWallMaterial = MapMaterial(root["DefaultInteriorWallMaterial"]);
        defaultInteriorWallColor = ReadColor(root["DefaultInteriorWallColour"]);
        defaultExteriorWallMaterial = MapMaterial(root["DefaultExteriorWallMaterial"]);
        defaultExteriorWallColor = ReadColor(root["DefaultExteriorWallColour"]);

        unusableAreaThreshold = ReadFloat(root["UnusableAreaThreshold"], DEFAULT_UNUSABLE_AREA_THRESHOLD);
        lowHeadHeightDistance = ReadFloat(root["LowHeadHeightDistance"], DEFAULT_LOW_HEAD_HEIGHT_DISTANCE);

        hasData = true;
    }

    /// <summary>
    /// The material id (BasicMaterial id, e.g. "Bricks 1") that a preference names, by its name or by a
    /// resource path ending with it; null when it names none.
    /// </summary>
    public static string MapMaterial(string materialName)
    {
        if (string.IsNullOrEmpty(materialName))
        {
            return null;
        }

        // Only the part after the last slash is looked up: " Textures/Walls/Bricks 1 " gives
        // "Bricks 1". A trailing slash leaves nothing and gives null.
        string name = materialName.Trim();
        int slash = name.LastIndexOf('/');
        if (slash >= 0)
        {
            name = name.Substring(slash + 1);
        }
        if (name.Length == 0)
        {
            return null;
        }

        BasicMaterial material = BasicMaterial.Find(name);
        return material != null ? material.id : null;
    }

    /// <summary>
    /// Arrays start empty, never null, and colours start white.
    /// </summary>
    void SetDefaults()
    {
        jsonText = null;
        hasData = false;

        floorNames = new FloorName[0];
        roomTypes = new RoomType[0];
        areaTypes = new AreaTypePrefs[0];
        layerTypes = new LayerPref[0];
        logos = new LogosAndWatermark[0];

        defaultFloorMaterial = null;
        defaultCeilingMaterial = null;
        defaultInteriorWallMaterial = null;
        defaultExteriorWallMaterial = null;
        defaultFloorMaterialColor = Color.white;
        defaultCeilingMaterialColor = Color.white;
        defaultInteriorWallColor = Color.white;
        defaultExteriorWallColor = Color.white;

        unusableAreaThreshold = DEFAULT_UNUSABLE_AREA_THRESHOLD;
        lowHeadHeightDistance = DEFAULT_LOW_HEAD_HEIGHT_DISTANCE;
    }

    static string PreferencePath()
    {
        LoginController login = MainSystem.login;
        string userPath = login != null ? login.userPath : null;
        if (string.IsNullOrEmpty(userPath))
        {
            return null;
        }
        return Path.Combine(userPath, FILE_NAME);
    }

    /// <summary>
    /// A node that is not an array gives an empty array.
    /// </summary>
    static T[] ReadArray<T>(JSONNode node, Func<JSONNode, T> create)
    {
        var items = new List<T>();
        JSONArray array = node.AsArray;
        if (array != null)
        {
            for (int i = 0; i < array.Count; i++)
            {
                items.Add(create(array[i]));
            }
        }
        return items.ToArray();
    }

    /// <summary>
    /// A missing or empty colour value gives white.
    /// </summary>
    static Color ReadColor(JSONNode node)
    {
        string hex = node.Value;
        return string.IsNullOrEmpty(hex) ? Color.white : ColorConverterUtils.HexToColor(hex);
    }

    /// <summary>
    /// Numbers and non-empty strings go through AsFloat; anything else, such as a missing key or an
    /// empty string, gives fallback.
    /// </summary>
    static float ReadFloat(JSONNode node, float fallback)
    {
        return node.IsNumber || (node.IsString && node.Value.Length > 0) ? node.AsFloat : fallback;
    }
}
