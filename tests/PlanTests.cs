using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static App;

// Floors, area calculation, preview, undo and redo. Screen pixels, origin bottom-left.
public class PlanTests
{
    const string Level = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Level";
    const string Levels = Level + "/Dropdown Menu/Viewport";
    const string Modes = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Walk";
    const string AddFloorPopup = App.Popups + "/AddFloorPopup(Clone)";
    const string ManagePopup = App.Popups + "/ManageFloorPopup(Clone)";
    const string FloorItem = ManagePopup + "/Window/Body/Viewport/Content/ManageFloorItem(Clone)/Landscape";
    const string Popup = App.Popups + "/PopupUtility(Clone)";
    const string SideBar = "Canvas/AreaSideBar";
    const string AreaEntry = SideBar + "/Groups/LayerEntry(Clone)/Content/AreaEntry(Clone)";
    const string AreaPopup = App.Popups + "/CreateNewAreaPopup(Clone)";
    const string Undo = "Canvas/ToolbarHolder/UndoRedoToolbar(Clone)";
    const string PreviewPanel = "DraggableUICanvas/RoomlabelSettingPanel/ScrollView/Viewport/Content";
    const string PreviewSheet = "AspectRatioCanvas(Clone)/ScreenSize/PreviewSize";


    static string[] Press(int x, int y) => new[] { "pointer " + x + " " + y, "press", "wait 1", "release", "wait 5" };

    // Tap and hold, then drag round a rectangle back to the start: four walls that close a room of 7.95 m x 5.91 m.
    static readonly string[] DrawRoom =
    {
        "pointer 800 500", "press", "wait 10",
        "pointer 900 500", "wait 2", "pointer 1000 500", "wait 2", "pointer 1100 500", "wait 2", "pointer 1200 500", "wait 10",
        "pointer 1200 600", "wait 2", "pointer 1200 700", "wait 2", "pointer 1200 800", "wait 10",
        "pointer 1100 800", "wait 2", "pointer 1000 800", "wait 2", "pointer 900 800", "wait 2", "pointer 800 800", "wait 10",
        "pointer 800 700", "wait 2", "pointer 800 600", "wait 2", "pointer 800 514", "wait 10",
        "release", "wait 10",
    };

    // A room drawn in the sketch, then the preview with its setup panel open (the edit button at the bottom right).
    static readonly string[] RoomInPreview = Commands(App.NewProperty, DrawRoom, Mode("Preview"), new[] { "click Canvas/EditButton(Clone)", "wait 5" });

    // The floor popups' footers hold Cancel, then Save.
    static string[] FooterButton(string popup, int index) => new[] { "click " + popup + "/Window/Footer/Template(Clone)[" + index + "]", "wait 40" };

    // Save of the Add Floor popup pressed with the mouse: the press also takes the focus off the name field, so the
    // keyboard's shortcuts work again (the Player's click leaves the field selected).
    static readonly string[] PressSave = { "pointer 1105 215", "press", "wait 1", "release", "wait 40" };

    static string[] LevelMenu(string item) => new[] { "click " + Level + "/HLGDropdown", "wait 5", "click " + Level + "/Dropdown Menu/" + item, "wait 10" };

    static string[] Mode(string item) => new[] { "click " + Modes + "/HLGDropdown", "wait 5", "click " + Modes + "/Dropdown Menu/Viewport/Content/" + item, "wait 60" };

    static string[] AddFloor(string name) => Commands(LevelMenu("Add Floor"), new[] { "type " + AddFloorPopup + "/Window/Body/InputFieldAddFloor " + name }, PressSave);

    // The dump of the last "dump PATH" command: from the line naming PATH's object to the end.
    static string LastDump(string output, string name) => output.Substring(output.LastIndexOf("\n" + name + "\n") + 1);

    // The names a dump shows for objects of this name, in order ("TxtName", "MainName", ...).
    static string[] Shown(string dump, string name) =>
        Regex.Matches(dump, "\n *" + Regex.Escape(name) + " \"([^\"]*)\"").Select(m => m.Groups[1].Value).ToArray();

