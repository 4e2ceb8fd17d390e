// How the user's last game ended (PlayerPrefs "_LastGameCondition", written by EndGamePopup, read by Rater).
public enum GameResult
{
	Lose,
	Win,
	Tie
}
