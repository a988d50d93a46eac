using System.IO;
using System.Linq;
using Xunit;
using static App;

// The portal (its stand-in, stubs/Servers/PortalServer.cs, on a store of the test's own): online login, sketch sync up
// and down, the synced sketch preference, and the web page's portal files.
public class PortalTests
{
    const string Site = "Canvas/ToolbarHolder/Toolbar/LeftAnchor/Site";
    const string SavePopup = App.Popups + "/SaveScenePopup(Clone)";
    const string SceneName = "Canvas/ToolbarHolder/Toolbar/SceneNamePanel/SceneName";
    const string Tiles = App.SceneBrowser + "/Window/FileBrowser/VerticalSelection(Clone)/ScrollView/Viewport/Content";

    /// <summary>
    /// The wait gives the portal's answer time to arrive before the next command reads the view.
    /// </summary>
    static string[] LogIn(string password) => new[]
    {
        "type " + App.Login + "/Username/InputField jane", "type " + App.Login + "/Password/InputField " + password,
        "click " + App.Login + "/Login", "wait 150",
    };

    /// <summary>
    /// In a browser that starts with the Create New tile, index 0 is that tile and sketches start
    /// at 1.
    /// </summary>
    static string Tile(int index) => Tiles + "/LoadSceneItem(Clone)[" + index + "]/MainFrameButton";

