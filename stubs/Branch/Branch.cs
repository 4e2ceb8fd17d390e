// Stand-in for the Branch Unity SDK (deep links): no link opens the app unless one is handed in with Branch.OpenLink, and short links are built locally.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public delegate void BranchCallbackWithParams(Dictionary<string, object> parameters, string error);
public delegate void BranchCallbackWithUrl(string url, string error);

public class BranchUniversalObject
{
    public string title;
    public string contentDescription;
    public string imageUrl;
    public Dictionary<string, string> metadata = new Dictionary<string, string>();

    public string ToJsonString()
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> {
            { "title", title }, { "contentDescription", contentDescription }, { "imageUrl", imageUrl }, { "metadata", metadata }
        }, Branch.JsonOptions);
    }
}

public class BranchLinkProperties
{
    public string feature;
    public string channel;
    public List<string> tags = new List<string>();

    public string ToJsonString()
    {
        return JsonSerializer.Serialize(new Dictionary<string, object> {
            { "feature", feature }, { "channel", channel }, { "tags", tags }
        }, Branch.JsonOptions);
    }
}

public class Branch
{
    public const string LinkBase = "https://kammelna.app.link/?";

    // The error the next getShortURL answers with (used once), as when the phone has no connection.
    public static string NextLinkError;

    internal static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    private static BranchCallbackWithParams sessionCallback;
    private static Dictionary<string, object> waitingLink;

    public static void initSession(BranchCallbackWithParams callback)
    {
        sessionCallback = callback;
        Dictionary<string, object> parameters = waitingLink ?? new Dictionary<string, object>();
        waitingLink = null;
        callback(parameters, null);
    }

    // What the phone does when a link opens the app: the session gets the link's parameters.
    public static void OpenLink(Dictionary<string, object> parameters)
    {
        UnityEngine.Engine.Log("[Branch] link opened with " + string.Join(", ", parameters.Keys));
        Dictionary<string, object> copy = new Dictionary<string, object>(parameters);
        // A session whose owner has been destroyed is gone: the link waits for the next initSession.
        bool live = sessionCallback != null && !(sessionCallback.Target is UnityEngine.Object owner && owner == null);
        if (live)
            sessionCallback(copy, null);
        else
            waitingLink = copy;
    }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback)
    {
        string error = NextLinkError;
        NextLinkError = null;
        if (error != null)
        {
            callback(null, error);
            return;
        }
        StringBuilder url = new StringBuilder(LinkBase);
        foreach (KeyValuePair<string, string> entry in universalObject.metadata)
            Append(url, entry.Key, entry.Value);
        Append(url, "~feature", linkProperties.feature);
        Append(url, "~channel", linkProperties.channel);
        Append(url, "~tags", string.Join(",", linkProperties.tags));
        callback(url.ToString(), null);
    }

    private static void Append(StringBuilder url, string key, string value)
    {
        if (url[url.Length - 1] != '?')
            url.Append('&');
        url.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
    }
}
