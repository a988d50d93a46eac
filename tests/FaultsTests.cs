using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static App;

// Mends of faults on the main paths that gave a job a visible result: the Place Objects panel opened by a wall's
// AddDoor opener, and the stairs' Support section. Screen pixels, origin bottom-left.
public class FaultsTests
{
    const string Left = "Canvas/ToolbarHolder/Toolbar/LeftAnchor";
    const string Window = "Canvas/SelectionMenu/SelectionObjectPanel/NewSelectionObjectWindow";

    /// <summary>
    /// Press and release at one point, then 30 frames for the result to appear.
    /// </summary>
    static string[] Tap(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 2", "release", "wait 30" };

    // Tap and hold, then drag: a wall from (x0,y0) to (x1,y1) in the sketch.
    static string[] Wall(int x0, int y0, int x1, int y1) => new[]
    {
        "pointer " + x0 + " " + y0, "press", "wait 12",
        "pointer " + (x0 + (x1 - x0) / 5) + " " + (y0 + (y1 - y0) / 5), "wait 2", "pointer " + x1 + " " + y1, "wait 3", "release", "wait 5",
    };

    /// <summary>
    /// The text is escaped, so it is matched literally rather than as a pattern.
    /// </summary>
    static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

    // A wall's AddDoor opener opens the Place Objects panel on the door tab: each door type is listed once.
    [Fact]
    public void AddDoorListsEachDoorTypeOnce()
    {
        // The four walls close a square from (800,500) to (1200,800). The first tap, at x 880 on
        // the bottom wall, selects that wall.
        string output = App.Run(App.NewProperty, Commands(Wall(800, 500, 1200, 500), Wall(1200, 500, 1200, 800), Wall(1200, 800, 800, 800),
            Wall(800, 800, 800, 500), Tap(880, 500), Tap(937, 395), new[] { "dump DraggableUICanvas/POPanel/ScrollView/Viewport/Content" }));

        // The newline on both sides and the two-space indent mean only a line holding exactly the
        // name counts. A longer label containing it does not.
        Assert.Equal(1, Count(output, "\n  Single Swing\n"));
        Assert.Equal(1, Count(output, "\n  Garage\n"));
    }

    // The stairs' Support section offers the support and the style beneath as check boxes, the stairs' own
    // (Boxed, Steps) checked; a tap on "To Floor" checks that instead.
    [Fact]
    public void TheStairsSupportSectionOffersSupportAndStyleBeneath()
    {
        const string Cells = Window + "/SelectionAccordionView/Sections/Support/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        // The fifth wall, at x 950, splits the square in two. The drag starts on an item of the
        // panel's tab 7 and releases at (1100,540), and the tap just beside that point selects
        // what was placed.
        string output = App.Run(App.NewProperty, Commands(
            Wall(700, 300, 1200, 300), Wall(1200, 300, 1200, 700), Wall(1200, 700, 700, 700), Wall(700, 700, 700, 300), Wall(950, 300, 950, 700),
            new[] { "wait 30", "click " + Left + "/Walk", "click " + Left + "/Walk/Dropdown Menu/Viewport/Content/Aerial", "wait 60",
                "click " + Left + "/Place Objects", "wait 30", "click DraggableUICanvas/POPanel/TabPanel/POTab(Clone)[7]", "wait 5",
                "pointer 142 878", "press", "wait 3", "pointer 182 858", "wait 3", "pointer 600 600", "wait 3", "pointer 1100 540", "wait 5", "release", "wait 30" },
            Tap(1112, 569),
            new[] { "click Canvas/SelectionMenu/SelectionObjectPanel/ButtonGroup/ToggleButton(Clone)[17]", "wait 30", "dump " + Window,
                "click " + Cells + "/GridItemPoolCell[1]/Content/checkbox_buttons(Clone)/ToggleGroup/ToggleCheckBox(Clone)[2]/Box", "wait 30", "dump " + Cells }));

        // If the window dump is missing, IndexOf gives -1 and Substring throws, so the test fails
        // there. Removing \r lets the \n in the patterns match Windows line ends.
        string opened = output.Substring(output.IndexOf("\nNewSelectionObjectWindow")).Replace("\r", "");
        Assert.Contains("TxtTitle \"Stair Support\"", opened);
        Assert.Contains("TitleText \"Stair Support\"", opened);
        Assert.Contains("TitleText \"Style Beneath\"", opened);
        foreach (string label in new[] { "None", "Boxed", "Under Sides", "Under Central", "Steps", "Smooth", "To Floor" })
            Assert.Contains("Label \"" + label + "\"", opened);
        // Inside the window dump, Grid is indented, so an unindented "\nGrid" first occurs at the
        // root of the later dump of Cells. Before it is the state as the window opened. A "Check"
        // line directly followed by a Label line marks a checked box.
        string[] checkedBefore = Regex.Matches(opened.Substring(0, opened.IndexOf("\nGrid")), "Check\\n\\s*Label \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        Assert.Equal(new[] { "Boxed", "Steps" }, checkedBefore);
        string[] checkedAfter = Regex.Matches(opened.Substring(opened.IndexOf("\nGrid")), "Check\\n\\s*Label \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        // After the tap on a box in the second cell, only that cell's choice changes: "To Floor"
        // replaces "Steps", and "Boxed" stays.
        Assert.Equal(new[] { "Boxed", "To Floor" }, checkedAfter);
    }
}
