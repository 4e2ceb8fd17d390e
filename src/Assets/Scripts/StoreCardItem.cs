/*
 * Drives one card back tile in the store grid. Store.AssignStoreValuesToScene calls
 * PopulateStoreItem, which reads ownership and default status from the inventory; RefreshStatus
 * then shows the price and buy button, the activate button, or the active status. Buying goes
 * through Store.BuyItem and then straight into ActivateItem, which on success clears the active
 * flag on every tile via Store.RefreshCardsStatus before marking this one.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class StoreCardItem : MonoBehaviour {

    public TextMeshProUGUI itemPrice;
    public Image itemImage;

    public Button buyButton;
    public Button activateButton;
    public GameObject itemPriceObject;
    public GameObject itemStatus;
    public GameObject loadingIndicator;

    public bool Activated { get; set; }
    public bool Owned { get; set; }

    /// <summary>
    /// Cached catalog price, compared with the owned aces before any purchase request.
    /// </summary>
    int storeItemPrice;



    StoreItem currentItem;
    /// <summary>
    /// Owned-item id from the inventory, set only once the card is owned; Store.ActivateItem needs
    /// this, not the catalog id.
    /// </summary>
    int id;
    Store storeScript;

    // Use this for initialization
    void Start () {
        // PopulateStoreItem runs right after instantiation, before Start, so the flags are already
        // set when this draws.
        RefreshStatus();
    }
    public void PopulateStoreItem(StoreItem item)
    {
        currentItem = item;
        storeScript = GameObject.Find("Store").GetComponent<Store>();    
        StoreOwnedItem ownedCard = UserInfo.Invenotry.GetItemIfOwned(item.Id);
        if (ownedCard != null)
        {
            id = ownedCard.Id;
            Owned = true; 
            
            if (ownedCard.IsDefault)
            {
                Activated = true;
            }else{
                Activated = false;
            }
            
        }     
 
        storeItemPrice = item.VirtualPrice;
        itemPrice.text = storeItemPrice.ToString();
        itemImage.LoadItemImage(item.Id, ImageCacher.ImageType.Original);
    }

    public void RefreshStatus(){
        loadingIndicator.SetActive(false);
        // Owned and active shows only the status; owned but inactive shows only the activate
        // button; otherwise the price and buy button are shown and the other controls keep their
        // current state.
        if (Owned && Activated)
        {
            itemPriceObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            activateButton.gameObject.SetActive(false);
            itemStatus.SetActive(true);
        }else if (Owned && !Activated)
        {
            itemPriceObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            itemStatus.SetActive(false);
            activateButton.gameObject.SetActive(true);
        }
        else
        {
            itemPriceObject.SetActive(true);
            buyButton.gameObject.SetActive(true);
        }

    }

    void ChangeActivated()
    {
        // RefreshCardsStatus clears Activated on every tile, this one included, so Activated must
        // be set after it.
        storeScript.RefreshCardsStatus();
        Activated = true;
        RefreshStatus();
    }


    public void StartLoading()
    {       
        itemStatus.SetActive(false);
        buyButton.gameObject.SetActive(false);
        activateButton.gameObject.SetActive(false);
        loadingIndicator.SetActive(true);
    }

    public void BuyItem()
    {
        // The balance check is local; a purchase the server still rejects comes back through
        // response.Error.
        if(UserInfo.Invenotry.OwnedAces < storeItemPrice)
        {
            storeScript.NotEnoughAcesPopup.PopQuickError("you_dont_have_enough_aces");
            return;
        }
        StartLoading();
        Store.BuyItem(currentItem.Id, (StoreResponse response) =>
        {
            if (response.Error == null)
            {
                Owned = true;
                id = response.OwnedItem.Id;
                // A successful purchase is activated at once, so a bought card becomes the
                // default.
                ActivateItem();
                KUtil.TrackEvent("Currency", "Buy Cardback", currentItem.Name, currentItem.VirtualPrice);
            }
            else
            {
                buyButton.interactable = true;
                RefreshStatus();
                HandleError(response.Error);
            }
        });
    }

    public void ActivateItem()
    {
        StartLoading();
        Store.ActivateItem(this.id, (StoreResponse response) =>
        {
            if (response.Error == null)
            {
                Activated = true;
                buyButton.gameObject.SetActive(false);
                activateButton.gameObject.SetActive(false);
                itemStatus.SetActive(true);

                ChangeActivated();
            }
            else
            {
                // On failure the activate button is restored so the user can retry.
                activateButton.gameObject.SetActive(true);
                loadingIndicator.SetActive(false);
                HandleError(response.Error);
            }
        });
    }

    void HandleError(string error)
    {
        storeScript.ShowError(error);
    }
}
