/// <summary>
/// A country as the address lookup knows it: its English name and its ISO 3166-1 codes.
/// </summary>
public class CountryEntry {
    public readonly string name;
    public readonly string alpha2;
    public readonly string alpha3;

    /// <summary>
    /// Values are stored as given, with no checks.
    /// </summary>
    public CountryEntry(string name, string alpha2, string alpha3) {
        this.name = name;
        this.alpha2 = alpha2;
        this.alpha3 = alpha3;
    }
}
