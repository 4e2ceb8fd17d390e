// One run of the game under the host: the stand-in server, the engine, and the commands a person (or a test) gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Session
{
    public StandInServer Server { get; private set; }
    System.Net.Sockets.TcpListener silent;

    /// <summary>Starts the stand-in server on 127.0.0.1 (port 0: a free one), points the code's addresses at it,
    /// registers the scenes and loads the first one.</summary>
    public static Session Start(string prefsFolder, int port = 0, string dataFolder = null, bool startServer = true, Action<StandInServer> prepare = null)
    {
        var s = new Session();
        Engine.Reset(prefsFolder);
        Engine.Hosts.Clear();
        if (startServer)
        {
            s.Server = StandInServer.Start(port, dataFolder);
            prepare?.Invoke(s.Server);
            Engine.Hosts["https://www.cardgames.example"] = s.Server.WebOrigin;
            Engine.Hosts[StandInServer.ConfigWebOrigin] = s.Server.WebOrigin;
            Engine.Hosts["http://graph.facebook.com"] = s.Server.WebOrigin;
        }
        else
        {
            // No server: the address takes the connection and never answers, as a network that cannot reach it.
            s.silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            s.silent.Start();
            Engine.Hosts["https://www.cardgames.example"] = "http://127.0.0.1:" + ((System.Net.IPEndPoint)s.silent.LocalEndpoint).Port;
        }
        Scenes.Register();
        Engine.LoadFirstScene("-1 Intilaizer");
        Engine.RunUntilIdle(Settle);
        return s;
    }

    /// <summary>How long a command lets the game run when something is still pending.</summary>
    public const float Settle = 3f;

    public void Execute(string line, TextWriter output)
    {
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        try
        {
            switch (parts[0])
            {
                case "look": output.Write(Look()); return;
                case "click": Click(arg); break;
                case "call": Call(arg); break;
                case "type":
                    string[] p = arg.Split(new[] { ' ' }, 2);
                    Type(p[0], p.Length > 1 ? p[1] : "");
                    break;
                case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); return;
                case "swipe": Swipe(arg); break;
                case "send": Send(arg); break;
                case "drop": Drop(); break;
                case "say":
                    string[] said = arg.Split(new[] { ' ' }, 2);
                    Say(said[0], said.Length > 1 ? said[1] : "");
                    break;
                default: output.WriteLine("commands: look, click PATH, call Type.Method [arg], type PATH TEXT, wait SECONDS, swipe left|right, send JSON, drop, say NAME TEXT, quit"); return;
            }
        }
        catch (Exception e) { output.WriteLine("! " + e.Message); }
    }

    public void Quit()
    {
        Engine.Broadcast("OnApplicationQuit");
        Server?.Stop();
        silent?.Stop();
    }

    // ---- what a person sees ----
    public string Look()
    {
        var w = new StringWriter();
        w.WriteLine("scene: " + Engine.ActiveScene);
        foreach (GameObject root in Engine.Roots)
            if (!root.activeSelf) w.WriteLine("hidden: " + root.name);
        foreach (GameObject root in Engine.Roots) Describe(root.transform, w);
        return w.ToString();
    }

    static void Describe(Transform t, TextWriter w)
    {
        GameObject go = t.gameObject;
        if (!go.activeInHierarchy || t.localScale == Vector3.zero || OffScreen(t)) return;
        string path = Engine.PathOf(go);
        foreach (Component c in go.GetComponents<Component>())
        {
            if (c is TMP_Text tmp && tmp.enabled && tmp.text.Length > 0) w.WriteLine("text   " + path + ": " + Show(tmp.text));
            else if (c is Text txt && txt.enabled && txt.text.Length > 0) w.WriteLine("text   " + path + ": " + Show(txt.text));
            else if (c is InputField input) w.WriteLine("input  " + path + ": " + Show(input.text));
            else if (c is Toggle toggle) w.WriteLine("toggle " + path + ": " + (toggle.isOn ? "on" : "off") + (toggle.interactable ? "" : " (disabled)"));
            else if (c is Button button) w.WriteLine("button " + path + (button.interactable && button.enabled ? "" : " (disabled)"));
            else if (c is SpriteRenderer sprite && sprite.enabled && sprite.sprite != null) w.WriteLine("sprite " + path + ": " + sprite.sprite.name);
            else if (c is Image image && image.enabled && image.sprite != null) w.WriteLine("image  " + path + ": " + image.sprite.name + (image.color != Color.white ? " " + image.color : ""));
        }
        foreach (Transform child in t) Describe(child, w);
    }

    // Slid a whole screen away (a popup's content after SlideToTop/Bottom/Left/Right), as the slides leave it; or a panel
    // of the canvas waiting wholly beyond its edge (the maintenance banner above the top, the Sawa panel below the bottom).
    // (Not a sprite of the game's world, such as a card in a hand, which sits in scene units rather than canvas pixels.)
    static bool OffScreen(Transform t)
    {
        if (t.GetComponent<SpriteRenderer>() != null) return false;
        Vector3 p = t.localPosition;
        if (Math.Abs(p.x) >= Screen.width - 1 || Math.Abs(p.y) >= Screen.height - 1) return true;
        if (t.parent == null || t.parent.parent != null || !(t is RectTransform panel)) return false;
        Rect r = panel.rect;
        float w = Screen.width / 2f, h = Screen.height / 2f;
        return p.x + r.xMax <= -w || p.x + r.xMin >= w || p.y + r.yMax <= -h || p.y + r.yMin >= h;
    }

    static string Show(string text) => "\"" + text.Replace("\n", " ").Replace("\r", "") + "\"";

    // ---- what a person does ----
    static GameObject Active(string path)
    {
        GameObject go = Engine.FindPath(path);
        if (go == null) throw new ArgumentException("no object at " + path);
        if (!go.activeInHierarchy) throw new ArgumentException(path + " is hidden");
        return go;
    }

    public void Click(string path)
    {
        GameObject go = Active(path);
        Button button = go.GetComponent<Button>();
        Toggle toggle = go.GetComponent<Toggle>();
        if (button != null)
        {
            if (!button.interactable || !button.enabled) throw new ArgumentException(path + " is disabled");
            button.onClick.Invoke();
        }
        else if (toggle != null)
        {
            if (!toggle.interactable) throw new ArgumentException(path + " is disabled");
            toggle.isOn = toggle.group != null || !toggle.isOn;
        }
        else Input.Tap(go);
        Engine.RunUntilIdle(Settle);
    }

    /// <summary>Calls a public handler of an active component, as a button wired in Unity's inspector does.</summary>
    public void Call(string spec)
    {
        string[] parts = spec.Split(new[] { ' ' }, 2);
        int dot = parts[0].LastIndexOf('.');
        string typeName = parts[0].Substring(0, dot), methodName = parts[0].Substring(dot + 1);
        MonoBehaviour target = Engine.Roots.SelectMany(r => r.GetComponentsInChildren<MonoBehaviour>())
            .FirstOrDefault(m => m.GetType().Name == typeName && m.isActiveAndEnabled);
        if (target == null) throw new ArgumentException("no active " + typeName);
        MethodInfo method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name == methodName && m.GetParameters().Length == (parts.Length > 1 ? 1 : 0)).FirstOrDefault()
            ?? throw new ArgumentException("no public " + typeName + "." + methodName);
        object[] args = parts.Length > 1 ? new[] { Convert(parts[1], method.GetParameters()[0].ParameterType) } : null;
        object result = method.Invoke(target, args);
        if (result is System.Collections.IEnumerator routine) target.StartCoroutine(routine);
        Engine.RunUntilIdle(Settle);
    }

    static object Convert(string value, System.Type type)
    {
        if (type == typeof(string)) return value;
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (typeof(Component).IsAssignableFrom(type)) return Active(value).GetComponent(type);
        if (type == typeof(GameObject)) return Active(value);
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    public void Type(string path, string text)
    {
        InputField input = Active(path).GetComponent<InputField>() ?? throw new ArgumentException("no input field at " + path);
        input.text = text;
        input.onEndEdit.Invoke(text);
        Engine.RunUntilIdle(Settle);
    }

    public void Wait(float seconds) => Engine.Run(seconds);

    /// <summary>A finger across a third of the screen, towards the left or the right; the pages slide meanwhile.</summary>
    public void Swipe(string direction)
    {
        if (direction != "left" && direction != "right") throw new ArgumentException("swipe left or swipe right");
        Input.Swipe((direction == "left" ? -1 : 1) * Screen.width / 3f);
        Engine.Run(Settle);
    }

    public void Send(string json)
    {
        Server.Send(json);
        Engine.RunUntilIdle(Settle);
    }

    /// <summary>The stand-in server drops every connection, as when it goes away.</summary>
    public void Drop()
    {
        Server.DropConnections();
        Engine.RunUntilIdle(Settle);
    }

    /// <summary>A player in the client's room says this in the room's chat.</summary>
    public void Say(string sender, string message)
    {
        Server.PublicMessage(sender, message);
        Engine.RunUntilIdle(Settle);
    }
}
