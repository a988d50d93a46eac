using System.IO;
using Xunit;
using static App;

// What the catalogue server gives beyond the Place Objects menu: the settings' environments and the catalogue
// that an online run keeps for offline use.
public class CatalogueTests
{
    const string Environment = "Canvas/SettingsCanvas(Clone)/Holder/Accordion/Sections/General Settings/Body/Content/dropdown_normal(Clone)/Dropdown";
    const string Environments = Environment + "/Dropdown List/Viewport/Content/";

    // The environments are the server's list; a chosen one is assigned with its material from the skybox bundle.
    [Fact]
    public void TheEnvironmentsComeFromTheServerAndAChosenOneIsAssigned()
    {
        // The list is dumped while the dropdown is open. "Item 2: Sunset" is the name the dropdown
        // gives its third item, following the "Item N: text" pattern.
        string output = App.Run(App.NewProperty, "click Canvas/ToolbarHolder/Toolbar/RightAnchor/Settings", "wait 10",
            "click " + Environment, "dump " + Environments, "click " + Environments + "Item 2: Sunset", "wait 10");

        Assert.Contains("Item Label \"Clear Sky\"", output);
        Assert.Contains("Item Label \"Overcast\"", output);
        Assert.Contains("Environment: Sunset", output);
        Assert.DoesNotContain("not downloaded", output);   // neither the list nor the bundle
    }

    // Offline, the Place Objects menu shows the catalogue that the last online run downloaded and kept.
    [Fact]
    public void OfflineTheKeptCatalogueIsUsed()
    {
        string dir = App.NewDataFolder();
        App.RunIn(dir, App.AsGuest);
        // This entry is not in the server's catalogue, so "Spa" can only appear if the offline run
        // reads this kept file.
        File.AppendAllText(Path.Combine(dir, "Objects.ids"), "300 \"Bathroom/Spa\" centre=(0,0.4,0) extents=(1,0.4,1)\n");   // marks the kept copy

        // The true argument makes this run offline, on the same folder the online run filled.
        string output = App.RunIn(dir, true, Commands(App.NewProperty,
            new[] { "click Canvas/ToolbarHolder/Toolbar/LeftAnchor/Place Objects", "wait 30", "dump DraggableUICanvas/POPanel/ScrollView/Viewport/Content" }));

        Assert.Contains("Text \"Bath 1\"", output);
        Assert.Contains("Text \"Spa\"", output);
    }
}
