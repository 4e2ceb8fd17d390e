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
