// 04 Menu: the lobby.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    /// <summary>
    /// These are partial declarations; MenuAvatar's body is in Scenes.Avatar.cs.
    /// </summary>
    static partial void MenuSupport(GameObject canvas);
    static partial void MenuOnboarding(GameObject canvas);
    static partial void MenuAvatar(GameObject canvas);

    static void Menu()
    {
        GameObject canvas = Root("Canvas");
        // The lobby's Menu and JoinManager both sit on the canvas.
        Menu menu = Add<Menu>(canvas);
        JoinManager join = Add<JoinManager>(canvas);

        // The scene's one popup of each kind, which the menu, the create-room popup and the join manager share.
        OnlyForSubscribersPopupUI subscribers = MenuPopup<OnlyForSubscribersPopupUI>(canvas, "OnlyForSubscribersPopup");
        Label(subscribers.content.gameObject, "Text", "Only for subscribers");
        Label(subscribers.LaterButton.gameObject, "Text", "Later");
        Label(subscribers.SubscribeButton.gameObject, "Text", "Subscribe");
        ErrorMessagePopupUGUI error = MenuPopup<ErrorMessagePopupUGUI>(canvas, "ErrorPopup");
        Label(error.confirmationButton.gameObject, "Text", "OK");
        join.OnlyForSubscribersPopupUI = subscribers;
        join.ErrorPopup = error;
        menu.OnlyForSubscribersInstance = subscribers;
        // The create-room popup and the rooms list are built and assigned before
        // Engine.Fill(menu). UserSubranks is sized to 4 for the same step.
        menu.CreateGamePopup = MenuCreateGame(canvas, subscribers);
        menu.RoomsListPopup = MenuRoomsList(canvas);
        menu.UserSubranks = new Image[4];
        Engine.Fill(menu);

        ExitPopup exit = MenuPopup<ExitPopup>(canvas, "ExitPopup");
        MenuButton(exit.content.gameObject, "CloseAppButton", "Close the app", exit.OnButtonCloseAppClick);
        MenuButton(exit.content.gameObject, "LogoutButton", "Log out", exit.OnButtonLogoutClick);
        MenuButton(exit.content.gameObject, "CancelButton", "Cancel", exit.HidePopup);

        MenuButton(menu.gameObject, "PlayButton", "Play now", menu.OnButtonPlayClick);
        MenuButton(menu.gameObject, "RoomsButton", "Rooms", menu.OnButtonRoomsClick);
        MenuButton(menu.gameObject, "CreateRoomButton", "Create room", menu.OnCreateRoomClick);
        MenuButton(menu.gameObject, "StoreButton", "Store", menu.OnButtonStoreClick);
        MenuButton(menu.gameObject, "SettingsButton", "Settings", menu.OnButtonSettingsClick);
        MenuButton(menu.gameObject, "ExitButton", "Exit", exit.Show);
        // Moving these two popups to the end of the canvas's children places them after the
        // create-room, rooms and exit popups. In Unity UI, later siblings draw over earlier ones.
        subscribers.transform.SetAsLastSibling();
        error.transform.SetAsLastSibling();

        MenuSupport(canvas);
        MenuOnboarding(canvas);
        // MenuAvatar runs last. It finds Menu with GetComponentInChildren and adds a Button to
        // menu.Avatar, which is read after Engine.Fill(menu).
        MenuAvatar(canvas);
    }

    // The create-room popup: name and options on its content; the password and seats modals and the loading state beside it.
    static CreateGamePopup MenuCreateGame(GameObject canvas, OnlyForSubscribersPopupUI subscribers)
    {
        CreateGamePopup create = MenuPopup<CreateGamePopup>(canvas, "CreateGamePopup", p => p.SubscribersPopup = subscribers);
        // The password modal, the seats modal and the loading background are parented to the popup
        // object itself, not to its content, and all start hidden.
        foreach (GameObject aside in new[] { create.RoomPassword, create.RoomSeats, create.LoadingBackground })
        {
            aside.transform.SetParent(create.transform, false);
            aside.SetActive(false);
        }
        create.LoadingIndicator.transform.SetParent(create.LoadingBackground.transform, false);
        create.LoadingIndicator.SetActive(false);

        create.PasswordInput.transform.SetParent(create.RoomPassword.transform, false);
        MenuButton(create.RoomPassword, "AcceptButton", "OK", create.AcceptPasswordModal);
        MenuButton(create.RoomPassword, "CancelButton", "Cancel", create.CancelPasswordModal);

        // The default is index 1, "NoCheating".
        MenuRadio(create.CheatingRadio, "Cheating", "NoCheating").Toggles[1].isOn = true;
        // The listener sits only on toggle 0. With two toggles in one group, every switch changes
        // toggle 0's value, so OnCheatingRadioChange sees each change.
        create.CheatingRadio.GetComponent<ToggleGroupIndexer>().Toggles[0].onValueChanged.AddListener(on => create.OnCheatingRadioChange());
        // Index 2 here is "10s", because the radio order is NoLimit, 30s, 10s, 5s.
        MenuRadio(create.SpeedRadio, "NoLimit", "30s", "10s", "5s").Toggles[2].isOn = true;
        MenuRadio(create.FriendlyRadio, "Friendly", "Competitive").Toggles[1].isOn = true;
        foreach (ToggleGroup seat in new[] { create.Seat1Radio, create.Seat2Radio, create.Seat3Radio, create.Seat4Radio })
        {
            seat.transform.SetParent(create.RoomSeats.transform, false);
            // Each of the four seat radios defaults to "Player", at index 0.
            MenuRadio(seat, "Player", "AI").Toggles[0].isOn = true;
        }
        MenuButton(create.RoomSeats, "AcceptButton", "OK", create.AcceptSeatsModal);

        KDropMenu ranks = create.RankSelect;
        // The dropdown holds 8 rank names, while the room card's RankSprites holds 9 entries,
        // Rank-0 through Rank-8.
        ranks.items = new System.Collections.Generic.List<string> { "beginner", "intermediate", "advanced", "professional", "expert", "master", "elite", "king" };
        ranks.gameObject.AddComponent<Button>().onClick.AddListener(ranks.Toggle);
        // Each list item from the prefab gets a Button and a "Text" label child.
        ranks.listItemPrefab.AddComponent<Button>();
        Add<TextMeshProUGUI>(ranks.listItemPrefab, "Text");

        MenuButton(create.content.gameObject, "PasswordButton", "Password", create.ShowPasswordModal);
        MenuButton(create.content.gameObject, "SeatsButton", "Seats", create.ShowSeatsModal);
        MenuButton(create.content.gameObject, "CreateButton", "Create", create.OnCreateGameClick);
        MenuButton(create.content.gameObject, "CloseButton", "Close", create.HidePopup);
        return create;
    }

    // The rooms list: a card a room (from the Room Card prefab), and the password prompt of a locked room.
    static RoomsListPopup MenuRoomsList(GameObject canvas)
    {
        // The room-card prefab is passed through the set callback that MenuPopup hands on to
        // Popup.
        RoomsListPopup rooms = MenuPopup<RoomsListPopup>(canvas, "RoomsListPopup", p => p.roomCardPrefab = MenuRoomCard());
        Label(rooms.roomPasswordUI, "Text", "Room password");
        rooms.passwordInput.transform.SetParent(rooms.roomPasswordUI.transform, false);
        MenuButton(rooms.roomPasswordUI, "OkButton", "OK", rooms.OnPasswordEntred);
        rooms.roomPasswordUI.SetActive(false);
        MenuButton(rooms.content.gameObject, "CloseButton", "Close", rooms.HidePopup);
        return rooms;
    }

    static GameObject MenuRoomCard()
    {
        // The card is built as a plain GameObject that carries RoomCardButtons, so every clone
        // wires its own buttons in Awake.
        GameObject go = new GameObject("Room Card", typeof(RoomCard), typeof(LayoutElement), typeof(BoxCollider2D), typeof(RoomCardButtons));
        RoomCard card = go.GetComponent<RoomCard>();
        card.LockedSprites = MenuSprites("Locked", "Unlocked");
        card.PlayingTypeSprites = MenuSprites("Friendly", "Competitive");
        card.CheatingSprites = MenuSprites("Cheating", "NoCheating");
        // Sprite order here is Speed5s, Speed10s, Speed30s, NoLimit, the reverse of the SpeedRadio
        // toggles. Index 2 is Speed30s here but "10s" in the radio.
        card.GameSpeedSprites = MenuSprites("Speed5s", "Speed10s", "Speed30s", "NoLimit");
        card.RankSprites = MenuSprites("Rank-0", "Rank-1", "Rank-2", "Rank-3", "Rank-4", "Rank-5", "Rank-6", "Rank-7", "Rank-8");
        Engine.Fill(card);
        Label(card.roomWatchButton.gameObject, "Text", "Watch");
        Label(card.roomJoinTeam1Button.gameObject, "Text", "Join team 1");
        Label(card.roomJoinTeam2Button.gameObject, "Text", "Join team 2");
        // The disabled team buttons get an empty label.
        Label(card.roomDisabledTeam1Button.gameObject, "Text", "");
        Label(card.roomDisabledTeam2Button.gameObject, "Text", "");
        return Engine.MakePrefab(go);
    }

    // ---- helpers of this scene ----

    /// <summary>A popup as Popup makes it, its blocker carrying the dimming image that the slides fade.</summary>
    static T MenuPopup<T>(GameObject parent, string name, Action<T> set = null) where T : PopupUI
    {
        T popup = Popup(parent, name, set);
        // The Image is added to the blocker after Popup returns.
        popup.blocker.gameObject.AddComponent<Image>();
        return popup;
    }

    /// <summary>A radio group: its toggles, named after their choices, indexed in order by a ToggleGroupIndexer.</summary>
    static ToggleGroupIndexer MenuRadio(ToggleGroup group, params string[] choices)
    {
        // Toggle i is named choices[i], so MenuRadio(g, "Player", "AI") gives Toggles[0] = Player
        // and Toggles[1] = AI. Each toggle joins the group, which allows only one choice on at a
        // time.
        ToggleGroupIndexer indexer = group.gameObject.AddComponent<ToggleGroupIndexer>();
        indexer.Toggles = new Toggle[choices.Length];
        for (int i = 0; i < choices.Length; i++)
        {
            indexer.Toggles[i] = Add<Toggle>(group.gameObject, choices[i]);
            indexer.Toggles[i].group = group;
        }
        return indexer;
    }

    /// <summary>
    /// This returns one placeholder sprite per name, in the order the names are given.
    /// </summary>
    static Sprite[] MenuSprites(params string[] names) => Array.ConvertAll(names, Sprite.Placeholder);
}

/// <summary>The Room Card prefab's button calls, as its inspector holds them (a clone keeps them).</summary>
public class RoomCardButtons : MonoBehaviour
{
    void Awake()
    {
        RoomCard card = GetComponent<RoomCard>();
        // Team 1 joins with index 0 and team 2 with index 1.
        card.roomJoinTeam1Button.onClick.AddListener(() => card.OnJoinRoomTeamClick(0));
        card.roomJoinTeam2Button.onClick.AddListener(() => card.OnJoinRoomTeamClick(1));
        card.roomWatchButton.onClick.AddListener(card.OnWatchRoomClick);
    }
}
