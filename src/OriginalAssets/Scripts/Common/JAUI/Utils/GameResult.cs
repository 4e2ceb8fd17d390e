/// <summary>
/// Game outcomes, whose ints 0, 1 and 2 EndGamePopup saves.
/// </summary>
public enum GameResult
{
	Lose,
	Win,
	Tie
}
