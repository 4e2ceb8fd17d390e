/*
 * Drives the startup splash: it plays the logo video, builds Config.servers from a bundled JSON
 * config, then loads the remote config and moves on to login. Init clears the server list and runs
 * LoadLocalConfig and then LoadRemoteConfig. The remote loader's callback runs CheckVersion,
 * CheckDownMessage and PrepareServers in turn, and the chain stops on a wrong version or a
 * maintenance notice. PrepareServers may switch to the least-populated server, then fires
 * onServerListFetched, which LoadRemoteConfig sets to SwitchToLogin alone. Update shows an error
 * with a retry button if 10 seconds pass while isTrying is still set.
 */
using Mopsicus.Plugins;
using SimpleJSON;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ServerFetcher : MonoBehaviour
{
    public delegate void OnServerList();
    public event OnServerList onServerListFetched;

    public GameObject loading;
    public TextMeshProUGUI loadingText;
    public TextMeshProUGUI statusMessage;
    public GameObject errorContainer;
    public TextMeshProUGUI errorMessage;
    public Button tryAgainButton;
    public int maxUsers;

    public GameObject infoObject;
    public GameObject logoObject;
    public GameObject canvas;

    /// <summary>
    /// timer counts seconds since the last Init. isTrying stays true from Init until the remote
    /// config callback finishes or an error is shown.
    /// </summary>
    private float timer = 0;
    private bool isTrying = false;

    public static bool isLive = true;

    public GameObject videoPlayer;

    protected void LoadLocalConfig()
    {
        // Reads the bundled resource named config; a missing file returns quietly and leaves
        // Config.servers as Init cleared it.
        TextAsset file = (TextAsset)Resources.Load("config", typeof(TextAsset));
        if (file == null)
            return;

        JSONNode configNode = JSON.Parse(file.text);

        // A file that parses to nothing, or that lacks a servers object, aborts with an exception
        // instead of yielding an empty list.
        if (configNode == null || configNode["servers"] == null)
        {
            throw new Exception("Failed to parse config.");
        }

        JSONClass serversObject = configNode["servers"].AsObject;
        // Each key of the servers object becomes the server id, and the matching value supplies
        // its connection fields.
        foreach (KeyValuePair<string, JSONNode> server in serversObject)
        {
            var key = server.Key;
            var jsonNode = server.Value;

            SFSConfig serverConfig = new SFSConfig();
            serverConfig.id = key;
            serverConfig.name = (string)jsonNode["name"];
            serverConfig.isOffline = false;
            // Population starts at 0 users out of 100 for every locally configured server.
            serverConfig.users = 0;
            serverConfig.maxUsers = 100;

            serverConfig.ip = (string)jsonNode["ip"];
            // The port is stored as a JSON string and parsed, so "9339" becomes 9339.
            serverConfig.port = int.Parse((string)jsonNode["port"]);
            serverConfig.zone = (string)jsonNode["zone"];
            serverConfig.defaultRoomName = (string)jsonNode["defaultRoomName"];
            serverConfig.xtName = (string)jsonNode["xtName"];
            serverConfig.xtZoneName = (string)jsonNode["xtZoneName"];
            serverConfig.xtScript = (string)jsonNode["xtScript"];
            serverConfig.webUrl = (string)jsonNode["webUrl"];
            // Auto-login fields are set only when the entry has them; otherwise the SFSConfig
            // defaults stay.
            if (jsonNode["autologin"] != null)
            {
                serverConfig.autologin = (string)jsonNode["autologin"];
            }
            if (jsonNode["autopassword"] != null)
            {
                serverConfig.autopassword = (string)jsonNode["autopassword"];
            }

            // Only entries that report IsOnline are added to the list.
            if (serverConfig.IsOnline())
            {
                Config.servers.Add(serverConfig);
            }
        }
    }

    protected void LoadRemoteConfig()
    {
        // Resetting the event before subscribing keeps exactly one SwitchToLogin handler, however
        // many times Try Again reruns Init.
        onServerListFetched = null;
        onServerListFetched += SwitchToLogin;

        ProgressManager.Instance.Connect();
        StartCoroutine(RemoteConfigLoader.LoadRemoteConfig((bool isOk) =>
        {
            // On failure the handler is removed and the error panel appears, so no navigation
            // happens until a retry succeeds.
            if (!isOk)
            {
                ShowError("Check your internet connection,\nand try again later.");
                onServerListFetched -= SwitchToLogin;
                return;
            }
            else
            {
                CheckVersion();
                // isTrying is cleared after the check chain, even when a version or maintenance
                // popup stopped it. Because of that, the 10-second timeout no longer overwrites
                // that popup's state.
                isTrying = false;
            }
        }));
    }

    private void PrepareServers()
    {
        // Reaching this point with an empty server list is treated as fatal.
        if (Config.servers.Count == 0)
        {
            throw new Exception("No servers found.");
        }

        var current = Config.GetCurrentSFS();
        // A non-zero PotentialDisconnecter count skips the automatic server switch entirely.
        int disconnectCount = PlayerPrefs.GetInt("PotentialDisconnecter", 0);

        if (!current.IsOpen() && disconnectCount == 0)
        {
            // OrderBy is stable, so ties keep config order. For example, servers holding 40, 12
            // and 75 users put the 12-user server first, and that server becomes current.
            IOrderedEnumerable<SFSConfig> list = from i in Config.servers
                                                 orderby i.users
                                                 select i;
            var serversByUsers = list.ToList();
            string id = serversByUsers[0].id;
            Config.SetCurrentServerId(id);
            Toast.Instance.Show("Your last server is full.  We've selected a different one for you.", false);
            Debug.Log("Least crowded server (" + id + ") Users: " + serversByUsers[0].GetUsers());
        }
        if (onServerListFetched != null)
        {
            onServerListFetched();
            // Unsubscribing after the call means a later PrepareServers run would not schedule
            // login a second time.
            onServerListFetched -= SwitchToLogin;
        }
    }

    private void OnTryAgainButtonClick()
    {
        Init();
    }

    /// <summary>
    /// Restarts the whole load: it resets the timeout, shows the spinner, hides any error and
    /// rebuilds the server list.
    /// </summary>
    private void Init()
    {
        timer = 0;
        isTrying = true;
        loading.SetActive(true);
        HideError();

        // The list is cleared first so a retry does not add servers twice.
        Config.servers.Clear();

        LoadLocalConfig();
        LoadRemoteConfig();
    }

    void Awake()
    {
        tryAgainButton.onClick.AddListener(OnTryAgainButtonClick);

        infoObject.SetActive(false);
        logoObject.SetActive(false);
    }

    private void DisableVideoPlayer()
    {
        videoPlayer.SetActive(false);
        canvas.SetActive(true);
        infoObject.SetActive(true);
        logoObject.SetActive(true);
    }

    void Start()
    {
        // Hides the scene object named Canvas while the logo video plays; DisableVideoPlayer later
        // turns on the canvas field along with the info and logo objects.
        GameObject.Find("Canvas").SetActive(false);

        Init();

        // On the first live launch, the video keeps playing until 5.8 s after scene load. For
        // example, if 1.2 s have already passed, the player is switched off 4.6 s later.
        if (!Config.IsLogoVideoSeen() && isLive)
        {
            Invoke("DisableVideoPlayer", 5.8f - Time.timeSinceLevelLoad);
        }
        else
        {
            DisableVideoPlayer();
        }

        // Marks the logo video as seen, so later launches switch the player off at once.
        Config.SetVideoLogoSeen();
    }

    private void SwitchToLogin()
    {
        // Login is timed to the same 5.8 s mark as the video. Reaching this point 2.3 s after load
        // gives a 3.5 s delay.
        ScreenManager.Instance.Invoke("LoadLogin", 5.8f - Time.timeSinceLevelLoad);
    }

    /// <summary>
    /// Shows the localized status text and the retry button, and clears isTrying so Update stops
    /// reporting the timeout.
    /// </summary>
    private void ShowError(string message = "Check your internet connection,\nand try again later.")
    {
        statusMessage.text = KUtil.Localize(message);
        errorMessage.text = KUtil.Localize("Couldn't connect to Kammelna");
        statusMessage.gameObject.SetActive(true);
        loading.SetActive(false);
        loadingText.gameObject.SetActive(false);
        errorContainer.SetActive(true);
        tryAgainButton.gameObject.SetActive(true);
        isTrying = false;
    }

    private void HideError()
    {
        errorContainer.SetActive(false);
        statusMessage.gameObject.SetActive(false);
        tryAgainButton.gameObject.SetActive(false);
        loadingText.gameObject.SetActive(true);
    }

    private void StoreLocalConfig(List<SFSConfig> servers)
    {
        JSONClass configObject = new JSONClass();

        JSONClass serversObject = new JSONClass();
        for (int i = 0; i < servers.Count; ++i)
        {
            var server = servers[i];
            JSONClass serverObject = new JSONClass();
            serverObject["name"] = server.name;
            serverObject["ip"] = server.ip;
            serverObject["port"] = server.port + "";
            serverObject["zone"] = server.zone;
            serverObject["defaultRoomName"] = server.defaultRoomName;
            serverObject["xtName"] = server.xtName;
            serverObject["xtZoneName"] = server.xtZoneName;
            serverObject["xtScript"] = server.xtScript;
            serverObject["webUrl"] = server.webUrl;
            serverObject["autologin"] = server.autologin;
            serverObject["autopassword"] = server.autopassword;

            serversObject[server.id] = serverObject;
        }
        configObject.Add("servers", serversObject);

        File.WriteAllBytes(Application.dataPath + "/Resources/config.txt", Encoding.UTF8.GetBytes(configObject.ToString()));
    }

    void Update()
    {
        // After 10 s the timer stops growing, and every later frame shows the error again while
        // isTrying remains true.
        if (timer < 10f)
        {
            timer += Time.deltaTime;
        }
        else
        {
            if (isTrying)
            {
                ShowError("Check your internet connection,\nand try again later.");
            }
        }
    }

    private void CheckVersion()
    {
        // A wrong client version ends the chain with the new-version popup, so neither servers nor
        // login are prepared.
        if (Config.isWrongVersion())
        {
            NewVersionPopup.Instance.Popup();
        }
        else
        {
            CheckDownMessage();
        }
    }

    private void CheckDownMessage()
    {
        // During maintenance the popup shows the server's message and the error panel offers a
        // retry instead of continuing.
        if (Config.isDown())
        {
            DownPopup.Instance.Popup(Config.downMessage);
            ShowError("Down for maintenance");
        }
        else
        {
            PrepareServers();
        }
    }
}
