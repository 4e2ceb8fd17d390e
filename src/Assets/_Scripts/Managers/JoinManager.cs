/*
 * Drives the lobby side of finding, joining and creating multiplayer rooms over a SmartFox client
 * connection. Awake registers handlers on SFSEvent and asks for the room list, and Update pumps
 * the client's event queue so every handler runs on Unity's main thread. A "rooms_info" extension
 * reply rebuilds RoomsList, enables joining, then either runs a QuickPlay that was requested too
 * early or tries to rejoin the room saved in PlayerPrefs. Joins go out as a "set_seat" extension
 * message, and isJoining blocks further join or create requests until a reply, an error callback
 * or onJoinRoom clears it. The PlayerPrefs keys last_room_id, last_seat_index, last_password and
 * PotentialDisconnecter carry an interrupted session over to the next launch.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;

public class JoinManager : MonoBehaviour 
{
	public OnlyForSubscribersPopupUI OnlyForSubscribersPopupUI;
	public ErrorMessagePopupUGUI ErrorPopup;
	/// <summary>
	/// Set by the first Awake; a later instance destroys its GameObject, but Unity defers Destroy
	/// to the end of the frame, so the rest of that Awake still runs.
	/// </summary>
	public static JoinManager Instance { get; set; }
	/// <summary>
	/// Static, so it survives the scene load that OnJoinRoom starts for a game room.
	/// </summary>
	public static RoomData LastJoinedRoomData { get; set; }
	/// <summary>
	/// Keyed by room id. SortRoomList replaces the dictionary rather than reordering it, so a
	/// reference taken earlier keeps the old order and contents.
	/// </summary>
	public Dictionary<int, RoomData> RoomsList { get; set; }
	/// <summary>
	/// Becomes true after the first rooms_info reply is parsed; no code here sets it back to false.
	/// </summary>
	public bool CanJoinGames { get { return canJoinGames; } }
	public event Action OnRoomsReceived;
	public event Action OnScoresUpdated;
	public event RoomAction OnRoomDeleted;
	public event RoomDataAction OnRoomCreated;
	public event RoomDataAction OnRoomDataChanged;
	public event Action<string> OnJoinFailed;
	public event Action<string> OnCreateFailed;
	private bool isJoining;
	private bool canJoinGames;
	/// <summary>
	/// Set when QuickPlay is called before any room data exists; ParseRooms consumes it and reruns
	/// QuickPlay.
	/// </summary>
	private bool tryToJoinBeforeOnJoinRoomIsDone;
	/// <summary>
	/// Rooms whose Play Now seat request failed; isRoomForPlayNow rejects them, and nothing here
	/// clears the list.
	/// </summary>
	private List<int> playNowFailedRoomIds = new List<int>();
	/// <summary>
	/// While true, a failed set_seat_done retries QuickPlay instead of showing an error popup.
	/// </summary>
	private bool isSeatingForPlayNow;
	/// <summary>
	/// Update counts sortingWaitingTime down and re-sorts at most once per this many seconds, and
	/// only while sortNeeded is set.
	/// </summary>
	private float SortingWaitThreshHold = 10f;
	private float sortingWaitingTime;
	private bool sortNeeded;
	private int playNowJoiningRoomId;

	// for testing joining
	public string testPassword;
	public string testServerID;
	public int testRoomID;

	public delegate void RoomAction(Room room);
	public delegate void RoomDataAction(RoomData roomData);

	#region Unity
	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
		}
		else
		{
			Destroy(gameObject);
		}
		RoomsList = new Dictionary<int, RoomData>();
		RegisterSFSSceneCallbacks();
		// The reply arrives as onRoomListUpdate, which enters the lobby; the lobby's onJoinRoom
		// then requests rooms_info.
		Singleton<SmartFox>.Instance.client.GetRoomList ();
		sortingWaitingTime = SortingWaitThreshHold;
	}

	/// <summary>
	/// Shows a waiting popup when the previous session set PotentialDisconnecter and did not reset
	/// it; AutoJoinLastPlayedRoom later turns that popup into an error if the rejoin fails.
	/// </summary>
	void Start()
	{
		if (PlayerPrefs.GetInt("PotentialDisconnecter") == 1) //Show message only player did not quit properly
		{
			PlayerPrefs.SetInt("PotentialDisconnecter", 0);
			if (PlayerPrefs.GetInt("JoinThroughLink") == 1)
			{
				PlayerPrefs.SetInt("JoinThroughLink", 0);
				ErrorPopup.PopError("Please wait", "Searching for friend's room", ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.WAIT_SEARCHING_FOR_FRIEND_ROOM);
			}
			else
			{
				// With no saved value this falls back to midnight today. Example: last launch 10
				// minutes ago gives diff 10 < 15 and shows the popup; a saved time later than now
				// fails the Compare check.
				string prevLaunchTimeString = PlayerPrefs.GetString("last_launch", DateTime.Today.ToString());
				DateTime prevLaunchTime = DateTime.Parse(prevLaunchTimeString);
				DateTime currentTime = DateTime.Now;
				PlayerPrefs.SetString("last_launch", System.DateTime.Now.ToString());
				TimeSpan diff = currentTime - prevLaunchTime;
				if (DateTime.Compare(prevLaunchTime, currentTime) < 0 && diff.TotalMinutes < 15)
					ErrorPopup.PopError("Please wait", "Searching for the room you were playing in", ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.WAIT_SEARCHING_FOR_PREVIOUS_ROOM);
			}
		}
		// Any saved room id shows the same popup, whether or not the flag above was set.
		if (PlayerPrefs.GetInt("last_room_id", 0) != 0)
			ErrorPopup.PopError("Please wait", "Searching for the room you were playing in", ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.WAIT_SEARCHING_FOR_PREVIOUS_ROOM);
	}

	void Update()
	{
		// Every SFS callback in this class fires from inside this call, so each one runs here in
		// Update.
		Singleton<SmartFox>.Instance.client.ProcessEventQueue();

		if (sortingWaitingTime < 0 && sortNeeded)
		{
			sortNeeded = false;
			sortingWaitingTime = SortingWaitThreshHold;
			
			SortRoomList();
		}
		// Keeps decreasing below zero while no sort is pending, so the next request sorts on the
		// very next frame.
		sortingWaitingTime -= Time.deltaTime;
	}

	void OnDestroy()
	{
		UnregisterSFSSceneCallbacks();
	}
	#endregion

	#region Private Methods
	/// <summary>
	/// Pairs each key with the value at the same position in roomInfoObj. Rooms the client doesn't
	/// know are skipped, but i still advances so later keys stay matched to their values. The list
	/// is cleared first so rooms missing from the reply drop out.
	/// </summary>
	void ParseRooms(JsonData roomInfoObj)
	{
		RoomsList.Clear();
		int i = 0;
		foreach (string roomName in roomInfoObj.Keys)
		{
			Room sfsRoom = Singleton<SmartFox>.Instance.client.GetRoomByName(roomName);
			if (sfsRoom != null)
			{
				RoomData roomData = new RoomData(sfsRoom, roomInfoObj[i]);
				RoomsList[roomData.id] = roomData;
			}
			i++;
		}
		Debug.Log(RoomsList.Count + " Rooms Were receieved");
		SortRoomList();
		canJoinGames = true;
		// A pending QuickPlay takes priority over rejoining the last room; only one of them runs.
		if (tryToJoinBeforeOnJoinRoomIsDone)
		{
			tryToJoinBeforeOnJoinRoomIsDone = false;
			QuickPlay();
		}
		else
		{
			AutoJoinLastPlayedRoom(true);
		}
	}

	void SortRoomList()
	{
		// The order comes from RoomListComparer. Rebuilding with ToDictionary relies on the new
		// dictionary enumerating in insertion order, which GetRoom(index) and the UI lists depend
		// on.
		RoomsList = RoomsList.OrderBy(i => i.Value, new RoomListComparer()).ToDictionary(i => i.Key, i => i.Value);
	}

	/// <summary>
	/// Each entry is an array [roomId, team1Score, team2Score]. Ids not in RoomsList are ignored,
	/// and OnScoresUpdated fires once after the whole batch.
	/// </summary>
	void UpdateScores(JsonData roomsScores)
	{
		for (int i = 0; i < roomsScores.Count; i++)
		{
			JsonData roomScore = roomsScores[i];
			int roomId = (int)roomScore[0];
			if (RoomsList.ContainsKey(roomId))
			{
				RoomData roomData = RoomsList[roomId];
				roomData.team1Score = (int)roomScore[1];
				roomData.team2Score = (int)roomScore[2];
			}
		}
		if (OnScoresUpdated != null)
		{
			OnScoresUpdated();
		}
	}

	/// <summary>
	/// Case-insensitive linear scan over the known rooms only.
	/// </summary>
	public bool CheckRoomNameAvailability(string roomName)
	{
		foreach (var kvp in RoomsList)
		{
			RoomData roomData = kvp.Value;
			if (roomData.name.ToLower() == roomName.ToLower())
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The base rank is room variable "r", which CreateRoom sets as the rank limit, or else
	/// "rServer". The double-then-int cast reads the variable as a double before truncating. The
	/// base is then lowered to the lowest nonzero rank of a seated player. Example: r = 5 and
	/// player ranks 0,4,6,0 give 4, so users of rank 4 or 5 qualify and 3 or 6 do not.
	/// </summary>
	private bool CheckRoomRankForPlayNow(RoomData roomData)
	{
		int rank = 0;
		Room room = Singleton<SmartFox>.Instance.client.GetRoom(roomData.id);
		if (room == null)
		{
			return false;
		}
		if (room.GetVariable("r") != null)
		{
			rank = (int) (double) room.GetVariable("r");
		}
		else if (room.GetVariable("rServer") != null)
		{
			rank = (int) (double) room.GetVariable("rServer");
		}
		for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
		{
			int humanRank = roomData.playerRanks[i];
			if (humanRank != 0)
			{
				rank = Math.Min(rank, roomData.playerRanks[i]);
			}
		}
		int userRank = KUtil.GetRankInt(UserInfo.Rank);
		return (userRank == rank || userRank - 1 == rank);
	}

	/// <summary>
	/// Per-room scratch data that QuickPlay sorts to pick a room and a seat.
	/// </summary>
	private class TempRoomInfo
	{
		public Room room;
		public int freeSeatCount;
		public List<int> availableSeats;
		public int humanSeatCount;
	}

	/// <summary>
	/// Subscribers are only matched to cheating rooms and non-subscribers only to non-cheating
	/// ones; "new" players only get friendly rooms; password rooms are never chosen.
	/// </summary>
	private bool isRoomForPlayNow(RoomData roomData)
	{
		if (playNowFailedRoomIds.Contains(roomData.id))
		{
			return false;
		}
		if (roomData.isPasswordProtected())
		{
			return false;
		}
		if (UserInfo.Rank == "new" && !roomData.isFriendly())
		{
			return false;
		}
		if (!UserInfo.IsSubscribed() && roomData.isCheating())
		{
			return false;
		}
		if (UserInfo.IsSubscribed() && !roomData.isCheating())
		{
			return false;
		}
		if (!CheckRoomRankForPlayNow(roomData))
		{
			return false;
		}
		return roomData.HasFreeSeat();
	}

	/// <summary>
	/// Index is the position in the current sort order. It builds a new list on each call, and an
	/// index out of range throws.
	/// </summary>
	public RoomData GetRoom(int index)
	{
		return RoomsList.Values.ToList() [index];
	}

	#endregion

	#region Public Methods
	/// <summary>
	/// Appends a random number from 0 to 999 to the localized "Quick Room" text and keeps drawing
	/// until no known room has that name.
	/// </summary>
	private string GetQuickPlayRoomName()
	{
		System.Random random = new System.Random();
		while (true)
		{
			string roomName = LocalizationText.GetText("Quick Room") + " " + random.Next(1000);
			if (CheckRoomNameAvailability(roomName))
			{
				return roomName;
			}
		}
	}

	public void QuickPlay()
	{
		// Play Now never uses a password, so a saved one must not be replayed on rejoin.
		PlayerPrefs.DeleteKey("last_password");
		KUtil.TrackEvent("Menu", "PlayNowClicked", String.Empty, 0);

		bool structureIsReady = canJoinGames;
		// Without this deferral, the room data would be cleared by the reply that arrives after a
		// cancel.
		if (!structureIsReady)// important becuase room structures will get cleared by receiving request after canceling
		{
			tryToJoinBeforeOnJoinRoomIsDone = true;
			return;
		}

		isSeatingForPlayNow = true;
		List<TempRoomInfo> candidateRoomInfos = new List<TempRoomInfo>();
		foreach (var kvp in RoomsList)
		{
			RoomData roomData = kvp.Value;
			Room room = Singleton<SmartFox>.Instance.client.GetRoom(roomData.id);
			if (room != null)
			{
				if (isRoomForPlayNow(roomData))
				{
					int freeSeatCount = 0;
					int humanSeatCount = 0;
					List<int> emptySeatIndexes = new List<int>();
					for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
					{
						if (roomData.playerFreeSeats[i])
						{
							freeSeatCount++;
							int isReplaceable = 0;
							if (room.GetVariable("pcs") != null)
							{
								// "pcs" is the eight-value string CreateRoom writes, four
								// seat-user flags followed by four replaceable flags, so i + 4
								// reads seat i's replaceable flag. "pcServer" holds only the
								// replaceable flags.
								isReplaceable = Convert.ToInt32(room.GetVariable("pcs").ToString().Split(",".ToCharArray())[i + 4]);
							}
							else if (room.GetVariable("pcServer") != null)
							{
								isReplaceable = Convert.ToInt32(room.GetVariable("pcServer").ToString().Split(",".ToCharArray())[i]);
							}
							if (isReplaceable != 0)
							{
								// Seat numbers are 1-based. Replaceable seats go to the end and
								// the others to the front, so availableSeats[0] is a
								// non-replaceable free seat whenever one exists.
								emptySeatIndexes.Add(i + 1);
							}
							else
							{
								humanSeatCount++;
								emptySeatIndexes.Insert(0, i + 1);
							}
						}
					}
					// A room whose free seats are all replaceable counts as having the maximum, so
					// it sorts after rooms with the same free count.
					if (humanSeatCount == 0)
					{
						humanSeatCount = KConstants.NUM_OF_PLAYERS;
					}
					if (freeSeatCount != 0)
					{
						TempRoomInfo candidateRoomInfo = new TempRoomInfo();
						candidateRoomInfo.room = room;
						candidateRoomInfo.freeSeatCount = freeSeatCount;
						candidateRoomInfo.availableSeats = emptySeatIndexes;
						candidateRoomInfo.humanSeatCount = humanSeatCount;
						candidateRoomInfos.Add(candidateRoomInfo);
					}
				}
			}
		}
		// Ascending sort: fewest free seats first, then fewest humanSeatCount. Example: a room
		// with 1 free seat comes before one with 3, so the fullest open room is tried first.
		candidateRoomInfos.Sort(delegate(TempRoomInfo room1, TempRoomInfo room2)
		{
			if (room2.freeSeatCount > room1.freeSeatCount)
			{
				return -1;
			}
			if (room2.freeSeatCount < room1.freeSeatCount)
			{
				return 1;
			}
			if (room2.humanSeatCount > room1.humanSeatCount)
			{
				return -1;
			}
			if (room2.humanSeatCount < room1.humanSeatCount)
			{
				return 1;
			}
			return 0;
		});
		if (candidateRoomInfos.Count == 0)
		{
			// Cleared so that a failure while creating this room doesn't trigger another Play Now
			// search.
			isSeatingForPlayNow = false;
			CreateRoom(GetQuickPlayRoomName(), string.Empty);
		}
		else
		{
			int roomId = candidateRoomInfos[0].room.GetId();
			playNowJoiningRoomId = roomId;
			JoinRoom(roomId, candidateRoomInfos[0].availableSeats[0], String.Empty, RoomsList[roomId]);
		}
	}

	/// <summary>
	/// Returns silently when a password room gets no password or a request is already pending. For
	/// any nonzero seatIndex roomData is dereferenced, so callers must pass it.
	/// </summary>
	public void JoinRoom(int roomId, int seatIndex, string password = "", RoomData roomData = null)
	{
		if (roomData != null && roomData.isPasswordProtected() && password == string.Empty)
		{
			Debug.LogError("Room is password protected");
			return;
		}
		if (isJoining)
		{
			return;
		}
		if (seatIndex != 0)
		{
			if (roomData.isCheating() && !KUtil.CheckUserSubscribed())
			{
				if (OnlyForSubscribersPopupUI != null)
					OnlyForSubscribersPopupUI.Popup();
				return; //User cannot join room if doesn't subscribed
			}
		}
        
		// Written before the server answers, so a crash or quit mid-join leaves the data that
		// Start and AutoJoinLastPlayedRoom use on the next launch.
		PlayerPrefs.SetInt("last_room_id", roomId);
		PlayerPrefs.SetInt("last_seat_index", seatIndex);
		PlayerPrefs.SetInt("PotentialDisconnecter", 1); //Player will get lost if leave at this point(if player didn't manually exit properly)
		isJoining = true;
		if (roomData != null)
		{
			Config.SetRoomInfo(new RoomInfo(roomData));
		}

		Config.SetSeatIndex(seatIndex);
		Dictionary<string, string> data = new Dictionary<string, string>() { {"seat", seatIndex.ToString()},
			{"roompwd", password}, {"v", CurrentBundleVersion.version} };
		// The answer comes back as a set_seat_done or wrong_password extension response, or as
		// onJoinRoom once the game room is entered.
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "set_seat", new Hashtable(data), "json", roomId);
	}

	/// <summary>
	/// Runs once on entering the lobby before room data arrives (flag false), and again from
	/// ParseRooms (flag true). If the room exists but isn't in RoomsList yet, the first call keeps
	/// the saved ids so the second can retry. A room the client doesn't know clears them at once.
	/// </summary>
	private void AutoJoinLastPlayedRoom(bool calledAfterRoomsInfoRecieved = false)
	{
		int lastRoomId = PlayerPrefs.GetInt("last_room_id", 0);
		int lastSeatIndex = PlayerPrefs.GetInt("last_seat_index", 0);
		if (lastRoomId != 0)
		{
			Room room = Singleton<SmartFox>.Instance.client.GetRoom(lastRoomId);
			if (room != null)
			{
				if (RoomsList.ContainsKey(lastRoomId))
				{
					// Auto join room user was in before exiting
					KUtil.TrackEvent("Menu", "Autojoin", String.Empty, 0);
					// Clearing the waiting state means later calls here no longer raise "Join room
					// error" over the join in progress.
					ErrorMessagePopupUGUI.state = ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.NO_ERROR;
					JoinRoom(lastRoomId, lastSeatIndex, PlayerPrefs.GetString("last_password", string.Empty), RoomsList[lastRoomId]);
				}
				else if (calledAfterRoomsInfoRecieved)
				{
					PlayerPrefs.DeleteKey("last_room_id");
					PlayerPrefs.DeleteKey("last_seat_index");
					if (ErrorMessageStateForWaitingToJoinRoomConditions())
						ErrorPopup.PopQuickError("Join room error");
				}
			}
			else
			{
				PlayerPrefs.SetInt("PotentialDisconnecter", 0);
				PlayerPrefs.DeleteKey("last_room_id");
				PlayerPrefs.DeleteKey("last_seat_index");
				if (ErrorMessageStateForWaitingToJoinRoomConditions())
					ErrorPopup.PopQuickError("Join room error");
			}
		}
		else if (ErrorMessageStateForWaitingToJoinRoomConditions())
		    ErrorPopup.PopQuickError("Join room error");
	}

	/// <summary>
	/// True only while one of the two waiting popups from Start is showing.
	/// </summary>
	private bool ErrorMessageStateForWaitingToJoinRoomConditions()
	{
		return ErrorMessagePopupUGUI.state == ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.WAIT_SEARCHING_FOR_FRIEND_ROOM || ErrorMessagePopupUGUI.state == ErrorMessagePopupUGUI.ERROR_MESSAGE_POPUP_STATE.WAIT_SEARCHING_FOR_PREVIOUS_ROOM;
	}

	/// <summary>
	/// By default the creator holds seat 1 and all seats are replaceable. playerCount counts seats
	/// that are user or replaceable. With the defaults on a four-seat table, pcs becomes
	/// "1,0,0,0,1,1,1,1", playerCount is 4 and AIPlayers is 0.
	/// </summary>
	public void CreateRoom(string name, string password, List<bool> seatsUsersConfig = null, List<bool> seatsReplaceableConfig = null, int rankLimit = 0, int aiTimeConst = 2, bool cheating = true, bool friendly = false)
	{
		if (isJoining)
		{
			return;
		}
		isJoining = true;
		if (name.Length == 0)
		{
			name = GetQuickPlayRoomName();
		}
		// Saved so an automatic rejoin after a disconnect can supply the password again.
		PlayerPrefs.SetString("last_password", password);
		if (seatsUsersConfig == null)
		{
			seatsUsersConfig = new List<bool> { true, false, false, false };
		}
		if (seatsReplaceableConfig == null)
		{
			seatsReplaceableConfig = new List<bool> { true, true, true, true };
		}
		int playerCount = 0;
		List<string> seatsConfigArray = new List<string>(8);
		List<string> seatsReplacableConfigArray = new List<string>(4);
		for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
		{
			if (seatsUsersConfig[i])
			{
				seatsConfigArray.Add("1");
			}
			else
			{
				seatsConfigArray.Add("0");
			}
			if (seatsReplaceableConfig[i])
			{
				seatsReplacableConfigArray.Add("1");
			}
			else
			{
				seatsReplacableConfigArray.Add("0");
			}
			if (seatsUsersConfig[i] || seatsReplaceableConfig[i])
			{
				playerCount++;
			}
		}
		seatsConfigArray.AddRange(seatsReplacableConfigArray);
		if (rankLimit == 0)
		{
			// Use player rank
			rankLimit = KUtil.GetRankInt(UserInfo.Rank);
		}

		// Bit 1 marks a cheating room, allowed only for subscribers; bit 2 marks a friendly room,
		// forced for "new" players. Example: a subscribed "new" player with cheating on gets type
		// 3. The same bits go into room variable "p" and into RoomInfo.
		int type = 0;
		if (UserInfo.IsSubscribed() && cheating)
		{
			type |= 1;
		}
		if (UserInfo.Rank == "new" || friendly)
		{
			type |= 2;
		}

		// The creator always takes seat 1; last_seat_index is saved to match below.
		Config.SetSeatIndex(1);
		RoomInfo roomInfo = new RoomInfo();
		roomInfo.SetName(name);
		roomInfo.SetCheating((type & 1) != 0);
		roomInfo.SetFriendly((type & 2) != 0);
		roomInfo.SetLocked(password != string.Empty);
		roomInfo.SetTimeout(aiTimeConst);
		Config.SetRoomInfo(roomInfo);

		ArrayList variables = new ArrayList();
		variables.Add(new RoomVariable("pcs", string.Join(",", seatsConfigArray.ToArray())));
		variables.Add(new RoomVariable("AIPlayers", KConstants.NUM_OF_PLAYERS - playerCount));
		variables.Add(new RoomVariable("v", CurrentBundleVersion.version));
		variables.Add(new RoomVariable("Timer",aiTimeConst));
		variables.Add(new RoomVariable("p", type));
		variables.Add(new RoomVariable("r", rankLimit));
		variables.Add(new RoomVariable("ORO", UserInfo.DBId)); // User real id.

		// About 60% of the time, one random advertisement item is attached as variable "b". This
		// only happens in non-cheating rooms and when the user has no active room theme.
		var roomsAds = Store.GetCategoryItems(CATEGORY_TYPE.ROOMS).Where(c => c.IsAdvertisement).ToList();
		StoreItem selectedRoomAd = roomsAds.Random();
		bool addAdsToRoom = UnityEngine.Random.value <= 0.6f;
		// random item at 60% of Joins
		if (selectedRoomAd != null && !roomInfo.IsCheating() && UserInfo.Invenotry.GetActiveRoomTheme() == null && addAdsToRoom )
		{
			variables.Add(new RoomVariable("b", selectedRoomAd.Id));
		}
		NewRoomDescriptor roomSetting = new NewRoomDescriptor(name, playerCount, true, 99999, variables,
		                                                      new NewRoomDescriptor.ExtensionDescriptor(
			Config.GetCurrentSFS().xtName, Config.GetCurrentSFS().xtScript), password);
		PlayerPrefs.SetInt("last_seat_index", 1);
		// A failure comes back through OnCreateRoomError, which clears isJoining.
		Singleton<SmartFox>.Instance.client.CreateRoom(roomSetting);
	}
	#endregion

	#region Private Sfs Callbacks
	/// <summary>
	/// SFSEvent events are static and outlive this object, so each handler added here must be
	/// removed in UnregisterSFSSceneCallbacks from OnDestroy.
	/// </summary>
	void RegisterSFSSceneCallbacks()
	{
		SmartFoxClientAPI.SFSEvent.onExtensionResponse += OnExtensionResponse;
		SmartFoxClientAPI.SFSEvent.onJoinRoom += OnJoinRoom;
		SmartFoxClientAPI.SFSEvent.onRoomDeleted += OnRoomRemoved;
		SmartFoxClientAPI.SFSEvent.onRoomListUpdate += OnRoomListUpdate;
		SmartFoxClientAPI.SFSEvent.onCreateRoomError += OnCreateRoomError;
		SmartFoxClientAPI.SFSEvent.onJoinRoomError += OnJoinRoomError;
	}

	void UnregisterSFSSceneCallbacks()
	{
		SmartFoxClientAPI.SFSEvent.onExtensionResponse -= OnExtensionResponse;
		SmartFoxClientAPI.SFSEvent.onJoinRoom -= OnJoinRoom;
		SmartFoxClientAPI.SFSEvent.onRoomDeleted -= OnRoomRemoved;
		SmartFoxClientAPI.SFSEvent.onRoomListUpdate -= OnRoomListUpdate;
		SmartFoxClientAPI.SFSEvent.onCreateRoomError -= OnCreateRoomError;
		SmartFoxClientAPI.SFSEvent.onJoinRoomError -= OnJoinRoomError;
	}

	/// <summary>
	/// Dispatches on the "_cmd" field of JSON replies; any other format or command is ignored.
	/// </summary>
	private void OnExtensionResponse(System.Object data, string type)
	{
		if (type == "json")
		{
			JsonData dataObj = (JsonData)data;
			string messageType = JSONUtil.Get(dataObj, "_cmd", string.Empty);
			JsonData roomInfoObj;
			string roomName;
			Room room;
			switch (messageType)
			{
				case "rooms_info":
					roomInfoObj = dataObj["roomInfoObj"];
					ParseRooms(roomInfoObj);
					if (OnRoomsReceived != null)
					{
						OnRoomsReceived();
					}
					break;
				// Adds or refreshes a single room and raises OnRoomCreated or OnRoomDataChanged.
				// It doesn't re-sort the list, and it ignores rooms unknown to the client.
				case "room_info":
					roomName = (string)dataObj["gn"];
					room = Singleton<SmartFox>.Instance.client.GetRoomByName(roomName);
					if (room != null)
					{
						int roomIid = room.GetId();
						if (RoomsList.ContainsKey(roomIid) == false)
						{
							RoomData roomDataItem = new RoomData(room, dataObj);
							RoomsList[roomIid] = roomDataItem;
							if (OnRoomCreated != null)
							{
								OnRoomCreated(roomDataItem);
							}
						}
						else
						{
							RoomsList[roomIid].RefreshRoomData(room, dataObj);
							if (OnRoomDataChanged != null)
							{
								OnRoomDataChanged(RoomsList[roomIid]);
							}
						}
					}
					break;
				case "gUS":
					UpdateScores(dataObj["a"]);
					break;
				// Every branch here produces an error message, so this reply is handled only as a
				// failed seat request.
				case "set_seat_done":
					isJoining = false;
					string error;
					switch ((string)dataObj["error"])
					{
						case "seat_is_already_taken":
							error = "Seat is already taken";
							break;
						case "you_have_been_kicked":
							error = "You have been kicked";
							Debug.Log("You have been kicked");
							break;
						case "you_have_been_banned_by_teammate":
							error = "You have been banned by teammate";
							Debug.Log("You have been banned by teammate");
							break;
						case "rank_too_low":
							error = "Your rank is too low";
							break;
						default:
							error = "Join room error";
							break;
					}
					// Under Play Now, the failed room is excluded and the search reruns; once no
					// candidates remain, QuickPlay creates a room instead.
					if (isSeatingForPlayNow)
					{
						Debug.Log("Search for another room");
						playNowFailedRoomIds.Add(playNowJoiningRoomId);
						QuickPlay();
					}
					else
					{
						ErrorPopup.PopQuickError(error);
					}
					break;
				case "wrong_password":
					isJoining = false;
					ErrorPopup.PopQuickError("Wrong Password.");
					break;
			}
		}
	}

	/// <summary>
	/// A lobby room triggers a rooms_info request plus an early rejoin attempt. A game room saves
	/// its id, keeps its data (or a stub with the active theme id) in LastJoinedRoomData, and loads
	/// the game.
	/// </summary>
	private void OnJoinRoom(Room room)
	{
		isJoining = false;
		if (!room.IsGame())
		{
			Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rooms_info", null, "json");
			UserInfo.Invenotry.TryToAssignAdItem();
			AutoJoinLastPlayedRoom();
		}
		else
		{
			PlayerPrefs.SetInt("last_room_id", room.GetId());
			if (RoomsList.ContainsKey(room.GetId()))
			{
				LastJoinedRoomData = RoomsList[room.GetId()];
			}
			else
			{
				LastJoinedRoomData = new RoomData()
				{
				themeId = UserInfo.Invenotry.GetActiveRoomThemeID(),
				};
			}
			ScreenManager.Instance.LoadGame();
		}
	}

	/// <summary>
	/// OnRoomDeleted fires even when the room was not in RoomsList.
	/// </summary>
	private void OnRoomRemoved(Room room)
	{
		if (room == null)
		{
			return;
		}
		if (RoomsList.ContainsKey(room.GetId()))
		{
			RoomsList.Remove(room.GetId());
		}
		if (OnRoomDeleted != null)
		{
			OnRoomDeleted(room);
		}
	}

	/// <summary>
	/// Already in the lobby means rerunning the lobby handling to refresh rooms. With no active
	/// room, or a game room, the client joins the default lobby room, whose onJoinRoom follows the
	/// same path.
	/// </summary>
	private void OnRoomListUpdate(Hashtable roomList)
	{
		Room currentActiveRoom = Singleton<SmartFox>.Instance.client.GetActiveRoom();
		if (currentActiveRoom != null && !currentActiveRoom.IsGame())
		{ // Im in the lobby
			OnJoinRoom(currentActiveRoom);
		}
		else
		{
			Singleton<SmartFox>.Instance.client.JoinRoom(Config.GetCurrentSFS().defaultRoomName);
		}
	}

	private void OnJoinRoomError(string error)
	{
		isJoining = false;
		if (OnJoinFailed != null)
		{
			OnJoinFailed(error);
		}
	}

	/// <summary>
	/// Only the bad-words message is told apart; every other server error is reported as a
	/// duplicate name.
	/// </summary>
	private void OnCreateRoomError(string error)
	{
		if (error == "Room name contains bad words!")
		{
			error = "Bad room name";
		}
		else
		{
			error = "Room with this name exists";
		}
		isJoining = false;
		if (OnCreateFailed != null)
		{
			OnCreateFailed(error);
		}
	}
	#endregion
	/// <summary>
	/// Inspector context-menu helper that mimics an invite link by writing the PlayerPrefs that
	/// Start and AutoJoinLastPlayedRoom read. An empty server id falls back to the current one.
	/// </summary>
	[ContextMenu("TestJoinRoom")]
	public void TestJoinRoom (){
		if (string.IsNullOrEmpty( testServerID))
			testServerID = Config.GetCurrentServerId();

		PlayerPrefs.SetInt("last_room_id" , testRoomID);
		PlayerPrefs.SetInt("last_seat_index" , 0);
		PlayerPrefs.SetString("last_password" , testPassword);
		Config.SetCurrentServerId(testServerID);
		PlayerPrefs.SetInt("JoinThroughLink", 1);
		PlayerPrefs.SetInt("PotentialDisconnecter" , 1);
		Config.autoConnectFromLinkInvite = true;
		// In these two startup scenes nothing more is done; elsewhere the client disconnects and
		// the login scene is loaded so the saved values are used on reconnect.
		if (SceneManager.GetActiveScene ().name == "-1 Intilaizer" || SceneManager.GetActiveScene().name == "00 Fetch Servers")
		{
		

		} 
		else 
		{
			Singleton<SmartFox>.Instance.client.Disconnect ();
						GoogleAnalyticsV4.getInstance().LogScreen("02 Login");
			SceneManager.LoadScene("02 Login");
		}

 



	} // end test
}
