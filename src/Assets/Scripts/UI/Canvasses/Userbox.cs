/*
 * Drives one seat box at the card table: the empty or filled case, name, avatar, rank, card backs,
 * the bet, double and project labels, the dealer and owner badges, the timer, the speech bubble,
 * gifts and the moderator popup. Start caches the Player on the same GameObject, sets the
 * isBottombar flag, wires the buttons and hides the optional parts, so it must run before Refresh
 * or any method that reads player. Refresh looks up this seat's SmartFox user in the active room
 * and passes it to the Refresh helpers, which treat a null user as an empty seat and fall back to
 * defaults. The bet, double and project panels slide out from y=0 and stack downward for other
 * players' boxes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
using ArabicSupport;
using SmartFoxClientAPI.Data;

public class Userbox : MonoBehaviour {
	[Header("Userbox Main")]
    public GameObject emptyCaseObject;
    public GameObject filledCaseObject;
    public GameObject ownerBadge;
    public Button SitHereButton;
    public TMPro.TextMeshProUGUI EnteringText;
    public TMPro.TextMeshProUGUI usernameText;
    public Image avatar;
	public Image highlight;
	public RankUI rank;

    public GameCard[] cards;
    public SpriteRenderer[] cardBacks;
    public SpriteRenderer[] EatingCardBacks;

    [Header("Projects")]
    public TMPro.TextMeshProUGUI project1Text;
    public TMPro.TextMeshProUGUI project2Text;
    public ProjectCards projectCardsContainer;

    [Header("Bet")]
    public TMPro.TextMeshProUGUI betText;
    public Image betImage;

    [Header("Double")]
    public TMPro.TextMeshProUGUI doubleText;

    [Header("Timer")]
    public Timer timer;

    [Header("Dealer")]
    public GameObject dealerObject;

    [Header("Bubble")]
    public GameObject bubbleObject;
    public TMPro.TextMeshProUGUI bubbleText;

    [Header("Gifts")]
    public Button giftsButton;
    public GiftsShowcase giftsShowcase;
    //Private Fields
    private Player player;
    /// <summary>
    /// True whenever this box has a parent transform; it turns off avatar clicks and SetAvatar and
    /// turns on ResetFlipCards.
    /// </summary>
    private bool isBottombar;

    // Use this for initialization
    public void Start () {
        isBottombar = this.gameObject.transform.parent == null ? false : true;
        player = GetComponent<Player>();

        SitHereButton.onClick.AddListener (OnSitHereButtonClick);
        // The lambda reads player when clicked, so it opens gifts for whatever seat index the
        // player holds at that moment.
        giftsButton.onClick.AddListener (delegate {
            GiftsController.Instance.Show(player.index);
        });

        // Only boxes without a parent react to avatar clicks with the moderator popup.
        if (!isBottombar) {
            avatar.GetComponent<Button>().onClick.AddListener (OnModeratorOwnerButtonClick);
        }

        // Optional parts start hidden; StartTimer, SetDealer, SetOwner, ShowBubble and
        // RefreshGiftsControls switch them on later.
        timer.gameObject.SetActive (false);
        dealerObject.SetActive (false);
        ownerBadge.SetActive (false);
        projectCardsContainer.gameObject.SetActive (false);
        bubbleObject.SetActive (false);
        giftsButton.gameObject.SetActive (false);
	}

    public void Refresh()
    {
        // The user is null when no one in the active room has this player's id, and each helper
        // below treats that as an empty seat.
        User user = Singleton<SmartFox>.Instance.client.GetActiveRoom().GetUser(player.getIntId());

		RefreshCardBack (user);
		RefreshRank (user);
		RefreshAvatar (user);
        RefreshGiftsControls(user);
        RefreshOwnerBadge ();
    }

	private void RefreshCardBack(User user) {
		// A custom back needs both a user and a loaded store; if the user exists but has no "c"
		// variable, neither branch runs and the current sprites stay.
		if (user != null && Store.IsLoaded) {
			object cardBackIdObject = user.GetVariable ("c");
			if (cardBackIdObject != null)
			{
				int cardBackId = Convert.ToInt32 (cardBackIdObject.ToString ());
				// The load is asynchronous: "this == null" uses Unity's overloaded equality to
				// skip a box destroyed in the meantime, and a null sprite leaves the old backs in
				// place.
				Singleton<ImageCacher>.Instance.LoadItemImage (cardBackId, ImageCacher.ImageType.InGameImage,
					(Sprite s) => {
						if (this == null)
							return;
						if (s == null)
							return;
						foreach (SpriteRenderer renderer in cardBacks) {
							renderer.sprite = s;
						}
						foreach (SpriteRenderer renderer in EatingCardBacks) {
							renderer.sprite = s;
						}
					}
				);
			}
		} else {
			foreach (SpriteRenderer renderer in cardBacks)
			{
				renderer.sprite = SpritesStore.Instance.DefaultCardback;
			}
			foreach (SpriteRenderer renderer in EatingCardBacks)
			{
				renderer.sprite = SpritesStore.Instance.DefaultCardback;
			}
		}
	}

	private void RefreshRank(User user) {
		// Defaults for an empty seat; the score variable is a double, so the cast truncates, e.g.
		// 12345.9 becomes 12345.
		string  rankName = "beginner";
		int rankPoints = 10000;
		if (user != null) {
			rankName = user.GetVariable ("badge", "beginner");
			rankPoints = (int) user.GetVariable ("score", 10000d);
		}
		SetRank (new PlayerRank (rankName, rankPoints));
	}

	private void RefreshAvatar(User user) {
		string fbUID = null;
		string avatarId = null;
		if (user != null) {
			// Presence of "fbP" enables the "fb" id and presence of "ha" enables the user name as
			// avatar id; both may be set, and SetAvatar then prefers the avatar id.
			if (user.GetVariable ("fbP") != null) {
				fbUID = user.GetVariable ("fb").ToString ();
			}
			if (user.GetVariable ("ha") != null) {
				avatarId = user.GetName ();
			}
		}
		SetAvatar (fbUID, avatarId);
	}

    private void RefreshGiftsControls (User user)
    {
        if (user != null)
        {
            // Gifts load for any seated user, but the button appears only when the local game
            // model is not a spectator.
            giftsShowcase.LoadPlayersGifts(player);
            if (!player.GetGameModel().isSpectator())
            {
                giftsButton.gameObject.SetActive(true);
            } else {
                giftsButton.gameObject.SetActive(false);
            }
        }
        else
        {
            giftsShowcase.HideContainer();
            giftsButton.gameObject.SetActive(false);
        }
    }

    private void RefreshOwnerBadge()
    {
        // int.Parse needs the variable's text to be an integer and throws FormatException
        // otherwise; OnModeratorOwnerButtonClick reads the same variable as a boxed double
        // instead.
        int roomOwnerId = int.Parse(Singleton<SmartFox>.Instance.client.GetActiveRoom().GetVariable("ROIdServer").ToString());
        if (player.getIntId() == roomOwnerId)
        {
            SetOwner(true);
        }
        else
        {
            SetOwner(false);
        }
    }

	public void SetUsername (string username)
	{
        // The name goes through ArabicFixer so right-to-left text displays correctly in
        // TextMeshPro.
        usernameText.text = ArabicFixer.Fix (username, false, false);
	}

	public void StartTimer (float time)
	{
		timer.StartTimer (time);
	}

	[ContextMenu("Flip")]
	public void AnimateFlipCards ()
    {
        // Cards start 0.05 s apart after a 0.5 s delay, e.g. card index 3 begins at 0.65 s and
        // reaches rotation 0 after a further 0.3 s.
        for (int i = 0; i < player.gameCardsSprite.Length; i++)
        {
            float delayAugment = i * 0.05f;
            Transform trans = player.gameCardsSprite[i].transform;

            trans.GetComponent<SpriteRenderer>().flipX = false;
			trans.DOLocalRotate(new Vector3 (0, 0, 0), 0.3f).SetEase(Ease.Linear).SetDelay(0.5f + delayAugment);
        }
	}

	[ContextMenu("Reset Flip")]
	public void ResetFlipCards ()
    {
        // Only boxes with a parent reset; rotating to 180 on Y with zero duration snaps the cards
        // back so AnimateFlipCards can turn them to 0 again.
        if (!isBottombar) {
            return;
        }
        for (int i = 0; i < player.gameCardsSprite.Length; i++)
        {
            Transform trans = player.gameCardsSprite[i].transform;
            trans.GetComponent<SpriteRenderer>().flipY = false;
			trans.DOLocalRotate(new Vector3 (0, 180, 0), 0f);

        }
        player.alreadyFlipped = false;
	}

	public void SetAvatar (string fbUID, string avatarId)
	{
        // Boxes with a parent leave their avatar unchanged.
        if (isBottombar) {
            return;
        }
		if (fbUID == null && avatarId == null) {
			avatar.sprite = SpritesStore.Instance.DefaultAvatar;
		} else {
			string avatarUrl = null;
			if (avatarId != null) {
				avatarUrl = UserInfo.GetAvatarUrl (avatarId);
			} else if (fbUID != null) {
				avatarUrl = "http://graph.facebook.com/" + fbUID + "/picture?type=square&height=100";
			}
            // The cache key keeps the two id kinds apart: avatar id "7" gives "avatart7", while
            // fbUID "42" with no avatar id gives "avatartfb42".
            Singleton<ImageCacher>.Instance.LoadImage("avatart" + (avatarId ?? "fb" + fbUID), avatarUrl, (Sprite s) =>
				{
					if (this == null) {
						return;
					}
					avatar.sprite = s;
				}
			);
		}
	}

    public void SetOwner (bool isOwner)
    {
        ownerBadge.SetActive(isOwner);
	}

	public void ShowBubble (string text)
	{
		bubbleText.text = text;

		// Pops from scale 0 with an elastic ease over 0.5 s, fades in over 0.1 s, then fades out
		// over 0.5 s after 1.5 s, so the text shows for about 2 s; the object stays active at
		// alpha 0.
		bubbleObject.SetActive (true);
		Image bgImage = bubbleObject.GetComponent<Image> ();
		Image tipImage = bubbleObject.transform.FindChild ("Tip").GetComponent<Image> ();
		bubbleObject.SetActive (true);

		bubbleObject.transform.DOScale (0, 0.5f).From ().SetEase (Ease.OutElastic);
		bgImage.DOFade (1, 0.1f);
		bubbleText.DOFade (1, 0.1f);
		tipImage.DOFade (1, 0.1f);

		bgImage.DOFade (0, 0.5f).SetDelay (1.5f);
		bubbleText.DOFade (0, 0.5f).SetDelay (1.5f);
		tipImage.DOFade (0, 0.5f).SetDelay (1.5f);
	}

	public void HideBubble ()
	{
		// Fades only; the bubble object stays active, and the "Tip" child is looked up by name on
		// each call.
		Image bgImage = bubbleObject.GetComponent<Image> ();
		Image tipImage = bubbleObject.transform.FindChild ("Tip").GetComponent<Image> ();
		bgImage.DOFade (0, 0.3f);
		bubbleText.DOFade (0, 0.3f);
		tipImage.DOFade (0, 0.3f);
	}

	public void SetSuit (SUIT suite, string gameMode)
	{
		// With no suit and no mode, the panel slides back to y=0 over 0.3 s and then both it and
		// the text are deactivated.
		if (suite == SUIT.NONE && String.IsNullOrEmpty (gameMode)) {
			betText.transform.parent.DOLocalMoveY (0, 0.3f, false).OnComplete (() => {
				betText.gameObject.SetActive (false);
				betText.transform.parent.gameObject.SetActive (false);
			});
		} else {
            betText.text = KUtil.Localize(gameMode);
			// Position animates only when the panel goes from hidden to shown: it snaps to 0, then
			// slides to 177 for the local player's box or to -50 for others.
			if (!betText.transform.parent.gameObject.activeSelf) {
				betText.transform.parent.gameObject.SetActive (true);
				betText.gameObject.SetActive (true);
				KUtil.MoveTo (betText.transform.parent, "y", 0);
				if (player.getIndex () == player.GetGameModel ().getMyPlayerID ()) {
					betText.transform.parent.DOLocalMoveY (177, 0.3f, false);
				} else {
					betText.transform.parent.DOLocalMoveY (-50, 0.3f, false);
				}
			}

			// A mode without a suit shows only the text and hides the suit image.
			if (suite == SUIT.NONE) {
				betImage.gameObject.SetActive (false);
				return;
			}

			betImage.sprite = SUITMethods.GetSprite (suite);
			betImage.gameObject.SetActive (true);
		}
	}

	public void SetDouble (string text)
	{
		// Empty text slides the panel back to 0 and hides it once the move completes.
		if (String.IsNullOrEmpty (text)) {
			doubleText.transform.parent.DOLocalMoveY (0, 0.3f, false).OnComplete (() => {
				doubleText.transform.parent.gameObject.SetActive (false);	
			});
		} else {
			doubleText.text = text;
            doubleText.text = text;
			if (!doubleText.transform.parent.gameObject.activeSelf) {
				doubleText.transform.parent.gameObject.SetActive (true);
				KUtil.MoveTo (doubleText.transform.parent, "y", 0);

				// The local box uses 177; other boxes use -50, pushed 30 lower under an active bet
				// panel, e.g. -80.
				float moveTo = 177;
				if (player.getIndex () != player.GetGameModel ().getMyPlayerID ()) {
					moveTo = -50;
					if (betText.transform.parent.gameObject.activeSelf) {
						moveTo -= 30;
					}
				}
				doubleText.transform.parent.DOLocalMoveY (moveTo, 0.3f, false);
			}
		}
	}

	public void SetProjects (List<string> projects)
	{
		// Null or empty hides both project panels; entries after the second are ignored.
		if (projects == null || projects.Count == 0) {
			project1Text.transform.parent.gameObject.SetActive (false);
			project2Text.transform.parent.gameObject.SetActive (false);
			return;
		}

		List<TMPro.TextMeshProUGUI> projectsList = new List<TMPro.TextMeshProUGUI> ();
		projectsList.Add (project1Text);
		projectsList.Add (project2Text);

		for (int i=0; i<2; i++) {
			if (projects.Count > i) {
				Transform baseTransform = projectsList [i].transform.parent;
				if (!baseTransform.gameObject.activeSelf) {
					baseTransform.gameObject.SetActive (true);
					KUtil.MoveTo (baseTransform, "y", 0);

					// Offsets stack for other players, e.g. with the bet and double panels both
					// active the panel goes to -50-30-30 = -110.
					float moveTo = 177;

					if (player.getIndex () != player.GetGameModel ().getMyPlayerID ()) {
						moveTo = -50;
						if (betText.transform.parent.gameObject.activeSelf) {
							moveTo -= 30;
						}

						if (doubleText.transform.parent.gameObject.activeSelf) {
							moveTo -= 30;
						}
					}

					baseTransform.DOLocalMoveY (moveTo, 0.3f, false);


					// Text and position are written only when a panel goes from hidden to shown.
					projectsList [i].text = KUtil.Localize (player.getProjectText (projects [i]));
					projectsList [i].gameObject.SetActive (true);
				}
			} else {
				// With one project, the second panel and its text are hidden.
				projectsList [i].transform.parent.gameObject.SetActive (false);
				projectsList [i].gameObject.SetActive (false);
			}
		}
	}

	public void SetProjectsCards (List<Card> cards)
	{
		projectCardsContainer.ShowCards (cards);
    }

    public void SetRank (string rank, int points) {
		this.rank.SetRank (rank, points);
	}

	public void SetRank (PlayerRank rank) {
		// A null rank leaves the current display unchanged.
		if (rank == null) {
			return;
		}
		this.rank.SetRank (rank);
	}

    public void SetDealer(bool isDealer)
    {
        dealerObject.SetActive(isDealer);
	}

	void OnSitHereButtonClick()
	{
        // The box switches to the entering state before the switch request is sent; the three Show
        // methods below are mutually exclusive states of the case objects, entering text and sit
        // button.
        ShowEnteringMessage();
        player.SendSwitchRequest();
	}

    public void ShowEnteringMessage()
    {
        filledCaseObject.SetActive(false);
        emptyCaseObject.SetActive(true);
        EnteringText.gameObject.SetActive(true);
        SitHereButton.gameObject.SetActive(false);
    }

    public void ShowSitHereButton()
    {
        filledCaseObject.SetActive(false);
        emptyCaseObject.SetActive(true);
        EnteringText.gameObject.SetActive(false);
        SitHereButton.gameObject.SetActive(true);
    }
    
    public void ShowNormalUserbox()
    {
        filledCaseObject.SetActive(true);
        emptyCaseObject.SetActive(false);
        EnteringText.gameObject.SetActive(false);
        SitHereButton.gameObject.SetActive(false);
    }


	void OnModeratorOwnerButtonClick() {
		int userId = player.getIntId();
		// Nothing happens for id 0, for the local user's own seat, with no active room, or for a
		// user not found in it.
		if (userId == 0 || Singleton<SmartFox>.Instance.client.myUserId == userId) {
			return;
		}
		Room room = Singleton<SmartFox>.Instance.client.GetActiveRoom ();
		if (room == null) {
			return;
		}
		User user = room.GetUser (userId);
		if (user == null) {
			return;
		}

		string playerUserName = user.GetName ();
		bool showKickButton = false;
		bool showForceForfeitButton = false;
		bool showForceExitButton = false;
		bool showBanFromRoomButton = false;
		bool showBanFromGameLobbyButton = false;

		int isMod = 0;
		object q = user.GetVariable("isMod");
		if (q != null)
		{
			// Variables arrive as boxed doubles, so they are unboxed as double and then cast, e.g.
			// 2.0 becomes 2.
			isMod = (int) (double) q;
		}

		// Stays -1 when the room lacks the variable.
		int roomOwnerId = -1;
		q = room.GetVariable("ROIdServer");
		if(q != null)
		{
			roomOwnerId = (int) (double) q;
		}

		// A ghost moderator gets kick, forfeit, exit and lobby ban on any target whose isMod is
		// not 2; otherwise the room owner gets kick and exit on targets whose isMod is not 1 or 3.
		if (UserInfo.IsGhostModerator () && isMod != 2) {
			showBanFromGameLobbyButton = showForceExitButton = showForceForfeitButton = showKickButton = true;
		} else if (Singleton<SmartFox>.Instance.client.myUserId == roomOwnerId && isMod != 1 && isMod != 3) {
			showKickButton = true;
			// Force-forfeit is possible only outside triple, four and qahwa games.
			if (!player.gameModel.IsTriple () && !player.gameModel.IsFour () && !player.gameModel.IsQahwa ()) {
				showForceForfeitButton = true;
				// Seats 1 to NUM_OF_PLAYERS are matched by database id against the target's name;
				// a target already marked as a possible forfeiter gets no forfeit button.
				for(int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
				{
					Player p = KGame.Instance.getPlayerByIndex (i);
					if (p == null) continue;
					if (p.GetUserDbId() == playerUserName && p.getPossibleForfeiter())
					{
						showForceForfeitButton = false;
						break;
					}
				}
				if (showForceForfeitButton) {
					int team1score = 0;
					int team2score = 0;

					q = room.GetVariable("Team1Score");
					if(q != null)
					{
						team1score = (int) (double) q;
					}

					q = room.GetVariable("Team2Score");
					if(q != null)
					{
						team2score = (int) (double) q;
					}
					// Once either team has 31 points, a target in the game for at least 11000 ms
					// loses the button, e.g. 12000 ms hides it, while -1 (time unknown) keeps it.
					if (team1score >= 31 || team2score >= 31) {
						long timeInGameMillis = KGame.Instance.GetPlayerTimeInGameInMilliseconds(playerUserName);
						if (timeInGameMillis != -1 && timeInGameMillis >= 11000)
						{
							showForceForfeitButton = false;
						}
					}
				}
			}
			showForceExitButton = true;
		} 
		// Room ban depends only on the target's isMod, whichever branch ran above.
		if (isMod != 1 && isMod != 3) {
			showBanFromRoomButton = true;
		}
		// Forfeit or exit alone does not open the popup.
		if (!showKickButton && !showBanFromRoomButton && !showBanFromGameLobbyButton) {
			return;
		}

		ModControlsPopup.Instance.Popup (
			userId, playerUserName, usernameText.text,
			showKickButton, showForceForfeitButton, showForceExitButton, showBanFromRoomButton, showBanFromGameLobbyButton);
	}

	public void HighlightPlayer() {
		// Fades the highlight to alpha 1 over 0.3 s; DeHighlightPlayer reverses it to 0.
		highlight.DOFade(1, 0.3f).SetEase(Ease.InQuart);
	}

	public void DeHighlightPlayer() {
		highlight.DOFade(0, 0.3f).SetEase(Ease.InQuart);
	}
}
