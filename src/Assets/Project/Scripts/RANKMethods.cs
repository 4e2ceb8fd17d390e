/*
 * Converts RANK values to and from display names, one-letter or numeric strings, and integers 0 to
 * 7, and supplies fixed rank orderings. getOrder, toIntRepresentation and fromIntRepresentation
 * share one numbering, so the int round trip is exact. Example: "10" parses to TEN, which has
 * order 3.
 */
using System;

public static class RANKMethods
{
	/// <summary>
	/// Every converter throws ArgumentException on a value outside the eight ranks.
	/// </summary>
	public static string toString(this RANK rank)
	{
		switch (rank) {
		case RANK.SEVEN: return "SEVEN";
		case RANK.EIGHT: return "EIGHT";
		case RANK.NINE: return "NINE";
		case RANK.TEN: return "TEN";
		case RANK.JACK: return "JACK";
		case RANK.QUEEN: return "QUEEN";
		case RANK.KING: return "KING";
		case RANK.ACE: return "ACE";
		default: throw new ArgumentException("incorrect value " + rank, "rank");
		}
	}
	
	public static string toStringRepresentation(this RANK rank) // to convert rank to symbolic string representation...
	{
		switch (rank) {
		case RANK.SEVEN: return "7";
		case RANK.EIGHT: return "8";
		case RANK.NINE: return "9";
		case RANK.TEN: return "10";
		case RANK.JACK: return "j";
		case RANK.QUEEN: return "q";
		case RANK.KING: return "k";
		case RANK.ACE: return "a";
		default: throw new ArgumentException("incorrect value " + rank, "rank");
		}
	}
	
	public static RANK fromStringRepresentation(string strRank)
	{
		switch (strRank) {
		case "7" : return RANK.SEVEN;
		case "8" : return RANK.EIGHT;
		case "9" : return RANK.NINE;
		case "10": return RANK.TEN;
		case "j" : return RANK.JACK;
		case "q" : return RANK.QUEEN;
		case "k" : return RANK.KING;
		case "a" : return RANK.ACE;
		default: throw new ArgumentException("incorrect value " + strRank, "strRank");
		}
	}

	
	/// <summary>
	/// SEVEN is 0 and ACE is 7, in the order getAll also uses.
	/// </summary>
	public static int getOrder(this RANK rank)
	{
		switch (rank) {
		case RANK.SEVEN: return 0;
		case RANK.EIGHT: return 1;
		case RANK.NINE: return 2;
		case RANK.TEN: return 3;
		case RANK.JACK: return 4;
		case RANK.QUEEN: return 5;
		case RANK.KING: return 6;
		case RANK.ACE: return 7;
		default: throw new ArgumentException("incorrect value " + rank, "rank");
		}
	}
	
	public static RANK[] getAll()
	{
		return new RANK[]{ RANK.SEVEN, RANK.EIGHT, RANK.NINE, RANK.TEN, RANK.JACK, RANK.QUEEN, RANK.KING, RANK.ACE };
	}

	/// <summary>
	/// Returns ACE, TEN, KING, QUEEN, JACK, NINE, EIGHT, SEVEN. A new array is built on each call,
	/// so callers may change it.
	/// </summary>
	public static RANK[] getSunRanks()
	{
		return new RANK[]{ RANK.ACE, RANK.TEN, RANK.KING, RANK.QUEEN, 
			RANK.JACK, RANK.NINE, RANK.EIGHT, RANK.SEVEN };
	}

	/// <summary>
	/// Same eight ranks, starting JACK, NINE, ACE, TEN.
	/// </summary>
	public static RANK[] getHokomRanks()
	{
		return new RANK[]{ RANK.JACK, RANK.NINE, RANK.ACE, RANK.TEN, 
			RANK.KING, RANK.QUEEN, RANK.EIGHT, RANK.SEVEN };
	}
	
	public static RANK fromIntRepresentation(int intRank)
	{
		switch (intRank) {
		case 0: return RANK.SEVEN;
		case 1: return RANK.EIGHT;
		case 2: return RANK.NINE;
		case 3: return RANK.TEN;
		case 4: return RANK.JACK;
		case 5: return RANK.QUEEN;
		case 6: return RANK.KING;
		case 7: return RANK.ACE;
		default: throw new ArgumentException("incorrect value " + intRank, "intRank");
		}
	}
	
	/// <summary>
	/// Same numbering as getOrder, so fromIntRepresentation(rank.toIntRepresentation()) returns
	/// rank.
	/// </summary>
	public static int toIntRepresentation(this RANK rank)
	{
		return getOrder(rank);
	}
}
