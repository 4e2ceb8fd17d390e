/*
 * Runs the login screen over a SmartFox connection. Start registers the event callbacks and fills
 * the fields from saved PlayerPrefs credentials or the server's autologin values. It then runs the
 * version and down checks, which may submit a login automatically. A login connects if needed,
 * waits in a coroutine until connected, then sends the credentials. OnExtensionResponse handles
 * the reply: it shows an error, moves to another server, or stores the user data and opens the
 * menu. Callbacks are unregistered before each scene change, and lost or failed connections retry
 * after a countdown.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;


public class Login : MonoBehaviour {

	public
	InputField loginInput;
	public
	InputField passwordInput;
	
	
	public
	GameObject errorContainer;
    public
    TextMeshProUGUI errorLabel;
	
	public
	Button loginButton;
    public
    Button forgotPasswordButton;

	public
	Button registerButton;

    public
    GameObject loadingText;

	public ServerDropdownMenu serverDropDownMenu;

	public
    TextMeshProUGUI statusLabel;
	public 
	GameObject loading;

	/// <summary>
	/// Set only by GoToServer; while true, connection losses count toward reloading the connecting
	/// screen instead of starting a retry countdown.
	/// </summary>
	bool reloadLogin = false;

	/// <summary>
	/// Counts losses only while reloadLogin is set; the second such loss triggers the scene change.
	/// </summary>
	int connectionLostCounter = 0;
	
	// Use this for initialization
	void Start () {
		Config.connectingShown = true;

		RegisterSFSSceneCallbacks();

		// Switching servers from the dropdown detaches this screen's handlers from the connection
		// being replaced.
		serverDropDownMenu.OnServerChanging += UnregisterSFSSceneCallbacks;

        errorLabel.text = string.Empty;
		
        // Saved PlayerPrefs credentials take precedence; the current server's autologin values are
        // used only when nothing was saved under these keys.
        loginInput.text = PlayerPrefs.GetString("Login", Config.GetCurrentSFS().autologin);
        passwordInput.text = PlayerPrefs.GetString("Password", Config.GetCurrentSFS().autopassword);

        // When both fields are non-empty, a login is sent automatically once the version and down
        // checks pass.
        if (loginInput.text.Length > 0 && passwordInput.text.Length > 0) { Config.autoconnect = true; }

		ShowLoading("Loading");

        CheckVersion();
	}
	
    void CheckVersion()
    {
        if (Config.isWrongVersion())
        {
            NewVersionPopup.Instance.Popup();
            HideLoading();
        }
        else
        {
            CheckDownMessage();
        }
    }

    /// <summary>
    /// With showDownPopupOnly true, the method only shows the down popup and never logs in or hides
    /// the loading view. ProcessLoginClick uses this form, so both manual and automatic logins stop
    /// while the server is down.
    /// </summary>
    void CheckDownMessage(bool showDownPopupOnly = false)
    {
        if (Config.isDown())
        {
            DownPopup.Instance.Popup(Config.downMessage);
            HideLoading();
        }
        else if (!showDownPopupOnly)
        {
            if (Config.autoconnect) { ProcessLoginClick(); }
            else { HideLoading(); }
        }
    }

	/// <summary>
	/// Hides the inputs and all three buttons while loading, so a second login cannot be started.
	/// The label is shown only when text is given and is translated through KUtil.Localize.
	/// </summary>
	void ShowLoading(string text = null) {
		loginInput.gameObject.SetActive(false);
		passwordInput.gameObject.SetActive(false);
		
		loginButton.gameObject.SetActive(false);
		registerButton.gameObject.SetActive(false);
        forgotPasswordButton.gameObject.SetActive(false);
		
		loading.SetActive(true);

		if (!string.IsNullOrEmpty(text)) {
            loadingText.GetComponent<TextMeshProUGUI>().text = KUtil.Localize(text);
			loadingText.SetActive(true);
		}
	}
	
	void HideLoading() {
		loginInput.gameObject.SetActive(true);
		passwordInput.gameObject.SetActive(true);
		
		loginButton.gameObject.SetActive(true);
        registerButton.gameObject.SetActive(true);
        forgotPasswordButton.gameObject.SetActive(true);
		
		loading.SetActive(false);

        loadingText.SetActive(false);
	}

	/// <summary>
	/// Records the new server, sets reloadLogin and disconnects; the connection-lost events that
	/// follow, not this method, move the app on.
	/// </summary>
	void GoToServer(string serverId) {
		Config.SetCurrentServerId(serverId);
		reloadLogin = true;
		Singleton<SmartFox>.Instance.client.Disconnect();
	}

	/// <summary>
	/// Pumps the client's queued events once per fixed step, which is where the callbacks
	/// registered below are delivered.
	/// </summary>
	void FixedUpdate(){
		Singleton<SmartFox>.Instance.client.ProcessEventQueue();
	}

	void RegisterSFSSceneCallbacks() {
		// This handler is assigned rather than added, so it replaces any other listener on
		// onExtensionResponse.
		SmartFoxClientAPI.SFSEvent.onExtensionResponse = OnExtensionResponse;
		SmartFoxClientAPI.SFSEvent.onLogout += OnLogout;
		SmartFoxClientAPI.SFSEvent.onConnection += OnConnection;
		SmartFoxClientAPI.SFSEvent.onConnectionLost += OnConnectionLost;
		SmartFoxClientAPI.SFSEvent.onDebugMessage += OnDebugMessage;
	}

    void UnregisterSFSSceneCallbacks()
    {
        SmartFoxClientAPI.SFSEvent.onExtensionResponse -= OnExtensionResponse;
        SmartFoxClientAPI.SFSEvent.onLogout -= OnLogout;
		SmartFoxClientAPI.SFSEvent.onConnection -= OnConnection;
		SmartFoxClientAPI.SFSEvent.onConnectionLost -= OnConnectionLost;
		SmartFoxClientAPI.SFSEvent.onDebugMessage -= OnDebugMessage;
    }

    void OnExtensionResponse(System.Object data, string type)
    {		
		// Only json-typed responses are handled; _cmd logKO is a failed login, logOK a successful
		// one, and any other command is ignored.
		if(type == "json") {
			JsonData json_object = (JsonData)data;
			switch((string) json_object["_cmd"]) {
				case "logKO":
					// Failure cases are tried in order: an adp.lsi server id, a known credentials
					// or badwords error, an adp.ku timestamp, then any other err text shown as
					// given.
					if (KUtil.JsonDataContainsKey(json_object, "adp") && KUtil.JsonDataContainsKey(json_object["adp"], "lsi"))
					{
                        // The lsi value is turned into a string server id; a missing value
                        // defaults to 0, giving "0".
                        GoToServer(JSONUtil.Get(json_object["adp"], "lsi", 0).ToString());
					}
					else if ((string)json_object["err"] == "error_incorrect_user_password" || (string)json_object["err"] == " Your username contains badwords!")
					{
						errorContainer.SetActive(true);
                        LocalizeTextMeshProUGUI.SetTranslatedTextConstant(errorLabel, "Wrong login or password");
						HideLoading();
					}
			        else if (KUtil.JsonDataContainsKey(json_object, "adp") && KUtil.JsonDataContainsKey(json_object["adp"], "ku"))
			        {
				        // ku is read as milliseconds and divided by 1000 before conversion, so
				        // 1500 becomes 1. An adp.kr text, when present, is appended after " - ",
				        // and the result is shown in the label and as a toast.
				        long ms = JSONUtil.Get(json_object["adp"], "ku", 0L);
				        DateTime date = KUtil.TimeStampToDateTime(ms / 1000);
				        string msg = date.ToString("yyyy-MM-dd HH:mm:ss");
				        if (KUtil.JsonDataContainsKey(json_object["adp"], "kr"))
				        {
					        msg += " - " + JSONUtil.Get(json_object["adp"], "kr", string.Empty);
				        }
				        errorContainer.SetActive(true);
                        LocalizeTextMeshProUGUI.SetTranslatedText(errorLabel, msg);
				        HideLoading();
				        Toast.Instance.Show(msg, true);
			        }
					else
					{
						errorContainer.SetActive(true);
						LocalizeTextMeshProUGUI.SetTranslatedTextConstant(errorLabel, JSONUtil.Get(json_object, "err", string.Empty));
						HideLoading();
					}
					break;
				case "logOK":
					// loginWas stays true only if UserInfo had no email yet; it must be read
					// before the email is overwritten just below.
					bool loginWas = true;
					if (UserInfo.Email != null) loginWas = false;
					UserInfo.UserName = JSONUtil.Get(json_object, "uname", string.Empty);
					UserInfo.Email = JSONUtil.Get(json_object, "email", string.Empty);
					Singleton<SmartFox>.Instance.client.myUserId = JSONUtil.Get(json_object, "user_id", 0);
					UserInfo.SetSubscribeParameters(json_object);
					UserInfo.SetModerator(JSONUtil.Get(json_object, "is_moderator", 0));

					var userFBInfo = UserInfo.UserFBInfo;
					userFBInfo.Load(JSONUtil.Get(json_object, "fb", (JsonData)null));
					userFBInfo.SetUntied(JSONUtil.Get(json_object, "untied", false));
					UserInfo.Rank = JSONUtil.Get(json_object, "rank", string.Empty);
					UserInfo.HasAvatar =JSONUtil.Get(json_object, "ha", false);

					Debug.Log("___# login Successful with json: " + JSONUtil.GetPrettyJsonData(json_object));

					if (json_object.Keys.Contains("referrals"))
					{
						BranchHandler.ReferralSuccessfulMessage(json_object);
					}
					
					// The referral is confirmed when an email was already held and a referral id
					// is stored, or when an earlier confirmation is still marked pending; the
					// pending marker is written before sending.
					if ((loginWas == false && PlayerPrefs.HasKey("UserBReferralId")) || PlayerPrefs.HasKey("ReferralResponseNotCompleted"))
					{
						PlayerPrefs.SetString("ReferralResponseNotCompleted", "ReferralResponseProccessHasJustStarted");
						Debug.Log("___# Referral from login, B,C,D registration done!\nUserBReferralId = <"+PlayerPrefs.GetString("UserBReferralId")+">\nReferringUserAName" + PlayerPrefs.GetString("ReferringUserAName"));
						PlayerPrefs.SetString("Referrals", "___# Referral from login, B,C,D registration done!\nUserBReferralId = <"+PlayerPrefs.GetString("UserBReferralId")+">\nReferringUserAName" + PlayerPrefs.GetString("ReferringUserAName"));
						var referralIDOnUserBPress = PlayerPrefs.GetString("UserBReferralId");
						Debug.Log("User B Referral ID: <" + referralIDOnUserBPress + ">, has been recieved, and sent to be handled");
						BranchHandler.ReferralLinkRecievedConfirmation(referralIDOnUserBPress);
					}
					else if ((!PlayerPrefs.HasKey("ReferralResponseNotCompleted")) && PlayerPrefs.HasKey("UserBReferralId"))
					{
						Debug.Log("___# Referral system invalid, user have signed in before, Deleting Referral ID...");
						PlayerPrefs.DeleteKey("UserBReferralId");
						PlayerPrefs.DeleteKey("ReferringUserAName");
					}
					
					// Handlers are removed before the menu loads so this object stops receiving
					// client events once the scene changes.
					UnregisterSFSSceneCallbacks();

                    ScreenManager.Instance.LoadMenu();
					break;
			}
		}
    }
    
    void OnLogout()
    {
        ShowDisconnected("You are logged out");
    }

	/// <summary>
	/// A failed connect retries after a 5-second countdown; a dropped connection in
	/// OnConnectionLost uses 3 seconds.
	/// </summary>
	void OnConnection(bool success, string error) {
		if(success) {
			ChangeStatusMessageTo("Connected");
		} else {
			Debug.LogError(error);
			ChangeStatusMessageTo("Connection Failed");
			StartCoroutine(RetryingInSeconds(5));
		}
	}
	
	void OnConnectionLost() {
		if (reloadLogin)
		{
			if (++connectionLostCounter == 2)
			{
                UnregisterSFSSceneCallbacks();

                ScreenManager.Instance.LoadConnecting();
			}
		}
		else
		{

			ChangeStatusMessageTo("Connection Lost");
			StartCoroutine(RetryingInSeconds(3));
		}
	}

    public void OnLoginClick()
    {
        KUtil.TrackEvent("Login", "User", string.Empty, 0);
        ProcessLoginClick();
    }

    void ProcessLoginClick()
    {
        // Shows the down popup if needed, then returns before anything is saved or sent.
        CheckDownMessage(true);
        if (Config.isDown()) { return; }

        UserInfo.Password = passwordInput.text;

        try
        {
            PlayerPrefs.SetString("Login", loginInput.text);
            PlayerPrefs.SetString("Password", passwordInput.text);
        }
        catch (PlayerPrefsException)
        {
            // Exception is thrown when PlayerPrefs storage is full. No need to log.
        }
        // The server gets the field text with a one-letter platform prefix: on Android "bob" is
        // sent as "hbob", on iPhone as "abob", elsewhere as "sbob". The saved PlayerPrefs login
        // stays unprefixed.
        string platformPrefix = "s";
        if (Application.platform == RuntimePlatform.Android) { platformPrefix = "h"; }
        else if (Application.platform == RuntimePlatform.IPhonePlayer) { platformPrefix = "a"; }
        doLogin(platformPrefix + loginInput.text, passwordInput.text);
    }


    public void OnforgotPasswordButtonClick()
    {
        ScreenManager.Instance.LoadForgotPassword();
    }
	
	void doLogin(string login, string password) {
		errorLabel.text = string.Empty;
		errorContainer.SetActive(false);

        ShowLoading("Logging in");

		// Connects only when not connected yet; the login coroutine is started either way and
		// waits for the connection.
		if (!Singleton<SmartFox>.Instance.client.IsConnected())
        {
            ConnectToSFS();
		}

		StartCoroutine(LoginAfterConnectingToSFS(login, password));
	}

	/// <summary>
	/// Polls once per frame until connected, so after a failed connect it keeps waiting through the
	/// retries, then logs in to the current server's zone.
	/// </summary>
	IEnumerator LoginAfterConnectingToSFS(string login, string password)
	{
		while (!Singleton<SmartFox>.Instance.client.IsConnected())
		{
			yield return new WaitForEndOfFrame();
		}
        ChangeStatusMessageTo("Connected");
		Singleton<SmartFox>.Instance.client.Login(Config.GetCurrentSFS().zone, login, password);
	}
	
	/// <summary>
	/// Used on logout: drops the handlers, stores the reason in Config.disconnectReason and loads
	/// the disconnected screen.
	/// </summary>
	void ShowDisconnected(string reason) {
		UnregisterSFSSceneCallbacks();
		Config.disconnectReason = reason;

        ScreenManager.Instance.LoadDisconnected();
	}
	
	public void OnDebugMessage(string message) {
		if (message.StartsWith("ERROR"))
			Debug.LogError("[SFS DEBUG] " + message);
		else
			Debug.Log("[SFS DEBUG] " + message);
	}

	void OnApplicationQuit() {
		if (Singleton<SmartFox>.Instance.client.IsConnected()) {
			Singleton<SmartFox>.Instance.client.Disconnect();
		}
	}
	
	public void OnRegisterClick() {
		UnregisterSFSSceneCallbacks();

        ScreenManager.Instance.LoadRegister();
	}

	void ChangeStatusMessageTo(string message) {
        LocalizeTextMeshProUGUI.SetTranslatedTextConstant(statusLabel, message);
	}

	/// <summary>
	/// Each second the status is reset to the translated "Connection Lost" and prefixed with the
	/// count, so with 3 it shows "3 …", "2 …", "1 …", then reconnects.
	/// </summary>
	IEnumerator RetryingInSeconds(int seconds){
		while(seconds > 0){
			ChangeStatusMessageTo("Connection Lost");
			statusLabel.text = seconds + " " + statusLabel.text;
			yield return new WaitForSeconds(1);
			seconds--;
		}
		ConnectToSFS();
	}

    /// <summary>
    /// Unregistering is wrapped so that a failure is only logged during teardown.
    /// </summary>
    public void OnDestroy()
    {
        try
        {
            UnregisterSFSSceneCallbacks();
        }
        catch (System.Exception ex)
        {
            Debug.LogError(ex.ToString());
        }
    }

    void ConnectToSFS()
    {
        ChangeStatusMessageTo("Connecting");
        Singleton<SmartFox>.Instance.client.Connect(Config.GetCurrentSFS().ip, Config.GetCurrentSFS().port);
    }
}
