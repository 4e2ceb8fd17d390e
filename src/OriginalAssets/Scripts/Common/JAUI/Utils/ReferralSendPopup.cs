/*
 * Shares a referral link. StartReferralLinkProcess takes the referral id from PlayerPrefs or, on
 * first use, posts the user's credentials to the current server and reads it from the JSON reply.
 * GenerateAndSendReferralLink then asks Branch for a short URL once, keeps it in referralUrl and
 * opens the Android share sheet, reusing the stored URL on later presses. isButtonPressed blocks
 * overlapping requests and is cleared on the failure and share paths. PopEror and PopQuickError
 * reuse the title and description fields to show errors.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;
using TMPro;
using Prime31;
using UnityEngine.UI;

public class ReferralSendPopup : PopupUI {

	public TextMeshProUGUI referralTitle;
	public TextMeshProUGUI referralDiscription;
    public Button confirmationButton;

	/// <summary>
	/// Empty until the Branch callback stores a URL; it then stays cached for this component's
	/// lifetime, skipping later link generation.
	/// </summary>
	string referralUrl = string.Empty;
    BranchUniversalObject universalObject;
    BranchLinkProperties linkProperties;

    public Diffusion diffusion;
    /// <summary>
    ///  protects the confirmation button from being pressed twice(by the same people), 
    ///  which could send two referral requests which is clearly out of this project scope
    /// </summary>
    bool isButtonPressed;

    void Start()
    {
        diffusion.eventReceiver = gameObject;
    }

    public void StartReferralLinkProcess()
    {
        // Blocks re-entry while a request is in flight; a path that never clears the flag leaves
        // later presses ignored.
        if (isButtonPressed)
            return;
        isButtonPressed = true;

        // A cached id skips the network round trip; otherwise the id arrives through the coroutine
        // below.
        if (!PlayerPrefs.HasKey("UserAReferralId"))
        {
            string email = UserInfo.Email;
            string pass = UserInfo.Password;
            WWWForm form = new WWWForm();
            string getReferralUrl = Config.GetCurrentSFS().webUrl + "/?module=get_referral_id&type=json";
            form.AddField("email", email);
            form.AddField("password", pass);
            WWW www = new WWW(getReferralUrl, form);

            StartCoroutine(WaitForReferralId(www));
        }
        else
        {
            string referralId = PlayerPrefs.GetString("UserAReferralId");
            Debug.Log("___# ReferralId is local to be sent to GenerateAndSendReferralLink: " + referralId);
            GenerateAndSendReferralLink(referralId);
        }
    }

    IEnumerator WaitForReferralId(WWW www)
    {
        yield return www;
        Debug.Log("___# WWW ReferralId link: " + www.text);
        // The reply is parsed only when the request itself succeeded; a transport error just
        // clears the press flag.
        JsonData jsonObject = www.error == null ? JsonMapper.ToObject(www.text) : null;

        if (www.error != null)
        {
            Debug.Log("WWW object Error: " + www.error);
            isButtonPressed = false;
        }
        else
        {
            // "error_message" is empty in success case
            if (jsonObject["error_message"].ToString()=="")
            {
                Debug.Log("___# error_message is empty ");
                // On success the id is stored under UserAReferralId so later presses take the
                // cached branch.
                string referralId = jsonObject["referral_id"].ToString();
                PlayerPrefs.SetString("UserAReferralId", referralId);
                Debug.Log("___# ReferralId to be sent to GenerateAndSendReferralLink: " + referralId);
                GenerateAndSendReferralLink(referralId);
            }
            else // Error specified in "error_message"
            {
                Debug.Log("WWW ReferralId response contains error_message: " + www.text);
                isButtonPressed = false;
            }
        }
    }

    public void GenerateAndSendReferralLink(string referralId) // now referralId is UserA's id only
    {
        try
        {
            if (referralUrl == string.Empty)
            {
                //Created Branch Object
                universalObject = new BranchUniversalObject();
                universalObject.title = "دعوة من صديق";
                universalObject.contentDescription = "ادعوك لتجربة (كملنا) افضل لعبة بلوت على الاطلاق";
                universalObject.imageUrl = "http://www.cardgame.example/apple-touch-icon-180x180-precomposed.png";
                universalObject.metadata.Add("linkType", "ReferralWithReward");
                universalObject.metadata.Add("ReferringUserAName", PlayerPrefs.GetString("CurrentUserName"));
                universalObject.metadata.Add("UserAReferralId", referralId);
              

                //Creating Branch Properties
                linkProperties = new BranchLinkProperties();
                linkProperties.feature = "Invitation Referral";
                linkProperties.tags.Add("Referral");
                linkProperties.tags.Add("Free Subscription");
                linkProperties.tags.Add("Free coins");
                linkProperties.channel = "Main";
               

                // The callback runs when Branch answers. On success it keeps the URL and shares
                // it, and in either case it clears the press flag.
                Branch.getShortURL(universalObject, linkProperties, delegate (string url, string error)
                {
                    if (error != null)
                    {
                        Debug.LogError("Branch.getShortURL failed: " + error);
                        isButtonPressed = false;
                    }
                    else
                    {
                        Debug.Log("Branch.getShortURL url: " + url);
                        referralUrl = url;
                        Share(referralUrl);
                        isButtonPressed = false;
                    }
                });

                // The panel slides out 0.7 s later whether or not Branch has answered yet.
                Invoke("SlideToBottom", 0.7f);
            }
            else
            {
                // With a cached URL the share happens at once and the panel slides out
                // immediately.
                Share(referralUrl);
                isButtonPressed = false;
                SlideToBottom();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e);
            isButtonPressed = false;
            SlideToBottom();
        }
    }

    void Share(string messageWithUrl)
    {
        // Opens the Android native share intent with the URL as the shared message.
        EtceteraAndroid.shareWithNativeShareIntent(messageWithUrl, string.Empty, "اختر التطبيق" );
        isButtonPressed = false;
        KUtil.TrackEvent("User Acquisition", "Referral", "Send");
    }

    /// <summary>
    /// Shows an error in this panel's own title and description, sliding it in from the bottom.
    /// </summary>
    public void PopEror(string errorTitle, string errorBody)
    {
        referralTitle.text = errorTitle;
        referralDiscription.text = errorBody;
        SlideFromBottom();
    }

    public void PopQuickError(string errorMessage)
    {
        referralTitle.text = "Error";
        referralDiscription.text = errorMessage;
        SlideFromBottom();
    }

    public void CancelSendingReferral(){
		SlideToBottom ();
		KUtil.TrackEvent ("User Acquisition", "Referral", "Later");
	}
}
