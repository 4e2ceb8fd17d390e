/*
 * On Start, shows the rating prompt when Conditions pass and the stored _RatingStatus allows it.
 * NoReview asks at once and Accepted never asks; the two Asked states re-ask only after enough
 * days since DateSince_RatingReminder, counting asks in _2Times or _4Times.
 */
using UnityEngine;
using System;

public class Rater : MonoBehaviour {

	public int numberOfwinsNeededToRate;
	public float numberOfHoursNeededToRate;

	public RateUSConfirmationPopup confirmationPopup;

	// Use this for initialization
	void Start () {
		if (Conditions ()) {
			switch (PlayerPrefs.GetInt ("_RatingStatus", (int)RatingStatus.NoReview)) {
			case (int)RatingStatus.NoReview:
				ShowRating ();
				break;

			case (int)RatingStatus.Accepted:
				break;

			case (int)RatingStatus.AskedAfter2Times:
				DateTime i = DateTime.Now;
				DateTime j = DateTime.Parse (PlayerPrefs.GetString ("DateSince_RatingReminder"));
				int x = PlayerPrefs.GetInt ("_2Times", 1);

				// The counter starts at 1. After 7 days it moves to 2 and resets the date; 30 days
				// after that it moves to 3, and from then on this branch never asks again.
				if (x == 1) { //if the first time, after a week send again
					if ((i - j).TotalDays >= 7) {
						PlayerPrefs.SetString ("DateSince_RatingReminder", System.DateTime.Now.Date.ToString());
						PlayerPrefs.SetInt ("_2Times", x + 1);
						ShowRating ();
					}
				} else if (x == 2) {// if second time, after a month send again
					if ((i - j).TotalDays >= 30) {
						PlayerPrefs.SetInt ("_2Times", x + 1);
						ShowRating ();
					}
				}

				break;

			case (int)RatingStatus.AskedAfter4Times:
				i = DateTime.Now;
				j = DateTime.Parse (PlayerPrefs.GetString ("DateSince_RatingReminder"));
				int y = PlayerPrefs.GetInt ("_4Times", 1); 

				// Four asks, each 3 days apart, raise y from 1 to 5; from then on the counter
				// stays put and the prompt repeats weekly.
				if (y <= 4) {// after 4 asked of 2 times, ask after 3 days
					if ((i - j).TotalDays >= 3) {
						PlayerPrefs.SetInt ("_4Times", y + 1);
						PlayerPrefs.SetString ("DateSince_RatingReminder", System.DateTime.Now.Date.ToString());
						ShowRating ();
					}
				} else if (y > 4) { // after more than 4 times
					if ((i - j).TotalDays >= 7) {
						PlayerPrefs.SetString ("DateSince_RatingReminder", System.DateTime.Now.Date.ToString());
						ShowRating ();
					}
				}

				break;
			}
		}
	}

	bool Conditions(){
		int playedHours = PlayerPrefs.GetInt ("_TimePlayed", 0);
		// Hours become seconds for the comparison, e.g. 2 hours gives 7200, so _TimePlayed is read
		// as seconds.
		float sec = numberOfHoursNeededToRate * 60 * 60;

		int wins = PlayerPrefs.GetInt ("_RateUsWin", 0);
		int lastGame = PlayerPrefs.GetInt ("_LastGameCondition", 0);

		// Only a stored last-game Win qualifies; then either enough play time or enough wins
		// suffices.
		if (lastGame == (int)GameResult.Win) {
			if (playedHours >= sec || wins >= numberOfwinsNeededToRate) {
				return true;
			}
		} 

		return false;

	}

	void ShowRating(){
		Debug.Log ("Showing Popup!");
		confirmationPopup.SlideFromBottom ();
	}
}
