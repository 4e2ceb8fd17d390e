/*
 * Draws one seat at the card table and, on the seat marked as the bottom bar, turns mouse or touch
 * input into card plays. Update moves GameCard slots through InHand, Prepared, PreparedForClick
 * and Preplay, and calls cardClicked on an upward swipe. cardClicked animates the card and sends
 * the move through gameModel.sendMoving. showCards refreshes the slots from the cards list, marks
 * playable cards and calls ReorganizeCards to fan them. setCard, setStatus, setTimer and
 * setGameMode update the table card and the Userbox. Slot i always shows cards[i], and most
 * methods read gameModel, so setGameModel must run before init, showCards or setStatus.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Player : MonoBehaviour {
	/// <summary>
	/// Seat number. It is compared with gameModel player IDs and with mover and bidder indices, and
	/// setCard looks players up by indices 1 to KConstants.NUM_OF_PLAYERS.
	/// </summary>
	public int index;	
	public SpriteRenderer CardSprite, CardAnimation, FloorCardSprite;
	/// <summary>
	/// Card slots, where slot i shows cards[i]. Several loops index slots 0 to 7, so at least eight
	/// entries are expected.
	/// </summary>
	public GameCard[] gameCardsSprite;
	public GameModel gameModel;
	private KGame game;
	/// <summary>
	/// card is the card this seat currently has on the table. floorCard is the last non-null card
	/// given to setFloorCard while FloorCardSprite exists.
	/// </summary>
	private Card card, floorCard;
	/// <summary>
	/// Stays -1 until setIntId runs. GetUserDbId uses it to look the user up in the room.
	/// </summary>
	private int intId = -1;
	private List<Card> cards = new List<Card>();
	/// <summary>
	/// Roles from the last setTimer call. setTimer compares them with the new roles so that it
	/// restarts a timer only when a role changes.
	/// </summary>
	private bool isBidder, isMover, isNextMover;
	private List<string> projects;
	private bool isForfeiter;
	[HideInInspector]
	public bool alreadyFlipped;
	/// <summary>
	/// Last status shown, so the bubble is redrawn only when the status changes.
	/// </summary>
	private string statusText;
	private FREE_STATUS freeStatus = FREE_STATUS.BUSY;
	private bool isSitHereButtonEnabled;
	[HideInInspector]
	public bool isBottombar;
	private int timerSecondsDefault = 10;
	private int cardIndex;
	GameCard cardHit;
	// swipe
	float swipeActivationDistance = 100.0f;
	RaycastHit hit;
	bool fingerLiftedWithoutSwipe;
	Vector3 initialMousePosition;
	/// <summary>
	/// Slot of the card just played, or -1 for none. ReorganizeCards leaves this slot out of the
	/// animated fan.
	/// </summary>
	int ClickedGameObjectIndex = -1;
	/// <summary>
	/// Set by showCards when a playable card exists and cleared when a card is played. The tester
	/// hook and the one-card auto-play in Update read it.
	/// </summary>
	bool allowedToPlay;
	List<CardStatus> statuses;
	/// <summary>
	/// While true, Update ignores all input. TempControlLock sets it.
	/// </summary>
	bool controlLock = false;

	// Use this for initialization
	void Start () 
	{
		// Each GameCard gets a back-reference to this seat, so its own click handling can reach
		// cardClicked.
		isBottombar = transform.parent != null;
		userbox = GetComponent<Userbox>();
		CardSprite.gameObject.SetActive(false);
		statuses = new List<CardStatus>(8);

		if(isBottombar)
		{
			for (int i=0; i<gameCardsSprite.Length;i++)
			{
				statuses.Add(gameCardsSprite[i].cardStatus);
				gameCardsSprite[i].player = this;
			}
		}
	}

	#region properties
	public Userbox userbox { get; set; }
	#endregion

	void Update()
	{
		// Touches on UI elements never reach the cards.
		if(KUtil.IsTouchingUI())
		{
			return;
		}

		if(controlLock) { return; }
		if(!isBottombar) { return; }
		if (gameModel != null && gameModel.isReplacedOrSpectator()) { return; }

		Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
		
		// Swipe interaction
		
		if (Input.GetMouseButtonDown (0)) 
		{
			// check if out of bounds was clicked
			if (!Physics.Raycast (ray,out hit,250000.0f) || hit.collider.gameObject.tag != "Card")
			{
				// click was out of card bounds
				if(cardHit != null)
				{
					// A press that lands anywhere but a card drops the armed card back into the
					// hand.
					cardHit.cardStatus = CardStatus.InHand;
					cardHit = null;
				}
			}
			
		}
		
		// swipe
		if (Input.GetMouseButton (0) && Physics.Raycast (ray,out hit,250000.0f) && hit.collider.gameObject.tag == "Card") 
		{
			// The hit card is found by matching its name against slots 0 to 7. If no slot matches,
			// cardHit keeps its earlier value.
			for(int i=0;i<8;i++)
			{
				if(hit.collider.gameObject.name == gameCardsSprite[i].gameObject.name)
				{
					cardHit = gameCardsSprite[i];
					break;
				}				
			}
			
			// check if we hit a card
			if(cardHit.cardStatus == CardStatus.InHand)
			{
				// The first frame on an InHand card arms it and records the start point for the
				// swipe test.
				cardHit.cardStatus = CardStatus.Prepared;
				fingerLiftedWithoutSwipe = false;
				initialMousePosition = Input.mousePosition;
			}
			// we hit a card with swipe active
			else if(cardHit.cardStatus == CardStatus.Prepared || 
			        cardHit.cardStatus == CardStatus.PreparedForClick )
			{
				// we swiped
				if(Input.mousePosition.y - initialMousePosition.y > swipeActivationDistance) 
				{
					// Example: the press started at y=200 and the pointer is now at y=320. The
					// difference of 120 exceeds 100, so the card is played.
					cardClicked(cardHit);
				}
			}
			
			// disable other cards
			foreach(var card in gameCardsSprite)
			{
				// Only the touched card may stay armed. Any other Prepared, PreparedForClick or
				// Preplay card returns to InHand.
				if(cardHit != null)
				{
					if (cardHit.name != card.name) 
					{
						if (card.cardStatus == CardStatus.Prepared || 
						    card.cardStatus == CardStatus.PreparedForClick ||
						   card.cardStatus == CardStatus.Preplay)
						{
							card.cardStatus = CardStatus.InHand;
						}
					}
				}
			} 
			
			
		} 
		else if(cardHit != null) // we lifted the finger before wiping 
		{
			// This runs when the button is up or the pointer is off the cards. The flag makes the
			// switch to PreparedForClick happen once per touch rather than every frame.
			if(fingerLiftedWithoutSwipe == false)
			{
				if(cardHit.cardStatus != CardStatus.Preplay)
				{
					fingerLiftedWithoutSwipe = true;
					cardHit.cardStatus = CardStatus.PreparedForClick;
					// allowOnClick turns on only after the end of the frame, so it stays off for
					// the rest of the current frame.
					StartCoroutine(WaitThenAssignOnClick(cardHit));
				}
			}
		}

		// In test mode, the next scripted move is matched by string representation and sent.
		// allowedToPlay is cleared even when no card matches.
		if (allowedToPlay && GameplayTester.isTesting) {
			string card = GameplayTester.nextMove();
			foreach (Card c in cards) {
				if (c.toStringRepresentation(false).Equals(card)) {
					gameModel.sendMoving(c, game);
					break;
				}
			}
			allowedToPlay = false;
		}
		
		// While testing with sun automation, a sun-button click is scheduled on every frame in
		// which the sun button is enabled.
		if (GameplayTester.isTesting && GameplayTester.isAutomatingSun && BiddingButtons.Instance.buttonSun.enabled) {
			Invoke("simulateSunButtonClick", GameplayTester.SunWaitTime); 
		}
		
		// automated play simulator
		if (allowedToPlay && cards.Count == 1 && !gameModel.isSpectator()) {
			// With one card left and a play allowed, slot 0 (which holds cards[0]) is played
			// without any input.
			cardClicked(gameCardsSprite[0]);
		}	
	}
	
	IEnumerator WaitThenAssignOnClick(GameCard cardHit)
	{
		yield return new WaitForEndOfFrame();
		cardHit.allowOnClick = true;
	}	

	public void setIndex(int index) 
	{ 
		this.index = index; 
	}
	
	public void setGame(KGame game) 
	{ 
		this.game = game; 
	}
	
	public void setGameModel(GameModel gameModel) 
	{ 
		this.gameModel = gameModel; 
	}

	public GameModel GetGameModel()
	{
		return this.gameModel;
	}

	public int getIndex() 
	{ 
		return index; 
	}
	
	public int getIntId() 
	{ 
		return intId; 
	}

	public void setIntId(int id)
	{
		// The Userbox is refreshed only when the ID actually changes.
		if (intId != id) {
			this.intId = id;
			this.userbox.Refresh();
		}
	}
	
	public void init() 
	{ 
		init(getIndex()); 
	}
	
	public void init(int myPlayerID) 
	{
		if (gameModel.isSpectator()) {
			initByIndex(getIndex());
		}
		else
		{
			// The added 4 keeps the operand of % non-negative for seats 1 to 4, because C# % keeps
			// the sign. Example: index 1 with myPlayerID 2 gives (1-2+4)%4+1 = 4, and index 2 with
			// myPlayerID 2 gives 1.
			initByIndex((getIndex() - myPlayerID + 1 + 3) % 4 + 1);
		}
	}
	
	private void initByIndex(int index) 
	{
		userbox.DeHighlightPlayer();
		cards.Clear();
		userbox.SetAvatar(null, null);
		userbox.SetSuit(SUIT.NONE, string.Empty);
		userbox.SetDouble(string.Empty);
		setCards(new List<Card>());
		// With the hand now empty, showCards hides all slots. The player after the local one is
		// passed as the mover.
		showCards(gameModel.getNextPlayerIndex(gameModel.getMyPlayerID(), 1));
		
		userbox.SetProjects(null);
	}
	
	public void setCards(List<Card> cards, int playedCardIndex = -1) 
	{
		// The list itself is stored, so later changes the caller makes to it show up here.
		this.cards = cards;
	}
	
	public List<Card> getCards() 
	{ 
		return cards; 
	}

	public void showCards(int mover) 
	{
		// Don't show the cards of opponents' no bottom bars
		int curUserIndex = gameModel.getMyPlayerID();
		int thisPlayerIndex = getIndex();
		int myCardsCount = cards.Count;
		
		if(!isBottombar) 
		{ 
			// Seats other than the bottom bar show one card back per card held, in slot order.
			for(int i=0;i<8;i++)
			{
				if(i< myCardsCount)
				{
					gameCardsSprite[i].gameObject.SetActive(true);
				}
				else
				{
					gameCardsSprite[i].gameObject.SetActive(false);
				}
			}

			// These seats use a wider fan, with spacing 40 and a start angle of 35.
			ReorganizeCards(true, 40, 35); 
			return;
		}
		
		for(int i=0;i<8;i++)
		{
			GameCard gameCard = gameCardsSprite[i];
			// A card already waiting for a tap keeps its allowOnClick. Every other slot loses it
			// until this pass decides again.
			if(gameCard.cardStatus != CardStatus.PreparedForClick)
			{
				gameCard.allowOnClick = false;
			}
			gameCard.canPlay = false;
			if(i<myCardsCount)
			{
				if (!gameModel.isSpectator()) {
					// Spectators keep the existing sprite, so they never see the face.
					gameCard.sprite.sprite = Card.GetCardSprite(cards[i].toStringRepresentation(false));
				}
				
				gameCard.gameObject.SetActive(true);
				// The flip animation plays once, when a hand of at least five cards has a card
				// visible to all.
				if(isBottombar && myCardsCount >= 5 && !this.alreadyFlipped && cards[i].isVisibleToAll())
				{
					userbox.AnimateFlipCards();
					this.alreadyFlipped = true;
				}
				if(thisPlayerIndex == curUserIndex)
				{
					//If this card is allowed to play
					if (cards[i].isVisibleToAll() && thisPlayerIndex == mover && gameModel.isCardPlayable(cards[i], game)) 
					{
						// sniffer enabler
						allowedToPlay = true;
						// A card is playable only on the local seat, when it is this seat's move,
						// the card is visible to all and gameModel allows it.
						gameCard.canPlay = true;
						
						if(gameCard.cardStatus == CardStatus.Preplay)
						{
							// A card queued as Preplay while it wasn't playable is played as soon
							// as it becomes playable.
							cardClicked(gameCard);
						}
					} 
					else if(!gameModel.isCardPlayable(cards[i],game))
					{
						// Unplayable cards drop back to InHand, which clears any swipe or tap
						// state.
						gameCard.cardStatus = CardStatus.InHand;
					}
				}
			}
			else
			{
				gameCard.gameObject.SetActive(false);
			}
		}
		
		// Clearing the played slot lets the next fan include every card.
		ClickedGameObjectIndex = -1;

		if(!gameModel.isReplacedOrSpectator() && isBottombar)
		{
			// The local hand snaps into place without a tween. Spectators and replaced players get
			// the animated fan.
			ReorganizeCards(false);
		}
		else
		{
			ReorganizeCards(true);
		}
	}

	private void ReorganizeCards(bool animation = true, float cardSpacingDistance = 14, float desiredStartingRotation = 7)
	{
		// Step between cards when there are four or fewer: spacing/7*2, so the default of 14 gives
		// 4.
		float mThetaSteps = cardSpacingDistance / 7 * 2;
		int count;
		
		// When a card was just played, the fan is laid out for one card fewer.
		if(ClickedGameObjectIndex == -1)
		{
			count = cards.Count;
		}
		else
		{
			count = cards.Count - 1;
		}
		
		float mScaledThetaSteps;
		float mStartTheta;
		if(isBottombar)
		{
			// Example with 8 cards and the defaults: the step is 14/7 = 2 and the start is 7,
			// giving angles 7, 5 … -7. With 3 cards the step is 4 and the start is 4*2/2 = 4,
			// giving 4, 0, -4.
			mScaledThetaSteps = count > 4 ? cardSpacingDistance / (count - 1) : mThetaSteps;
			mStartTheta = count > 4 ? desiredStartingRotation : mThetaSteps * (count - 1)/2;
		}
		else
		{
			mScaledThetaSteps = count > 4 ? cardSpacingDistance / (count - 1) : mThetaSteps;
			// Example for other seats with 8 cards: the step is 40/7 ≈ 5.71 and the start is 35.
			// With 4 or fewer cards the start is mThetaSteps*(count+2)/2.
			mStartTheta = count > 4 ? desiredStartingRotation : mThetaSteps * (count + 2)/2;
		}
		
		int thetaIndex = 0;
		
		for(int i=0; i<cards.Count;i++)
		{
			// The rotation is applied to the slot's parent, which acts as the pivot. Only the
			// animated path skips the played slot.
			if(gameCardsSprite[i] != null && i != ClickedGameObjectIndex && animation)
			{
				// Position Cards
				gameCardsSprite[i].transform.parent.DOLocalRotate(new Vector3(0,0,mStartTheta-thetaIndex*mScaledThetaSteps),0.2f,RotateMode.Fast);
				thetaIndex++;
			}
			else if(gameCardsSprite[i] != null && !animation)
			{
				gameCardsSprite[i].transform.parent.eulerAngles = new Vector3(0,0,mStartTheta-thetaIndex*mScaledThetaSteps);
				thetaIndex++;
			}
		}
	}

	IEnumerator TempControlLock()
	{
		// Input is held off for 0.1 s. Then every slot is reset so that no stale swipe or tap
		// state survives the play, and input returns after another 0.1 s.
		controlLock = true;
		
		yield return new WaitForSeconds(0.1f);

		for(int i=0;i<gameCardsSprite.Length;i++)
		{	
			gameCardsSprite[i].cardStatus = CardStatus.InHand;
			gameCardsSprite[i].allowOnClick = false;
			gameCardsSprite[i].canPlay = false;
		}

		yield return new WaitForSeconds(0.1f);

		controlLock = false;
	}

	public void cardClicked(GameCard cardUIItem)
	{
		// we need to determine which card is clicked based on the gameobject
		for(int i=0;i<gameCardsSprite.Length; i++){
			
			// The slot is matched by its GameObject, and its index i is the index into cards.
			if(gameCardsSprite[i].gameObject == cardUIItem.gameObject)
			{
				if(gameCardsSprite[i].canPlay == false) 
				{
					// An unplayable card is queued as Preplay instead. showCards plays it once it
					// becomes playable.
					gameCardsSprite[i].cardStatus = CardStatus.Preplay;
					return;
				}
				allowedToPlay = false;

				cardHit = null;
				// cardHit is cleared and input locked, so the same touch can't trigger a second
				// play.
				StartCoroutine(TempControlLock());

				ClickedGameObjectIndex = i;

				// click animation
				cardUIItem.gameObject.SetActive(false);
				// The animation sprite copies the slot's transform, so it starts exactly where the
				// hidden card was.
				CardAnimation.transform.position = cardUIItem.gameObject.transform.position;
				CardAnimation.transform.eulerAngles = cardUIItem.gameObject.transform.eulerAngles;
				CardAnimation.transform.localScale = cardUIItem.gameObject.transform.localScale;

				CardAnimation.sprite = cardUIItem.sprite.sprite;
				CardAnimation.gameObject.SetActive(true);

				// Over 0.25 s the copy flies to a fixed world point, rotating to -10° and scaling
				// to 75.
				CardAnimation.gameObject.transform.DOMove(new Vector3(-7.608902f, -104.2473f,-10.0f),0.25f).SetEase(Ease.InOutQuint);
				CardAnimation.gameObject.transform.DORotate(new Vector3(0.0f,0.0f,-10.0f),0.25f).SetEase(Ease.InOutQuint);
				CardAnimation.gameObject.transform.DOScale(new Vector3(75,75,1),0.25f).SetEase(Ease.InOutQuint);
				
				
				// Random.Range with integers excludes the maximum, so an index from 0 to 13 is
				// drawn, and cardSounds needs at least 14 clips.
				int index = Random.Range(0, 14);
				AudioClip popSound = SoundManager.Instance.cardSounds[index];
				AudioSource.PlayClipAtPoint(popSound, Camera.main.transform.position);
				
				
				// The move sent is cards[i], because slot i shows cards[i].
				gameModel.sendMoving(cards[i], game);


				// The animated fan closes the gap left by the played slot.
				ReorganizeCards();

				return;
			}


		}
		
		// Reached only when no slot owns the given GameCard.
		throw new System.ArgumentException("incorrect card clicked " + cardUIItem, "cardUIItem");
	}

	public void setFloorCard(Card card)
	{
		if(FloorCardSprite != null)
		{
			// A null card hides the sprite but leaves floorCard unchanged. clear() is what resets
			// it.
			if(card != null)
			{
				floorCard = card;
				FloorCardSprite.gameObject.SetActive(true);
			}
			else
			{
				FloorCardSprite.gameObject.SetActive(false);
			}
		}
	}
	
	public Card getFloorCard() 
	{
		return floorCard;
	}
	
	public void clear() 
	{
		CardSprite.gameObject.SetActive(false);
		floorCard = null;
		
		if(FloorCardSprite != null)
		{
			FloorCardSprite.gameObject.SetActive(false);
		}
		
		// Slots 0 to 7 are hidden, skipping empty entries.
		for(int i=0;i<8;i++)
		{
			if(gameCardsSprite[i] != null)
			{
				gameCardsSprite[i].gameObject.SetActive(false);
			}
		}
		
		//Clear project cards
		userbox.SetProjectsCards(null);
		
		// clear userbox
		userbox.SetUsername(string.Empty);
		projects = new List<string>();
		userbox.SetProjects(null);
		cards.Clear();
		
		userbox.timer.Hide();

		userbox.SetDealer(false);
		userbox.SetSuit(SUIT.NONE, string.Empty);
		userbox.SetDouble(string.Empty);
		
		isBidder = false;				
		isMover = false;
		isNextMover = false;

		userbox.SetAvatar(null, null);

	}
	
	public void setStatus(string status) 
	{
		// if spectator, replace "click_to_continue" with "his_turn"
		if (gameModel.isSpectator() || gameModel.getMyPlayerID() != getIndex()) {
			// A spectator, or any seat other than the local player's, never shows
			// click_to_continue. The local seat sees his_turn as your_turn.
			if (status == "click_to_continue") {
				status = "his_turn";
			}
		} else {
			if (status == "his_turn") {
				status = "your_turn";
			}
		}
		
		// Any other status throws ArgumentException, after the rewrites above.
		if (!new string[] { "thinking", "ashkal", "double", "hokom", "sun", "his_turn", "doubling", "doubled", "pass", "wala", "waiting", "100", "400", "50", "baloot", "sira", "clubs", "diamonds", "hearts", "spades", "your_turn", "click_to_continue", "hokom_2" }.Contains(status))
			throw new System.ArgumentException("incorrect value " + status, "status");
		
		if (statusText != status) {
			statusText = status;
			
			// Example: "pass" shows a localized bubble. Waiting and turn statuses hide the bubble
			// instead.
			if (!new string[] { "thinking", "doubling", "his_turn", "your_turn", "waiting", "click_to_continue" }.Contains(status)) 
			{
				userbox.ShowBubble(KUtil.Localize(status));
			}
			else
			{
				userbox.HideBubble();
			}
		}
		// Highlighting is applied on every call, even when the status is unchanged.
		if (new string[] { "thinking", "doubling", "his_turn", "your_turn", "click_to_continue" }.Contains(status)) 
		{
			userbox.HighlightPlayer();
		}
		else
		{
			userbox.DeHighlightPlayer();
		}
	}

	private void simulateSunButtonClick()
	{
		BiddingButtons.Instance.onButtonClick(BiddingButtons.Instance.buttonSun);
	}
	
	
	public bool setCard(Card card, int floorCardsNumber, bool animatedEating = false) {
		
		if (card != null) {
			// If the same card is already visible, it returns false without redrawing or
			// animating.
			if (CardSprite.gameObject.activeSelf) {
				if (this.card != null) {
					if (this.card.toIntRepresentation().Equals(card.toIntRepresentation())) {
						// card is still visible, don't show it again!
						return false;
					}
				}
			}
			
			// check if four cards are played
			bool fourPlayed = true;
			// Checked before this card is shown. If every seat already shows a card, the last
			// trick is complete and this card starts a new one.
			for (int i=1;i<=KConstants.NUM_OF_PLAYERS;i++)
			{
				if (!game.getPlayerByIndex(i).CardSprite.gameObject.activeSelf)
				{
					fourPlayed = false;
					break;
				}
			}
			
			this.card = card;
			CardSprite.sprite = Card.GetCardSprite(card.toStringRepresentation(false));
			
			// positioning of card according to card number
			if (fourPlayed)
			{
				// The first card of a new trick goes at the base depth.
				floorCardsNumber = 0;
			}
			// Example: with 2 cards on the floor, z = -7. Each later card gets a lower z than the
			// one before.
			CardSprite.transform.localPosition = new Vector3(CardSprite.transform.localPosition.x, CardSprite.transform.localPosition.y, -5 - floorCardsNumber);
			
			// reset played game if new card is played
			// don't allow to play a card once four cards are played
			if (fourPlayed)
				game.resetPlayedCards(true);
			else 
				game.resetPlayedCards(false);
			
			// activate card
			CardSprite.gameObject.SetActive(true);
			
			// tween card play
			TweenPlayCard(CardSprite.transform);
			
			return true;
		}
		
		
		// With animatedEating the sprite stays visible for the collection animation. Only the
		// stored card is cleared.
		if (!animatedEating) {
			CardSprite.gameObject.SetActive(false);
		}
		this.card = null;
		
		return false;
	}
	
	public Card getCard() 
	{
		return card;
	}
	
	public string getGameModeText(string gameMode)
	{
		if (gameMode == "sun") return "Sun";
		if (gameMode == "ashkal") return "Ashkal";
		if (gameMode == "hokom") return "Hokom";
		return gameMode;
	}
	
	public string getGameExtraModeText(string gameExtraMode, bool hokomClose)
	{
		// For "d" and "f", hokomClose chooses Closed or Open. Unknown codes are returned
		// unchanged.
		if (gameExtraMode == "d") return (hokomClose ? "Double Closed" : "Double Open");
		if (gameExtraMode == "t") return "Triple";
		if (gameExtraMode == "f") return (hokomClose ? "Four Closed" : "Four Open");
		if (gameExtraMode == "q") return "Qahwa";
		return gameExtraMode;
	}
	
	public void setGameMode(int roundBidder, string gameMode, bool gameHokomThani, SUIT trumpSuit, string gameExtraMode, int gameExtraModePlayerIndex, bool hokomClose)
	{
		// Only the round bidder's box shows the trump suit and mode. Every other seat, or a round
		// with no bidder or mode, gets none.
		if (roundBidder == 0 || gameMode == string.Empty || roundBidder != getIndex()) {
			userbox.SetSuit(SUIT.NONE, string.Empty);
		} else {
			userbox.SetSuit(trumpSuit, getGameModeText(gameMode));
		}
		
		// Only the seat that raised the stake shows the extra-mode label.
		if (gameExtraModePlayerIndex == getIndex()) {
			userbox.SetDouble(KUtil.Localize(getGameExtraModeText(gameExtraMode, hokomClose)));
		} else {
			userbox.SetDouble(string.Empty);
		}
	}
	
	public void SetDealer(bool value)
	{
		userbox.SetDealer(value);
	}
	
	public void setProjects(List<string> projects)
	{
		this.projects = projects;
		
		userbox.SetProjects(projects);
	}
	
	public List<string> getProjects() 
	{ 
		return projects; 
	}
	
	public string getProjectText(string project)
	{
		if (project == "sun") return "Sun";
		return project;
	}
	
	public void setProjectCards(List<Card> cards, int currentSawaCatcher)
	{
		// round is ended, no sawa catcher
		if(currentSawaCatcher == 0)
		{
			userbox.SetProjectsCards(cards);
		}
		else
		{
			userbox.SetProjectsCards(cards);
		}
	}
	
	public void setTimerSecondsDefault(int seconds)
	{
		timerSecondsDefault = seconds;
	}
	
	public void setTimer(List<int> bidder, int mover, List<int> nextMover, bool timerOn, int timerSeconds, int nextMoverSeconds)
	{
		if (!timerOn) {
			userbox.timer.Hide();
			return;
		}
		
		int thisPlayerIndex = getIndex();

		// Example: bidder [2] and seat 2 previously not a bidder gives newIsBidder true, so the
		// box starts a timer of timerSeconds.
		bool newIsBidder = bidder.Contains(thisPlayerIndex);
		bool newIsMover = (mover == thisPlayerIndex);
		bool newIsNextMover = nextMover.Contains(thisPlayerIndex);
		
		// With no role change the running timer is left alone.
		if (newIsBidder == isBidder && isMover == newIsMover && isNextMover == newIsNextMover)
			return;
			
		bool isChange = false;
		// Only one branch runs, in priority order: a bidder change, then a mover change, then a
		// standing next-mover.
		if (newIsBidder != isBidder) {
			if (newIsBidder) {
				userbox.StartTimer(timerSeconds);
				isChange = true;
			}
			
			if (newIsMover) {
				userbox.StartTimer(timerSecondsDefault);
				isChange = true;
			}
		} else if (newIsMover != isMover) {
			if (newIsMover) {
				userbox.StartTimer(timerSecondsDefault);
				isChange = true;
			}
			
			if (newIsNextMover) {
				userbox.StartTimer(nextMoverSeconds);
				isChange = true;
			}
		} else if (newIsNextMover && nextMoverSeconds > 0) {
			// A next-mover whose roles did not change gets a timer only when nextMoverSeconds is
			// positive.
			userbox.StartTimer(nextMoverSeconds);
			isChange = true;
		}
		
		isBidder = newIsBidder;
		isMover = newIsMover;
		isNextMover = newIsNextMover;
		
		// A change that started no timer, such as losing the mover role, hides the timer.
		if (!isChange) {
			userbox.timer.Hide();
		}
	}
	
	public FREE_STATUS GetFreeStatus()
	{
		return freeStatus;
	}
	
	public void SetFreeStatus(FREE_STATUS value)
	{
		freeStatus = value;
		// Both waiting statuses show the entering message. The sit-here button appears only when
		// it is enabled and the seat is FREE.
		if (freeStatus == FREE_STATUS.WAITING_NOT_APPROVED  || freeStatus == FREE_STATUS.WAITING_APPROVED) {
			userbox.ShowEnteringMessage();
		} else if (isSitHereButtonEnabled) {
			if (freeStatus == FREE_STATUS.FREE) {
				userbox.ShowSitHereButton();
			} else {
				userbox.ShowNormalUserbox();
			}
		}
		else
		{
			userbox.ShowNormalUserbox();
		}
	}
	
	public void setPossibleForfeiter(bool isForfeiter)
	{
		this.isForfeiter = isForfeiter;
	}
	
	public bool getPossibleForfeiter()
	{
		return isForfeiter;
	}

	private void TweenPlayCard(Transform cardTransform)
	{
		if(!GameplayTester.isTesting)
		{
			// The card starts at this seat's position with zero scale and a 250° turn, then
			// returns to its table position.
			Vector3 origPos = cardTransform.position;
			Vector3 origRot = cardTransform.eulerAngles;
			Vector3 origScale = cardTransform.localScale;
			
			cardTransform.position = transform.position;
			cardTransform.localScale = Vector3.zero;
			
			cardTransform.Rotate(new Vector3(0.0f, 0.0f,250.0f));
			
			if(!gameModel.isReplacedOrSpectator() && isBottombar)
			{
				// On the local bottom bar the card is restored at once and the click animation
				// copy is hidden, since cardClicked already animated the flight.
				cardTransform.position = origPos;
				cardTransform.eulerAngles = origRot;
				cardTransform.localScale = origScale;
				CardAnimation.gameObject.SetActive(false);
			}
			else
			{
				try
				{
					// Other seats tween back over 0.5 s and play a random card sound.
					cardTransform.DOMove(origPos, 0.5f).SetEase(Ease.InOutQuint);
					cardTransform.DORotate(origRot, 0.5f, RotateMode.Fast).SetEase(Ease.InOutQuint);
					cardTransform.DOScale(origScale, 0.5f).SetEase(Ease.InOutQuint);
					
					
					int index = Random.Range(0, 14);
					AudioClip popSound = SoundManager.Instance.cardSounds[index];
					AudioSource.PlayClipAtPoint(popSound, Camera.main.transform.position);
				}
				catch(System.Exception)
				{
				}
			}
		}
	}
	
	public void SetSitHereButtonEnabled(bool enabled) 
	{
		isSitHereButtonEnabled = enabled;
	}
	
	public void SendSwitchRequest()
	{
		game.sendSwitchRequest(getIndex());
	}

	public string GetUserDbId()
	{
		try
		{
			// Any exception in the lookup, such as a missing room or user, returns "AI".
			return Singleton<SmartFox>.Instance.client.GetActiveRoom().GetUser(this.getIntId()).GetName();
		}
		catch(System.Exception)
		{
			return "AI";
		}
	}
}