    // The objects right under the dump's first object, each with its active state (under the building: the storeys, highest first).
    static string[] Children(string dump) =>
        dump.Split('\n').Skip(1).TakeWhile(l => l.StartsWith(" ")).Where(l => Regex.IsMatch(l, "^  [^ ]")).Select(l => l.Trim()).ToArray();

    // ---- A user's preferences (floor names, layers and area types) and sketches ----

    const string Preferences = "{\"FloorNames\": [{\"FloorName\": \"Basement\"}, {\"FloorName\": \"Level 1\"}, {\"FloorName\": \"Level 2\"}], "
        + "\"LayerTypes\": [{\"LayerName\": \"Building\", \"AreaName\": [\"Living\", \"Service\"]}], "
        + "\"AreaTypes\": [{\"AreaName\": \"Living\", \"ConflictIndexforWalls\": 1}, {\"AreaName\": \"Service\", \"ConflictIndexforWalls\": 2}]}";

    static readonly string[] AutoLogin = { "wait 150" };   // a remembered user is logged in at start: the scene browser lists her sketches

    static string Tile(int index) => App.SceneBrowser + "/Window/FileBrowser/VerticalSelection(Clone)/ScrollView/Viewport/Content/LoadSceneItem(Clone)[" + index + "]/MainFrameButton";

    // A data folder after a first run online: the remembered account jane (id 42, logged in yesterday) in Settings.db,
    // her preferences, and her (empty) list of sketches, Users/42/Scribe.db and Sketches/, as a sync leaves them.
    static string UserFolder()
    {
        string dir = App.NewDataFolder();
        App.RunIn(dir, App.AsGuest);
        App.AddJane(dir, remembered: true, daysSinceLogin: 1, Preferences);
        return dir;
    }

    [Fact]
    public void AddFloorPutsTheNewFloorOnTop()
    {
        string output = App.Run(App.NewProperty, Commands(LevelMenu("Add Floor"),
            new[] { "dump " + AddFloorPopup + "/Window/Body", "type " + AddFloorPopup + "/Window/Body/InputFieldAddFloor First" },
            PressSave, new[] { "dump " + Popup, "dump " + Levels, "dump building" }));

        Assert.Equal(new[] { "New Floor", "Ground" }, Shown(output.Substring(output.IndexOf("\nBody\n")), "MainName"));
        Assert.Contains("Description \"First storey added\"", output);
        Assert.Equal(new[] { "First", "Ground" }, Shown(LastDump(output, "Viewport"), "TxtName"));
        Assert.Equal(new[] { "First (inactive)", "Ground" }, Children(LastDump(output, "building")));
    }

    // "Copy existing floor" copies the chosen floor's walls (and so its room) onto the new floor.
    [Fact]
    public void AddFloorCanCopyAnExistingFloor()
    {
        string output = App.Run(App.NewProperty, Commands(DrawRoom, LevelMenu("Add Floor"), new[]
        {
            "click " + AddFloorPopup + "/Window/Body/Copy/ToggleCopyExisting", "wait 2",
            "type " + AddFloorPopup + "/Window/Body/InputFieldAddFloor First",
        }, PressSave, new[] { "dump building" }));

        string building = LastDump(output, "building");
        string first = building.Substring(0, building.IndexOf("\n  Ground"));
        Assert.StartsWith("building\n  First (inactive)", first);
        Assert.Equal(4, Regex.Matches(first, "\n    Wall(?=\n)").Count);
        Assert.Matches("\n    Room \\d+\n", first);
    }

