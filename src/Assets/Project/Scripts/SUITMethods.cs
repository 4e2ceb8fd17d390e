/*
 * Converts SUIT values to and from names, one-letter codes and integers 0 to 3, and maps suits to
 * Userbox sprite names and sprites. getOrder and toIntRepresentation share one numbering, which
 * fromIntRepresentation inverts: SPADES 0, HEARTS 1, CLUBS 2, DIAMONDS 3. NONE is handled only by
 * toStringRepresentation and GetSprite, and the other converters throw on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public static class SUITMethods
{
	public static string toString(this SUIT suit)
	{
		switch (suit) {
		case SUIT.SPADES: return "SPADES";
		case SUIT.HEARTS: return "HEARTS";
		case SUIT.CLUBS: return "CLUBS";
		case SUIT.DIAMONDS: return "DIAMONDS";
		default: throw new ArgumentException("incorrect value " + suit, "suit");
		}
	}
	
	/// <summary>
	/// NONE maps to "none" here, but fromStringRepresentation accepts only "c", "d", "h" and "s"
	/// and throws on "none".
	/// </summary>
	public static string toStringRepresentation(this SUIT suit) // to convert SUIT to symbolic string representation...
	{
		switch (suit) {
		case SUIT.SPADES: return "s";
		case SUIT.HEARTS: return "h";
		case SUIT.CLUBS: return "c";
		case SUIT.DIAMONDS: return "d";
		case SUIT.NONE: return "none";
		default: throw new ArgumentException("incorrect value " + suit, "suit");
		}
	}
	
	public static SUIT fromStringRepresentation(string strSuit)
	{
		switch (strSuit) {
		case "c" : return SUIT.CLUBS;
		case "d" : return SUIT.DIAMONDS;
		case "h" : return SUIT.HEARTS;
		case "s" : return SUIT.SPADES;
		default: throw new ArgumentException("incorrect value " + strSuit, "strSuit");
		}
	}

	
	public static int getOrder(this SUIT suit)
	{
		switch (suit) {
		case SUIT.SPADES: return 0;
		case SUIT.HEARTS: return 1;
		case SUIT.CLUBS: return 2;
		case SUIT.DIAMONDS: return 3;
		default: throw new ArgumentException("incorrect value " + suit, "suit");
		}
	}

	/// <summary>
	/// A new list is built on each call, in getOrder order.
	/// </summary>
	public static List<SUIT> getAll()
	{
		return new List<SUIT>(new SUIT[] { SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS });
	}
	
	public static SUIT fromIntRepresentation(int intSuit)
	{
		switch (intSuit) {
		case 0: return SUIT.SPADES;
		case 1: return SUIT.HEARTS;
		case 2: return SUIT.CLUBS;
		case 3: return SUIT.DIAMONDS;
		default: throw new ArgumentException("incorrect value " + intSuit, "intSuit");
		}
	}
	
	public static int toIntRepresentation(this SUIT suit)
	{
		return getOrder(suit);
	}

	/// <summary>
	/// Returns the name of the suit's bid sprite for the Userbox, and throws for NONE.
	/// </summary>
	public static string getSpriteName(this SUIT suit)
	{
		switch (suit) {
		case SUIT.SPADES: return "Userbox-Bid-Spades";
		case SUIT.HEARTS: return "Userbox-Bid-Hearts";
		case SUIT.CLUBS: return "Userbox-Bid-Clubs";
		case SUIT.DIAMONDS: return "Userbox-Bid-Diamonds";
		default: throw new ArgumentException("incorrect value " + suit, "suit");
		}
	}

	/// <summary>
	/// Unlike getSpriteName, NONE and any other value return null instead of throwing.
	/// </summary>
	public static Sprite GetSprite(this SUIT suit)
	{
		switch (suit) {
		case SUIT.CLUBS: return SpritesStore.Instance.Clubs;
		case SUIT.DIAMONDS: return SpritesStore.Instance.Diamonds;
		case SUIT.HEARTS: return SpritesStore.Instance.Hearts;
		case SUIT.SPADES: return SpritesStore.Instance.Spades;
		default: return null;
		}
	}
}
