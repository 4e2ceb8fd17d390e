/*
 * On Start, if a positive NewReferralsCount is stored, fills the title and a localized
 * description, then slides in from the top. RedeemReferral deletes the three reward keys so the
 * panel doesn't come back, slides out and records the event.
 */
using UnityEngine;
using TMPro;

public class ReferralSeccessPopup : PopupUI {

    public TextMeshProUGUI referralTitle;
    public TextMeshProUGUI referralDiscription;

    // Use this for initialization
    void Start () {
		if (PlayerPrefs.HasKey ("NewReferralsCount") && PlayerPrefs.GetInt ("NewReferralsCount") > 0) {
			referralTitle.text = "Congrats! Referral Rewarded";

			int refRewarded = PlayerPrefs.GetInt("NewReferralsCount", 0);

			string rewardType = PlayerPrefs.GetString("NewReferralsRewardType", "SUBSCRIPTION DAYS");
			int rewardAmount = PlayerPrefs.GetInt("NewReferralsRewardAmount", 0);

			string body = KUtil.Localize ("({0}) Successful referrals, you've been awarded: ({1}) ({2})", false);
			string prize = KUtil.Localize (rewardType, false);

			// The placeholders take the count, the amount and the localized reward type in that
			// order, e.g. 3 referrals, then 7, then the localized SUBSCRIPTION DAYS.
			referralDiscription.text = string.Format (body, refRewarded, rewardAmount, prize);

            Debug.Log("___# localized body: " + body + ", localized prize: " + prize);
            SlideFromTop();
		}
	}

	public void RedeemReferral(){
		PlayerPrefs.DeleteKey ("NewReferralsCount");
		PlayerPrefs.DeleteKey ("NewReferralsRewardType");
		PlayerPrefs.DeleteKey ("NewReferralsRewardAmount");
        SlideToTop();
		KUtil.TrackEvent ("User Acquisition", "Referral", "Redeem");
	}
}
