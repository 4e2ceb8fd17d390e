/*
 * Shows one room from the lobby list as a reusable card: room data comes in through Populate or
 * Refresh, and those set the score and name texts, rank and status icons, join-button states and
 * the optional theme border. RoomsListPopup creates the cards and reuses them while scrolling.
 * OnTriggerExit2D reports a card that has scrolled out of view, and the popup then calls Refresh
 * with a different room. Joining picks a free seat for the chosen team. For password-protected
 * rooms the card asks the popup for a password and finishes the join in PasswordCallback.
 */
using SmartFoxClientAPI.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoomCard : MonoBehaviour
{
    public Button roomWatchButton;
    public Button roomJoinTeam1Button;
    public Button roomDisabledTeam1Button;
    public Button roomJoinTeam2Button;
    public Button roomDisabledTeam2Button;
    public TextMeshProUGUI Team1Points;
    public TextMeshProUGUI Team2Points;
    public TextMeshProUGUI Player1Name;
    public TextMeshProUGUI Player2Name;
    public TextMeshProUGUI Player3Name;
    public TextMeshProUGUI Player4Name;
    public Image Player1Rank, Player2Rank, Player3Rank, Player4Rank;
    public Image LockStatus;
    public Image GameSpeed;
    public Image PlayingType;
    public Image CheatingStatus;
    public Image ThemeBorder;

    /// <summary>
    /// In the locked, playing-type and cheating sprite arrays, index 0 is used when the flag is
    /// true and index 1 when it is false.
    /// </summary>
    public Sprite[] LockedSprites;
    public Sprite[] PlayingTypeSprites;
    public Sprite[] CheatingSprites;
    public Sprite[] GameSpeedSprites;
    /// <summary>
    /// Indexed directly by the rank value from RoomData, so the array needs an entry for every rank
    /// value the server can send.
    /// </summary>
    public Sprite[] RankSprites;

    public RoomData roomData;
    public RectTransform rectTransform;
    public LayoutElement layoutElement;
    RoomsListPopup roomsListPopup;
    /// <summary>
    /// Seat remembered while the password prompt is open, so PasswordCallback knows where to join;
    /// watching stores 0 here.
    /// </summary>
    int tempSeatIndex;

    /// <summary>
    /// Card heights with and without a theme border. RefreshRoomThemeBorder applies them to the
    /// LayoutElement and the collider, and RoomsListPopup adds or removes the same height in its
    /// spacer when it moves a card.
    /// </summary>
    public static float BorderPreferredHeight = 320f;

    public static float NoBorderPreferredHeight = 237f;

    public int RoomId { get; set; }

    /// <summary>
    /// Must run before the popup recycles this card, because it stores the popup reference and the
    /// rectTransform and layoutElement that OnCardLeftScreen reads.
    /// </summary>
    public void Populate(RoomData roomData, RoomsListPopup roomsListPopup)
    {
        this.roomData = roomData;
        this.roomsListPopup = roomsListPopup;
        rectTransform = GetComponent<RectTransform>();
        layoutElement = GetComponent<LayoutElement>();
        Refresh(roomData);
    }

    /// <summary>
    /// Also called when a reused card switches to another room, so every visual is set again here.
    /// playerNames and playerRanks must each hold at least four entries.
    /// </summary>
    public void Refresh(RoomData roomData)
    {
        RoomId = roomData.id;
        this.roomData = roomData;
        Team1Points.text = roomData.team1Score.ToString();
        Team2Points.text = roomData.team2Score.ToString();
        Player1Name.text = KUtil.FixRTL(roomData.playerNames[0]);
        Player2Name.text = KUtil.FixRTL(roomData.playerNames[1]);
        Player3Name.text = KUtil.FixRTL(roomData.playerNames[2]);
        Player4Name.text = KUtil.FixRTL(roomData.playerNames[3]);

        SetPlayerRankIcon(Player1Rank, roomData.playerRanks[0]);
        SetPlayerRankIcon(Player2Rank, roomData.playerRanks[1]);
        SetPlayerRankIcon(Player3Rank, roomData.playerRanks[2]);
        SetPlayerRankIcon(Player4Rank, roomData.playerRanks[3]);
        SetLockedIcon(roomData.isLocked());
        SetPlayingTypeIcon(roomData.isFriendly());
        SetCheatingIcon(roomData.isCheating());
        SetGameSpeedIcon(roomData.playingTimeoutInterval);

        // A team's join button shows only when that team has a free seat and the rank check
        // returns a value above zero; otherwise the disabled button shows the localized "Team is
        // full" text.
        if (roomData.IsTeamHasFreeSeat(0) && roomData.GetRankLimitForCurrentUser() > 0)
        {
            roomJoinTeam1Button.gameObject.SetActive(true);
            roomDisabledTeam1Button.gameObject.SetActive(false);
        }
        else
        {
            string teamIsFull = "Team is full";
            string localizedTeamIsFull = KUtil.Localize(teamIsFull);
            roomJoinTeam1Button.gameObject.SetActive(false);
            roomDisabledTeam1Button.gameObject.SetActive(true);
            roomDisabledTeam1Button.gameObject.
                GetComponentInChildren<TextMeshProUGUI>(true).text = localizedTeamIsFull;
        }
        if (roomData.IsTeamHasFreeSeat(1) && roomData.GetRankLimitForCurrentUser() > 0)
        {
            roomJoinTeam2Button.gameObject.SetActive(true);
            roomDisabledTeam2Button.gameObject.SetActive(false);
        }
        else
        {
            string teamIsFull = "Team is full";
            string localizedTeamIsFull = KUtil.Localize(teamIsFull);
            roomJoinTeam2Button.gameObject.SetActive(false);
            roomDisabledTeam2Button.gameObject.SetActive(true);
            roomDisabledTeam2Button.gameObject.
                GetComponentInChildren<TextMeshProUGUI>(true).text = localizedTeamIsFull;
        }

        #region when don't have rank to play in that room this disable join button and show the lock
        // Runs after both team branches and overrides them. When the rank check returns 0, both
        // teams show the disabled button, and its text is the localized name of the room's
        // required rank instead of "Team is full".
        if (roomData.GetRankLimitForCurrentUser() == 0)
        {
            string roomLockedByRank = KUtil.EnumerationToRank(roomData.rankLimit);
            string localizedroomLockedByRank = KUtil.Localize(roomLockedByRank);
            roomJoinTeam1Button.gameObject.SetActive(false);
            roomDisabledTeam1Button.gameObject.SetActive(true);
            roomDisabledTeam1Button.gameObject.
                GetComponentInChildren<TextMeshProUGUI>(true).text = localizedroomLockedByRank;

            roomJoinTeam2Button.gameObject.SetActive(false);
            roomDisabledTeam2Button.gameObject.SetActive(true);
            roomDisabledTeam2Button.gameObject.
                GetComponentInChildren<TextMeshProUGUI>(true).text = localizedroomLockedByRank;

        }
        #endregion

        // Runs last because it changes the card's preferred height and collider size.
        RefreshRoomThemeBorder();

    }

    /// <summary>
    /// Re-reads the stored roomData, so new scores appear only if that same RoomData object was
    /// updated.
    /// </summary>
    public void RefreshScores()
    {
        Team1Points.text = roomData.team1Score.ToString();
        Team2Points.text = roomData.team2Score.ToString();
    }

    void RefreshRoomThemeBorder()
    {
        if (roomData.HasTheme)
        {
            // The loader callback sets the sprite and enables the border only if ThemeBorder still
            // exists. The height and collider are set right away, without waiting for the image.
            Singleton<ImageCacher>.Instance.LoadItemImage(roomData.themeId,
                 ImageCacher.ImageType.LobbyImage, (Sprite sprite) =>
                 {
                     if (ThemeBorder != null)
                     {
                         ThemeBorder.sprite = sprite;
                         ThemeBorder.enabled = true;
                     }
                 });

            GetComponent<LayoutElement>().preferredHeight = BorderPreferredHeight;
            // The collider keeps a fixed width and takes the same height as the layout, so the
            // trigger area follows the card's size.
            GetComponent<BoxCollider2D>().size = new Vector2(623f, BorderPreferredHeight);
            GetComponent<BoxCollider2D>().offset = Vector2.zero;
        }
        else
        {
            ThemeBorder.enabled = false;
            GetComponent<LayoutElement>().preferredHeight = NoBorderPreferredHeight;
            GetComponent<BoxCollider2D>().size = new Vector2(623f, NoBorderPreferredHeight);
            // Without a border the card is shorter, and the collider is shifted down 35 units
            // instead of being centred.
            GetComponent<BoxCollider2D>().offset = new Vector2(0f, -35f);
        }
    }

    /// <summary>
    /// An exit through the "Top Border" object counts only while scrolling UP, and through "Bottom
    /// Border" only while scrolling DOWN. The popup then moves this card to the other end of the
    /// list.
    /// </summary>
    public void OnTriggerExit2D(Collider2D other)
    {
        if (roomsListPopup.CurrentScrollDirection == RoomsListPopup.ScrollDirection.UP && other.gameObject.name == "Top Border")
            roomsListPopup.OnCardLeftScreen(this);

        if (roomsListPopup.CurrentScrollDirection == RoomsListPopup.ScrollDirection.DOWN && other.gameObject.name == "Bottom Border")
            roomsListPopup.OnCardLeftScreen(this);
    }

    void SetLockedIcon(bool isLocked)
    {
        LockStatus.sprite = LockedSprites[isLocked ? 0 : 1];
        LockStatus.SetNativeSize();
    }

    void SetPlayingTypeIcon(bool isFriendly)
    {
        PlayingType.sprite = PlayingTypeSprites[isFriendly ? 0 : 1];
        PlayingType.SetNativeSize();
    }

    void SetCheatingIcon(bool isCheating)
    {
        CheatingStatus.sprite = CheatingSprites[isCheating ? 0 : 1];
        CheatingStatus.SetNativeSize();
    }

    /// <summary>
    /// Maps playingTimeoutInterval 1, 2 and 6 to sprites 0, 1 and 2; any other value, for example
    /// 4, uses sprite 3.
    /// </summary>
    void SetGameSpeedIcon(int gameSpeed)
    {
        switch (gameSpeed)
        {
            case 1:
                GameSpeed.sprite = GameSpeedSprites[0]; break;
            case 2:
                GameSpeed.sprite = GameSpeedSprites[1]; break;
            case 6:
                GameSpeed.sprite = GameSpeedSprites[2]; break;
            default:
                GameSpeed.sprite = GameSpeedSprites[3]; break;
        }

        GameSpeed.SetNativeSize();
    }

    void SetPlayerRankIcon(Image target, int rank)
    {
        target.sprite = RankSprites[rank];
    }

    /// <summary>
    /// Called by the team join buttons; teamIndex is 0 or 1.
    /// </summary>
    public void OnJoinRoomTeamClick(int teamIndex)
    {
        JoinRoom(teamIndex);
    }

    /// <summary>
    /// Called by RoomsListPopup after a password is entered. It saves the password under
    /// "last_password" and joins with the seat stored in tempSeatIndex, which is 0 when the player
    /// is watching.
    /// </summary>
    public void PasswordCallback(string password)
    {
        PlayerPrefs.SetString("last_password", password);
        JoinManager.Instance.JoinRoom(roomData.id, tempSeatIndex, password, roomData);
    }

    /// <summary>
    /// Seats alternate between teams by index parity: team 0 uses seats 0 and 2, team 1 uses seats
    /// 1 and 3. The first free seat is sent as index+1. For example, team 1 with seat 1 taken and
    /// seat 3 free gives seatIndex 4.
    /// </summary>
    void JoinRoom(int teamIndex, string password = "")
    {
        int seatIndex = -1;

        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            bool seatFree = roomData.playerFreeSeats[i];
            if (i % 2 == teamIndex && seatFree)
            {
                seatIndex = i + 1; //for some reason, there is 1-4 there
                break;
            }
        }

        if (seatIndex == -1)
        {
            Debug.Log("No seats available for this room");
            return;
        }

        // The click path passes no password, so any protected room opens the password prompt and
        // saves the chosen seat first.
        if (roomData.isPasswordProtected() && password == string.Empty)
        {
            tempSeatIndex = seatIndex;
            roomsListPopup.PromptPassword(this);
            return;
        }

        JoinManager.Instance.JoinRoom(roomData.id, seatIndex, password, roomData);
    }

    /// <summary>
    /// Watching uses seat 0. The room id and seat are saved to PlayerPrefs before the password
    /// check, so they are stored on both paths.
    /// </summary>
    public void OnWatchRoomClick()
    {
        PlayerPrefs.SetInt("last_room_id", roomData.id);
        PlayerPrefs.SetInt("last_seat_index", 0);

        if (roomData.isPasswordProtected())
        {
            tempSeatIndex = 0;
            roomsListPopup.PromptPassword(this);
            return;
        }

        KUtil.TrackEvent("Menu", "WatchRoomClicked");
        JoinManager.Instance.JoinRoom(RoomId, 0, "", roomData);
    }
}
