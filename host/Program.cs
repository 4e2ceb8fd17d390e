// The host: plays Unity's part. Starts the stand-in game server, registers the scene builders, loads the first scene and
// runs the frame loop, reading one command a line from standard input.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string data = null, prefs = Path.Combine(AppContext.BaseDirectory, "run");
        int port = 8399;
        bool offline = false;
        for (int i = 0; i < args.Length; i += 2)
        {
            if (args[i] == "--offline") { offline = true; i--; }
            else if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--prefs") prefs = args[i + 1];
            else if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--link") Branch.OpenLink(System.Linq.Enumerable.ToDictionary(args[i + 1].Split('&'),
                pair => Uri.UnescapeDataString(pair.Split('=')[0]), pair => (object)Uri.UnescapeDataString(pair.Substring(pair.IndexOf('=') + 1))));
        }
        var session = Session.Start(prefs, port, data, !offline);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim() == "quit") break;
            if (line.Trim().Length > 0) session.Execute(line, Console.Out);
            if (Engine.QuitRequested) break;
        }
        session.Quit();
        return 0;
    }
}
