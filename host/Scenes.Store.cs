// 13 Store: the user's aces and subscription, the main screen with its tabs (card backs, room themes, aces packs), each
// tab's grid filled from an item prefab, and the store's popups (loading blocker, rooms info, error, not enough aces).
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    static void Store()
    {
        GameObject canvas = Root("Canvas");
        Store store = Add<Store>(canvas);
        store.CardItemPrefab = StoreItemPrefab<StoreCardItem>(canvas, "CardItem");
        store.RoomItemPrefab = StoreItemPrefab<StoreRoomItem>(canvas, "RoomItem");
        StoreCoinItem pack = Add<StoreCoinItem>(canvas, "AcesPack");
        pack.gameObject.AddComponent<Button>().onClick.AddListener(pack.BuyItem);
        store.GoldenCardstemPrefab = Engine.MakePrefab(pack.gameObject);
        store.LoadingBlocker = Popup<PopupUI>(canvas, "LoadingBlocker");
        store.RoomsInfoPopup = Popup<PopupUI>(canvas, "RoomsInfoPopup");
        store.ErrorPopup = Popup<ErrorMessagePopupUGUI>(canvas, "ErrorPopup");
        store.NotEnoughAcesPopup = Popup<NotEnoughAcesMessagePopupUGUI>(canvas, "NotEnoughAcesPopup");
        Engine.Fill(store);

        Label(store.LoadingBlocker.content.gameObject, "Text", "Loading...");
        store.dontSowToggle.transform.SetParent(store.RoomsInfoPopup.content, false);
        Label(store.dontSowToggle.gameObject, "Label", "Don't show again");
        Label(store.RoomsInfoPopup.content.gameObject, "Text", "Room themes let you create your own rooms.");
        Button(store.RoomsInfoPopup.content.gameObject, "Close", store.CloseRoomsInfoPopup);
        Label(store.ErrorPopup.confirmationButton.gameObject, "Text", "OK");
        Label(store.NotEnoughAcesPopup.confirmationButton.gameObject, "Text", "Buy aces");
        Label(store.NotEnoughAcesPopup.cancelButton.gameObject, "Text", "Cancel");

        Button(store.StoreMainScreen, "Cards", store.CardsButton);
        Button(store.StoreMainScreen, "Rooms", store.RoomsButton);
        Button(store.StoreMainScreen, "Aces", store.CoinsButton);
        Button(store.StoreMainScreen, "Subscribe", store.SubscriptionButton);
        store.GoldenCardsGrid.transform.SetParent(store.GoldenCardsScreen.transform, false);
        store.CardsGrid.transform.SetParent(store.CardsScreen.transform, false);
        store.RoomsGrid.transform.SetParent(store.RoomsScreen.transform, false);
        Button(canvas, "Back", store.BackButton);
    }

    // A card back or room theme of the store: price, picture, Buy / Activate, and the "Active" mark.
    static GameObject StoreItemPrefab<T>(GameObject canvas, string name) where T : Component
    {
        T item = Add<T>(canvas, name);
        Engine.Fill(item);
        dynamic card = item;
        card.itemPrice.transform.SetParent(card.itemPriceObject.transform, false);
        Label(card.buyButton.gameObject, "Text", "Buy");
        Label(card.activateButton.gameObject, "Text", "Activate");
        Label(card.itemStatus, "Text", "Active");
        Label(card.loadingIndicator, "Text", "Loading...");
        card.buyButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => card.BuyItem()));
        card.activateButton.onClick.AddListener(new UnityEngine.Events.UnityAction(() => card.ActivateItem()));
        return Engine.MakePrefab(item.gameObject);
    }

    static Button Button(GameObject parent, string name, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Add<Button>(parent, name);
        button.gameObject.AddComponent<Image>();
        Label(button.gameObject, "Text", name);
        button.onClick.AddListener(onClick);
        return button;
    }
}
