/*
 * One room-theme tile in the store. PopulateStoreItem fills the tile from a StoreItem and the
 * user's inventory, and RefreshStatus then shows one of three things: the price and buy button,
 * the activate button, or the active status. BuyItem first checks the user's aces against the
 * price, calls Store.BuyItem, and on success goes straight on to ActivateItem. The Owned,
 * Activated and id values set along this path decide which controls RefreshStatus shows.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class StoreRoomItem : MonoBehaviour {

    public TextMeshProUGUI itemPrice;
    public Image itemImage;

    public Button buyButton;
    public Button activateButton;
    public GameObject itemPriceObject;
    public GameObject itemStatus;
    public GameObject loadingIndicator;

    public bool Activated { get; set; }
    public bool Owned { get; set; }

    int storeItemPrice;

    StoreItem currentItem;
    /// <summary>
    /// This is the owned-item Id (StoreOwnedItem.Id), not the catalog item Id, and it is what
    /// ActivateItem sends.
    /// </summary>
    int id;
    Store storeScript;

    /// <summary>
    /// The tile shows Owned and Activated as they stand by now, because PopulateStoreItem does not
    /// refresh the tile itself.
    /// </summary>
    void Start () {
        RefreshStatus();
    }

    public void PopulateStoreItem(StoreItem item)
    {
        currentItem = item;
        storeScript = GameObject.Find("Store").GetComponent<Store>();
        StoreOwnedItem ownedRoom = UserInfo.Invenotry.GetItemIfOwned(item.Id);
        // An expired ownership counts as not owned, so the tile offers the item for sale again.
        if (ownedRoom != null && !ownedRoom.IsExpired)
        {
            id = ownedRoom.Id;
            Owned = true;
            Activated = ownedRoom.IsDefault;
        }

        storeItemPrice = item.VirtualPrice;
        itemPrice.text = storeItemPrice.ToString();
        itemImage.LoadItemImage(item.Id, ImageCacher.ImageType.Original);
    }

    public void RefreshStatus()
    {
        loadingIndicator.SetActive(false);
        if (Owned && Activated)
        {
            itemPriceObject.SetActive(false);
            buyButton.gameObject.SetActive(false);
            activateButton.gameObject.SetActive(false);
            itemStatus.SetActive(true);
        }
        else if (Owned && !Activated)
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

    void StartLoading()
    {
        itemStatus.SetActive(false);
        buyButton.gameObject.SetActive(false);
        activateButton.gameObject.SetActive(false);
        loadingIndicator.SetActive(true);
    }

    public void BuyItem()
    {
        // The check is local and runs before any request. For example, 120 aces against a price of
        // 150 shows the error and sends nothing.
        if (UserInfo.Invenotry.OwnedAces < storeItemPrice)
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
                // The new owned Id must replace id before ActivateItem runs, since activation
                // sends that id.
                id = response.OwnedItem.Id;
                ActivateItem();
                KUtil.TrackEvent("Currency", "Buy Room Theme", currentItem.Name, currentItem.VirtualPrice);
            }
            else
            {
                RefreshStatus();
                storeScript.ShowError(response.Error);
            }
        });
    }

    public void ActivateItem()
    {
        StartLoading();
        Store.ActivateItem(id, (StoreResponse response) =>
        {
            if (response.Error == null)
            {
                // RefreshRoomsStatus runs while this tile's Activated is still false, and only
                // then does this tile mark itself active and redraw.
                storeScript.RefreshRoomsStatus();
                Activated = true;
                RefreshStatus();
            }
            else
            {
                RefreshStatus();
                storeScript.ShowError(response.Error);
            }
        });
    }
}
