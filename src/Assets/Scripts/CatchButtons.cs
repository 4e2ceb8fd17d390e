/*
 * Drives the catch (cheating accusation) UI: a catch button that, while the model reports
 * cheating, slides up one of two tabs of catch modes, and a cheating board where the catcher picks
 * a wrong card and an allowed card. Each mode button sends its mode string through
 * gameModel.sendCatch. showCheatingBoard fills the board from a JSON payload, handing decoded card
 * lists to CheatingBox rows for eatings and player hands. Card clicks come back from those rows
 * into onCardClicked through the static Instance, which tracks the two picks and enables Submit
 * only when both are set. setGameModel must be called before any click handler runs, since nearly
 * all of them dereference gameModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Linq;
using UnityEngine.Events;
using LitJson;
using DG.Tweening;
using TMPro;
using ArabicSupport;

public class CatchButtons : MonoBehaviour
{

    /// <summary>
    /// Set in Awake; CheatingBox rows call back through it, so the most recently awakened instance
    /// receives every card click.
    /// </summary>
    public static CatchButtons Instance;

    public Timer timer;
    public Button CatchButton;

    public Transform TabHokom;
    public Button HokomWrongSawa, HokomCut, HokomHkmcut, HokomDouble, HokomUp;

    public Transform TabSun;
    public Button SunWrongSawa, SunCut;

    public Transform CheatingBoard;
    public Button CheatingSubmit, CheatingClose;
    public TextMeshProUGUI CheatingType, CatcherName;

    private bool isShown = false;

    private GameModel gameModel;
    private KGame game;
    /// <summary>
    /// The user's current picks on the cheating board: cleared in showCheatingBoard, read by
    /// updateSubmitButton and sent by SubmitOnClick.
    /// </summary>
    private Card wrongCard, allowedCard; 

    /// <summary>
    /// showCheatingBoard indexes eatings 0..7 and players 0..NUM_OF_PLAYERS-1, so both lists must
    /// hold at least that many boxes.
    /// </summary>
    public List<CheatingBox> eatings, players;

    void Awake()
    {
        Instance = this;

       
        // The Sun tab reuses the WrongSawa and Cut handlers, so both tabs send the same mode
        // strings for those catches.
        CatchButton.onClick.AddListener(CatchButtonOnClick);

        //catchButtons
        HokomWrongSawa.onClick.AddListener(WrongSawaOnClick);
        HokomCut.onClick.AddListener(CutOnClick);
        HokomHkmcut.onClick.AddListener(HkmcutOnClick);
        HokomDouble.onClick.AddListener(DoubleOnClick);
        HokomUp.onClick.AddListener(UpOnClick);

        SunWrongSawa.onClick.AddListener(WrongSawaOnClick);
        SunCut.onClick.AddListener(CutOnClick);

        CheatingSubmit.onClick.AddListener(SubmitOnClick);
        CheatingClose.onClick.AddListener(CloseOnClick);

    }

    void UpOnClick()
    {
        SendCatch("up");
    }

    void DoubleOnClick()
    {
        SendCatch("double");
    }

    void HkmcutOnClick()
    {
        SendCatch("hkmcut");
    }

    void CutOnClick()
    {
        SendCatch("cut");
    }

    void WrongSawaOnClick()
    {
        SendCatch("wrong_sawa");
    }

 
    /// <summary>
    /// Wraps the mode in a single-key table, e.g. clicking HokomUp sends {"mode": "up"}.
    /// </summary>
    void SendCatch(string mode)
    {
        Hashtable hashtable = new Hashtable();
        hashtable.Add("mode", mode);
        gameModel.sendCatch(hashtable);
    }

    void CatchButtonOnClick()
    {
        // Checks the component's enabled flag, which is separate from the interactable flag that
        // UpdateCatchButton toggles.
        if (!CatchButton.enabled)
            return;

        if (gameModel.isCheating()) {

            

            // A Sun round uses the two-button tab, any other round the five-button Hokom tab; a
            // click while the tab is visible slides it down to y -424 and deactivates it when the
            // tween completes, otherwise it activates the tab and slides it up.
            if (gameModel.isSun())
            {
                if (TabSun.gameObject.activeSelf) {
                    TabSun.transform.DOLocalMoveY(-424, 0.5f, true).SetEase(Ease.InQuart).OnComplete(() => {
                        TabSun.gameObject.SetActive(false);
                    });
                }
                else {
                    TabSun.gameObject.SetActive(true);
                    TabSun.transform.DOLocalMoveY(100, 0.5f, true).SetEase(Ease.OutQuart);
                }
            }
            else
            {
                if (TabHokom.gameObject.activeSelf) {
                    // Aligns the Hokom tab with the Sun tab's x before the vertical tween; the
                    // Hokom tab rises to 320 while the Sun tab rises only to 100.
                    KUtil.MoveTo(TabHokom, "x", TabSun.localPosition.x);
                    TabHokom.transform.DOLocalMoveY(-424, 0.5f, true).SetEase(Ease.InQuart).OnComplete(() => {
                        TabHokom.gameObject.SetActive(false);
                    });
                }
                else {
                    TabHokom.gameObject.SetActive(true);
                    KUtil.MoveTo(TabHokom, "x", TabSun.localPosition.x);
                    TabHokom.transform.DOLocalMoveY(320, 0.5f, true).SetEase(Ease.OutQuart);
                }
            }

            // Runs on both opening and closing clicks, so each click restarts the 30-second timer.
            show();
            timer.StartTimer(30);

        }
    }

    public void setGameModel(GameModel gameModel)
    {
        this.gameModel = gameModel;
    }

    public void setGame(KGame game)
    {
        this.game = game;
    }

    public void clear()
    {
        UpdateCatchButton(false);

        TabHokom.gameObject.SetActive(false);
        TabSun.gameObject.SetActive(false);

        CheatingBoard.gameObject.SetActive(false);
    }

    public void HideCatchButton()
    {
        UpdateCatchButton(false);

        TabHokom.gameObject.SetActive(false);
        TabSun.gameObject.SetActive(false);
    }

    public void ShowCatchButton()
    {
        if (!gameModel.isSpectator() && !gameModel.isReplacedOrSpectator() && gameModel.isCheating())
            UpdateCatchButton(true);
        else
            UpdateCatchButton(false);
    }

    public void UpdateCatchButton(bool enabled)
    {

        // Re-checks the same spectator and cheating conditions as ShowCatchButton, so passing true
        // still leaves the button inert for spectators or when no cheating is reported.
        if (enabled && !gameModel.isSpectator() && !gameModel.isReplacedOrSpectator() && gameModel.isCheating()) {
            CatchButton.interactable = true;
        }
        else
        {

            CatchButton.interactable = false;
        }
    }

    public void show()
    {
        isShown = true;
    }
    public void DisableSawaButton () {
        SunWrongSawa.interactable = HokomWrongSawa.interactable = false;
    }

    public void EnableSawaButton()
    {
        SunWrongSawa.interactable = HokomWrongSawa.interactable = true;
    }

    public void showCheatingBoard(JsonData c, JsonData responseData)
    {
        string wc = JSONUtil.Get(c, "wc", null); // wrong card
        string ac = JSONUtil.Get(c, "ac", null); // allowed card
        // A repeat request while the board is already open, naming no cards, leaves the current
        // picks untouched.
        if (CheatingBoard.gameObject.activeSelf && wc == null && ac == null)
            return;

        // Clearing both picks and refreshing Submit keeps it disabled until two new cards are
        // chosen.
        wrongCard = null;
        allowedCard = null;
        updateSubmitButton();

        // Maps the short code to a label key before localizing; an unknown code passes through
        // unchanged.
        string catchType = JSONUtil.Get(c, "ccm", null);
        if (catchType == "play")
            catchType = "Cheating Play";
        if (catchType == "cut")
            catchType = "Cheating Cut";
        if (catchType == "project")
            catchType = "Cheating Project";
        if (catchType == "double")
            catchType = "Cheating Double";
        if (catchType == "hkmcut")
            catchType = "Cheating Hkmcut";
        if (catchType == "up")
            catchType = "Cheating Up";
        if (catchType == "ika")
            catchType = "Cheating Ika";
        CheatingType.text = KUtil.Localize(catchType);

        // set catcher name
        CatcherName.text = KUtil.FixRTL(JSONUtil.Get(c, "ccn", string.Empty));

        // cc is the catcher's player id; each box compares it to the local player id to decide
        // whether its cards are clickable.
        int cc = JSONUtil.Get(c, "cc", 0);
        // ch holds one int list per player hand and pc one per eating; a missing key yields an
        // empty list, so every box hides its cards.
        var ch = JSONUtil.GetArrayOfArrays(c, "ch", new List<List<int>>());

        List<List<Card>> chCards = new List<List<Card>>();

        for (int i = 0; i < ch.Count(); i++)
        {
            chCards.Add(KUtil.decodeCards(ch[i]));
        }


        var pc = JSONUtil.GetArrayOfArrays(c, "pc", new List<List<int>>());

        List<List<Card>> pcCards = new List<List<Card>>();

        for (int i = 0; i < pc.Count(); i++)
        {
            pcCards.Add(KUtil.decodeCards(pc[i]));
        }

        for (int i = 0; i < 8; i++)
        {
            eatings[i].Show(gameModel, pcCards, cc);
        }

        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            players[i].Show(gameModel, chCards, cc);
        }

        bool isReplay = JSONUtil.Get(c, "cr", false);
        // When the payload already names the cards, every box marks its own matches through
        // onCardClicked with a bubble type, which changes neither pick; Submit is hidden and Close
        // is shown only to non-spectators.
        if (wc != null || ac != null)
        {
            for (int i = 0; i < 8; i++)
            {
                if (wc != null)
                    eatings[i].ShowBubble(new Card(wc), "wrong");
                if (ac != null)
                    eatings[i].ShowBubble(new Card(ac), "allowed");
            }
            for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
            {
                if (wc != null)
                    players[i].ShowBubble(new Card(wc), "wrong");
                if (ac != null)
                    players[i].ShowBubble(new Card(ac), "allowed");
            }
            CheatingSubmit.gameObject.SetActive(false);
            CheatingClose.gameObject.SetActive(!gameModel.isSpectator());
        }
        else
        {
            CheatingSubmit.gameObject.SetActive(true);
            CheatingClose.gameObject.SetActive(false);
        }


        CheatingBoard.gameObject.SetActive(true);
        show();

        // Brings the board on screen at y 0; HideCheatingBoard parks it at y -2040.
        CheatingBoard.localPosition = new Vector3(CheatingBoard.localPosition.x, 0, CheatingBoard.localPosition.z);
    }

    void updateSubmitButton()
    {
        if (wrongCard != null && allowedCard != null)
        {
            CheatingSubmit.interactable = true;
        }
        else
        {
            CheatingSubmit.interactable = false;
        }
    }

    /// <summary>
    /// With a bubbleType only the check mark changes. Otherwise picks follow a small state machine:
    /// click A sets wrong=A, click B sets allowed=B, click C is ignored, click A again clears
    /// wrong, and then click C sets wrong=C.
    /// </summary>
    public void onCardClicked(Card card, int cardIndex, Image target, UnityEngine.Object size, string bubbleType = null)
    {
        bool isCheckActive;
        bool isBubbleWrong;
        if (bubbleType == "wrong")
        {
            isCheckActive = true;
            isBubbleWrong = true;
        }
        else if (bubbleType == "allowed")
        {
            isCheckActive = true;
            isBubbleWrong = false;
        }
        else if (wrongCard == null && !card.Equals(allowedCard))
        {
            wrongCard = card;
            isCheckActive = true;
            isBubbleWrong = true;
        }
        else if (card.Equals(wrongCard))
        {
            wrongCard = null;
            isCheckActive = false;
            isBubbleWrong = true;
        }
        else if (allowedCard == null)
        {
            allowedCard = card;
            isCheckActive = true;
            isBubbleWrong = false;
        }
        else if (card.Equals(allowedCard))
        {
            allowedCard = null;
            isCheckActive = false;
            isBubbleWrong = false;
        }
        else
        {
            return;
        }

        // The card's first child must carry the check-mark Image.
        Image checkSprite = target.transform.GetChild(0).GetComponent<Image>();
        if (!isCheckActive)
        {
            checkSprite.sprite = SpritesStore.Instance.CheatingCheckInactive;
        }
        else if (isBubbleWrong)
        {
            checkSprite.sprite = SpritesStore.Instance.CheatingCheckActive;
        }
        else
        {
            checkSprite.sprite = SpritesStore.Instance.CheatingCheckActive;
        }

        // Bubble marks leave the picks alone, so only user clicks refresh Submit.
        if (bubbleType == null)
        {
            updateSubmitButton();
        }
    }

    void SubmitOnClick()
    {
        Hashtable data = new Hashtable();
        // Submit is interactable only after both picks are set by updateSubmitButton.
        data.Add("wrong_card", wrongCard.toStringRepresentation(true));
        data.Add("allowed_card", allowedCard.toStringRepresentation(true));
        gameModel.sendCatchDetails(data);

        HideCheatingBoard();
    }

    void CloseOnClick()
    {
        gameModel.sendCatchClose();

        HideCheatingBoard();
    }

    public void HideCheatingBoard() {

        // Returns early when the board is already hidden, so repeated calls do not run clear
        // again.
        if (!CheatingBoard.gameObject.activeSelf)
            return;


         CheatingBoard. gameObject.SetActive(false);
        CheatingBoard.localPosition = new Vector3(CheatingBoard.localPosition.x, -2040, CheatingBoard.localPosition.z);

        // Also hides both catch tabs and makes the catch button non-interactable.
        clear();
    }
}
