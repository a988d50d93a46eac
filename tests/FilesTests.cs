using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using Xunit;
using static App;

// Account and start-up and property files: guest, account pages, the Site menu's login, new, the
// unsaved-changes guard, save, save as, auto-save, save on quit, window size and exit; offline: log in, auto-login,
// log out, the first-run gate, the user's scene list (open, delete, search and sort), IFC and .mdl files.
public class FilesTests
{
    const string Site = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Site";
    const string SiteItem = Site + "/Dropdown Menu/Viewport/Content/";
    const string Popup = App.Popups + "/PopupUtility(Clone)";
    const string Address = App.Popups + "/AddressPropertyPopup(Clone)";
    const string SavePopup = App.Popups + "/SaveScenePopup(Clone)";
    const string SceneName = "Canvas/ToolbarHolder/Toolbar/SceneNamePanel/SceneName";

    /// <summary>
    /// This opens the Site dropdown and picks the item with this name.
    /// </summary>
    static string[] Menu(string item) => new[] { "click " + Site, "click " + SiteItem + item, "wait 10" };

    // Tap and hold, then drag: one wall in the sketch.
    static readonly string[] DrawWall =
        { "pointer 800 500", "press", "wait 20", "pointer 900 500", "wait 2", "pointer 1000 500", "wait 2", "pointer 1100 500", "wait 2", "release", "wait 10" };

    // The footer's buttons: Cancel, then Save.
    const string Cancel = SavePopup + "/Window/Footer/Button(Clone)[0]";
    /// <summary>
    /// The indexes follow the footer's order, so Cancel is [0] and Save is [1].
    /// </summary>
    const string Save = SavePopup + "/Window/Footer/Button(Clone)[1]";

    // Online, a save first offers the address (its search needs Loqate): closed, the save goes on to the file name.
    static string[] SaveAs(string name) => new[]
    {
        "click " + Address + "/Header/Close", "wait 10", "type " + SavePopup + "/Window/FileName " + name, "click " + Save, "wait 60",
    };

    // A wall of the ground storey in a dump of the building.
    static bool HasWall(string dump) => dump.Split('\n').Any(l => l.TrimEnd('\r') == "    Wall");


    // What the program printed after the given marker command's output began (the marker is a dump of a missing path).
    static string After(string output, string marker) => output.Substring(output.IndexOf("no object at '" + marker + "'"));

    // The guest's list of sample properties comes from the scene server; one opens with its rooms, and the
    // Log in view left under the browser is gone with it: a tap in the aerial view selects a room.
    [Fact]
    public void GuestGoesStraightToTheSceneBrowser()
    {
        const string Walk = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Walk";
        // Tile(2) is the third tile: Create New, Garden Flat, then Semi Detached.
        string output = App.Run(App.AsGuest, "dump " + App.SceneBrowser, "click " + Tile(2) + "/MainFrameButton", "wait 60", "dump building", "dump " + SceneName,
            "click " + Walk, "click " + Walk + "/Dropdown Menu/Viewport/Content/Aerial", "wait 60", "pointer 760 540", "press", "wait 2", "release", "wait 30");

        Assert.Contains("HeaderText \"Open...\"", output);
        Assert.Equal(new[] { "Create New", "Garden Flat", "Semi Detached", "Family House" }, Names(output));
        Assert.Contains("SceneName \"Semi Detached\"", output);
        // Removing \r lets the pattern match both Windows and Unix line ends.
        Assert.Contains("\n    Room 1\n", output.Replace("\r", ""));
        Assert.Contains("\n    Room 2\n", output.Replace("\r", ""));
        Assert.DoesNotContain("Application.OpenURL", output);
        Assert.Contains(" Select Room 2 at ", output);
    }

    [Fact]
    public void ForgotPasswordAndCreateAccountOpenThePortalPages()
    {
        string output = App.Run(App.ToLogin, "click " + App.Login + "/ForgotPassword", "click " + App.Login + "/CreateAccount");

        Assert.Contains("Application.OpenURL: https://accounts.example/portal/Login?", output);
        Assert.Contains("Application.OpenURL: https://accounts.example/portal/Register?", output);
    }

