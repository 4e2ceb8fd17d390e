/*
 * Holds the client's view of the current round: seat and team IDs, the bid mode and multiplier
 * strings, led and trump suits, rule flags and who moves next. Other code sets these fields, then
 * asks this class whether the local player may play a card, call sawa or forfeit, and how to map
 * seats to screen positions. Most of those checks read players from a KGame passed in. The send
 * methods wrap each client action as a JSON extension message through the shared SmartFox client,
 * and clear resets the round flags.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameModel {
	private int myPlayerID;
	private int myTeamID;
	private int opponentTeamID;
	private string mode;
	private string extraMode;
	private bool hokomClose;
	private bool gameCheating;
	private bool gameFriendly;
	private bool sawaAllowed;
	private bool isSubscriberInCurrentRound;
	private SUIT currentSuit;
	private SUIT trumpSuit;
	private bool ika;
	private bool saveHokomCardRule;
	private int passTimeoutId;
	private bool gameStarted;
	private bool replacedOrSpectator;
	private int mover;
	private List<int> nextMover;

	private int rankLimit;
	
	public bool isSpectator()
	{
		// Seat 0 or -1 means the local user has no seat and only watches. The rotation helpers
		// then return indices unchanged.
		return myPlayerID == 0 || myPlayerID == -1;
	}
	
	public void setSeatIndex(int seatIndex)
	{
		myPlayerID = seatIndex;
	}
	
	public int getMyPlayerID()
	{
		return myPlayerID;
	}
	
	public void setMyTeamID(int myTeamID)
	{
		this.myTeamID = myTeamID;
	}
	
	public int getMyTeamID()
	{
		return myTeamID;
	}
	
	public void setOpponentTeamID(int opponentTeamID)
	{
		this.opponentTeamID = opponentTeamID;
	}
	
	public int getOpponentTeamID()
	{
		return opponentTeamID;
	}
	
	public void setMode(string mode)
	{
		if (this.mode == mode)
		{
			return;
		}
		this.mode = mode;
	}
	
	public string getMode()
	{
		return mode;
	}

	
	public void setExtraMode(string extraMode)
	{
		if (this.extraMode == extraMode)
		{
			return;
		}
		this.extraMode = extraMode;
	}
	
	public string getExtraMode()
	{
		return extraMode;
	}
	
	public void setHokomClose(bool hokomClose)
	{
		if (this.hokomClose == hokomClose)
		{
			return;
		}
		this.hokomClose = hokomClose;
	}
	
	public bool isHokomClose()
	{
		return hokomClose;
	}
	
	public void setGameCheating(bool gameCheating)
	{
		if (this.gameCheating == gameCheating)
		{
			return;
		}
		this.gameCheating = gameCheating;
	}
	
	public bool isGameCheating()
	{
		return gameCheating;
	}
	
	public void setGameFriendly(bool gameFriendly)
	{
		if (this.gameFriendly == gameFriendly)
		{
			return;
		}
		this.gameFriendly = gameFriendly;
	}
	
	public bool isGameFriendly()
	{
		return gameFriendly;
	}
	
	public void setSawaAllowed(bool sawaAllowed)
	{
		if (this.sawaAllowed == sawaAllowed)
		{
			return;
		}
		this.sawaAllowed = sawaAllowed;
	}
	
	public bool isSawaAllowed(KGame game, bool nonStrict = false, bool skip4CardsRule = false, bool skipSubscriberRule = false, bool forceCardVisible = false)
	{
		// Rules are checked in order. The sawaAllowed flag comes first, and nonStrict skips
		// everything after it. Next, no player may still have a card on the table, unless the
		// eating animation is running or forceCardVisible is set. Then the local player must be a
		// subscriber this round and hold at most 4 cards. Each skip flag disables one of these
		// rules.
		if (!sawaAllowed)
		{
			return false;
		}
		if (nonStrict)
		{
			return true;
		}
		if (!forceCardVisible && !game.IsEatingAnimationActive())
		{
			for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++)
			{
				if (game.getPlayerByIndex(i).getCard() != null)
				{
					return false;
				}
			}
		}
		if (!skipSubscriberRule && !this.isSubscriberInCurrentRound)
		{
			return false;
		}
		if (!skip4CardsRule && game.getPlayerByIndex(myPlayerID).getCards().Count() > 4)
		{
			return false;
		}
		return true;
	}

	public bool isPossibleForfeiter(KGame game)
	{
		// Friendly games, spectators and games that have not started never offer forfeiting.
		// Otherwise the player object decides.
		if (isFriendly())
		{
			return false;
		}
		if (isSpectator() || !gameStarted)
		{
			return false;
		}
		return game.getPlayerByIndex(myPlayerID).getPossibleForfeiter();
	}
	
	public void setSubscriberInCurrentRound(bool isSubscriberInCurrentRound)
	{
		if (this.isSubscriberInCurrentRound == isSubscriberInCurrentRound)
		{
			return;
		}
		this.isSubscriberInCurrentRound = isSubscriberInCurrentRound;
	}
	
	public bool getSubscriberInCurrentRound()
	{
		return isSubscriberInCurrentRound;
	}
	
	public void setCurrentSuit(SUIT currentSuit)
	{
		if (this.currentSuit == currentSuit)
		{
			return;
		}
		this.currentSuit = currentSuit;
	}
	
	public SUIT getCurrentSuit()
	{
		return currentSuit;
	}
	
	public void setTrumpSuit(SUIT trumpSuit)
	{
		if (this.trumpSuit == trumpSuit)
		{
			return;
		}
		this.trumpSuit = trumpSuit;
	}
	
	public SUIT getTrumpSuit()
	{
		return trumpSuit;
	}
	
	public void setIka(bool ika)
	{
		if (this.ika == ika)
		{
			return;
		}
		this.ika = ika;
	}
	
	public bool isIka()
	{
		return ika;
	}
	
	public void setSaveHokomCardRule(bool saveHokomCardRule)
	{
		if (this.saveHokomCardRule == saveHokomCardRule)
		{
			return;
		}
		this.saveHokomCardRule = saveHokomCardRule;
	}
	
	public bool isSaveHokomCardRule()
	{
		return saveHokomCardRule;
	}
	
	public void setPassTimeoutId(int passTimeoutId)
	{
		if (this.passTimeoutId == passTimeoutId)
		{
			return;
		}
		this.passTimeoutId = passTimeoutId;
	}
	public int getPassTimeoutId()
	{
		return passTimeoutId;
	}
	
	public void setGameStarted(bool gameStarted)
	{
		if (this.gameStarted == gameStarted)
		{
			return;
		}
		this.gameStarted = gameStarted;
	}
	
	public bool isGameStarted()
	{
		return gameStarted;
	}
	
	public void setReplacedOrSpectator(KGame game, bool replaced, bool spectator)
	{
		// Three outcomes. A replaced player gets the back-to-play popup. A seated player put into
		// spectating gets a wait message that cannot be dismissed, whose text depends on team-mate
		// approval. Any other case closes an open message popup.
		replacedOrSpectator = replaced || spectator;
		if (replaced)
		{
			if (!Popup.Instance.IsShown())
			{
				Popup.ShowBackToPlay(this);
			}
		}
		else if (!isSpectator() && spectator)
		{
			string msg;
			Player player = game.getPlayerByIndex(myPlayerID);
			if (player.GetFreeStatus() == FREE_STATUS.WAITING_NOT_APPROVED)
			{
				msg = "Wait for team mate approve.";
			}
			else
			{
				msg = "Wait for end of round.";
			}
			if (!MessagePopupUGUI.Instance.IsShown())
			{
				MessagePopupUGUI.Instance.Popup(msg, true);
				MessagePopupUGUI.Instance.hideable = false;
			}
		}
		else
		{
			if (MessagePopupUGUI.Instance.IsShown())
			{
				MessagePopupUGUI.Instance.Close();
			}
		}
	}
	
	public bool isReplacedOrSpectator()
	{
		return replacedOrSpectator;
	}
	
	public void setMover(int mover)
	{
		this.mover = mover;
	}
	
	public int getMover()
	{
		return mover;
	}
	
	public void setNextMover(List<int> nextMover)
	{
		this.nextMover = nextMover;
	}
	
	public List<int> getNextMover()
	{
		return nextMover;
	}
	
	public void clear()
	{
		// Resets the mode strings and the round flags. The seat and team IDs, led suit, movers and
		// rank limit are left as they are.
		this.setMode(string.Empty);
		this.setExtraMode(string.Empty);
		this.setHokomClose(false);
		this.setGameCheating(false);
		this.setGameFriendly(false);
		this.setSawaAllowed(false);
        this.setSubscriberInCurrentRound(false);
		this.setTrumpSuit(SUIT.NONE);
		this.setIka(false);
		this.setSaveHokomCardRule(false);
		this.setPassTimeoutId(0);
		this.setGameStarted(false);
		// Set directly, because setReplacedOrSpectator would also open or close popups.
		this.replacedOrSpectator = false;
    }

    public void sendBidding(System.Collections.ICollection response)
	{
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "bid", response, "json");
	}
	
	public void sendApprove(bool approve)
	{
		System.Collections.Hashtable response = new System.Collections.Hashtable();
		response.Add("approve", approve);
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "approve", response, "json");
	}
	
	public void sendBackToGame()
	{
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "back", null, "json");
	}
	
	public void sendSawa(List<Card> sawaCards)
	{
		System.Collections.Hashtable response = new System.Collections.Hashtable();
		response.Add("cards", Card.cardsToStringRepresentation(sawaCards, true));
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "sawa", response, "json");
	}
	
	public void sendMoving(Card card, KGame game)
	{
		// Spectators, null cards and cards rejected by isCardPlayable return here, so no move is
		// sent.
		if (isSpectator())
		{
			return;
		}
		if (card == null)
		{
			return;
		}
		if (!isCardPlayable(card, game))
		{
			return;
		}
        System.Collections.Hashtable response = new System.Collections.Hashtable();
		response.Add("card", card.toStringRepresentation(false));
		if (ProjectButtons.Instance.enabled)
		{
			List<string> projectsList = ProjectButtons.Instance.GetProjects();
			// More than two declared projects only shows a warning. The list is still sent with
			// the move, and the project button is reset.
			if (projectsList.Count() > 2)
			{
                MessagePopupUGUI.Instance.Popup("Too many projects!", true);
			}
			response.Add("projects", projectsList);
			ProjectButtons.Instance.UpdateProjectsButton(false);
		}
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "move", response, "json");
	}

	public void sendCatch(System.Collections.ICollection response)
	{
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "catch", response, "json");
    }

    public void sendCatchDetails(System.Collections.ICollection response)
    {
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "catch_details", response, "json");
	}

	public void sendCatchClose()
	{
		Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtName, "catch_close", null, "json");
    }

    public int getNextPlayerIndex(int playerIndex, int offset = 1)
    {
		if (offset < 0)
        {
            // Seats run from 1 to 4. A negative offset becomes the equivalent forward step: its
            // size is reduced mod 4 and subtracted from 4. Example: seat 1 with offset -1 gives
            // offset 3 and (1 + 3 - 1) % 4 + 1 = 4. Offset -4 gives 4 and lands back on seat 1.
            offset = 4 - -offset % 4; // '%' here is remainder, not modulo
        }
        return (playerIndex + offset - 1) % 4 + 1;
    }
	
	public bool isCheating()
	{
		return gameCheating;
	}
	
	public bool isFriendly()
	{
		return gameFriendly;
	}
	
	public bool isCardPlayable(Card card, KGame game)
	{
		// A cheating game skips every rule below.
		if (isCheating())
		{
			return true;
		}
		List<Card> myCards = game.getPlayerByIndex(getMyPlayerID()).getCards();
		SUIT suit = card.getSuit();
		// When leading a trick in closed hokom, a trump may lead only if every card in hand is
		// trump. Otherwise any lead is legal.
		if (currentSuit == SUIT.NONE)
		{
			if (isHokom() && isHokomClose() && suit == trumpSuit)
			{
				for (int i = 0; i < myCards.Count(); i++)
				{
					if (myCards[i].getSuit() != trumpSuit)
					{
						return false;
					}
				}
			}
			return true;
		}
		// When following, a card off the led suit is refused while the hand still holds the led
		// suit.
		if (suit != currentSuit)
		{
			for (int i = 0; i < myCards.Count(); i++)
			{
				if (myCards[i].getSuit() == currentSuit)
				{
					return false;
				}
			}
		}
		if (isHokom())
		{
			// Hokom only. The current trick winner's score drives the trump rules, and the
			// winner's team is found from its seat. A trick in progress must supply this card.
			Card roundWinnerCard = game.getRoundWinnerCard();
			int roundWinnerCardValue = roundWinnerCard.getValue(this);
			bool isRoundWinnerMyTeam = getPlayerTeam(game.getRoundWinnerIndexByWinnerCard(roundWinnerCard)) == getPlayerTeam(myPlayerID);
			if (isRoundWinnerMyTeam)
			{
				// With ika or the save-hokom rule on, a player whose team is winning the trick is
				// exempt from the trump rules below.
				if (isIka() || isSaveHokomCardRule())
				{
					return true;
				}
			}
			// True when the hand holds a trump scoring above the winner. Example: if the winner is
			// the trump nine (9000), a trump jack (10000) counts and a trump ten (7000) does not.
			bool hasBiggerTrumpThanRoundWinner = false;
			for (int i = 0; i < myCards.Count(); i++)
			{
				if (myCards[i].getSuit() == trumpSuit && myCards[i].getValue(this) > roundWinnerCardValue)
				{
					hasBiggerTrumpThanRoundWinner = true;
					break;
				}
			}
			// Discarding a non-trump off the led suit is refused whenever
			// hasBiggerTrumpThanRoundWinner is true, since that flag implies a trump is in hand.
			if (suit != trumpSuit)
			{
				if (suit != currentSuit)
				{
					if (!hasBiggerTrumpThanRoundWinner)
					{
						return true;
					}
					for (int i = 0; i < myCards.Count(); i++)
					{
						if (myCards[i].getSuit() == trumpSuit)
						{
							return false;
						}
					}
				}
			}
			else if (!isRoundWinnerMyTeam && card.getValue(this) < roundWinnerCardValue && hasBiggerTrumpThanRoundWinner)
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Seats 1 and 3 form team 1, and seats 2 and 4 form team 2. Anything else, including spectator
	/// seats, maps to 0.
	/// </summary>
	public int getPlayerTeam(int playerIndex)
	{
		if (playerIndex == 1 || playerIndex == 3)
		{
			return 1;
		}
		if (playerIndex == 2 || playerIndex == 4)
		{
			return 2;
		}
		return 0;
	}
	
	public bool isMyPlayerNextMover()
	{
		// setNextMover must be called first, because nextMover starts as null.
		return nextMover.Contains(myPlayerID);
	}

	public bool isMyPlayerMover()
	{
		return myPlayerID == mover;
	}
	
	public int getRotatedPlayerIndex(int playerIndex)
	{
		if (isSpectator())
		{
			return playerIndex;
		}
		// Rotates so that the local seat becomes position 1. Example: from seat 3, seat 3 becomes
		// 1, seat 4 becomes 2 and seat 1 becomes 3.
		return (playerIndex - getMyPlayerID() + 4) % 4 + 1;
	}
	
	public int getPlayerIndexByRotatedIndex(int rotatedIndex)
	{
		if (isSpectator())
		{
			return rotatedIndex;
		}
		// Inverse of getRotatedPlayerIndex. From seat 3, rotated 1 gives (1 - 2 + 3) % 4 + 1 = 3,
		// and rotated 2 gives 4.
		return (rotatedIndex - 2 + getMyPlayerID()) % 4 + 1;
	}
	
	public bool isSun()
	{
		// Both sun and ashkal count as sun. An empty mode, as clear leaves it, is neither sun nor
		// hokom.
		return mode == "sun" || mode == "ashkal";
	}
	
	public bool isHokom()
	{
		return mode == "hokom";
	}

	public int GetRankLimit()
	{
		return this.rankLimit;
	}

	public void SetRankLimit(int rankLimit)
	{
		this.rankLimit = rankLimit;
	}


	public bool IsDouble()
	{
		// extraMode holds a one-letter multiplier code. After clear it is empty and matches none
		// of these.
		return extraMode == "d";
	}

	public bool IsTriple()
	{
		return extraMode == "t";
	}

	public bool IsFour()
	{
		return extraMode == "f";
	}

	public bool IsQahwa()
	{
		return extraMode == "q";
	}
}
