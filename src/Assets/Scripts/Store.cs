/*
 * Keeps the store catalog in static state and drives the store scene's UI from it. LoadStore posts
 * the user's credentials to the get_inventory web module and fills StoreCategories through
 * UpdateStore. BuyItem, ActivateItem and ResetDefaultCard also call UpdateStore after each
 * successful request, so the catalog and inventory stay current. When the scene starts, Start
 * reads StoreCategories to build card, room and golden card tiles, then switches between the main
 * screen and the category screens by scaling their RectTransforms. The static requests report back
 * through StoreRequestDelegate with a StoreResponse whose Error is null on success.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using SmartFoxClientAPI;
using UnityEngine.SceneManagement;
using LitJson;
using UnityEngine.UI;
using System;

public class Store : MonoBehaviour {

    /// <summary>
    /// Error key strings; REQUEST_FAILED is the Error set by StoreResponse.Failed when a web
    /// request yields no data.
    /// </summary>
    public const string EXPIRED_THEME = "room_theme_is_expired";
    public const string REQUEST_FAILED = "request_failed";
    public const string NOT_ENOUGH_ACES = "not_enough_aces";
    public const string ALREADY_OWNS_CARD = "this_card_is_already_purchased";

    /// <summary>
    /// Runs once per request, with Error null on success and an error string otherwise.
    /// </summary>
    public delegate void StoreRequestDelegate(StoreResponse response);

    public TextMeshProUGUI ownedAcesText;
    public TextMeshProUGUI subscriptionStatus;

    public GameObject StoreMainScreen;
    public PopupUI LoadingBlocker;
    public PopupUI RoomsInfoPopup;
    public ErrorMessagePopupUGUI ErrorPopup;
    public NotEnoughAcesMessagePopupUGUI NotEnoughAcesPopup;

    /// <summary>
    /// When on at CloseRoomsInfoPopup, the rooms info popup is suppressed on later visits.
    /// </summary>
    public Toggle dontSowToggle;

    public GameObject GoldenCardstemPrefab;
    public GameObject GoldenCardsGrid;
    public GameObject GoldenCardsScreen;

    public GameObject CardItemPrefab;
    public GameObject CardsGrid;
    public GameObject CardsScreen;

    public GameObject RoomItemPrefab;
    public GameObject RoomsGrid;
    public GameObject RoomsScreen;

    /// <summary>
    /// PlayerPrefs key; only its presence is checked, so the stored value does not matter.
    /// </summary>
    public static string DONT_SHOW_ROOMS_INFO = "DSRI";

    /// <summary>
    /// Stays null until LoadStore first runs; Start, GetCategory and UpdateStore expect it to be
    /// non-null.
    /// </summary>
    public static List<StoreCategory> StoreCategories { get; set; }


    /// <summary>
    /// Raised after a successful LoadStore response has been parsed and IsLoaded set.
    /// </summary>
    public static event System.Action StoreLoaded;
    /// <summary>
    /// While false, each LoadStore call issues a new request; once true, LoadStore does nothing.
    /// </summary>
    public static bool IsLoaded { get; set; }

    /// <summary>
    /// Expects LoadStore to have completed, since the tiles are built from StoreCategories here.
    /// </summary>
    private void Start()
    {
        ownedAcesText.text = UserInfo.Invenotry.OwnedAces.ToString();
        RegisterSFSSceneCallbacks();
        // All three category screens are made active so their tiles exist and run Start;
        // visibility is then handled by scale in EnableMainScreen.
        GoldenCardsScreen.SetActive(true);
        CardsScreen.SetActive(true);
        RoomsScreen.SetActive(true);

        // Cards
        StoreCategory card = StoreCategories
             .Where(cat => cat.Name == "Cards")
             .FirstOrDefault();
        // Each lookup is by display name and expects that category to be present; the kind of tile
        // built comes from the category's Type, not its name.
        AssignStoreValuesToScene(card);


        // Rooms
        StoreCategory room = StoreCategories
             .Where(cat => cat.Name == "Rooms")
             .FirstOrDefault();
        AssignStoreValuesToScene(room);

        // Aces
        StoreCategory aces = StoreCategories
             .Where(cat => cat.Name == "Aces")
             .FirstOrDefault();
        // Aces items produce tiles only if the server's type code maps to GOLDEN_CARDS (0), since
        // AssignStoreValuesToScene has branches only for GOLDEN_CARDS, CARDS and ROOMS.
        AssignStoreValuesToScene(aces);



        EnableMainScreen();

        if (UserInfo.IsSubscribed())
        {
            subscriptionStatus.text = KUtil.Localize("Subscriber");
        }
        else
        {
            subscriptionStatus.text = KUtil.Localize("Non subscriber");
        }

        // Index 11 is what SettingsStoreCard records, so arriving from settings opens the card
        // backs screen directly.
        if (ScreenManager.getPreviousSceneIndex() == 11)
        {//settings
            CardsButton();
        }
    }

    private void FixedUpdate()
    {
        // Dispatches the SmartFox client's queued events every fixed step while this scene is
        // loaded.
        Singleton<SmartFox>.Instance.client.ProcessEventQueue();
    }

    public void OnDestroy()
    {
        // The handlers were added to a static event and to the IAPController singleton, which
        // outlive this scene; removing them stops calls into a destroyed Store.
        UnregisterSFSSceneCallbacks();
    }

    /// <summary>
    /// Instantiates one tile per item under the grid for the category's Type; a category of any
    /// other type adds nothing.
    /// </summary>
    private void AssignStoreValuesToScene(StoreCategory currentCategory)
    {

        // Golden card items are all shown, advertisement items included, unlike the two branches
        // below.
        if (currentCategory.Type == CATEGORY_TYPE.GOLDEN_CARDS)
        {
            for (int i = 0; i < currentCategory.ListOfStoreItems.Count; i++)
            {
                GameObject newCard = Instantiate(GoldenCardstemPrefab);
                newCard.transform.SetParent(GoldenCardsGrid.transform, false);
                StoreCoinItem newCardScript = newCard.GetComponent<StoreCoinItem>();
                
                newCardScript.PopulateItems(currentCategory.ListOfStoreItems[i]);
            }
        }
        else if (currentCategory.Type == CATEGORY_TYPE.CARDS)
        {// logic for cardbacks
            for (int i = 0; i < currentCategory.ListOfStoreItems.Count; i++)
            {
                // Advertisement card backs get no tile here; AssignNewCardAdItem picks from them
                // instead.
                if (currentCategory.ListOfStoreItems[i].IsAdvertisement) continue;

                GameObject newCard = Instantiate(CardItemPrefab);
                newCard.transform.SetParent(CardsGrid.transform, false);
                StoreCardItem newCardScript = newCard.GetComponent<StoreCardItem>();

                newCardScript.PopulateStoreItem(currentCategory.ListOfStoreItems[i]);
            }
        }
        else if (currentCategory.Type == CATEGORY_TYPE.ROOMS)
        {// logic for Rooms
            for (int i = 0; i < currentCategory.ListOfStoreItems.Count; i++)
            {
                if (currentCategory.ListOfStoreItems[i].IsAdvertisement) continue;

                GameObject newRoom = Instantiate(RoomItemPrefab);
                newRoom.transform.SetParent(RoomsGrid.transform, false);
                StoreRoomItem newRoomScript = newRoom.GetComponent<StoreRoomItem>();

                newRoomScript.PopulateStoreItem(currentCategory.ListOfStoreItems[i]);
            }
        }
    }

    /// <summary>
    /// Clears Activated on every card tile and redraws it; StoreCardItem.ChangeActivated calls this
    /// before marking its own tile, so only one card shows as active.
    /// </summary>
    public void RefreshCardsStatus()
    {
        foreach (Transform card in CardsGrid.transform) {
            card.GetComponent<StoreCardItem>().Activated = false;
            card.GetComponent<StoreCardItem>().RefreshStatus();
        }
    }

    /// <summary>
    /// Clears Activated on every room tile and redraws it.
    /// </summary>
    public void RefreshRoomsStatus()
    {
        foreach (Transform room in RoomsGrid.transform)
        {
            room.GetComponent<StoreRoomItem>().Activated = false;
            room.GetComponent<StoreRoomItem>().RefreshStatus();
        }
    }

    private void IAPController_OnIAPPurchaseComplete(string productID)
    {
        ownedAcesText.text = UserInfo.Invenotry.OwnedAces.ToString();
        HideLoadingBlocker();
    }

    private void IAPController_OnIAPPurchaseFailed(string productID, string error)
    {

        HideLoadingBlocker();


        Debug.Log(error);
        // A user cancellation closes the blocker silently; any other error text is shown as is,
        // without localization.
        if (error != "UserCancelled")
        {
            ErrorPopup.PopQuickError(error);

        }
    }

    public void BackButton()
    {
        // Full scale on the main screen means no category screen is open, so Back leaves the
        // store; otherwise it returns to the main screen.
        if (StoreMainScreen.GetComponent<RectTransform>().localScale == new Vector3(1, 1, 1))
        {
            if (ScreenManager.getPreviousSceneIndex() == 11)
            {//settings
                // Overwrites 11 before returning to settings, so Start and BackButton no longer
                // see the settings index on the next store visit.
                ScreenManager.setPreviousSceneIndex(13);
                SceneManager.LoadScene("11 Settings");
            }
            else
            {
                SceneManager.LoadScene("04 Menu");
            }
            
        }
        else
        {
            EnableMainScreen();
        }
    }

    /// <summary>
    /// Screens are hidden by zero scale rather than deactivated, so tiles keep their state and
    /// BackButton can test the main screen's scale.
    /// </summary>
    public void EnableMainScreen()
    {
        StoreMainScreen.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        GoldenCardsScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        CardsScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        RoomsScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
    }
   
    public void CardsButton()
    {
        StoreMainScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        CardsScreen.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        // Redraws every card tile from its current Owned and Activated flags each time this screen
        // opens.
        foreach (Transform card in CardsGrid.transform)
        {
            card.GetComponent<StoreCardItem>().RefreshStatus();
        }
    }

    public void RoomsButton()
    {
        StoreMainScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        RoomsScreen.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        // The popup shows on every visit until CloseRoomsInfoPopup has stored the key.
        if (!PlayerPrefs.HasKey(DONT_SHOW_ROOMS_INFO))
        {
            RoomsInfoPopup.SlideFromRight();
        }
    }

    /// <summary>
    /// Zeroes every other screen because NotEnoughAcesMessagePopupUGUI also calls this while the
    /// cards screen is open.
    /// </summary>
    public void CoinsButton()
    {
        StoreMainScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        RoomsScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        CardsScreen.GetComponent<RectTransform>().localScale = new Vector3(0, 0, 0);
        GoldenCardsScreen.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
    }

    public void CloseRoomsInfoPopup()
    {
        // The key is written only when the toggle is on; closing without it lets the popup show
        // again next time.
        if (dontSowToggle.isOn)
        {
            PlayerPrefs.SetInt(DONT_SHOW_ROOMS_INFO, 1);
        }
        RoomsInfoPopup.SlideToRight();
    }

    public void SubscriptionButton()
    {
        ScreenManager.Instance.LoadSubscription();
    }

    public void ShowLoadingBlocker()
    {
        LoadingBlocker.Show();
    }

    public void HideLoadingBlocker()
    {
        LoadingBlocker.HidePopup();
    }

    /// <summary>
    /// The error is used as a localization key; StoreCardItem passes server error_message strings
    /// or REQUEST_FAILED here.
    /// </summary>
    public void ShowError(string error)
    {
        ErrorPopup.PopQuickError(KUtil.Localize(error));
    }

    private void RegisterSFSSceneCallbacks()
    {
        // Each subscription here is paired with a removal in UnregisterSFSSceneCallbacks, called
        // from Start and OnDestroy respectively.
        SFSEvent.onExtensionResponse += OnExtensionResponse;
        IAPController.Instance.OnIAPPurchaseComplete += IAPController_OnIAPPurchaseComplete;
        IAPController.Instance.OnIAPPurchaseFailed += IAPController_OnIAPPurchaseFailed;
    }

    private void UnregisterSFSSceneCallbacks()
    {
        SFSEvent.onExtensionResponse -= OnExtensionResponse;
        IAPController.Instance.OnIAPPurchaseComplete -= IAPController_OnIAPPurchaseComplete;
        IAPController.Instance.OnIAPPurchaseFailed -= IAPController_OnIAPPurchaseFailed;
    }



    private void OnExtensionResponse(object data, string type)
    {

        // Only JSON extension messages are handled; a missing _cmd becomes an empty string and
        // matches no case.
        if (type == "json")
        {

            JsonData dataObj = (JsonData)data;
            string cmd = JSONUtil.Get(dataObj, "_cmd", string.Empty);

            switch (cmd)
            {
                case "rs":
                    // The label is only ever switched to Subscriber here, never back; the null
                    // check covers an unassigned label.
                    UserInfo.SetSubscribeParameters(dataObj);
                    if (UserInfo.IsSubscribed() && subscriptionStatus != null)
                    {
                        subscriptionStatus.text = KUtil.Localize("Subscriber");
                    }
                    break;
            }
        }
    }

    public static void LoadStore()
    {

        if (IsLoaded) return;
        // A fresh list is created before the request so UpdateStore's Clear has a list to work on;
        // until the response arrives, readers see it empty.
        StoreCategories = new List<StoreCategory>();

        var url = Config.GetCurrentSFS().webUrl + "/?module=get_inventory&type=json";
        var form = new WWWForm();

        // Every web module in this class authenticates with the stored email and password sent as
        // form fields.
        form.AddField("email", UserInfo.Email);
        form.AddField("password", UserInfo.Password);

        WWW www = new WWW(url, form);
        // Null data means the request failed; IsLoaded stays false so a later LoadStore call
        // retries, and StoreLoaded is not raised.
        CoroutineDummy.WWWRequest(www, delegate (string data) {
            if (data != null)
            {
                UpdateStore(data);
                IsLoaded = true;
                if(StoreLoaded != null)
                {
                    StoreLoaded.Invoke();
                }

            }
        });
    }

    /// <summary>
    /// Needs StoreCategories already created by LoadStore, since it clears the list rather than
    /// replacing it.
    /// </summary>
    public static void UpdateStore(string data)
    {
        // Inventory is updated from the same response before the categories, so lookups made
        // afterwards see the new ownership.
        UserInfo.Invenotry.UpdateInventory(data);

        JsonData dataObj = JsonMapper.ToObject(data);
        StoreCategories.Clear();

        // Expects a categories array; each entry becomes a StoreCategory, in server order.
        for (int i = 0; i < dataObj["categories"].Count; i++)
        {
            StoreCategory category = new StoreCategory(dataObj["categories"][i]);
            StoreCategories.Add(category);
        }

        // The store scene may not be loaded when a request finishes; the balance label is
        // refreshed only if an object named Store exists.
        GameObject storeGO = GameObject.Find("Store");

        if (storeGO != null)
        {
            Store store = storeGO.GetComponent<Store>();
            store.ownedAcesText.text = UserInfo.Invenotry.OwnedAces.ToString();
        }

    }

    /// <summary>
    /// Each id becomes a repeated recipient[] field; with no ids, no recipient fields are sent. On
    /// success, response.Recipients holds the ids the server returns, if any.
    /// </summary>
    public static void BuyItem(int itemId, StoreRequestDelegate callback, params string[] ids)
    {
        WWWForm form = new WWWForm();
        string url = Config.GetCurrentSFS().webUrl + "/?module=buy_item&type=json";
        
        form.AddField("email", UserInfo.Email);
        form.AddField("password", UserInfo.Password);
        form.AddField("item_id", itemId);

        foreach (string id in ids)
        {
            form.AddField("recipient[]", id);
        }

        WWW www = new WWW(url, form);
        CoroutineDummy.WWWRequest(www, delegate (string data) {
            if(data != null)
            {
                // Success is decided by whether the JSON has an error_message key.
                JsonData dataObj = JsonMapper.ToObject(www.text);

                if (!dataObj.Keys.Contains("error_message"))
                {
                    // UpdateStore runs before the response is built, so GetStoreItem and
                    // GetItemIfOwned read the refreshed catalog and inventory.
                    UpdateStore(data);

                    StoreResponse response = new StoreResponse()
                    {
                        Item = GetStoreItem(itemId),
                        OwnedItem = UserInfo.Invenotry.GetItemIfOwned(itemId),
                        Error = null
                    };

                    if (dataObj.Keys.Contains("recipients"))
                    {
                        int[] recipients = new int[dataObj["recipients"].Count];

                        for(int i = 0; i < dataObj["recipients"].Count; i++)
                        {
                            // Each recipient is parsed from its JSON text, so both the number 42
                            // and the string "42" give 42.
                            recipients[i] = int.Parse(dataObj["recipients"][i].ToString());
                        }
                        response.Recipients = recipients;
                    }

                    callback(response);
                }
                else
                {
                    KLogger.LogError("Error Purchising Item: " + dataObj["error_message"].ToString());
                    callback(new StoreResponse()
                    {
                        OwnedItem = null,
                        Error = dataObj["error_message"].ToString()
                    });
                }

                
            }
            else
            {
                // No data at all maps to StoreResponse.Failed, so callers see REQUEST_FAILED as
                // Error.
                callback(StoreResponse.Failed);
            }
            
        });
    }

    /// <summary>
    /// ownedItemId is the inventory's owned-item id, not the catalog item id; it is sent as
    /// user_item_id.
    /// </summary>
    public static void ActivateItem(int ownedItemId, StoreRequestDelegate callback)
    {
        WWWForm form = new WWWForm();
        string url = Config.GetCurrentSFS().webUrl + "/?module=make_item_default&type=json";


        form.AddField("email", UserInfo.Email);
        form.AddField("password", UserInfo.Password);
        form.AddField("user_item_id", ownedItemId);
       
        WWW www = new WWW(url, form);
        CoroutineDummy.WWWRequest(www, delegate (string data) {
            if(data != null)
            {
                JsonData dataObj = JsonMapper.ToObject(www.text);

                if (!dataObj.Keys.Contains("error_message"))
                {
                    UpdateStore(data);

                    // OwnedItem is looked up after UpdateStore has reloaded the inventory.
                    callback(new StoreResponse()
                    {
                        OwnedItem = UserInfo.Invenotry.GetItem(ownedItemId),
                        Error = null
                    });

                    // Sent after the callback: an rc command with no parameters to the current
                    // zone's extension.
                    Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rc", null, "json");
                }
                else
                {
                    KLogger.LogError("Error Purchising Item: " + dataObj["error_message"].ToString());
                    callback(new StoreResponse()
                    {
                        OwnedItem = null,
                        Error = dataObj["error_message"].ToString()
                    });
                }

            }
            else
            {
                callback(StoreResponse.Failed);
            }
        });
    }

    /// <summary>
    /// On success the callback gets an empty StoreResponse with Error null; failure handling
    /// matches ActivateItem.
    /// </summary>
    public static void ResetDefaultCard(StoreRequestDelegate callback)
    {
        WWWForm form = new WWWForm();
        string url = Config.GetCurrentSFS().webUrl + "/?module=reset_default_card&type=json";


        form.AddField("email", UserInfo.Email);
        form.AddField("password", UserInfo.Password);

        WWW www = new WWW(url, form);
        CoroutineDummy.WWWRequest(www, delegate (string data) {
            if(data != null)
            {
                JsonData dataObj = JsonMapper.ToObject(www.text);

                if (!dataObj.Keys.Contains("error_message"))
                {
                    UpdateStore(data);

                    callback(new StoreResponse());

                    Singleton<SmartFox>.Instance.client.SendXtMessage(Config.GetCurrentSFS().xtZoneName, "rc", null, "json");
                }
                else
                {
                    KLogger.LogError("Error Purchising Item: " + dataObj["error_message"].ToString());
                    callback(new StoreResponse()
                    {
                        Error = dataObj["error_message"].ToString()
                    });
                }

            }
            else
            {
                callback(StoreResponse.Failed);
            }
        });
    }

    /// <summary>
    /// Returns null when no category has that type; StoreCategories must already be set.
    /// </summary>
    public static StoreCategory GetCategory(CATEGORY_TYPE type)
    {
        return StoreCategories.Where(c => c.Type == type).FirstOrDefault();
    }

    public static List<StoreItem> GetCategoryItems(CATEGORY_TYPE type)
    {
        // An empty list comes back only before loading; once loaded, a category of the requested
        // type is expected to exist.
        if(StoreCategories != null)
        {
            return StoreCategories.Where(c => c.Type == type).FirstOrDefault().ListOfStoreItems;
        }
        
        return new List<StoreItem>();
    }

    public static StoreItem GetStoreItem(int itemID)
    {
        if (StoreCategories != null)
        {
            // Searches items across all categories and returns the first with that Id, or null.
            return StoreCategories.SelectMany(c => c.ListOfStoreItems).Where(i => i.Id == itemID).FirstOrDefault();
        }
        
        return null;
    }

    /// <summary>
    /// Runs from the component's Inspector context menu; expects at least one advertisement card
    /// back, picks one at random and publishes its Id as SmartFox user variable c.
    /// </summary>
    [ContextMenu("Assign new Ad Card Back")]
    public void AssignNewCardAdItem()
    {
        StoreItem randomAd = GetCategoryItems(CATEGORY_TYPE.CARDS).Where(c => c.IsAdvertisement).ToList().Random();
        Hashtable userVariables = new Hashtable();
        userVariables.Add("c", randomAd.Id);
        Singleton<SmartFox>.Instance.client.SetUserVariables(userVariables);
        
        Debug.Log("___# special AD cardback assigned: <" + randomAd.Name + ">");
    }
}

public class StoreResponse
{

    public StoreOwnedItem OwnedItem { get; set; }
    public StoreItem Item { get; set; }
    public string Error { get; set; }
    public int[] Recipients { get; set; }

    /// <summary>
    /// Builds a new instance on each read, so a caller that changes one cannot affect later
    /// failures.
    /// </summary>
    public static StoreResponse Failed
    {
        get
        {
            StoreResponse failedResponse = new StoreResponse()
            {
                Error = Store.REQUEST_FAILED
            };
            return failedResponse;
        }
    }
}