    [Fact]
    public void ManageFloorsRenamesAndReordersOnSave()
    {
        string output = App.Run(App.NewProperty, Commands(AddFloor("First"), LevelMenu("Manage Floor"), new[]
        {
            "click " + FloorItem + "/NameHolder/MainName", "wait 2",
            "type " + FloorItem + "/InputEditName Attic", "click " + FloorItem + "/InputEditName/Done", "wait 2",
            // drag Ground's handle above the first floor
            "pointer 710 736", "wait 2", "press", "wait 2", "pointer 710 780", "wait 2", "pointer 710 850", "wait 2", "release", "wait 2",
            "dump " + ManagePopup + "/Window/Body",
        }, FooterButton(ManagePopup, 1), new[] { "dump " + Levels, "dump building" }));

        Assert.Equal(new[] { "Ground", "Attic" }, Shown(LastDump(output, "Body"), "MainName"));
        Assert.Equal(new[] { "Ground", "Attic" }, Shown(LastDump(output, "Viewport"), "TxtName"));
        Assert.Equal(new[] { "Ground", "Attic" }, Children(LastDump(output, "building")));
    }

    // Deleting asks first and the only floor left can't be deleted; leaving with unsaved edits asks too.
    [Fact]
    public void ManageFloorsAsksBeforeDeletingOrLeavingUnsaved()
    {
        string output = App.Run(App.NewProperty, Commands(AddFloor("First"), LevelMenu("Manage Floor"), new[]
        {
            "click " + FloorItem + "/Delete", "wait 5", "dump " + Popup,
            "click " + Popup + "/Window/Buttons/Button2", "wait 10",
            "dump " + ManagePopup + "/Window/Body", "dump building",
            "click " + FloorItem + "/NameHolder/MainName", "wait 2", "type " + FloorItem + "/InputEditName Basement",
        }, FooterButton(ManagePopup, 0), new[] { "dump " + Popup }));

        Assert.Contains("Description \"Do you really want to delete First?\"", output);
        string body = LastDump(output, "Body");
        Assert.Equal(new[] { "Ground" }, Shown(body, "MainName"));
        Assert.Contains("Delete (inactive)", body);
        Assert.Equal(new[] { "Ground" }, Children(LastDump(output, "building")));
        Assert.Contains("Description \"Are you sure you want to leave without saving your changes?\"", LastDump(output, "PopupUtility(Clone)"));
    }

    [Fact]
    public void UndoAndRedoAnAddedFloor()
    {
        string output = App.Run(App.NewProperty, Commands(AddFloor("First"), new[]
        {
            "click " + Undo + "/UndoButton", "wait 10", "dump " + Levels, "dump building",
            "click " + Undo + "/RedoButton", "wait 10", "dump " + Levels,
            "hold LeftControl", "key Z", "let LeftControl", "wait 10", "dump building",
        }));

        string[] dumps = Regex.Split(output, "\n(?=Viewport\n|building\n)");
        Assert.Equal(new[] { "Ground" }, Shown(dumps[1], "TxtName"));
        Assert.Equal(new[] { "Ground" }, Children(dumps[2]));
        Assert.Equal(new[] { "First", "Ground" }, Shown(dumps[3], "TxtName"));
        Assert.Equal(new[] { "Ground" }, Children(dumps[4]));
    }

    [Fact]
    public void AnAreaGroupIsCreatedRenamedAndDeleted()
    {
        string output = App.Run(App.NewProperty, Commands(Mode("Calculate"), new[]
        {
            "click " + SideBar + "/Groups/LayerEntry(Clone)/Header", "wait 3",
            "click " + SideBar + "/Buttons/AddArea", "wait 5",
            "type " + AreaPopup + "/Field Lounge", "click " + AreaPopup + "/Buttons/Save", "wait 5", "dump " + SideBar + "/Groups",
            "click " + AreaEntry + "/Edit", "wait 5", "dump " + AreaPopup + "/Header",
            "type " + AreaPopup + "/Field Living", "click " + AreaPopup + "/Buttons/Save", "wait 5",
        }, Mode("Sketch"), Mode("Calculate"), new[]
        {
            "dump " + SideBar + "/Groups",
            "click " + AreaEntry, "wait 3", "click " + SideBar + "/Buttons/DeleteArea", "wait 5", "dump " + SideBar + "/Groups",
        }));

        string[] dumps = Regex.Split(output, "\n(?=Groups\n)");
        Assert.Equal(new[] { "Default" }, Shown(dumps[1], "Label"));
        Assert.Equal(new[] { "Lounge" }, Shown(dumps[1], "Name"));
        Assert.Equal(new[] { "0.00m²", "0.00m²" }, Shown(dumps[1], "Area"));
        Assert.Contains("Title \"Edit Area\"", output);
        Assert.Equal(new[] { "Living" }, Shown(dumps[2], "Name"));
        Assert.Empty(Shown(dumps[3], "Name"));
    }

