using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static App;

// The 2D sketch editor: drawing walls and rooms, selecting, moving, the selection menu, deleting.
// The plan's camera shows 1 m as 49 px; screen pixels, origin bottom-left.
public class SketchTests
{
    const string Holder = "Sketch-Holder";
    const string Menu = "Canvas/SelectionMenu";
    const string Accordion = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections";


    // Tap and hold, then drag round a rectangle and back near the start: four walls that close a room
    // (8 m x 6 m between (800,500) and (1200,800)).
    static readonly string[] DrawRoom =
    {
        "pointer 800 500", "press", "wait 10",
        "pointer 900 500", "wait 2", "pointer 1000 500", "wait 2", "pointer 1100 500", "wait 2", "pointer 1200 500", "wait 10",
        "pointer 1200 600", "wait 2", "pointer 1200 700", "wait 2", "pointer 1200 800", "wait 10",
        "pointer 1100 800", "wait 2", "pointer 1000 800", "wait 2", "pointer 900 800", "wait 2", "pointer 800 800", "wait 10",
        "pointer 800 700", "wait 2", "pointer 800 600", "wait 2", "pointer 800 514", "wait 10",
        "release", "wait 10",
    };

    /// <summary>
    /// A new property with the room already drawn, as most tests here start.
    /// </summary>
    static readonly string[] NewRoom = Commands(App.NewProperty, DrawRoom);

