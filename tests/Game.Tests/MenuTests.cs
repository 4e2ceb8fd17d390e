/*
 * Tests the menu reached after logging in: the profile, quick play, the rooms list, watching a
 * full room, creating rooms, rejoining after a restart, and logging out. Each test starts at the
 * menu through Run.AtMenu and can change the test server's accounts and rooms before the program
 * starts. It then calls menu handlers or clicks paths in the scene and asserts on the shown text,
 * the active scene and the messages the server received. SatDown, Card and Room are shared checks
 * and builders that pin down the seat asked for, a room card's path and made-up rooms.
 */
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using Xunit;

public class MenuTests
{
    /// <summary>
    /// Path prefix of the create-room popup, joined to child paths such as "content/NameInput".
    /// </summary>
    const string Create = "Canvas/CreateGamePopup/";

    // The room list's card of that room.
    static string Card(string room) => Engine.PathOf(UnityEngine.Object.FindObjectsOfType<RoomCard>().First(c => c.roomData.name == room).gameObject) + "/";

    // The last set_seat the stand-in got: it asked for this seat of this room.
    static void SatDown(Run run, int room, int seat)
    {
        // Last, not First, so a refused set_seat sent earlier does not count; it throws if no
        // set_seat was sent at all.
        string setSeat = run.Server.Received.Last(r => r.StartsWith("sfs xt set_seat "));
        Assert.EndsWith(" room " + room, setSeat);
        Assert.Contains("\"seat\":\"" + seat + "\"", setSeat);
        run.Scene("05 Game");
    }

    /// <summary>
    /// Builds a room with the given number of taken seats, numbered from zero. Seat ids are 600 + 4
    /// × room id + index, so Room(21, 3) holds ids 684, 685 and 686, named P0 to P2, with no
    /// password.
    /// </summary>
    static ZoneRoom Room(int id, int taken, bool friendly = true, int rank = 0) =>
        new ZoneRoom { Id = id, Name = "Room " + id, Rank = rank, Friendly = friendly,
            Seats = Enumerable.Range(0, taken).Select(i => new Seat { Id = 600 + id * 4 + i, Name = "P" + i }).ToList() };

