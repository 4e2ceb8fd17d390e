/*
 * Sound cues of the game, with a mapping from the lowercase strings that name them, such as "50"
 * or "hokom2", to enum values. Each of the 29 values has exactly one string, and there is no
 * reverse mapping here.
 */
using System;

public enum Sound
{
	SIRA,
	PROJECT_50,
	PROJECT_100,
	PROJECT_400,
	BALOOT,
	SUN,
	CLUBS,
	DIAMONDS,
	HEARTS,
	SPADES,
	SND_DOUBLE,
	AWAL,
	THANY,
	HOKOM,
	ASHKAL,
	WARAQ,
	PASS,
	PASS2,
	DING,
	CARD,
	IKA,
	BEFOREYOU,
	FOUR,
	GAHWAA,
	HOKOM2,
	THREE,
	TURNTOSUN,
	HOKOMOPEN,
	HOKOMCLOSE
}

public static class SoundMethods
{
	public static Sound fromStringRepresentation(string strSound)
	{
		// Matching is exact and case-sensitive, so "Sira", " sira" or null all fall to the default
		// case and throw ArgumentException.
		switch (strSound) {
		case "sira": return Sound.SIRA;
		case "50": return Sound.PROJECT_50;
		case "100": return Sound.PROJECT_100;
		case "400": return Sound.PROJECT_400;
		case "baloot": return Sound.BALOOT;
		case "sun": return Sound.SUN;
		case "clubs": return Sound.CLUBS;
		case "diamonds": return Sound.DIAMONDS;
		case "hearts": return Sound.HEARTS;
		case "spades": return Sound.SPADES;
		case "double": return Sound.SND_DOUBLE;
		case "awal": return Sound.AWAL;
		case "thany": return Sound.THANY;
		case "hokom": return Sound.HOKOM;
		case "ashkal": return Sound.ASHKAL;
		case "waraq": return Sound.WARAQ;
		case "pass": return Sound.PASS;
		case "pass2": return Sound.PASS2;
		case "ding": return Sound.DING;
		case "card": return Sound.CARD;
		case "ika": return Sound.IKA;
		case "beforeyou": return Sound.BEFOREYOU;
		case "four": return Sound.FOUR;
		case "gahwaa": return Sound.GAHWAA;
		case "hokom2": return Sound.HOKOM2;
		case "three": return Sound.THREE;
		case "turntosun": return Sound.TURNTOSUN;
		case "hokomopen": return Sound.HOKOMOPEN;
		case "hokomclose": return Sound.HOKOMCLOSE;
		default: throw new ArgumentException("incorrect value " + strSound, "strSound");
		}
	}
}
