using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Viewing and navigation (D) and 3D editing (F), on a property of two rooms drawn in the sketch.
// Screen pixels, origin bottom-left; the 3D views' cameras are where the program puts them.
public class View3DTests
{
    const string Left = "Canvas/ToolbarHolder/Toolbar/LeftAnchor";
    const string Menu = "Canvas/SelectionMenu";
    const string Notes = "Canvas/NotificationViewModel/ContentArea";

    static string[] Commands(params string[][] parts) => parts.SelectMany(p => p).ToArray();

    static string[] Mode(string item) => new[] { "click " + Left + "/Walk", "click " + Left + "/Walk/Dropdown Menu/Viewport/Content/" + item, "wait 60" };

    static string[] Tap(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 2", "release", "wait 30" };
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

    static int Count(string text, string what) => Regex.Matches(text, Regex.Escape(what)).Count;

    // Lines of a dump that read exactly LINE once indented (an object, active, with no text).
    static int Lines(string text, string line) => text.Split('\n').Count(l => l.Trim() == line);

    // A marker in the output: the Player's answer to a dump of a path that names nothing.
    static string Mark(string name) => "dump " + name;
    static string Part(string output, string from, string to = null)
    {
        int a = output.IndexOf("no object at '" + from + "'");
        int b = to == null ? output.Length : output.IndexOf("no object at '" + to + "'");
        Assert.True(a >= 0 && b > a, "markers " + from + ", " + to + " not in:\n" + output);
        return output.Substring(a, b - a);
    }

    // The dump printed by the last "dump PATH" command whose object is NAME, to the end of the output.
    static string LastDump(string output, string name) => output.Substring(output.LastIndexOf("\n" + name) + 1);

    // D1: Aerial and Walk refuse while the storey is empty; with walls they show the building in 3D, and Sketch goes back.
    [Fact]
    public void ModeMenuSwitchesBetweenSketchAerialAndWalk()
    {
        string empty = App.Run(App.NewProperty, Commands(Mode("Aerial"), new[] { "dump " + Notes, "dump Sketch-Holder/WallHolder" }));
        Assert.Contains("Message \"Story is empty. Draw a wall first.\"", empty);
        Assert.Contains("WallHolder", empty);

        string output = App.Run(TwoRooms, Commands(
            Mode("Aerial"), new[] { "dump Canvas/BottomUI", "dump Sketch-Holder", "dump building" },
            Mode("Walk"), new[] { "dump " + Left + "/Walk/HLGDropdown/LEName" },
            Mode("Sketch"), new[] { "dump Sketch-Holder/WallHolder" }));

        Assert.DoesNotContain("BottomUI (inactive)", output);
        Assert.Contains("Player: no object at 'Sketch-Holder'", output);
        Assert.Equal(1, Lines(LastDump(output, "building"), "Room 1"));
        Assert.Equal(1, Lines(LastDump(output, "building"), "Room 2"));
        Assert.Contains("Select room Room 1", output);
        Assert.Contains("TxtName \"Walk\"", output);
        Assert.Equal(7, Lines(LastDump(output, "WallHolder"), "Wall"));
    }

    // D3: the Room menu lists the rooms; picking one stands the camera in it.
    [Fact]
    public void RoomMenuStandsTheCameraInTheChosenRoom()
    {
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
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"),
            Tap(1100, 540), new[] { "dump Widgets/MarkerWidget" },
            DoubleTap(800, 540), new[] { "dump Widgets/MarkerWidget", "dump " + Left + "/Walk/HLGDropdown/LEName" },
            Tap(960, 100)));

        Assert.Contains(" Select Room 1 at ", output);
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

