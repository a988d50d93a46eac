/*
 * Holds a width and height in feet and inches, parsed from and formatted to text such as 12' 6" x
 * 10' 3". Validate renormalizes the values into whole feet plus remaining inches.
 */
using UnityEngine;

public class ImperialDimension
{
    public float h_feet;
    public float h_inches;
    public float w_feet;
    public float w_inches;
    
    public ImperialDimension()
    {
        h_feet = w_feet = 0;
        h_inches = w_inches = 0;
    }

    //"min x max"
    public static ImperialDimension Parse(string value)
    {
        string[] values = new string[4];
        int numValues = 0;
        // The literal x is removed before ' and " become x delimiters. For 12' 6" x 10' 3" this
        // gives 12x6x10x3x after spaces go, which splits into 12, 6, 10 and 3 as width feet, width
        // inches, height feet and height inches.
        value = value.Replace("max", "");
        value = value.Replace("x", "");
        value = value.Replace("\"", "x");
        value = value.Replace("'", "x");
        value = value.Replace(" ", "");
        value = value.Trim();
        int beginIndex = 0;
        for(int i = 0; i < value.Length; i++)
        {
            if (value[i].Equals('x'))
            {
                values[numValues] = value.Substring(beginIndex, i - beginIndex);
                numValues += 1;
                beginIndex = i + 1;
            }
        }
        return new ImperialDimension { w_feet = (float)System.Convert.ToDecimal(values[0]), w_inches = (float)System.Convert.ToDecimal(values[1]), h_feet = (float)System.Convert.ToDecimal(values[2]), h_inches = (float)System.Convert.ToDecimal(values[3]) };
    }

    public void Validate()
    {
        w_inches = Mathf.Round(w_inches + MeasurementConversionUtils.FeetToInches(w_feet));
        h_inches = Mathf.Round(h_inches + MeasurementConversionUtils.FeetToInches(h_feet));
        
        // Splits the rounded total inches into whole feet and the rest: 74 inches gives 74/12 =
        // 6.1667, fraction 0.1667, so 6 feet and about 2 inches.
        w_feet = w_inches / 12;
        w_inches = w_feet % 1;
        w_feet -= w_inches;
        w_inches *= 12;
        
        h_feet = h_inches / 12;
        h_inches = h_feet % 1;
        h_feet -= h_inches;
        h_inches *= 12;
    }

    public string GetStringEquivalent(bool isIrregularRoom = false)
    {
        // {0:0} rounds each value to a whole number; the irregular form adds max after each side,
        // which Parse strips again.
        string value = string.Format(isIrregularRoom ? "{0:0}' {1:0}\" max x {2:0}' {3:0}\" max" : "{0:0}' {1:0}\" x {2:0}' {3:0}\"", w_feet, w_inches, h_feet, h_inches);
        return value;
    }

    public bool Equals(ImperialDimension dimension)
    {
        return w_feet == dimension.w_feet && w_inches == dimension.w_inches && h_feet == dimension.h_feet && h_inches == dimension.h_inches; 
    }
}