    [Fact]
    public void MenuShowsTheProfileAndJoinsTheLobby()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Shows("Canvas/Menu/UserName: \"Ahmad\"");
        run.Shows("Canvas/Menu/UserPoints: \"2500\"");
        run.Shows("Canvas/Menu/UserNumericRank: \"120\"");
        run.Shows("image  Canvas/Menu/UserRank: Rank-2");
        run.Shows("Canvas/Menu/subscriptionStatus: \"Non subscriber\"");
        Assert.Contains("web get_inventory {\"email\":\"ahmad@example.com\",\"password\":\"secret1\"}", run.Server.Received);
        Assert.Contains("sfs xt rooms_info {} room 1", run.Server.Received);
        Assert.True(Store.IsLoaded);
        // The default server rooms are already in JoinManager after the lobby's rooms_info
        // request, six in all.
        Assert.Equal(6, JoinManager.Instance.RoomsList.Count);
    }

    [Fact]
    public void QuickPlaySitsInTheFullestFittingRoom()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        // With the default rooms, quick play asks for seat 2 of room 11.
        run.Game.Call("Menu.OnButtonPlayClick");
        SatDown(run, 11, 2);
    }

    [Fact]
    public void QuickPlayKeepsNewPlayersToFriendlyOpenRoomsOfTheirRankAndGoesOnAfterARefusal()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu(prepare: s =>
        {
            // The account is marked as new, and seven rooms replace the default ones. Room 21 has
            // a password, 22 allows cheating, 23 needs rank 1, 24 is not friendly, 26 is full and
            // 25 has 1001 on its Kicked list. That leaves 25, with two seats taken, and the empty
            // 27 as the only open, friendly, rank-0 rooms with a free seat.
            s.Accounts.First(a => a.Login == "ahmad").Rank = "new";
            ZoneRoom locked = Room(21, 3), cheating = Room(22, 3), ranked = Room(23, 3, rank: 1), serious = Room(24, 3, friendly: false), kicked = Room(25, 2);
            locked.Password = "x";
            cheating.Cheating = true;
            kicked.Kicked.Add(1001);
            s.Rooms = new[] { locked, cheating, ranked, serious, Room(26, 4), kicked, Room(27, 0) }.ToList();
        });
        run.Game.Call("Menu.OnButtonPlayClick");
        // A set_seat for room 25 must have gone out and been refused, and quick play must then go
        // on to room 27. It takes seat 1 there.
        Assert.Contains(run.Server.Received, r => r.StartsWith("sfs xt set_seat ") && r.EndsWith(" room 25"));
        SatDown(run, 27, 1);
    }

    [Fact]
    public void QuickPlayCreatesAQuickRoomWhenNoneFits()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu("sara", "secret2");
        run.Game.Call("Menu.OnButtonPlayClick");
        // Single fails if create_room was sent twice or not at all.
        string created = run.Server.Received.Single(r => r.StartsWith("sfs create_room "));
        Assert.StartsWith("sfs create_room {\"name\":\"Quick Room ", created);
        // The whole variables object is compared as text, so a change in key order or any value
        // breaks the match.
        Assert.Contains("\"variables\":{\"pcs\":\"1,0,0,0,1,1,1,1\",\"AIPlayers\":0,\"v\":\"1.0.0\",\"Timer\":2,\"p\":1,\"r\":3,\"ORO\":1002}", created);
        run.Scene("05 Game");
    }

    [Fact]
    public void JoinATeamFromTheRoomsList()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonRoomsClick");
        run.Game.Click(Card("Friendly Majlis") + "roomJoinTeam2Button");
        SatDown(run, 12, 2);
    }

    [Fact]
    public void RoomsListShowsTheRoomsAndWhatRefusesAJoin()
    {
        if (Fresh.Run(this)) return;
        // Adds 1001 to room 11's Kicked list before the program starts, so joining it later is
        // refused.
        using var run = Run.AtMenu(prepare: s => s.Rooms.First(r => r.Id == 11).Kicked.Add(1001));
        run.Game.Call("Menu.OnButtonRoomsClick");
        run.Shows(Card("Riyadh Nights") + "Player1Name: \"Fahad\"");
        run.Shows(Card("Riyadh Nights") + "Team1Points: \"45\"");
        run.Shows(Card("Full House") + "roomDisabledTeam2Button/Text: \"Team is full\"");
        run.Shows(Card("Kings Court") + "roomDisabledTeam1Button/Text: \"elite\"");
        run.Shows(Card("Kings Court") + "Player1Rank: Rank-7");
        run.Shows(Card("Locked Diwan") + "LockStatus: Locked");
        run.Shows(Card("Friendly Majlis") + "PlayingType: Friendly");
        run.Shows(Card("Friendly Majlis") + "GameSpeed: Speed30s");
        run.Shows(Card("Cheaters Den") + "CheatingStatus: Cheating");
        run.Game.Click("Canvas/RoomsListPopup/content/CloseButton");
        // A room_info update for the full room leaves one name empty. After the list is reopened,
        // that card shows a team-2 join button instead of the disabled one.
        run.Game.Send("{\"_cmd\":\"room_info\",\"gn\":\"Full House\",\"fpl\":2,\"pri\":2111,\"gp\":0,\"t\":15,\"ron\":\"\",\"pna\":[\"Omar\",\"\",\"Ali\",\"Reem\"]}");
        run.Game.Call("Menu.OnButtonRoomsClick");
        run.Shows(Card("Full House") + "roomJoinTeam2Button");

        run.Game.Click(Card("Riyadh Nights") + "roomJoinTeam2Button");
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"You have been kicked\"");
        run.Game.Click("Canvas/ErrorPopup/content/confirmationButton");

        // The cheating room's join is stopped by the popup for subscribers only, because the
        // default account is not a subscriber.
        run.Game.Click(Card("Cheaters Den") + "roomJoinTeam1Button");
        run.Shows("Canvas/OnlyForSubscribersPopup/content/Text: \"Only for subscribers\"");
        run.Game.Click("Canvas/OnlyForSubscribersPopup/content/LaterButton");

        // A wrong password gives an error and leaves the user free to try again on the same card.
        // The right one then seats the user in room 14.
        run.Game.Click(Card("Locked Diwan") + "roomJoinTeam1Button");
        run.Game.Type("Canvas/RoomsListPopup/content/roomPasswordUI/passwordInput", "9999");
        run.Game.Click("Canvas/RoomsListPopup/content/roomPasswordUI/OkButton");
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"Wrong Password.\"");
        run.Game.Click("Canvas/ErrorPopup/content/confirmationButton");
        run.Game.Click(Card("Locked Diwan") + "roomJoinTeam1Button");
        run.Game.Type("Canvas/RoomsListPopup/content/roomPasswordUI/passwordInput", "1234");
        run.Game.Click("Canvas/RoomsListPopup/content/roomPasswordUI/OkButton");
        SatDown(run, 14, 1);
    }

    [Fact]
    public void RoomsListShowsAFullRoomAfterAFreeOneTheUserMayJoinInEitherOrder()
    {
        if (Fresh.Run(this)) return;
        // Runs with both orders of the server's list. The using var is disposed at the end of each
        // pass, so every pass has its own program and PlayerPrefs folder.
        foreach (bool fullFirst in new[] { true, false })
        {
            ZoneRoom full = Room(31, 4, rank: 1), free = Room(32, 3, rank: 1);
            using var run = Run.AtMenu(prepare: s => s.Rooms = fullFirst ? new() { full, free } : new() { free, full });
            run.Game.Call("Menu.OnButtonRoomsClick");
            string shown = run.Look();
            // Card is called after the list is open because it looks up the RoomCard objects on
            // screen. The free room's path must come first in the text of the scene.
            Assert.True(shown.IndexOf(Card("Room 32")) < shown.IndexOf(Card("Room 31")), "full room listed first: " + fullFirst);
        }
    }

    [Fact]
    public void WatchAFullRoom()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonRoomsClick");
        run.Game.Click(Card("Full House") + "roomWatchButton");
        SatDown(run, 16, 0);
        // Watching asks for seat 0 and saves that index; the default of -1 makes a missing key
        // fail the check.
        Assert.Equal(0, PlayerPrefs.GetInt("last_seat_index", -1));
    }

    [Fact]
    public void SubscriberCreatesARoomWithItsChoices()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu("sara", "secret2");
        run.Game.Call("Menu.OnCreateRoomClick");
        run.Game.Type(Create + "content/NameInput", "Riyadh Nights");
        run.Game.Click(Create + "content/CreateButton");
        // The first try reuses the name of a room that exists. The wait of 6 seconds lets the
        // server's refusal arrive, and the loading indicator must be gone once the error shows.
        run.Game.Wait(6);
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"Room with this name exists\"");
        run.Hides(Create + "LoadingIndicator");
        run.Game.Click("Canvas/ErrorPopup/content/confirmationButton");
        run.Game.Type(Create + "content/NameInput", "My Room");
        run.Game.Click(Create + "content/PasswordButton");
        run.Game.Type(Create + "RoomPassword/PasswordInput", "4321");
        run.Game.Click(Create + "RoomPassword/AcceptButton");
        run.Game.Click(Create + "content/SeatsButton");
        run.Game.Click(Create + "RoomSeats/Seat2Radio/AI");
        run.Game.Click(Create + "RoomSeats/AcceptButton");
        run.Game.Click(Create + "content/CheatingRadio/Cheating");
        run.Game.Click(Create + "content/FriendlyRadio/Friendly");
        run.Game.Click(Create + "content/SpeedRadio/5s");
        run.Game.Click(Create + "content/RankSelect");
        // Rank option 3 is listed but disabled for this account, so option 2 is picked.
        run.Shows(Create + "content/RankSelect/verticalLayout/3 (disabled)");
        run.Game.Click(Create + "content/RankSelect/verticalLayout/2");
        run.Game.Click(Create + "content/CreateButton");
        run.Game.Wait(6);
        // The create_room text holds the typed name and password and every choice made above,
        // again matched as exact text.
        Assert.Contains("sfs create_room {\"name\":\"My Room\",\"password\":\"4321\",\"max_users\":4,\"is_game\":true,\"variables\":" +
            "{\"pcs\":\"1,0,1,1,0,1,0,0\",\"AIPlayers\":0,\"v\":\"1.0.0\",\"Timer\":1,\"p\":3,\"r\":3,\"ORO\":1002},\"extension\":\"baloot baloot.js\"}", run.Server.Received);
        run.Scene("05 Game");
    }

    [Fact]
    public void ARoomCreatedBeforeTheRoomsArriveIsCreatedOnceTheyDo()
    {
        if (Fresh.Run(this)) return;
        // RoomsInfoDelay holds back the rooms list for 30 seconds. A create clicked before the
        // list arrives sends nothing, and it goes out once the list does.
        using var run = Run.AtMenu("sara", "secret2", s => s.RoomsInfoDelay = 30);
        run.Game.Call("Menu.OnCreateRoomClick");
        run.Game.Type(Create + "content/NameInput", "My Room");
        run.Game.Click(Create + "content/CreateButton");
        Assert.DoesNotContain(run.Server.Received, r => r.StartsWith("sfs create_room "));
        run.Game.Wait(30);
        Assert.Contains(run.Server.Received, r => r.StartsWith("sfs create_room {\"name\":\"My Room\""));
        run.Scene("05 Game");
    }

    [Fact]
    public void CreateRoomIsOnlyForSubscribersWhoseButtonLeadsToSubscription()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Game.Call("Menu.OnCreateRoomClick");
        // For a non-subscriber the popup for subscribers only covers the create form. Its
        // subscribe button leads to the subscription scene.
        run.Hides(Create + "content/CreateButton");
        run.Game.Click("Canvas/OnlyForSubscribersPopup/content/SubscribeButton");
        run.Scene("12 Subscription");
    }

    [Fact]
    public void ThemeOwnerCreatesRoomsWithoutCheating()
    {
        if (Fresh.Run(this)) return;
        // The default account, a non-subscriber, is given 10 room-theme days. It can open the
        // create form, but the cheating choice stays on NoCheating and the subscribe prompt shows.
        using var run = Run.AtMenu(prepare: s => s.Accounts.First(a => a.Login == "ahmad").RoomThemeDays = 10);
        run.Game.Call("Menu.OnCreateRoomClick");
        run.Game.Click(Create + "content/CheatingRadio/Cheating");
        run.Shows(Create + "content/CheatingRadio/NoCheating: on");
        run.Shows("Canvas/OnlyForSubscribersPopup/content/SubscribeButton");
    }

    [Fact]
    public void NextStartRejoinsTheRoomLeftUnproperlyOrSaysItIsGone()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Scene("05 Game");
        // The game was never left through its exit, so the next start rejoins seat 2 of room 11 by
        // itself.
        run.Restart();
        run.Game.Wait(7);
        SatDown(run, 11, 2);
        // The prepare step runs on the new session's server and removes room 11. The rejoin fails,
        // and the user stays at the menu with an error.
        run.Restart(s => s.Rooms.RemoveAll(r => r.Id == 11));
        run.Game.Wait(7);
        run.Scene("04 Menu");
        run.Shows("Canvas/ErrorPopup/content/errorBody: \"Join room error\"");
    }

    [Fact]
    public void ExitPopupLogsOut()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtMenu();
        run.Game.Click("Canvas/Menu/ExitButton");
        run.Game.Click("Canvas/ExitPopup/content/LogoutButton");
        // Logging out sends a disconnect for the account's email, and the login fields come back
        // empty rather than filled from saved values.
        Assert.Contains("sfs disconnect ahmad@example.com", run.Server.Received);
        run.Scene("02 Login");
        run.Shows("Canvas/Login/loginInput: \"\"");
        run.Shows("Canvas/Login/passwordInput: \"\"");
    }
}
