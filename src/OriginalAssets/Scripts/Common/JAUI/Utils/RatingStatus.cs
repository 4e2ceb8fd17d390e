/// <summary>
/// Four rating states, with ordinals 0 to 3 in declared order.
/// </summary>
public enum RatingStatus
{
	NoReview,
	Accepted,
	AskedAfter2Times,
	AskedAfter4Times
}
