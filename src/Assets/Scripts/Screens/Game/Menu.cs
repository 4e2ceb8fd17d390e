/*
 * Main menu screen. Start fills the user panel from UserInfo and registers the SmartFox join-room
 * callback, which OnDestroy removes. Joining a non-game room marks the lobby as joined and
 * refreshes points, rank and avatar from the local user's room variables. Store and Settings open
 * only after the lobby is joined and the store is loaded. Clicks made earlier set a pending flag
 * that OnJoinRoom or Update consumes later. Awake publishes the single instance through Instance.
 */
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Menu : MonoBehaviour
{
	public TextMeshProUGUI UserName;
	public TextMeshProUGUI UserPoints;
	public TextMeshProUGUI UserNumericRank;
	public Image UserRank;
	public Image[] UserSubranks;
	public Image Avatar;

	public TextMeshProUGUI subscriptionStatus;
    
    bool reloadLogin;
    int connectionLostCounter;

    /// <summary>
    /// Set once ShowAvatar has loaded the avatar with a known DB id, so OnJoinRoom does not load it
    /// again.
    /// </summary>
    bool userIdWasSetOnLoad;
    bool joinedLobby;
    bool openSettingsAfterJoiningLobby;
    bool openSubscriptionAfterJoiningLobby;

	[Header("Popups")]
	public CreateGamePopup CreateGamePopup;

	public RoomsListPopup RoomsListPopup;
	public OnlyForSubscribersPopupUI OnlyForSubscribersInstance;

    static Menu _instance;
    public static Menu Instance
    {
        get { return _instance; }
    }

	void Awake()
	{
		_instance = this;
    }

    void Start()
    {
        try
        {
            // If this throws, joinedLobby stays false until OnJoinRoom sets it.
            joinedLobby = !Singleton<SmartFox>.Instance.client.GetActiveRoom().IsGame();
        }
        catch (Exception)
        {
        }

        RegisterSFSSceneCallbacks();

        Store.LoadStore();
        if (UserInfo.IsSubscribed())
        {
            subscriptionStatus.text = KUtil.Localize("Subscriber");
        }
        else
        {
            subscriptionStatus.text = KUtil.Localize("Non subscriber");
        }

        UserRank.gameObject.SetActive(false);
        UserName.text = KUtil.FixRTL(UserInfo.UserName);
        UserPoints.text = UserInfo.Points.ToString();
        UserRank.gameObject.SetActive(true);
        // Points are stored as the score divided by 100 (see OnJoinRoom), so multiplying by 100
        // gives the badge the score rounded down to hundreds. Example: score 12345 becomes 123
        // points, and 12300 here.
        KUtil.ShowRankBadge(UserInfo.Rank, UserInfo.Points * 100, UserRank, UserSubranks);
        UserNumericRank.text = UserInfo.NumaricRank.ToString();
        ShowAvatar();

        if (Config.autoClickPlayNow)
        {
            Config.autoClickPlayNow = false;
            JoinManager.Instance.QuickPlay();
        }

        PlayerPrefs.Save();

        CoroutineDummy.PermenantInstance.StartCoroutine(LocationManager.Start());
    }

    void Update()
    {

        // Pending clicks are retried once the store loads. If the lobby is still not joined, the
        // retry sets the flag again.
        if (Store.IsLoaded)
        {
            if (openSubscriptionAfterJoiningLobby)
            {
                openSubscriptionAfterJoiningLobby = false;
                OnButtonStoreClick();
            }
            if (openSettingsAfterJoiningLobby)
            {
                openSettingsAfterJoiningLobby = false;
                OnButtonSettingsClick();
            }
        }
    }

    void OnDestroy()
	{
        UnregisterSFSSceneCallbacks();
    }

    void OnApplicationQuit()
	{
		if (Singleton<SmartFox>.Instance.client.IsConnected())
		{
			Singleton<SmartFox>.Instance.client.Disconnect();
		}
	}

	public void ShowAvatar(bool forcedRefresh = false)
	{
		if (Avatar == null) return;

		// A DB id of 0 means the user is not known yet. The avatar then waits for OnJoinRoom.
		if (UserInfo.DBId != 0)
        {
            userIdWasSetOnLoad = true;
            string forceAvatarUrl = null;
			if (forcedRefresh)
			{
				// With forcedRefresh, a second avatar URL is passed alongside the normal one.
				forceAvatarUrl = KUtil.GetAvatarUrl(forcedRefresh);
			}
            KUtil.SetPersonalAvatarSprite(this, KUtil.GetAvatarUrl(), Avatar, forceAvatarUrl);
        }
    }

	void ShowDisconnected(string reason)
	{
		Config.disconnectReason = reason;
		ScreenManager.Instance.LoadDisconnected();
	}

	#region UI Callbacks

	public void OnButtonReportClick()
	{
		Reports.Instance.Show();
	}

	public void OnButtonRoomsClick()
	{
		RoomsListPopup.Pop();
	}

	public void OnButtonPlayClick()
	{
		JoinManager.Instance.QuickPlay();
    }

    public void OnButtonStoreClick()
    {
        // Until both conditions hold, the click is only remembered. Update or OnJoinRoom calls
        // this method again later.
        if (!joinedLobby || !Store.IsLoaded)
        {
            if (!openSubscriptionAfterJoiningLobby)
            {
                openSubscriptionAfterJoiningLobby = true;
            }
            return;
        }
        KUtil.TrackEvent("Menu", "SubscriptionClicked", string.Empty);
        ScreenManager.Instance.LoadStore();
	}

    public void OnButtonSettingsClick()
    {
        if (!joinedLobby || !Store.IsLoaded)
        {
            if (!openSettingsAfterJoiningLobby)
            {
                openSettingsAfterJoiningLobby = true;
            }
            return;
        }

        ScreenManager.Instance.LoadSettings();
	}

	public void OnCreateRoomClick()
	{
		// Room creation is open to subscribers and to users who own a room theme. Everyone else
		// gets the subscribers-only popup.
		if (UserInfo.IsSubscribed() || UserInfo.HasARoomTheme)
		{
			CreateGamePopup.Popup();
		}
		else
		{
            OnlyForSubscribersInstance.Popup();
        }
    }

	#endregion

	#region SFS Callbacks

	void RegisterSFSSceneCallbacks()
	{
		SFSEvent.onJoinRoom += OnJoinRoom;
	}

	void UnregisterSFSSceneCallbacks()
	{
		SFSEvent.onJoinRoom -= OnJoinRoom;

	}

	void OnJoinRoom(Room room)
	{
		if (!room.IsGame())
		{
			joinedLobby = true;
            // A pending store click takes precedence over a pending settings click. Either one
            // returns before the user data below is refreshed.
            if (openSubscriptionAfterJoiningLobby)
            {
                openSubscriptionAfterJoiningLobby = false;
                OnButtonStoreClick();
                return;
            }
            if (openSettingsAfterJoiningLobby)
            {
                openSettingsAfterJoiningLobby = false;
                OnButtonSettingsClick();
                return;
            }
            Hashtable users = room.GetUserList();
            foreach (User user in users.Values)
			{
				if (user.GetId() == Singleton<SmartFox>.Instance.client.myUserId)
				{
					// score arrives as a double, and dividing by 100 then flooring gives the
					// displayed points. The user name must parse as an int, since it becomes the
					// DB id.
					UserInfo.Points = (int)Math.Floor((double)user.GetVariable("score") / 100);
					UserInfo.DBId = int.Parse(user.GetName());

					UserPoints.text = UserInfo.Points.ToString();
					UserRank.gameObject.SetActive(true);
					KUtil.ShowRankBadge(UserInfo.Rank, UserInfo.Points * 100, UserRank, UserSubranks);
					UserInfo.NumaricRank = (int)(double)user.GetVariable("rank");

					UserNumericRank.text = UserInfo.NumaricRank.ToString();
					// The avatar is loaded here only if Start could not load it.
					if (!userIdWasSetOnLoad)
                    {
                        ShowAvatar();
                    }
					break;
				}
			}
		}
	}
	#endregion
}