    [Fact]
    public void TheSiteMenuOffersAGuestTheLoginView()
    {
        string output = App.Run(App.NewProperty, Commands(new[] { "dump " + SiteItem + "Login" }, Menu("Login"), new[] { "dump " + App.Popups },
            LogIn("secret"), new[] { "dump " + SiteItem + "Login" }));

        Assert.Contains("TxtName \"Login\"", output);
        // This runs from the last dump of the popups to the end of the output, so it also holds
        // the later dump of the Login menu item.
        string popups = output.Substring(output.LastIndexOf("\nQueuedPopupViews"));
        // A later sibling is drawn over an earlier one in Unity UI, so listed after means shown on
        // top.
        Assert.True(popups.IndexOf("\n  LoginView(Clone)") > popups.IndexOf("\n  LoadScenePopup(Clone)"), popups);   // on top again
        Assert.Contains("TxtName \"Logout\"", popups);   // the guest has logged in as jane
    }

    [Fact]
    public void NewPropertyIsAnEmptyUntitledSketch()
    {
        string output = App.Run(App.NewProperty, "dump building", "dump " + SceneName, "dump Canvas/NotificationViewModel/ContentArea");

        Assert.Contains("SceneName \"Untitled\"", output);
        Assert.Contains("Message \"Tap and hold then drag to draw a wall.\"", output);
        Assert.Contains("  Ground", output);
        Assert.False(HasWall(output), output);
    }

    [Fact]
    public void LeavingAChangedPropertyAsksFirst()
    {
        // Button1 is "Leave without saving". The Marker dump splits the output at the moment of
        // leaving.
        string output = App.Run(App.NewProperty, Commands(DrawWall, new[] { "dump building" }, Menu("New"),
            new[] { "dump " + Popup, "click " + Popup + "/Window/Buttons/Button1", "wait 30", "dump " + App.Popups + "/Marker", "dump building" }));

        // Only the part before the popup is checked, so this proves the wall existed when the
        // popup asked.
        Assert.True(HasWall(output.Substring(0, output.IndexOf("Title \"Hold on!\""))), output);
        Assert.Contains("Description \"You are about to leave this property.\\nChanges you made will not be saved.\"", output);
        Assert.Contains("Text \"Leave without saving\"", output);
        Assert.Contains("Text \"Save and Leave\"", output);
        Assert.False(HasWall(After(output, App.Popups + "/Marker")), output);   // left without saving: a new, empty property
    }

    [Fact]
    public void SaveAndLeaveSavesTheChangesBeforeTheNewProperty()
    {
        string dir = App.NewDataFolder();
        // Button2 is "Save and Leave". The save still asks for the address first and then for a
        // name.
        string output = App.RunIn(dir, Commands(App.NewProperty, DrawWall, Menu("New"),
            new[] { "click " + Popup + "/Window/Buttons/Button2", "wait 10" }, SaveAs("Kept"), new[] { "wait 60", "dump building", "dump " + SceneName }));

        Assert.True(File.Exists(Path.Combine(dir, "Scenes", "Kept.apex3d")), output);
        Assert.Contains("SceneName \"Untitled\"", output);
        Assert.False(HasWall(output), output);
    }

    [Fact]
    public void SaveAsksForTheAddressThenANameAndLaterSavesInPlace()
    {
        string dir = App.NewDataFolder();
        string file = Path.Combine(dir, "Scenes", "My House.apex3d");
        string output = App.RunIn(dir, Commands(App.NewProperty, Menu("Save"), new[] { "dump " + Address + "/Header/Title" }, SaveAs("My House"),
            new[] { "dump " + Popup + "/Window/Description", "dump " + SceneName }));

        Assert.Contains("Title \"Add Address\"", output);
        Assert.Contains("Description \"File Saved\"", output);
        Assert.Contains("SceneName \"My House\"", output);
        Assert.True(File.Exists(file), output);
        // The size of the saved empty property is the baseline for the later save with a wall.
        long empty = new FileInfo(file).Length;

        // A saved property is saved again under its name, with no name asked.
        output = App.RunIn(dir, Commands(App.NewProperty, Menu("Save As"), SaveAs("My House"), DrawWall, Menu("Save"),
            new[] { "click " + Address + "/Header/Close", "wait 30" }));

        Assert.Single(output.Split('\n'), l => l.StartsWith("Starting Save Process"));   // only the Save As named the file
        Assert.True(new FileInfo(file).Length > empty, output);
        Assert.Single(Directory.GetFiles(Path.Combine(dir, "Scenes")));
    }

