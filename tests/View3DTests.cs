using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static App;

// Viewing and navigation and 3D editing, on a property of two rooms drawn in the sketch.
// Screen pixels, origin bottom-left; the 3D views' cameras are where the program puts them.
public class View3DTests
{
    const string Left = "Canvas/ToolbarHolder/Toolbar/LeftAnchor";
    const string Menu = "Canvas/SelectionMenu";
    const string Notes = "Canvas/NotificationViewModel/ContentArea";


    /// <summary>
    /// The mode menu is opened through the Walk button whichever mode is current. The 60 frames let
    /// the change of view finish.
    /// </summary>
    static string[] Mode(string item) => new[] { "click " + Left + "/Walk", "click " + Left + "/Walk/Dropdown Menu/Viewport/Content/" + item, "wait 60" };

    /// <summary>
    /// The press is held 2 frames, and 30 frames follow so the tap's effect has settled before the
    /// next command.
    /// </summary>
    static string[] Tap(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 2", "release", "wait 30" };
    /// <summary>
    /// The two presses come 2 frames apart, far closer than the 30-frame gap after a Tap. The 60
    /// frames let the camera move.
    /// </summary>
    static string[] DoubleTap(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 1", "release", "wait 2", "press", "wait 1", "release", "wait 60" };

    // Tap and hold, then drag: a wall from (x0,y0) to (x1,y1) in the sketch.
    static string[] Wall(int x0, int y0, int x1, int y1) => new[]
    {
        "pointer " + x0 + " " + y0, "press", "wait 12",
        "pointer " + (x0 + (x1 - x0) / 5) + " " + (y0 + (y1 - y0) / 5), "wait 2", "pointer " + x1 + " " + y1, "wait 3", "release", "wait 5",
    };

    // A 10 m x 8 m rectangle split in two: "Room 1" on the right (x 0..5 m), "Room 2" on the left (x -5..0 m).
    static readonly string[] TwoRooms = Commands(App.NewProperty,
        Wall(700, 300, 1200, 300), Wall(1200, 300, 1200, 700), Wall(1200, 700, 700, 700), Wall(700, 700, 700, 300),
        Wall(950, 300, 950, 700), new[] { "wait 30" });

    // In the walk view, standing in Room 1 and looking along +z at its far wall.
    static readonly string[] WalkInRoom1 = Commands(TwoRooms, Mode("Walk"));

    /// <summary>
    /// Escape makes names with parentheses, such as "Wall_cut (inactive)", count literally.
    /// Overlapping occurrences count once.
    /// </summary>
    static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

    // Lines of a dump that read exactly LINE once indented (an object, active, with no text).
    static int Lines(string text, string line) => text.Split('\n').Count(l => l.Trim() == line);

    // The value the first input field after this label shows in a dump.
    static string Field(string dump, string label)
    {
        string[] lines = dump.Split('\n').Select(l => l.Trim()).ToArray();
        // The label must be a whole trimmed line, so a longer label that merely contains this one
        // is not found.
        int i = Array.IndexOf(lines, "Label \"" + label + "\"");
        Assert.True(i >= 0, "no field '" + label + "' in:\n" + dump);
        // The first input field after the label is taken, even one that belongs to a later label.
        // First throws when none follows.
        string value = lines.Skip(i + 1).First(l => l.StartsWith("InputField \""));
        // InputField "1.971" gives 1.971: the text after the first quote, with the closing quote
        // trimmed off.
        return value.Substring(value.IndexOf('"') + 1).TrimEnd('"');
    }

    // A marker in the output: the Player's answer to a dump of a path that names nothing.
    static string Mark(string name) => "dump " + name;
    /// <summary>
    /// This is the text between two Mark commands, taken from the Player's "no object at" line for
    /// FROM.
    /// </summary>
    static string Part(string output, string from, string to = null)
    {
        // Markers are found by their first occurrence, so a Mark name may be used only once per
        // run and must not be the path of a real object. With no TO, the part runs to the end of
        // the output.
        int a = output.IndexOf("no object at '" + from + "'");
        int b = to == null ? output.Length : output.IndexOf("no object at '" + to + "'");
        // This also fails when the TO marker was issued before the FROM one.
        Assert.True(a >= 0 && b > a, "markers " + from + ", " + to + " not in:\n" + output);
        return output.Substring(a, b - a);
    }

    // The dump printed by the last "dump PATH" command whose object is NAME, to the end of the output.
    static string LastDump(string output, string name) => output.Substring(output.LastIndexOf("\n" + name) + 1);

    // D1: Aerial and Walk refuse while the storey is empty; with walls they show the building in 3D, and Sketch goes back.
    [Fact]
    public void ModeMenuSwitchesBetweenSketchAerialAndWalk()
    {
        // On an empty storey Aerial is refused: the notification holds the message, and the
        // sketch's WallHolder is still there to dump.
        string empty = App.Run(App.NewProperty, Commands(Mode("Aerial"), new[] { "dump " + Notes, "dump Sketch-Holder/WallHolder" }));
        Assert.Contains("Message \"Story is empty. Draw a wall first.\"", empty);
        Assert.Contains("WallHolder", empty);

        string output = App.Run(TwoRooms, Commands(
            Mode("Aerial"), new[] { "dump Canvas/BottomUI", "dump Sketch-Holder", "dump building" },
            Mode("Walk"), new[] { "dump " + Left + "/Walk/HLGDropdown/LEName" },
            Mode("Sketch"), new[] { "dump Sketch-Holder/WallHolder" }));

        Assert.DoesNotContain("BottomUI (inactive)", output);
        // In Aerial the sketch is gone, so the Player finds no Sketch-Holder.
        Assert.Contains("Player: no object at 'Sketch-Holder'", output);
        // LastDump starts at the last line beginning with "building", which is the root of the
        // final dump. If no line began with it, LastIndexOf would give -1 and the whole output
        // would be searched.
        Assert.Equal(1, Lines(LastDump(output, "building"), "Room 1"));
        Assert.Equal(1, Lines(LastDump(output, "building"), "Room 2"));
        Assert.Contains("Select room Room 1", output);
        Assert.Contains("TxtName \"Walk\"", output);
        // Five walls drawn give seven. The middle wall meets the top and bottom walls at x 950 and
        // splits each in two, so there are 6 outer pieces plus the middle one. Lines counts only
        // lines reading exactly "Wall", so "Wall_cut" and "Wall (inactive)" are not counted.
        Assert.Equal(7, Lines(LastDump(output, "WallHolder"), "Wall"));
    }

    // D3: the Room menu lists the rooms; picking one stands the camera in it.
    [Fact]
    public void RoomMenuStandsTheCameraInTheChosenRoom()
    {
        // The first MenuItem(Clone) is Room 1. Tap(960, 100), low in the middle of the screen,
        // hits the floor just ahead, which tells which room the camera stands in.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"),
            new[] { "click " + Left + "/Room", "dump " + Left + "/Room/Dropdown Menu/Viewport/Content",
                    "click " + Left + "/Room/Dropdown Menu/Viewport/Content/MenuItem(Clone)", "wait 60" },
            Tap(960, 100)));

        Assert.Contains("TxtName \"Room 1\"", output);
        Assert.Contains("TxtName \"Room 2\"", output);
        Assert.Contains("Select room Room 1", output);
        Assert.Contains(" Select Room 1 at ", output);   // the floor straight ahead is Room 1's
    }

