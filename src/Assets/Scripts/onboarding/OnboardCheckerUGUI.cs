/*
 * Decides, each time this component starts, whether to show onboarding announcements or an ad,
 * keeping its progress in PlayerPrefs so unfinished work resumes on a later Start. Start resumes
 * in a fixed order: announcements waiting for images, then an interrupted ad check, then an ad
 * waiting for images, and otherwise one server request per session. The fetched JSON is saved,
 * announcements are compared by title with the previous response, and ads are filtered by
 * OneSignal tag conditions before one is picked at random. Nothing reaches OnboardManagerUGUI
 * until its images are in ImageCacher, and two stored timestamps limit how often ads appear.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class OnboardCheckerUGUI : MonoBehaviour
{
    /// <summary>
    /// Public static switch; while it is true Start returns at once, so nothing is requested,
    /// resumed or shown.
    /// </summary>
    public static bool isFirstTimeForUserIntoApp;

    /// <summary>
    /// Each string property here is backed by the PlayerPrefs key of the same name; assigning null
    /// or empty deletes the key, so the getter's string.Empty default is how callers test for no
    /// stored value.
    /// </summary>
    static string WaitingToShowNewAnnouncementsJsonData
    {
        get { return PlayerPrefs.GetString("WaitingToShowNewAnnouncementsJsonData", string.Empty); }
        set
        {
            if (value == string.Empty || value == null)
                PlayerPrefs.DeleteKey("WaitingToShowNewAnnouncementsJsonData");
            else
                PlayerPrefs.SetString("WaitingToShowNewAnnouncementsJsonData", value);
        }
    }

    static string WaitingToShowNewAdsJsonData
    {
        get { return PlayerPrefs.GetString("WaitingToShowNewAdsJsonData", string.Empty); }
        set
        {
            if (value == string.Empty || value == null)
                PlayerPrefs.DeleteKey("WaitingToShowNewAdsJsonData");
            else
                PlayerPrefs.SetString("WaitingToShowNewAdsJsonData", value);
        }
    }

    static string OnboardingJsonData
    {
        get { return PlayerPrefs.GetString("OnboardingJsonData", string.Empty); }
        set
        {
            if (value == string.Empty || value == null)
                PlayerPrefs.DeleteKey("OnboardingJsonData");
            else
                PlayerPrefs.SetString("OnboardingJsonData", value);
        }
    }

    /// <summary>
    /// Times of the last two ads shown, written with the "G" format; _1 holds the older one and is
    /// the time the 24-hour check measures from.
    /// </summary>
    static string DateSince_LastSceenAd_1
    {
        get { return PlayerPrefs.GetString("DateSince_LastSceenAd_1", string.Empty); }
        set
        {
            if (value == string.Empty || value == null)
                PlayerPrefs.DeleteKey("DateSince_LastSceenAd_1");
            else
                PlayerPrefs.SetString("DateSince_LastSceenAd_1", value);
        }
    }

    static string DateSince_LastSceenAd_2
    {
        get { return PlayerPrefs.GetString("DateSince_LastSceenAd_2", string.Empty); }
        set
        {
            if (value == string.Empty || value == null)
                PlayerPrefs.DeleteKey("DateSince_LastSceenAd_2");
            else
                PlayerPrefs.SetString("DateSince_LastSceenAd_2", value);
        }
    }

    /// <summary>
    /// Static and never saved, so these reset when the app restarts, while the PlayerPrefs values
    /// above do not.
    /// </summary>
    static bool HaveRequestedOnboarding;
    static float SecondsToResumeCheckingAds = 5;
    static bool HaveSeenAnnouncements;
    /// <summary>
    /// Marker stored in WaitingToShowNewAdsJsonData while ad checking is in progress; Start must
    /// compare against it before treating that value as ad JSON, or the marker itself would be
    /// parsed.
    /// </summary>
    static string CONTINUE_CHECKING_ADS = "CONTINUE_CHECKING_ADS";

    public OnboardManagerUGUI onboardingManagerUGUI;

    Coroutine waitToCheckAdsRoutine;

    void Start()
    {
        if (isFirstTimeForUserIntoApp)
        {
            Debug.Log("___# First time for user into app, don't show any ads or announcements.");
            return;
        }
        // Pending announcements come before every ad branch, and each branch returns, so one Start
        // does at most one of these steps.
        if (WaitingToShowNewAnnouncementsJsonData != string.Empty)
        {
            JsonData ansPackage = JsonMapper.ToObject(WaitingToShowNewAnnouncementsJsonData);
            Debug.Log("___# Sending this Json to Announcements manager: " + JSONUtil.GetPrettyJsonData(ansPackage));
            SendAnnouncementsToManager(ansPackage);
            return;
        }
        if (WaitingToShowNewAdsJsonData == CONTINUE_CHECKING_ADS)    //no request has been sent but no announcements have been seen for this session, use the string to  make sure onesignal tags are recieved
        {
            Debug.Log("___# continuing ads checking, checking if onesignal tags has been recieved... ");
            // The marker is cleared before checking, and CheckAds runs without CacheOnly here, so
            // an eligible ad goes straight through SendAdsToManager.
            WaitingToShowNewAdsJsonData = string.Empty;
            JsonData onBoardingJson = JsonMapper.ToObject(OnboardingJsonData);
            JsonData adJson = onBoardingJson["ads"];
            CheckAds(adJson);
            return;
        }
        if (WaitingToShowNewAdsJsonData != string.Empty)
        {
            JsonData adsPackage = JsonMapper.ToObject(WaitingToShowNewAdsJsonData);
            Debug.Log("___# Sending this Json to Ads manager: " + JSONUtil.GetPrettyJsonData(adsPackage));
            SendAdsToManager(adsPackage);
            return;
        }
        if (!HaveRequestedOnboarding)                   //this  way, it will only request once per session (unless no announcements and no ads was seen)
            StartCoroutine(RequestOnboarding());
    }

    /// <summary>
    /// Subscribes to OnTagsReceived, then waits SecondsToResumeCheckingAds (5 seconds); if not
    /// stopped first, it unsubscribes and checks with CacheOnly, where ads with conditions fail
    /// because CheckAdCondition needs received tags.
    /// </summary>
    IEnumerator WaitToCheckAds(JsonData Ads)
    {
        OneSignalInit.Instance.OnTagsReceived += OneSignalTagsRecieved;
        yield return new WaitForSeconds(SecondsToResumeCheckingAds);
        OneSignalInit.Instance.OnTagsReceived -= OneSignalTagsRecieved;

        //if it timed out, keep checking
        CheckAds(Ads, true);
    }

    /// <summary>
    /// Runs when tags arrive before the timeout; stopping the coroutine keeps CheckAds from running
    /// again when it expires. With CacheOnly the chosen ad is only cached and stored as waiting, to
    /// be shown by a later Start.
    /// </summary>
    void OneSignalTagsRecieved()
    {
        Debug.Log("___# one signal tags recieved, continuing checking ads");
        JsonData onBoardingJson = JsonMapper.ToObject(OnboardingJsonData);
        JsonData adJson = onBoardingJson["ads"];

        if (gameObject != null && waitToCheckAdsRoutine != null)
        {
            StopCoroutine(waitToCheckAdsRoutine); //in case timeout was wating
            waitToCheckAdsRoutine = null;
        }
        OneSignalInit.Instance.OnTagsReceived -= OneSignalTagsRecieved;

        CheckAds(adJson, true);
    }

    /// <summary>
    /// On a request error this stops quietly and HaveRequestedOnboarding stays false, so the next
    /// Start tries again.
    /// </summary>
    private IEnumerator RequestOnboarding()
    {
        string requestUrl = Config.GetCurrentSFS().webUrl + "/?module=onboarding&type=json";
        WWW www = new WWW(requestUrl);
        yield return www;
        if (www.error != null) yield break;

        JsonData onBoardingJson = JsonMapper.ToObject(www.text);
        HaveRequestedOnboarding = true;
        DistriputeOnboarding(onBoardingJson);
    }

    /// <summary>
    /// The saved announcement block is read before OnboardingJsonData is overwritten with the new
    /// response, since the overwrite would lose what the comparison needs.
    /// </summary>
    void DistriputeOnboarding(JsonData onBoardingJson)
    {
        JsonData ansJsonData = onBoardingJson["announcement"];
        JsonData adJson = onBoardingJson["ads"];
        JsonData ansJsonDataSaved;
        JsonData ansPackageSaved;

        if (OnboardingJsonData != string.Empty)
        {
            ansPackageSaved = JsonMapper.ToObject(OnboardingJsonData);
            ansJsonDataSaved = ansPackageSaved["announcement"];
        }
        else
        {
            ansPackageSaved = null;
            ansJsonDataSaved = null;
        }
        OnboardingJsonData = onBoardingJson.ToJson();

        CheckAnnouncements(ansJsonData, ansJsonDataSaved);
        // Example: if the new announcement JSON equals the saved one, CheckAnnouncements sends
        // nothing, both tests pass and ad checking starts; if announcements were shown,
        // HaveSeenAnnouncements is true and no ad is checked this session.
        if (WaitingToShowNewAnnouncementsJsonData == string.Empty && !HaveSeenAnnouncements)   //check ads only if no announcements for now or already seen them
        {
            WaitingToShowNewAdsJsonData = CONTINUE_CHECKING_ADS;
            waitToCheckAdsRoutine = StartCoroutine(WaitToCheckAds(adJson));
        }
    }

    /// <summary>
    /// With no saved copy every screen is sent; with identical JSON nothing is sent; otherwise each
    /// new screen whose title matches any saved title becomes an empty object, which has no title
    /// key and is skipped downstream. Example: new titles A, B, C against saved A, C leave only B.
    /// </summary>
    void CheckAnnouncements(JsonData AnsPackage, JsonData OldAnsPackage = null)
    {
        if (OldAnsPackage == null) //no saved announcements, send ALL of them
        {
            SendAnnouncementsToManager(AnsPackage);
            return;
        }
        if (AnsPackage.ToJson() != OldAnsPackage.ToJson())   //they are different ands.data, send the new ones only
        {
            for (int i = 0; i < AnsPackage["screens"].Count; i++)
            {
                for (int j = 0; j < OldAnsPackage["screens"].Count; j++)
                {
                    if (AnsPackage["screens"][i]["title"].ToString() == OldAnsPackage["screens"][j]["title"].ToString())
                    {
                        AnsPackage["screens"][i] = JsonMapper.ToObject("{}");   //empty it if it has been seen
                        AnsPackage["screens"] = JsonMapper.ToObject(AnsPackage["screens"].ToJson());  //convert it back alone to make sure the count is correct
                        break;
                    }
                }
            }
            SendAnnouncementsToManager(AnsPackage);
            return;
        }
    }

    /// <summary>
    /// Subscribed users get no ads. An ad lacking any of the three condition keys keeps three empty
    /// strings and so always qualifies; qualifying ads are copied through ToJson and ToObject into
    /// the pool, and one is taken with the Random extension.
    /// </summary>
    void CheckAds(JsonData AdPackage, bool CacheOnly = false)
    {
        if (UserInfo.IsSubscribed() == false)
        {
            List<JsonData> AdPool = new List<JsonData>();
            for (int i = 0; i < AdPackage.Count; i++)
            {
                string ConditionField = string.Empty;
                string ConditionValue = string.Empty;
                string ConditionOperator = string.Empty;

                if (AdPackage[i].Keys.Contains("condition_field") && AdPackage[i].Keys.Contains("condition_operator") && AdPackage[i].Keys.Contains("condition_value"))
                {
                    ConditionField = AdPackage[i]["condition_field"].ToString();
                    ConditionOperator = AdPackage[i]["condition_operator"].ToString();
                    ConditionValue = AdPackage[i]["condition_value"].ToString();
                }

                if (CheckAdCondition(ConditionField, ConditionOperator, ConditionValue))
                {
                    AdPool.Add(JsonMapper.ToObject(AdPackage[i].ToJson()));
                }
            }

            if (AdPool.Count > 0)
            {
                JsonData ChosenAd = AdPool.Random();
                if (CacheOnly)
                    CacheAndMarkAds(ChosenAd);
                else
                    SendAdsToManager(ChosenAd);
            }
        }
        else
            Debug.Log("___# this user is subscribed, no Ads will be shown");
    }

    /// <summary>
    /// Three empty strings mean no condition; otherwise the operator string is mapped with
    /// OSConditionMethods.getEnum and the test is delegated to CheckTag, and before tags are
    /// received the answer is false.
    /// </summary>
    bool CheckAdCondition(string Field, string Operator, string Value)
    {
        if (Field == string.Empty && Operator == string.Empty && Value == string.Empty)
            return true;

        if (OneSignalInit.Instance.isTagsRecieved())
        {
            Dictionary<string, object> RecievedTags = OneSignalInit.Instance.getTags();
            foreach (string key in RecievedTags.Keys)
                Debug.Log("___# this user Onboarding Tags key = <" + key + ">, value = <" + RecievedTags[key].ToString() + ">");

            OneSignalInit.OSCondition op = OneSignalInit.OSConditionMethods.getEnum(Operator);
                bool result = OneSignalInit.Instance.CheckTag(Field, Value, op);

            Debug.Log("___# the Ad with conditions: <" + Field + "><" + Operator + "><" + Value + "> for this user has value = " + result.ToString());
            return result;
        }
        else
            return false;
    }

    /// <summary>
    /// Every titled screen's image must already be cached; if any is not, the whole package is
    /// stored as waiting and nothing is shown while the missing images load. Example: three screens
    /// with two cached are parked, and a later Start finding all three cached clears the waiting
    /// value and shows them.
    /// </summary>
    void SendAnnouncementsToManager(JsonData Ansdata)
    {
        bool CacheAndMark = true;
        for (int i = 0; i < Ansdata["screens"].Count; i++)
        {
            if (Ansdata["screens"][i].Keys.Contains("title"))
            {
                string ImageID = "Announcement_" + Ansdata["screens"][i]["title"].ToString();
                string URL = Ansdata["screens"][i]["image"].ToString();
                if (CheckAndCacheImage(ImageID, URL, true) == false)
                {
                    WaitingToShowNewAnnouncementsJsonData = Ansdata.ToJson();
                    CacheAndMark = false;
                }
            }
        }
        if (CacheAndMark == true)
        {
            WaitingToShowNewAnnouncementsJsonData = string.Empty;
            HaveSeenAnnouncements = true;
            onboardingManagerUGUI.LoadAnnouncements(Ansdata);
        }
    }

    /// <summary>
    /// Shows the ad only once its images are cached, and at most twice within 24 hours of the older
    /// stored time; when too little time has passed the ad is dropped, because the waiting value
    /// was already cleared. Example: ads at 09:00 and 10:00 fill both slots; one at 09:30 next day
    /// is 24.5 hours after 09:00, so it shows and the slots become 10:00 and 09:30.
    /// </summary>
    void SendAdsToManager(JsonData Adsdata)
    {
        bool CacheAndMark = CacheAndMarkAds(Adsdata);

        if (CacheAndMark)
        {
            WaitingToShowNewAdsJsonData = string.Empty;

            // Formatting with "G" and parsing back drops fractions of a second, so present has the
            // same precision as the stored strings.
            string PresentDateTime = System.DateTime.Now.ToString("G");
            System.DateTime present = System.DateTime.Parse(PresentDateTime);

            if (DateSince_LastSceenAd_1 == string.Empty && DateSince_LastSceenAd_2 == string.Empty)
            {
                PlayerPrefs.SetString("DateSince_LastSceenAd_1", PresentDateTime);
                onboardingManagerUGUI.LoadAds(Adsdata);
            }
            else if (DateSince_LastSceenAd_1 != string.Empty && DateSince_LastSceenAd_2 == string.Empty)
            {
                PlayerPrefs.SetString("DateSince_LastSceenAd_2", PresentDateTime);
                onboardingManagerUGUI.LoadAds(Adsdata);
            }
            else if (DateSince_LastSceenAd_1 != string.Empty && DateSince_LastSceenAd_2 != string.Empty)
            {
                System.DateTime oldest = System.DateTime.Parse(DateSince_LastSceenAd_1);

                double TotalHoursPassed = present.Subtract(oldest).TotalHours;
                if (TotalHoursPassed > 24)
                {
                    DateSince_LastSceenAd_1 = DateSince_LastSceenAd_2;
                    DateSince_LastSceenAd_2 = PresentDateTime;

                    onboardingManagerUGUI.LoadAds(Adsdata);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when every titled screen's image is already cached, and a package with no
    /// screens key counts as cached. The ad JSON is stored as waiting in every case;
    /// SendAdsToManager clears it on success.
    /// </summary>
    bool CacheAndMarkAds(JsonData Adsdata)
    {
        bool CacheAndMark = true;
        if (Adsdata.Keys.Contains("screens"))
        {
            for (int i = 0; i < Adsdata["screens"].Count; i++)
            {
                if (Adsdata["screens"][i].Keys.Contains("title"))
                {
                    string ImageID = "Ad_" + Adsdata["screens"][i]["title"].ToString();
                    string URL = Adsdata["screens"][i]["image"].ToString();
                    if (CheckAndCacheImage(ImageID, URL, true) == false)
                    {
                        CacheAndMark = false;
                    }
                }
            }
        }
        WaitingToShowNewAdsJsonData = Adsdata.ToJson();  //it will remain until next checkstate if couldn't cache it

        return CacheAndMark;
    }

    /// <summary>
    /// Returns true only on a cache hit; on a miss it starts a background load with an empty
    /// callback and returns false at once, so callers retry on a later Start instead of waiting.
    /// </summary>
    bool CheckAndCacheImage(string imageID, string url,bool storeLocally)
    {
        if (Singleton<ImageCacher>.Instance.IsCached(imageID))
        {
            return true;
        }

        Singleton<ImageCacher>.Instance.LoadImage(imageID, url, sprite =>
        {
            //make sure the image is cached 

        }, storeLocally: storeLocally);
        return false;
    }
}
