/*
 * Drives the app through scripted command lists (click, type, wait, dump, call) and checks the
 * text of UI object dumps. Shared object paths and reusable command arrays are joined with
 * Commands into one script per run. A test that runs twice in the same data folder reads, in its
 * second run, what the first run stored. Shown extracts a setting's value from a dump, and
 * substrings of the output keep each check on the dump taken at the right moment.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static App;

// Settings, the theme's defaults, the property address popup and multiplayer sessions.
public class SettingsTests
{
    const string Site = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Site";
    /// <summary>
    /// Ends with a slash, so a menu item's name is appended directly, as in SiteItem + "Save".
    /// </summary>
    const string SiteItem = Site + "/Dropdown Menu/Viewport/Content/";
    const string Panel = "Canvas/SettingsCanvas(Clone)/Holder";
    const string General = Panel + "/Accordion/Sections/General Settings/Body/Content";
    const string Advanced = Panel + "/Accordion/Sections/Advanced Setting/Body/Content";
    const string Popup = App.Popups + "/PopupUtility(Clone)";
    const string Address = App.Popups + "/AddressPropertyPopup(Clone)";

    static readonly string[] OpenSettings = { "click Canvas/ToolbarHolder/Toolbar/RightAnchor/Settings", "wait 10" };
    static readonly string[] Save = { "click " + Site, "click " + SiteItem + "Save", "wait 10" };
    /// <summary>
    /// The popup is dumped before Button2 is clicked, so a test can read the confirmation question
    /// and then accept it.
    /// </summary>
    static readonly string[] StartSession =
        { "click " + Site, "click " + SiteItem + "Multiplayer", "wait 5", "dump " + Popup, "click " + Popup + "/Window/Buttons/Button2", "wait 30" };


    // The value a setting shows: the text of the first field or caption after its label in a dump.
    static string Shown(string dump, string label)
    {
        // Lines are trimmed so a label matches at any nesting depth.
        string[] lines = dump.Split('\n').Select(l => l.Trim()).ToArray();
        // IndexOf finds only the first matching label, so a caller that wants a later section must
        // pass a substring starting there.
        int i = Array.IndexOf(lines, "Label \"" + label + "\"");
        Assert.True(i >= 0, "no setting '" + label + "' in:\n" + dump);
        // The value is the first field, caption or option line anywhere after the label; First
        // throws if none follows.
        string value = lines.Skip(i + 1).First(l => l.StartsWith("InputField \"") || l.StartsWith("Caption \"") || l.StartsWith("OptionLabel \""));
        // For example, InputField "5.91" gives 5.91": the text after the first quote. TrimEnd then
        // removes the trailing quote, leaving 5.91.
        return value.Substring(value.IndexOf('"') + 1).TrimEnd('"');
    }

    [Fact]
    public void SettingsChangedInThePanelAreKeptAndShownInTheChosenUnit()
    {
        string dir = App.NewDataFolder();
        // The first run changes the character height and the unit, then closes the panel so the
        // changes are stored in the data folder.
        App.RunIn(dir, Commands(App.NewProperty, OpenSettings,
            new[] { "type " + General + "/slider_normal(Clone)/InputField 1.8",
                    "click " + Advanced + "/dropdown_normal(Clone)/Dropdown",
                    "click " + Advanced + "/dropdown_normal(Clone)/Dropdown/Dropdown List/Viewport/Content/Item 1: feet",
                    "click " + Panel + "/Header/CloseButton", "wait 10" }));

        // A second run in the same folder, so every value checked here comes from what the first
        // run kept.
        string output = App.RunIn(dir, Commands(App.NewProperty, OpenSettings, new[] { "dump " + Panel }));

        Assert.Equal("feet", Shown(output, "Unit of Measurement"));
        // 1.8 m is 5.905 ft, shown rounded to two places.
        Assert.Equal("5.91", Shown(output, "Character Height"));         // 1.8 m
        // The Virtual Reality section repeats the Character Height label, and Shown would
        // otherwise stop at the General one.
        Assert.Equal("5.58", Shown(output.Substring(output.IndexOf("HeaderText \"Virtual Reality\"")), "Character Height"));   // VR: 1.7 m
        Assert.Equal("0.33", Shown(output, "Indoor wall thickness"));    // 0.1 m
        Assert.Equal("0.66", Shown(output, "Outdoor wall thickness"));   // 0.2 m
        Assert.Equal("60.00", Shown(output, "Camera View Angle"));       // an angle: not converted
    }

    [Fact]
    public void TheThemeGivesTheDefaultsThatResetToDefaultRestores()
    {
        string output = App.Run(App.NewProperty, Commands(OpenSettings, new[]
        {
            "dump " + Panel,
            "type " + General + "/slider_normal(Clone)/InputField 1.8",
            "click " + Panel + "/ResetToDefault", "wait 10", "dump " + Popup,
            "click " + Popup + "/Window/Buttons/Button2", "wait 10", "dump " + General,
        }));

        Assert.Contains("+- TOOLBAR as 'DataNode'", output);   // the CSV theme, read from Resources
        Assert.Equal("1.60", Shown(output, "Character Height"));
        Assert.Equal("60.00", Shown(output, "Camera View Angle"));
        Assert.Equal("0.10", Shown(output, "Indoor wall thickness"));
        Assert.Equal("meters", Shown(output, "Unit of Measurement"));
        // The output is cut at the reset popup, so the values read from it come from the General
        // dump taken after the reset, not from the first dump of the panel.
        string reset = output.Substring(output.IndexOf("Title \"Hold on!\""));
        Assert.Contains("Description \"This will change the setting values to our default settings\"", reset);
        // 1.60 here, after 1.8 was typed, shows the reset restored the default.
        Assert.Equal("1.60", Shown(reset, "Character Height"));
    }

    // The search (the Loqate stand-in's addresses.txt) lists as the postcode is typed, a postcode of several addresses
    // as those; the one picked is saved in the file and shown again once it is reopened (from jane's list, offline).
    [Fact]
    public void TheAddressIsAskedBeforeTheFirstSaveFoundSavedAndItsCountryIsRemembered()
    {
        const string Found = Address + "/Addresses/ScrollView/Viewport/Content";
        const string SaveAs = App.Popups + "/SaveScenePopup(Clone)/Window";
        string dir = App.NewDataFolder();
        string first = App.RunIn(dir, Commands(App.NewProperty, Save, new[]
        {
            "dump " + Address,
            "click " + Address + "/Country", "click " + Address + "/Country/Dropdown List/Viewport/Content/Item 107: Ireland",
            "type " + Address + "/PostCode nowhere", "wait 10", "dump " + Found,
            "type " + Address + "/PostCode D02 X285", "wait 10", "dump " + Found,
            "click " + Found + "/Grafton Court, 14 Grafton Street Dublin 2, Dublin, Co. Dublin, D02 X285", "click " + Address + "/Save", "wait 20",
            "dump " + SaveAs + "/Header", "type " + SaveAs + "/FileName Flat", "click " + SaveAs + "/Footer/Button(Clone)[1]", "wait 60",
            "call LoqateUtility.CaptureInteractiveFindv110 x false IRL|Nowhere o IRL 10 en", "wait 10", "dump Canvas/NotificationViewModel/ContentArea",
        }));
        // Adds the user with a sketch list: the file copy and the Sketch row put Flat among jane's
        // sketches for the next run.
        string user = App.AddJane(dir, remembered: true, daysSinceLogin: 1);
        File.Copy(Path.Combine(dir, "Scenes", "Flat.apex3d"), Path.Combine(user, "Sketches", "Flat.apex3d"));
        App.Sql(Path.Combine(user, "Scribe.db"), "INSERT INTO Sketch VALUES (1, 42, 'device', 'Flat.apex3d', NULL, '42', '2024-01-01T00:00:00.000', "
            + "'42', '2024-01-01T00:00:00.000', 0, NULL, 1, 0, 1)");
        // Waits for the start to settle, opens tile 1 of the scene browser, then opens Edit
        // Address on that property.
        string second = App.RunIn(dir, true, Commands(new[] { "wait 150", "click " + App.SceneBrowser
            + "/Window/FileBrowser/VerticalSelection(Clone)/ScrollView/Viewport/Content/LoadSceneItem(Clone)[1]/MainFrameButton", "wait 60",
            "click " + Site, "click " + SiteItem + "Edit Address", "wait 10", "dump " + Address }));

        Assert.Contains("Title \"Add Address\"", first);
        Assert.Contains("Caption \"United Kingdom\"", first);
        // Each dump of the search results begins with a Content line. Piece 1 holds the results
        // for "nowhere" and piece 2 the results for D02 X285, with children indented by two
        // spaces.
        string[] lists = first.Split("\nContent\n");
        Assert.False(lists[1].StartsWith("  "), lists[1]);   // nothing matches
        Assert.Equal(3, lists[2].Split('\n').Count(l => l.StartsWith("  ") && l.EndsWith("Grafton Street Dublin 2, Dublin, Co. Dublin, D02 X285")));
        Assert.Contains("HeaderText \"Save As...\"", first);   // the save goes on once the address is found
        // The final call asks the search for an Id it doesn't know, and the failure is shown as a
        // notification.
        Assert.Contains("Message \"Loqate Error: Unknown Id\"", first);
        Assert.Contains("Title \"Edit Address\"", second);
        Assert.Contains("RetrievedAddress \"14, Grafton Court, Grafton Street, Dublin 2, Dublin, D02 X285, Ireland\"", second);
        Assert.Contains("Caption \"Ireland\"", second);
    }

    [Fact]
    public void AMultiplayerSessionStartsForTheOpenProperty()
    {
        // The Multiplayer object is dumped to find the player's target, and the notification area
        // is dumped to read the session message.
        string output = App.Run(App.NewProperty, Commands(StartSession, new[] { "dump Multiplayer", "dump Canvas/NotificationViewModel/ContentArea" }));

        Assert.Contains("Description \"Start a multiplayer session for Untitled?", output);
        Assert.Contains("Message \"You have created multiplayer session Untitled\"", output);
        Assert.Contains("  PlayerTarget_1", output);   // this player's target under the Multiplayer object
    }

    [Fact]
    public void LeavingTheSessionAsksFirstThenDisconnects()
    {
        const string Leave = Popup + "/Window/Buttons/Button2";
        string output = App.Run(App.NewProperty, Commands(StartSession, new[]
        {
            "click " + Site, "click " + SiteItem + "Multiplayer", "wait 5", "dump " + Popup,
            "click " + Leave, "wait 30", "dump Multiplayer", "dump Canvas/NotificationViewModel/ContentArea",
        }));

        // The cut starts at the leave popup, so the session dump taken before leaving, which holds
        // PlayerTarget_1, is excluded from these checks.
        string left = output.Substring(output.IndexOf("Title \"Hold On!\""));
        Assert.Contains("Description \"Leaving this property will remove you from this multiplayer session\"", left);
        Assert.Contains("Text \"Leave Multiplayer\"", left);
        Assert.Contains("Message \"You have left multiplayer session Untitled\"", left);
        Assert.DoesNotContain("PlayerTarget_1", left);
    }
}
