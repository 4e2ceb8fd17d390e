/*
 * Fills and slides in the end-of-round score board from a server JSON response, then slides it out
 * once when OK is pressed. Popup reads the round summary keys and sets the mode and bidder, then
 * shows either the catch rows or the won/lost row. It then maps both teams' eatings, points,
 * scores and up to five named project rows onto the widgets, so that the local team always fills
 * the Team1 labels. The closing flag, reset by each Popup, makes OnOKClick close only once per
 * showing, whether the click comes from the button or from the test-mode timed Invoke.
 */
using LitJson;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;

public class RoundBoardPopup : PopupUI {

    /// <summary>
    /// Set in Awake to the instance that woke last; other code reaches the board through it.
    /// </summary>
    public static RoundBoardPopup Instance;

    public Button OKButton;

    public TextMeshProUGUI Team1Eatings;
	public TextMeshProUGUI Team1Floor;
	public TextMeshProUGUI Team1Project1Name;
	public TextMeshProUGUI Team1Project1Score;
	public TextMeshProUGUI Team1Project2Name;
	public TextMeshProUGUI Team1Project2Score;
	public TextMeshProUGUI Team1Project3Name;
	public TextMeshProUGUI Team1Project3Score;
	public TextMeshProUGUI Team1Project4Name;
	public TextMeshProUGUI Team1Project4Score;
	public TextMeshProUGUI Team1Project5Name;
	public TextMeshProUGUI Team1Project5Score;
	public TextMeshProUGUI Team1Points;
	public TextMeshProUGUI Team1Score;
	public TextMeshProUGUI Team2Eatings;
	public TextMeshProUGUI Team2Floor;
	public TextMeshProUGUI Team2Project1Name;
	public TextMeshProUGUI Team2Project1Score;
	public TextMeshProUGUI Team2Project2Name;
	public TextMeshProUGUI Team2Project2Score;
	public TextMeshProUGUI Team2Project3Name;
	public TextMeshProUGUI Team2Project3Score;
	public TextMeshProUGUI Team2Project4Name;
	public TextMeshProUGUI Team2Project4Score;
	public TextMeshProUGUI Team2Project5Name;
	public TextMeshProUGUI Team2Project5Score;
	public TextMeshProUGUI Team2Points;
	public TextMeshProUGUI Team2Score;
	public TextMeshProUGUI Mode;
	public TextMeshProUGUI Bidder;
	public TextMeshProUGUI CatcherLabel;
	public TextMeshProUGUI CatchResultLabel;
	public TextMeshProUGUI Catcher;
	public TextMeshProUGUI CatchResult;
	public TextMeshProUGUI ResultLabel;
	public TextMeshProUGUI Result;

    /// <summary>
    /// True after the first OnOKClick of a showing, so repeated clicks or the timed Invoke do not
    /// start a second SlideToRight; Popup sets it back to false.
    /// </summary>
    private bool closing;

    public override void Awake() {
        base.Awake();
        Instance = this;
        OKButton.onClick.AddListener(OnOKClick);
    }

