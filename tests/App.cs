using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Data.Sqlite;

// The program as a user starts it: the Player (player/) in its own process, on a data folder of its own
// (a fresh install unless a test prepares it), fed one command a line; the test reads what it prints.
public static class App
{
    public const string Popups = "Canvas/QueuedPopupViews";
    public const string Login = Popups + "/LoginView(Clone)";
    public const string SceneBrowser = Popups + "/LoadScenePopup(Clone)";
    public const string CreateNew = SceneBrowser + "/Window/FileBrowser/VerticalSelection(Clone)/ScrollView/Viewport/Content/LoadSceneItem(Clone)/MainFrameButton";

    // Up to the login view; as a guest, to the scene browser; then a new, empty property in the sketch.
    public static readonly string[] ToLogin = { "wait 90" };
    public static readonly string[] AsGuest = { "wait 90", "click " + Login + "/LoginAsGuest", "wait 30" };
    public static readonly string[] NewProperty = { "wait 90", "click " + Login + "/LoginAsGuest", "wait 30", "click " + CreateNew, "wait 60" };

    // A session's parts, one after another.
    public static string[] Commands(params string[][] parts) => parts.SelectMany(p => p).ToArray();

    // Press, move through the points in steps, release.
    public static string[] Drag(params int[] xy) => DragWaiting(3, 10, xy);

    public static string[] DragWaiting(int beforeRelease, int afterRelease, int[] xy)
    {
        // The xy values are x,y pairs, and the first pair is where the press happens. An odd count
        // throws at xy[i + 1]. For example, Drag(10, 20, 30, 40) gives: pointer 10 20, press, wait
        // 2, pointer 30 40, wait 2, wait 3, release, wait 10.
        var commands = new System.Collections.Generic.List<string> { "pointer " + xy[0] + " " + xy[1], "press", "wait 2" };
        for (int i = 2; i < xy.Length; i += 2)
            commands.AddRange(new[] { "pointer " + xy[i] + " " + xy[i + 1], "wait 2" });
        commands.AddRange(new[] { "wait " + beforeRelease, "release", "wait " + afterRelease });
        return commands.ToArray();
    }

