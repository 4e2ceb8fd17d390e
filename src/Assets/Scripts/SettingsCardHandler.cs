/*
 * Holds the state of one card-back card on the settings screen and handles taps on it. The setters
 * keep the chosen and highlighted flags in step with their indicator objects. ActivateCardBack
 * asks the store to make this card the active card back. On success, FinalizeActivation has
 * KSettings reset every card and reselect this card's id.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsCardHandler : MonoBehaviour
{
    public GameObject imageObject;
    public GameObject loadingIndicator;
    public GameObject chosenIndicator;
    public GameObject highlightedIndicator;
    public KSettings settings;
    /// <summary>
    /// Static, so it is shared by every card: only one activation request can be in flight across
    /// the whole row.
    /// </summary>
    public static bool isActivating = false;
    private int cardId;
    private bool isChosen;
    private bool isOriginal;
    private bool isHighlighted;
    private StoreOwnedItem ownedItem;
    private StoreItem item;

    public bool getIsHighLighted()
    {
        return isHighlighted;
    }

    public void setHighlighted(bool iH)
    {
        isHighlighted = iH;
        highlightedIndicator.SetActive(iH);
    }

    public int getCardId()
    {
        return cardId;
    }

    public void setCardId(int cI)
    {
        cardId = cI;
    }

    public bool getIsChosen()
    {
        return isChosen;
    }

    public void setChosen(bool iC)
    {
        isChosen = iC;
        chosenIndicator.SetActive(iC);

    }

    public bool getIsOriginal()
    {
        return this.isOriginal;
    }

    public void setOriginal(bool iO)
    {
        isOriginal = iO;
    }

    public StoreOwnedItem getOwnedItem()
    {
        return ownedItem;
    }

    public void setOwnedItem(StoreOwnedItem oI)
    {
        ownedItem = oI;
    }

    public StoreItem getItem()
    {
        return item;
    }

    public void setItem(StoreItem i)
    {
        item = i;
    }

    public void ActivateCardBack()
    {
        // An unhighlighted card is highlighted first, and because isHighlighted is then true, the
        // same tap goes straight on to activation. Nothing is sent if the card is already chosen
        // or another activation is pending.
        if (!isHighlighted)
        {
            HighlightCard();
        }
        if (isHighlighted && !isActivating && !isChosen)
        {
            isActivating = true;
            loadingIndicator.SetActive(true);
            SendActivation();
        }
    }

    public void HighlightCard()
    {
        settings.clearHighlights();
        setHighlighted(true);
    }

    private void SendActivation()
    {
        Store.StoreRequestDelegate d = delegate (StoreResponse response)
        {
            if (response.Error == null)
            {
                FinalizeActivation();
            }
            else
            {
                // On failure the busy flag and spinner are cleared, and the card stays highlighted
                // but not chosen.
                isActivating = false;
                loadingIndicator.SetActive(false);
            }
        };
        // The built-in card resets the default card back; any other card activates its owned item
        // by id.
        if (isOriginal)
        {
            Store.ResetDefaultCard(d);
        }
        else
        {
            Store.ActivateItem(ownedItem.Id, d);
        }
    }

    private void FinalizeActivation()
    {
        isActivating = false;
        loadingIndicator.SetActive(false);
        // Every card is cleared first, so after setCurrentDesign and setChosen only this card
        // shows as chosen.
        settings.clearDefaults();
        settings.setCurrentDesign(cardId);
        setChosen(true);
    }
}
