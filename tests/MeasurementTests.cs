using Xunit;

public class MeasurementTests
{
    [Fact]
    public void MetresSplitIntoFeetAndInchesAndBack()
    {
        MeasurementConversionUtils.MeterToFeetInches(1f, out float feet, out float inches);
        Assert.Equal(3f, feet);
        Assert.Equal(3.37f, inches, 2);
        Assert.Equal(1f, MeasurementConversionUtils.FeetInchesToMeter(feet, inches), 4);
    }
}