    // The checkout: the Player finds Resources/ and the servers' files from its working folder.
    static readonly string RepoRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ThisFile()), ".."));
    /// <summary>
    /// CallerFilePath is filled in at compile time, so RepoRoot is the folder above tests/ in the
    /// checkout that was built, wherever the test binary runs from.
    /// </summary>
    static string ThisFile([CallerFilePath] string path = "") => path;

    public static string NewDataFolder()
    {
        // The "N" format gives 32 hex digits with no hyphens, so each call names a new folder.
        // Nothing here deletes it after the run.
        string dir = Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // The store of the portal's stand-in for the runs on a data folder (a temporary folder beside it).
    public static string PortalFolder(string dataFolder) => dataFolder + "-portal";

    // Runs the Player on a new data folder with these commands, then quits it; returns what it printed.
    public static string Run(params string[] commands) => RunIn(NewDataFolder(), commands);

    public static string Run(string[] start, params string[] commands)
    {
        // The start commands go first, then the test's own commands.
        var all = new string[start.Length + commands.Length];
        start.CopyTo(all, 0);
        commands.CopyTo(all, start.Length);
        return RunIn(NewDataFolder(), all);
    }

    public static string RunIn(string dataFolder, params string[] commands) => RunIn(dataFolder, false, commands);

    // Offline: the machine has no connection, the app's servers are not reached.
    public static string RunIn(string dataFolder, bool offline, params string[] commands) => RunIn(dataFolder, offline, null, commands);

    // leica: the reading that the Leica meter's stand-in sends (LEICA_DISTO); null, no meter. webgl: as the WebGL player (--webgl).
    public static string RunIn(string dataFolder, bool offline, string leica, string[] commands, bool webgl = false)
    {
        var info = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = RepoRoot,
        };
        // Player.dll is taken from the test's build output, but it runs with the checkout as its
        // working folder.
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        info.ArgumentList.Add("--data");
        info.ArgumentList.Add(dataFolder);
        info.ArgumentList.Add("--portal");
        info.ArgumentList.Add(PortalFolder(dataFolder));
        if (offline) info.ArgumentList.Add("--offline");
        if (webgl) info.ArgumentList.Add("--webgl");
        info.Environment["LEICA_DISTO"] = leica;
        using Process p = Process.Start(info);
        var output = new StringBuilder();
        // These handlers run on other threads, hence the lock. A null Data marks the end of that
        // stream.
        p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        // Both streams are read asynchronously before any input is written, so the Player cannot
        // block on a full output pipe while the test is still writing.
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        try
        {
            foreach (string c in commands) p.StandardInput.WriteLine(c);
            // The quit command ends the session, and closing the input gives end-of-file if the
            // Player is still reading.
            p.StandardInput.WriteLine("quit");
            p.StandardInput.Close();
        }
        catch (IOException) { }   // the program quit before reading everything
        // The limit is 180000 ms, that is 3 minutes. Kill(true) also ends the Player's child
        // processes.
        if (!p.WaitForExit(180000))
        {
            p.Kill(true);
            throw new TimeoutException("the Player did not finish:\n" + output);
        }
        // Only this parameterless wait guarantees that the asynchronous output handlers have
        // finished, so the last lines are not lost.
        p.WaitForExit();
        lock (output) return output.ToString();
    }

    // Adds to a data folder that an earlier run left (its Settings.db exists) what an online login of jane/secret
    // (id 42) leaves: her account in Settings.db (table User of ScribeUserDBHandler), logged in some days ago, and
    // her list of sketches, Users/42/Scribe.db (table Sketch of ScribeLocalDBHandler) with Sketches/, as the sync
    // leaves them; with her synced sketch preference when one is given. Returns her folder, Users/42.
    public static string AddJane(string dir, bool remembered, double daysSinceLogin, string preference = null)
    {
        // The time is UTC. For example, daysSinceLogin 8 gives a date eight days before now, with
        // the milliseconds written as .000.
        string lastLogin = DateTime.UtcNow.AddDays(-daysSinceLogin).ToString("yyyy-MM-dd HH:mm:ss.000");
        // The dir must hold Settings.db with table User from an earlier run. The 14 values follow
        // that table's column order, and the password goes in as Base64 of its UTF-8 bytes.
        Sql(Path.Combine(dir, "Settings.db"), "INSERT INTO User VALUES (42, 'jane', '" + Convert.ToBase64String(Encoding.UTF8.GetBytes("secret"))
            + "', 'Jane', 'jane@example.com', NULL, 'jane', '" + lastLogin + "', 'jane', '" + lastLogin + "', 0, " + (remembered ? 1 : 0)
            + ", '" + lastLogin + "', '" + lastLogin + "')");
        string user = Path.Combine(dir, "Users", "42");
        Directory.CreateDirectory(Path.Combine(user, "Sketches"));
        // There is no IF NOT EXISTS, so a second AddJane on the same folder fails here.
        Sql(Path.Combine(user, "Scribe.db"), "CREATE TABLE Sketch (ID INTEGER PRIMARY KEY NOT NULL, PortalUserID INTEGER NULL, ReferenceID VARCHAR(255) NULL, "
            + "FileName VARCHAR(255) NOT NULL, URL VARCHAR(255) NULL, CreatedBy VARCHAR(50) NOT NULL, CreatedDate VARCHAR(50) NOT NULL, ModifiedBy VARCHAR(50) NOT NULL, "
            + "ModifiedDate VARCHAR(50) NOT NULL, IsDeleted INTEGER NOT NULL, LastSyncDate VARCHAR(50) NULL, IsFromServer INTEGER NOT NULL, IsModified INTEGER NOT NULL, "
            + "IsActive INTEGER NOT NULL)");
        if (preference != null) File.WriteAllText(Path.Combine(user, "SketchPreference.json"), preference);
        return user;
    }

    public static object Sql(string db, string command)
    {
        // With pooling off, the file is closed when the connection is disposed. No handle stays
        // open while the Player next uses the database.
        using var connection = new SqliteConnection("Data Source=" + db + ";Pooling=False");
        connection.Open();
        using SqliteCommand sql = connection.CreateCommand();
        sql.CommandText = command;
        // This returns the first column of the first row, or null for statements such as CREATE or
        // INSERT that return no rows. SQLite integers come back as long.
        return sql.ExecuteScalar();
    }
}