    [Fact]
    public void PreviewShowsThePlanWithItsAreasAndSwitchesTo3D()
    {
        string output = App.Run(RoomInPreview,
            "dump Preview-Holder", "dump " + PreviewSheet + "/LayoutGroup",
            "click " + PreviewPanel + "/ToggleSlider(Clone)/SlideToggle", "wait 30", "dump Preview-Holder");

        string plan = output.Substring(output.IndexOf("\nPreview-Holder\n"));
        Assert.Contains("FloorName \"Ground\"", plan);
        Assert.Contains("Room_Name \"Room\"", plan);
        Assert.Contains("Metric_Dimension \"7.95m x 5.91m\"", plan);
        Assert.DoesNotContain("Quad GF", plan.Substring(0, plan.IndexOf("\nLayoutGroup\n")));
        Assert.Equal(new[] { "46.98m²", "46.98m²", "52.69m²" }, Shown(LastDump(output, "LayoutGroup"), "ValueText"));
        Assert.Contains("Quad GF", LastDump(output, "Preview-Holder"));
    }

    // The panel's two tabs: the floor plan setup (here the export aspect ratio is changed and the first logo shown), and the room labels,
    // whose toggles show or hide each label.
    [Fact]
    public void PreviewSetupPanelHasItsTabsAndHidesARoomLabel()
    {
        string output = App.Run(RoomInPreview, Commands(new[]
        {
            "dump " + PreviewPanel, "click " + PreviewPanel + "/APEXDropDown(Clone)/Dropdown", "wait 3",
            "click " + PreviewPanel + "/APEXDropDown(Clone)/Dropdown/Dropdown List/Item 3: 16:9", "wait 5", "dump " + PreviewPanel + "/APEXDropDown(Clone)/Dropdown",
            "click " + PreviewPanel + "/ToggleSlider(Clone)[3]/SlideToggle", "wait 5", "dump Preview-Holder",   // Logo 1
            "click DraggableUICanvas/RoomlabelSettingPanel/TabPanel/POTab(Clone)[1]", "wait 5", "dump " + PreviewPanel,
            "click " + PreviewPanel + "/ToggleDefault(Clone)[3]/ToggleRoom", "wait 5", "dump Preview-Holder/GF/RoomNameHolder",
        }));

        string setup = output.Substring(output.IndexOf("\nContent\n"));
        Assert.Equal(new[] { "Show 3D", "Disclaimer", "2D Colour", "Logo 1", "Logo 2", "Logo 3", "Watermark" }, Shown(setup.Substring(0, setup.IndexOf("\nContent\n", 1)), "TextMain"));
        Assert.Contains("Text \"Export Aspect Ratio\"", setup);
        Assert.Contains("Caption \"5:4\"", setup);
        Assert.Contains("Caption \"16:9\"", LastDump(output, "Dropdown"));
        Assert.Equal(new[] { "FirstLogo", "SecondLogo (inactive)" }, Children(LastDump(output, "Preview-Holder")).Where(c => c.Contains("Logo")).Take(2).ToArray());
        string labels = LastDump(output, "Content");
        Assert.Equal(new[] { "Dimensions", "Show all", "Ground", "Room" }, Shown(labels.Substring(0, labels.IndexOf("\nRoomNameHolder")), "Text").Where(t => !t.StartsWith("Room ")).ToArray());
        Assert.Contains("Room_Name (inactive) \"Room\"", LastDump(output, "RoomNameHolder"));
    }

