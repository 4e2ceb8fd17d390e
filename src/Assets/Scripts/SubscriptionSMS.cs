/*
 * Runs the SMS subscription form: the entered code is posted with the user's email to the current
 * server's web URL. A successful reply triggers an "rs" extension request over SmartFox. The "rs"
 * response then refreshes UserInfo's subscription data and, if the user is subscribed, shows a
 * popup with the day count kept from the web reply. SmartFox events are registered in Start,
 * dispatched in FixedUpdate, and unregistered on destroy or on disconnect.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubscriptionSMS : MonoBehaviour
{
    public GameObject ErrorContainer;
    public TextMeshProUGUI ErrorLabel;
    public InputField SubscribeCode;
    public Button SubscribeButton;
    public GameObject LoadingIndicator;

    /// <summary>
    /// The web reply is kept here because its "days" value is read later, when the "rs" extension
    /// response arrives.
    /// </summary>
    private SimpleJSON.JSONNode jsonResponse;

    // startup the activity
    void Start()
    {
        LoadingIndicator.SetActive(false);
        // The connecting screen is loaded only if it has not been shown yet.
        if (!Config.connectingShown)
            ScreenManager.Instance.LoadConnecting();
        SubscribeButton.onClick.AddListener(OnSubscribeButtonClick);

        RegisterSFSSceneCallbacks();
        EnableForm();
    }

    void FixedUpdate()
    {
        SmartFox.Instance.client.ProcessEventQueue();
    }

    public void OnDestroy()
    {
        UnregisterSFSSceneCallbacks();
    }

    private void OnSubscribeButtonClick()
    {
        KUtil.TrackEvent("SubscriptionSMS", "SubscribeClicked");
        DisableForm();
        // An empty message hides any error left from a previous attempt.
        ShowError(string.Empty);
        StartCoroutine(WaitAndSubmitSubscribeForm());
    }

    private void DisableForm()
    {
        SubscribeButton.gameObject.SetActive(false);
        LoadingIndicator.SetActive(true);
    }

    private void EnableForm()
    {
        SubscribeButton.gameObject.SetActive(true);
        LoadingIndicator.SetActive(false);
    }

    private void ShowError(string errorMessage)
    {
        // An empty string means "no error"; any other text is tracked as an event and shown
        // through its translation constant.
        if (errorMessage == string.Empty)
        {
            ErrorContainer.SetActive(false);
        }
        else
        {
            KUtil.TrackEvent("SubscriptionSMS", errorMessage);
            ErrorContainer.SetActive(true);
            LocalizeTextMeshProUGUI.SetTranslatedTextConstant(ErrorLabel, errorMessage);
        }
    }

    private IEnumerator WaitAndSubmitSubscribeForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("email", UserInfo.Email);
        form.AddField("code", SubscribeCode.text);
        // The subscription type is always sent as "daily".
        form.AddField("type", "daily");

        WWW www = new WWW(Config.GetCurrentSFS().webUrl + "/?module=jsubscribe&type=json&language=" + KUtil.GetWebUrlLanguageCode(), form);

        // Yielding the WWW object suspends the coroutine until the request finishes.
        yield return www;

        if (www.error != null)
        {
            ShowError(www.error);
            EnableForm();
        }
        else
        {
            jsonResponse = SimpleJSON.JSON.Parse(www.text);
            // The success path needs an "error" key in the reply. Its "error_code" is mapped to a
            // SUBSCRIPTION_ASSIGN_ERROR, and only NONE counts as success.
            if (jsonResponse != null && jsonResponse["error"] != null)
            {
                SUBSCRIPTION_ASSIGN_ERROR subscriptionAssignError = SUBSCRIPTION_ASSIGN_ERRORMethods.fromIntRepresentation(int.Parse((string)jsonResponse["error_code"]));
                if (subscriptionAssignError == SUBSCRIPTION_ASSIGN_ERROR.NONE)
                {
                    KUtil.TrackEvent("SubscriptionSMS", "Successful");
                    KUtil.TrackItem(string.Empty, "KammelnaSMS", "KammelnaSMS", "Subscriptions", 9, 1, "SAR");
                    OneSignal.SendTag(OneSignalInit.SMS_SUBSCRIBED, OneSignalInit.TRUE);

                    // The form stays disabled on success; it is re-enabled only when the "rs"
                    // extension response comes back.
                    SmartFox.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rs", null, "json");
                }
                else
                {
                    ShowError(SUBSCRIPTION_ASSIGN_ERRORMethods.GetErrorLanguageConstant(subscriptionAssignError));
                    EnableForm();
                }
            }
            else
            {
                // A body that does not parse, or that has no "error" key, is shown verbatim as an
                // unexpected response.
                ShowError("Unexpected response: " + www.text);
                EnableForm();
            }
        }
    }

    private void RegisterSFSSceneCallbacks()
    {
        // These handlers are attached to static SmartFox events, so they must be removed again or
        // they would outlive this screen.
        SmartFoxClientAPI.SFSEvent.onExtensionResponse += OnExtensionResponse;
        SmartFoxClientAPI.SFSEvent.onLogout += OnLogout;
        SmartFoxClientAPI.SFSEvent.onConnectionLost += OnConnectionLost;
        SmartFoxClientAPI.SFSEvent.onUserEnterRoom += OnUserEnterRoom;
        SmartFoxClientAPI.SFSEvent.onUserLeaveRoom += OnUserLeaveRoom;
        SmartFoxClientAPI.SFSEvent.onRoomAdded += onRoomAdded;
        SmartFoxClientAPI.SFSEvent.onRoomDeleted += onRoomDeleted;
        SmartFoxClientAPI.SFSEvent.onRoomListUpdate += onRoomListUpdate;
        SmartFoxClientAPI.SFSEvent.onUserVariablesUpdate += OnUserVariablesUpdate;
        SmartFoxClientAPI.SFSEvent.onPublicMessage += OnPublicMessage;
        SmartFoxClientAPI.SFSEvent.onDebugMessage += OnDebugMessage;
    }

    private void UnregisterSFSSceneCallbacks()
    {
        SmartFoxClientAPI.SFSEvent.onExtensionResponse -= OnExtensionResponse;
        SmartFoxClientAPI.SFSEvent.onLogout -= OnLogout;
        SmartFoxClientAPI.SFSEvent.onConnectionLost -= OnConnectionLost;
        SmartFoxClientAPI.SFSEvent.onUserEnterRoom -= OnUserEnterRoom;
        SmartFoxClientAPI.SFSEvent.onUserLeaveRoom -= OnUserLeaveRoom;
        SmartFoxClientAPI.SFSEvent.onRoomAdded -= onRoomAdded;
        SmartFoxClientAPI.SFSEvent.onRoomDeleted -= onRoomDeleted;
        SmartFoxClientAPI.SFSEvent.onRoomListUpdate -= onRoomListUpdate;
        SmartFoxClientAPI.SFSEvent.onUserVariablesUpdate -= OnUserVariablesUpdate;
        SmartFoxClientAPI.SFSEvent.onPublicMessage -= OnPublicMessage;
        SmartFoxClientAPI.SFSEvent.onDebugMessage -= OnDebugMessage;
    }

    private void OnExtensionResponse(object data, string type)
    {
        if (type == "json")
        {
            LitJson.JsonData jo = (LitJson.JsonData)data;
            string cmd = JSONUtil.Get(jo, "_cmd");
            switch (cmd)
            {
                case "rs":
                    EnableForm();
                    // Subscription state is refreshed from the extension payload; the success
                    // popup appears only if the user now counts as subscribed.
                    UserInfo.SetSubscribeParameters(jo);

                    if (UserInfo.IsSubscribed())
                    {
                        // The day count comes from the stored web reply, not from the extension
                        // payload.
                        var days = (string)jsonResponse["days"];
                        SuccessPopup.Instance.Body.text = string.Format(KUtil.Localize("Successfully added {0} days to your account."), days);
                        SuccessPopup.Instance.Popup();
                    }
                    break;
            }
        }
    }

    private void OnLogout()
    {
        ShowDisconnected("You are logged out");
    }

    private void OnConnectionLost()
    {
        // Auto-connect is disabled after a dropped connection, so the client does not reconnect on
        // its own.
        Config.autoconnect = false;
        ShowDisconnected("Connection Lost");
    }

    private void ShowDisconnected(string reason)
    {
        // Handlers are removed before the scene change. OnDestroy removing them again does
        // nothing, since removing a delegate that is not subscribed is a no-op.
        UnregisterSFSSceneCallbacks();

        Config.disconnectReason = reason;
        ScreenManager.Instance.LoadDisconnected();
    }

    private void OnUserEnterRoom(int roomId, SmartFoxClientAPI.Data.User user)
    { }

    private void OnUserLeaveRoom(int roomId, int userId, string userName)
    { }

    private void onRoomDeleted(SmartFoxClientAPI.Data.Room room) { }

    private void onRoomAdded(SmartFoxClientAPI.Data.Room room) { }

    private void onRoomListUpdate(Hashtable roomList) { }

    private void OnUserVariablesUpdate(SmartFoxClientAPI.Data.User user, Hashtable changedVars)
    { }

    private void OnPublicMessage(string message, SmartFoxClientAPI.Data.User sender, int roomId)
    { }

    public void OnDebugMessage(string message)
    {
        // SmartFox debug lines that start with "ERROR" are logged as Unity errors, and all others
        // as plain logs.
        if (message.StartsWith("ERROR"))
        {
            Debug.LogError("[SFS DEBUG] " + message);
        }
        else
        {
            Debug.Log("[SFS DEBUG] " + message);
        }
    }

    void OnApplicationQuit()
    {
        if (SmartFox.Instance.client.IsConnected())
        {
            SmartFox.Instance.client.Disconnect();
        }
    }
}
