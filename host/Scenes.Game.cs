// 05 Game: the table. The user's own seat is the bottom bar, a child object (Player and Userbox take a parent for "bottom
// bar"); the three other seats are root objects. The played cards of the four seats share one parent, which the eating
// animation moves.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
    /// <summary>
    /// Both are declared without a body here; GameExtras gets its body in Scenes.GameExtras.cs. A
    /// partial void method with no implementing declaration is removed by the compiler together
    /// with its calls.
    /// </summary>
    static partial void GameExtras(GameObject canvas);
    static partial void GameSupport(GameObject canvas);

    // KGame.players in the order of the rotated indexes: me, then the next seats around the table.
    static readonly string[] seats = { "Bottom", "Right", "Top", "Left" };

    static void Game()
    {
        // The MainCamera tag is the one Unity's Camera.main looks up.
        Root("Main Camera", typeof(Camera)).tag = "MainCamera";
        GameObject canvas = Root("Canvas");
        Add<SpritesStore>(canvas);
        Add<SoundManager>(canvas);

        // The seats first: their Start takes their Userbox before KGame's Start uses it.
        Player[] players = new Player[4];
        // Seat i's played-card renderer sits at index i of both arrays, so
        // game.eatingCardsSprites[i] and players[i].CardSprite are the same SpriteRenderer.
        SpriteRenderer[] played = new SpriteRenderer[4];
        GameObject table = Child(canvas, "PlayedCards");
        for (int i = 0; i < 4; i++)
        {
            played[i] = Add<SpriteRenderer>(table, seats[i]);
            // Only i == 0 (Bottom) passes a parent, so Seat builds that seat under Bottombar. For
            // Right, Top and Left the null parent makes Seat create root objects, and only those
            // get card backs and an avatar button.
            players[i] = Seat(i == 0 ? Child(canvas, "Bottombar") : null, seats[i], played[i]);
        }
        KGame game = Add<KGame>(canvas);
        game.players = players;
        game.eatingCardsSprites = played;
        GameObject scores = Child(game.gameObject, "Scores");
        // Index 0 is the "Us" score and index 1 is "Them".
        game.scoreTexts = new[] { Add<TextMeshProUGUI>(scores, "Us"), Add<TextMeshProUGUI>(scores, "Them") };
        // Each EatingCountN is an array of 8 objects built by Counters, one group per seat.
        game.EatingCount1 = Counters(game.gameObject, "EatingCount1");
        game.EatingCount2 = Counters(game.gameObject, "EatingCount2");
        game.EatingCount3 = Counters(game.gameObject, "EatingCount3");
        game.EatingCount4 = Counters(game.gameObject, "EatingCount4");
        game.TabNewPlayer = NewPlayerTab(canvas);
        // loadingIndicator is read only after Engine.Fill(game).
        Engine.Fill(game);
        Label(game.loadingIndicator, "Text", "Loading...");

        // Order matters for GameExtras: its GiftsPanel finds KGame with GetComponentInChildren and
        // walks game.players. It must therefore run after the seats are assigned above.
        BiddingBar(canvas);
        ProjectsBar(canvas);
        GameTopbar(canvas);
        GamePopups(canvas);
        GameExtras(canvas);
        GameSupport(canvas);
    }

    // A seat: Player and Userbox on one object, 8 cards (each on its own pivot, which ReorganizeCards turns).
    static Player Seat(GameObject parent, string name, SpriteRenderer playedCard)
    {
        // With no parent the seat becomes a root object named after its seat. Either way Player
        // and Userbox share one GameObject, which is why the code can later read Userbox back from
        // a Player with GetComponent.
        GameObject go = parent != null ? Child(parent, name, typeof(Player), typeof(Userbox)) : Root(name, typeof(Player), typeof(Userbox));
        Player player = go.GetComponent<Player>();
        Userbox box = go.GetComponent<Userbox>();
        GameObject hand = Child(go, "Hand");
        // Every seat gets 8 GameCard slots. Only root seats (parent == null) get 8 card backs; the
        // bottom bar's cardBacks is an empty array.
        player.gameCardsSprite = new GameCard[8];
        box.cardBacks = new SpriteRenderer[parent != null ? 0 : 8];
        for (int i = 0; i < 8; i++)
        {
            // For i = 3 the path is Hand/Pivot3/Card3. GameCard.sprite points at the same object's
            // SpriteRenderer.
            GameObject card = Child(Child(hand, "Pivot" + i), "Card" + i, typeof(SpriteRenderer), typeof(BoxCollider), typeof(GameCard));
            player.gameCardsSprite[i] = card.GetComponent<GameCard>();
            player.gameCardsSprite[i].sprite = card.GetComponent<SpriteRenderer>();
            if (parent == null)
            {
                // Here the card back and the GameCard's sprite are the same SpriteRenderer, so
                // setting the back sprite paints the card itself.
                box.cardBacks[i] = player.gameCardsSprite[i].sprite;
                box.cardBacks[i].sprite = Sprite.Placeholder("cardback"); // the card-back art the scene holds
            }
        }
        // box.cards and player.gameCardsSprite are the same array, so a change made through either
        // field shows in both.
        box.cards = player.gameCardsSprite;
        player.CardSprite = playedCard;
        Engine.Fill(player);
        Engine.Fill(box);
        // The nested arrays are sized before each Engine.Fill call on the rank and project-cards
        // objects: 4 subranks and 8 project card images.
        box.rank.subranks = new Image[4];
        Engine.Fill(box.rank);
        box.projectCardsContainer.cardSprites = new Image[8];
        Engine.Fill(box.projectCardsContainer);

        // The empty-seat parts go under emptyCaseObject, and the avatar and rank go under
        // filledCaseObject. Toggling those two objects switches the seat between vacant and taken.
        box.SitHereButton.transform.SetParent(box.emptyCaseObject.transform, false);
        box.EnteringText.transform.SetParent(box.emptyCaseObject.transform, false);
        box.avatar.transform.SetParent(box.filledCaseObject.transform, false);
        box.rank.transform.SetParent(box.filledCaseObject.transform, false);
        // Only the three root seats get a Button on their avatar.
        if (parent == null) box.avatar.gameObject.AddComponent<Button>();
        Label(box.SitHereButton.gameObject, "Text", "Sit here");
        box.EnteringText.text = "Entering...";
        Label(box.ownerBadge, "Text", "Owner");
        Label(box.dealerObject, "Text", "Dealer");

        GameObject projects = Child(go, "Projects");
        // project1Text sits directly in Projects, while project2Text sits in its Project2 child.
        // The Projects, Bet and Double groups all start hidden.
        box.project1Text.transform.SetParent(projects.transform, false);
        box.project2Text.transform.SetParent(Child(projects, "Project2").transform, false);
        GameObject bet = Child(go, "Bet");
        box.betText.transform.SetParent(bet.transform, false);
        box.betImage.transform.SetParent(bet.transform, false);
        GameObject doubled = Child(go, "Double");
        box.doubleText.transform.SetParent(doubled.transform, false);
        projects.SetActive(false);
        bet.SetActive(false);
        doubled.SetActive(false);

        // The speech bubble gets its own Image and a "Tip" child image, and bubbleText moves
        // inside it so it shows and hides with the bubble.
        box.bubbleObject.AddComponent<Image>();
        Add<Image>(box.bubbleObject, "Tip");
        box.bubbleText.transform.SetParent(box.bubbleObject.transform, false);
        return player;
    }

    // 8 eaten-card counters of a seat (KGame scales them up one by one).
    static GameObject[] Counters(GameObject parent, string name)
    {
        // For name "EatingCount1" the children are EatingCount1_0 through EatingCount1_7 under a
        // container of that name.
        GameObject container = Child(parent, name);
        GameObject[] counters = new GameObject[8];
        for (int i = 0; i < 8; i++)
            counters[i] = Child(container, name + "_" + i, typeof(SpriteRenderer));
        return counters;
    }

    // The newcomer's tab: accept/refuse (hidden until a newcomer asks), the turn timer, a loading sign after answering.
    static TabNewPlayer NewPlayerTab(GameObject canvas)
    {
        TabNewPlayer tab = Add<TabNewPlayer>(canvas);
        Engine.Fill(tab);
        // As in Seat, the rank needs its 4 subrank slots before it is filled.
        tab.rank.subranks = new Image[4];
        Engine.Fill(tab.rank);
        GameObject buttons = Child(tab.gameObject, "Buttons");
        tab.ButtonAccept.transform.SetParent(buttons.transform, false);
        tab.ButtonRefuse.transform.SetParent(buttons.transform, false);
        Label(tab.ButtonAccept.gameObject, "Text", "Accept");
        Label(tab.ButtonRefuse.gameObject, "Text", "Refuse");
        // Accept and Refuse share the Buttons parent, so hiding that one object hides both.
        buttons.SetActive(false);
        tab.loadingIndicator.SetActive(false);
        tab.timer.gameObject.SetActive(false);
        return tab;
    }

    static void BiddingBar(GameObject canvas)
    {
        BiddingButtons bar = Add<BiddingButtons>(canvas);
        Engine.Fill(bar);
        Label(bar.buttonPass.gameObject, "Text", "Pass");
        Label(bar.buttonWala.gameObject, "Text", "Wala");
        Label(bar.buttonSun.gameObject, "Text", "Sun");
        Label(bar.buttonToSun.gameObject, "Text", "To Sun");
        // buttonBeforeToSun and buttonSun both read "Sun", and buttonHokom and buttonHokom2 both
        // read "Hokom". Only the field or object name tells these buttons apart.
        Label(bar.buttonBeforeToSun.gameObject, "Text", "Sun");
        Label(bar.buttonTriple.gameObject, "Text", "Triple");
        Label(bar.buttonQahwa.gameObject, "Text", "Qahwa");
        Label(bar.buttonHokom.gameObject, "Text", "Hokom");
        Label(bar.buttonHokomClose.gameObject, "Text", "Closed");
        Label(bar.buttonHokom2.gameObject, "Text", "Hokom");
        Label(bar.buttonDouble.gameObject, "Text", "Double");
        Label(bar.buttonFour.gameObject, "Text", "Four");
        Label(bar.buttonAshkal.gameObject, "Text", "Ashkal");
        Label(bar.buttonConfirmHokom.gameObject, "Text", "Confirm Hokom");
        Label(bar.buttonHokomOpen.gameObject, "Text", "Open");
        Label(bar.buttonHokomClubs.gameObject, "Text", "Clubs");
        Label(bar.buttonHokomDiamonds.gameObject, "Text", "Diamonds");
        Label(bar.buttonHokomSpades.gameObject, "Text", "Spades");
        Label(bar.buttonHokomHearts.gameObject, "Text", "Hearts");
    }

    static void ProjectsBar(GameObject canvas)
    {
        ProjectButtons bar = Add<ProjectButtons>(canvas);
        Engine.Fill(bar);
        // The badge text moves into a "Badge" child of the projects bar.
        bar.projectsBadgeText.transform.SetParent(Child(bar.gameObject, "Badge").transform, false);
        Label(bar.ProjectsButton.gameObject, "Text", "Projects");
        // Project labels each button and moves its counter under it, so a counter shows and hides
        // with its button.
        Project(bar.buttonProjectSira, bar.labelCounterSira, "Sira");
        Project(bar.buttonProject50, bar.labelCounter50, "50");
        Project(bar.buttonProject100, bar.labelCounter100, "100");
        Project(bar.buttonProject400, bar.labelCounter400, "400");
    }

    static void Project(Button button, TextMeshProUGUI counter, string name)
    {
        Label(button.gameObject, "Text", name);
        counter.transform.SetParent(button.transform, false);
    }

    static void GameTopbar(GameObject canvas)
    {
        Topbar bar = Add<Topbar>(canvas);
        Engine.Fill(bar);
        // The room name goes into a RoomName child, and the four room icons go into a RoomInfo
        // child.
        bar.roomName.transform.SetParent(Child(bar.gameObject, "RoomName").transform, false);
        GameObject info = Child(bar.gameObject, "RoomInfo");
        foreach (Image icon in new[] { bar.iconLock, bar.iconSpeed, bar.iconFriendly, bar.iconCheating })
            icon.transform.SetParent(info.transform, false);
        // The Exit and Report buttons are created here, and their listeners are added directly to
        // the new Button components.
        Add<Button>(bar.gameObject, "ExitButton").onClick.AddListener(bar.OnButtonExitClick);
        Add<Button>(bar.gameObject, "ReportButton").onClick.AddListener(bar.OnButtonReportClick);
        // The sound icon becomes clickable through a Button added to its own object, which calls
        // ToggleSound.
        bar.iconSound.gameObject.AddComponent<Button>().onClick.AddListener(bar.ToggleSound);
    }

    static void GamePopups(GameObject canvas)
    {
        ClickAnywherePopup next = Popup<ClickAnywherePopup>(canvas);
        // The Button is added on the popup's content, so a click anywhere on the content calls
        // OnOKClick.
        next.content.gameObject.AddComponent<Button>().onClick.AddListener(next.OnOKClick);
        Label(next.content.gameObject, "Text", "Click anywhere to continue");

        Popup popup = Add<Popup>(canvas);
        // The first button and its Image are created and assigned before Engine.Fill(popup).
        // firstButtonSprite is the Image on that same object.
        popup.firstButtonUIITEM = Child(popup.gameObject, "FirstButton", typeof(Button), typeof(Image)).GetComponent<Button>();
        popup.firstButtonSprite = popup.firstButtonUIITEM.GetComponent<Image>();
        Engine.Fill(popup);
        popup.firstButtonTMPRO.transform.SetParent(popup.firstButtonUIITEM.transform, false);
        // The title, body, first and cancel buttons move under popup.popup. That object is then
        // hidden, which hides all four together.
        foreach (Component part in new Component[] { popup.titleTMPRO, popup.bodyTMPRO, popup.firstButtonUIITEM, popup.cancelButtonUIITEM })
            part.transform.SetParent(popup.popup.transform, false);
        Label(popup.cancelButtonUIITEM.gameObject, "Text", "Cancel");
        popup.popup.SetActive(false);

        Label(Popup<MessagePopupUGUI>(canvas, "MessagePopup").OKButton.gameObject, "Text", "OK");

        RoundBoardPopup board = Popup<RoundBoardPopup>(canvas);
        // The round-board and end-game popups get an Image on their blocker, the same step
        // MenuPopup performs.
        board.blocker.gameObject.AddComponent<Image>();
        Label(board.OKButton.gameObject, "Text", "OK");
        board.ResultLabel.text = "Result";
        board.CatcherLabel.text = "Catcher";
        board.CatchResultLabel.text = "Catch";

        EndGamePopup end = Popup<EndGamePopup>(canvas);
        end.blocker.gameObject.AddComponent<Image>();
        Label(end.OKButton.gameObject, "Text", "OK");
        // The three tips and their container all start hidden.
        foreach (TextMeshProUGUI tip in new[] { end.tip1, end.tip2, end.tip3 })
        {
            tip.transform.SetParent(end.tipsContainer.transform, false);
            tip.gameObject.SetActive(false);
        }
        end.tipsContainer.SetActive(false);
    }
}