    // A second press on the text while it is edited (to move the cursor) keeps what was typed.
    [Fact]
    public void TheDisclaimerIsShownAndEditedOnTheSheet()
    {
        string output = App.Run(RoomInPreview, Commands(new[] { "click " + PreviewPanel + "/ToggleSlider(Clone)[1]/SlideToggle", "wait 5", "dump " + PreviewSheet + "/DisclaimerPanel(Clone)" },
            Press(1339, 125), new[] { "type Canvas/DraggableInputField(Clone)/InputField Sold as seen" }, Press(1339, 125), new[] { "key Return", "wait 5",
            "dump " + PreviewSheet + "/DisclaimerPanel(Clone)" }));

        Assert.Contains("DisclaimerPanel(Clone)\n  DisclaimerText \"Enter disclaimer text here\"", output);
        Assert.Contains("DisclaimerText \"Sold as seen\"", LastDump(output, "DisclaimerPanel(Clone)"));
    }

    // With an area selected, a tap on a room's floor adds it to the area and a second tap takes it out.
    [Fact]
    public void TappingAFloorAddsItToTheSelectedAreaAndTappingAgainRemovesIt()
    {
        string output = App.Run(App.NewProperty, Commands(DrawRoom, Mode("Calculate"), new[]
        {
            "dump Canvas/Legends(Clone)",
            "click " + SideBar + "/Groups/LayerEntry(Clone)/Header", "wait 3", "click " + SideBar + "/Buttons/AddArea", "wait 5",
            "type " + AreaPopup + "/Field Lounge", "click " + AreaPopup + "/Buttons/Save", "wait 5",
            "click " + AreaEntry, "wait 3",
        }, Press(1000, 650), new[] { "dump " + SideBar + "/Groups" }, Press(1000, 650), new[] { "dump " + SideBar + "/Groups" }));

        Assert.Contains("Label \"Low ceiling\"", output);
        Assert.Contains("Label \"Unusable space\"", output);
        string[] dumps = Regex.Split(output, "\n(?=Groups\n)");
        Assert.Equal(new[] { "46.98m²", "46.98m²" }, Shown(dumps[1], "Area"));   // the layer's total, then the area's
        Assert.Equal(new[] { "0.00m²", "0.00m²" }, Shown(dumps[2], "Area"));
    }

    [Fact]
    public void UndoTakesBackADrawnRoomAndRedoRestoresIt()
    {
        string output = App.Run(App.NewProperty, Commands(DrawRoom, new[]
        {
            "click " + Undo + "/UndoButton", "wait 10", "dump Sketch-Holder/WallHolder",
            "hold LeftControl", "key Y", "let LeftControl", "wait 10", "dump Sketch-Holder/WallHolder", "dump Sketch-Holder/RoomNameHolder",
        }));

        string[] dumps = Regex.Split(output, "\n(?=WallHolder\n)");
        Assert.Empty(Children(dumps[1]));
        Assert.Equal(new[] { "Wall", "Wall", "Wall", "Wall" }, Children(dumps[2]));
        Assert.Contains("Room_Name \"Room\"", LastDump(output, "RoomNameHolder"));
    }

    // The first floor of a new property and each added floor take the next name of the user's list.
    [Fact]
    public void FloorsAreNamedFromTheUsersPreferences()
    {
        string output = App.RunIn(UserFolder(), true, Commands(AutoLogin, new[] { "click " + Tile(0), "wait 60" }, LevelMenu("Add Floor"),
            new[] { "dump " + AddFloorPopup + "/Window/Body/InputFieldAddFloor" }, PressSave, new[] { "dump building" }));

        Assert.Contains("InputFieldAddFloor \"Level 1\"", output);
        Assert.Equal(new[] { "Level 1 (inactive)", "Basement" }, Children(LastDump(output, "building")));
    }

    // The user's layers and area types make the area groups of the sidebar.
    [Fact]
    public void TheUsersLayersAndAreaTypesMakeTheAreaGroups()
    {
        string output = App.RunIn(UserFolder(), true, Commands(AutoLogin, new[] { "click " + Tile(0), "wait 60" }, Mode("Calculate"),
            new[] { "dump " + SideBar + "/Groups" }));

        string groups = LastDump(output, "Groups");
        Assert.Equal(new[] { "Building" }, Shown(groups, "Label"));
        Assert.Equal(new[] { "Living", "Service" }, Shown(groups, "Name"));
    }

