/*
 * Runs the in-game table screen for a four-seat card game over a SmartFox connection. Start wires
 * the scene and the shared GameModel to each Player and to the button singletons, then subscribes
 * to SmartFox events. From then on the server drives nearly everything through
 * OnExtensionResponse. Its "d" command rebuilds game and player state in one pass, seat by seat,
 * and then updates buttons, boards, scores and sounds. playersRotated maps a table position to a
 * Player view according to the local seat. Every call to getPlayerByIndex therefore depends on
 * initGameComponents having run after the seat was set.
 */
using UnityEngine;
using System.Collections;
using System;
using SmartFoxClientAPI;
using SmartFoxClientAPI.Data;
using System.Collections.Generic;
using Random = System.Random;
using SmartFoxClientAPI.Requests;
using UnityEngine.UI;
using LitJson;
using TMPro;
using System.Linq;
using Stores;
using Stores.Requests;
using Stores.Error;
using DG.Tweening;

public class KGame : MonoBehaviour
{
    /// <summary>
    /// Filled by showWinner from room user variables, keyed by user name, for the end-game popup to
    /// read. Start clears both because they are static and would otherwise outlive the scene.
    /// </summary>
    public static Dictionary<string, string> playersRankObj = new Dictionary<string, string>();
    public static Dictionary<string, int> playersScoreObj = new Dictionary<string, int>();
    public SpriteRenderer floorCard;
    public Player[] players;
    public SpriteRenderer[] eatingCardsSprites;
    public GameObject[] EatingCount1;
    public GameObject[] EatingCount2;
    public GameObject[] EatingCount3;
    public GameObject[] EatingCount4;
    /// <summary>
    /// Table-position view of players: entry i-1 is the Player drawn at position i relative to the
    /// local seat. Start fills it in scene order and initGameComponents rotates it.
    /// </summary>
    Player[] playersRotated = new Player[KConstants.NUM_OF_PLAYERS];
    private Vector3 originalPlayingCardsPosition;
    /// <summary>
    /// Resting local position and Euler rotation of each of the four trick cards, captured in Start
    /// so resetPlayedCards can put them back after the eating animation moves them.
    /// </summary>
    Vector3[] originalEatingCardsTransformsPositions = new Vector3[4];
    Vector3[] originalEatingCardsTransformsRotations = new Vector3[4];
    public TextMeshProUGUI[] scoreTexts;
    /// <summary>
    /// Team 1 and team 2 score labels, chosen from scoreTexts in initGameComponents so the local
    /// team's score always lands in scoreTexts[0].
    /// </summary>
    TextMeshProUGUI[] teamScores = new TextMeshProUGUI[2];
    public TabNewPlayer TabNewPlayer;
    public GameObject loadingIndicator;
    public Image CustomBackground;
    /// <summary>
    /// Background sprite in place before a room theme image was loaded; it stays null when no theme
    /// was applied, and then OnUserLeaveRoom restores nothing.
    /// </summary>
    private Sprite defaultTheme;
    private int originalOwnerId;

    SmartFoxClient sfs;

    
    /// <summary>
    /// Starts true so the first JSON extension response switches the loading indicator off and
    /// shows the players.
    /// </summary>
    private bool isRoomStillLoading = true;
    /// <summary>
    /// Seat choice tracked for the spectator toggle: -1 and 0 alternate in doPlayerToWatcher, and
    /// -1 disables every sit-here button.
    /// </summary>
    private int selectedSeatInt;
    /// <summary>
    /// The currently running trick-collection tween; IsEatingAnimationActive checks it so a new
    /// collection does not start while one plays.
    /// </summary>
    private Sequence animateEatingTween;
    /// <summary>
    /// Millisecond timestamp of each user's entry into the room, keyed by user name and removed on
    /// leave.
    /// </summary>
    Dictionary<string, long> playersJoinTimestamp = new Dictionary<string, long>();

    public static KGame Instance;

    /// <summary>
    /// Hint texts indexed by the server's 1-based "uLimits" codes, so code 1 selects the first
    /// entry.
    /// </summary>
    string[] playerHints = {
        "Play against different team",
        "Play with a different teammate",
        "Play against players of your rank or higher",
        "Play with a teammate of your rank",
        "Play a whole qahwa from the beginning to the end",
        "Play in free play mode"
    };
    List<int> playerHintsInt = new List<int>();

    /// <summary>
    /// Hand size of the bottom-bar player seen in the previous "d" update; a larger count signals a
    /// fresh deal.
    /// </summary>
    private int lastCardCount = 0;

    /// <summary>
    /// Stays false until the bottom-bar hand has been seen at 8 cards; until then TweenEatingCount
    /// grows no markers.
    /// </summary>
    private bool startCardCounting = false;

	public GameModel game {get; set;}

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Sets up the scene, or leaves at once for the connecting screen if it has not been shown, in
    /// which case no callbacks are registered and no model is built. Otherwise it builds the
    /// GameModel, links it to each Player, records the trick cards' resting transforms, puts the
    /// card-back sprite on all 32 eating-count markers and hides them, resets the game and seat,
    /// and applies a room theme when the join data or the room variable "b" supplies one.
    /// </summary>
    private void Start()
    {
        this.sfs = Singleton<SmartFox>.Instance.client;

        playersRankObj.Clear();
        playersScoreObj.Clear();

        if (!Config.connectingShown)
        {
            ScreenManager.Instance.LoadConnecting();
            return;
        }

        this.RegisterSFSSceneCallbacks();

        this.game = new GameModel();

        // Identity mapping at first, so getPlayerByIndex works before any seat rotation has been
        // applied.
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            this.playersRotated[i - 1] = this.players[i - 1];
            this.getPlayerByIndex(i).setGame(this);
            this.getPlayerByIndex(i).setGameModel(this.game);
        }

        this.originalPlayingCardsPosition = this.eatingCardsSprites[0].transform.parent.localPosition;
        for (int i = 0; i < 4; i++)
        {
            this.originalEatingCardsTransformsPositions[i] = this.eatingCardsSprites[i].transform.localPosition;
            this.originalEatingCardsTransformsRotations[i] = this.eatingCardsSprites[i].transform.eulerAngles;
        }

