/*
 * Covers the startup scene that fetches the server list. Each test builds a Run and starts it,
 * optionally without the test server or with a prepare callback that edits the server settings
 * first. It then advances game time with Wait and checks which scene and popups are showing. The
 * cases are no server with retry, a normal start ending at login, a version mismatch, a down
 * message, a full last server, and the hidden logo switch that reloads in live mode.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartWithoutServerShowsErrorAndTriesAgain()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        // With server set to false, nothing answers the fetch, so the connection error appears
        // only after waiting.
        run.Start(server: false);
        run.Scene("00 Fetch Servers");
        // The canvas stays hidden while the loading text shows.
        run.Shows("hidden: Canvas");
        run.Shows("Loading...");
        run.Game.Wait(11);
        run.Shows("Check your internet connection, and try again later.");
        run.Shows("Couldn't connect to Kammelna");
        // Try again returns to the loading state and hides the error until the next wait runs out.
        run.Game.Click("ServerFetcher/errorContainer/tryAgainButton");
        run.Shows("Loading...");
        run.Hides("Couldn't connect to Kammelna");
        run.Game.Wait(11);
        run.Shows("Couldn't connect to Kammelna");
    }

    [Fact]
    public void StartFetchesServersAndGoesToLogin()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        run.Start();
        // The server list is requested right at Start, before any waiting.
        Assert.Contains("web GET /baloot.xml", run.Server.Received);
        run.Game.Wait(7);
        run.Scene("02 Login");
        Assert.False(Config.isWrongVersion() || Config.isDown());
    }

    [Fact]
    public void AnotherVersionShowsNewVersionPopupAndStays()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        // The prepare callback changes the version the server reports, so the client stays on the
        // fetch scene with the new-version popup and not the connection error.
        run.Start(prepare: s => s.Settings.Version = "9.9.9");
        run.Game.Wait(11);
        run.Scene("00 Fetch Servers");
        run.Shows("NewVersionPopup/content/MessageLabel: \"A new version is available\"");
        run.Hides("Couldn't connect to Kammelna");
    }

    [Fact]
    public void DownMessageShowsDownPopupAndStays()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        run.Start(prepare: s => s.Settings.DownMessage = "Back at six");
        run.Game.Wait(7);
        run.Scene("00 Fetch Servers");
        run.Shows("DownPopup/content/MessageLabel: \"Back at six\"");
        run.Shows("Down for maintenance");
    }

    [Fact]
    public void FullLastServerSwitchesToLeastCrowdedAndGoesToLogin()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        // The first listed server is filled to its MaxUsers, and the stored current server id is
        // set to "1" before startup. The client shows a toast and ends up storing "0".
        run.Start(prepare: s => { s.Settings.Servers[0].Users = s.Settings.Servers[0].MaxUsers; Config.SetCurrentServerId("1"); });
        run.Shows("Toast(Clone)/textMeshPro: \"Your last server is full. We've selected a different one for you.\"");
        run.Game.Wait(7);
        run.Scene("02 Login");
        Assert.Equal("0", Config.GetCurrentServerId());
        run.Shows("hidden: Toast(Clone)");
    }

    [Fact]
    public void GoLiveSwitchOfAPreProductionBuildReloadsLive()
    {
        if (Fresh.Run(this)) return;
        using var run = new Run();
        ServerFetcher.isLive = false; // nothing in the game sets it: a pre-production build has it so
        run.Start();
        var printed = new System.IO.StringWriter();
        // Engine output is captured so the spoken line can be checked.
        Engine.Output = printed;
        // Six presses on the logo trigger the switch and its "Enter the void" text.
        for (int press = 0; press < 6; press++) run.Game.Click("Canvas/logoObject");
        run.Shows("##### Enter the void #####");
        Assert.Contains("[Prime31] speak: Enter the void", printed.ToString());
        run.Game.Wait(2);
        // Two time units later, isLive is true and the server list has been requested again.
        Assert.True(ServerFetcher.isLive);
        Assert.Contains("web GET /baloot.xml", run.Server.Received);
        run.Scene("00 Fetch Servers");
    }
}
