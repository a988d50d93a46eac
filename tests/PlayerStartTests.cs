using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;
using Xunit;

// The start as the Player makes it: the splash scene with its trial check, then the walkthrough.
public class PlayerStartTests
{
    static string NewDataFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "player-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static void StartPlayer(string dataFolder, [CallerFilePath] string here = "")
    {
        Engine.Reset();
        Engine.SetResourcesFolder(Path.Combine(Path.GetDirectoryName(here), "..", "Resources"));
        Player.Host.Start(dataFolder);
    }

    static bool RunUntil(Func<bool> done, int frames = 3000)
    {
        for (int i = 0; i < frames && !Player.Host.HasQuit; i++)
        {
            if (done()) return true;
            Player.Host.RunFrames(1);
            Thread.Sleep(1);
        }
        return done();
    }

    // A fresh install's first run needs the connection check to pass: the download server's stand-in answers it.
    [Fact]
    public void FreshInstallShowsTheLoginView()
    {
        try
        {
            StartPlayer(NewDataFolder());

            Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<LoginView>() != null));
            string dump = Player.Host.Dump("Canvas/QueuedPopupViews");
            Assert.Contains("Username", dump);
            Assert.Contains("Continue as Guest", dump);
        }
        finally
        {
            Player.Host.Quit();
        }
    }

    [Fact]
    public void ExpiredTrialEndsInEndOfTrial()
    {
        string dir = NewDataFolder();
        DateTime start = DateTime.Now.AddDays(-1);
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"),
            "{\"Start Year\": " + start.Year + ", \"Start Month\": " + start.Month + ", \"Start Day\": " + start.Day +
            ", \"Start Hour\": " + start.Hour + ", \"Start Minutes\": " + start.Minute + ", \"Start Seconds\": " + start.Second + "}");
        StartPlayer(dir);

        Assert.True(RunUntil(() => Player.Host.Dump().Contains("\"End of trial\"")));
        Player.Host.Execute("click QueuedPopupViews/PopupUtility(Clone)/Window/Buttons/Button2");
        Assert.True(Player.Host.HasQuit);
    }
}
