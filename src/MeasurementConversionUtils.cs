/// <summary>
/// Converts lengths between meters, feet and inches using fixed factors, and splits a meter value
/// into whole feet plus leftover inches.
/// </summary>
public class MeasurementConversionUtils
{
    public const float FEETTOINCHES = 12f;
    public const float METERTOINCH = 39.37008f;
    public const float METERTOFEET = 3.28084f;

    public static void MeterToFeetInches(float meter, out float feet, out float inches)
    {
        float total = MeterToFeet(meter);
        // The fractional part of the feet value becomes the inches, and feet keeps the whole part.
        // For example, 1 m gives 3.28084 ft, which splits into 3 ft and 0.28084 × 12 ≈ 3.37 in.
        inches = total % 1;
        feet = total - inches;
        inches = FeetToInches(inches);
    }

    public static float MeterToFeet(float meter)
    {
        return meter * METERTOFEET;
    }

    public static float FeetToInches(float feet)
    {
        return feet * FEETTOINCHES;
    }

    public static float FeetInchesToMeter(float feet, float inches)
    {
        return (feet / METERTOFEET) + (inches / METERTOINCH);
    } 
}