    public void Popup(JsonData responseData, GameModel game) {
        // An open message popup is closed first so it does not stay over the board.
        if (MessagePopupUGUI.Instance.enabled) {
            MessagePopupUGUI.Instance.Close();
        }

        // Any value other than "s", including a missing key, shows Hokom.
        string mode = JSONUtil.Get(responseData, "m", string.Empty);
        if (mode == "s")
            Mode.text = KUtil.Localize("Sun");
        else
            Mode.text = KUtil.Localize("Hokom");

        // The multiplier word is put in front of the mode text already set, e.g. "d" with mode "s"
        // gives the localized Double followed by Sun; any other value leaves the mode text alone.
        string multiplier = JSONUtil.Get(responseData, "d", string.Empty);
        if (multiplier == "d")
            Mode.text = KUtil.Localize("Double") + " " + Mode.text;
        else if (multiplier == "t")
            Mode.text = KUtil.Localize("Triple") + " " + Mode.text;
        else if (multiplier == "f")
            Mode.text = KUtil.Localize("Four") + " " + Mode.text;
        else if (multiplier == "q")
            Mode.text = KUtil.Localize("Qahwa") + " " + Mode.text;
        else {
            // Normal game. No specific string needed.
        }

        // b is compared with the local team id, so with my team 2 and b = 2 the label reads Your
        // Team; a missing b defaults to 0 and reads Opponent Team unless getMyTeamID returns 0.
        int bidderID = JSONUtil.Get(responseData, "b", 0);
        if (bidderID == game.getMyTeamID())
            Bidder.text = KUtil.Localize("Your Team");
        else
            Bidder.text = KUtil.Localize("Opponent Team");

        // A null catcher name means no catch this round: the four catch widgets are hidden and the
        // plain won/lost result is shown instead.
        string catcherName = JSONUtil.Get(responseData, "cpn", (string)null);
        if (catcherName == null) {
            Catcher.gameObject.SetActive(false);
            CatcherLabel.gameObject.SetActive(false);
            CatchResult.gameObject.SetActive(false);
            CatchResultLabel.gameObject.SetActive(false);

            // Here bw is read as an int and only 1 counts as won; a missing key gives 0 and shows
            // Lost in red.
            int bidWon = JSONUtil.Get(responseData, "bw", 0);
            if (bidWon == 1) {
                // The green is 156 out of 255 on the green channel only.
                Result.color = new UnityEngine.Color(0f, 156f / 255f, 0f);
                Result.text = KUtil.Localize("Won");
            }
            else {
                Result.color = new UnityEngine.Color(1f, 0f, 0f);
                Result.text = KUtil.Localize("Lost");
            }
            Result.gameObject.SetActive(true);
            ResultLabel.gameObject.SetActive(true);
        }
        else {
            Catcher.gameObject.SetActive(true);
            CatcherLabel.gameObject.SetActive(true);
            CatchResult.gameObject.SetActive(true);
            CatchResultLabel.gameObject.SetActive(true);
            Result.gameObject.SetActive(false);
            ResultLabel.gameObject.SetActive(false);

            // FixRTL is applied to the raw catcher name, while the fixed labels go through
            // Localize.
            Catcher.text = KUtil.FixRTL(catcherName);
            // In the catch branch bw is read as a bool and labels the catch Correct or Wrong.
            bool bidWon = JSONUtil.Get(responseData, "bw", false);
            if (bidWon) {
                CatchResult.color = new UnityEngine.Color(0f, 156f / 255f, 0f);
                CatchResult.text = KUtil.Localize("Correct");
            }
            else {
                CatchResult.color = new UnityEngine.Color(1f, 0f, 0f);
                CatchResult.text = KUtil.Localize("Wrong");
            }
        }

        // Index 0 of each of these arrays and lists is the Team1 widget and index 1 the Team2
        // widget, which is the index destTeam picks.
        TextMeshProUGUI[] eatings = new TextMeshProUGUI[] { Team1Eatings, Team2Eatings };
        TextMeshProUGUI[] floors = new TextMeshProUGUI[] { Team1Floor, Team2Floor };

        // Each team has exactly five name/score row pairs, so entries beyond the fifth in a
        // response are never shown.
        List<TextMeshProUGUI> ths1 = new List<TextMeshProUGUI>();
        ths1.Add(Team1Project1Name);
        ths1.Add(Team1Project2Name);
        ths1.Add(Team1Project3Name);
        ths1.Add(Team1Project4Name);
        ths1.Add(Team1Project5Name);
        List<TextMeshProUGUI> ths2 = new List<TextMeshProUGUI>();
        ths2.Add(Team2Project1Name);
        ths2.Add(Team2Project2Name);
        ths2.Add(Team2Project3Name);
        ths2.Add(Team2Project4Name);
        ths2.Add(Team2Project5Name);
        List<List<TextMeshProUGUI>> ths = new List<List<TextMeshProUGUI>>();
        ths.Add(ths1);
        ths.Add(ths2);

        List<TextMeshProUGUI> tds1 = new List<TextMeshProUGUI>();
        tds1.Add(Team1Project1Score);
        tds1.Add(Team1Project2Score);
        tds1.Add(Team1Project3Score);
        tds1.Add(Team1Project4Score);
        tds1.Add(Team1Project5Score);
        List<TextMeshProUGUI> tds2 = new List<TextMeshProUGUI>();
        tds2.Add(Team2Project1Score);
        tds2.Add(Team2Project2Score);
        tds2.Add(Team2Project3Score);
        tds2.Add(Team2Project4Score);
        tds2.Add(Team2Project5Score);
        List<List<TextMeshProUGUI>> tds = new List<List<TextMeshProUGUI>>();
        tds.Add(tds1);
        tds.Add(tds2);

        TextMeshProUGUI[] points = new TextMeshProUGUI[] { Team1Points, Team2Points };
        TextMeshProUGUI[] scores = new TextMeshProUGUI[] { Team1Score, Team2Score };

        for (int team = 1; team <= 2; team++) {
            // Puts the local team at index 0: with my team 1, team 1 goes to 0 and team 2 to 1;
            // with my team 2, (1 - 2 + 2) % 2 = 1 and (2 - 2 + 2) % 2 = 0. This holds when
            // getMyTeamID returns 1 or 2.
            int destTeam = (team - game.getMyTeamID() + 2) % 2;

            eatings[destTeam].text = JSONUtil.Get(responseData, "e" + team, 0).ToString();
            points[destTeam].text = JSONUtil.Get(responseData, "p" + team, 0).ToString();

            // Only the team whose number equals w gets its floor label shown; a missing w (0)
            // hides both.
            if (JSONUtil.Get(responseData, "w", 0) == team) {
                floors[destTeam].gameObject.SetActive(true);
            }
            else {
                floors[destTeam].gameObject.SetActive(false);
            }

            scores[destTeam].text = JSONUtil.Get(responseData, "s" + team, 0).ToString();

            // A missing r1 or r2 array gives an empty list, so all five rows of that team are
            // hidden.
            List<JsonData> roundDatas = JSONUtil.GetArray(responseData, "r" + team, new List<JsonData>());
            for (int index = 0; index < 5; index++) {
                // Rows past the received count are hidden so rows from an earlier round do not
                // linger; e.g. three entries show rows 0 to 2 and hide rows 3 and 4.
                if (index >= roundDatas.Count) {
                    ths[destTeam][index].gameObject.SetActive(false);
                    tds[destTeam][index].gameObject.SetActive(false);
                    continue;
                }

                string name = JSONUtil.Get(roundDatas[index], "n", string.Empty);
                // The row name is used as a localization key.
                ths[destTeam][index].text = KUtil.Localize(name);

                tds[destTeam][index].text = JSONUtil.Get(roundDatas[index], "v", 0).ToString();

                ths[destTeam][index].gameObject.SetActive(true);
                tds[destTeam][index].gameObject.SetActive(true);
            }
        }

        // closing is reset after the slide starts so the next OK click can close this showing.
        SlideFromRight();
        closing = false;

        // Auto close round board after certain amount of time [DEMO]
        if (GameplayTester.isTesting && GameplayTester.isAutomatingEndOfRound) {
            // Invoke finds the method by its name string, so renaming OnOKClick stops the
            // automatic close without any compile error.
            Invoke("OnOKClick", GameplayTester.EndOfRoundWaitTime);
        }
    }

    public void OnOKClick() {
        if (closing == false) {
            Close();
            closing = true;
        }
    }

    /// <summary>
    /// Slides out without touching closing, so a direct call leaves OnOKClick still able to close
    /// once more.
    /// </summary>
    public void Close() {
        SlideToRight();
    }
}