    // Area groups with what they hold and the preview's settings are saved in the property and come back with it.
    [Fact]
    public void AreasAndPreviewSettingsComeBackWithTheSavedProperty()
    {
        string dir = UserFolder();
        const string SavePopup = App.Popups + "/SaveScenePopup(Clone)/Window";
        App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(0), "wait 60" }, DrawRoom, Mode("Calculate"), new[] { "click " + AreaEntry + "[0]", "wait 3" },
            Press(1000, 650), Mode("Preview"), new[] { "click Canvas/EditButton(Clone)", "wait 5", "click " + PreviewPanel + "/ToggleSlider(Clone)[1]/SlideToggle", "wait 5" },
            Press(1339, 125), new[]
            {
                "type Canvas/DraggableInputField(Clone)/InputField Sold as seen", "key Return", "wait 5",
                "click Canvas/ToolbarHolder/Toolbar/LeftAnchor/Site", "click Canvas/ToolbarHolder/Toolbar/LeftAnchor/Site/Dropdown Menu/Viewport/Content/Save As", "wait 10",
                "type " + SavePopup + "/FileName Plan", "click " + SavePopup + "/Footer/Button(Clone)[1]", "wait 60",
            }));

        string output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(1), "wait 60" }, Mode("Calculate"), new[] { "dump " + SideBar + "/Groups" },
            Mode("Preview"), new[] { "dump " + PreviewSheet + "/DisclaimerPanel(Clone)" }));

        Assert.Equal(new[] { "46.98m²", "46.98m²", "0.00m²" }, Shown(LastDump(output, "Groups"), "Area"));   // the layer, Living, Service
        Assert.Contains("DisclaimerPanel(Clone)\n  DisclaimerText \"Sold as seen\"", output);
    }

    static string[] WidgetDumps(string output) => output.Split("\nWidgetHolder").Skip(1).ToArray();

    // Logo 1 shown on the sheet: a tap shows its move, rotate and resize handles, and the move handle drags the logo 200 px
    // down: a tap at its old place then finds nothing, one at its new place finds it again.
    [Fact]
    public void TheMoveHandleDragsALogoOnTheSheet()
    {
        const string Widgets = "dump Preview-Holder/WidgetHolder";
        string output = App.Run(RoomInPreview, Commands(new[] { "click " + PreviewPanel + "/ToggleSlider(Clone)[3]/SlideToggle", "wait 5" },
            Press(960, 540), new[] { Widgets }, Drag(960, 435, 960, 420, 960, 400, 960, 235),
            Press(1700, 900), Press(960, 540), new[] { Widgets }, Press(1700, 900), Press(960, 340), new[] { Widgets }));

        string[] widgets = WidgetDumps(output);
        Assert.Contains("LabelRotateWidget(Clone)", widgets[0]);
        Assert.Contains("LabelResizeWidget(Clone)", widgets[0]);
        Assert.DoesNotContain("LabelMoveWidget(Clone)", widgets[1]);
        Assert.Contains("LabelMoveWidget(Clone)", widgets[2]);
    }

    // The storey's plan, tapped, is dragged 100 px down the sheet: its room's name is then found there, not where it was.
    [Fact]
    public void DraggingTheStoreyPlanMovesItOnTheSheet()
    {
        const string Sheet = "dump Preview-Holder";
        string output = App.Run(RoomInPreview, Commands(Press(960, 626), new[] { Sheet }, Press(1700, 900), Press(900, 500),
            Drag(900, 500, 900, 480, 900, 450, 900, 400), Press(1700, 900), Press(960, 626), new[] { Sheet }, Press(1700, 900), Press(956, 521), new[] { Sheet }));

        string[] sheets = output.Split("\nPreview-Holder\n").Skip(1).ToArray();
        Assert.Contains("LabelMoveWidget(Clone)", sheets[0]);
        Assert.DoesNotContain("LabelMoveWidget(Clone)", sheets[1]);
        Assert.Contains("LabelMoveWidget(Clone)", sheets[2]);
    }
}
