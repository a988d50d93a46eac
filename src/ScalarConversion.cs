/*
 * Converts lengths between inches, centimetres, millimetres, screen pixels and world units, and
 * formats values as text with the current unit. Pixel conversions use UIHelper.dpi, and world
 * conversions go through the camera's pixels per world unit from WorldToPixel. Formatting reads
 * the unit and decimal places from UnitConversionController.
 */
using Walkthrough2D;
using UnityEngine;

/// <summary>
/// Unit conversion for working between lengths
/// </summary>
static class ScalarConversion
{
    const float INCH_TO_CM = 2.54f;
    const float INCH_TO_MM = 25.4f;
    const float CM_TO_INCH = 1f / 2.54f;

    /// <summary>
    /// Format string and smallest step for two decimal places.
    /// </summary>
    public const string decimalFormat = "f2";
    public const float decimalEps = 0.01f;

    const int DEFAULT_UNIT = 2;

    /// <summary>
    /// With two decimal places and a unit of "m", 4.5 becomes "4.50m²".
    /// </summary>
    public static string ShowAsUnitSq(this float scalar)
    {
        return scalar.ShowAsUnit() + "²";
    }

    public static string ShowAsUnit(this float scalar)
    {
        return scalar.ShowAsDecimal() + MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit();
    }

    public static string ShowAsDecimal(this float scalar)
    {
        return scalar.ToString("f" + MonoSingleton<UnitConversionController>.Instance.decimalPlaces);
    }

    /// <summary>
    /// The int parameter is the number of decimals used, not a unit: 3.14159 with 2 gives "3.14"
    /// before the current unit is appended.
    /// </summary>
    public static string ShowAsUnit(this float scalar, int unit = DEFAULT_UNIT)
    {
        return scalar.ShowAsDecimal(unit) + MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit();
    }

    public static string ShowAsDecimal(this float scalar, int unit = DEFAULT_UNIT)
    {
        var contFormat = "f" + unit;
        return scalar.ToString(contFormat);
    }

    public static string ShowAsUnitRealValue(this float scalar)
    {
        return scalar.ToString() + MonoSingleton<UnitConversionController>.Instance.GetCurrentUnit();
    }

    public static float CentimeterToPixels(float cm)
    {
        return InchesToPixels(cm * CM_TO_INCH);
    }

    public static float InchesToPixels(float inches)
    {
        return inches * UIHelper.dpi;
    }

    /// <summary>
    /// Divides the inches by pixels per world unit, then multiplies by the dpi; a perspective
    /// camera makes WorldToPixel throw here, because no distance is passed.
    /// </summary>
    public static float InchesToUnityDistance(this MmCamera camera, float inches)
    {
        return InchesToPixels(inches / camera.unityCamera.WorldToPixel());
    }

    public static float CentimeterToUnityDistance(this MmCamera camera, float centimetres)
    {
        return camera.InchesToUnityDistance(centimetres * CM_TO_INCH);
    }

    public static float UnityDistanceToCentimeter(this MmCamera camera, float worldDistance)
    {
        return camera.unityCamera.UnityDistanceToCentimeter(worldDistance);
    }

    public static float UnityDistanceToCentimeter(this UnityEngine.Camera camera, float worldDistance)
    {
        return camera.UnityDistanceToInches(worldDistance) * INCH_TO_CM;
    }

    public static float UnityDistanceToMillimeter(this UnityEngine.Camera camera, float worldDistance)
    {
        return camera.UnityDistanceToInches(worldDistance) * INCH_TO_MM;
    }

    /// <summary>
    /// With 100 pixels per unit, a distance of 2 spans 200 pixels, which at a dpi of 100 is 2
    /// inches, or 5.08 cm.
    /// </summary>
    public static float UnityDistanceToInches(this UnityEngine.Camera camera, float worldDistance)
    {
        return camera.WorldToPixel() * worldDistance / UIHelper.dpi;
    }

    public static float PixelsToInches(float pixels)
    {
        return pixels / UIHelper.dpi;
    }

    public static float PixelsToCentimeters(float pixels)
    {
        return PixelsToInches(pixels) * INCH_TO_CM;
    }

    /// <summary>
    /// For an orthographic camera, half the screen height over the orthographic size: 1000 pixels
    /// high at size 5 gives 100 pixels per unit. A perspective camera needs a distance, and without
    /// one the call throws.
    /// </summary>
    public static float WorldToPixel(this UnityEngine.Camera camera, float? distance = null)
    {
        if (camera.orthographic)
        {
            return UnityEngine.Screen.height / 2f / camera.orthographicSize;
        }

        if (distance.HasValue)
        {
            return UnityEngine.Screen.height / (2 * distance.Value * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad));
        }

        throw new System.Exception("No Supported state of Camera World to Pixel");
    }

    /// <summary>
    /// Measures the world distance between the screen points one pixel apart at the bottom left.
    /// </summary>
    public static float UnitsPerPixel(this Camera cam)
    {
        Vector3 x1 = cam.ScreenToWorldPoint(Vector3.zero);
        Vector3 x2 = cam.ScreenToWorldPoint(Vector3.right);
        return Vector3.Distance(x1, x2);
    }

    public static float PixelsPerUnit(this Camera cam)
    {
        return 1 / cam.UnitsPerPixel();
    }
}
