/*
 * Tests for table features beyond plain play, each driving the game through a started table and
 * checking the result on screen or in what the server got: Sawa claims and their challenge board,
 * the catch board for cheating, gifts, room sharing, avatar controls, sound and ping bars. Send
 * builds each game state from one base "d" state, overriding only the fields a test names, so
 * every case starts from the same seats and hand. Click reaches controls by their scene path. Sent
 * and Last read back the commands the server recorded, taking the newest line with the matching
 * prefix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

// The table's other jobs: Sawa, catching a cheater, gifts, sharing, owner and moderator controls, sound and ping bars.
public class TableTests
{
    // A started "d" state with the room's players, then the given fields.
    static void Send(Run run, string fields)
    {
        // The base seats ids 501, 1 and 502 as players 1 to 3, all with status his_turn, and gives
        // player 2 a three-card hand.
        JsonObject state = JsonNode.Parse("{\"_cmd\":\"d\",\"gs\":true,\"gm\":\"sun\",\"mover\":1,\"p1i\":501,\"p1status\":\"his_turn\","
            + "\"p2i\":1,\"p2status\":\"his_turn\",\"p2cs\":[27,40,26],\"p3i\":502,\"p3status\":\"his_turn\"}").AsObject();
        // A field given here replaces the base field of the same key; keys the base lacks are
        // added.
        foreach (var field in JsonNode.Parse(fields).AsObject().ToList())
            state[field.Key] = field.Value?.DeepClone();
        run.Game.Send(state.ToJsonString());
    }

    static string Path(Component c) => Engine.PathOf(c.gameObject);
    static void Click(Run run, Component c) => run.Game.Click(Path(c));
    /// <summary>
    /// The trailing space keeps one command from matching another that only begins with its name;
    /// the result is null when no such line was received.
    /// </summary>
    static string Last(Run run, string cmd) => run.Server.Received.LastOrDefault(r => r.StartsWith(cmd + " "));

    // The parameters of the last extension command of that name the stand-in got.
    static JsonNode Sent(Run run, string cmd)
    {
        // Last adds the space itself, so the line begins with "sfs xt ", the name and a space,
        // which is cmd.Length + 8 characters.
        string line = Last(run, "sfs xt " + cmd);
        // The JSON runs from there to the last " room". For cmd "catch" it starts at index 13. A
        // missing command leaves line null and this throws.
        return JsonNode.Parse(line.Substring(cmd.Length + 8, line.LastIndexOf(" room") - cmd.Length - 8));
    }

    [Fact]
    public void SawaSendsTheSortedHandAndAChallengedSawaShowsItsBoard()
    {
        // When Fresh.Run returns true, the rest of the test does not run in this call.
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        SawaButtons sawa = SawaButtons.Instance;
        // Player 2 is the mover with the Sawa flags set and four cards, which the next test shows
        // is enough for the button.
        Send(run, "{\"gm\":\"hokom\",\"ts\":1,\"mover\":2,\"sw\":1,\"si\":1,\"p2cs\":[26,33,27,40]}");
        Click(run, sawa.SawaButton);
        run.Shows("Layer1/Text: \"Claim all the remaining tricks?\"");
        Click(run, sawa.OKButton);
        // The four codes come back as card names in a different order from the one in p2cs.
        Assert.Equal("[\"ha\",\"h7\",\"sa\",\"sk\"]", Sent(run, "sawa")["cards"].ToJsonString());

        // The c object opens the challenge board: the catcher's name, a timer from ts, and the
        // hands in ch.
        Send(run, "{\"sw\":1,\"c\":{\"ccm\":\"wrong_sawa\",\"ccn\":\"Fahad\",\"cc\":1,\"ts\":20,\"ch\":[[20,21],[27,40]]}}");
        run.Shows("SawaCheatingBoard/CatcherName: \"Fahad\"");
        run.Shows("SawaCheatingBoard/Player1/cardsSprites1: s8");
        run.Shows("SawaCheatingBoard/Player2/cardsSprites0: sa");
        // The counter shows one less than ts.
        run.Shows("SawaCheatingBoard/Timer/counter: \"19\"");
        run.Shows("SawaCheatingBoard/CheatingType: \"Cheating Wrong Sawa\"");
        Click(run, sawa.CheatingClose);
        // Closing the board must send catch_close as well as hide it.
        Assert.NotNull(Last(run, "sfs xt catch_close"));
        run.Hides("SawaCheatingBoard/");
    }

    [Fact]
    public void SawaIsAllowedToTheMoverWithNoCardOnTheTableAsSubscriberInRoundWithFourCardsOrFewer()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        SawaButtons sawa = SawaButtons.Instance;
        // state, then: Sawa allowed, button shown, button usable, the layer its click shows (0: none)
        var cases = new (string state, bool allowed, bool shown, bool usable, int layer)[] {
            ("{\"mover\":2}", false, false, false, 0),
            ("{\"mover\":1,\"sw\":1,\"si\":1}", true, true, false, 0),
            ("{\"mover\":2,\"sw\":1,\"si\":1,\"p1c\":39}", false, true, false, 0),
            ("{\"mover\":2,\"sw\":1,\"si\":1}", true, true, true, 1),
            ("{\"mover\":2,\"sw\":1,\"si\":1,\"p2cs\":[20,21,22,23,24]}", false, true, true, 2),
            ("{\"mover\":2,\"sw\":1,\"si\":0}", false, true, true, 3) };
        foreach (var (state, allowed, shown, usable, layer) in cases)
        {
            Send(run, state);
            Assert.Equal((allowed, shown, usable), (KGame.Instance.game.isSawaAllowed(KGame.Instance), sawa.SawaButton.gameObject.activeSelf,
                sawa.SawaButton.gameObject.activeSelf && sawa.SawaButton.interactable));
            // Layer 0 marks a state whose button is not clickable, so no click is tried.
            if (layer == 0) continue;
            Click(run, sawa.SawaButton);
            // FindIndex gives -1 when no layer is active, so the +1 maps that to 0 and the layers
            // to 1 to 3.
            Assert.Equal(layer, new[] { sawa.Layer1, sawa.Layer2, sawa.Layer3 }.ToList().FindIndex(l => l.gameObject.activeSelf) + 1);
            // Only layer 1, the confirmation, has an OK button.
            Assert.Equal(layer == 1, sawa.OKButton.gameObject.activeSelf);
            // Cancel closes the layer before the next case, so each case's click starts with no
            // layer open.
            Click(run, sawa.CancelButton);
        }
    }

    /// <summary>
    /// A cut challenge by Ahmad with cc 2, four three-card hands in ch and one four-card trick in
    /// pc. Tests below add fields by replacing the "cc":2, text.
    /// </summary>
    const string Board = "{\"gp\":1,\"c\":{\"ccm\":\"cut\",\"ccn\":\"Ahmad\",\"cc\":2,\"ch\":[[20,21,22],[27,40,26],[33,34,35],[46,47,48]],\"pc\":[[23,36,49,62]]}}";

    [Fact]
    public void CatchSendsTheModeAndTheBoardSubmitsTheWrongAndAllowedCards()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        CatchButtons c = CatchButtons.Instance;
        // gp 1 enables the catch button.
        Send(run, "{\"gp\":1}");
        Click(run, c.CatchButton);
        run.Shows("TabSun/SunCut/Text: \"Cut\"");
        run.Shows("CatchButtons/timer/counter: \"29\"");
        // Picking the Sun cut mode sends catch with mode "cut".
        Click(run, c.SunCut);
        Assert.Equal("cut", (string)Sent(run, "catch")["mode"]);

        Send(run, Board);
        run.Shows("CheatingBoard/CheatingType: \"Cheating Cut\"");
        run.Shows("CheatingBoard/Eating1/cardsSprites1: h10");
        run.Shows("CheatingBoard/Player1/cardsSprites0: s7");
        // The first pick on the board is the wrong card, taken from a trick.
        Click(run, c.eatings[0].cardsSprites[1]);
        // The second pick is the allowed card, from a hand.
        Click(run, c.players[0].cardsSprites[0]);
        Click(run, c.CheatingSubmit);
        Assert.Equal(("h10", "s7"), ((string)Sent(run, "catch_details")["wrong_card"], (string)Sent(run, "catch_details")["allowed_card"]));
        Assert.False(c.CheatingBoard.gameObject.activeSelf);

        // With wc and ac given, the board shows the decided cards as checked.
        Send(run, Board.Replace("\"cc\":2,", "\"cc\":2,\"wc\":\"h10\",\"ac\":\"s7\","));
        run.Shows("Eating1/cardsSprites1/Check: CheatingCheckActive");
        Click(run, c.CheatingClose);
        Assert.NotNull(Last(run, "sfs xt catch_close"));

        // A decided board may name the allowed card alone.
        Send(run, "{\"gp\":1}");
        Send(run, Board.Replace("\"cc\":2,", "\"cc\":2,\"ac\":\"s7\","));
        run.Shows("Player1/cardsSprites0/Check: CheatingCheckActive");
    }

    [Fact]
    public void TheCatcherPicksTheWrongCardThenTheAllowedCardOfTheBoardOrTheOtherTeamsHands()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        CatchButtons c = CatchButtons.Instance;
        Send(run, Board);
        // The check marks of the first trick's 4 cards and of the first player's 3 cards.
        string Checks() => string.Concat(c.eatings[0].cardsSprites.Take(4).Concat(c.players[0].cardsSprites.Take(3))
            .Select(card => card.transform.GetChild(0).GetComponent<UnityEngine.UI.Image>().sprite.name == "CheatingCheckActive" ? "x" : "."));
        // Clicks on hands before a wrong card is chosen mark nothing.
        Click(run, c.players[1].cardsSprites[0]);
        Click(run, c.players[3].cardsSprites[0]);
        Click(run, c.eatings[0].cardsSprites[0]);
        // A second click on the same trick card removes its mark again.
        Click(run, c.eatings[0].cardsSprites[0]);
        Assert.Equal(".......", Checks());
        Assert.False(c.CheatingSubmit.interactable);
        Click(run, c.eatings[0].cardsSprites[2]);
        Click(run, c.players[0].cardsSprites[1]);
        Click(run, c.players[0].cardsSprites[2]);
        // The check stays on player 1's first picked card; the later click on card 2 leaves it.
        Assert.Equal("..x..x.", Checks());
        Assert.True(c.CheatingSubmit.interactable);

        Send(run, "{\"gp\":1}");
        // With cc 1 in place of 2, the board takes no picks.
        Send(run, Board.Replace("\"cc\":2", "\"cc\":1"));
        Click(run, c.eatings[0].cardsSprites[0]);
        Assert.Equal(".......", Checks());
        Assert.False(c.CheatingSubmit.interactable);

        Send(run, "{\"gp\":1}");
        // In a hokom round with cwc 1, the catch button opens the Hokom tab with wrong Sawa
        // available.
        Send(run, "{\"gp\":1,\"gm\":\"hokom\",\"cwc\":1}");
        Click(run, c.CatchButton);
        Assert.True(c.TabHokom.gameObject.activeSelf);
        Assert.True(c.HokomWrongSawa.interactable);
        // cwc 2 with b [1] disables both the wrong Sawa choice and the catch button.
        Send(run, "{\"gp\":1,\"gm\":\"hokom\",\"cwc\":2,\"b\":[1]}");
        Assert.False(c.HokomWrongSawa.interactable || c.CatchButton.interactable);
        // gp 0 also disables the catch button.
        Send(run, "{\"gp\":0}");
        Assert.False(c.CatchButton.interactable);
    }

    [Fact]
    public void AGiftIsBoughtForThePlayerAndFliesToHimAndHisUserVariableShowsItLater()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        Send(run, "{}");
        run.Game.Click("Left/giftsButton");
        run.Shows("GiftsGrid/Coffee/priceText: \"10\"");
        run.Shows("GiftsGrid/Rose/priceText: \"50\"");
        run.Shows("GiftsController/playerCoins: \"500\"");
        run.Game.Click("Canvas/GiftsController/GiftsGrid/Rose");
        run.Game.Click("Canvas/GiftsController/SendButton");
        Assert.Contains("\"item_id\":\"403\",\"recipient[]\":\"501\"", Last(run, "web buy_item"));
        Assert.Equal(("[501]", 403), (Sent(run, "notify_gift")["recipients"].ToJsonString(), (int)Sent(run, "notify_gift")["item_id"]));
        // The sender's aces drop by the Rose price: 500 - 50 = 450.
        Assert.Equal(450, run.Server.FindAccount("ahmad").Aces);
        run.Shows("image  Left/giftsShowcase/GiftPrefab(Clone)");
        run.Hides("GiftsGrid");

        // A gift with sender -1 and no recipients goes to seats other than the left one.
        run.Game.Send("{\"_cmd\":\"gift\",\"item_id\":401,\"sender\":-1,\"recipients\":[]}");
        run.Shows("image  Right/giftsShowcase/GiftPrefab(Clone)");
        run.Shows("image  Canvas/Bottombar/Bottom/giftsShowcase/GiftPrefab(Clone)");

        run.Game.Click("Canvas/Topbar/ExitButton");
        // Leaving the table and playing again shows the gift player 501 holds, while the one shown
        // only on arrival is gone.
        run.Game.Call("Menu.OnButtonPlayClick");
        Send(run, "{}");
        run.Shows("image  Left/giftsShowcase/GiftPrefab(Clone)");
        run.Hides("image  Right/giftsShowcase/GiftPrefab(Clone)");
    }

    [Fact]
    public void GiftsThatExpireTogetherGoOneAfterAnother()
    {
        if (Fresh.Run(this)) return;
        // Gift 401 is set to last one unit, so the three gifts below run out during the wait.
        using var run = Run.AtTable(s => s.Store.Categories.First(c => c.Type == 6).Items.First(i => i.Id == 401).Duration = 1);
        Send(run, "{}");
        var output = new StringWriter();
        // Log output is captured to check the expiry messages.
        Engine.Output = output;
        for (int i = 0; i < 3; i++)
            run.Game.Send("{\"_cmd\":\"gift\",\"item_id\":401,\"sender\":-1,\"recipients\":[]}");
        run.Shows("image  Left/giftsShowcase/Gift 3");
        // The sleep lets the duration pass; the frames after it run the removal of all three.
        System.Threading.Thread.Sleep(1500);
        run.Game.Wait(8);
        Assert.Contains("Has Expired", output.ToString());
        // The gifts expire one after another without the error line.
        Assert.DoesNotContain("Error in your logic", output.ToString());
        run.Hides("Left/giftsShowcase/");
    }

    [Fact]
    public void GiftsCostingMoreAcesThanOwnedCannotBeSent()
    {
        if (Fresh.Run(this)) return;
        // With 25 aces, Rose at 50 is too dear while Coffee at 10 is not.
        using var run = Run.AtTable(s => s.FindAccount("ahmad").Aces = 25);
        GiftsController gifts = GiftsController.Instance;
        Send(run, "{}");
        run.Game.Click("Left/giftsButton");
        run.Game.Click("Canvas/GiftsController/GiftsGrid/Rose");
        Assert.False(gifts.SendButton.interactable || gifts.SendForAllButton.interactable);
        run.Game.Click("Canvas/GiftsController/GiftsGrid/Coffee");
        Assert.True(gifts.SendButton.interactable);
        // Sending Coffee to everyone stays off with these 25 aces.
        Assert.False(gifts.SendForAllButton.interactable);
        // Picking gifts alone never reaches the store.
        Assert.Null(Last(run, "web buy_item"));
    }

    [Fact]
    public void ShareBuildsAnInvitationLinkAndALinkErrorGivesTheButtonBack()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        var printed = new StringWriter();
        Engine.Output = printed;
        // The next link request fails with this error.
        Branch.NextLinkError = "no connection";
        run.Game.Click("Canvas/ShareButton");
        Assert.DoesNotContain("[Prime31] share", printed.ToString());
        // The newline makes the match end at the button's own line.
        run.Shows("button Canvas/ShareButton\n");
        run.Hides("ShareButton/loadingIndicator");
        run.Game.Click("Canvas/ShareButton");
        // The second click builds the link and shares it.
        Assert.Contains("[Prime31] share", printed.ToString());
        // The link carries room 11 and an empty password.
        Assert.Contains("?linkType=JoinRoomInvitation&server=0&roomNumber=11&password=&~feature=Share%20Room", printed.ToString());
    }

    [Fact]
    public void TheRoomOwnerKicksAnotherPlayerFromHisAvatar()
    {
        if (Fresh.Run(this)) return;
        // The owner of room 11 is set to 1001.
        using var run = Run.AtTable(s => s.Rooms.First(r => r.Id == 11).Owner = 1001);
        Send(run, "{}");
        run.Game.Click("Left/filledCaseObject/avatar");
        run.Shows("ModControlsPopup/content/PlayerName: \"Fahad\"");
        run.Shows("ModControlsPopup/content/KickButton/Text: \"Kick\"");
        run.Shows("ModControlsPopup/content/BanFromRoomButton/Text: \"Ban from room\"");
        run.Game.Click("Canvas/ModControlsPopup/content/KickButton");
        // The kick goes to 501, the player on the left seat.
        Assert.Equal(501, (int)Sent(run, "kick_user")["user_id"]);
        run.Hides("ModControlsPopup");
    }

    [Fact]
    public void AvatarControlsFollowTheOwnerAndModeratorRules()
    {
        if (Fresh.Run(this)) return;
        // login, room owner, state; then: kick, force forfeit, force exit, ban from room, ban from lobby
        var cases = new (string login, string password, int owner, string state, string shown)[] {
            ("ahmad", "secret1", 501, "{}", "...x."),
            ("ahmad", "secret1", 1001, "{}", "xxxx."),
            ("ahmad", "secret1", 1001, "{\"gem\":\"t\"}", "x.xx."),
            ("ahmad", "secret1", 1001, "{\"p1pf\":true}", "x.xx."),
            ("mod", "secret3", 501, "{}", "xxxxx") };
        foreach (var (login, password, owner, state, shown) in cases)
        {
            // Quick play seats a player among players of his rank: the moderator too, as an intermediate.
            using var run = Run.AtTable(s => { s.Rooms.First(r => r.Id == 11).Owner = owner; s.FindAccount(login).Rank = "intermediate"; }, login, password);
            Send(run, state);
            run.Game.Click("Left/filledCaseObject/avatar");
            ModControlsPopup p = ModControlsPopup.Instance;
            Assert.Equal(shown, string.Concat(new[] { p.KickButton, p.ForceForfeitButton, p.ForceExitButton, p.BanFromRoomButton, p.BanFromGameLobbyButton }
                .Select(b => b.gameObject.activeInHierarchy ? "x" : ".")));
        }
    }

    [Fact]
    public void TheSoundToggleMutesAndThePingBarsShowTheConnection()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        run.Game.Click("Canvas/Topbar/iconSound");
        run.Shows("Canvas/Topbar/iconSound: SoundDisabled");
        // Muting is kept in PlayerPrefs under Mute and pauses the AudioListener; the second click
        // turns sound back on.
        Assert.Equal(1, PlayerPrefs.GetInt("Mute"));
        Assert.True(AudioListener.pause);
        run.Game.Click("Canvas/Topbar/iconSound");
        run.Shows("Canvas/Topbar/iconSound: SoundEnabled");
        // The frames give the ping check time to run before the bars are read.
        run.Game.Wait(16);
        Assert.Equal(5, PingBars.Instance.GetBars());
        // Full bars show the fifth bar in green.
        run.Shows("Canvas/PingBars/bars4: PingBar " + Color.green);
    }
}