        int mark = output.IndexOf("\nbuilding");
        string down = output.Substring(mark, output.LastIndexOf("\nbuilding") - mark), up = LastDump(output, "building");
        Assert.Equal(7, Lines(down, "Wall_cut"));
        Assert.Equal(0, Lines(down, "Cornice"));
        Assert.Equal(7, Count(up, "Wall_cut (inactive)"));
        Assert.DoesNotContain("Cornice (inactive)", up);
    }

    // F1: a tap on a wall selects it and opens its selection menu; the Wall section shows the material grid.
    [Fact]
    public void TappingAWallSelectsItAndShowsItsMenu()
    {
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), new[] { "dump " + Menu },
            Tap(376, 648), new[] { "dump " + Menu }));

        Assert.Contains(" Select WallSide2 at ", output);
        string menu = output.Substring(output.IndexOf("\nSelectionMenu"));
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
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 1000), Tap(910, 838), new[] { Mark("hidden") }, Tap(960, 1000),
            new[] { Mark("unhide"), "click " + Left + "/Room",
                    "click " + Left + "/Room/Dropdown Menu/Unhide Viewport/Unhide Background/Void Buttons/CeilingButton1", "wait 30",
                    "click " + Left + "/Room", Mark("shown") },
            Tap(960, 1000)));

        Assert.Contains(" Select Room_Ceiling at ", output.Substring(0, output.IndexOf("no object at 'hidden'")));
        Assert.DoesNotContain("Touching", Part(output, "hidden", "unhide"));   // nothing left to tap up there
        Assert.Contains(" Select Room_Ceiling at ", Part(output, "shown"));
    }

    // F11: the wall menu's Delete removes the wall (the two rooms become one); the Delete key removes a selected wall too.
    [Fact]
    public void DeleteRemovesTheSelectedWall()
    {
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), Tap(376, 256), new[] { "wait 30", Mark("menu"), "dump building" },
            new[] { "hold LeftArrow", "wait 15", "let LeftArrow" }, Tap(960, 400), new[] { "key Delete", "wait 30", Mark("key"), "dump building" }));

        string first = Part(output, "menu", "key"), second = Part(output, "key");
        Assert.Equal(6, Lines(first, "Wall"));
        Assert.Equal(1, Lines(first, "Room"));
        Assert.Equal(0, Lines(first, "Room 1"));
        Assert.True(Lines(second, "Wall") < 6, second);
    }

    // D8, D12: V puts the walk view into VR (the gaze walk button shows); Escape leaves VR.
    [Fact]
    public void VKeyEntersVRAndEscapeLeavesIt()
    {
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
        const string Title = Menu + "/SelectionObjectPanel/TitlePanel";
        string output = App.Run(WalkInRoom1, Commands(Tap(960, 400), Tap(376, 424), new[] { "dump " + Title, "click " + Title + "/SlideToggle", "wait 30", Mark("off") },
            Tap(960, 100), Tap(960, 400), Tap(1591, 423), new[] { Mark("again"), "dump " + Title },
            new[] { "hold LeftArrow", "wait 20", "let LeftArrow" }, Tap(960, 400), Tap(1577, 422), new[] { Mark("other"), "dump " + Title }));

        Assert.Contains("TxtTitle \"Skirting\"", output);
        Assert.Contains("Label \"On\"", output.Substring(0, output.IndexOf("no object at 'off'")));
        Assert.Contains("Label \"Off\"", Part(output, "again", "other"));
        Assert.Contains(" Select WallSide0 at ", Part(output, "again", "other"));   // the middle wall, seen from Room 1
        Assert.Contains("Label \"On\"", Part(output, "other"));
    }

    // D9: the minimap shows the storey; a tap on a room in it stands the camera in that room.
    [Fact]
    public void MinimapTapStandsTheCameraInTheRoom()
    {
        string output = App.Run(WalkInRoom1, Commands(new[] { "click Canvas/BottomUI/AreaHolder/Buttons/MinimapToggle", "wait 30",
            "dump Canvas/MinimapUI(Clone)", "dump Minimap-Holder/RoomNameHolder", Mark("tap") }, Tap(1628, 306)));

        Assert.Contains("  MinimapHolder", output);
        Assert.DoesNotContain("MinimapUI(Clone) (inactive)", output);
        Assert.Contains("Room_Name \"Room 2\"", output);
        Assert.Contains("Select room Room 2", Part(output, "tap"));
    }

    // D2: a floor added on top (copying the ground floor) is chosen in the Level menu: it shows, and the aerial
    // camera now looks at its rooms.
    [Fact]
    public void LevelMenuTakesTheViewToTheChosenFloor()
    {
        const string Level = Left + "/Level";
        const string AddFloor = App.Popups + "/AddFloorPopup(Clone)/Window/Body";
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), new[]
        {
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Add Floor", "wait 10",
            "click " + AddFloor + "/Copy/ToggleCopyExisting", "wait 2", "type " + AddFloor + "/InputFieldAddFloor First",
            "pointer 1105 215", "press", "wait 1", "release", "wait 40", Mark("added"), "dump building",
            "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/Viewport/Content/MenuItem(Clone)", "wait 60",
            Mark("chosen"), "dump building", "dump Canvas/ToolbarHolder/Toolbar/SceneNamePanel/FloorName",
        }, Tap(1100, 540)));

        Assert.Contains("First (inactive)", Part(output, "added", "chosen"));
        string chosen = Part(output, "chosen");
        Assert.Equal(1, Lines(chosen, "First"));
        Assert.Contains("FloorName \"- First\"", chosen);
        Assert.Contains(" Select Room 3 at ", chosen);   // a room of the first floor
    }

    // D10: the room's photos (kept beside the scenes) show in the bottom bar; a photo opens full screen over the
    // app and its close button returns.
    [Fact]
    public void RoomPhotosShowAndOpenFullScreen()
    {
        string dir = App.NewDataFolder();
        string photos = Path.Combine(dir, "Scenes", "Photos", "Untitled", "Room 1");
        Directory.CreateDirectory(photos);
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
        const string Grid = Menu + "/NewSelectionObjectWindow/SelectionAccordionView/Sections/Materials/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid";
        const string Scope = Menu + "/SelectionObjectPanel/SelectionDropDownPanel/SelectionDropdown";
        const string Popup = App.Popups + "/PopupUtility(Clone)";
        const string Site = Left + "/Site";
        string dir = App.NewDataFolder();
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

        Assert.Contains("Caption \"Selected\"", output);
        Assert.Contains("Caption \"Room\"", output);
        Assert.Contains("Title \"Override previous changes\"", output);
        Assert.Contains("Description \"1 out of 4 items were previously changed.", output);
        string saved = System.Text.Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(dir, "Scenes", "Materials.apex3d")));
        Assert.Equal(1, Count(saved, "Marble"));
        Assert.Equal(3, Count(saved, "Timber 1"));
    }

    // F2: a selected wall's move widget drags the wall: Room 1 grows wider, Room 2 keeps its size.
    [Fact]
    public void MoveWidgetDragsTheSelectedWall()
    {
        string output = App.Run(TwoRooms, Commands(new[] { "dump Sketch-Holder/RoomNameHolder/RoomLabel-Room 1" }, Mode("Aerial"), Tap(1300, 540),
            new[] { "pointer 1285 514", "press", "wait 5", "pointer 1300 514", "wait 2", "pointer 1340 514", "wait 2", "pointer 1385 514", "wait 5", "release", "wait 30" },
            Mode("Sketch"), new[] { Mark("moved"), "dump Sketch-Holder/RoomNameHolder" }));

        Assert.Contains("Metric_Dimension \"4.94m x 7.95m\"", output.Substring(0, output.IndexOf("no object at 'moved'")));
        string moved = Part(output, "moved");
        Assert.Contains(" Select WallSide2 at (4.8", output);   // the right-hand outer wall, from inside Room 1
        Assert.Matches("RoomLabel-Room 1\n.*\n.*\n *Metric_Dimension \"6\\.\\d\\dm x 7\\.95m\"", moved.Replace("\r", ""));
        Assert.Matches("RoomLabel-Room 2\n.*\n.*\n *Metric_Dimension \"4\\.94m x 7\\.95m\"", moved.Replace("\r", ""));
    }

    // F10: the floor's Split Level slider raises the room's floor: a tap on it lands 0.5 m up.
    [Fact]
    public void SplitLevelRaisesTheRoomsFloor()
    {
        const string Slider = Menu + "/NewSelectionObjectWindow/SelectionAccordionView/Sections/Split Level/Body/Content/VerticalSelection(Clone)/ScrollView/Viewport/Content/Grid/GridItemPoolCell/Content/slider_normal(Clone)";
        string output = App.Run(TwoRooms, Commands(Mode("Aerial"), Tap(1100, 540), Tap(1067, 480),
            new[] { "dump " + Slider, "type " + Slider + "/InputField 0.5", "wait 30" }, Tap(1067, 480), new[] { Mark("raised") }, Tap(1200, 500)));

        Assert.Contains("Label \"Split Level Height\"", output);
        Assert.Contains("Action: FloorHeight", output);
        Assert.Matches(" Select Room 1 at \\([-0-9.]+, 0\\.5, ", Part(output, "raised"));
    }
}
