/*
 * Drives the login screen the way a user does and checks where each attempt leads. Each test
 * starts at the login scene through Run, types a login and password, and then checks the scene
 * reached, the text on screen, the messages in Server.Received and the values saved in
 * PlayerPrefs. The tests cover logging in again by itself after a restart, a wrong password,
 * banned and moved accounts, picking the second server, and reconnecting after the connection
 * drops.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LoginTests
{
    /// <summary>
    /// Returns right after the login click, with no wait, so each caller checks the first result
    /// itself; the caller owns the run and must dispose it.
    /// </summary>
    static Run LogIn(string login, string password)
    {
        Run run = Run.AtLogin();
        run.LogIn(login, password);
        return run;
    }

    [Fact]
    public void LoginReachesMenuAndNextStartLogsInByItself()
    {
        if (Fresh.Run(this)) return;
        using Run run = LogIn("ahmad", "secret1");
        Assert.Contains("sfs login Baloot sahmad", run.Server.Received);
        run.Scene("04 Menu");
        Assert.Equal("ahmad", PlayerPrefs.GetString("Login"));
        Assert.Equal("secret1", PlayerPrefs.GetString("Password"));
        // Restart keeps the PlayerPrefs folder, so the saved login and password start a second
        // login with no typing. Server is read from the new session, so the next Contains sees
        // only what was sent after the restart.
        run.Restart();
        run.Game.Wait(7);
        Assert.Contains("sfs login Baloot sahmad", run.Server.Received);
        run.Scene("04 Menu");
    }

    [Fact]
    public void WrongPasswordShowsErrorAndFieldsComeBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = LogIn("ahmad", "wrong");
        run.Scene("02 Login");
        run.Shows("errorLabel: \"Wrong login or password\"");
        run.Shows("input  Canvas/Login/loginInput: \"ahmad\"");
        run.Shows("button Canvas/Login/loginButton");
    }

    [Fact]
    public void BannedAccountShowsBanAndMovedAccountLogsInOnItsServer()
    {
        if (Fresh.Run(this)) return;
        using Run run = LogIn("banned", "secret4");
        run.Shows("errorLabel: \"2099-01-01 00:00:00 - Cheating\"");
        run.Scene("02 Login");
        run.LogIn("moved", "secret5");
        // The moved account's login switches the current server id to 2, and the client then
        // connects to port 9340 rather than 9339.
        Assert.Equal("2", Config.GetCurrentServerId());
        Assert.Contains("sfs connect 127.0.0.1:9340", run.Server.Received);
        run.Scene("04 Menu");
    }

    [Fact]
    public void PickingServer2ConnectsThereWithoutALostConnectionAndLogsIn()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        run.Game.Click("Canvas/Login/serverDropDownMenu");
        run.Game.Click("Canvas/Login/serverDropDownMenu/ServersList/2");
        run.Shows("SelectedServerText: \"Server 2\"");
        // Switching servers must not show the connection-lost status, even though the client
        // leaves its first connection.
        run.Hides("Connection Lost");
        run.LogIn();
        Assert.Contains("sfs connect 127.0.0.1:9340", run.Server.Received);
        run.Scene("04 Menu");
    }

    [Fact]
    public void ConnectionLostCountsDownAndConnectsAgain()
    {
        if (Fresh.Run(this)) return;
        using Run run = LogIn("ahmad", "wrong");
        run.Game.Drop();
        run.Shows("statusLabel: \"3 Connection Lost\"");
        run.Shows("Toast(Clone)/textMeshPro: \"Connection Lost\"");
        // The extra 0.1 second lets the countdown that starts at 3 run out. Two connects to 9339
        // are the first connection plus the one made after the drop.
        run.Game.Wait(3.1f);
        Assert.Equal(2, run.Server.Received.Count(r => r == "sfs connect 127.0.0.1:9339"));
        run.Shows("statusLabel: \"Connected\"");
    }
}
