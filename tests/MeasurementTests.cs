using Xunit;

public class MeasurementTests
{
    [Fact]
    public void MetresSplitIntoFeetAndInchesAndBack()
    {
        // 1 m is 39.37 in, so 3 whole feet and 3.37 inches; the way back must give 1 m to four
        // decimal places.
        MeasurementConversionUtils.MeterToFeetInches(1f, out float feet, out float inches);
        Assert.Equal(3f, feet);
        Assert.Equal(3.37f, inches, 2);
        Assert.Equal(1f, MeasurementConversionUtils.FeetInchesToMeter(feet, inches), 4);
    }

    // A room's size in feet and inches, as its label shows it: 4.87 m is 15' 11.7", which rounds up into the feet.
    [Fact]
    public void InchesRoundedUpToTwelveCarryIntoTheFeet()
    {
        var size = new ImperialDimension();
        MeasurementConversionUtils.MeterToFeetInches(4.87f, out size.w_feet, out size.w_inches);
        MeasurementConversionUtils.MeterToFeetInches(1f, out size.h_feet, out size.h_inches);
        size.Validate();
        Assert.Equal("16' 0\" x 3' 3\"", size.GetStringEquivalent());
    }
}
