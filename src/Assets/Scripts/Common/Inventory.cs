/*
 * Holds the player's owned store items and ace count as parsed from a server JSON payload, and
 * answers lookups over that list. UpdateInventory replaces the whole list and then raises
 * InventoryUpdated, so listeners read a complete snapshot. TryToAssignAdItem depends on Store
 * being loaded and on UserInfo's subscription state, and at most once per instance it may publish
 * an advertisement card to the server as a user variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;

public class Inventory
{
    public int OwnedAces { get; set; }
    public Action InventoryUpdated;

    private bool triedAssignAd;

    private List<StoreOwnedItem> ownedItems = new List<StoreOwnedItem>();

    public void UpdateInventory(string jsonString)
    {
        // Clearing first means items missing from the new payload disappear, because the list is a
        // full replacement and not a merge.
        ownedItems.Clear();
        JsonData data = JsonMapper.ToObject(jsonString);

        OwnedAces = Convert.ToInt32((data["aces"]).ToString());

        for (int i = 0; i < data["owned_items"].Count; i++)
        {
            StoreOwnedItem item = new StoreOwnedItem(data["owned_items"][i]);
            ownedItems.Add(item);
        }

        if (InventoryUpdated != null)
        {
            InventoryUpdated();
        }
    }

    public void TryToAssignAdItem()
    {
        if (triedAssignAd)
        {
            return;
        }
        else
        {
            // Until the store loads, the method subscribes itself to StoreLoaded and leaves
            // triedAssignAd false, so the attempt runs again when loading finishes.
            if (!Store.IsLoaded)
            {
                Store.StoreLoaded += TryToAssignAdItem;
                return;
            }

            triedAssignAd = true;
        }

        var ads = Store.GetCategoryItems(CATEGORY_TYPE.CARDS).Where(c => c.IsAdvertisement).ToList().Random();

        // UnityEngine.Random.value lies in [0, 1], so this passes about 80% of the time.
        bool advertisementPossibility = UnityEngine.Random.value <= 0.8f;

        if (ads != null && !UserInfo.IsSubscribed() && UserInfo.Invenotry.GetActiveCardback() == null && advertisementPossibility)
        {
            Hashtable sfsObject = new Hashtable();
            // Key "c" carries the chosen ad item's Id as a SmartFox user variable.
            sfsObject.Add("c", ads.Id);

            Singleton<SmartFox>.Instance.client.SetUserVariables(sfsObject);
        }
    }

    public List<StoreOwnedItem> GetItems()
    {
        // Returns the internal list itself, so a caller's changes alter this inventory, and
        // UpdateInventory clears that same list in place.
        return ownedItems;
    }


    public List<StoreOwnedItem> GetItemsOfType(CATEGORY_TYPE type)
    {
        return ownedItems.Where(i => i.Type == type).ToList();
    }

    public StoreOwnedItem GetItem(int ownedItemId)
    {
        // Matches on the owned-item Id, while GetItemIfOwned matches ItemId instead.
        return ownedItems.Where(i => i.Id == ownedItemId).FirstOrDefault();
    }

    public StoreOwnedItem GetItemIfOwned(int itemId)
    {
        return ownedItems.Where(i => i.ItemId == itemId).FirstOrDefault();
    }

    public StoreOwnedItem GetActiveCardback()
    {
        return ownedItems.Where(i => i.Type == CATEGORY_TYPE.CARDS && i.IsDefault).FirstOrDefault();
    }

    public StoreOwnedItem GetActiveCard()
    {
        return ownedItems.Where(i => i.Type == CATEGORY_TYPE.CARDS && i.IsDefault).FirstOrDefault();
    }

    public StoreOwnedItem GetActiveRoomTheme()
    {
        return ownedItems.Where(i => i.Type == CATEGORY_TYPE.ROOMS && i.IsDefault && !i.IsExpired).FirstOrDefault();
    }

    public int GetActiveRoomThemeID()
    {
        var theme = ownedItems.Where(i => i.Type == CATEGORY_TYPE.ROOMS && i.IsDefault && !i.IsExpired).FirstOrDefault();
        if (theme != null)
        {
            return theme.ItemId;
        }

        // -1 means there is no unexpired default room theme, the same "no theme" value that
        // RoomData.themeId uses.
        return -1;
    }
}
