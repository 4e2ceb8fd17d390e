/// <summary>
/// Eight card ranks, seven through ace, with ordinals 0 to 7.
/// </summary>
public enum RANK
{
	SEVEN,
	EIGHT,
	NINE,
	TEN,
	JACK,
	QUEEN,
	KING,
	ACE
}
