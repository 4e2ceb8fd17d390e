// The card suits, in SUITMethods' order, with NONE for "no suit".
public enum SUIT
{
	SPADES,
	HEARTS,
	CLUBS,
	DIAMONDS,
	NONE
}
