/*
 * Holds a width and height in metres, parsed from text such as 3.50m x 4.25m and formatted back
 * with a cached result. Setting either property marks the cache stale. GetStringEquivalent
 * reformats only when a value changed, no string is cached yet, or the irregular flag differs from
 * the cached one.
 */
using UnityEngine;

public class MetricDimension
{
    private float _width;
    private float _height;
    
    public float width
    {
        get
        {
            return _width;
        }
        set
        {
            _width = value;
            hasValueChange = true;
        }
    }

    public float height
    {
        get
        {
            return _height;
        }
        set
        {
            _height = value;
            hasValueChange = true;
        }
    }

    private bool hasValueChange;
    private bool cachedIsIrregular;
    private string cachedStringEquivalent;

    /// <summary>
    /// Characters that are not numeric placeholders are copied literally, so a width of 3.5 formats
    /// as 3.50m max.
    /// </summary>
    private const string MAX_FORMAT = "{0:0.00m max} x {1:0.00m max}";
    private const string DEFAULT_FORMAT = "{0:0.00m} x {1:0.00m}";

    public MetricDimension()
    {
        width = height = 0;
        cachedStringEquivalent = null;
        // Clears the flag the setters above just raised; Parse's object initializer sets the
        // properties afterwards, so parsed values still format on first use.
        hasValueChange = cachedIsIrregular = false;
    }
    
    public static MetricDimension Parse(string value)
    {
        string[] values = new string[] { "", "" };
        int numValues = 0;
        // max is removed before x so that its m is not taken as a separator. Each remaining m ends
        // one number, so 3.50m4.25m splits into 3.50 and 4.25, and input must hold at most two m
        // markers.
        value = value.Replace("max", "");
        value = value.Replace("x", "");
        value = value.Replace(" ", "");
        value = value.Trim();
        int beginIndex = 0;
        
        for (int i = 0; i < value.Length; i++)
        {
            if (value[i].Equals('m'))
            {
                values[numValues] = value.Substring(beginIndex, i - beginIndex);
                numValues += 1;
                beginIndex = i + 1;
            }
        }

        // A missing value, as from text with only one m, parses as 0.
        if (string.IsNullOrEmpty(values[0]))
        {
            values[0] = "0";
        }
        if (string.IsNullOrEmpty(values[1]))
        {
            values[1] = "0";
        }
        return new MetricDimension { width = (float)System.Convert.ToDecimal(values[0]), height = (float)System.Convert.ToDecimal(values[1]) };
    }

    public bool Equals(MetricDimension dimension)
    {
        return width == dimension.width && height == dimension.height;
    }

    public string GetStringEquivalent(bool isIrregularRoom = false)
    {
        if (!hasValueChange && cachedStringEquivalent != null && cachedIsIrregular == isIrregularRoom)
            return cachedStringEquivalent;

        string format = isIrregularRoom ? MAX_FORMAT : DEFAULT_FORMAT;
        cachedStringEquivalent = string.Format(format, width, height);
        cachedIsIrregular = isIrregularRoom;
        hasValueChange = false;
        return cachedStringEquivalent;
    }
}