        // The concatenation turns whatever GetCardBackDesign returns into the string key passed to
        // Card.GetCardSprite.
        string backDesign = "" + Config.GetCardBackDesign();
        for (int i = 0; i < 8; i++)
        {
            EatingCount1[i].transform.localScale = Vector3.zero;
            EatingCount1[i].GetComponent<SpriteRenderer>().sprite = Card.GetCardSprite(backDesign);
            EatingCount2[i].GetComponent<SpriteRenderer>().sprite = Card.GetCardSprite(backDesign);
            EatingCount3[i].GetComponent<SpriteRenderer>().sprite = Card.GetCardSprite(backDesign);
            EatingCount4[i].GetComponent<SpriteRenderer>().sprite = Card.GetCardSprite(backDesign);
        }
        for (int i = 0; i < 8; i++)
        {
            EatingCount1[i].transform.localScale = Vector3.zero;
            EatingCount2[i].transform.localScale = Vector3.zero;
            EatingCount3[i].transform.localScale = Vector3.zero;
            EatingCount4[i].transform.localScale = Vector3.zero;
        }

        // initGame must come before setSeatIndex, because setSeatIndex's clearGameComponents
        // clears the button singletons that initGame links to this game.
        this.initGame();
        this.setSeatIndex(Config.GetSeatIndex());
        this.setSelectedSeatInt(Config.GetSeatIndex());

