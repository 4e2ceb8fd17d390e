/*
 * Models one playing card as a rank and a suit plus a visibility flag, and converts it to and from
 * a suit-then-rank string and a packed integer. getValue turns the card into a strength score that
 * depends on the GameModel's mode, led suit and trump suit. compareByValue orders two cards by
 * that score. A hidden card renders as the configured card-back design unless the caller asks to
 * show everything.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Card
{
    private RANK rank;
    private SUIT suit;
    /// <summary>
    /// Cards start face up. hideFromAll and showToAll toggle this flag, and toStringRepresentation
    /// reads it to choose between the face and the back.
    /// </summary>
    bool visibleToAll = true;

    public Card(RANK rank, SUIT suit)
    {
        this.rank = rank;
        this.suit = suit;
    }
    /// <summary>
    /// Parses the layout that toStringRepresentation writes: the first character goes to the suit
    /// parser, and the rest of the string, whatever its length, goes to the rank parser.
    /// </summary>
    public Card(string cardStr) : this(RANKMethods.fromStringRepresentation(cardStr.Substring(1)), SUITMethods.fromStringRepresentation(cardStr.Substring(0, 1)))
    {
    }

    public RANK getRank()
    {
        return rank;
    }

    public SUIT getSuit()
    {
        return suit;
    }

    /// <summary>
    /// Always returns the real face, even for a hidden card, because it passes showAll as true.
    /// </summary>
    public string toString()
    {
        return toStringRepresentation(true);
    }

    public bool isVisibleToAll()
    {
        return visibleToAll;
    }

    public void hideFromAll()
    {
        visibleToAll = false;
    }

    public void showToAll()
    {
        visibleToAll = true;
    }

	public string getProjectCardSpriteName()
	{
        // Uses the form that respects visibility, so a hidden card yields a name built from the
        // card-back design rather than from its face.
        return "Minicard-" + toStringRepresentation(false).ToUpper();
    }
    public Sprite GetProjectCardSprite()
    {
        return Resources.Load<Sprite>(getProjectCardSpriteName());
    }

    public static Sprite GetCardSprite(string cardName)
    {
        return Resources.Load<Sprite>(cardName);
    }

    public string toStringRepresentation(bool showAll = false)
    {
        if (!showAll && !isVisibleToAll())
        {
            return Config.GetCardBackDesign();
        }
        return SUITMethods.toStringRepresentation(suit) + RANKMethods.toStringRepresentation(rank);
    }

    public static List<string> cardsToStringRepresentation(List<Card> cards, bool showAll)
    {
        List<string> ret = new List<string>();
        for (int i = 0; i < cards.Count; i++)
        {
            ret.Add(cards[i].toStringRepresentation(showAll));
        }
        return ret;
    }

    public static Card fromIntRepresentation(int intRepresentation)
    {
        // Inverse of toIntRepresentation: subtract the offset of 20, then the remainder mod 13 is
        // the rank index and the quotient is the suit index. Example: 38 gives rank 18 % 13 = 5
        // and suit 18 / 13 = 1.
        return new Card(RANKMethods.fromIntRepresentation((intRepresentation - 20) % 13), SUITMethods.fromIntRepresentation(Mathf.FloorToInt((intRepresentation - 20) / 13)));
    }

    public int toIntRepresentation()
    {
        return SUITMethods.toIntRepresentation(getSuit()) * 13 + RANKMethods.toIntRepresentation(getRank()) + 20;
    }

    public int getValue(GameModel gameModel)
    {
        int ret = 0;

        SUIT suit = getSuit();
        RANK rank = getRank();


        // Base order is seven, eight, nine, jack, queen, king, ten, ace, scoring 1 to 8. Any other
        // rank stays 0.
        if (rank == RANK.SEVEN)
        {
            ret = 1;
        }
        else if (rank == RANK.EIGHT)
        {
            ret = 2;
        }
        else if (rank == RANK.NINE)
        {
            ret = 3;
        }
        else if (rank == RANK.JACK)
        {
            ret = 4;
        }
        else if (rank == RANK.QUEEN)
        {
            ret = 5;
        }
        else if (rank == RANK.KING)
        {
            ret = 6;
        }
        else if (rank == RANK.TEN)
        {
            ret = 7;
        }
        else if (rank == RANK.ACE)
        {
            ret = 8;
        }

        // In sun, cards of the led suit are multiplied by 100, so they beat every off-suit card.
        // In hokom, trump is multiplied by 1000 and led non-trump by 100. Example: trump jack
        // 10000, led ace 800, off-suit ace 8. With no mode set, only the base score is returned.
        if (gameModel.isSun())
        {
            if (suit == gameModel.getCurrentSuit())
            {
                ret *= 100;
            }
        }
        else if (gameModel.isHokom())
        {
            if (suit == gameModel.getTrumpSuit())
            {
                // Only inside the trump suit do the nine and jack rise above the ace's 8, before
                // the 1000 multiplier.
                if (rank == RANK.NINE)
                {
                    ret = 9;
                }
                else if (rank == RANK.JACK)
                {
                    ret = 10;
                }
                ret *= 1000;
            }
            else if (suit == gameModel.getCurrentSuit())
            {
                ret *= 100;
            }
        }

        return ret;
    }

    /// <summary>
    /// Equality and hashing use only rank and suit, so a hidden card and a visible card of the same
    /// face compare equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        Card otherCard = obj as Card;
        if (otherCard == null)
        {
            return false;
        }
        return rank.Equals(otherCard.rank) && suit.Equals(otherCard.suit);
    }

    public override int GetHashCode()
    {
        return rank.GetHashCode() ^ suit.GetHashCode();
    }

    /// <summary>
    /// Returns 1, -1 or 0 by comparing getValue under the same GameModel. It fits a sort comparison
    /// once the model is bound, for example in a lambda.
    /// </summary>
    public static int compareByValue(Card card1, Card card2, GameModel gameModel)
    {
        int value1 = card1.getValue(gameModel);
        int value2 = card2.getValue(gameModel);
        if (value1 > value2)
        {
            return 1;
        }
        else if (value1 < value2)
        {
            return -1;
        }
        else
        {
            return 0;
        }
    }
}
