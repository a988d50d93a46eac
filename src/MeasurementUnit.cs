// This class stores information about measurement units
// It has a name, a unit string, and a conversion factor

public class MeasurementUnit {
	public string name {get; private set;}
	public string unit {get; private set;}
	public float conversion {get; private set; }

	/// <summary>
	/// The values are set only here and cannot change after construction.
	/// </summary>
	public MeasurementUnit(string name, string unit, float conversion) {
		this.name = name;
		this.unit = unit;
		this.conversion = conversion;
	}
}