    /// <summary>
    /// A short press, unlike the hold that starts a wall.
    /// </summary>
    static string[] Tap(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 2", "release", "wait 10" };

    // A tap on the bottom wall selects it; its menu's opener toggles stand in a column beside the tap, 56 px apart:
    // WallResize, WallCurve, AddDoor, AddWindow, WallHide, Paste, Delete.
    static readonly string[] SelectBottomWall = Tap(880, 500);
    /// <summary>
    /// Openers sit 57 px right of the tap and 7 px above it, one row every 56 px down: row 0 at
    /// 507, AddDoor at 395, WallHide at 283.
    /// </summary>
    static string[] Opener(int row) => Tap(937, 507 - 56 * row);

    // A slider of an accordion in a dump: its label, then (after the slider's parts) its input field's text.
    static string Field(string label, string value) => "Label \"" + label + "\"\n(?:.*\n)*?\\s*InputField \"" + value + "\"\n";

    /// <summary>
    /// Counts literal occurrences; the text is escaped, not a pattern.
    /// </summary>
    static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

    // The dump of the last "dump PATH" command: from the line naming PATH's object to the end.
    static string LastDump(string output, string name) => output.Substring(output.LastIndexOf("\n" + name) + 1);

    // A room, then three walls from its right-hand corners that close a second room (4 m x 6 m) against it: the two
    // rooms share that wall, now an inner one and thinner.
    [Fact]
    public void HoldAndDragDrawsWallsThatCloseARoom()
    {
        // The second drag starts, with a hold, at the first room's bottom right corner and ends at
        // its top right one, reusing that wall.
        string output = App.Run(NewRoom, "dump " + Holder + "/WallHolder", "dump " + Holder + "/RoomNameHolder",
            "pointer 1200 500", "press", "wait 10", "pointer 1300 500", "wait 2", "pointer 1400 500", "wait 10", "pointer 1400 650", "wait 2",
            "pointer 1400 800", "wait 10", "pointer 1300 800", "wait 2", "pointer 1200 800", "wait 10", "release", "wait 10", "dump " + Holder + "/RoomNameHolder");

        // The only WallHolder dump comes before the second room, so these are the first room's
        // four walls.
        Assert.Equal(4, Count(LastDump(output, "WallHolder").Split("\nRoomNameHolder")[0], "  Wall"));
        Assert.Contains("Room_Name \"Room\"", output);
        Assert.Contains("Metric_Dimension \"7.95m x 5.91m\"", output);
        // The first room gains 5 cm, half of what the shared wall loses going from 0.2 m outdoor
        // to 0.1 m indoor thickness.
        Assert.Equal(new[] { "8.00m x 5.91m", "3.92m x 5.91m" }, Regex.Matches(LastDump(output, "RoomNameHolder"), "Metric_Dimension \"(.*)\"").Select(m => m.Groups[1].Value).ToArray());
    }

    // Without the hold the drag draws nothing; a drag that ends far from its start leaves walls but no room.
    [Fact]
    public void AWallNeedsTheHoldAndARoomNeedsAClosedLoop()
    {
        string output = App.Run(App.NewProperty,
            "pointer 800 500", "press", "pointer 900 500", "wait 2", "pointer 1000 500", "wait 2", "release", "wait 10",
            "dump " + Holder + "/WallHolder",
            "pointer 800 300", "press", "wait 10", "pointer 1000 300", "wait 10", "pointer 1000 250", "wait 2", "pointer 1000 200", "wait 10", "release", "wait 10",
            "dump " + Holder + "/WallHolder", "dump " + Holder + "/RoomNameHolder");

        int first = output.IndexOf("\nWallHolder");
        // Between the first and second WallHolder dumps: the press with no wait before moving drew
        // nothing.
        Assert.Equal(0, Count(output.Substring(first, output.IndexOf("\nWallHolder", first + 1) - first), "  Wall"));
        // The second drag ends 100 px below its turn, far from its start, so it gives two walls
        // and no room.
        Assert.Equal(2, Count(LastDump(output, "WallHolder").Split("\nRoomNameHolder")[0], "  Wall"));
        Assert.DoesNotContain("RoomLabel", LastDump(output, "RoomNameHolder"));
    }

    // A tap selects a wall and shows its menu's seven openers; Shift and a tap add a second wall, leaving only Delete
    // for the two; a tap on empty space deselects and hides the menu.
    [Fact]
    public void TappingSelectsShiftTappingAddsAndTappingEmptySpaceDeselects()
    {
        const string Openers = "dump " + Menu + "/SelectionObjectPanel/ButtonGroup";
        string output = App.Run(NewRoom, Commands(SelectBottomWall, new[] { Openers, "hold LeftShift" }, Tap(1200, 580),
            new[] { "let LeftShift", Openers }, Tap(400, 300), new[] { "dump " + Menu }));

        int first = output.IndexOf("\nButtonGroup"), second = output.IndexOf("\nButtonGroup", first + 1);
        // Between the two ButtonGroup dumps: seven opener toggles for one wall.
        Assert.Equal(7, Regex.Matches(output.Substring(first, second - first), @"ToggleButton\(Clone\)\n").Count);
        // From the second dump up to the SelectionMenu dump: one toggle, Delete, for two walls.
        Assert.Single(Regex.Matches(output.Substring(second, output.IndexOf("\nSelectionMenu") - second), @"ToggleButton\(Clone\)\n"));
        Assert.Contains("SelectionObjectPanel (inactive)", LastDump(output, "SelectionMenu"));
    }

    [Fact]
    public void DraggingASelectedWallMovesIt()
    {
        // "press" with no pointer move starts where the tap left the pointer, on the wall at
        // (880,500); 50 px down is 1.02 m.
        string output = App.Run(NewRoom, Commands(SelectBottomWall, new[]
        {
            "press", "wait 1", "pointer 880 490", "wait 1", "pointer 880 470", "wait 1", "pointer 880 450", "wait 2", "release", "wait 10",
            "dump " + Holder + "/RoomNameHolder",
        }));

        // 5.91 m plus the 1.02 m the bottom wall moved gives 6.93 m.
        Assert.Contains("Metric_Dimension \"7.95m x 6.93m\"", output);
    }

    // A selected wall shows handles on its corners; dragging the bottom left one 1 m left and 1 m down moves that corner
    // alone: the bottom and left walls lengthen (9.00 m and 6.99 m inside), the right and top walls keep their lengths.
    [Fact]
    public void DraggingACornerHandleMovesThatCorner()
    {
        string output = App.Run(NewRoom, Commands(SelectBottomWall, new[] { "dump " + Holder + "/WidgetHolder" },
            Drag(800, 500, 790, 490, 770, 470, 750, 450), new[] { "dump Canvas/DimensionsPanel" }));

        // One handle at each end of the selected wall.
        Assert.Equal(2, Count(output, "JointHandlePrefab(Clone)"));
        Assert.Contains("Action: MoveCorner", output);
        string lengths = LastDump(output, "DimensionsPanel");
        Assert.Contains("TMPro \"9.00m\"", lengths);
        Assert.Contains("TMPro \"6.99m\"", lengths);
        Assert.Contains("TMPro \"7.96m\"", lengths);
        Assert.Contains("TMPro \"5.92m\"", lengths);
    }

    // A tap on the floor selects the room; dragging it moves the whole room 2 m down, keeping its size: a tap 1 m below
    // its old bottom wall, on nothing before, then lands on its floor, and a tap on its left wall where it now stands
    // selects that wall.
    [Fact]
    public void DraggingASelectedRoomMovesItWhole()
    {
        const string Floor = "dump " + Holder + "/RoomHolder";
        // The tap at (1000,450) lies 50 px, about 1 m, below the bottom wall and misses. The drag
        // moves the room down 98 px, 2 m, so the bottom wall is near y 402. The same tap then hits
        // the floor, and (800,430) hits the left wall where it now is.
        string output = App.Run(NewRoom, Commands(Tap(1000, 450), new[] { Floor }, Tap(400, 300), Tap(1000, 600),
            Drag(1000, 600, 1000, 590, 1000, 560, 1000, 502), new[] { "dump " + Holder + "/RoomNameHolder" }, Tap(400, 300), Tap(1000, 450), new[] { Floor },
            Tap(400, 300), Tap(800, 430), new[] { "dump " + Holder + "/WallHolder" }));

        Assert.Contains("Action: MoveRoom", output);
        Assert.Contains("Metric_Dimension \"7.95m x 5.91m\"", LastDump(output, "RoomNameHolder"));
        // The first piece is the RoomHolder dump before the move, cut at Clear; the second is the
        // one after it.
        string[] floors = output.Split("\nRoomHolder\n").Skip(1).ToArray();
        Assert.DoesNotContain("Highlight", floors[0].Split("\nClear")[0]);
        Assert.StartsWith("  Floor\n    Highlight", floors[1]);
        // Only the tapped wall is highlighted.
        Assert.Single(Regex.Matches(LastDump(output, "WallHolder"), "  Wall\n    Highlight\n"));
    }

    // The WallResize opener shows the wall's heights and thickness; a typed height is the wall's new height, shown
    // again when the menu is reopened, while the other walls keep theirs. A typed thickness (0.3 m) is applied by a
    // direction: the third keeps the outer face, so the room is 10 cm shallower inside; it is kept, shown when reopened.
    [Fact]
    public void TheWallSizeMenuSetsTheWallHeightAndThickness()
    {
        const string Grid = Accordion + "/Wall Size/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        const string Height = Grid + "/GridItemPoolCell/Content/slider_normal(Clone)";
        const string Thickness = Grid + "/GridItemPoolCell[3]/Content/radio_buttons_input_field(Clone)";
        // ToggleButton(Clone)[2] is the third direction, the one that keeps the outer face; the
        // thicker 0.3 m wall takes 10 cm from the room, 5.91 m down to 5.81 m. Last, the right
        // wall's opener row 0 at (1285,587), 7 px above its tap.
        string output = App.Run(NewRoom, Commands(SelectBottomWall, Opener(0),
            new[] { "dump " + Accordion, "type " + Height + "/InputField 3.1", "wait 10" },
            new[] { "type " + Thickness + "/InputField 0.3", "wait 10", "click " + Thickness + "/ToggleGroup/ToggleButton(Clone)[2]", "wait 10" },
            Tap(400, 300), SelectBottomWall, Opener(0), new[] { "dump " + Height, "dump " + Thickness, "dump " + Holder + "/RoomNameHolder" },
            Tap(400, 300), Tap(1200, 580), new[] { "pointer 1285 587", "press", "wait 2", "release", "wait 10", "dump " + Height }));

        Assert.Contains("Label \"Wall Height\"", output);
        Assert.Contains("TitleText \"Wall Thickness\"", output);
        Assert.Contains("InputField \"0.20\"", output);
        Assert.Contains("InputField \"0.30\"", LastDump(output, "radio_buttons_input_field(Clone)"));
        Assert.Contains("Metric_Dimension \"7.95m x 5.81m\"", output);
        // From the first root slider dump, the reopened bottom wall, to the last one, the right
        // wall.
        int reopened = output.IndexOf("\nslider_normal(Clone)");
        Assert.Contains("InputField \"3.10\"", output.Substring(reopened, output.LastIndexOf("\nslider_normal(Clone)") - reopened));
        // The right wall keeps the default 2.4 m height.
        Assert.Contains("InputField \"2.40\"", LastDump(output, "slider_normal(Clone)"));
    }

    // Tapping the bottom wall's outer length (8.35 m) opens its editor; a typed length applied from the middle moves
    // both ends: 7 m outside is 6.60 m inside. The edited length is locked (padlock); the padlock unlocks it.
    [Fact]
    public void TappingALengthEditsItAndLocksIt()
    {
        const string Edit = "Canvas/DimensionsPanel/DimensionEditView(Clone)";
        // (1000,483) is on the bottom wall's outer dimension, below the wall.
        string output = App.Run(NewRoom, Commands(Tap(1000, 483), new[]
        {
            "dump " + Edit, "type " + Edit + "/InputFieldEditDimension 7", "click " + Edit + "/Directions/Middle", "wait 10",
            "dump " + Holder + "/RoomNameHolder", "dump Canvas/DimensionsPanel",
            "click Canvas/DimensionsPanel/DimensionLabel(Clone)/Padlock", "wait 10", "dump Canvas/DimensionsPanel",
        }));

        // The editor shows the outer length to three places.
        Assert.Contains("InputFieldEditDimension \"8.348\"", output);
        // Outer minus inner is twice the 0.2 m wall: 7 m outside is 6.60 m inside.
        Assert.Contains("Metric_Dimension \"6.60m x 5.91m\"", output);
        int first = output.IndexOf("\nDimensionsPanel");
        // Between the first and last DimensionsPanel dumps, the padlock follows the edited length.
        Assert.Matches("TMPro \"7.00m\"\\n.*\\n    Padlock\\n", output.Substring(first, output.LastIndexOf("\nDimensionsPanel") - first));
        Assert.DoesNotMatch("    Padlock\\n", LastDump(output, "DimensionsPanel"));
    }

    // The Bluetooth menu joins the Leica meter, whose stand-in sends its reading (7 m), then again as its "=" key: the
    // tapped length's editor takes the reading and the repeat applies it, locked, and opens the next side's editor.
    // A second tap on the menu disconnects. With no meter the connect fails and says so.
    [Fact]
    public void ALeicaReadingFillsALengthAndItsRepeatAppliesIt()
    {
        const string Bluetooth = "click Canvas/ToolbarHolder/Toolbar/RightAnchor/Bluetooth";
        const string Notes = "dump Canvas/NotificationViewModel/ContentArea";
        string output = App.RunIn(App.NewDataFolder(), false, "7", Commands(NewRoom, new[] { Bluetooth, "wait 5" }, Tap(1000, 483),
            new[] { "dump Canvas/DimensionsPanel", Bluetooth, "wait 30", Notes }));
        string none = App.RunIn(App.NewDataFolder(), false, null, Commands(App.NewProperty, new[] { Bluetooth, "wait 30", Notes }));

        Assert.Matches("TMPro \"7.00m\"\n.*\n    Padlock\n", output);
        // The next side's editor holds that side's outer length: 5.91 m inside plus two 0.2 m
        // walls gives 6.311.
        Assert.Contains("InputFieldEditDimension \"6.311\"", LastDump(output, "DimensionsPanel"));
        Assert.Contains("Disconnected to Bluetooth and Disto", LastDump(output, "ContentArea"));
        Assert.Contains("Failed to connect to Bluetooth and Disto", LastDump(none, "ContentArea"));
    }

    // The WallCurve opener puts a handle at the wall's middle; dragging it 1 m bows the wall, which then shows its
    // arc height.
    [Fact]
    public void TheCurveHandleBowsAWall()
    {
        // The handle sits at the wall's middle, (1000,500); dragging it 50 px down gives a 1.02 m
        // arc.
        string output = App.Run(NewRoom, Commands(SelectBottomWall, Opener(1), new[]
        {
            "dump " + Holder + "/WallHolder",
            "pointer 1000 500", "press", "wait 2", "pointer 1000 490", "wait 2", "pointer 1000 470", "wait 2", "pointer 1000 450", "wait 5",
            "release", "wait 10", "dump Canvas/DimensionsPanel",
        }));

        Assert.Contains("CurvingWallHandlePrefab(Clone)", output);
        Assert.Contains("TMPro \"1.02m\"", LastDump(output, "DimensionsPanel"));
    }

    // WallHide takes the wall out (no height, no thickness): the side walls then stop at its inner face, 20 cm shorter
    // outside. The U key brings it back as it was.
    [Fact]
    public void WallHideTakesTheWallOutAndTheUKeyBringsItBack()
    {
        string output = App.Run(NewRoom, Commands(new[] { "dump Canvas/DimensionsPanel" }, SelectBottomWall, Opener(4),
            new[] { "wait 20", "dump Canvas/DimensionsPanel" }, Tap(400, 300), new[] { "key U", "wait 10", "dump Canvas/DimensionsPanel" }));

        // Pieces in order: before the hide, after it, after U.
        string[] panels = output.Split("\nDimensionsPanel").Skip(1).ToArray();
        Assert.Equal(2, Count(panels[0], "TMPro \"6.31m\""));
        // The two side walls now stop at the hidden wall's inner face: 6.31 m less its 0.2 m
        // thickness gives 6.11 m.
        Assert.Equal(2, Count(panels[1], "TMPro \"6.11m\""));
        Assert.Equal(2, Count(panels[2], "TMPro \"6.31m\""));
        Assert.Equal(2, Count(panels[2], "TMPro \"5.91m\""));
    }

    // The + key zooms in: a tap beyond the wall's end (8.2 m wide = 400 px) finds the wall once it is drawn larger;
    // a drag on empty space pans the plan, and the same tap misses it again.
    [Fact]
    public void KeysZoomAndADragPansThePlan()
    {
        const string Panel = "dump " + Menu + "/SelectionObjectPanel";
        // The tap 100 px past the wall's end selects nothing until the plan is zoomed twice; the
        // 200 px drag left then pans the wall away from it again.
        string output = App.Run(NewRoom, Commands(Tap(1300, 470), new[] { Panel, "key Equals", "wait 20", "key Equals", "wait 20" },
            Tap(1300, 470), new[] { Panel }, Tap(400, 300),
            new[] { "pointer 600 300", "press", "pointer 500 300", "wait 1", "pointer 400 300", "wait 1", "release", "wait 20" },
            Tap(1300, 470), new[] { Panel }));

        string[] panels = output.Split("\nSelectionObjectPanel").Skip(1).ToArray();
        // " (inactive)" right after the name means nothing is selected; a bare line end means the
        // panel is shown.
        Assert.StartsWith(" (inactive)", panels[0]);
        Assert.StartsWith("\n", panels[1]);
        Assert.StartsWith(" (inactive)", panels[2]);
    }

    // Leaving the sketch for the aerial view builds the room in 3D (with its ceiling lights); coming back draws the
    // sketch again from the building.
    [Fact]
    public void TheSketchGoesTo3DAndBack()
    {
        const string Mode = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Walk";
        string output = App.Run(NewRoom,
            "click " + Mode, "wait 2", "click " + Mode + "/Dropdown Menu/Viewport/Content/Aerial", "wait 90",
            "dump " + Holder, "dump building",
            "click " + Mode, "wait 2", "click " + Mode + "/Dropdown Menu/Viewport/Content/Sketch", "wait 90",
            "dump " + Holder);

        // The sketch objects do not exist in the aerial view.
        Assert.Contains("Player: no object at '" + Holder + "'", output);
        // The building dump is cut where the last sketch dump begins.
        string building = LastDump(output, "building").Split("\n" + Holder)[0];
        Assert.Contains("    Room\n", building);
        Assert.Contains("Downlight 0", building);
        Assert.Equal(4, Count(building, "    Wall\n"));
        string sketch = LastDump(output, Holder);
        Assert.Equal(4, Count(sketch, "    Wall\n"));
        Assert.Contains("Metric_Dimension \"7.95m x 5.91m\"", sketch);
    }

    // A tap on the room's name selects the label (move, rotate and resize widgets); a second tap edits it in place;
    // the typed name is the room's once the edit ends (a tap elsewhere).
    [Fact]
    public void TappingTheRoomNameTwiceRenamesTheRoom()
    {
        const string Field = "Canvas/Apex Input Field Themed(Clone)";
        string output = App.Run(NewRoom, Commands(Tap(1000, 677), new[] { "dump " + Holder + "/WidgetHolder" }, Tap(1000, 677),
            new[] { "dump " + Field, "type " + Field + " Kitchen", "wait 5" }, Tap(400, 300), new[] { "dump " + Holder + "/RoomNameHolder" }));

        Assert.Contains("LabelMoveWidget(Clone)", output);
        // The in-place editor starts with the room's current name.
        Assert.Contains("Apex Input Field Themed(Clone) \"Room\"", output);
        Assert.Contains("RoomLabel-Kitchen\n    Room_Name \"Kitchen\"", output);
    }

    // On a floor added above the room, the sketch shows the floor below as ghost walls to draw over.
    [Fact]
    public void AFloorAboveShowsTheWallsBelowAsGhosts()
    {
        const string Level = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Level";
        // The popup's Save is tapped by position; the floor menu's MenuItem(Clone) then switches
        // to the new floor.
        string output = App.Run(NewRoom,
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Add Floor", "wait 10",
            "type " + App.Popups + "/AddFloorPopup(Clone)/Window/Body/InputFieldAddFloor First",
            "pointer 1105 215", "press", "wait 1", "release", "wait 60",   // the popup's Save
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Viewport/Content/MenuItem(Clone)", "wait 60",
            "dump " + Holder, "dump Canvas/ToolbarHolder/Toolbar/SceneNamePanel/FloorName");

        string sketch = LastDump(output, Holder);
        // Walls before WallHolder are the floor below's ghosts; the new floor's WallHolder has
        // none.
        Assert.Equal(4, Count(sketch.Split("\n  WallHolder")[0], "\n    Wall"));
        Assert.Equal(0, Count(sketch.Split("\n  WallHolder")[1].Split("\n  DoorHolder")[0], "Wall"));
        Assert.Contains("FloorName \"- First\"", output);
    }

    // The wall's AddDoor opener opens the Place Objects menu on its doors; picking one puts it in the wall where it was
    // tapped. Then a tap on empty space and one on the door select the door alone; its openers stand beside it:
    // Swing, Hinge, Resize, ShowIn3D, Copy, Delete.
    static readonly string[] DoorInRoom = Commands(NewRoom, SelectBottomWall, Opener(2), new[]
    {
        "dump DraggableUICanvas/POPanel/ScrollView/Viewport/Content",
        "click DraggableUICanvas/POPanel/ScrollView/Viewport/Content/Single Swing", "wait 30",
    });
    /// <summary>
    /// The empty-space tap drops the wall selection first; the door stands where the wall was
    /// tapped.
    /// </summary>
    static readonly string[] SelectDoor = Commands(Tap(400, 300), Tap(880, 500));
    /// <summary>
    /// Door openers sit 72 px right of the door tap and 29 px below it, 56 px apart: Copy, row 4,
    /// at 247.
    /// </summary>
    static string[] DoorOpener(int row) => Tap(952, 471 - 56 * row);

    // AddWindow on the right wall (its openers beside a tap at 1200,580) offers the windows the same way.
    [Fact]
    public void AddDoorAndAddWindowPutTheChosenOpeningInTheWall()
    {
        // (1285,419) is the right wall's row 3, AddWindow: 580 + 7 - 3 × 56.
        string output = App.Run(DoorInRoom, Commands(new[] { "dump " + Holder + "/DoorHolder", "dump Canvas/DimensionsPanel", "dump building" },
            Tap(400, 300), Tap(1200, 580), Tap(1285, 419),
            new[] { "click DraggableUICanvas/POPanel/ScrollView/Viewport/Content/Sash", "wait 30", "dump " + Holder + "/WindowHolder" }));

        Assert.Contains("Single Swing\n", output);
        Assert.Contains("Garage\n", output);
        Assert.Contains("  Door2D\n    DoorOpening", output);
        Assert.Contains("TMPro \"0.82m\"", output);
        // The door is built inside a wall of the 3D building.
        Assert.Matches("\n    Wall\n(      .*\n)*      Door\n", LastDump(output, "building"));
        Assert.Contains("WindowHolder\n  Window2D", output);
    }

    // Resize shows the door's sizes: a typed height leaves 0.2 m to the 2.4 m ceiling. Swing and Hinge flip the door.
    [Fact]
    public void TheDoorMenuResizesAndFlipsTheDoor()
    {
        const string Size = Accordion + "/Size/Body/Content";
        string output = App.Run(DoorInRoom, Commands(SelectDoor, DoorOpener(2), new[]
        {
            "dump " + Size, "type " + Size + "/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid/GridItemPoolCell/slider_normal(Clone)/InputField 2.2",
            "wait 10", "dump " + Size,
        }, DoorOpener(0)));

        // From the first Content dump up to the last one: the sizes before the typed height.
        string before = output.Substring(output.IndexOf("\nContent\n"), output.LastIndexOf("\nContent\n") - output.IndexOf("\nContent\n"));
        Assert.Matches(Field("Width", "0.82"), before);
        // With the 2.4 m ceiling, 0.36 m above the door means the door is 2.04 m high; a typed 2.2
        // m leaves 0.2 m.
        Assert.Matches(Field("Door to ceiling", "0.36"), before);
        Assert.Matches(Field("Door to ceiling", "0.2"), LastDump(output, "Content"));
        Assert.Contains("Action: DoorSwingSide", output);
    }

    // A bay window's BayWindow opener shows its panel count, depth and width; a typed panel count of 3 (from 2) gives
    // it two more panes.
    [Fact]
    public void TheBayWindowMenuSetsItsPanelCount()
    {
        const string Bay = Accordion + "/Bay Window/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid/GridItemPoolCell/Content/slider_normal(Clone)";
        string output = App.Run(NewRoom, Commands(Tap(1200, 580), Tap(1285, 419),
            new[] { "click DraggableUICanvas/POPanel/ScrollView/Viewport/Content/Bay Sash", "wait 30", "dump " + Holder + "/WindowHolder" },
            Tap(400, 300), Tap(1200, 580), Tap(1192, 499),
            new[] { "dump " + Accordion, "type " + Bay + "/InputField 3", "wait 20", "dump " + Holder + "/WindowHolder" }));

        Assert.Matches(Field("Panel Count", "2"), output);
        Assert.Matches(Field("Depth", "1.00"), output);
        int first = output.IndexOf("\nWindowHolder");
        // Two extra panes for the one extra panel: 5 before, 7 after.
        Assert.Equal(5, Count(output.Substring(first, output.LastIndexOf("\nWindowHolder") - first), "    TestPanel\n"));
        Assert.Equal(7, Count(LastDump(output, "WindowHolder"), "    TestPanel\n"));
    }

    // Copy on a door, then Paste on another part of the wall: a second door.
    [Fact]
    public void ADoorCopiedAndPastedOnAWallMakesASecondDoor()
    {
        // Copy, then the bottom wall further right is selected, and its Paste opener, row 5, is
        // tapped: 500 + 7 - 5 × 56 = 227.
        string output = App.Run(DoorInRoom, Commands(SelectDoor, DoorOpener(4), Tap(400, 300), Tap(1100, 500),
            new[] { "pointer 1157 227", "press", "wait 2", "release", "wait 20", "dump " + Holder + "/DoorHolder" }));

        Assert.Equal(2, Count(LastDump(output, "DoorHolder"), "  Door2D\n"));
    }

    // A data folder where the user jane/secret (id 42) logged in online yesterday: her account in Settings.db, her
    // (empty) sketch list in Users/42/Scribe.db, and the sketch preference her login synced, with two room types.
    static string JanesFolder()
    {
        string dir = App.NewDataFolder();
        App.RunIn(dir, App.ToLogin);   // a first run (online) makes Settings.db
        App.AddJane(dir, remembered: false, daysSinceLogin: 1, "{\"RoomTypes\": ["
            + "{\"RoomTypeName\": \"Wet Areas\", \"RoomNames\": [\"Kitchen\", \"Bathroom\", \"Laundry\"]}, "
            + "{\"RoomTypeName\": \"Living\", \"RoomNames\": [\"Lounge\", \"Dining\"]}]}");
        return dir;
    }

    // While the room's name is edited, its menu button lists the room types of the user's sketch preference; a room
    // name picked there is the room's.
    [Fact]
    public void ARoomTypeFromThePreferenceNamesTheRoom()
    {
        const string Types = Accordion + "/Wet Areas/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Empty Grid";
        // A fresh online login brings down the preference's room types before Create New.
        string output = App.RunIn(JanesFolder(), true, Commands(App.ToLogin, new[]
        {
            "type " + App.Login + "/Username/InputField jane", "type " + App.Login + "/Password/InputField secret",
            "click " + App.Login + "/Login", "wait 120", "click " + App.CreateNew, "wait 60",
        }, DrawRoom, Tap(1000, 677), Tap(1000, 677), new[]
        {
            "click Canvas/Apex Input Field Themed(Clone)/TickCrossButtons(Clone)/Menu", "wait 20", "dump " + Accordion,
            "click " + Types + "/Laundry", "wait 10",
        }, Tap(400, 300), new[] { "dump " + Holder + "/RoomNameHolder" }));

        Assert.Contains("HeaderText \"Living\"", output);
        Assert.Contains("Lounge\n", output);
        Assert.Contains("RoomLabel-Laundry\n    Room_Name \"Laundry\"", LastDump(output, "RoomNameHolder"));
    }

    [Fact]
    public void TheDeleteKeyRemovesTheSelectedWallAndItsRoom()
    {
        string output = App.Run(NewRoom, Commands(SelectBottomWall, new[] { "key Delete", "wait 10", "dump " + Holder }));

        // Three walls remain in the last WallHolder, up to DoorHolder.
        Assert.Equal(3, Count(output.Substring(output.LastIndexOf("\n  WallHolder")).Split("\n  DoorHolder")[0], "    Wall"));
        Assert.DoesNotContain("RoomLabel", output.Substring(output.LastIndexOf("\nSketch-Holder")));
    }

    // Stairs dragged from the Place Objects menu (Stairs tab) onto the plan are drawn there, "UP" at their foot, 3 m long up
    // the screen and 0.9 m wide. Selected, their ring turns them a quarter: a tap right of their middle, on the floor before,
    // then finds them. A basin dragged from the Bathroom tab is drawn on the plan too.
    [Fact]
    public void StairsAndFurnitureFromThePlaceObjectsMenuAreDrawnAndStairsTurnedByTheirRing()
    {
        const string Stairs = "dump " + Holder + "/WallHolder/StairsHolder";
        // Tab 7 holds the stairs and tab 0 the basin. Both are dragged from the menu's first tile
        // at (142,878) and dropped on the plan. The ring drag is a quarter arc of 87 px radius
        // round the drop point (1000,650). A tap 60 px, 1.22 m, right of the middle misses stairs
        // 0.9 m wide but hits them once turned, with half their 3 m length across.
        string output = App.Run(NewRoom, Commands(new[]
        {
            "click Canvas/ToolbarHolder/Toolbar/LeftAnchor/Place Objects", "wait 30", "click DraggableUICanvas/POPanel/TabPanel/POTab(Clone)[7]", "wait 5",
            "pointer 142 878", "press", "wait 3", "pointer 182 858", "wait 3", "pointer 600 600", "wait 3", "pointer 1000 650", "wait 5", "release", "wait 30",
            "dump " + Holder + "/WallHolder",
        }, Tap(400, 300), Tap(1060, 650), new[] { Stairs }, Tap(400, 300), Tap(1000, 650),
            Drag(913, 650, 915, 630, 925, 600, 950, 575, 1000, 563), Tap(400, 300), Tap(1060, 650), new[] { Stairs }, Tap(400, 300), new[]
            {
                "click Canvas/ToolbarHolder/Toolbar/LeftAnchor/Place Objects", "wait 30", "click DraggableUICanvas/POPanel/TabPanel/POTab(Clone)[0]", "wait 5", "pointer 142 878", "press", "wait 3", "pointer 182 858", "wait 3",
                "pointer 600 700", "wait 3", "pointer 880 720", "wait 5", "release", "wait 30", "dump " + Holder + "/WallHolder",
            }));

        Assert.Contains("StairsHolder\n    TextHolder\n      DirectionText \"UP\"", output);
        string[] stairs = output.Split("\nStairsHolder\n").Skip(1).ToArray();
        // The stairs dump before the turn has no highlight: that tap hit the floor.
        Assert.DoesNotContain("Highlight", stairs[0]);
        Assert.Contains("Action: RotateObject", output);
        Assert.Contains("  Highlight\n", stairs[1]);
        Assert.Contains("  Object2DHolder\n", LastDump(output, "WallHolder"));
    }

    // A tap on the room's name selects its label; the move widget below it drags it 1 m down (then a tap on its new place
    // selects it, one on its old place does not); the resize and rotate widgets resize and turn it.
    [Fact]
    public void TheRoomLabelWidgetsMoveResizeAndTurnIt()
    {
        const string Widgets = "dump " + Holder + "/WidgetHolder";
        // The move widget is dragged 50 px, about 1 m, so the label moves from y 677 to 627; the
        // last two drags use the resize and rotate widgets.
        string output = App.Run(NewRoom, Commands(Tap(1000, 677), Drag(1000, 593, 1000, 580, 1000, 560, 1000, 543),
            Tap(400, 300), Tap(1000, 677), new[] { Widgets }, Tap(400, 300), Tap(1000, 627), new[] { Widgets },
            Drag(1095, 543, 1110, 543, 1130, 543, 1150, 543), Drag(912, 546, 912, 560, 915, 600, 930, 640)));

        Assert.Contains("Action: MoveLabel", output);
        string[] widgets = output.Split("\nWidgetHolder").Skip(1).ToArray();
        // A tap on the old place selects nothing; one on the new place shows the widgets.
        Assert.DoesNotContain("LabelMoveWidget(Clone)", widgets[0]);
        Assert.Contains("LabelMoveWidget(Clone)", widgets[1]);
        Assert.Contains("Action: ResizeLabel", output);
        Assert.Contains("Action: RotateLabel", output);
    }

    // While a size label is edited (a second tap), Tab after each number adds its unit, and " x " after the first; Enter
    // makes the typed size the label's.
    [Fact]
    public void TabAddsTheUnitsToATypedSizeLabel()
    {
        const string Field = "Canvas/Apex Input Field Themed(Clone)";
        // Thirteen backspaces clear "7.95m x 5.91m", which is 13 characters; typing 8, Tab, 6.5,
        // Tab gives "8m x 6.5m".
        string output = App.Run(NewRoom, Commands(Tap(1000, 622), Tap(1000, 622), new[] { "dump " + Field }, Enumerable.Repeat("key Backspace", 13).ToArray(),
            new[] { "key Alpha8", "key Tab", "key Alpha6", "key Period", "key Alpha5", "key Tab", "dump " + Field, "key Return", "wait 10", "dump " + Holder + "/RoomNameHolder" }));

        Assert.Contains("Apex Input Field Themed(Clone) \"7.95m x 5.91m\"", output);
        Assert.Contains("Apex Input Field Themed(Clone) \"8m x 6.5m\"", output);
        Assert.Contains("Metric_Dimension \"8.00m x 6.50m\"", LastDump(output, "RoomNameHolder"));
    }
}