        // A theme id from the last join data takes priority over the room variable "b", which is
        // parsed as an int from its string form.
        var themeIdVar = Singleton<SmartFox>.Instance.client.GetActiveRoom().GetVariable("b");
        if (JoinManager.LastJoinedRoomData.HasTheme || themeIdVar != null)
        {
            var themeId = JoinManager.LastJoinedRoomData.HasTheme ? JoinManager.LastJoinedRoomData.themeId : int.Parse(themeIdVar.ToString());
            // The current sprite is kept before loading so the theme can be undone when the room
            // owner leaves.
            this.defaultTheme = CustomBackground.sprite;
            CustomBackground.LoadItemImage(themeId, ImageCacher.ImageType.InGameImage);
        }
    }

    void OnDestroy()
    {
        this.UnregisterSFSSceneCallbacks();
    }

    /// <summary>
    /// Puts the scene into its loading state, initialises each Player, links the game model to the
    /// bidding, catch, sawa and new-player panels, and shows the floor card as a hidden card back.
    /// </summary>
    void initGame()
    {
        this.SetIsRoomLoading(true);

        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
            this.getPlayerByIndex(i).init();

        BiddingButtons.Instance.setGameModel(this.game);

        CatchButtons.Instance.setGame(this);
        CatchButtons.Instance.setGameModel(this.game);
        CatchButtons.Instance.clear();

        SawaButtons.Instance.setGame(this);
        SawaButtons.Instance.setGameModel(this.game);
        SawaButtons.Instance.clear();

        ProjectButtons.Instance.UpdateProjectsButton(false);

        this.floorCard.sprite = Card.GetCardSprite(Config.GetCardBackDesign());
        this.floorCard.gameObject.SetActive(false);
        this.TabNewPlayer.SetGameModel(this.game);
    }
    
    /// <summary>
    /// Derives everything that depends on the local seat: the room's rank limit, team membership,
    /// which label shows which team score, and the rotation of Player views. Call it after
    /// game.setSeatIndex, because the team and rotation read the player id that the seat
    /// determines.
    /// </summary>
    void initGameComponents()
    {
        // Rank limit comes from room variable "r", then "rServer", and is 0 if neither exists; the
        // values arrive as doubles and are cast to int.
        var rankVar = 0;
        SmartFoxClientAPI.Data.Room room = Singleton<SmartFox>.Instance.client.GetActiveRoom();
        if (room.GetVariable("r") != null)
        {
            rankVar = (int)(double)room.GetVariable("r");
        }
        else if(room.GetVariable("rServer") != null)
        {
            rankVar = (int)(double)room.GetVariable("rServer");
        }
        
        this.game.SetRankLimit(rankVar);
        
        // Seats 1 and 3 form team 1 and seats 2 and 4 form team 2; spectators are counted as team
        // 1.
        if(this.game.getMyPlayerID() == 1 || this.game.getMyPlayerID() == 3 || this.game.isSpectator())
        {
            this.game.setMyTeamID(1);
            this.game.setOpponentTeamID(2);
        }
        else
        {
            this.game.setMyTeamID(2);
            this.game.setOpponentTeamID(1);
        }

        for (int i = 0; i < 2; i++)
        {
            // With team 1, i=0 gives j=(0-1+1)%2=0 and i=1 gives 1, so labels keep their order;
            // with team 2, i=0 gives (0-0+1)%2=1 and i=1 gives 0, so the team 2 score lands in
            // scoreTexts[0] and the own team reads first either way.
            int j = (i - (this.game.getMyTeamID() % 2) + 1) % 2;
            this.teamScores[i] = this.scoreTexts[j];
        }
        

        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            // Position i now shows the Player chosen by getRotatedPlayerIndex; setIndex tells that
            // Player which position it occupies.
            this.playersRotated[i-1] = this.players[this.game.getRotatedPlayerIndex(i) -1];
            this.playersRotated[i - 1].setIndex(i);
            this.playersRotated[i-1].init(this.game.getMyPlayerID());
        }
    }

    /// <summary>
    /// Returns the table to an empty state: hidden floor card, blank team scores, each Player
    /// cleared, the model cleared, every button panel cleared, the new-player tab hidden and the
    /// trick cards reset and hidden. It writes to teamScores, so initGameComponents must have
    /// filled those first.
    /// </summary>
    void clearGameComponents()
    {
        this.floorCard.sprite = Card.GetCardSprite(Config.GetCardBackDesign());
        this.floorCard.gameObject.SetActive(false);
        for (int i = 0; i <= 1; i++)
            this.teamScores[i].text = string.Empty;

        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            this.getPlayerByIndex(i).clear();
        }

        this.game.clear();

        BiddingButtons.Instance.clear();

        CatchButtons.Instance.clear();

        SawaButtons.Instance.clear();

        this.TabNewPlayer.Hide();

        resetPlayedCards(true);
    }
    
    /// <summary>
    /// Each handler added here is removed in UnregisterSFSSceneCallbacks, called from OnDestroy;
    /// since SFSEvent handlers are static events, an unremoved handler would keep calling into a
    /// destroyed scene.
    /// </summary>
    void RegisterSFSSceneCallbacks()
    {
        SFSEvent.onExtensionResponse += OnExtensionResponse;
        SFSEvent.onLogout += OnLogout;
        SFSEvent.onConnectionLost += OnConnectionLost;
        SFSEvent.onUserEnterRoom += OnUserEnterRoom;
        SFSEvent.onUserLeaveRoom += OnUserLeaveRoom;
        SFSEvent.onPublicMessage += OnPublicMessage;
        SFSEvent.onRoomDeleted += OnRoomDeleted;
        SFSEvent.onPlayerSwitched += OnPlayerSwitched;
    }

    void UnregisterSFSSceneCallbacks()
    {
        SFSEvent.onExtensionResponse -= OnExtensionResponse;
        SFSEvent.onLogout -= OnLogout;
        SFSEvent.onConnectionLost -= OnConnectionLost;
        SFSEvent.onUserEnterRoom -= OnUserEnterRoom;
        SFSEvent.onUserLeaveRoom -= OnUserLeaveRoom;
        SFSEvent.onPublicMessage -= OnPublicMessage;
        SFSEvent.onRoomDeleted -= OnRoomDeleted;
        SFSEvent.onPlayerSwitched -= OnPlayerSwitched;
    }

    /// <summary>
    /// A seat switch closes any open popup and moves the model to seat 0 without rebuilding the
    /// seat-dependent components.
    /// </summary>
    private void OnPlayerSwitched(bool success, int newId, Room room)
    {
        if (Popup.Instance.IsShown())
        {
            Popup.Hide();
        }

        if (MessagePopupUGUI.Instance.IsShown())
        {
            MessagePopupUGUI.Instance.Close();
        }

        this.game.setSeatIndex(0);
    }

    private void OnPublicMessage(string message, User sender, int roomId)
    {
    }

    void OnApplicationQuit()
    {
        if (sfs.IsConnected())
            sfs.Disconnect();
    }
    
    void OnRoomDeleted(Room room)
    {
        doExitGame();
    }

    void OnLogout()
    {
        this.ShowDisconnected("You are logged out");
    }

    void OnConnectionLost()
    {
        // Turning auto-connect off before showing the disconnected screen applies only to a lost
        // connection, not to logout.
        Config.autoconnect = false;
        this.ShowDisconnected("Connection Lost");
    }
    
    void ShowDisconnected(string reason)
    {
        Config.disconnectReason = reason;
        ScreenManager.Instance.LoadDisconnected();
    }
    
    /// <summary>
    /// Records the join time for GetPlayerTimeInGameInMilliseconds; Dictionary.Add needs the name
    /// not to be present yet, which holds while OnUserLeaveRoom removes each leaver. The Player
    /// whose server id matches the newcomer also gets its user box refreshed.
    /// </summary>
    void OnUserEnterRoom(int roomId, User user)
    {
        this.playersJoinTimestamp.Add(user.GetName(), KUtil.GetCurrentTimestampInMilliseconds());
        var playerWhoJoined = this.players.Where(p => p.getIntId() == user.GetId()).FirstOrDefault();
        if (playerWhoJoined != null)
        {
            playerWhoJoined.userbox.Refresh();
        }
    }

    void OnUserLeaveRoom(int roomId, int userId, string userName)
    {
        this.playersJoinTimestamp.Remove(userName);
        // The room owner id is stored as a double in "ROIdServer", with -1 as the default; if the
        // owner leaves and a theme had been applied, the saved default background returns.
        var ownerId = (int)Singleton<SmartFox>.Instance.client.GetActiveRoom().GetVariable<double>("ROIdServer", -1d);
        if (ownerId == userId && this.defaultTheme != null)
        {
            CustomBackground.sprite = this.defaultTheme;
        }
    }

    public void ResetCardFlipAnimation()
    {
        for (int i = 0; i < players.Length; i++)
            this.players[i].userbox.ResetFlipCards();
    }

    /// <summary>
    /// For a seated player, checks the Player at offset 2 from the local seat via
    /// getNextPlayerIndex. If it is waiting for approval, the user whose name equals the
    /// "p{index}fni" field is found in the room and shown in the new-player tab with name, badge
    /// (default "beginner"), score (default 10000) and the "p{index}ft" timer. In every other case
    /// the tab is hidden.
    /// </summary>
    private void CheckApproval(JsonData responseData)
    {
        if (!this.game.isSpectator())
        {
            Player temp = getPlayerByIndex(this.game.getNextPlayerIndex(this.game.getMyPlayerID(), 2));
            var pfni = JSONUtil.Get(responseData, "p" + temp.getIndex() + "fni", 0).ToString();
            if (temp.GetFreeStatus() == FREE_STATUS.WAITING_NOT_APPROVED)
            {
                User player = null;
                foreach (DictionaryEntry pair in this.sfs.GetActiveRoom().GetUserList())
                {
                    User p = (User)pair.Value;

                    if (p.GetName() == pfni)
                    {
                        player = p;
                        break;
                    }
                }

                // If no room user has that name, the method returns and the tab keeps whatever
                // state it had.
                if (player == null)
                    return;

                this.TabNewPlayer.SetPlayerName((player.GetVariable("n")).ToString());
                this.TabNewPlayer.SetPlayerRank(player.GetVariable<string>("badge", "beginner"), (int)player.GetVariable<double>("score", 10000));
                this.TabNewPlayer.Show();
                this.TabNewPlayer.SetTurnTimer(JSONUtil.Get(responseData, "p" + temp.getIndex() + "ft", 0));
            }
            else
            {
                this.TabNewPlayer.Hide();
            }
        }
        else
        {
            this.TabNewPlayer.Hide();
        }
    }

    /// <summary>
    /// Dispatches server JSON commands by "_cmd". Many commands are accepted and ignored here. "d"
    /// is the full state snapshot and rebuilds everything for each seat in turn, then refreshes the
    /// shared panels. The order within "d" matters: animateEating compares the incoming cards with
    /// each Player's current card, so it must run before setCard overwrites them.
    /// </summary>
    void OnExtensionResponse(System.Object data, String type)
    {
        if (type == "json")
        {
            // Any JSON response, whatever its command, ends the loading state the first time.
            if (this.isRoomStillLoading && this.players.Count() == KConstants.NUM_OF_PLAYERS)
                this.SetIsRoomLoading(false);

            JsonData responseData = (JsonData)data;
            string cmd = JSONUtil.Get(responseData, "_cmd", string.Empty);
            switch (cmd)
            {
                case "room_info": case "rooms_info": break;
                case "set_seat_done": break;
                case "pubm": break;
                case "mprivm": break;

                case "win": case "tie":
                    this.showWinner(responseData);
                    Debug.Log("End of Game");
                    // Both the game end and the round end push the current points to the progress
                    // manager, passing the game's friendly flag.
                    Singleton<ProgressManager>.Instance.updateScore(UserInfo.Points, this.game.isFriendly());
                    break;

                case "qt":
                    break;

                case "getUpdatedScores": case "get_all_users": break;

                case "spectator_switched":
                    break;

                case "cpwd": case "kick_user":
                    ScreenManager.Instance.LoadMenu();
                    break;

                case "uk": break;

                // Round end: collect the last trick if still on the table, reset flipped cards,
                // show the round board, and hide every eating-count marker at once rather than
                // through a tween.
                case "rb":
                    this.animateEating(responseData);
                    this.ResetCardFlipAnimation();
                    RoundBoardPopup.Instance.Popup(responseData, this.game);
                    Debug.Log("End of Round");
                    Singleton<ProgressManager>.Instance.updateScore(UserInfo.Points, this.game.isFriendly());

                    for (int i = 0; i < 8; i++)
                    {
                        EatingCount1[i].transform.localScale = Vector3.zero;
                        EatingCount2[i].transform.localScale = Vector3.zero;
                        EatingCount3[i].transform.localScale = Vector3.zero;
                        EatingCount4[i].transform.localScale = Vector3.zero;
                    }
                    break;
                
                case "rpbg": case "ruCount":
                    break;

                case "privm":
                    break;

                case "rclosed": case "ukicked":
                    break;

                case "rs":
                    break;

                case "changed_name":
                    break;

                // Seat-switch result: both listed errors set auto-play-now, show a toast and leave
                // to the menu. Any other result applies the returned seat, with a missing "seat"
                // read as seat 0, and rebuilds the seat-dependent components.
                case "swsd":
                    string error = JSONUtil.Get(responseData, "error", string.Empty);
                    if (error == "seat_is_already_taken" || error == "you_have_been_banned_by_teammate")
                    {
                        Config.autoClickPlayNow = true;

                        KUtil.TrackEvent("Game", "ExitWithoutForfeitingWindowAfterTeamMateDidntApprove", string.Empty, 0);

                        if (error == "seat_is_already_taken")
                        {
                            Toast.Instance.Show("Seat is already taken", false);
                        }
                        else
                        {
                            Toast.Instance.Show("You have been banned by teammate", false);
                        }

                        this.doExitGame();
                    }
                    else
                    {
                        int temp = JSONUtil.Get(responseData, "seat", -1);
                        if (temp == -1)
                            temp = 0;
                        this.game.setSeatIndex(temp);
                        this.initGameComponents();
                        BiddingButtons.Instance.clear();

                        CatchButtons.Instance.clear();

                        SawaButtons.Instance.clear();
                        this.TabNewPlayer.Hide();
                    }
                    break;

                case "uLimits":
                    // Each code is a 1-based index into playerHints and must lie in 1..6. Up to
                    // three tips are filled in; the tip objects are only switched on, not off, by
                    // this command.
                    playerHintsInt = JSONUtil.GetArray(responseData, "l", new List<int>());
                    if (playerHintsInt.Count > 0)
                    {
                        EndGamePopup.Instance.tipsContainer.SetActive(true);
                        if (playerHintsInt.Count == 1)
                        {
                            EndGamePopup.Instance.tip1.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip1.text = playerHints[playerHintsInt[0] - 1];
                        }
                        else if (playerHintsInt.Count == 2)
                        {
                            EndGamePopup.Instance.tip1.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip1.text = playerHints[playerHintsInt[0] - 1];

                            EndGamePopup.Instance.tip2.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip2.text = playerHints[playerHintsInt[1] - 1];
                        }
                        else if (playerHintsInt.Count == 3)
                        {
                            EndGamePopup.Instance.tip1.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip1.text = playerHints[playerHintsInt[0] - 1];

                            EndGamePopup.Instance.tip2.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip2.text = playerHints[playerHintsInt[1] - 1];

                            EndGamePopup.Instance.tip3.gameObject.SetActive(true);
                            EndGamePopup.Instance.tip3.text = playerHints[playerHintsInt[2] - 1];
                        }
                    }
                    else
                    {
                        EndGamePopup.Instance.tipsContainer.SetActive(false);
                    }
                    break;

                case "gPoints": break;

                case "dcb": 
                    break;

                case "gift": 
                    break;

                // Full game state. Mode, trump, flags and the bidding list "b" are read first.
                // Then each seat's name, played card, hand, projects, floor card, timers and
                // status are set. After that come floor card, suit, buttons, cheat and sawa
                // boards, team scores, sounds and popups.
                case "d":
                    this.game.setMover(JSONUtil.Get(responseData, "mover", 0));
                    this.game.setNextMover(JSONUtil.GetArray(responseData, "next_mover", new List<int>()));
                    this.game.setMode(JSONUtil.Get(responseData, "gm", string.Empty));
                    this.game.setExtraMode(JSONUtil.Get(responseData, "gem", string.Empty));
                    SUIT trumpSuit = SUIT.NONE;
                    // A missing "ts" reads as -1 and leaves the trump as SUIT.NONE.
                    int shouldBePositive = JSONUtil.Get(responseData, "ts", -1);
                    if (shouldBePositive != -1)
                    {
                        trumpSuit = SUITMethods.fromIntRepresentation(shouldBePositive);
                    }
                    this.game.setTrumpSuit(trumpSuit);

                    this.game.setHokomClose(JSONUtil.Get(responseData, "hc", false));
                    this.game.setGameStarted(JSONUtil.Get(responseData, "gs", false));
                    // "gp" is a bit field: bit 1 marks cheating and bit 2 friendly, so gp=3 sets
                    // both and gp=2 only friendly.
                    int flags = JSONUtil.Get(responseData, "gp", 0);
                    this.game.setGameCheating(((flags & 1) != 0));
                    this.game.setGameFriendly(((flags & 2) != 0));
                    this.game.setSawaAllowed(JSONUtil.Get(responseData, "sw", 0) != 0);
                    this.game.setSubscriberInCurrentRound(JSONUtil.Get(responseData, "si", 0) != 0);

                    int projectsCompareWinner = JSONUtil.Get(responseData, "cwc", 0);
                    List<int> bf = JSONUtil.GetArray(responseData, "b", new List<int>());
                    this.UpdatePlayerToWatcherButton(responseData);
                    Player tempPlayer;

                    // True when a trick collection is starting now or is already playing; the
                    // Players and the sawa button receive it below.
                    var isEating = this.animateEating(responseData);

                    // Counts the seats whose card field is non-zero, before any Player is updated;
                    // each setCard that reports a tween then raises it by one for the seats that
                    // follow.
                    int cardsPlayedInRound = 0;
                    for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                    {
                        if (JSONUtil.Get(responseData, "p" + i + "c", 0) != 0)
                        {
                            cardsPlayedInRound += 1;
                        }
                    }

                    for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                    {
                        tempPlayer = this.getPlayerByIndex(i);

                        string playerName = JSONUtil.Get(responseData, "p" + i + "n", string.Empty);

                        // The id field is read both as an int and as a string. A non-zero int
                        // names a room user, a non-empty string names an AI seat, and neither
                        // means the seat is empty and shows "Waiting For Player".
                        int playerIntId = JSONUtil.Get(responseData, "p" + i + "i", 0);
                        string playerStringId = JSONUtil.Get(responseData, "p" + i + "i", string.Empty);
                        bool playerExists = playerIntId != 0 || playerStringId != string.Empty;
                        tempPlayer.setIntId(playerIntId);

                        if (playerExists)
                        {
                            if (playerIntId != 0)
                            {
                                playerName = this.getPlayerName(playerIntId);
                            }
                            else
                            {
                                playerName = this.getPlayerName(playerStringId);
                            }
                        }
                        
                        tempPlayer.userbox.SetUsername(playerExists ? playerName : KUtil.Localize("Waiting For Player"));
                        

                        int player_card = JSONUtil.Get(responseData, "p" + i + "c", 0);
                        Card playerCard = null;
                        if (player_card != 0)
                        {
                            playerCard = Card.fromIntRepresentation(player_card);
                        }

                        bool shouldTween = tempPlayer.setCard(playerCard, cardsPlayedInRound, isEating);
                        if (shouldTween)
                            cardsPlayedInRound++;

                        List<Card> remaining_cards = KUtil.decodeCards(JSONUtil.GetArray(responseData, "p" + i + "cs", new List<int>()));
                        // Only the bottom-bar Player drives the eating counters. A hand larger
                        // than last time, for example 0 cards rising to 5 after a deal, shrinks
                        // all 32 markers to zero. Reaching exactly 8 cards turns counting on.
                        if (tempPlayer.isBottombar)
                        {
                            if (remaining_cards.Count > lastCardCount)
                            {
                                if (remaining_cards.Count == 8)
                                {
                                    startCardCounting = true;
                                }
                                for (int j = 0; j < 8; j++)
                                {
                                    EatingCount1[j].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutElastic);
                                    EatingCount2[j].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutElastic);
                                    EatingCount3[j].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutElastic);
                                    EatingCount4[j].transform.DOScale(Vector3.zero, 0.5f).SetEase(Ease.OutElastic);
                                }
                            }
                            lastCardCount = remaining_cards.Count;
                        }

                        tempPlayer.setCards(remaining_cards, -1);
                        List<string> playerProjects = JSONUtil.GetArray<string>(responseData, "p" + i + "ps", null);

                        // A seat is shown as dealer only when the bidding list "b" is non-empty
                        // and its "p{i}d" flag is set.
                        if (bf.Count() > 0 && JSONUtil.Get(responseData, "p" + i + "d", false))
                        {
                            tempPlayer.SetDealer(true);
                        }
                        else
                        {
                            tempPlayer.SetDealer(false);
                        }

                        tempPlayer.setProjects(playerProjects);

                        tempPlayer.setProjectCards(KUtil.decodeCards(JSONUtil.GetArray(responseData, "p" + i + "pc", new List<int>())), projectsCompareWinner);

                        int cardFloor = JSONUtil.Get(responseData, "p" + i + "fc", 0);
                        Card floorCardVar = null;
                        if (cardFloor != 0)
                        {
                            floorCardVar = Card.fromIntRepresentation(cardFloor);
                        }

                        tempPlayer.setFloorCard(floorCardVar);

                        tempPlayer.setTimerSecondsDefault(JSONUtil.Get(responseData, "tsd", 0));
                        tempPlayer.setGameMode(JSONUtil.Get(responseData, "rb", 0),
                                                this.game.getMode(), JSONUtil.Get(responseData, "hth", false),
                                                trumpSuit, this.game.getExtraMode(),
                                                JSONUtil.Get(responseData, "gmi", 0), this.game.isHokomClose());
                        tempPlayer.setTimer(bf, this.game.getMover(), this.game.getNextMover(), JSONUtil.Get(responseData, "to", false), JSONUtil.Get(responseData, "p" + i + "st", 0), JSONUtil.Get(responseData, "nms", 0));
                        
                        // Empty seats are forced to the "waiting" status and FREE, whatever the
                        // server sent for them.
                        tempPlayer.setStatus(playerExists ? JSONUtil.Get(responseData, "p" + i + "status", string.Empty) : "waiting");
                        //setting leave state
                        tempPlayer.SetFreeStatus(playerExists ? FREE_STATUSMethods.fromIntRepresentation(JSONUtil.Get(responseData, "p" + i + "f", 0)) : FREE_STATUS.FREE);
                        tempPlayer.setPossibleForfeiter(JSONUtil.Get(responseData, "p" + i + "pf", false));
                    }

                    this.CheckApproval(responseData);

                    if (JSONUtil.Get(responseData, "fcv", false))
                    {
                        // "fcv" controls visibility; when set, the face-up sprite for card "fc"
                        // replaces the card back.
                        this.floorCard.sprite = Card.GetCardSprite(Card.fromIntRepresentation(JSONUtil.Get(responseData, "fc", 0)).toStringRepresentation(false));
                        this.floorCard.gameObject.SetActive(true);
                    }
                    else
                        this.floorCard.gameObject.SetActive(false);

                    SUIT suit = SUIT.NONE;
                    string currentSuit = JSONUtil.Get(responseData, "current_suit", string.Empty);
                    if (currentSuit != string.Empty)
                        suit = SUITMethods.fromStringRepresentation(currentSuit);
                    this.game.setCurrentSuit(suit);

                    BiddingButtons.Instance.updateState(this.game.getMyPlayerID(),
                                             bf, JSONUtil.Get(responseData, "p" + this.game.getMyPlayerID() + "state", 0));

                    // The catch button is hidden whenever "b" is non-empty or "crcc" is true.
                    if (bf.Count() > 0 || JSONUtil.Get(responseData, "crcc", false))
                    {
                        CatchButtons.Instance.HideCatchButton();
                    }
                    else
                    {
                        CatchButtons.Instance.ShowCatchButton();
                    }

                    // The sawa button is enabled only when the "cwc" player is set (above 0) and
                    // sits on the other team.
                    if (projectsCompareWinner > 0 && this.game.getPlayerTeam(projectsCompareWinner) != this.game.getMyTeamID())
                    {
                        CatchButtons.Instance.EnableSawaButton();
                    }
                    else
                    {
                        CatchButtons.Instance.DisableSawaButton();
                    }

                    JsonData cheatCommand = JSONUtil.Get(responseData, "c", (JsonData)null);
                    string cheatMessage = null;
                    if (cheatCommand != null)
                    {
                        cheatMessage = JSONUtil.Get(cheatCommand, "ccm", (string)null);
                    }
                    // A cheat command whose "ccm" is "wrong_sawa" or "wrong_wrong_sawa" opens the
                    // sawa board; any other cheat command opens the cheating board; with none both
                    // are hidden.
                    if (cheatCommand != null && (cheatMessage == "wrong_sawa" || cheatMessage == "wrong_wrong_sawa"))
                    {
                        SawaButtons.Instance.ShowSawaBoard(cheatCommand, responseData);
                        CatchButtons.Instance.HideCheatingBoard();
                    }
                    else if (cheatCommand != null)
                    {
                        CatchButtons.Instance.showCheatingBoard(cheatCommand, responseData);
                        SawaButtons.Instance.HideSawaBoard();
                    }
                    else
                    {
                        CatchButtons.Instance.HideCheatingBoard();
                        SawaButtons.Instance.HideSawaBoard();
                    }

                    SawaButtons.Instance.updateSawaButton(isEating);
                    
                    this.setTeamsScore(JSONUtil.Get(responseData, "t1s", 0), JSONUtil.Get(responseData, "t2s", 0));

                    List<string> sounds = JSONUtil.GetArray(responseData, "snd", new List<string>());
                    // "card" sounds are always dropped here; "ika" is also dropped once the
                    // Players together hold 4 or fewer cards.
                    sounds.RemoveAll(x => x == "card");
                    if(this.players.SelectMany(p => p.getCards()).Count() <= 4 && sounds.Contains("ika"))
                    {
                        Debug.Log("___# ika sound was recieved in the last round and was removed by the client patch");
                        sounds.RemoveAll(x => x == "ika");
                    }
                    if (sounds.Count > 0)
                    {
                        SoundManager.Instance.PlaySounds(sounds);
                    }

                    // Popups
                    if ((this.game.isSpectator() == false) && (this.game.isReplacedOrSpectator() == false))
                    {
                        if (this.game.isMyPlayerNextMover())
                        {
                            ClickAnywherePopup.Instance.Popup();
                            if (GameplayTester.isTesting)
                            {
                                ClickAnywherePopup.Instance.OnOKClick();
                            }
                        }
                        else
                        {
                            ClickAnywherePopup.Instance.Close();
                        }

                        //hide the projects button for players who uded this function in the current round
                        if (this.game.getMyPlayerID() != -1 && bf.Count == 0 && this.game.getMover() != 0 && this.getPlayerByIndex(this.game.getMyPlayerID()).getProjects() == null)
                        {
                            ProjectButtons.Instance.UpdateProjectsButton(true);
                        }
                        else
                        {
                            ProjectButtons.Instance.UpdateProjectsButton(false);
                        }
                    }

                    // In hokom mode with the local seat as mover: if the Player at offset 2 shows
                    // a card visible to all, ika is set when the offset-1 Player shows no such
                    // card and "ec" contains the offset-2 card; gap is set when the offset-1 card
                    // is visible. Both flags are false otherwise.
                    if (this.game.isHokom() && this.game.isMyPlayerMover())
                    {
                        bool ika = false, gap = false;
                        int nextPlayerRightIndex = this.game.getNextPlayerIndex(this.game.getMyPlayerID(), 2);
                        Card nextRightPlayerCard = this.getPlayerByIndex(nextPlayerRightIndex).getCard();
                        if (nextRightPlayerCard != null && nextRightPlayerCard.isVisibleToAll())
                        {
                            int nextPlayerLeftIndex = this.game.getNextPlayerIndex(this.game.getMyPlayerID(), 1);
                            Card nextLeftPlayerCard = this.getPlayerByIndex(nextPlayerLeftIndex).getCard();
                            if (nextLeftPlayerCard == null || !nextLeftPlayerCard.isVisibleToAll())
                            {
                                if (JSONUtil.GetArray(responseData, "ec", new List<int>()).Contains(nextRightPlayerCard.toIntRepresentation()))
                                    ika = true;
                            }
                            else
                                gap = true;
                        }
                        this.game.setIka(ika);
                        this.game.setSaveHokomCardRule(gap);
                    }

                    this.showAllCards();

                    // Replaced and spectator flags are applied last, after the popup block above
                    // has read the previous values.
                    this.game.setReplacedOrSpectator(this, 
                        JSONUtil.Get(responseData, "replaced", false), JSONUtil.Get(responseData, "spectator", false));

                    break;

                default:
                    break;
			}
		}
	}

    private string getPlayerName(int id)
    {
        Room room = Singleton<SmartFox>.Instance.client.GetActiveRoom();
        if (room == null)
            return string.Empty;

        User user = room.GetUser(id);
        if (user == null || user.GetVariable("n") == null)
            return string.Empty;

        return (string)user.GetVariable("n");
    }

    /// <summary>
    /// Builds an AI display name from the digits after the first two characters, plus one, so an id
    /// whose remainder is "0" becomes "AI 1". A non-numeric remainder makes Convert.ToInt32 throw.
    /// </summary>
    private string getPlayerName(string id)
    {
        return "AI " + (Convert.ToInt32(id.Substring(2)) + 1);
    }

    /// <summary>
    /// Index is a 1-based table position, valid from 1 to NUM_OF_PLAYERS, resolved through the
    /// rotated array.
    /// </summary>
    public Player getPlayerByIndex(int index)
    {
        return this.playersRotated[index-1];
    }

    /// <summary>
    /// Returns the played card with the highest getValue for the current game. Only values above 0
    /// count, ties keep the earlier position, and null comes back when no card qualifies.
    /// </summary>
    public Card getRoundWinnerCard()
    {
        Card roundWinnerCard = null;
        int winnerCardValue = 0;
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            Card temp = this.getPlayerByIndex(i).getCard();
            if (temp != null)
            {
                int value = temp.getValue(this.game);
                if (value > winnerCardValue)
                {
                    winnerCardValue = value;
                    roundWinnerCard = temp;
                }
            }
        }
        return roundWinnerCard;
    }
    
    /// <summary>
    /// Matches by Equals against each position's current card; returns the 1-based position, or 0
    /// when no Player holds that card.
    /// </summary>
    public int getRoundWinnerIndexByWinnerCard(Card winnerCard)
    {
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            Card temp = getPlayerByIndex(i).getCard();
            if (temp != null)
                if (temp.Equals(winnerCard))
                    return i;
        }
        return 0;
    }

    /// <summary>
    /// Puts the trick cards and their parent back at the positions, scales, rotations and full
    /// opacity recorded in Start. With hidePlayedCards the cards are deactivated; without it only x
    /// and y are restored and the current z is kept.
    /// </summary>
    public void resetPlayedCards(bool hidePlayedCards = true, bool calledFromSequenceOncomplete = false)
    {
        var eatedCardsTransform = eatingCardsSprites[0].transform.parent;

        // When called from the eating sequence's OnComplete, the kills are skipped so the sequence
        // that is finishing is not killed from inside its own callback.
        if (!calledFromSequenceOncomplete)
        {
            animateEatingTween.Kill();
            DOTween.Kill(eatedCardsTransform);
        }

        eatedCardsTransform.localPosition = originalPlayingCardsPosition;
        eatedCardsTransform.localScale = new Vector3(1, 1, 1);

        for (int i = 0; i < 4; i++)
        {
            if(!calledFromSequenceOncomplete)
                DOTween.Kill(eatingCardsSprites[i]);
            eatingCardsSprites[i].color = new Color(1, 1, 1, 1);
            eatingCardsSprites[i].transform.localScale = new Vector3(75, 75, 75);

            this.eatingCardsSprites[i].transform.eulerAngles = this.originalEatingCardsTransformsRotations[i];
            if (hidePlayedCards)
            {
                this.eatingCardsSprites[i].transform.localPosition = this.originalEatingCardsTransformsPositions[i];
                this.eatingCardsSprites[i].gameObject.SetActive(false);
            }
            else
            {
                this.eatingCardsSprites[i].transform.localPosition = new Vector3(this.originalEatingCardsTransformsPositions[i].x,
                                                                                 this.originalEatingCardsTransformsPositions[i].y,
                                                                                 this.eatingCardsSprites[i].transform.localPosition.z);
            }
        }
    }


    public void showAllCards()
    {
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            Player player = this.getPlayerByIndex(i);
            player.showCards(this.game.getMover());
        }
    }

    private void showWinner(JsonData responseData)
    {
        CatchButtons.Instance.HideCheatingBoard();

        foreach (DictionaryEntry pair in Singleton<SmartFox>.Instance.client.GetActiveRoom().GetUserList())
        {
            User p = (User)pair.Value;
            if (p.GetVariable("badge") != null)
            {
                playersRankObj[p.GetName()] = p.GetVariable("badge").ToString();
            }
            else
            {
                playersRankObj[p.GetName()] = KUtil.pointsToRank((int)(double)p.GetVariable("score"));
            }
            playersScoreObj[p.GetName()] = (int)(double)p.GetVariable("score");
        }
        EndGamePopup.Instance.Popup(responseData, this.game, this);
    }

    private void setTeamsScore(int team1Score, int team2Score)
    {
        this.teamScores[0].text = team1Score.ToString();
        this.teamScores[1].text = team2Score.ToString();
    }

    /// <summary>
    /// Grows only the first marker in the group that is still at zero scale, so each collected
    /// trick adds one marker; nothing grows until startCardCounting is true.
    /// </summary>
    private void TweenEatingCount(GameObject[] eatingCount)
    {
        for (int i = 0; i < 8; i++)
        {
            if (eatingCount[i].transform.localScale == Vector3.zero && startCardCounting)
            {

                eatingCount[i].transform.DOScale(new Vector3(16, 16, 1), 0.5f).SetEase(Ease.OutElastic);
                break;
            }
        }
    }

    /// <summary>
    /// Animates the four trick cards toward the winner at position 1 to 4 and adds one eating-count
    /// marker for that position; any other index throws. The cards first gather at the centre and
    /// shrink to scale 60 together (0.2s), then the parent moves 200 units toward the winner's side
    /// (0.2s), then it halves in scale while the cards fade to transparent (0.4s). Completion
    /// resets and hides the cards.
    /// </summary>
    public void TweenCardEating(int playerIndex)
    {
        if (GameplayTester.isTesting == true)
        {
            return;
        }

        Transform eatenCardsTransform = eatingCardsSprites[0].transform.parent;
        Vector3 tempPosition = eatenCardsTransform.localPosition;
        Vector3 ogPosition = tempPosition;
        switch (playerIndex)
        {
            // Offsets by position: 1 moves down, 2 right, 3 up and 4 left.
            case 1: tempPosition.y -= 200; ogPosition.y -= 150; TweenEatingCount(EatingCount1); break;
            case 2: tempPosition.x += 200; ogPosition.x += 150; TweenEatingCount(EatingCount2); break;
            case 3: tempPosition.y += 200; ogPosition.y += 150; TweenEatingCount(EatingCount3); break;
            case 4: tempPosition.x -= 200; ogPosition.x -= 150; TweenEatingCount(EatingCount4); break;
            default: throw new System.ArgumentException("wrong parameter " + playerIndex, "playerIndex");
        }

        var sequence = DOTween.Sequence();
        sequence.Join(eatenCardsTransform.DOScaleX(0.5f, 0.4f).SetEase(Ease.InBack));
        sequence.Join(eatenCardsTransform.DOScaleY(0.5f, 0.4f).SetEase(Ease.InBack));
        for (int i = 0; i < 4; i++)
        {
            var index = i;
            // index is copied per iteration so each closure fades its own card rather than the
            // loop's final value.
            sequence.Join(DOTween.To(() => this.eatingCardsSprites[index].color,
                            x => this.eatingCardsSprites[index].color = x, new Color(1, 1, 1, 0), 0.4f).SetEase(Ease.OutCubic));
        }
        sequence.OnComplete(() =>
        {
            resetPlayedCards(hidePlayedCards: true, calledFromSequenceOncomplete: true);
        });

        animateEatingTween = DOTween.Sequence();
        for (int i = 0; i < 4; i++)
        {
            var index = i;
            animateEatingTween.Join(this.eatingCardsSprites[index].transform.DOLocalMove(new Vector3(0, 0, this.eatingCardsSprites[index].transform.localPosition.z), 0.2f).SetEase(Ease.OutBack));
            animateEatingTween.Join(this.eatingCardsSprites[index].transform.DOScale(new Vector3(60, 60, 60), 0.2f).SetEase(Ease.OutBack));
        }
        animateEatingTween.Append(eatenCardsTransform.DOMove(tempPosition, 0.2f).SetEase(Ease.InOutQuart));
        animateEatingTween.Append(sequence);

        ogPosition.z = 55f;
    }

    public bool IsEatingAnimationActive()
    {
        return animateEatingTween != null && animateEatingTween.IsActive();
    }

    /// <summary>
    /// Detects that the trick just left the table: a Player still holds a card locally while the
    /// new snapshot reports 0 for that seat. Only when all four qualify does it animate toward the
    /// highest card's owner. It returns true while an earlier animation is still playing, and false
    /// when no full trick was collected.
    /// </summary>
    private bool animateEating(JsonData responseData)
    {
        if (IsEatingAnimationActive())
        {
            // Don't allow animations to overlap for now
            return true;
        }

        List<Card> playersCards = new List<Card>();
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
        {
            Player temp = this.getPlayerByIndex(i);
            Card card = temp.getCard();
            int player_card = JSONUtil.Get(responseData, "p" + i + "c", 0);
            if (card != null && player_card == 0)
            {
                playersCards.Add(card);
            }
        }
        if (playersCards.Count() != KConstants.NUM_OF_PLAYERS)
            return false;

        List<Card> playersCardsSorted = new List<Card>(playersCards);

        // Sorted ascending by Card.compareByValue, so Last() is the winning card; its position in
        // the unsorted list plus one is its table position, which is mapped through
        // getRotatedPlayerIndex before tweening.
        playersCardsSorted.Sort((Card x, Card y) => Card.compareByValue(x, y, game));
        
        this.TweenCardEating(this.game.getRotatedPlayerIndex(playersCards.IndexOf(playersCardsSorted.Last()) + 1));
        return true;
    }

    void FixedUpdate()
    {
        // SmartFox events queued by the client are dispatched here, so every handler above runs
        // during Unity's fixed update.
        sfs.ProcessEventQueue();
    }

    void SetIsRoomLoading(bool isLoading)
    {
        if (isLoading)
        {
            foreach (Player player in this.players)
            {
                player.gameObject.SetActive(false);
                this.loadingIndicator.SetActive(true);
                this.isRoomStillLoading = true;
            }
        }
        else
        {
            foreach (Player player in this.players)
            {
                player.gameObject.SetActive(true);
                this.loadingIndicator.SetActive(false);
                this.isRoomStillLoading = false;
            }
        }
    }
    
    /// <summary>
    /// Order matters: the model needs the seat before initGameComponents derives teams and
    /// rotation, and clearGameComponents writes to the teamScores that initGameComponents just
    /// assigned.
    /// </summary>
    public void setSeatIndex(int seatIndex)
    {
        this.game.setSeatIndex(seatIndex);
        this.initGameComponents();
        this.clearGameComponents();
        this.EnablePlayerToWatcherButton();
    }

    public void sendSwitchRequest(int seat)
    {
        // Seats 0 and -1 switch the local view to seat 0 at once, before the server replies; every
        // seat value is still sent as a "switch_user" request.
        if(seat == 0 || seat == -1)
        {
            this.game.setSeatIndex(0);
            this.initGameComponents();
            BiddingButtons.Instance.clear();

            CatchButtons.Instance.clear();

            SawaButtons.Instance.clear();
            this.TabNewPlayer.Hide();
        }

        Hashtable tempObj = new Hashtable();
        tempObj.Add("seat", seat);
        Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "switch_user", tempObj, "json");
    }
    
    public void setSelectedSeatInt(int seat)
    {
        this.selectedSeatInt = seat;
    }

    /// <summary>
    /// A spectator toggles selectedSeatInt between 0 and -1 and sends the new value; a seated
    /// player always asks for seat 0.
    /// </summary>
    public void doPlayerToWatcher()
    {
        KUtil.TrackEvent("Game", "SwitchedToSpectator", string.Empty, 0);
        if (this.game.isSpectator())
        {
            if(selectedSeatInt == -1)
            {
                selectedSeatInt = 0;
                this.sendSwitchRequest(0);
            }
            else
            {
                selectedSeatInt = -1;
                this.sendSwitchRequest(-1);
            }
        }
        else
        {
            this.sendSwitchRequest(0);
        }
    }

    /// <summary>
    /// Clears the stored reconnect data (last room and seat) and the disconnecter flag before
    /// returning to the menu.
    /// </summary>
    public void doExitGame()      
    {
        PlayerPrefs.SetInt("PotentialDisconnecter", 0);
        PlayerPrefs.DeleteKey("last_room_id");
        PlayerPrefs.DeleteKey("last_seat_index");
        
        ScreenManager.Instance.LoadMenu();
    }

    /// <summary>
    /// Sit-here buttons are enabled only for a spectator whose selectedSeatInt is not -1, whose
    /// rank meets the room's limit, and who is subscribed whenever the game allows cheating.
    /// </summary>
    private void EnablePlayerToWatcherButton()
    {
        if (this.game.isSpectator())
        {
            if (selectedSeatInt == -1)
            {
                for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                {
                    this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
                }
            }
            else
            {
                for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                {
                    if (KUtil.GetRankInt(UserInfo.Rank) < this.game.GetRankLimit() || ((UserInfo.IsSubscribed() == false) && this.game.isCheating()))
                    {
                        this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
                    }
                    else
                    {
                        this.getPlayerByIndex(i).SetSitHereButtonEnabled(true);
                    }
                }
            }
        }
        else
        {
            for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
            {
                this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
            }
        }
    }
    
    /// <summary>
    /// Applies the same sit-here rule as EnablePlayerToWatcherButton on each "d" update, so rank,
    /// subscription and cheating changes take effect.
    /// </summary>
    private void UpdatePlayerToWatcherButton(JsonData responseData)
    {
        if (this.game.isSpectator())
        {
            if (selectedSeatInt == -1)
            {
                for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                {
                    this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
                }
            }
            else
            {
                for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
                {
                    if (KUtil.GetRankInt(UserInfo.Rank) < this.game.GetRankLimit() || ((UserInfo.IsSubscribed() == false) && this.game.isCheating()))
                    {
                        this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
                    }
                    else
                    {
                        this.getPlayerByIndex(i).SetSitHereButtonEnabled(true);
                    }
                }
            }
        }
        else
        {
            for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
            {
                this.getPlayerByIndex(i).SetSitHereButtonEnabled(false);
            }
        }
    }

    /// <summary>
    /// Time since the given name's join was recorded, or -1 when no entry exists; the key must
    /// match the user name used by OnUserEnterRoom.
    /// </summary>
    public long GetPlayerTimeInGameInMilliseconds(string dbId)
    {
        if (!playersJoinTimestamp.ContainsKey(dbId))
            return -1;

        return KUtil.GetCurrentTimestampInMilliseconds() - playersJoinTimestamp[dbId];
    }
}
