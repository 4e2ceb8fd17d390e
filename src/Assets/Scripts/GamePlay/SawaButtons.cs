/*
 * Drives the Sawa panel and the cheating-catch board for the local player. setGameModel and
 * setGame must be called before any handler runs, because the click handlers read gameModel and
 * game. updateSawaButton decides whether the Sawa button is visible and clickable. Clicking it
 * hides the button, picks one of three layers through isSawaAllowed with different flags, and
 * slides the panel in. OK sends the player's cards grouped by suit, trumps first in Hokom, and
 * Cancel slides the panel out and brings the button back. ShowSawaBoard fills and shows the catch
 * board, whose close button sends a close message and clears everything.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using LitJson;
using System;

public class SawaButtons : MonoBehaviour {
    public static SawaButtons Instance;

    public Button OKButton;
    public Button CancelButton;
    public Button SawaButton;

    public Transform Layer1;
    public Transform Layer2;
    public Transform Layer3;

    public Transform SawaCheatingBoard;
    public Button CheatingClose;
    public TextMeshProUGUI CheatingType;
    public TextMeshProUGUI CatcherName;
    public Timer Timer;

    /// <summary>
    /// 0 means no layer shown yet; otherwise it is the layer from 1 to 3 that showLayer last
    /// activated.
    /// </summary>
    private int shownLayerIndex;
    /// <summary>
    /// Set as soon as a slide tween starts, not when it ends.
    /// </summary>
    private bool isShown;
    private GameModel gameModel;

    private KGame game;

    /// <summary>
    /// ShowSawaBoard indexes this from 0 to NUM_OF_PLAYERS - 1, so it must hold at least that many
    /// boxes.
    /// </summary>
    public List<CheatingBox> players;

    private void Awake() {
        Instance = this;
        SawaButton.onClick.AddListener( SawaButton_OnClick);
        OKButton.onClick.AddListener(OKButton_OnClick);
        CancelButton.onClick.AddListener(CancelButton_OnClick);
        CheatingClose.onClick.AddListener(CloseOnClick);
    }

    private void OKButton_OnClick() {
        KUtil.TrackEvent("Game", "SendSawaButtonClicked", string.Empty, 0);
        var cards = game.getPlayerByIndex(gameModel.getMyPlayerID()).getCards();
        // Groups are keyed in the order SUITMethods.getAll returns the suits; a card whose suit is
        // not in that list joins no group and is not sent.
        Dictionary<SUIT, List<Card>> suitToCard = new Dictionary<SUIT, List<Card>>();

        for (int i = 0, length_i = SUITMethods.getAll().Count; i < length_i; ++i) {
            var suit = SUITMethods.getAll()[i];
            suitToCard[suit] = new List<Card>();

            for (int j = 0, length_j = cards.Count; j < length_j; ++j) {
                if (cards[j].getSuit() == SUITMethods.getAll()[i]) {
                    suitToCard[suit].Add(cards[j]);
                }
            }

            // y - x sorts each suit from highest to lowest value: for x = 10 and y = 11 the
            // comparison returns 1, so 11 comes first.
            suitToCard[suit].Sort( (Card x, Card y) => {
                return y.getValue(gameModel) - x.getValue(gameModel);
            });
        }

        List<Card> sortedList = new List<Card>();
        // In Hokom the trump group goes first and is then removed so it is not appended a second
        // time below.
        if (gameModel.isHokom()) {
            for (int i = 0, length_i = suitToCard[gameModel.getTrumpSuit()].Count; i < length_i; ++i) {
                sortedList.Add(suitToCard[gameModel.getTrumpSuit()][i]);
            }
            suitToCard.Remove(gameModel.getTrumpSuit());
        }

        // The remaining groups are appended in the dictionary's enumeration order.
        foreach (var entry in suitToCard) {
            sortedList.AddRange(entry.Value);
        }

        gameModel.sendSawa(sortedList);
        hideSawa();
    }

    private void CancelButton_OnClick() {
        KUtil.TrackEvent("Game", "SawaCancelClicked", string.Empty, 0);
        hideSawa();
        // Cancel brings back the button that SawaButton_OnClick hid.
        showSawaButton();
    }

    private void SawaButton_OnClick() {
        // Checks the Button component's enabled flag, not its interactable flag.
        if (!SawaButton.enabled) {
            return;
        }
        hideSawaButton();
        KUtil.TrackEvent("Game", "SawaButtonClicked", string.Empty, 0);
        // Layer 1 with OK when the first check passes; layer 3 when the check with the second flag
        // set fails; layer 2 otherwise. Only layer 1 lets the player send.
        if (gameModel.isSawaAllowed(game, false, false, false, false)) {
            showLayer(1);
            OKButton.gameObject.SetActive(true);

        } else if (!gameModel.isSawaAllowed(game, false, true, false, false)) {
            showLayer(3);
            OKButton.gameObject.SetActive(false);

        } else {
            showLayer(2);
            OKButton.gameObject.SetActive(false);
        }

        showSawa();
        
    }

    private void showSawaButton() {
        SawaButton.gameObject.SetActive(true);
    }

    private void hideSawaButton() {
        SawaButton.gameObject.SetActive(false);
    }

    public void setGameModel(GameModel gameModel) {
        this.gameModel = gameModel;
    }

    public void setGame(KGame game) {
        this.game = game;
    }

    private void Start() {

    }

    public void showSawa() {
        // Slides the panel to local Y 266 over half a second with DOTween, snapping to whole
        // units; hideSawa moves it back to -424.
        transform.DOLocalMoveY(266, 0.5f, true).SetEase(Ease.OutQuart);
        isShown = true;
    }

    public void hideSawa() {
        transform.DOLocalMoveY(-424, 0.5f, true).SetEase(Ease.InQuart);
        isShown = false;
    }

    public bool IsShown() {
        return isShown;
    }

    /// <summary>
    /// Hides the panel, the button and the catch board together; the catch board's close uses this
    /// through HideSawaBoard.
    /// </summary>
    public void clear() {
        hideSawa();
        hideSawaButton();
        HideSawaCheatingBoard();
    }

    public void HideSawaBoard() {
        clear();
    }

    public void HideSawaCheatingBoard() {
        SawaCheatingBoard.gameObject.SetActive(false);
        // Moves the board far below view at Y -6100 as well as deactivating it; ShowSawaBoard
        // moves it back to Y 0.
        SawaCheatingBoard.gameObject.transform.localPosition = new Vector3(SawaCheatingBoard.gameObject.transform.localPosition.x , -6100, SawaCheatingBoard.gameObject.transform.localPosition.z);
    }

    private Transform getLayerByIndex(int layerIndex) {
        switch (layerIndex) {
            case 1:
                return Layer1;

            case 2:
                return Layer2;

            case 3:
                return Layer3;

            default:
                // showLayer skips this lookup for its 0 state, which means no layer is shown; any
                // other value outside 1 to 3 throws.
                throw new ArgumentException("incorrect layerIndex " + layerIndex, "layerIndex");

        }
    }

    private void showLayer(int layerIndex) {
        // Returning early keeps the current layer active instead of turning it off and on.
        if (layerIndex == shownLayerIndex) {
            return;
        }

        if (shownLayerIndex != 0) {
            var shownLayer = getLayerByIndex(shownLayerIndex);
            shownLayer.gameObject.SetActive(false);
        }

        var layer = getLayerByIndex(layerIndex);
        layer.gameObject.SetActive(true);
        shownLayerIndex = layerIndex;
    }

    internal void updateSawaButton(bool forceCardVisible = false) {

        // The button shows only when the first check passes and the player is not a spectator. It
        // is clickable only on the local player's turn when the stricter check passes; otherwise
        // any open panel is slid away.
        if (gameModel.isSawaAllowed(game, true, false, false, false) && !gameModel.isSpectator()) {
            showSawaButton();
            if (gameModel.isMyPlayerMover() && gameModel.isSawaAllowed(game, false, true, true, forceCardVisible)) {
                SawaButton.interactable = true;
            }
            else {
                SawaButton.interactable = false;
                hideSawa();
            }
        }
        else {
            hideSawaButton();
            hideSawa();
        }
    }

    public void ShowSawaBoard(JsonData c, JsonData responseData) {
        int senderID = JSONUtil.Get(c, "cc", 0);
        string catchReason = JSONUtil.Get(c, "ccm", (string)null);
        // The two known codes are turned into localization keys; any other value, null included,
        // goes to Localize as it is.
        if (catchReason == "wrong_sawa")
            catchReason = "Cheating Wrong Sawa";
        else if (catchReason == "wrong_wrong_sawa")
            catchReason = "Cheating Wrong Wrong Sawa";
        CheatingType.text = KUtil.Localize(catchReason);
        CatcherName.text = JSONUtil.Get(c, "ccn", string.Empty);
        // Each inner list of card codes is decoded into its own card list, and every box gets the
        // whole set plus the sender id.
        List<List<int>> cardCodes = JSONUtil.GetArrayOfArrays(c, "ch", new List<List<int>>());
        List<List<Card>> cards = new List<List<Card>>();
        for (int i = 0; i < cardCodes.Count; ++i)
            cards.Add(KUtil.decodeCards(cardCodes[i]));

        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; ++i) {
            players[i].Show(gameModel, cards, senderID);
        }
        int countdown = JSONUtil.Get(c, "ts", 0);
        // A ts of 0 or a missing ts hides the timer instead of starting a countdown.
        if (countdown != 0)
        {
            Timer.StartTimer(countdown);
        }
        else
        {
            Timer.Hide();
        }
        // Spectators get no close button.
        CheatingClose.gameObject.SetActive(!gameModel.isSpectator());
        SawaCheatingBoard.gameObject.SetActive(true);
        SawaCheatingBoard.gameObject.transform.localPosition = new Vector3(SawaCheatingBoard.localPosition.x, 0, SawaCheatingBoard.localPosition.z);
    }


    private void CloseOnClick(){
        // The close is sent to the server before the local panel, button and board are hidden.
        gameModel.sendCatchClose();
        HideSawaBoard();
    }
}
