/*
 * Tests the store and subscription screens for the default account, which has 500 aces and owns
 * card back 101 without it being active. AtStore and AtSubscription each assert their scene before
 * returning. Got searches the request log, and Aces reads the balance on the server side. Ace
 * purchases go through web requests, while paid packs and subscriptions go through StandInBilling.
 * PayNextPurchase must be set before a click for that payment to succeed, and Confirmed collects
 * the confirmed product ids. The last two tests call Inventory directly.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
    const string Cards = "Canvas/Store/CardsScreen/CardsGrid/CardItem(Clone)";
    const string Packs = "Canvas/Store/GoldenCardsScreen/GoldenCardsGrid/AcesPack(Clone)";

    // Logged in as ahmad (500 aces, owns card back 101 not active), the store opened from the menu.
    static Run AtStore()
    {
        Run run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonStoreClick");
        run.Scene("13 Store");
        return run;
    }

    // Logged in as ahmad, the subscription screen opened from the store.
    static Run AtSubscription()
    {
        Run run = AtStore();
        run.Game.Click("Canvas/Store/StoreMainScreen/Subscribe");
        run.Scene("12 Subscription");
        return run;
    }

    /// <summary>
    /// The default part is empty, and every string contains the empty string, so without a part
    /// only the start is checked.
    /// </summary>
    static bool Got(Run run, string start, string part = "") => run.Server.Received.Any(r => r.StartsWith(start) && r.Contains(part));

    /// <summary>
    /// Reads the balance held by the server, not the one on screen. First throws if the account is
    /// missing.
    /// </summary>
    static int Aces(Run run) => run.Server.Accounts.First(a => a.Login == "ahmad").Aces;

    [Fact]
    public void BrowseTabsAndBackReturnsWhereOpened()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        run.Shows("Canvas/Store/ownedAcesText: \"500\"");
        run.Shows("Canvas/Store/subscriptionStatus: \"Non subscriber\"");
        run.Game.Click("Canvas/Store/StoreMainScreen/Cards");
        run.Shows(Cards + "/activateButton");
        // Prices of 300 and 1000 against 500 aces make card #2 affordable and card #3 not, which
        // the buy tests below rely on.
        run.Shows(Cards + "#2/itemPriceObject/itemPrice: \"300\"");
        run.Shows(Cards + "#3/itemPriceObject/itemPrice: \"1000\"");
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Store/StoreMainScreen/Rooms");
        run.Shows("Room themes let you create your own rooms.");
        run.Shows("RoomItem(Clone)/itemPriceObject/itemPrice: \"500\"");
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Store/StoreMainScreen/Aces");
        run.Shows(Packs + "/coins: \"600\"");
        run.Shows(Packs + "/price: \"س.ر 19.99\"");
        run.Shows(Packs + "#4/price: \"س.ر 199.99\"");
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Back");
        run.Scene("04 Menu");

        // The second part reaches the store from the settings store card. Two Back clicks then
        // return to settings rather than the menu.
        run.Game.Call("Menu.OnButtonSettingsClick");
        run.Game.Call("SettingsStoreCard.GoToStore");
        run.Scene("13 Store");
        run.Shows(Cards + "#2/buyButton");
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Back");
        run.Scene("11 Settings");
    }

    [Fact]
    public void BuyCardBackWithAcesMakesItActive()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        run.Game.Click("Canvas/Store/StoreMainScreen/Cards");
        // Buying item 102 sends buy_item, then make_item_default, then rc. The balance drops from
        // 500 to 200, and the first card shows its activate button again.
        run.Game.Click(Cards + "#2/buyButton");
        Assert.True(Got(run, "web buy_item", "\"item_id\":\"102\""));
        Assert.True(Got(run, "web make_item_default"));
        Assert.True(Got(run, "sfs xt rc"));
        run.Shows("Canvas/Store/ownedAcesText: \"200\"");
        run.Shows(Cards + "#2/itemStatus/Text: \"Active\"");
        run.Shows(Cards + "/activateButton");
        Assert.Equal(200, Aces(run));
        run.Game.Click("Canvas/Back");
        run.Game.Click("Canvas/Back");
        run.Game.Call("Menu.OnButtonPlayClick");
        Assert.Equal("cardback102", Run.Find<KGame>().floorCard.sprite.name);
    }

    [Fact]
    public void ARefusedPurchaseGivesTheBuyButtonBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        // Only the server balance is lowered to 100, so the client still attempts the purchase and
        // the server refuses it with not_enough_aces.
        run.Server.FindAccount("ahmad").Aces = 100;
        run.Game.Click("Canvas/Store/StoreMainScreen/Cards");
        run.Game.Click(Cards + "#2/buyButton");
        run.Shows("ErrorPopup/content/errorBody: \"not_enough_aces\"");
        run.Game.Click("Canvas/ErrorPopup/content/confirmationButton");
        run.Shows(Cards + "#2/buyButton");
        run.Hides(Cards + "#2/loadingIndicator");
    }

    [Fact]
    public void TooFewAcesShowsPopupWhoseConfirmOpensAcesTab()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        run.Game.Click("Canvas/Store/StoreMainScreen/Cards");
        // Card #3 costs 1000, more than the 500 owned, so the client refuses it locally and never
        // sends buy_item. Confirming then switches to the aces packs and hides the card grid.
        run.Game.Click(Cards + "#3/buyButton");
        run.Shows("NotEnoughAcesPopup/content/errorBody: \"you_dont_have_enough_aces\"");
        Assert.False(Got(run, "web buy_item"));
        run.Game.Click("Canvas/NotEnoughAcesPopup/content/confirmationButton");
        run.Shows(Packs + "/coins: \"600\"");
        run.Hides(Cards);
    }

    [Fact]
    public void PackPurchaseFailsUnpaid()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        run.Game.Click("Canvas/Store/StoreMainScreen/Aces");
        // PayNextPurchase is not set, so billing declines. No receipt is sent, nothing is
        // confirmed, and the balance stays at 500.
        run.Game.Click(Packs);
        run.Shows("ErrorPopup/content/errorBody: \"PaymentDeclined\"");
        run.Hides("LoadingBlocker");
        run.Shows("Canvas/Store/ownedAcesText: \"500\"");
        Assert.False(Got(run, "web buy_real_item"));
        Assert.Empty(StandInBilling.Confirmed);
        Assert.Equal(500, Aces(run));
    }

    [Fact]
    public void PaidPackSendsReceiptAndCreditsAces()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        run.Game.Click("Canvas/Store/StoreMainScreen/Aces");
        StandInBilling.PayNextPurchase = true;
        // Pack #2 credits 1600, so the balance goes from 500 to 2100 after the receipt is
        // accepted.
        run.Game.Click(Packs + "#2");
        Assert.True(Got(run, "web buy_real_item", "\"item_id\":\"com.kammelna.1600gold\""));
        Assert.True(Got(run, "sfs xt rs"));
        run.Shows("Canvas/Store/ownedAcesText: \"2100\"");
        run.Hides("LoadingBlocker");
        run.Hides("ErrorPopup/content");
        Assert.Equal(new[] { "com.kammelna.1600gold" }, StandInBilling.Confirmed);
        Assert.Equal(2100, Aces(run));
    }

    [Fact]
    public void RefusedReceiptsCountErrorsAndAlreadyProcessedIsConfirmed()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        IAPController iap = Run.Find<IAPController>();
        // A receipt the server rejects shows the verification error and raises the error count to
        // 1, with nothing confirmed.
        iap.ValidateReceipt("forged", IAPController.COINS_600);
        run.Game.Wait(1);
        run.Shows("ErrorPopup/content/errorBody: \"The purchase could not be verified\"");
        Assert.Equal(1, PlayerPrefs.GetInt("MOBILE_PAYMENT_ERROR Count"));
        Assert.Empty(StandInBilling.Confirmed);

        StandInBilling.PayNextPurchase = true;
        // A paid 600 pack brings the balance from 500 to 1100 and resets the error count to 0.
        iap.BuyProductID(IAPController.COINS_600);
        run.Game.Wait(1);
        Assert.Equal(0, PlayerPrefs.GetInt("MOBILE_PAYMENT_ERROR Count"));
        string receipt = run.Server.Received.Last(r => r.StartsWith("web buy_real_item"));
        // Takes the "StandIn-" token plus the 32 characters after it from the logged receipt
        // request, to replay it.
        string payload = receipt.Substring(receipt.IndexOf("StandIn-"), "StandIn-".Length + 32);
        // Replaying the receipt gets "already processed": the count goes back to 1, the purchase
        // is still confirmed (two in total), and no aces are added.
        iap.ValidateReceipt(payload, IAPController.COINS_600);
        run.Game.Wait(1);
        run.Shows("ErrorPopup/content/errorBody: \"This purchase was already processed\"");
        Assert.Equal(1, PlayerPrefs.GetInt("MOBILE_PAYMENT_ERROR Count"));
        Assert.Equal(2, StandInBilling.Confirmed.Count);
        Assert.Equal(1100, Aces(run));
    }

    [Fact]
    public void SmsCodeSubscribesAndMenuShowsSubscriber()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSubscription();
        // Code 123456 is accepted, adding 30 days and sending an rs message.
        run.Game.Type("Canvas/SubscriptionSMS/SubscribeCode", "123456");
        run.Game.Click("Canvas/SubscriptionSMS/SubscribeButton");
        Assert.True(Got(run, "web jsubscribe", "\"code\":\"123456\""));
        Assert.True(Got(run, "sfs xt rs"));
        run.Shows("Successfully added 30 days to your account.");
        run.Game.Click("Canvas/Back");
        run.Shows("Canvas/Menu/subscriptionStatus: \"Subscriber\"");
    }

    [Fact]
    public void AppStoreSubscriptionFailsUnpaidAndAPaidOneAddsItsDaysAndIsShown()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtStore();
        var output = new System.IO.StringWriter();
        Engine.Output = output;
        var ahmad = run.Server.Accounts.First(a => a.Login == "ahmad");
        // The balance of days is read before the purchases. The Week click fails because no
        // payment was armed, and only the Year purchase adds its 360 days.
        int days = ahmad.DailyDays;
        run.Game.Click("Canvas/Store/StoreMainScreen/Week");
        run.Shows("ErrorPopup/content/errorBody: \"PaymentDeclined\"");
        Assert.False(Got(run, "web mobile_payment_validate2"));
        StandInBilling.PayNextPurchase = true;
        run.Game.Click("Canvas/Store/StoreMainScreen/Year");
        // The long wait gives the mobile payment validation time to finish before its request and
        // the rs message are checked.
        run.Game.Wait(40);
        Assert.True(Got(run, "web mobile_payment_validate2"));
        Assert.True(Got(run, "sfs xt rs"));
        run.Shows("Canvas/Store/subscriptionStatus: \"Subscriber\"");
        Assert.Equal(days + 360, ahmad.DailyDays);
        Assert.Equal(new[] { IAPController.SUBSCRIPTION_360_ID }, StandInBilling.Confirmed);
        Assert.DoesNotContain("Exception", output.ToString());
    }

    [Fact]
    public void WrongSmsCodeShowsItsError()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSubscription();
        // Code 111 is refused. The subscribe button stays available and no rs message is sent.
        run.Game.Type("Canvas/SubscriptionSMS/SubscribeCode", "111");
        run.Game.Click("Canvas/SubscriptionSMS/SubscribeButton");
        run.Shows("ErrorLabel: \"Invalid subscription code\"");
        run.Shows("Canvas/SubscriptionSMS/SubscribeButton");
        Assert.False(Got(run, "sfs xt rs"));
    }

    [Fact]
    public void LeavingTheSmsScreenTakesItsServerHandlersAlong()
    {
        if (Fresh.Run(this)) return;
        using Run run = AtSubscription();
        run.Game.Click("Canvas/Back");
        var output = new System.IO.StringWriter();
        Engine.Output = output;
        // Pushes a subscription update after leaving the screen. The test passes only if nothing
        // writes "Exception" to the output.
        run.Game.Send("{\"_cmd\":\"rs\",\"st\":\"subscribed\",\"wsd\":7}");
        Assert.DoesNotContain("Exception", output.ToString());
    }

    [Fact]
    public void SponsorCardBackGoesOnlyToNonSubscribersWithoutAnActiveCardBack()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtMenu();
        const string sponsor = "sfs set_user_variables {\"c\":104}";
        // Calls TryToAssignAdItem up to 20 times, stopping once the sponsor message for card back
        // 104 is logged. The assertion after the loop requires at least one.
        for (int roll = 0; roll < 20 && !run.Server.Received.Contains(sponsor); roll++)
            new Inventory().TryToAssignAdItem();
        Assert.Contains(sponsor, run.Server.Received);
        run.Game.Call("Menu.OnButtonStoreClick");
        // This update makes the account a subscriber, so 20 more calls must add no sponsor message
        // beyond the count taken here.
        run.Game.Send("{\"_cmd\":\"rs\",\"st\":\"subscribed\",\"wsd\":7}");
        int given = run.Server.Received.Count(r => r == sponsor);
        for (int roll = 0; roll < 20; roll++)
            new Inventory().TryToAssignAdItem();
        Assert.Equal(given, run.Server.Received.Count(r => r == sponsor));
    }

    [Fact]
    public void InventoryActiveItemsAreDefaultOnesAndThemesMustNotBeExpired()
    {
        if (Fresh.Run(this)) return;
        var inventory = new Inventory();
        // Type 1 items are card backs and type 3 items are room themes. The default card back 102
        // is active, while the only default theme is expired, so there is no active theme and its
        // id is -1.
        inventory.UpdateInventory("{\"aces\":7,\"owned_items\":[" +
            "{\"id\":1,\"item_id\":101,\"type\":1,\"is_default\":false}," +
            "{\"id\":2,\"item_id\":102,\"type\":1,\"is_default\":true}," +
            "{\"id\":3,\"item_id\":201,\"type\":3,\"is_default\":true,\"is_expired\":true}]}");
        Assert.Equal(102, inventory.GetActiveCardback().ItemId);
        Assert.Null(inventory.GetActiveRoomTheme());
        Assert.Equal(-1, inventory.GetActiveRoomThemeID());
        // A second update replaces the whole list, so with no card back left the active card back
        // is null, and theme 202 becomes active.
        inventory.UpdateInventory("{\"aces\":7,\"owned_items\":[{\"id\":4,\"item_id\":202,\"type\":3,\"is_default\":true}]}");
        Assert.Null(inventory.GetActiveCardback());
        Assert.Equal(202, inventory.GetActiveRoomThemeID());
    }
}
