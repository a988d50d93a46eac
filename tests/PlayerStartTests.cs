using System;
using System.IO;
using Xunit;

// The start as the Player makes it: the splash scene with its trial check, then the walkthrough.
public class PlayerStartTests
{
    // A fresh install's first run needs the connection check to pass: the download server's stand-in answers it.
    [Fact]
    public void FreshInstallShowsTheLoginView()
    {
        // The login view shows only once the connection check passes, so a fresh data folder is
        // all this run needs.
        string output = App.Run(App.ToLogin, "dump " + App.Login);
        // A path that resolves to nothing is reported in the output as "Player: no object" rather
        // than failing the run, so this check is what catches a missing login view.
        Assert.True(!output.Contains("Player: no object"), output);
        Assert.Contains("Username", output);
        Assert.Contains("\"Continue as Guest\"", output);
    }

    // The WebGL player (--webgl) starts behind the same trial check.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ExpiredTrialEndsInEndOfTrial(bool webgl)
    {
        string dir = App.NewDataFolder();
        // A recorded start one day back is enough for the trial check to refuse.
        DateTime start = DateTime.Now.AddDays(-1);
        File.WriteAllText(Path.Combine(dir, "PlayerPrefs.json"),
            "{\"Start Year\": " + start.Year + ", \"Start Month\": " + start.Month + ", \"Start Day\": " + start.Day +
            ", \"Start Hour\": " + start.Hour + ", \"Start Minutes\": " + start.Minute + ", \"Start Seconds\": " + start.Second + "}");

        // Button2 is the popup's second button; the trailing "dump" runs only if clicking it did
        // not quit.
        string output = App.RunIn(dir, false, null, new[] { "wait 90", "dump " + App.Popups + "/PopupUtility(Clone)",
            "click " + App.Popups + "/PopupUtility(Clone)/Window/Buttons/Button2", "dump" }, webgl);

        Assert.Contains("\"End of trial\"", output);
        Assert.DoesNotContain("LoginView", output);
        // Passes only if "Quit" appears; with no match, IndexOf gives -1 and the cut leaves five
        // characters, which cannot end with it.
        Assert.EndsWith("\"Quit\"", output.Substring(0, output.IndexOf("\"Quit\"") + 6));
        Assert.DoesNotContain("Directional Light", output);   // the final dump never ran: the program had quit
    }
}
