// The PlayerPrefs "_RatingStatus" values that Rater, StoreRatingPopup and RateUSConfirmationPopup share.
public enum RatingStatus
{
	NoReview,
	Accepted,
	AskedAfter2Times,
	AskedAfter4Times
}
