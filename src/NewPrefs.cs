/*
 * Wraps SimpleJSON preference nodes in typed readers for area types, layers, measurement types,
 * room types, floor names and logo or watermark images. AreaTypePrefs, LayerPref and
 * MeasurementType copy their values out once in the constructor, while RoomType, FloorName and
 * LogosAndWatermark keep the node and read it again on every property access. Several readers try
 * a specific key first and then fall back to a generic "Name" key. RoomType fills missing values
 * from CameraController.self settings and MainSystem.userPrefs, so those must exist before its
 * properties are read.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using SimpleJSON;
using Walkthrough2D;
using Walkthrough2D.AreaModule;
using UnityEngine;
using UnityEngine.UI;

//================= All Classes used for preferences ==============
public class AreaTypePrefs
{
    private JSONNode _jNode;
    public AreaType model;
    public MeasurementType measurement;

    public AreaTypePrefs(JSONNode jNode)
    {
        _jNode = jNode;
        model = new  AreaType();
        
        // "AreaName" wins and "Name" is only read when it yields null, so a node may use either
        // key.
        model.areaName = GetValue("AreaName");
        if (model.areaName == null)
        {
            model.areaName = GetValue("Name");
        }
        // The conflict index is read as an integer straight from the node rather than through
        // GetValue.
        model.conflictIndex = jNode["ConflictIndexforWalls"].AsInt;
    }

    public string GetValue(string key)
    {
        return  _jNode[key];
    }
}

public class LayerPref
{
    private JSONNode layerJSONode;

    public string layerName { get; private set; }
    public HashSet<string> areaNames { get; private set; }

    /// <summary>
    /// With a null node the instance keeps an empty area set and the "Unnamed Layer" name, and only
    /// an error is logged.
    /// </summary>
    public LayerPref(JSONNode jNode)
    {
        layerJSONode = jNode;
        areaNames = new HashSet<string>();
        layerName = "Unnamed Layer";
        if (layerJSONode == null)
        {
            Utils.LogError("Unable to recognize layer names");
            return;
        }

        // Duplicate area names in the array collapse into one entry because the set ignores
        // repeats.
        var jsonAreaNames = layerJSONode["AreaName"];
        for (int i = 0; i < jsonAreaNames.Count; i++)
        {
            areaNames.Add(jsonAreaNames[i]);
        }

        // The default name is replaced whenever the node exists, even by whatever the LayerName
        // key yields.
        layerName = layerJSONode["LayerName"];
    }
}

public class MeasurementType
{
    private JSONNode _jNode;
    /// <summary>
    /// Fully qualified because this class has the same name as the module type it fills.
    /// </summary>
    public Walkthrough2D.AreaModule.MeasurementType data;

    public MeasurementType(JSONNode jNode)
    {
        _jNode = jNode;
        data = new Walkthrough2D.AreaModule.MeasurementType();
        
        data.name = GetValue("TypeName");
        if (data.name == null)
        {
            data.name = GetValue("Name");
        }
        // Each value is converted by a string extension method. Walls, doors and windows get both
        // a side setting and an include setting, while low head height, columns and stairs get
        // only an include setting.
        data.perimeterWalls    = GetValue("PerimeterWalls").GetSideType();
        data.includedWalls     = GetValue("IncludedWalls").GetIncludeType();
        data.perimeterDoors    = GetValue("PerimeterDoors").GetSideType();
        data.includedDoors     = GetValue("IncludedDoors").GetIncludeType();
        data.perimeterWindows  = GetValue("PerimeterWindows").GetSideType();
        data.includedWindow   = GetValue("IncludedWindows").GetIncludeType();
        data.lowHeadHeight     = GetValue("LowHeadHeight").GetIncludeType();
        data.columns           = GetValue("Columns").GetIncludeType();
        data.stairs            = GetValue("Stairs").GetIncludeType();
    }

    public string GetValue(string key)
    {
        return  _jNode[key];
    }
}

public class RoomType
{
    public string name
    {
        get
        {
            var roomTypeName = (string) _jNode["RoomTypeName"];
            if (roomTypeName == null)
            {
                roomTypeName = (string) _jNode["Name"];
            }
            return roomTypeName;
        }
    }

    private JSONNode _jNode;

    /// <summary>
    /// Returns the length of the longest configured room name found anywhere in roomName, ignoring
    /// case, or 0 when none match or RoomNames is not an array. Example: RoomNames ["Bed",
    /// "Bedroom"] and roomName "Master Bedroom" both match, giving 7, so a longer configured name
    /// scores higher.
    /// </summary>
    public int GetRoomNameMatchLength(string roomName)
    {
        var roomNamesNode = _jNode["RoomNames"].AsArray;
        if (roomNamesNode == null) return 0;
     
        int totalLen = 0;
        for (int i = 0; i < roomNamesNode.Count; i++)
        {
            string reqRoomName = roomNamesNode[i].Value;
            if (roomName.IndexOf(reqRoomName,StringComparison.OrdinalIgnoreCase)>=0)
            {
                if (reqRoomName.Length > totalLen)
                {
                    totalLen = reqRoomName.Length;
                }
            }
        }
        return totalLen;
    }

    /// <summary>
    /// Accepts AreaName either as a single string or as an array, and returns an empty array when
    /// it is neither.
    /// </summary>
    public string[] areaNames
    {
        get
        {
            string[] ar = new string[0];
            var singleItem = _jNode["AreaName"];
            // A lone string becomes a one-element array.
            if (singleItem != null && !singleItem.IsArray)
            {
                ar = new string[] { singleItem };
            }

            // When AreaName is an array, its items replace the single-item result.
            var arrayItem = _jNode["AreaName"].AsArray;
            if (arrayItem!=null)
            {
                var len = arrayItem.Count;
                ar = new string[len];
                for (int i = 0; i < len; i++)
                {
                    ar[i] = arrayItem[i];
                }
            }
            return ar;
        }
    }

    public string[] roomNames
    {
        get
        {
            List<string> roomNameList = new List<string>();
            var jNode = _jNode["RoomNames"].AsArray;
            // A missing or non-array RoomNames gives an empty array, never null.
            if (jNode == null) return roomNameList.ToArray();
            for (int i = 0; i < jNode.Count; i++)
            {
                roomNameList.Add(jNode[i].Value);
            }
            return roomNameList.ToArray();
        }
    }
    public bool isOutdoor
    {
        // Only the exact, case-sensitive text "Yes" counts as outdoor; anything else, including a
        // missing key, is false.
        get { return _jNode["IsOutdoor"] == "Yes"; }
    }
    public bool hasCeiling
    {
        get
        {
            var hasCeilingFlag = (string)_jNode["HasCeiling"];
            // Without a HasCeiling key, indoor rooms get a ceiling and outdoor rooms do not. When
            // the key is present, only "Yes" means true.
            if (hasCeilingFlag == null)
            {
                return !isOutdoor;
            }
            
            return hasCeilingFlag == "Yes";
        }
    }
    public float wallThickness
    {
        get
        {
            var wallThickness = (string)_jNode["WallThickness"];
            if (wallThickness == null)
            {
                // The default comes from the camera's inner wall thickness, converted to base
                // units.
                return CameraController.self.settings.innerWallThickness.GetBaseUnitValue();
            }
            // float.Parse uses the current culture and throws on text it cannot parse.
            return float.Parse(wallThickness);
        }
    }

    public float wallHeight
    {
        get
        {
            var wallHeight = (string)_jNode["WallHeight"];
            if (wallHeight == null)
            {
                // Rooms without a WallHeight key default to 2.4.
                return 2.4f;
            }
            return float.Parse(wallHeight);
        }
    }
    public Color floorColor
    {

        get
        {
            var floorColor = (string)_jNode["FloorColour"];
            // Unlike the material colours below, a missing floor colour falls back to plain white
            // rather than to a user preference.
            if (!string.IsNullOrEmpty(floorColor))
            {
                return ColorConverterUtils.HexToColor(floorColor);
            }
            return Color.white;
        }
    }
    public string floorMaterial
    {
        get
        {
            // The raw name is mapped first, and the default is used only when the mapped result is
            // null or empty.
            var floorMaterial = UserPreference.MapMaterial((string)_jNode["FloorMaterial"]);
            if (!string.IsNullOrEmpty(floorMaterial))
            {
                return floorMaterial;
            }
            // To use default setting if floor material info not passed by customer
            return MainSystem.userPrefs.defaultFloorMaterial;
        }
    }
    public Color floorMaterialColor
    {
        get
        {
            var floorMaterialColor = (string)_jNode["FloorMaterialColour"];
            if (!string.IsNullOrEmpty(floorMaterialColor))
            {
                return ColorConverterUtils.HexToColor(floorMaterialColor);
            }
            return MainSystem.userPrefs.defaultFloorMaterialColor;
        }
    }
    public string ceilingMaterial
    {

        get
        {
            // Follows the same mapping-then-default pattern as the floor material, using the
            // ceiling default.
            var ceilingMaterial = UserPreference.MapMaterial((string)_jNode["CeilingMaterial"]);
            if (!String.IsNullOrEmpty(ceilingMaterial))
            {
                return ceilingMaterial;
            }
            return MainSystem.userPrefs.defaultCeilingMaterial;
        }
    }

    public Color ceilingMaterialColor
    {
        get
        {
            // A missing or empty hex string falls back to the user's default ceiling colour.
            var ceilingColor = (string)_jNode["CeilingMaterialColour"];
            if (!string.IsNullOrEmpty(ceilingColor))
            {
                return ColorConverterUtils.HexToColor(ceilingColor);
            }
            return MainSystem.userPrefs.defaultCeilingMaterialColor;
        }
    }


    public string wallMaterial
    {
        get
        {
            var wallMaterial = UserPreference.MapMaterial((string)_jNode["WallMaterial"]);
            if (!String.IsNullOrEmpty(wallMaterial))
            {
                return wallMaterial;
            }
            // Room walls fall back to the interior wall default, not to an exterior one.
            return MainSystem.userPrefs.defaultInteriorWallMaterial;
        }
    }

    public Color wallMaterialColor
    {
        get
        {
            var wallMaterialColor = (string)_jNode["WallMaterialColour"];
            if (!string.IsNullOrEmpty(wallMaterialColor))
            {
                return ColorConverterUtils.HexToColor(wallMaterialColor);
            }
            return MainSystem.userPrefs.defaultInteriorWallColor;
        }
    }


    public RoomType(JSONNode node)
    {
        _jNode = node;
    }

    public string GetValue(string key)
    {
        return  _jNode[key];
    }
}

public class FloorName
{
    private JSONNode _jNode;

    public string name
    {
        get { return _jNode["FloorName"]; }
    }

    public int index
    {
        // The order of creation is converted to an int by SimpleJSON's implicit conversion.
        get { return _jNode["OrderOfCreation"]; }
    }

    public FloorName(JSONNode node)
    {
        _jNode = node;
    }

    public string GetValue(string key)
    {
        return  _jNode[key];
    }
}

public class LogosAndWatermark
{
    private JSONNode _jNode;
    Texture2D _imageFile;

    public string type
    {
        get { return _jNode["Type"]; }
    }
    public string imageData
    {
        get { return _jNode["ImageData"]; }
    }
    public string fileName
    {
        get { return _jNode["Filename"]; }
    }
    /// <summary>
    /// The decoded texture is cached after the first successful decode. A failed decode returns
    /// null and is not cached, so every later access tries again.
    /// </summary>
    public Texture2D imageFile
    {
        get
        {
            if (_imageFile != null)
            {
                return _imageFile;
            }
            return _imageFile = GetImage();
        }
    }

    public LogosAndWatermark(JSONNode node)
    {
        _jNode = node;
    }

    public string GetValue(string key)
    {
        return  _jNode[key];
    }

    /// <summary>
    /// Reading imageFile here triggers the decode, so this check can be costly the first time.
    /// </summary>
    public bool IsValidData()
    {
        return imageFile != null;
    }

    public Texture2D GetImage()
    {
        try
        {
            string imgStr = imageData;
            // Drops everything up to and including the first comma, such as a
            // "data:image/png;base64," prefix. Without a comma, IndexOf gives -1, plus 1 is 0, so
            // nothing is removed.
            imgStr = imgStr.Remove(0, imgStr.IndexOf(',') + 1);
            // Starts as a 1x1 texture that LoadImage resizes to the decoded image's size.
            Texture2D tex = new Texture2D(1, 1);
            tex.LoadImage(Convert.FromBase64String(imgStr));
            tex.Apply();
            return tex;
        }
        catch (Exception e)
        {
            // Any failure, such as missing ImageData or invalid base64, is logged and turns into a
            // null result instead of an exception.
            Debug.LogError("Error in converting base64 string to an image. Error: " + e);
        }
        return null;
    }
}

//=================================================================

[Serializable]
public struct VariableMetaData
{
    public string key;
    public VAR_TYPE type;
    /// <summary>
    /// Holds any value as object, so value types are boxed and callers must cast it back according
    /// to type.
    /// </summary>
    public object value;

    /// <summary>
    /// Builds the struct in one call, with the three fields set exactly as passed.
    /// </summary>
    public static VariableMetaData CreateInstance(string key,VAR_TYPE type,object value)
    {
        return new VariableMetaData
        {
            key = key,
            type = type,
            value = value
        };
    }
}
