/*
 * Plays the table scene against the run's server: D builds a "d" state message, run.Game.Send
 * hands it to the game, and the checks read what the table shows and which commands the game sent
 * back, each logged as "sfs xt <command> <json> room". Every table test first calls Fresh.Run,
 * which replays it in a freshly loaded copy of the program so no static state carries over, and
 * only that inner call goes on. The last two tests work on GameModel and Card directly, with no
 * run and so no Fresh.Run. Each state is rebuilt from the same base, so a later state does not
 * repeat an earlier one's fields.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Prefix of the user's hand; card N sits under PivotN/CardN, in hand order.
    /// </summary>
    const string Hand = "Canvas/Bottombar/Bottom/Hand/";

    // A "d" state: the seated players of the room, then the given fields.
    static string D(string fields)
    {
        // The base seats players 1 to 3 and leaves seat 4 empty, which is why the top seat shows
        // Waiting For Player.
        JsonObject state = JsonNode.Parse("{\"_cmd\":\"d\",\"p1i\":501,\"p1status\":\"waiting\",\"p2i\":1,\"p2status\":\"waiting\",\"p3i\":502,\"p3status\":\"waiting\"}").AsObject();
        // Top-level fields of the argument overwrite or add to the base, e.g. a p2status of
        // his_turn replaces the base's waiting; the clone is needed because a JsonNode already
        // owned by the parsed argument cannot take a second parent.
        foreach (var field in JsonNode.Parse(fields).AsObject().ToList())
            state[field.Key] = field.Value?.DeepClone();
        return state.ToJsonString();
    }

    // Hokom, spades trump, Fahad led the king of hearts, my turn with h7 ha s9 sj c10 ck dq d8.
    const string Hokom = "{\"gs\":true,\"gm\":\"hokom\",\"ts\":0,\"rb\":1,\"mover\":2,\"b\":[],\"to\":true,\"tsd\":10,\"current_suit\":\"h\",\"t1s\":45,\"t2s\":60,"
        + "\"p1c\":39,\"p1cs\":[0,0,0,0,0,0,0],\"p2status\":\"his_turn\",\"p2cs\":[33,40,22,24,49,52,64,60],\"p3cs\":[0,0,0,0,0,0,0,0],\"snd\":[\"hokom\"]}";

    /// <summary>
    /// The space after the name keeps a command from matching another whose name merely starts with
    /// it; gives null when none was sent.
    /// </summary>
    static string Last(Run run, string cmd) => run.Server.Received.LastOrDefault(r => r.StartsWith("sfs xt " + cmd + " "));

    // The last command of that name that the stand-in got had these parameters (in any order).
    static void Sent(Run run, string cmd, string parameters)
    {
        // With nothing sent, a line with null parameters is used instead, so the assertion fails
        // with that line as its message rather than Substring throwing.
        string line = Last(run, cmd) ?? "sfs xt " + cmd + " null room";
        // The JSON runs from after the command name to the last " room", e.g. "sfs xt next {}
        // room" gives {}.
        string json = line.Substring(("sfs xt " + cmd + " ").Length, line.LastIndexOf(" room") - ("sfs xt " + cmd + " ").Length);
        Assert.True(JsonNode.DeepEquals(JsonNode.Parse(parameters), JsonNode.Parse(json)), line);
    }

    /// <summary>
    /// Names the sprites of the user's cards (player 0) that the game marked playable, in hand
    /// order, joined by spaces.
    /// </summary>
    static string Playable() => string.Join(" ", KGame.Instance.players[0].gameCardsSprite.Where(c => c.canPlay).Select(c => c.sprite.sprite.name));

    [Fact]
    public void TheTableShowsTheStateAndPlaysATappedPlayableCard()
    {
        if (Fresh.Run(this)) return;
        // The voice is chosen in settings before the table loads, and Engine.Output is swapped so
        // the audio log can be read back.
        using var run = Run.AtTable(s => PlayerPrefs.SetString("sound", "maan"));
        var heard = new StringWriter();
        Engine.Output = heard;
        // Adds Fahad's declared projects to the Hokom state by inserting them ahead of snd.
        run.Game.Send(D(Hokom.Replace("\"snd\"", "\"p1ps\":[\"sira\",\"50\"],\"snd\"")));
        run.Hides("Loading...");
        run.Shows(Hand + "Pivot0/Card0: h7");
        run.Shows(Hand + "Pivot7/Card7: d8");
        run.Shows("Canvas/PlayedCards/Left: hk");
        run.Shows("Left/usernameText: \"Fahad\"");
        run.Shows("Right/usernameText: \"Noura\"");
        run.Shows("Top/usernameText: \"Waiting For Player\"");
        run.Shows("Left/Bet/betText: \"Hokom\"");
        run.Shows("Left/Bet/betImage: Spades");
        run.Shows("Left/Projects/project1Text: \"sira\"");
        run.Shows("Left/Projects/Project2/project2Text: \"50\"");
        // The user's team is team 2, so t2s 60 is Us and t1s 45 is Them.
        run.Shows("Canvas/KGame/Scores/Us: \"60\"");
        run.Shows("Canvas/KGame/Scores/Them: \"45\"");
        run.Shows("Canvas/Bottombar/Bottom/timer/counter");
        Assert.Contains("[Audio] play ar/maan/hokom", heard.ToString());

        // A card is played on the second of two taps, as with Card1 below; Card4 (c10) is refused
        // because the user holds hearts, so no move goes out.
        run.Game.Click(Hand + "Pivot4/Card4");
        run.Game.Click(Hand + "Pivot4/Card4");
        Assert.Null(Last(run, "move"));

        // A project picked before the card goes out with the move.
        run.Game.Click("Canvas/ProjectButtons/ProjectsButton");
        run.Game.Click("Canvas/ProjectButtons/buttonProjectSira");
        run.Game.Click(Hand + "Pivot1/Card1");
        run.Game.Click(Hand + "Pivot1/Card1");
        Sent(run, "move", "{\"card\":\"ha\",\"projects\":[\"sira\"]}");

        // Sun state with a single card in hand: dq is sent without any tap, and the earlier sira
        // choice is not repeated.
        run.Game.Send(D("{\"gs\":true,\"gm\":\"sun\",\"mover\":2,\"b\":[],\"p2status\":\"his_turn\",\"p2cs\":[64]}"));
        Sent(run, "move", "{\"card\":\"dq\",\"projects\":[]}");
    }

    [Fact]
    public void PlayersWithOnlyAFacebookPictureEachShowTheirOwn()
    {
        if (Fresh.Run(this)) return;
        // Two seats get only Facebook ids; the table is left and entered again so a second load is
        // checked too, and the two avatars must be different sprite objects.
        using var run = Run.AtTable(s => { var seats = s.Rooms.First(r => r.Id == 11).Seats; seats[0].Facebook = "7001"; seats[2].Facebook = "7002"; });
        run.Game.Send(D("{}"));
        run.Game.Click("Canvas/Topbar/ExitButton");
        run.Game.Call("Menu.OnButtonPlayClick");
        run.Game.Send(D("{}"));
        Assert.NotSame(KGame.Instance.players[1].userbox.avatar.sprite, KGame.Instance.players[3].userbox.avatar.sprite);
    }

    [Fact]
    public void BiddingShowsTheButtonsOfTheStateAndSendsTheChoice()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // fc is the floor card, p1d marks Fahad as dealer, and p2state 1 offers sun, hokom and
        // pass but not ashkal.
        run.Game.Send(D("{\"b\":[2],\"mover\":0,\"fcv\":true,\"fc\":27,\"p1d\":true,\"p1status\":\"pass\",\"p2status\":\"thinking\",\"p2state\":1,\"p2cs\":[33,40,22,24,49]}"));
        run.Shows("Canvas/KGame/floorCard: sa");
        run.Shows("Left/dealerObject/Text: \"Dealer\"");
        run.Shows("Left/bubbleObject/bubbleText: \"pass\"");
        // The newline ends the path, so a longer button name such as buttonHokomClubs cannot
        // satisfy the check.
        run.Shows("button Canvas/BiddingButtons/buttonSun\n");
        run.Shows("button Canvas/BiddingButtons/buttonHokom\n");
        run.Shows("button Canvas/BiddingButtons/buttonPass\n");
        run.Hides("Canvas/BiddingButtons/buttonAshkal");
        // State 3 while still a bidder keeps the buttons.
        run.Game.Send(D("{\"b\":[2],\"mover\":0,\"p2state\":3,\"p2cs\":[33,40,22,24,49]}"));
        run.Shows("button Canvas/BiddingButtons/buttonSun\n");
        // Calls the button handler with the button's path instead of clicking it.
        run.Game.Call("BiddingButtons.onButtonClick Canvas/BiddingButtons/buttonSun");
        Sent(run, "bid", "{\"sun\":true}");

        // State 22 offers the hokom suits except diamonds; picking clubs sends the suit letter c.
        run.Game.Send(D("{\"b\":[2],\"mover\":0,\"p2state\":22,\"p2cs\":[33,40,22,24,49]}"));
        run.Hides("Canvas/BiddingButtons/buttonHokomDiamonds");
        run.Game.Click("Canvas/BiddingButtons/buttonHokomClubs");
        Sent(run, "bid", "{\"hokom\":true,\"suit\":\"c\"}");

        // In state 9, Double sends no bid of its own (the count stays at the sun and clubs bids)
        // and offers open and closed hokom instead; Close sends h_c.
        run.Game.Send(D("{\"b\":[2],\"mover\":0,\"p2state\":9,\"p2cs\":[33,40,22,24,49]}"));
        run.Game.Click("Canvas/BiddingButtons/buttonDouble");
        Assert.Equal(2, run.Server.Received.Count(r => r.StartsWith("sfs xt bid ")));
        run.Shows("button Canvas/BiddingButtons/buttonHokomOpen\n");
        run.Game.Click("Canvas/BiddingButtons/buttonHokomClose");
        Sent(run, "bid", "{\"h_c\":true}");
    }

    [Fact]
    public void ContinueSendsNext()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // click_to_continue on the user's seat raises the popup, and a click anywhere on it sends
        // next with no parameters.
        run.Game.Send(D("{\"gm\":\"sun\",\"b\":[],\"mover\":1,\"next_mover\":[2],\"p2status\":\"click_to_continue\",\"p2cs\":[33]}"));
        run.Game.Click("Canvas/ClickAnywherePopup/content");
        Sent(run, "next", "{}");
        run.Hides("Click anywhere to continue");
    }

    [Fact]
    public void ANewTeammateIsRefusedOrApprovedWhenTheTimerRunsOut()
    {
        if (Fresh.Run(this)) return;
        // Omar takes the fourth seat; the newcomer state below asks the user to approve him, with
        // 30 in p4ft.
        using var run = Run.AtTable(s => s.Rooms.First(r => r.Id == 11).Seats[3] = new Seat { Id = 509, Name = "Omar", Rank = "beginner", Points = 900 });
        string newcomer = D("{\"p4i\":509,\"p4status\":\"waiting\",\"p4f\":2,\"p4fni\":509,\"p4ft\":30}");
        run.Game.Send(newcomer);
        run.Shows("Canvas/TabNewPlayer/PlayerName: \"Omar\"");
        run.Shows("Canvas/TabNewPlayer/rank/rankImage: Rank 1");
        run.Shows("Top/emptyCaseObject/EnteringText: \"Entering...\"");
        run.Game.Click("Canvas/TabNewPlayer/Buttons/ButtonRefuse");
        Sent(run, "approve", "{\"approve\":false}");

        run.Game.Send(newcomer);
        // One past the 30 in p4ft: when the timer runs out the newcomer is approved, not refused.
        run.Game.Wait(31);
        Sent(run, "approve", "{\"approve\":true}");
    }

    [Fact]
    public void WatchingThenSittingInAFreeSeat()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // Turning watcher sends seat 0 and the bottom of the table then shows Fahad; sitting in
        // the free left seat sends seat 4 and brings back Ahmad.
        run.Game.Call("KGame.doPlayerToWatcher");
        Sent(run, "switch_user", "{\"seat\":0}");
        run.Shows("Canvas/Bottombar/Bottom/usernameText: \"Fahad\"");
        run.Game.Click("Left/emptyCaseObject/SitHereButton");
        Sent(run, "switch_user", "{\"seat\":4}");
        run.Shows("Canvas/Bottombar/Bottom/usernameText: \"Ahmad\"");

        // The server refuses the seat: the game stays on the table, and two set_seat commands have
        // gone out by then.
        run.Game.Send("{\"_cmd\":\"swsd\",\"error\":\"seat_is_already_taken\"}");
        Assert.Equal(2, run.Server.Received.Count(r => r.StartsWith("sfs xt set_seat ")));
        run.Scene("05 Game");
    }

    [Fact]
    public void AWaitingOrReplacedPlayerIsToldWhyAndGoesBackToPlay()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // spectator only shows a message, while replaced raises a popup whose first button sends
        // back.
        run.Game.Send(D("{\"spectator\":true}"));
        run.Shows("Canvas/MessagePopup/content/MessageLabel: \"Wait for end of round.\"");
        run.Game.Send(D("{\"replaced\":true}"));
        run.Shows("Canvas/Popup/popup/bodyTMPRO: \"You have been temporary replaced by AI.\"");
        run.Game.Click("Canvas/Popup/popup/FirstButton");
        Sent(run, "back", "{}");
        run.Hides("Back to play");
    }

    [Fact]
    public void RoundAndGameResultsThenExitToTheMenu()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // The user's team is 2, so e2, s2 and r2 fill the Team1 columns and e1, s1 and r1 the
        // Team2 ones, e.g. Team1Eatings 100 and Team2Score 51.
        run.Game.Send("{\"_cmd\":\"rb\",\"m\":\"h\",\"d\":\"d\",\"b\":2,\"bw\":1,\"e1\":62,\"e2\":100,\"p1\":6,\"p2\":10,\"w\":2,\"s1\":51,\"s2\":70,"
            + "\"r1\":[{\"n\":\"sira\",\"v\":4}],\"r2\":[{\"n\":\"50\",\"v\":5}]}");
        string board = "Canvas/RoundBoardPopup/content/";
        run.Shows(board + "Mode: \"Double Hokom\"");
        run.Shows(board + "Bidder: \"Your Team\"");
        run.Shows(board + "Result: \"Won\"");
        run.Shows(board + "Team1Eatings: \"100\"");
        run.Shows(board + "Team1Project1Name: \"50\"");
        run.Shows(board + "Team1Score: \"70\"");
        run.Shows(board + "Team2Project1Score: \"4\"");
        run.Shows(board + "Team2Score: \"51\"");
        // The floor mark of team "w" (2, the user's) stands on the user's side.
        Assert.Equal((true, false), (RoundBoardPopup.Instance.Team1Floor.gameObject.activeSelf, RoundBoardPopup.Instance.Team2Floor.gameObject.activeSelf));
        run.Game.Click(board + "OKButton");
        run.Game.Wait(6);
        run.Hides(board);

        run.Game.Send("{\"_cmd\":\"win\",\"w\":2}");
        run.Game.Send("{\"_cmd\":\"uLimits\",\"l\":[1,6]}");
        run.Shows("Canvas/EndGamePopup/content/Result: \"You Won\"");
        run.Shows("Ahmad   intermediate   2500");
        run.Shows("tipsContainer/tip1: \"Play against different team\"");
        run.Shows("tipsContainer/tip2: \"Play in free play mode\"");

        run.Game.Click("Canvas/Topbar/ExitButton");
        run.Scene("04 Menu");
        // Leaving after the end of the game removes the stored room id.
        Assert.False(PlayerPrefs.HasKey("last_room_id"));
    }

    [Fact]
    public void LeavingAStartedGameWarnsAPossibleForfeiter()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        // p2pf marks the user as a possible forfeiter in a started game; the warning's cancel
        // keeps the table, while its first button leaves.
        run.Game.Send(D("{\"gs\":true,\"p2pf\":true}"));
        run.Game.Click("Canvas/Topbar/ExitButton");
        run.Shows("Canvas/Popup/popup/titleTMPRO: \"Forfeiting Warning\"");
        run.Game.Click("Canvas/Popup/popup/cancelButtonUIITEM");
        run.Scene("05 Game");
        run.Game.Click("Canvas/Topbar/ExitButton");
        run.Game.Click("Canvas/Popup/popup/FirstButton");
        run.Scene("04 Menu");
    }

    // isCardPlayable on the user's hand, through the table: follow suit, trump, over-trump, closed hokom, cheating room.
    [Fact]
    public void OnlyTheCardsTheRulesAllowArePlayable()
    {
        if (Fresh.Run(this)) return;
        using var run = Run.AtTable();
        run.Game.Send(D(Hokom));
        // Hearts were led and the user holds h7 and ha, so only those follow suit.
        Assert.Equal("h7 ha", Playable());
        // No heart: an opponent wins the trick, so a trump is due.
        run.Game.Send(D("{\"gm\":\"hokom\",\"ts\":0,\"mover\":2,\"current_suit\":\"h\",\"p1c\":39,\"p2cs\":[22,24,49,52]}"));
        Assert.Equal("s9 sj", Playable());
        // Trump led with the ten: a lower trump may not be played while a higher one is held.
        run.Game.Send(D("{\"gm\":\"hokom\",\"ts\":0,\"mover\":2,\"current_suit\":\"s\",\"p1c\":23,\"p2cs\":[22,24,20,49]}"));
        Assert.Equal("s9 sj", Playable());
        // Closed hokom: no trump lead while another suit is held.
        run.Game.Send(D("{\"gm\":\"hokom\",\"ts\":0,\"hc\":true,\"mover\":2,\"p2cs\":[22,49]}"));
        Assert.Equal("c10", Playable());
        // Sun: follow suit, else anything.
        run.Game.Send(D("{\"gm\":\"sun\",\"mover\":2,\"current_suit\":\"h\",\"p1c\":39,\"p2cs\":[22,49]}"));
        Assert.Equal("s9 c10", Playable());
        // A cheating room: anything.
        run.Game.Send(D("{\"gm\":\"hokom\",\"ts\":0,\"gp\":1,\"mover\":2,\"current_suit\":\"h\",\"p1c\":39,\"p2cs\":[33,49]}"));
        Assert.Equal("h7 c10", Playable());
    }

    [Fact]
    public void CardCodesAndValues()
    {
        // Card values need the mode and suits set on a GameModel; with spades as trump the jack of
        // spades is worth 10000, in sun the ace of hearts is worth 800, and a hidden card prints
        // as cardback.
        var hokom = new GameModel();
        hokom.setMode("hokom");
        hokom.setTrumpSuit(SUIT.SPADES);
        hokom.setCurrentSuit(SUIT.HEARTS);
        Assert.Equal(3, Card.fromIntRepresentation(48).getValue(hokom));
        Assert.Equal(10000, new Card("sj").getValue(hokom));

        var sun = new GameModel();
        sun.setMode("sun");
        sun.setCurrentSuit(SUIT.HEARTS);
        Assert.Equal(800, new Card("ha").getValue(sun));

        Card hidden = new Card("h10");
        hidden.hideFromAll();
        Assert.Equal("cardback", hidden.toStringRepresentation());
    }

    [Fact]
    public void PlayerIndexesRotateSoTheUserSitsAtTheBottom()
    {
        // With seat index 2, player 2 is rotated to 1 and the others follow in turn, player 1
        // wrapping to 4; getPlayerIndexByRotatedIndex undoes this, and seat index 0 leaves every
        // index as it is.
        var game = new GameModel();
        game.setSeatIndex(2);
        Assert.Equal(new[] { 4, 1, 2, 3 }, Enumerable.Range(1, 4).Select(game.getRotatedPlayerIndex));
        Assert.Equal(new[] { 2, 3, 4, 1 }, Enumerable.Range(1, 4).Select(game.getPlayerIndexByRotatedIndex));
        Assert.Equal(4, game.getNextPlayerIndex(2, 2));
        game.setSeatIndex(0);
        Assert.Equal(new[] { 1, 2, 3, 4 }, Enumerable.Range(1, 4).Select(game.getRotatedPlayerIndex));
    }
}