    // D5: a tap on the floor puts the footstep marker there; a double tap stands the camera on the spot.
    [Fact]
    public void TapMarksTheFloorAndDoubleTapStandsThere()
    {
        // Tap(1100, 540) and DoubleTap(800, 540) fall right and left of the middle wall in the
        // aerial view.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"),
            Tap(1100, 540), new[] { "dump Widgets/MarkerWidget" },
            DoubleTap(800, 540), new[] { "dump Widgets/MarkerWidget", "dump " + Left + "/Walk/HLGDropdown/LEName" },
            Tap(960, 100)));

        Assert.Contains(" Select Room 1 at ", output);
        // The whole output holds exactly one active MarkerWidget line, from the first dump. The
        // second dump shows the marker inactive after the double tap.
        Assert.Equal(1, Lines(output, "MarkerWidget"));
        Assert.Contains("MarkerWidget (inactive)", LastDump(output, "MarkerWidget"));
        Assert.Contains("TxtName \"Walk\"", output);
        Assert.Contains(" Select Room 2 at ", LastDump(output, "LEName"));   // now standing in Room 2
    }

    // D11: Walls down cuts every wall at the cut height (the cut copies show, cornices hide); Walls up restores them.
    [Fact]
    public void WallToggleCutsTheWallsDownAndRaisesThemAgain()
    {
        const string Toggle = "Canvas/BottomUI/AreaHolder/WallToggle/";
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"),
            new[] { "click " + Toggle + "WallsDown", "wait 30", "dump building", "click " + Toggle + "WallsUp", "wait 30", "dump building" }));

        // The first building dump is the walls-down one, running up to the last, walls-up dump.
        int mark = output.IndexOf("\nbuilding");
        string down = output.Substring(mark, output.LastIndexOf("\nbuilding") - mark), up = LastDump(output, "building");
        Assert.Equal(7, Lines(down, "Wall_cut"));
        Assert.Equal(0, Lines(down, "Cornice"));
        // Walls up keeps the seven cut copies but inactive, and leaves no cornice inactive.
        Assert.Equal(7, Count(up, "Wall_cut (inactive)"));
        Assert.DoesNotContain("Cornice (inactive)", up);
    }

    // F1: a tap on a wall selects it and opens its selection menu; the Wall section shows the material grid.
    [Fact]
    public void TappingAWallSelectsItAndShowsItsMenu()
    {
        // Tap(960, 400) hits Room 1's far wall, and Tap(376, 648) opens its Wall section in the
        // menu.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), new[] { "dump " + Menu },
            Tap(376, 648), new[] { "dump " + Menu }));

        Assert.Contains(" Select WallSide2 at ", output);
        string menu = output.Substring(output.IndexOf("\nSelectionMenu"));
        // Only toggle buttons before the section window are counted, and these are the wall's
        // section buttons.
        Assert.Equal(9, Lines(menu.Substring(0, menu.IndexOf("NewSelectionObjectWindow")), "ToggleButton(Clone)"));   // the wall's nine sections
        string opened = LastDump(output, "SelectionMenu");
        Assert.Contains("TxtTitle \"Wall\"", opened);
        Assert.Contains("HeaderText \"Materials\"", opened);
        Assert.True(Count(opened, "GridItemPoolCell") >= 10, opened);
    }

    // F9 (and the Room menu's unhide buttons, D3): Hide Ceiling takes the ceiling away (a tap there finds nothing);
    // the room's ceiling button in the Room menu brings it back.
    [Fact]
    public void HideCeilingRemovesItAndTheRoomMenuBringsItBack()
    {
        // Tap(960, 1000) is high on the screen (the origin is bottom-left), so it hits the
        // ceiling. Tap(910, 838) is Hide Ceiling in its menu. The Room menu is clicked a second
        // time after unhiding, before the last tap.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 1000), Tap(910, 838), new[] { Mark("hidden") }, Tap(960, 1000),
            new[] { Mark("unhide"), "click " + Left + "/Room",
                    "click " + Left + "/Room/Dropdown Menu/Unhide Viewport/Unhide Background/Void Buttons/CeilingButton1", "wait 30",
                    "click " + Left + "/Room", Mark("shown") },
            Tap(960, 1000)));

        Assert.Contains(" Select Room_Ceiling at ", output.Substring(0, output.IndexOf("no object at 'hidden'")));
        // No "Touching" line between these markers means the ceiling tap after hiding found
        // nothing.
        Assert.DoesNotContain("Touching", Part(output, "hidden", "unhide"));   // nothing left to tap up there
        Assert.Contains(" Select Room_Ceiling at ", Part(output, "shown"));
    }

    // F11: the wall menu's Delete removes the wall (the two rooms become one); the Delete key removes a selected wall too.
    [Fact]
    public void DeleteRemovesTheSelectedWall()
    {
        // Tap(376, 256) is Delete in the wall's menu. LeftArrow held 15 frames turns the view, so
        // the centre tap selects another wall for the Delete key.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), Tap(376, 256), new[] { "wait 30", Mark("menu"), "dump building" },
            new[] { "hold LeftArrow", "wait 15", "let LeftArrow" }, Tap(960, 400), new[] { "key Delete", "wait 30", Mark("key"), "dump building" }));

        string first = Part(output, "menu", "key"), second = Part(output, "key");
        // Seven walls less the deleted one leaves six. One "Room" line and no "Room 1" line mean
        // the two rooms became one.
        Assert.Equal(6, Lines(first, "Wall"));
        Assert.Equal(1, Lines(first, "Room"));
        Assert.Equal(0, Lines(first, "Room 1"));
        // The Delete key only has to leave fewer than six walls.
        Assert.True(Lines(second, "Wall") < 6, second);
    }

    // D8, D12: V puts the walk view into VR (the gaze walk button shows); Escape leaves VR.
    [Fact]
    public void VKeyEntersVRAndEscapeLeavesIt()
    {
        // The markers come first so Part can split the output into its VR-on and VR-off halves.
        string output = App.Run(WalkInRoom1, Mark("vr"), "key V", "wait 30", "dump Main Camera/WalkButton",
            Mark("off"), "key Escape", "wait 30", "dump Main Camera/WalkButton");

        Assert.Contains("VR mode on", Part(output, "vr", "off"));
        Assert.Equal(1, Lines(Part(output, "vr", "off"), "WalkButton"));
        Assert.Contains("VR mode off", Part(output, "off"));
        Assert.Contains("WalkButton (inactive)", Part(output, "off"));
    }

    // F6: the Skirting section's show toggle turns the selected wall side's skirting off; the wall keeps it off
    // when selected again, while another wall's skirting stays on.
    [Fact]
    public void SkirtingShowToggleTurnsTheWallsSkirtingOff()
    {
        const string Title = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/TitlePanel";
        // Tap(376, 424) opens the Skirting section. Tap(960, 100) on the floor clears the
        // selection before the wall is selected again. LeftArrow held 20 frames turns the view to
        // another wall.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), Tap(376, 424), new[] { "dump " + Title, "click " + Title + "/SlideToggle", "wait 30", Mark("off") },
            Tap(960, 100), Tap(960, 400), Tap(1591, 423), new[] { Mark("again"), "dump " + Title },
            new[] { "hold LeftArrow", "wait 20", "let LeftArrow" }, Tap(960, 400), Tap(1577, 422), new[] { Mark("other"), "dump " + Title }));

        Assert.Contains("TxtTitle \"Skirting\"", output);
        // Before the toggle, the section reads On.
        Assert.Contains("Label \"On\"", output.Substring(0, output.IndexOf("no object at 'off'")));
        Assert.Contains("Label \"Off\"", Part(output, "again", "other"));
        Assert.Contains(" Select WallSide0 at ", Part(output, "again", "other"));   // the middle wall, seen from Room 1
        Assert.Contains("Label \"On\"", Part(output, "other"));
    }

    // D9: the minimap shows the storey; a tap on a room in it stands the camera in that room.
    [Fact]
    public void MinimapTapStandsTheCameraInTheRoom()
    {
        // Tap(1628, 306) lands on Room 2 in the minimap.
        string output = App.Run(WalkInRoom1, Commands(new[] { "click Canvas/BottomUI/AreaHolder/Buttons/MinimapToggle", "wait 30",
            "dump Canvas/MinimapUI(Clone)", "dump Minimap-Holder/RoomNameHolder", Mark("tap") }, Tap(1628, 306)));

        // The two spaces mean MinimapHolder is dumped one level below the root.
        Assert.Contains("  MinimapHolder", output);
        Assert.DoesNotContain("MinimapUI(Clone) (inactive)", output);
        Assert.Contains("Room_Name \"Room 2\"", output);
        Assert.Contains("Select room Room 2", Part(output, "tap"));
    }

    // D2, D7: a floor added on top (copying the ground floor) is chosen in the Level menu: it shows, and the aerial
    // camera now looks at its rooms; choosing the ground floor again hides the floor above.
    [Fact]
    public void LevelMenuTakesTheViewToTheChosenFloor()
    {
        const string Level = Left + "/Level";
        const string AddFloor = App.Popups + "/AddFloorPopup(Clone)/Window/Body";
        // The Add Floor popup is confirmed by its pixel (1105, 215). In the Level menu, the first
        // MenuItem(Clone) is the new floor and [1] is the ground floor.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), new[]
        {
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Add Floor", "wait 10",
            "click " + AddFloor + "/Copy/ToggleCopyExisting", "wait 2", "type " + AddFloor + "/InputFieldAddFloor First",
            "pointer 1105 215", "press", "wait 1", "release", "wait 40", Mark("added"), "dump building",
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Viewport/Content/MenuItem(Clone)", "wait 60",
            Mark("chosen"), "dump building", "dump Canvas/ToolbarHolder/Toolbar/SceneNamePanel/FloorName",
        }, Tap(1100, 540), new[]
        {
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Viewport/Content/MenuItem(Clone)[1]", "wait 60",
            Mark("ground"), "dump building", "dump Canvas/ToolbarHolder/Toolbar/SceneNamePanel/FloorName",
        }));

        // Straight after adding, the new floor exists but stays hidden while the ground floor is
        // viewed.
        Assert.Contains("First (inactive)", Part(output, "added", "chosen"));
        string chosen = Part(output, "chosen", "ground");
        Assert.Equal(1, Lines(chosen, "First"));
        Assert.Contains("FloorName \"- First\"", chosen);
        // Tap(1100, 540) comes between these markers.
        Assert.Contains(" Select Room 3 at ", chosen);   // a room of the first floor
        string ground = Part(output, "ground");          // D7: the aerial view of a storey hides the ones above it
        Assert.Contains("First (inactive)", ground);
        Assert.Contains("FloorName \"- Ground\"", ground);
    }

    // D10: the room's photos (kept beside the scenes) show in the bottom bar; a photo opens full screen over the
    // app and its close button returns.
    [Fact]
    public void RoomPhotosShowAndOpenFullScreen()
    {
        string dir = App.NewDataFolder();
        // Photos are looked up under Scenes/Photos, then the scene folder ("Untitled"), then the
        // room the walk stands in.
        string photos = Path.Combine(dir, "Scenes", "Photos", "Untitled", "Room 1");
        Directory.CreateDirectory(photos);
        // The same bytes are written under both names; only the file names and their count are
        // checked.
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        File.WriteAllBytes(Path.Combine(photos, "kitchen.png"), png);
        File.WriteAllBytes(Path.Combine(photos, "view 360.png"), png);

        const string Photos = "Canvas/BottomUI/AreaHolder";
        string output = App.RunIn(dir, Commands(WalkInRoom1, new[]
        {
            "wait 30", "click " + Photos + "/Buttons/RoomToggle", "wait 30", "dump " + Photos + "/RoomPhotos",
            "click " + Photos + "/RoomPhotos/Content/view 360.png", "wait 30", Mark("open"), "dump FullPanoCanvas",
            "click FullPanoCanvas/Holder/ExitFrame/ExitButton", "wait 30", Mark("closed"), "dump FullPanoCanvas",
        }));

        Assert.Contains("Read 2 photos of room Room 1", output);
        Assert.Equal(1, Lines(output, "kitchen.png"));
        Assert.Equal(1, Lines(output, "view 360.png"));
        string open = Part(output, "open", "closed"), closed = Part(output, "closed");
        // One active Holder line means the full-screen panel is open.
        Assert.Equal(1, Lines(open, "Holder"));
        Assert.Contains("Progress \"100\"", open);   // the whole picture read
        Assert.Contains("Holder (inactive)", closed);
    }

    // F5: a material picked in the wall's grid goes on the selected wall side; with the scope set to Room, a second
    // material goes on the room's other sides, and the side changed before is kept when the user says No to
    // overriding it. The saved property holds the materials.
    [Fact]
    public void WallMaterialAppliesToTheChosenScope()
    {
        const string Grid = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections/Materials/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        const string Scope = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionDropDownPanel/SelectionDropdown";
        const string Popup = App.Popups + "/PopupUtility(Clone)";
        const string Site = Left + "/Site";
        string dir = App.NewDataFolder();
        // Tap(376, 648) opens the Wall section with the material grid. GridItemPoolCell indices
        // pick cells by their position.
        string output = App.RunIn(dir, Commands(WalkInRoom1, Tap(960, 400), Tap(376, 648), new[]
        {
            "dump " + Scope + "/Caption",
            "click " + Grid + "/GridItemPoolCell[7]/Content", "wait 30",                 // Marble
            "click " + Scope, "click " + Scope + "/Dropdown List/Item 1: Room", "wait 10", "dump " + Scope + "/Caption",
            "click " + Grid + "/GridItemPoolCell[9]/Content", "wait 10", "dump " + Popup,  // Timber 1
            "click " + Popup + "/Window/Buttons/Button2", "wait 30",
            "click " + Site, "click " + Site + "/Dropdown Menu/Viewport/Content/Save", "wait 10",
            "click " + App.Popups + "/AddressPropertyPopup(Clone)/Header/Close", "wait 10",
            "type " + App.Popups + "/SaveScenePopup(Clone)/Window/FileName Materials", "pointer 1130 195", "press", "release", "wait 60",
        }));

        // The scope starts at Selected and reads Room after the change.
        Assert.Contains("Caption \"Selected\"", output);
        Assert.Contains("Caption \"Room\"", output);
        Assert.Contains("Title \"Override previous changes\"", output);
        Assert.Contains("Description \"1 out of 4 items were previously changed.", output);
        string saved = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(dir, "Scenes", "Materials.apex3d")));
        // Marble is on the one side picked first, and Timber 1 is on the room's other three. 1 + 3
        // gives the 4 items of the override prompt, and the No answer is what leaves the Marble
        // side as it was.
        Assert.Equal(1, Count(saved, "Marble"));
        Assert.Equal(3, Count(saved, "Timber 1"));
    }

    // F2: a selected wall's move widget drags the wall: Room 1 grows wider, Room 2 keeps its size.
    [Fact]
    public void MoveWidgetDragsTheSelectedWall()
    {
        // The first dump, in the sketch before any move, gives Room 1's size. Tap(1300, 540)
        // selects the right outer wall, and the drag from x 1285 to 1385 pulls its move widget 100
        // px right.
        string output = App.Run(TwoRooms, Commands(new[] { "dump Sketch-Holder/RoomNameHolder/RoomLabel-Room 1" }, Mode("Aerial"), Tap(1300, 540),
            new[] { "pointer 1285 514", "press", "wait 5", "pointer 1300 514", "wait 2", "pointer 1340 514", "wait 2", "pointer 1385 514", "wait 5", "release", "wait 30" },
            Mode("Sketch"), new[] { Mark("moved"), "dump Sketch-Holder/RoomNameHolder" }));

        Assert.Contains("Metric_Dimension \"4.94m x 7.95m\"", output.Substring(0, output.IndexOf("no object at 'moved'")));
        string moved = Part(output, "moved");
        Assert.Contains(" Select WallSide2 at (4.8", output);   // the right-hand outer wall, from inside Room 1
        // The Metric_Dimension line must sit three lines below the room's label. \r is removed so
        // that \n matches on Windows line ends.
        Assert.Matches("RoomLabel-Room 1\n.*\n.*\n *Metric_Dimension \"6\\.\\d\\dm x 7\\.95m\"", moved.Replace("\r", ""));
        // Room 2 keeps 4.94 m x 7.95 m, its size before the move.
        Assert.Matches("RoomLabel-Room 2\n.*\n.*\n *Metric_Dimension \"4\\.94m x 7\\.95m\"", moved.Replace("\r", ""));
    }

    // F10: the floor's Split Level slider raises the room's floor: a tap on it lands 0.5 m up.
    [Fact]
    public void SplitLevelRaisesTheRoomsFloor()
    {
        const string Slider = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections/Split Level/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid/GridItemPoolCell/Content/slider_normal(Clone)";
        // Tap(1100, 540) selects Room 1's floor, and Tap(1067, 480) opens its Split Level section.
        // That same point is tapped again before the floor is tapped at (1200, 500).
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), Tap(1100, 540), Tap(1067, 480),
            new[] { "dump " + Slider, "type " + Slider + "/InputField 0.5", "wait 30" }, Tap(1067, 480), new[] { Mark("raised") }, Tap(1200, 500)));

        Assert.Contains("Label \"Split Level Height\"", output);
        Assert.Contains("Action: FloorHeight", output);
        // A y of 0.5 in the hit means the floor now lies at the typed height.
        Assert.Matches(" Select Room 1 at \\([-0-9.]+, 0\\.5, ", Part(output, "raised"));
    }

    // The world point of the last tap the program reports on this object ("Select NAME at (x, y, z)").
    static float[] Hit(string output, string name)
    {
        // The pattern takes digits, '-' and '.' only, so a number printed in exponent form would
        // not match.
        MatchCollection m = Regex.Matches(output, " Select " + Regex.Escape(name) + " at \\(([-0-9.]+), ([-0-9.]+), ([-0-9.]+)\\)");
        Assert.True(m.Count > 0, "no tap on " + name + " in:\n" + output);
        // The last match is the latest tap on NAME within the text given.
        GroupCollection g = m[m.Count - 1].Groups;
        // InvariantCulture reads "." as the decimal point whatever the machine's culture.
        return new[] { float.Parse(g[1].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(g[2].Value, System.Globalization.CultureInfo.InvariantCulture), float.Parse(g[3].Value, System.Globalization.CultureInfo.InvariantCulture) };
    }

    // D4: S walks back (the floor straight ahead is then further off), the mouse wheel dollies forward; walking
    // on with W stops at the wall instead of going through it.
    [Fact]
    public void KeysAndWheelWalkButWallsStopTheWalk()
    {
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 100), new[] { Mark("back"), "hold S", "wait 30", "let S", "wait 20" }, Tap(960, 100),
            new[] { Mark("wheel"), "scroll 1", "wait 20" }, Tap(960, 100),
            new[] { Mark("on"), "hold W", "wait 150", "let W", "wait 20" }, Tap(960, 100)));

        float start = Hit(output.Substring(0, output.IndexOf("no object at 'back'")), "Room 1")[2];
        float back = Hit(Part(output, "back", "wheel"), "Room 1")[2];
        float wheel = Hit(Part(output, "wheel", "on"), "Room 1")[2];
        // Each Tap(960, 100) hits the floor just ahead. Walking back must lower that hit's z by
        // more than 0.5, and the wheel must then raise it by more than 0.1.
        Assert.True(back < start - 0.5f, start + " -> " + back);
        Assert.True(wheel > back + 0.1f, back + " -> " + wheel);
        string on = Part(output, "on");
        Assert.Contains(" Select WallSide2 at ", on);   // right in front of the wall, looking down at it
        // After 150 frames of W, the hit is still on WallSide2 below z 2.5, and no tap reaches
        // "Ext.Room", so the walk stayed inside.
        Assert.True(Hit(on, "WallSide2")[2] < 2.5f);
        Assert.DoesNotContain("Ext.Room", on);
    }

    // F4: the wall menu's Wall Size marks the wall's two heights, A and B, in the view; its Add Door offers the door
    // types; the one picked goes into the wall where it was tapped, with its architraves.
    [Fact]
    public void AddDoorPutsThePickedDoorInTheTappedWall()
    {
        const string Types = "DraggableUICanvas/POPanel/ScrollView/Viewport/Content";
        const string Buttons = Menu + "/SelectionObjectPanel/ButtonGroup/ToggleButton(Clone)";
        // ToggleButton(Clone)[0] is Wall Size and [13] is Add Door in the wall's menu.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400),
            new[] { "click " + Buttons + "[0]", "wait 10", "dump Canvas/WallHeightIndicator3DPrefab(Clone)", "click " + Buttons + "[13]", "wait 30",
            "dump " + Types, Mark("pick"), "click " + Types + "/Single Swing", "wait 30", "dump building/Ground" }));

        Assert.Contains("Label \"A\"", output);
        Assert.Contains("Text \"Single Swing\"", output);
        Assert.Contains("Text \"Sliding\"", output);
        string picked = Part(output, "pick");
        Assert.Contains("Action: CreateOpening", picked);
        // The Door must be among the Wall's children, four spaces in, after any number of its
        // other children.
        Assert.Matches("\n  Wall\n(    .*\n)*    Door\n", picked.Replace("\r", ""));
        Assert.Equal(1, Lines(picked, "DoorArch"));
    }

    // F7 (and F4's Add Window): a window added to the wall is selected; its Resize section shows its sizes, and a
    // typed width re-centres it (the distances to the wall corners shrink alike).
    [Fact]
    public void ResizeChangesTheWindowsWidth()
    {
        const string Grid = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections/Size/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        // Tap(376, 536) is Add Window. Tap(960, 100) on the floor clears the selection, Tap(960,
        // 450) selects the window, and Tap(782, 521) opens its Size section. GridItemPoolCell[1]
        // is the width slider.
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), Tap(376, 536),
            new[] { "click DraggableUICanvas/POPanel/ScrollView/Viewport/Content/Sash", "wait 30" }, Tap(960, 100), Tap(960, 450), Tap(782, 521),
            new[] { "dump " + Grid, "type " + Grid + "/GridItemPoolCell[1]/slider_normal(Clone)/InputField 1.6", "wait 30", Mark("typed"), "dump " + Grid }));

        Assert.Contains(" Select Window at ", output);
        Assert.Equal("1", Field(output, "Width"));
        Assert.Equal("1.971", Field(output, "Distance to left wall corner"));
        string typed = Part(output, "typed");
        Assert.Equal("1.6", Field(typed, "Width"));
        // The wall span stays fixed: 1.971 + 1 + 1.971 = 4.942 before, and 1.671 + 1.6 + 1.671 =
        // 4.942 after, so the 0.6 m added to the width comes 0.3 m off each side.
        Assert.Equal("1.671", Field(typed, "Distance to left wall corner"));
        Assert.Equal("1.671", Field(typed, "Distance to right wall corner"));
    }

    // The Place Objects menu opened on a catalogue tab.
    static string[] PickTab(int tab) => new[] { "click " + Left + "/Place Objects", "wait 30", "click DraggableUICanvas/POPanel/TabPanel/POTab(Clone)[" + tab + "]", "wait 5" };

    // From the Place Objects menu, the catalogue tab's item at (x, y) dragged onto the aerial view at (toX, toY).
    static string[] PlaceFromCatalogue(int tab, int x, int y, int toX, int toY) => Commands(PickTab(tab), new[]
    {
        "pointer " + x + " " + y, "press", "wait 3", "pointer " + (x + 40) + " " + (y - 20), "wait 3", "pointer 600 600", "wait 3",
        "pointer " + toX + " " + toY, "wait 5", "release", "wait 30",
    });

    // F3: an item of the catalogue dragged into a room stands there at its catalogue size; the category's thumbnails
    // and the item's model come from the catalogue server's bundles, the model in place of the box that held it.
    // An item tapped, then a tap in the other room, places one there too, and Undo takes it back.
    [Fact]
    public void CatalogueItemDraggedOrTappedIntoTheRoomIsPlaced()
    {
        // Place Objects is clicked a second time to close the menu after its content is dumped.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), new[] { "click " + Left + "/Place Objects", "wait 30",
            "dump DraggableUICanvas/POPanel/ScrollView/Viewport/Content", "click " + Left + "/Place Objects", "wait 10" },
            PlaceFromCatalogue(0, 542, 878, 1100, 540), new[] { "wait 30", "dump building/Ground" }, Tap(1102, 546),
            new[] { "click " + Left + "/Place Objects", "wait 10" }, PickTab(0), new[] { Mark("tapped") }, Tap(352, 878), Tap(800, 540),
            new[] { "dump building/Ground" }, Tap(800, 540),
            new[] { "click Canvas/ToolbarHolder/UndoRedoToolbar(Clone)/UndoButton", "wait 30", Mark("undone"), "dump building/Ground" }));

        Assert.Contains("Text \"Bath 1\"", output);
        Assert.Contains("Text \"Toilet\"", output);
        Assert.DoesNotContain("download error", output);
        Assert.Matches("\n  Bath 1\n    ScaleNode\\(Clone\\)\n      Bath 1\n", LastDump(output, "Ground").Replace("\r", ""));
        // The bath's bundle is downloaded once only.
        Assert.Equal(1, Count(output, "Start download bathroom/bath 1"));
        Assert.Contains(" Select Bath 1 at (2.0, 0.6, ", output);   // on top of its 0.56 m box
        // Basin 2 is in the dump before Undo and gone from the one after it.
        Assert.Matches("\n  Basin 2\n    ScaleNode\\(Clone\\)\n      Basin 2\n", Part(output, "tapped", "undone").Replace("\r", ""));
        Assert.Contains(" Select Basin 2 at ", Part(output, "tapped"));
        Assert.DoesNotContain("PutDown: missing call to PickUp()", output);
        Assert.Equal(0, Lines(Part(output, "undone"), "Basin 2"));
    }

    // F8: stairs from the catalogue are built in place; selected, their menu offers the stair sections; Reverse
    // turns the flight round and Delete removes it.
    [Fact]
    public void StairsArePlacedReversedAndDeleted()
    {
        // Tab 7 holds the stairs. Once they are selected, Tap(1059, 510) is Reverse and Tap(1059,
        // 342) is Delete.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), PlaceFromCatalogue(7, 142, 878, 1100, 540),
            new[] { "dump building/Ground/Stairs" }, Tap(1112, 569), Tap(1059, 510), Tap(1059, 342), new[] { "wait 30", Mark("deleted"), "dump building/Ground" }));

        Assert.Matches("Stairs\n  ScaleNode\\(Clone\\)\n    Stairs\n      Steps\n      Risers\n      Support\n", output.Replace("\r", ""));
        Assert.Contains(" Select Stairs at ", output);
        Assert.Contains("SetAndShowViewHandler key: StairsReverseViewHandler", output);
        Assert.Contains("Action: ChangeStairs", output);
        Assert.Contains("Action: DeleteObject", output);
        Assert.Equal(0, Lines(Part(output, "deleted"), "Stairs"));
    }

    // F12: a kitchen bench, a round column and a beam from the catalogue are built in place, each with its own menu;
    // Undo takes back the beam, the last placed.
    [Fact]
    public void BenchColumnAndBeamArePlacedWithTheirMenus()
    {
        // Tab 3 holds the bench, and tab 6 the column at (142, 878) and the beam at (502, 878).
        // The beam goes in at (800, 420), above the column.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), PlaceFromCatalogue(3, 342, 678, 1100, 540),
            new[] { "click " + Left + "/Place Objects", "wait 10" }, PlaceFromCatalogue(6, 142, 878, 800, 540),
            new[] { "click " + Left + "/Place Objects", "wait 10" }, PlaceFromCatalogue(6, 502, 878, 800, 420), new[] { "dump building/Ground" },
            new[] { Mark("bench") }, Tap(1104, 550), new[] { "dump " + Menu + "/SelectionObjectPanel/ButtonGroup" },
            new[] { Mark("column") }, Tap(787, 568), new[] { "dump " + Menu + "/SelectionObjectPanel/ButtonGroup" },
            new[] { Mark("beam") }, Tap(800, 420), new[] { "dump " + Menu + "/SelectionObjectPanel/ButtonGroup" },
            new[] { "click Canvas/ToolbarHolder/UndoRedoToolbar(Clone)/UndoButton", "wait 30", Mark("undone"), "dump building/Ground" }));

        // This runs from the first Ground dump to the end of the output, so it searches both
        // dumps.
        string ground = output.Substring(output.IndexOf("\nGround")).Replace("\r", "");
        Assert.Matches("\n  Work surface\n    ScaleNode\\(Clone\\)\n      KitchenBench\n        Top\n        Sides\n        TopEdge\n", ground);
        Assert.Matches("\n  Column - round\n    ScaleNode\\(Clone\\)\n      Column\n        ColumnGeom\n", ground);
        Assert.Matches("\n  Beam\n    ScaleNode\\(Clone\\)\n      Beam\n        BeamGeom\n", ground);
        Assert.Contains(" Select Work surface at ", Part(output, "bench"));
        Assert.Contains(" Select Column - round at ", Part(output, "column"));
        Assert.Contains(" Select Beam at ", Part(output, "beam"));
        Assert.Equal(5, Lines(Part(output, "bench", "column"), "ToggleButton(Clone)"));   // Bench Top, Bench Front, Resize, Copy, Delete
        Assert.Equal(6, Lines(Part(output, "column", "beam"), "ToggleButton(Clone)"));   // Column, Skirting, Coving, Resize, Copy, Delete
        Assert.Equal(4, Lines(Part(output, "beam", "undone"), "ToggleButton(Clone)"));   // Beam, Resize, Copy, Delete
        string undone = Part(output, "undone");
        Assert.DoesNotContain("ApexFormat.Read failed", undone);
        Assert.Equal(0, Lines(undone, "BeamGeom"));
        Assert.Equal(1, Lines(undone, "Column - round"));
        Assert.Equal(1, Lines(undone, "Work surface"));
    }

    // Pozyx playback (Shift+F5, a developer key): the scene's recorded track plays, an avatar for each of its two people.
    [Fact]
    public void PozyxPlaybackShowsTheTrackedPeople()
    {
        // F5 is pressed while LeftShift is held.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), new[] { "hold LeftShift", "key F5", "let LeftShift", "wait 60", "dump Pozyx" }));

        Assert.Equal(2, Lines(LastDump(output, "Pozyx"), "default(Clone)"));
        Assert.DoesNotContain("at Player.SetPosAndGuessOrientation", output);   // the first sample comes before its avatar is downloaded
    }

    // D6: a door put in the wall between the rooms opens by itself as the walk reaches it, W held the whole way, and
    // the walk passes the doorway: the room menu reads Room 2, and a tap finds Room 2's far wall close ahead.
    [Theory]
    [InlineData("Single Swing")]
    [InlineData("Sliding")]
    public void DoorOpensWhenTheWalkReachesIt(string door)
    {
        // DoubleTap(1250, 530) stands the camera in Room 1. LeftArrow held 28 frames turns it to
        // face the middle wall, which Tap(960, 540) selects, and Tap(1699, 562) is Add Door.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), DoubleTap(1250, 530), new[] { "hold LeftArrow", "wait 28", "let LeftArrow", "wait 10" },
            Tap(960, 540), Tap(1699, 562), new[] { "click DraggableUICanvas/POPanel/ScrollView/Viewport/Content/" + door, "wait 30", Mark("closed") },
            Tap(960, 100), new[] { "hold W", "wait 300", "let W", "wait 30", Mark("through"), "dump " + Left + "/Room/HLGDropdown/LEName" }, Tap(960, 100)));

        Assert.Contains(" Select WallSide0 at (-0.2", output);   // the wall between the rooms
        Assert.Contains("Action: CreateOpening", output);
        // Before the walk, the floor just ahead is still Room 1's.
        Assert.Contains(" Select Room 1 at ", Part(output, "closed", "through"));
        string through = Part(output, "through");
        Assert.Contains("TxtName \"Room 2\"", through);
        Assert.True(Hit(through, "WallSide2")[0] < -5f);   // Room 2's far wall (x -5.2)
    }

    // Press, move through the points in steps, release.
    static string[] Drag(params int[] xy) => App.DragWaiting(5, 30, xy);

    // F2: a bench from the catalogue: its rotation ring turns it a quarter and a drag moves it 1 m left (a tap where only the
    // turned and moved bench stands then finds it); the scale widget of its Resize section lengthens it, as its Width shows.
    [Fact]
    public void ObjectWidgetsTurnMoveAndResizeABench()
    {
        const string Size = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections/Size/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        // The first drag sweeps a quarter arc on the bench's rotation ring, and the second pulls
        // it 66 px left. Tap(1700, 950) clears the selection.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), PlaceFromCatalogue(3, 342, 678, 1100, 540), new[] { "click " + Left + "/Place Objects", "wait 10" },
            Tap(1104, 550), Drag(1100, 590, 1115, 588, 1135, 575, 1148, 555, 1150, 540), Drag(1104, 550, 1090, 550, 1060, 550, 1038, 550),
            Tap(1700, 950), new[] { Mark("moved") }, Tap(1050, 512), Tap(1017, 462), new[] { "dump " + Size },
            Drag(1052, 512, 1052, 500, 1052, 480), new[] { Mark("resized"), "dump " + Size }));

        Assert.Contains("Action: RotateObject", output);
        Assert.Contains("Action: MoveObject", output);
        Assert.DoesNotContain("missing call to", output);   // each PickUp (placing, moving, resizing) has its PutDown
        string moved = Part(output, "moved", "resized");
        Assert.Contains(" Select Work surface at ", moved);
        // The width is 1.2 before the scale drag.
        Assert.Equal("1.2", Field(moved, "Width"));
        float width = float.Parse(Field(Part(output, "resized"), "Width"), System.Globalization.CultureInfo.InvariantCulture);
        Assert.True(width > 1.4f, "width " + width);
    }

    // F11: Copy on a placed column, then Paste in the menu of Room 1's floor: a second column stands where the floor was tapped.
    [Fact]
    public void ACopiedColumnIsPastedWhereTheFloorWasTapped()
    {
        // Tap(787, 568) selects the column and Tap(870, 363) is Copy. Tap(1100, 540) selects Room
        // 1's floor and Tap(1067, 368) is Paste.
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), PlaceFromCatalogue(6, 142, 878, 800, 540), new[] { "click " + Left + "/Place Objects", "wait 10" },
            Tap(787, 568), Tap(870, 363), Tap(1100, 540), Tap(1067, 368), new[] { "dump building/Ground", Mark("pasted") }, Tap(1700, 950), Tap(1100, 568)));

        Assert.Contains("Action: Paste", output);
        string ground = LastDump(output, "Ground").Replace("\r", "");
        Assert.Equal(2, Regex.Matches(ground, "\n  Column - round\n    ScaleNode\\(Clone\\)").Count);
        // An x above 1 lies in Room 1 (x 0..5 m).
        Assert.True(Hit(Part(output, "pasted"), "Column - round")[0] > 1f);   // in Room 1, right of the first column
    }

    // F8: the stairs' Support section offers the Stair Support and Style Beneath choices, showing the flight's (Boxed, Steps);
    // the ones picked (Under Central, Smooth) are the flight's, shown again when the section is opened anew.
    [Fact]
    public void StairsSupportAndStyleBeneathAreChosenInTheirSection()
    {
        const string Choices = Menu + "/SelectionObjectPanel/NewSelectionObjectWindow/SelectionAccordionView/Sections/Support/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        // CHOICE picks the grid cell (0 for Stair Support, 1 for Style Beneath) and ITEM the
        // checkbox in it: Box(0, 3) is Under Central and Box(1, 1) is Smooth.
        static string Box(int choice, int item) => "click " + Choices + "/GridItemPoolCell[" + choice + "]/Content/checkbox_buttons(Clone)/ToggleGroup/ToggleCheckBox(Clone)[" + item + "]/Box";
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), PlaceFromCatalogue(7, 142, 878, 1100, 540), Tap(1112, 569), Tap(1059, 566),
            new[] { "dump " + Choices, Box(0, 3), "wait 30", Box(1, 1), "wait 30" }, Tap(1700, 950), Tap(1112, 569), Tap(1059, 566), new[] { Mark("reopened"), "dump " + Choices }));

        // A label counts as picked when its line follows a "Check" line. The array keeps dump
        // order.
        static string[] Checked(string dump) => Regex.Matches(dump.Replace("\r", ""), "\n *Check\n *Label \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();
        Assert.Contains("TitleText \"Stair Support\"", output);
        Assert.Contains("TitleText \"Style Beneath\"", output);
        // Before any pick, the flight shows Boxed and Steps.
        Assert.Equal(new[] { "Boxed", "Steps" }, Checked(output.Substring(0, output.IndexOf("no object at 'reopened'"))));
        Assert.Equal(new[] { "Under Central", "Smooth" }, Checked(Part(output, "reopened")));
    }
}