    [Fact]
    public void SaveAsWritesACopyUnderTheNewNameAndCancelWritesNothing()
    {
        string dir = App.NewDataFolder();
        string output = App.RunIn(dir, Commands(App.NewProperty,
            Menu("Save As"), new[] { "click " + Address + "/Header/Close", "wait 10", "click " + Cancel, "wait 30" },
            Menu("Save As"), SaveAs("First"),
            Menu("Save As"), new[] { "dump " + SavePopup + "/Window/FileName" }, SaveAs("Second"),
            new[] { "dump " + SceneName }));

        Assert.Contains("FileName \"First\"", output);    // Save As offers the current name
        Assert.Contains("SceneName \"Second\"", output);
        // Ordinal ordering keeps the comparison independent of the machine's culture.
        Assert.Equal(new[] { "First.apex3d", "Second.apex3d" },
            Directory.GetFiles(Path.Combine(dir, "Scenes")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void AChangedPropertyIsBackedUpAfterFiveMinutes()
    {
        string dir = App.NewDataFolder();
        // 9100 frames is about 303 s at 30 frames a second, a few seconds past the five minutes.
        string output = App.RunIn(dir, Commands(App.NewProperty, DrawWall, new[] { "wait 9100" }, Menu("New"), new[] { "dump " + Popup }));   // 300 s at 30 frames a second

        string[] backups = Directory.GetFiles(Path.Combine(dir, "Scenes", "Backup"));
        Assert.Single(backups);
        Assert.StartsWith("auto-save unsaved ", Path.GetFileName(backups[0]));
        Assert.EndsWith(".apex3d", backups[0]);
        Assert.Contains("Title \"Hold on!\"", output);   // a backup is not a save: leaving the property still asks
    }

    [Fact]
    public void QuittingSavesDefaultAndKeepsTheLastOneAsBackup()
    {
        string dir = App.NewDataFolder();
        string defaultFile = Path.Combine(dir, "Default.apex3d");
        // The run ends with the quit command, and quitting writes Default.apex3d.
        App.RunIn(dir, Commands(App.NewProperty, DrawWall));
        long withWall = new FileInfo(defaultFile).Length;

        // The second run quits with an empty property. The Default file written before is kept as
        // the backup, so its size matches withWall.
        App.RunIn(dir, App.NewProperty);

        Assert.Equal(withWall, new FileInfo(Path.Combine(dir, "Default_BAK_0.bak")).Length);
        Assert.True(new FileInfo(defaultFile).Length < withWall);
    }

    [Fact]
    public void TheSiteMenuTogglesFullScreenAndExitAsksAboutChanges()
    {
        string output = App.Run(App.NewProperty, Commands(
            Menu("Minimise"), new[] { "dump " + SiteItem + "Minimise" },
            DrawWall, Menu("Exit"), new[] { "dump " + Popup, "click " + Popup + "/Window/Buttons/Button1", "wait 5", "dump " + Site }));

        Assert.Contains("TxtName \"Maximise\"", output);
        Assert.Contains("Description \"Are you sure you want to exit this application?\\nChanges you made will not be saved.\"", output);
        Assert.Contains("Text \"Exit without saving\"", output);
        // If the program had not quit, the dump of Site would print HLGDropdown after the popup's
        // texts. LastIndexOf gives -1, and so throws, if the popup never showed.
        Assert.DoesNotContain("HLGDropdown", output.Substring(output.LastIndexOf("Text \"Save and Exit\"")));   // the program had quit
    }

    // ---- Offline: a user an earlier online login left on this machine ----

    const string Tiles = App.SceneBrowser + "/Window/FileBrowser/VerticalSelection(Clone)/ScrollView/Viewport/Content";
    const string Sort = App.SceneBrowser + "/Window/Header/SortDropdown";

    static string Tile(int index) => Tiles + "/LoadSceneItem(Clone)[" + index + "]";   // 0 is "Create New"

    static string[] LogIn(string password) => new[]
    {
        "type " + App.Login + "/Username/InputField jane", "type " + App.Login + "/Password/InputField " + password,
        "click " + App.Login + "/Login", "wait 120",
    };

    // A remembered user is logged in at start, with no input: then the scene browser lists the user's sketches.
    static readonly string[] AutoLogin = { "wait 150" };

    // A data folder a first run left: the app was used online as a guest and "My House" (one wall) saved.
    static readonly Lazy<string> Used = new Lazy<string>(() =>
    {
        string dir = App.NewDataFolder();
        App.RunIn(dir, Commands(App.NewProperty, DrawWall, Menu("Save As"), SaveAs("My House")));
        return dir;
    });

    static readonly string TestData = Path.Combine(Path.GetDirectoryName(ThisFile()), "data");
    static string ThisFile([CallerFilePath] string path = "") => path;

    // The used folder with the account jane/secret (id 42) that an online login leaves in Settings.db (table User
    // of ScribeUserDBHandler), last logged in some days ago, and the sketches that the sync leaves in Users/42
    // (table Sketch of ScribeLocalDBHandler, files in Sketches/), the first the most recently modified. An .apex3d
    // is a copy of "My House", another file comes from tests/data if it is there.
    static string UserFolder(bool remembered, double daysSinceLogin, params string[] sketches)
    {
        string dir = App.NewDataFolder();
        // Each file is copied under the same relative path, so the new folder looks like the one
        // the first run left.
        foreach (string file in Directory.GetFiles(Used.Value, "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(dir, Path.GetRelativePath(Used.Value, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        string user = App.AddJane(dir, remembered, daysSinceLogin);
        for (int i = 0; i < sketches.Length; i++)
        {
            // Every .apex3d name gets the content of "My House". A name with no file in tests/data
            // gets no file, but its row is still written.
            string from = sketches[i].EndsWith(".apex3d") ? Path.Combine(Used.Value, "Scenes", "My House.apex3d") : Path.Combine(TestData, sketches[i]);
            if (File.Exists(from))
                File.Copy(from, Path.Combine(user, "Sketches", sketches[i]));
            // Sketch i was modified 1 + i minutes ago. For example, three sketches are 1, 2 and 3
            // minutes old, so the first is the most recent.
            string modified = DateTime.UtcNow.AddMinutes(-1 - i).ToString("yyyy-MM-ddTHH:mm:ss.000");
            // The values follow the column order of AddJane's CREATE TABLE: ID i+1, PortalUserID
            // 42, ..., IsDeleted 0, LastSyncDate NULL, IsFromServer 1, IsModified 0, IsActive 1.
            App.Sql(Path.Combine(user, "Scribe.db"), "INSERT INTO Sketch VALUES (" + (i + 1) + ", 42, 'device', '" + sketches[i] + "', NULL, '42', '"
                + modified + "', '42', '" + modified + "', 0, NULL, 1, 0, 1)");
        }
        return dir;
    }


    /// <summary>
    /// SQLite integers come back boxed as long, and unboxing to any other type would throw.
    /// </summary>
    static long IsRemembered(string dir) => (long)App.Sql(Path.Combine(dir, "Settings.db"), "SELECT IsRemembered FROM User WHERE ID = 42");

    // The scene names a dump shows, in order.
    static string[] Names(string dump) =>
        dump.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("MainName \"")).Select(l => l.Substring(10, l.Length - 11)).ToArray();

    [Fact]
    public void OfflineTheLoginIsCheckedAgainstTheCachedAccount()
    {
        string dir = UserFolder(false, 1, "My House.apex3d");
        // The Marker dump separates what the wrong password showed from what the right one showed.
        string output = App.RunIn(dir, true, Commands(App.ToLogin, LogIn("wrong"), new[] { "dump " + Popup, "dump " + App.Popups + "/Marker" },
            LogIn("secret"), new[] { "dump " + Tiles }));

        // A wrong password matches no cached account: offline, the app can only ask to go online.
        Assert.Contains("Title \"No Internet Connection\"", output);
        Assert.Contains("Description \"Connect to the internet to sync your account.\"", output);
        Assert.Equal(new[] { "Create New", "My House" }, Names(After(output, App.Popups + "/Marker")));
        Assert.Equal(1, IsRemembered(dir));   // "Remember me" is on by default
    }

    [Fact]
    public void OfflineALoginCachedAWeekAgoOrMoreAsksToGoOnline()
    {
        // Eight days is refused and six days is accepted, so the limit lies between them.
        string output = App.RunIn(UserFolder(false, 8, "My House.apex3d"), true, Commands(App.ToLogin, LogIn("secret"), new[] { "dump " + Popup, "dump " + Tiles }));

        Assert.Contains("Title \"Warning\"", output);
        Assert.Contains("Description \"Connect to the internet to sync data.\"", output);
        Assert.DoesNotContain("MainName \"My House\"", output);

        output = App.RunIn(UserFolder(false, 6, "My House.apex3d"), true, Commands(App.ToLogin, LogIn("secret"), new[] { "dump " + Tiles }));

        Assert.Contains("MainName \"My House\"", output);
    }

    [Fact]
    public void ARememberedUserIsLoggedInAtStart()
    {
        // Nothing is typed, yet the username field shows jane, so the remembered login filled it
        // in.
        string output = App.RunIn(UserFolder(true, 1, "My House.apex3d"), true, Commands(AutoLogin, new[] { "dump " + App.Login + "/Username", "dump " + Tiles }));

        Assert.Contains("InputField \"jane\"", output);
        Assert.Equal(new[] { "Create New", "My House" }, Names(output));
    }

    [Fact]
    public void LoggingOutFromTheSiteMenuForgetsTheUserAndShowsTheLoginAgain()
    {
        string dir = UserFolder(true, 1, "My House.apex3d");
        // Tile(0) is "Create New", so a property is open when the Site menu's Logout is used.
        string output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(0) + "/MainFrameButton", "wait 60" },
            Menu("Logout"), new[] { "wait 30", "dump " + App.Popups, "dump Canvas/NotificationViewModel/ContentArea" }));

        string popups = output.Substring(output.LastIndexOf("\nQueuedPopupViews"));
        Assert.True(popups.IndexOf("\n  LoginView(Clone)") > popups.IndexOf("\n  LoadScenePopup(Clone)"), popups);   // on top
        Assert.Contains("InputField \"\"", popups.Substring(popups.IndexOf("\n  LoginView(Clone)")));
        Assert.Contains("Message \"Logged Out Successfully\"", output);
        Assert.Equal(0, IsRemembered(dir));
        // The account's dates are written as they are, in 24 hours (a login at 22:07 is not stored as 10:07).
        var stored = DateTime.Parse((string)App.Sql(Path.Combine(dir, "Settings.db"), "SELECT LastLoginDate FROM User WHERE ID = 42"));
        // The stored date is compared with UtcNow, so this range holds only if the app writes UTC.
        // A 12-hour clock would put a late-evening login 12 hours off.
        Assert.InRange((DateTime.UtcNow - stored).TotalMinutes, 0, 10);
    }

    [Fact]
    public void AFirstRunOfflineAsksForTheInternetAndOkQuits()
    {
        // Button2 is the OK of the only popup.
        string output = App.RunIn(App.NewDataFolder(), true, Commands(App.ToLogin,
            new[] { "dump " + Popup, "click " + Popup + "/Window/Buttons/Button2", "wait 5", "dump " + App.Popups }));

        Assert.Contains("Title \"No Internet Connection\"", output);
        Assert.Contains("Description \"Connect to the internet to use tha App for the first time.\"", output);
        Assert.DoesNotContain("\nQueuedPopupViews", output);   // the program had quit
    }

    [Fact]
    public void ASketchFromTheUsersListOpens()
    {
        string dir = UserFolder(true, 1, "My House.apex3d");
        // With Scenes gone, the open property can only come from Users/42/Sketches.
        Directory.Delete(Path.Combine(dir, "Scenes"), true);   // only the user's copy is there
        string output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(1) + "/MainFrameButton", "wait 60", "dump building", "dump " + SceneName }));

        Assert.Contains("SceneName \"My House\"", output);
        Assert.True(HasWall(output), output);
    }

    [Fact]
    public void DeletingOneOfTheUsersSketchesIsNotAvailable()
    {
        string dir = UserFolder(true, 1, "My House.apex3d");
        string output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(1) + "/MainFrameButton/Delete", "wait 30", "dump " + Popup,
            "click " + Popup + "/Window/Buttons/Button2", "wait 30", "dump " + App.Popups + "/Marker", "dump " + Tiles }));

        Assert.Contains("Title \"Oops!\"", output);
        Assert.Contains("Description \"Deleting a walkthrough is currently unavailable\"", output);
        Assert.Equal(new[] { "Create New", "My House" }, Names(After(output, App.Popups + "/Marker")));
        Assert.True(File.Exists(Path.Combine(dir, "Users", "42", "Sketches", "My House.apex3d")));
    }

    [Fact]
    public void TheScenesAreSearchedAndSortedAndTheSortOrderIsKept()
    {
        string dir = UserFolder(true, 1, "Zebra Cottage.apex3d", "My House.apex3d", "Beach Shack.apex3d");
        const string Search = App.SceneBrowser + "/Window/Header/SearchBar";
        // By recency the tiles are Create New, Zebra Cottage, My House and Beach Shack, so Tile(3)
        // opens Beach Shack. Saving it makes it the most recent.
        string output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "click " + Tile(3) + "/MainFrameButton", "wait 60" }, Menu("Save"), Menu("Open"), new[]
        {
            "dump " + Tiles,
            "click " + Search + "/SearchButton", "type " + Search + "/InputHolder/InputField ouse", "wait 5", "dump " + Tiles,
            "type " + Search + "/InputHolder/InputField ", "wait 5",
            "click " + Sort, "click " + Sort + "/Dropdown List/Item 1: Name", "wait 5", "dump " + Tiles,
        }));

        // Each dump of Tiles begins with its root line "Content", so dumps[0] is everything before
        // the first dump.
        string[] dumps = output.Split("\nContent\n");
        Assert.Equal(new[] { "Beach Shack", "Zebra Cottage", "My House" }, Names(dumps[1]));   // most recent first: the one just saved
        // The search text "ouse" only matches "My House".
        Assert.Equal(new[] { "My House" }, Names(dumps[2]));
        Assert.Equal(new[] { "Beach Shack", "My House", "Zebra Cottage" }, Names(dumps[3]));
        // The save's date is written as it is, in 24 hours (a save at 23:42 is not stored as 11:42).
        var saved = DateTime.Parse((string)App.Sql(Path.Combine(dir, "Users", "42", "Scribe.db"), "SELECT ModifiedDate FROM Sketch WHERE FileName = 'Beach Shack.apex3d'"));
        Assert.InRange((DateTime.UtcNow - saved).TotalMinutes, 0, 10);

        // This second run shows that the Name sort chosen in the first one was stored.
        output = App.RunIn(dir, true, Commands(AutoLogin, new[] { "dump " + Sort + "/Caption", "dump " + Tiles }));

        Assert.Contains("Caption \"Name\"", output);
        Assert.Equal(new[] { "Create New", "Beach Shack", "My House", "Zebra Cottage" }, Names(output));
    }

    [Fact]
    public void AnIfcModelOpensAsItsWallsAndRooms()
    {
        const string Modes = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Walk";
        string output = App.RunIn(UserFolder(true, 1, "Room.ifc"), true, Commands(AutoLogin, new[]
        {
            "click " + Tile(1) + "/MainFrameButton", "wait 60", "dump building", "dump " + SceneName,
            "click " + Modes + "/HLGDropdown", "wait 5", "click " + Modes + "/Dropdown Menu/Viewport/Content/Preview", "wait 60",
            "dump AspectRatioCanvas(Clone)/ScreenSize/PreviewSize/LayoutGroup",
        }));

        Assert.Contains("SceneName \"Room\"", output);
        foreach (string wall in new[] { "South", "East", "North", "West" })
            Assert.Contains("\n    " + wall + "\n", output);
        Assert.Contains("\n    Lounge\n      Floor", output);          // the room named in the file
        Assert.Contains("TitleText \"Net Internal Area\"\n    ValueText \"9.36m²\"", output);     // 3.6 m x 2.6 m inside
        Assert.Contains("TitleText \"Gross External Area\"\n    ValueText \"12.00m²\"", output);  // 4 m x 3 m outside
        Assert.DoesNotContain("AddWall:", output);
    }

    // An opening with no window in it comes in as an empty opening of its wall; opening the file changes nothing, so
    // leaving the property asks nothing.
    [Fact]
    public void AnIfcOpeningWithoutAWindowBecomesAnEmptyOpening()
    {
        string output = App.RunIn(UserFolder(true, 1, "RoomOpening.ifc"), true, Commands(AutoLogin,
            new[] { "click " + Tile(1) + "/MainFrameButton", "wait 60", "dump building/Ground/South" }, Menu("New"), new[] { "dump " + Popup }));

        // The lines are the South wall's children in dump order, with the empty opening after the
        // strips.
        Assert.Contains("\nSouth\n  FloorStrips\n  CeilingStrips\n  EmptyOpening\n", output.Replace("\r", ""));
        Assert.DoesNotContain("NullReferenceException", output);
        Assert.DoesNotContain("Title \"Hold on!\"", output);
    }

    // A legacy .mdl scene: each value written by BinaryFormatter in the order FinishLoadingMDL reads them
    // (version 46: camera, modes, names, then each storey with its objects, then connections and materials).
    static void WriteMdl(string path, params object[] values)
    {
#pragma warning disable SYSLIB0011
        var formatter = new BinaryFormatter();
        using FileStream file = File.Create(path);
        // Each value is serialized as a stream of its own, one after another, so they are read
        // back one at a time in the same order.
        foreach (object value in values)
        {
            if (value != null)
                formatter.Serialize(file, value);
            else   // the end of a list: a message with a null record, which BinaryFormatter here won't write
                file.Write(new byte[] { 0, 1, 0, 0, 0, 255, 255, 255, 255, 1, 0, 0, 0, 0, 0, 0, 0, 10, 11 });
        }
#pragma warning restore SYSLIB0011
    }

    [Fact]
    public void ALegacyMdlSceneOpensWithItsStoreysAndOtherTypesInItAreRefused()
    {
        string[] open = Commands(AutoLogin, new[] { "dump " + Tiles, "click " + Tile(1) + "/MainFrameButton", "wait 60", "dump building", "dump " + SceneName });
        string dir = UserFolder(true, 1, "Cottage.mdl");
        var nowhere = new FileStreamer.SerialVector3(UnityEngine.Vector3.zero);
        // The first value is the version, 46. Each null ends a list, so both storeys have no
        // objects, and the last three nulls close the remaining lists empty.
        WriteMdl(Path.Combine(dir, "Users", "42", "Sketches", "Cottage.mdl"),
            46, new FileStreamer.SerialVector3(new UnityEngine.Vector3(0, 1.6f, -5)), new float[] { 0, 0, 0, 1 }, false, false, "Cottage.mdl", "Cottage", 0, true,
            "Ground", 0f, 0f, nowhere, null,
            "Upper", 2.7f, 3f, nowhere, null,
            null, null, null);

        string output = App.RunIn(dir, true, open);

        Assert.Contains("MainName \"Cottage.mdl\"", output);
        Assert.Contains("SceneName \"Cottage\"", output);
        // This checks that Upper is listed directly under building, as its first child.
        Assert.Contains("building\n  Upper\n", output);
        Assert.Contains("\n  Ground\n", output);
        Assert.DoesNotContain("Failed to load", output);

        dir = UserFolder(true, 1, "Odd.mdl");
        // A System.Version is placed where the reader expects the scene's next value.
        WriteMdl(Path.Combine(dir, "Users", "42", "Sketches", "Odd.mdl"), 46, new Version(1, 2));

        output = App.RunIn(dir, true, open);

        Assert.Contains("Failed to load: System.Runtime.Serialization.SerializationException: Unexpected type in MDL file: System.Version", output);
        // A file that fails to load leaves a new, empty property.
        Assert.Contains("SceneName \"Untitled\"", output);   // a new, empty property instead
    }
}
