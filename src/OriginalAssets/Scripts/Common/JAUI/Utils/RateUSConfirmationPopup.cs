/*
 * Rating prompt. Yes slides this content down and brings ratingPopup up from the bottom; No stores
 * AskedAfter2Times with today's date, which Rater reads to schedule reminders, then slides out.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateUSConfirmationPopup : PopupUI {

	public Button YesButton;
	public Button NoButton;

	public StoreRatingPopup ratingPopup;

	// Use this for initialization
	void Start () {
		YesButton.onClick.AddListener (OnYesClicked);
		NoButton.onClick.AddListener (OnNoClicked);
	}

	void OnYesClicked(){
		content.RectSlideToBottom ();
		ratingPopup.SlideFromBottom ();
	}

	void OnNoClicked(){
		PlayerPrefs.SetInt ("_RatingStatus", (int)RatingStatus.AskedAfter2Times);
		PlayerPrefs.SetString ("DateSince_RatingReminder", System.DateTime.Now.Date.ToString());
		SlideToBottom ();
	}
}
