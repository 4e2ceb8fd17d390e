// A run of the program for a test: a fresh PlayerPrefs folder, the stand-in server on a free port, the host's scenes.
using System;
using System.IO;
using System.Linq;
using GameServer;
using TMPro;
using UnityEngine;
using Xunit;

public class Run : IDisposable
{
    public readonly string Prefs = Path.Combine(Path.GetTempPath(), "baloot-test-" + Guid.NewGuid().ToString("N"));
    public Session Game;
    public StandInServer Server => Game.Server;

    public Session Start(bool server = true, Action<StandInServer> prepare = null)
    {
        Engine.Output = TextWriter.Null;
        Game = Session.Start(Prefs, 0, null, server, prepare);
        return Game;
    }

    /// <summary>The program started again on the same device (same PlayerPrefs).</summary>
    public Session Restart(Action<StandInServer> prepare = null)
    {
        Game.Quit();
        return Start(true, prepare);
    }

    /// <summary>A run started and past the first screen: at "02 Login".</summary>
    public static Run AtLogin(Action<StandInServer> prepare = null)
    {
        var run = new Run();
        run.Start(prepare: prepare);
        run.Game.Wait(7);
        run.Scene("02 Login");
        return run;
    }

    /// <summary>Logs in on the login screen as a user does.</summary>
    public void LogIn(string login = "ahmad", string password = "secret1")
    {
        Game.Type("Canvas/Login/loginInput", login);
        Game.Type("Canvas/Login/passwordInput", password);
        Game.Click("Canvas/Login/loginButton");
    }

    public static Run AtMenu(string login = "ahmad", string password = "secret1", Action<StandInServer> prepare = null)
    {
        Run run = AtLogin(prepare);
        run.LogIn(login, password);
        run.Scene("04 Menu");
        return run;
    }

    /// <summary>Logged in, "Play now": seat 2 of "Riyadh Nights" (ahmad is user id 1), Fahad (501) on seat 1, Noura (502) on seat 3.</summary>
    public static Run AtTable(Action<StandInServer> prepare = null, string login = "ahmad", string password = "secret1")
    {
        Run run = AtMenu(login, password, prepare);
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Scene("05 Game");
        return run;
    }

    public string Look() => Game.Look();
    public void Shows(string text) => Assert.Contains(text, Look());
    public void Hides(string text) => Assert.DoesNotContain(text, Look());
    public void Scene(string name) => Assert.Equal(name, Engine.ActiveScene);
    public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public void Dispose()
    {
        Game?.Quit();
        try { Directory.Delete(Prefs, true); } catch (IOException) { }
    }
}