    // The scene names a dump shows, in order.
    static string[] Names(string dump) =>
        dump.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("MainName \"")).Select(l => l.Substring(10, l.Length - 11)).ToArray();

    /// <summary>
    /// The portal store's copy of user 42, kept apart from the app's own Users/42 under the same
    /// data folder.
    /// </summary>
    static string Jane(string dir) => Path.Combine(PortalFolder(dir), "Users", "42");

    [Fact]
    public void TheSeededAccountLogsInOnlineAndItsSketchesComeDownAndOpen()
    {
        string dir = NewDataFolder();
        // The wrong password comes first to show that the same view still takes the second, right
        // one.
        string output = RunIn(dir, Commands(ToLogin, LogIn("wrong"), new[] { "dump " + App.Login + "/WrongUsernamePassword" },
            LogIn("secret"), new[] { "dump " + Tiles, "click " + Tile(1), "wait 60", "dump " + SceneName, "dump building" }));

        Assert.Contains("WrongUsernamePassword \"Wrong username or password\"", output);   // shown: the portal answered no account
        Assert.Equal(new[] { "Create New", "Cottage" }, Names(output));
        // The sketch the app downloaded must match the portal's copy byte for byte.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Jane(dir), "Sketches", "Cottage.apex3d")), File.ReadAllBytes(Path.Combine(dir, "Users", "42", "Sketches", "Cottage.apex3d")));
        Assert.Contains("SceneName \"Cottage\"", output);
        // A wall in the building dump shows that the opened sketch was built, not just listed.
        Assert.Contains("\n    Wall\n", output);
    }

    // "Remember me" is on by default: the next start logs in online by itself, and its sync brings down what another
    // device stored since.
    [Fact]
    public void ARememberedUserLogsInOnlineAtTheNextStartAndGetsWhatAnotherDeviceStored()
    {
        string dir = NewDataFolder();
        RunIn(dir, Commands(ToLogin, LogIn("secret")));
        // Barn is put only on the portal store, as another device's upload would be; the app has
        // never seen it.
        File.WriteAllBytes(Path.Combine(Jane(dir), "Sketches", "Barn.apex3d"), File.ReadAllBytes(Path.Combine(Jane(dir), "Sketches", "Cottage.apex3d")));

        // No login commands here: the remembered login must log in by itself.
        string output = RunIn(dir, "wait 150", "dump " + Tiles, "dump Canvas/NotificationViewModel/ContentArea");

        // Sorted, because this test checks which tiles are listed, not their order.
        Assert.Equal(new[] { "Barn", "Cottage", "Create New" }, Names(output).OrderBy(n => n));
        Assert.Contains("Message \"User Sync successfully\"", output);
        Assert.True(File.Exists(Path.Combine(dir, "Users", "42", "Sketches", "Barn.apex3d")));
    }

    // The synced preference names the new property's floor; saved, the property is uploaded with this device's id.
    [Fact]
    public void ANewPropertyTakesTheSyncedFloorNamesAndIsUploadedWhenSaved()
    {
        string dir = NewDataFolder();
        // The wait after "press" is the hold that starts a wall; the address popup is closed
        // unfilled before the save.
        string output = RunIn(dir, Commands(ToLogin, LogIn("secret"), new[] { "click " + App.CreateNew, "wait 60", "dump building" },
            new[] { "pointer 800 500", "press", "wait 20", "pointer 1000 500", "wait 2", "pointer 1100 500", "wait 2", "release", "wait 10" },
            new[]
            {
                "click " + Site, "click " + Site + "/Dropdown Menu/Viewport/Content/Save As", "wait 10",
                "click " + App.Popups + "/AddressPropertyPopup(Clone)/Header/Close", "wait 10",
                "type " + SavePopup + "/Window/FileName Loft", "click " + SavePopup + "/Window/Footer/Button(Clone)[1]", "wait 60",
            }));

        // "Lower Ground" as the first floor comes from the synced preference, not the app's own
        // default.
        Assert.StartsWith("building\n  Lower Ground\n", output.Substring(output.IndexOf("building\n")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Users", "42", "Sketches", "Loft.apex3d")), File.ReadAllBytes(Path.Combine(Jane(dir), "Sketches", "Loft.apex3d")));
        // The upload record names the file with a 40-digit hex device id.
        Assert.Matches("\"Loft.apex3d\":\"[0-9a-f]{40}\"", File.ReadAllText(Path.Combine(Jane(dir), "Uploads.json")));
    }

    // In the WebGL player (--webgl) the session plays the web page: it says this is the portal and names the user, and
    // answers the app's SendPortalUser (Site > Open). The app lists the user's sketches and auto-saves from the portal,
    // opens a tile of either, deletes a tile's auto-saves on the portal, and sends a save to the page; the page opens a
    // sketch it names and deletes one auto-save of the open property. Cottage auto-save 1 is the app's own: the page
    // opened Cottage, a wall was drawn, and the page stored the auto-save that the app sent (SendBackUpToServer).
    [Fact]
    public void TheWebPagesPortalUserListsOpensDeletesAndSavesOnThePortal()
    {
        string dir = NewDataFolder();
        // First run: the page opens Cottage, a wall is drawn and a backup is saved; the file that
        // backup leaves is what becomes the portal's Cottage auto-save 1.
        RunIn(dir, false, null, Commands(AsGuest, new[] { "call PortalHandler.ReceivedCheckIfPortal true",
            "call PortalHandler.OpenSketchFile https://portal.example/API/Users/42/Sketches/Cottage.apex3d", "wait 60" },
            Drag(800, 500, 1000, 500, 1100, 500), new[] { "call AutoSaveController.SaveSceneBackup" }), true);
        string revisions = Path.Combine(Jane(dir), "Revisions");
        Directory.CreateDirectory(Path.Combine(revisions, "Cottage"));
        // Single() fails the test if the backup folder holds anything other than that one file.
        File.Copy(Directory.GetFiles(Path.Combine(dir, "Scenes", "Backup")).Single(), Path.Combine(revisions, "Cottage", "Cottage auto-save 1.apex3d"));
        foreach (string name in new[] { "Cottage/Cottage auto-save 2.apex3d", "Barn/Barn auto-save 1.apex3d" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(revisions, name)));
            // The other auto-saves are plain copies of the Cottage sketch; only their names
            // matter.
            File.Copy(Path.Combine(Jane(dir), "Sketches", "Cottage.apex3d"), Path.Combine(revisions, name));
        }
        // The page's own sequence of calls, sent after the portal check and again after Site >
        // Open; the last run sends only its first call.
        string[] page = { "call PortalHandler.ReceivedPortalUserPROD 42~false", "wait 30", "call PortalHandler.ReceivedPortalAutoSaveURL", "wait 30", "dump " + Tiles };
        string[] open = { "click " + Site, "click " + Site + "/Dropdown Menu/Viewport/Content/Open", "wait 30" };

        // A call's arguments are split at spaces: a name's spaces are sent escaped, as the page's requests send them.
        string output = RunIn(dir, false, null, Commands(AsGuest, new[] { "call PortalHandler.ReceivedCheckIfPortal true" }, page, new[]
        {
            "click " + Tile(2), "wait 60", "dump " + SceneName,
            "call PortalHandler.OpenSketchFile https://portal.example/API/Users/42/Sketches/Cottage.apex3d", "wait 60", "dump " + SceneName,
            "call PortalHandler.DeleteBackUpInServer Cottage%20auto-save%202", "wait 5",
        }, open, page, new[]
        {
            "click " + Tiles + "/LoadSceneItem(Clone)[0]/MainFrameButton/Delete", "wait 30", "click " + App.Popups + "/PopupUtility(Clone)/Window/Buttons/Button2",
            "wait 30", "dump " + Tiles, "click " + Tile(0), "wait 60", "dump " + SceneName, "dump building",
            "call SaveSceneController.OnClickSave", "wait 10", "click " + App.Popups + "/AddressPropertyPopup(Clone)/Header/Close", "wait 60",
        }), true);

        // First list: Create New, then the guest start's listing, with Tile(2) being Cottage
        // auto-save 1. The Open browser has no Create New tile and no longer lists auto-save 2,
        // which the page deleted. The last list follows the deletion of Barn's tile at index 0.
        Assert.Equal(new[] { "Create New", "Barn auto-save 1", "Cottage auto-save 1", "Cottage auto-save 2", "Cottage",
            "Barn auto-save 1", "Cottage auto-save 1", "Cottage", "Cottage auto-save 1", "Cottage" }, Names(output));
        // Opened in turn: Tile(2), the page's OpenSketchFile, then Tile(0) of the final list.
        Assert.Equal(new[] { "Cottage auto-save 1", "Cottage", "Cottage auto-save 1" }, output.Split('\n').Where(l => l.StartsWith("SceneName \"")).Select(l => l.Substring(11, l.Length - 12)));
        Assert.Contains("Application.ExternalCall: SendPortalUser(", output);
        Assert.Contains("\n    Wall\n", output);
        string saved = Path.Combine(dir, "Scenes", "Cottage auto-save 1.apex3d");
        // The save reaches the page as the file's path and its bytes in Base64.
        Assert.Contains("Application.ExternalCall: SendSketchToServer(" + saved + ", " + System.Convert.ToBase64String(File.ReadAllBytes(saved)) + ")", output);
        Assert.Empty(Directory.GetFileSystemEntries(revisions));   // Barn's from its tile, Cottage's by the save of its auto-save
        // No request of this session asked the portal for something it did not have.
        Assert.DoesNotContain("404", output);

        // The save of a sketch itself deletes that sketch's auto-saves.
        Directory.CreateDirectory(Path.Combine(revisions, "Cottage"));
        File.Copy(Path.Combine(Jane(dir), "Sketches", "Cottage.apex3d"), Path.Combine(revisions, "Cottage", "Cottage auto-save 3.apex3d"));
        output = RunIn(dir, false, null, Commands(AsGuest, new[] { "call PortalHandler.ReceivedCheckIfPortal true", page[0],
            "call PortalHandler.OpenSketchFile https://portal.example/API/Users/42/Sketches/Cottage.apex3d", "wait 60", "call SaveSceneController.OnClickSave",
            "wait 10", "click " + App.Popups + "/AddressPropertyPopup(Clone)/Header/Close", "wait 60" }), true);
        Assert.Contains("Application.ExternalCall: SendSketchToServer(" + Path.Combine(dir, "Scenes", "Cottage.apex3d") + ", ", output);
        Assert.Empty(Directory.GetFileSystemEntries(revisions));
    }
}
