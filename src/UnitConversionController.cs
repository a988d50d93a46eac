/*
 * Keeps the active unit of measurement and the decimal-place setting on a singleton, and converts
 * values between meters and the active unit. It also builds DataNode trees that list the
 * selectable units and decimal places. The Assign methods rebuild a tree, find the child whose ID
 * matches, and copy that child's value onto the singleton instance. ConversionExtensions sends
 * FloatNode values through the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitConversionController : MonoSingleton<UnitConversionController>
{
    public const string ROOT_KEY = "MEASUREMENT";
    public const string ID_KEY = "ID";
    public const string MEASUREMENT_KEY = "UM";

    public const string ROOT2_KEY = "DECIMALPLACES";
    public const string ID2_KEY = "ID";
    public const string DECIMALPLACES_KEY = "DP";

    /// <summary>
    /// Only its name is read, by IsDefaultMeasurement.
    /// </summary>
    private static MeasurementUnit defaultMeasurement = new MeasurementUnit("meters", "m", 1f);
    /// <summary>
    /// This is the key used to look up conversions. UnitOfMeasurement overwrites it with a node's
    /// UM string, which holds the unit's name, so it only resolves while unit names equal their
    /// dictionary keys.
    /// </summary>
    private string _currentMeasurementUnit = "meters";

    private Dictionary<string, MeasurementUnit> _conversions;
    public Dictionary<string, MeasurementUnit> conversions => _conversions;

    public int decimalPlaces = 2;
    public UnitConversionController()
    {
        // Fills the default table so lookups work before any other setup.
        PopulateConversions(null);
    }

    /// <summary>
    /// A null argument builds the meters and feet defaults, and any other dictionary is adopted by
    /// reference as it is.
    /// </summary>
    private void PopulateConversions(Dictionary<string, MeasurementUnit> conversions)
    {
        if (conversions == null)
        {
            _conversions = new Dictionary<string, MeasurementUnit>();
            _conversions.Add("meters", new MeasurementUnit("meters", "m", 1f));
            _conversions.Add("feet", new MeasurementUnit("feet", "ft", 3.28084f));
        }
        else
        {
            _conversions = conversions;
        }
    }

    private MeasurementUnit GetCurrentMeasurementUnit()
    {
        // The TryGetValue result is ignored, so an unknown unit name yields the default value of
        // MeasurementUnit.
        conversions.TryGetValue(_currentMeasurementUnit, out var unit);
        return unit;
    }

    public string GetCurrentUnit()
    {
        return GetCurrentMeasurementUnit().unit;
    }

    public float GetConvertedValue(float val)
    {
        // Each factor is units per meter. For example, 2 m in feet gives 2 × 3.28084 = 6.56168.
        return val * GetCurrentMeasurementUnit().conversion;
    }

    public float GetBaseMeasurement(float val)
    {
        // This is the inverse of GetConvertedValue. For example, 6.56168 ft / 3.28084 gives 2 m.
        return val / GetCurrentMeasurementUnit().conversion;
    }

    public bool IsDefaultMeasurement()
    {
        return defaultMeasurement.name.Equals(_currentMeasurementUnit);
    }

    #region Serialized Data 
    /*******************************
	 *    ___           _   _       *
	 *   / __| ___ _ __(_)__| |__ _ *
	 *   \__ \/ -_) '_ \ / _` / _` |*
	 *   |___/\___| .__/_\__,_\__,_|*
	 *            |_|               *
	 * Serialized Node Generation   *
	 *******************************/

    //Unit of Measurement
    public static DataNode UnitMeasurement => UnitOfMeasurementData();

    /// <summary>
    /// IDs 0 and 1 are the values that AssignUnitOFMeasurement matches against.
    /// </summary>
    public static DataNode UnitOfMeasurementData()
    {
        DataNode data = DataNode.Create(ROOT_KEY);
        data.AddChild(UnitOfMeasurementDataNode(0, "meters"));
        data.AddChild(UnitOfMeasurementDataNode(1, "feet"));
        return data;
    }

    private static DataNode UnitOfMeasurementDataNode(int id, string unitMeasure)
    {
        // Needs the singleton instance, and the indexer throws if unitMeasure is not a key in
        // conversions.
        string name = MonoSingleton<UnitConversionController>.Instance.conversions[unitMeasure].name;
        DataNode data = DataNode.Create(name);
        var ID = IntNode.CreateIntNode(ID_KEY, id);
        data.AddChild(ID);
        var measurement = StringNode.CreateStringNode(MEASUREMENT_KEY, name);
        data.AddChild(measurement);
        return data;
    }

    public static void AssignUnitOFMeasurement(int id)
    {
        // UnitMeasurement rebuilds the whole tree on every access.
        foreach (DataNode child in UnitMeasurement.ChildrenEnumberable())
        {
            if (child.FindChild<IntNode>(ID_KEY).IntValue == id)
            {
                UnitOfMeasurement(child);
                return;
            }
        }
        // When no ID matches, the current unit is left unchanged.
        Utils.LogError("Unable to Acquire Unit of Measurement Data from ID, Unit of Measurement will use default setup");
    }

    private static void UnitOfMeasurement(DataNode data)
    {
        // If this check fails, nothing is assigned and nothing is logged.
        if (data.HasChild<DataNode>(MEASUREMENT_KEY))
        {
            var unitMeasure = data.FindChild<StringNode>(MEASUREMENT_KEY).StrValue;
            MonoSingleton<UnitConversionController>.Instance._currentMeasurementUnit = unitMeasure;
            return;
        }
    }


    //Decimal Places Transmission
    public static DataNode DecimalPlaces => DecimalPlacesData();

    public static DataNode DecimalPlacesData()
    {
        DataNode data = DataNode.Create(ROOT2_KEY);
        // Each label is both the node name and its DP value, and each ID equals its label's
        // number.
        data.AddChild(DecimalPlacesDataNode(0, "0"));
        data.AddChild(DecimalPlacesDataNode(1, "1"));
        data.AddChild(DecimalPlacesDataNode(2, "2"));
        data.AddChild(DecimalPlacesDataNode(3, "3"));
        return data;
    }

    private static DataNode DecimalPlacesDataNode(int id, string decimalPlaces)
    {
        DataNode data = DataNode.Create(decimalPlaces);
        var ID = IntNode.CreateIntNode(ID_KEY, id);
        data.AddChild(ID);
        var DP = StringNode.CreateStringNode(DECIMALPLACES_KEY, decimalPlaces);
        data.AddChild(DP);
        return data;
    }

    public static void AssignDecimalPlaces(int id)
    {
        foreach (DataNode child in DecimalPlaces.ChildrenEnumberable())
        {
            if (child.FindChild<IntNode>(ID_KEY).IntValue == id)
            {
                // AssignDecimalPlaces calls this only for the node whose ID matched.
                Decimal(child);
                return;
            }
        }
        // When no ID matches, decimalPlaces keeps its current value.
        Utils.LogError("Unable to Acquire Decimal Places Data from ID, Decimal Places will use default setup");
    }

    private static void Decimal(DataNode data)
    {
        if (data.HasChild<DataNode>(ID_KEY))
        {
            // The value is read from the ID, not from the DP string. This gives the same number
            // because the IDs equal the labels, so ID 2 sets 2 places.
            var decimalPlaces = data.FindChild<IntNode>(ID_KEY).IntValue;
            MonoSingleton<UnitConversionController>.Instance.decimalPlaces = decimalPlaces;
            return;
        }
    }
    #endregion
}

public static class ConversionExtensions
{
    public static float GetConvertedUnitValue(this FloatNode fNode)
    {
        // Returns 0 when the instance or the node is missing, so a result of 0 can also mean that
        // no conversion happened.
        if (MonoSingleton<UnitConversionController>.Instance == null || fNode == null)
            return 0f;

        return MonoSingleton<UnitConversionController>.Instance.GetConvertedValue(fNode.FloatValue);
    }

    public static float GetBaseUnitValue(this FloatNode fNode)
    {
        // Same guard as GetConvertedUnitValue, and here the value is divided back to meters.
        if (MonoSingleton<UnitConversionController>.Instance == null || fNode == null)
            return 0f;

        return MonoSingleton<UnitConversionController>.Instance.GetBaseMeasurement(fNode.FloatValue);
    }
}
