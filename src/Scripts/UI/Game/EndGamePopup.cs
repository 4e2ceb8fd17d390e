/*
 * The end-of-game popup. From the server response it decides tie, win or loss and shows a result
 * line, plus one line for each ranked player still in the active room. For non-spectators it
 * records play statistics in PlayerPrefs, then slides in from the right, and OK slides it back
 * out. countedTime marks the start of the span counted as play time and is reset after each game.
 */
using LitJson;
using SmartFoxClientAPI.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EndGamePopup : PopupUI {

    public static EndGamePopup Instance;

    public Button OKButton;

    public TextMeshProUGUI Result;
    public TextMeshProUGUI Players;

    public GameObject tipsContainer;
    public TextMeshProUGUI tip1;
    public TextMeshProUGUI tip2;
    public TextMeshProUGUI tip3;

    private float countedTime;

    public override void Awake() {
        base.Awake();
        Instance = this;
        OKButton.onClick.AddListener(OnOKClick);
        countedTime = Time.time;
    }

    public void Popup(JsonData responseData, GameModel game, KGame kgame) {
        GameResult result;
        // A "tie" command takes precedence over the winner field. Otherwise w is compared with the
        // user's team id, and 0 stands in for w when it is absent.
        if (JSONUtil.Get(responseData, "_cmd", string.Empty) == "tie")
            result = GameResult.Tie;
        else if (JSONUtil.Get(responseData, "w", 0) == game.getMyTeamID())
            result = GameResult.Win;
        else
            result = GameResult.Lose;

        // Spectators see Game Over instead of a win or loss, but a tie still shows Tie.
        if (result == GameResult.Tie)
            Result.text = KUtil.Localize("Tie");
        else if (game.isSpectator())
            Result.text = KUtil.Localize("Game Over");
        else if (result == GameResult.Win)
            Result.text = KUtil.Localize("You Won");
        else
            Result.text = KUtil.Localize("You Lost");

        string lines = string.Empty;
        Room room = Singleton<SmartFox>.Instance.client.GetActiveRoom();
        // Players 1 to NUM_OF_PLAYERS are looked up in the room by id, and any player gone from
        // the room or without a rank entry is skipped.
        for (int i = 1; i <= KConstants.NUM_OF_PLAYERS; i++) {
            User user = room == null ? null : room.GetUser(kgame.getPlayerByIndex(i).getIntId());
            if (user == null || !KGame.playersRankObj.ContainsKey(user.GetName()))
                continue;

            object displayedName = user.GetVariable("n");
            lines += KUtil.FixRTL(displayedName != null ? displayedName.ToString() : user.GetName())
                + "   " + KUtil.Localize(KGame.playersRankObj[user.GetName()])
                + "   " + KGame.playersScoreObj[user.GetName()] / 100 + "\n";
        }
        Players.text = lines.TrimEnd('\n');

        if (!game.isSpectator()) {
            PlayerPrefs.SetInt("_LastGameCondition", (int)result);
            if (result == GameResult.Win)
                PlayerPrefs.SetInt("_RateUsWin", PlayerPrefs.GetInt("_RateUsWin", 0) + 1);
            // This adds the whole seconds, truncated, elapsed since Awake or the previous popup.
            PlayerPrefs.SetInt("_TimePlayed", PlayerPrefs.GetInt("_TimePlayed", 0) + (int)(Time.time - countedTime));
        }
        // countedTime is reset for spectators too, so a watched game's time is never added to the
        // next counted game.
        countedTime = Time.time;

        SlideFromRight();
    }

    public void OnOKClick() {
        SlideToRight();
    }
}
