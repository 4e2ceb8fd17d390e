// 13 Store: the user's aces and subscription, the main screen with its tabs (card backs, room themes, aces packs) and the
// app store's subscriptions, each tab's grid filled from an item prefab, and the store's popups (loading blocker, rooms
// info, error, not enough aces).
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static void Store()
    {
        GameObject canvas = Root("Canvas");
        Store store = Add<Store>(canvas);
        StoreCardItem card = Add<StoreCardItem>(canvas, "CardItem");
        Engine.Fill(card);
        store.CardItemPrefab = StoreItemPrefab(card, card.itemPrice, card.itemPriceObject, card.buyButton, card.activateButton,
            card.itemStatus, card.loadingIndicator, card.BuyItem, card.ActivateItem);
        StoreRoomItem room = Add<StoreRoomItem>(canvas, "RoomItem");
        Engine.Fill(room);
        store.RoomItemPrefab = StoreItemPrefab(room, room.itemPrice, room.itemPriceObject, room.buyButton, room.activateButton,
            room.itemStatus, room.loadingIndicator, room.BuyItem, room.ActivateItem);
        StoreCoinItem pack = Add<StoreCoinItem>(canvas, "AcesPack");
        Engine.Fill(pack);
        pack.gameObject.AddComponent<Button>().onClick.AddListener(pack.BuyItem);
        store.GoldenCardstemPrefab = Engine.MakePrefab(pack.gameObject);
        store.LoadingBlocker = StorePopup<PopupUI>(canvas, "LoadingBlocker");
        store.RoomsInfoPopup = StorePopup<PopupUI>(canvas, "RoomsInfoPopup");
        store.ErrorPopup = StorePopup<ErrorMessagePopupUGUI>(canvas, "ErrorPopup");
        store.NotEnoughAcesPopup = StorePopup<NotEnoughAcesMessagePopupUGUI>(canvas, "NotEnoughAcesPopup");
        Engine.Fill(store);

        Label(store.LoadingBlocker.content.gameObject, "Text", "Loading...");
        store.dontSowToggle.transform.SetParent(store.RoomsInfoPopup.content, false);
        Label(store.dontSowToggle.gameObject, "Label", "Don't show again");
        Label(store.RoomsInfoPopup.content.gameObject, "Text", "Room themes let you create your own rooms.");
        StoreButton(store.RoomsInfoPopup.content.gameObject, "Close", store.CloseRoomsInfoPopup);
        Label(store.ErrorPopup.confirmationButton.gameObject, "Text", "OK");
        Label(store.NotEnoughAcesPopup.confirmationButton.gameObject, "Text", "Buy aces");
        Label(store.NotEnoughAcesPopup.cancelButton.gameObject, "Text", "Cancel");

        StoreButton(store.StoreMainScreen, "Cards", store.CardsButton);
        StoreButton(store.StoreMainScreen, "Rooms", store.RoomsButton);
        StoreButton(store.StoreMainScreen, "Aces", store.CoinsButton);
        StoreButton(store.StoreMainScreen, "Subscribe", store.SubscriptionButton);
        // The app store's subscriptions: each button hands its product id to IAPController, as the inspector wires it.
        StoreButton(store.StoreMainScreen, "Week", () => IAPController.Instance.BuyProductID(IAPController.SUBSCRIPTION_7_ID));
        StoreButton(store.StoreMainScreen, "Month", () => IAPController.Instance.BuyProductID(IAPController.SUBSCRIPTION_30_ID));
        StoreButton(store.StoreMainScreen, "Year", () => IAPController.Instance.BuyProductID(IAPController.SUBSCRIPTION_360_ID));
        store.GoldenCardsGrid.transform.SetParent(store.GoldenCardsScreen.transform, false);
        store.CardsGrid.transform.SetParent(store.CardsScreen.transform, false);
        store.RoomsGrid.transform.SetParent(store.RoomsScreen.transform, false);
        StoreButton(canvas, "Back", store.BackButton);
    }

    // A card back or room theme of the store: price, picture, Buy / Activate (wired as in the prefab), the "Active" mark
    // and the loading mark (both hidden in the prefab).
    static GameObject StoreItemPrefab(Component item, TextMeshProUGUI price, GameObject priceObject, Button buy, Button activate,
        GameObject status, GameObject loading, UnityEngine.Events.UnityAction onBuy, UnityEngine.Events.UnityAction onActivate)
    {
        price.transform.SetParent(priceObject.transform, false);
        Label(status, "Text", "Active");
        Label(loading, "Text", "Loading...");
        Pressing(buy.gameObject, "Buy", onBuy);
        Pressing(activate.gameObject, "Activate", onActivate);
        activate.gameObject.SetActive(false);
        status.SetActive(false);
        loading.SetActive(false);
        return Engine.MakePrefab(item.gameObject);
    }

    // A popup whose blocker is an image, which fades in and out.
    static T StorePopup<T>(GameObject canvas, string name = null) where T : PopupUI
    {
        T popup = Popup<T>(canvas, name);
        popup.blocker.gameObject.AddComponent<Image>();
        return popup;
    }

    static Button StoreButton(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = MenuButton(parent, name, name, onClick);
        button.gameObject.AddComponent<Image>();
        return button;
    }
}
