/*
 * Builds the settings screen: it fills the profile and subscription-day labels from UserInfo, then
 * lays out a row of card-back design cards for the picker. The row holds the built-in design at
 * card 0, one card per owned card item, and a trailing store card. Each card's SettingsCardHandler
 * calls back into clearHighlights, clearDefaults and setCurrentDesign. The static currentDesign
 * index links the picker position to the card whose cardId matches it. The screen also pumps the
 * SmartFox event queue, disconnects on quit, and on logout wipes stored login data before
 * disconnecting.
 */
using SmartFoxClientAPI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class KSettings : MonoBehaviour
{
    public TextMeshProUGUI UserName;
    public TextMeshProUGUI UserEmail;

    public Image Avatar;

    public TextMeshProUGUI SubscriptionFreeDays;
    public TextMeshProUGUI SubscriptionWeeklyDays;
    public TextMeshProUGUI SubscriptionDailyDays;

    public UIPicker designPicker;
    public GameObject design;
    public GameObject storeCard;
    public GameObject designParent;

    /// <summary>
    /// Replaced wholesale by PopulateOwnedItems with the inventory's card items, in inventory
    /// order.
    /// </summary>
    public List<StoreOwnedItem> ownedItemsList = new List<StoreOwnedItem>();
    /// <summary>
    /// Index 0 is the template design card and index i is the owned card with cardId i. Because of
    /// this, a picker index and a cardId mean the same card. The store card is never added here.
    /// </summary>
    public List<GameObject> designsList = new List<GameObject>();

    /// <summary>
    /// Static, so the selected index outlives this component and is reused when the screen is built
    /// again; 0 stands for the built-in design.
    /// </summary>
    static int currentDesign = 0;

    void Start()
    {
        UserName.text = KUtil.FixRTL(UserInfo.UserName);
        UserEmail.text = UserInfo.Email;
        KUtil.SetPersonalAvatarSprite(this, KUtil.GetAvatarUrl(), Avatar);

        SubscriptionFreeDays.text = UserInfo.FreeSubscriptionDays.ToString();
        SubscriptionWeeklyDays.text = UserInfo.WeeklySubscriptionDays.ToString();
        SubscriptionDailyDays.text = UserInfo.DailySubscriptionDays.ToString();

        PopulateOwnedItems();
        // Selection is deferred by 0.1 s rather than done directly inside Start.
        Invoke("SelectDesign", 0.1f);
    }

    /// <summary>
    /// Moves the picker to index currentDesign and marks the card with the same cardId as both
    /// highlighted and chosen. It clears nothing itself, so callers such as FinalizeActivation
    /// reset the other cards first through clearDefaults.
    /// </summary>
    private void SelectDesign()
    {
        designPicker.LerpToItemWithIndex(currentDesign);
        for (int i = 0; i < designsList.Count; i++)
        {
            if (designsList[i].GetComponent<SettingsCardHandler>().getCardId() == currentDesign)
            {
                designsList[i].GetComponent<SettingsCardHandler>().setHighlighted(true);
                designsList[i].GetComponent<SettingsCardHandler>().setChosen(true);
            }
        }
    }

    private void PopulateOwnedItems()
    {

        // The template object itself serves as card 0; its cardId is never set, so it keeps the
        // int default 0.
        design.GetComponent<SettingsCardHandler>().setOriginal(true);
        designsList.Add(design);

        ownedItemsList = UserInfo.Invenotry.GetItemsOfType(CATEGORY_TYPE.CARDS);
        // Counting from 1 makes i both the card id and the slot multiplier. For example, three
        // owned items give cards 1, 2 and 3 at parent x + 200, 400 and 600.
        for (int i = 1; i <= ownedItemsList.Count; i++)
        {
            StoreOwnedItem ownedItem = ownedItemsList[i - 1];
            GameObject newCard = Instantiate(design, new Vector3(designParent.GetComponent<RectTransform>().localPosition.x + 200 * i, designParent.GetComponent<RectTransform>().localPosition.y, -50), Quaternion.identity);
            newCard.GetComponent<RectTransform>().SetParent(designParent.GetComponent<RectTransform>(), false);
            newCard.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            newCard.name = "Design " + i;
            newCard.GetComponent<SettingsCardHandler>().setHighlighted(ownedItem.IsDefault);
            newCard.GetComponent<SettingsCardHandler>().setOriginal(false);
            newCard.GetComponent<SettingsCardHandler>().setOwnedItem(ownedItem);
            newCard.GetComponent<SettingsCardHandler>().setItem(Store.GetStoreItem(ownedItem.ItemId));
            // The inventory's default item starts out both highlighted and chosen.
            newCard.GetComponent<SettingsCardHandler>().setChosen(ownedItem.IsDefault);
            newCard.GetComponent<SettingsCardHandler>().setCardId(i);

            // The spinner stays on until the image callback reaches AddSprite.
            newCard.GetComponent<SettingsCardHandler>().loadingIndicator.SetActive(true);
            Singleton<ImageCacher>.Instance.LoadItemImage(ownedItem.ItemId, ImageCacher.ImageType.InGameImage, (Sprite sprite) =>
            {
                AddSprite(newCard, sprite);
            });

            designsList.Add(newCard);
            // If several owned items are flagged default, the last one wins. If none is,
            // currentDesign keeps whatever value it last held.
            if (ownedItem.IsDefault)
            {
                currentDesign = i;
            }
        }

        // The store card takes the slot after the last design. With three owned items
        // designsList.Count is 4, so it sits at x + 800. It stays out of the list handed to the
        // picker.
        GameObject newStoreCard = Instantiate(storeCard, new Vector3(designParent.GetComponent<RectTransform>().localPosition.x + 200 * designsList.Count, designParent.GetComponent<RectTransform>().localPosition.y, -50), Quaternion.identity);
        newStoreCard.GetComponent<RectTransform>().SetParent(designParent.GetComponent<RectTransform>(), false);
        newStoreCard.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        newStoreCard.name = "Store Card";

        designPicker.setItemsList(designsList);
    }

    private void AddSprite(GameObject waitingForSprite, Sprite sprite)
    {
        // Unity's overloaded null check is also true for destroyed objects, so an image that
        // arrives after its card is gone is ignored.
        if (waitingForSprite != null)
        {
            waitingForSprite.GetComponent<SettingsCardHandler>().loadingIndicator.SetActive(false);
            waitingForSprite.GetComponent<SettingsCardHandler>().imageObject.GetComponent<RawImage>().texture = sprite.texture;
        }
    }

    /// <summary>
    /// Resets every card's chosen and highlighted state along with all its indicators, including
    /// any image spinner still showing.
    /// </summary>
    public void clearDefaults()
    {
        for (int i = 0; i < designsList.Count; i++)
        {
            if (designsList[i] != null)
            {
                designsList[i].GetComponent<SettingsCardHandler>().setChosen(false);
                designsList[i].GetComponent<SettingsCardHandler>().setHighlighted(false);
                designsList[i].GetComponent<SettingsCardHandler>().chosenIndicator.SetActive(false);
                designsList[i].GetComponent<SettingsCardHandler>().loadingIndicator.SetActive(false);
                designsList[i].GetComponent<SettingsCardHandler>().highlightedIndicator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Clears only the highlight state, leaving the chosen card marked; HighlightCard calls it
    /// before highlighting a single card.
    /// </summary>
    public void clearHighlights()
    {
        for (int i = 0; i < designsList.Count; i++)
        {
            if (designsList[i] != null)
            {
                designsList[i].GetComponent<SettingsCardHandler>().setHighlighted(false);
                designsList[i].GetComponent<SettingsCardHandler>().highlightedIndicator.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called after a successful activation with the activated card's id, so the picker and markers
    /// follow the new choice.
    /// </summary>
    public void setCurrentDesign(int currentD)
    {
        currentDesign = currentD;
        SelectDesign();
    }

    public void LoadCancelSubscription()
    {
        ScreenManager.Instance.LoadCancelSubscription();
    }

    void FixedUpdate()
    {
        // Dispatches the SmartFox client's queued events once per physics step, on Unity's main
        // thread.
        SmartFox.Instance.client.ProcessEventQueue();
    }

    void OnApplicationQuit()
    {
        if (SmartFox.Instance.client.IsConnected())
        {
            SmartFox.Instance.client.Disconnect();
        }
    }

    public void OnButtonLogoutClick()
    {
        KUtil.TrackEvent("Settings", "LogoutClicked");

        // Logout removes the stored card-back choice, saved credentials, avatar URL and referral
        // keys. It also blanks the current server's auto-login fields so the next launch does not
        // sign in again.
        PlayerPrefs.DeleteKey("CardBackDesign");
        Config.autoconnect = false;
        PlayerPrefs.DeleteKey("Login");
        PlayerPrefs.DeleteKey("Password");
        PlayerPrefs.DeleteKey("AvatarURL");
        PlayerPrefs.DeleteKey("UserAReferralId");
        PlayerPrefs.DeleteKey("UserBReferralId");
        PlayerPrefs.DeleteKey("ReferralResponseNotCompleted");
        Config.GetCurrentSFS().autologin = string.Empty;
        Config.GetCurrentSFS().autopassword = string.Empty;
        UserInfo.DBId = 0;
        // Clearing DBId and Store.IsLoaded drops this user's identity and store state before the
        // connection closes.
        Store.IsLoaded = false;

        SmartFox.Instance.client.Disconnect();
    }

    public void OnButtonBackClick()
    {
        KUtil.TrackEvent("Settings", "BackClicked");

        ScreenManager.Instance.LoadMenu();
    }
}
