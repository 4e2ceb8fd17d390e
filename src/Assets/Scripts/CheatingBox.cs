/*
 * Shows one row on the cheating board, either an eating or a player hand, using the card list at
 * its index. Show rebinds the card buttons on every call and makes them clickable only for the
 * catcher. Clicks and ShowBubble matches are forwarded to CatchButtons.Instance.onCardClicked with
 * the card and its Image.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;
using System.Collections.Generic;
using System.Linq;
using TMPro;


public class CheatingBox : MonoBehaviour
{
    public BoxType boxType;
    public TextMeshProUGUI title;
    public TextMeshProUGUI seat;
    public int index;

    public Image[] cardsSprites;
    List<Card> cards;

    /// <summary>
    /// Titles are 1-based, e.g. index 2 on a player hand becomes "Player 3"; only player hands keep
    /// the seat label.
    /// </summary>
    void Start()
    {
        if (boxType != BoxType.PlayerHand)
            seat.gameObject.SetActive(false);

        if (boxType == BoxType.Eating)
            title.text = KUtil.Localize("Eating " + (index+ 1));

        if (boxType == BoxType.PlayerHand)
            title.text = KUtil.Localize("Player " + (index+ 1));
    }

    public void Show(GameModel gameModel, List<List<Card>> chCards, int cc)
    {
        // With too few lists the box empties its cards and hides every image, so ShowBubble finds
        // nothing to mark.
        if (chCards.Count <= index)
        {
            cards = new List<Card>();
            for (int ic = 0; ic < cardsSprites.Length; ic++)
            {
                cardsSprites[ic].gameObject.SetActive(false);
            }
            return;
        }

        cards = chCards[index];

        // Player ids are 1-based here: index 0 is player 1. A hand is clickable only for the
        // catcher and only if it belongs to the other team.
        bool isCatcher = cc == gameModel.getMyPlayerID();
        if (boxType == BoxType.PlayerHand)
        {
            isCatcher = isCatcher && gameModel.getPlayerTeam(gameModel.getMyPlayerID()) != gameModel.getPlayerTeam(index+1);
        }

        for (int ic = 0; ic < cardsSprites.Length; ic++)
        {
            var item = cardsSprites[ic];
            if (chCards[index].Count <= ic)
            {
                item.gameObject.SetActive(false);
            }
            else
            {
                // Removing old listeners keeps repeated Show calls from stacking handlers on the
                // same button.
                Button oldButton = item.GetComponent<Button>();
                if (oldButton != null)
                {
                    oldButton.onClick.RemoveAllListeners();
                }
   
                item.sprite = Card.GetCardSprite(chCards[index][ic].toStringRepresentation(false));
                Image checkSprite = item.transform.GetChild(0).GetComponent<Image>();
                checkSprite.sprite = SpritesStore.Instance.CheatingCheckInactive;
                item.gameObject.SetActive(true);

                if (oldButton != null && isCatcher)
                {
                    oldButton.onClick.AddListener(() => cardClicked(oldButton));
                }
            }
        }
    }

    private void cardClicked(Button cardUIItem)
    {
        int cardIndex = -1;
        Image cardImageComponent = cardUIItem.GetComponent<Image>();
        // Maps the clicked button back to its slot by matching its Image; a button outside this
        // row throws.
        for (int i = 0; i < cardsSprites.Length; i++)
        {
            if (cardsSprites[i] == cardImageComponent)
            {
                cardIndex = i;
            }
        }
        if (cardIndex == -1)
        {
            throw new System.ArgumentException("incorrect card clicked " + cardUIItem, "cardUIItem");
        }
        processCardClick(cardIndex);
    }

    void processCardClick(int cardIndex, string bubbleType = null)
    {
        CatchButtons.Instance.onCardClicked(cards[cardIndex], cardIndex, cardsSprites[cardIndex], new Object(), bubbleType);
    }

    public void ShowBubble(Card card, string type)
    {
        // Marks only the first card that is visible to all and equal to the given card, then
        // stops.
        for (int ic = 0; ic < cards.Count; ic++)
        {
            if (cards[ic].isVisibleToAll() && cards[ic].Equals(card))
            {
                processCardClick(ic, type);
                break;
            }
        }
    }

}
