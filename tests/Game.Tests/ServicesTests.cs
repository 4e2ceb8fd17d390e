/*
 * Tests the services around play: the tutorial, announcements and ads, referrals, invitation
 * links, the rating prompt, and the startup of purchases and push tags. Most tests log in, restart
 * with the same PlayerPrefs through Again, and check what shows, what was saved and what the test
 * server received. Some tests seed PlayerPrefs or open a link before logging in to set up a
 * device's history. Printed captures the program's printed output, but each start sets that output
 * back to a null writer. It must therefore be called after the last start whose output a test
 * checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests
{
    /// <summary>
    /// Waits 7 seconds after the login click so the menu and the requests sent after login have
    /// time to finish.
    /// </summary>
    static void LogIn(Run run, string login, string password)
    {
        run.LogIn(login, password);
        run.Game.Wait(7);
    }

    /// <summary>
    /// Restarts on the same device and waits past the first screen. It starts a new server with no
    /// prepare step, so any failing request set up earlier is gone.
    /// </summary>
    static void Again(Run run)
    {
        run.Restart();
        run.Game.Wait(7);
    }

    /// <summary>
    /// Swaps Engine.Output for a StringWriter and returns it. Only text printed from then until the
    /// next start is captured.
    /// </summary>
    static StringWriter Printed()
    {
        var output = new StringWriter();
        Engine.Output = output;
        return output;
    }

    /// <summary>
    /// Turns a query into a map of keys to values. For example, "a=1&amp;b=" gives a → "1" and b →
    /// "". A pair with no '=' throws, and a repeated key makes ToDictionary throw.
    /// </summary>
    static Dictionary<string, object> Link(string query) =>
        query.Split('&').ToDictionary(p => p.Split('=')[0], p => (object)p.Split('=')[1]);

    [Fact]
    public void TutorialShowsBeforeTheFirstLoginPagesAndDoneSavesIt()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        run.Scene("02 Login");
        run.Shows("Tutorial page 1 of 5");
        run.Hides("Tutorial page 2 of 5");
        run.Game.Swipe("right");
        // A right swipe moves to page 2 and lights the second dot; a left swipe goes back.
        run.Shows("Pagination/Dot2: on");
        run.Shows("Tutorial page 2 of 5");
        run.Hides("Tutorial page 1 of 5");
        run.Game.Swipe("left");
        run.Shows("Pagination/Dot1: on");
        run.Shows("Tutorial page 1 of 5");
        run.Game.Click("Canvas/TutorialOnboarding/content/Done");
        run.Hides("Tutorial page");
        // Done saves _SawOnboarding as 1, so the tutorial stays hidden after a restart.
        Assert.Equal(1, PlayerPrefs.GetInt("_SawOnboarding"));
        Again(run);
        run.Hides("Tutorial page");
    }

    [Fact]
    public void AnnouncementShowsOnceItsImagesAreCachedAndNotAgain()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        LogIn(run, "ahmad", "secret1");
        // The announcement is fetched at the first login but does not show then. It shows at the
        // next start, once its images are cached.
        Assert.Contains("web onboarding {}", run.Server.Received);
        run.Hides("Welcome to Kammelna Baloot!");
        Again(run);
        run.Shows("title: \"Welcome\"");
        run.Shows("body: \"Create your own room with your friends.\"");
        run.Game.Swipe("right");
        // Each swipe is followed by 3 seconds so the page change ends before the lit dot is
        // checked.
        run.Game.Wait(3);
        run.Shows("paginationObject/Dot(Clone)#2: on");
        run.Game.Swipe("left");
        run.Game.Wait(3);
        run.Shows("paginationObject/Dot(Clone): on");
        run.Game.Click("Canvas/OnboardingManagerUGUI/content/exitIcon");
        run.Game.Wait(6);
        run.Hides("Welcome to Kammelna Baloot!");
        Again(run);
        run.Hides("Welcome to Kammelna Baloot!");
    }

    // A device that saw this (empty) announcement before: the ads are checked on the OneSignal tags after login, and the
    // chosen one shows when the menu opens next.
    static Run AdRun(string login, string password, string ads, Action seed = null)
    {
        // The server sends an announcement with no screens plus the given ads. The same
        // announcement is saved in PlayerPrefs, so the device counts it as seen and the ad is not
        // held back. The seed runs before login, and the ad is chosen at login and shown after the
        // restart.
        Run run = Run.AtLogin(s => s.Onboarding = "{\"announcement\":{\"screens\":[]},\"ads\":[" + ads + "]}");
        PlayerPrefs.SetString("OnboardingJsonData", "{\"announcement\":{\"screens\":[]}}");
        seed?.Invoke();
        LogIn(run, login, password);
        Again(run);
        return run;
    }

    /// <summary>
    /// Builds the JSON for one ad. The condition is placed before "screens" with a comma, and the
    /// body is the title with "!". For example, Ad("Few", If("ACES", "&lt;", "500")) gives
    /// {"condition_field":"ACES","condition_operator":"&lt;","condition_value":"500","screens":[{"title":"Few","body":"Few!",...}]}.
    /// </summary>
    static string Ad(string title, string condition = null) => "{" + (condition == null ? "" : condition + ",")
        + "\"screens\":[{\"title\":\"" + title + "\",\"body\":\"" + title + "!\",\"image\":\"{web}/images/" + title + ".png\"}]}";

    static string If(string field, string op, string value) =>
        "\"condition_field\":\"" + field + "\",\"condition_operator\":\"" + op + "\",\"condition_value\":\"" + value + "\"";

    [Fact]
    public void AdWhoseConditionHoldsOnTheTagsShowsToANonSubscriber()
    {
        if (Fresh.Run(this)) return;
        using Run run = AdRun("ahmad", "secret1", string.Join(",", Ad("Few", If("ACES", "<", "500")), Ad("NoCarrier", If("Carrier Name", "does_not_exist", "")),
            Ad("Subscribed", If("Subscriped", "==", "1")), Ad("Aces", If("ACES", ">=", "500"))));
        // The account's ACES tag is "500", so the ">=" ad shows and the "<" ad does not. The time
        // of the shown ad is saved under the _1 key.
        run.Shows("body: \"Aces!\"");
        run.Hides("Few!");
        Assert.NotEqual("", PlayerPrefs.GetString("DateSince_LastSceenAd_1"));
    }

    [Fact]
    public void NoAdForASubscriber()
    {
        if (Fresh.Run(this)) return;
        using Run run = AdRun("sara", "secret2", Ad("Offer"));
        run.Hides("Offer!");
    }

    [Fact]
    public void ThirdAdInADayDoesNotShow()
    {
        if (Fresh.Run(this)) return;
        using Run run = AdRun("ahmad", "secret1", Ad("Offer"), () => {
            // Two ads are marked as seen 20 hours and 1 hour ago, both within the last day, so a
            // third is not shown. The times are written in the "G" format of the current culture.
            PlayerPrefs.SetString("DateSince_LastSceenAd_1", DateTime.Now.AddHours(-20).ToString("G"));
            PlayerPrefs.SetString("DateSince_LastSceenAd_2", DateTime.Now.AddHours(-1).ToString("G"));
        });
        run.Hides("Offer!");
    }

    [Fact]
    public void ReferralSendGetsTheIdAndSharesTheBranchLink()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        LogIn(run, "ahmad", "secret1");
        StringWriter output = Printed();
        run.Game.Click("Canvas/InviteFriendsButton");
        // The referral id comes from get_referral_id and is saved under UserAReferralId. The
        // printed share line must carry that id and the user's display name.
        run.Game.Click("Canvas/ReferralSendPopup/content/confirmationButton");
        Assert.Contains("web get_referral_id {\"email\":\"ahmad@example.com\",\"password\":\"secret1\"}", run.Server.Received);
        Assert.Contains("[Prime31] share \"اختر التطبيق\": https://kammelna.app.link/?linkType=ReferralWithReward&ReferringUserAName=Ahmad&UserAReferralId=R1001&", output.ToString());
        Assert.Equal("R1001", PlayerPrefs.GetString("UserAReferralId"));
    }

    [Fact]
    public void LoginWithNewReferralsShowsTheRewardUntilRedeemed()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        LogIn(run, "friend", "secret6");
        // This account has two new referrals and is shown a reward of 6 subscription days.
        // Redeeming it, then waiting 6 seconds, closes the popup and removes the NewReferralsCount
        // key.
        run.Shows("referralDiscription: \"(2) Successful referrals, you've been awarded: (6) (SUBSCRIPTION DAYS)\"");
        run.Game.Click("Canvas/ReferralSeccessPopup/content/Redeem");
        run.Game.Wait(6);
        run.Hides("Successful referrals");
        Assert.False(PlayerPrefs.HasKey("NewReferralsCount"));
    }

    [Fact]
    public void RefereesFirstLoginOnAFreshInstallReportsTheReferrer()
    {
        if (Fresh.Run(this)) return;
        // The link is opened before the program starts, so the referrer's id is already saved
        // under UserBReferralId at the login screen. It is sent with report_referrer after login,
        // and the key is then removed.
        Branch.OpenLink(Link("linkType=ReferralWithReward&UserAReferralId=R1006&ReferringUserAName=Friend"));
        using Run run = Run.AtLogin();
        Assert.Equal("R1006", PlayerPrefs.GetString("UserBReferralId"));
        LogIn(run, "ahmad", "secret1");
        Assert.Contains("web report_referrer {\"email\":\"ahmad@example.com\",\"password\":\"secret1\",\"referral_id\":\"R1006\"}", run.Server.Received);
        Assert.False(PlayerPrefs.HasKey("UserBReferralId"));
    }

    [Fact]
    public void RefereesReportThatFailsOnTheServerIsKeptForTheNextLogin()
    {
        if (Fresh.Run(this)) return;
        Branch.OpenLink(Link("linkType=ReferralWithReward&UserAReferralId=R1006&ReferringUserAName=Friend"));
        using Run run = Run.AtLogin(s => s.Failing.Add("report_referrer"));
        StringWriter output = Printed();
        LogIn(run, "ahmad", "secret1");
        Assert.DoesNotContain("[GA] exception", output.ToString());
        Assert.Equal("500 Internal Server Error", PlayerPrefs.GetString("ReferralResponseNotCompleted"));
        Again(run);
        Assert.Contains("web report_referrer {\"email\":\"ahmad@example.com\",\"password\":\"secret1\",\"referral_id\":\"R1006\"}", run.Server.Received);
        Assert.False(PlayerPrefs.HasKey("ReferralResponseNotCompleted"));
    }

    [Fact]
    public void InvitationLinkLeadsThroughLoginIntoTheFriendsRoom()
    {
        if (Fresh.Run(this)) return;
        // The link names server 1, room 12 and an empty password. After login the client prints
        // its search message, asks for seat 0 of room 12 and enters that room's game.
        Branch.OpenLink(Link("linkType=JoinRoomInvitation&server=1&roomNumber=12&password="));
        using Run run = Run.AtLogin();
        StringWriter output = Printed();
        LogIn(run, "ahmad", "secret1");
        Assert.Contains("body = <Searching for friend's room>", output.ToString());
        Assert.Contains(run.Server.Received, r => r.StartsWith("sfs xt set_seat") && r.Contains("\"seat\":\"0\"") && r.EndsWith("room 12"));
        run.Scene("05 Game");
        run.Shows("roomName: \"Friendly Majlis\"");
    }

    [Fact]
    public void RaterAsksAfterTheThirdWinAndNoIsRemembered()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        LogIn(run, "ahmad", "secret1");
        // Each of three rounds takes a quick-play seat, gets a win message and leaves by the exit.
        // The prompt must stay hidden until the third round is over.
        for (int i = 0; i < 3; i++)
        {
            run.Hides("Do you enjoy Kammelna?");
            run.Game.Call("Menu.OnButtonPlayClick");
            run.Game.Send("{\"_cmd\":\"win\",\"w\":2}");
            run.Game.Click("Canvas/Topbar/ExitButton");
        }
        run.Shows("Do you enjoy Kammelna?");
        run.Game.Click("Canvas/RateUSConfirmationPopup/content/NoButton");
        // Answering no saves AskedAfter2Times, and the prompt is not asked again after a restart.
        Assert.Equal((int)RatingStatus.AskedAfter2Times, PlayerPrefs.GetInt("_RatingStatus"));
        Again(run);
        run.Hides("Do you enjoy Kammelna?");
    }

    [Fact]
    public void RaterScheduleAfterLaterNoAndRate()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        // A saved win and two hours of play make the prompt show at the first login. Asking later
        // saves AskedAfter4Times.
        PlayerPrefs.SetInt("_LastGameCondition", (int)GameResult.Win);
        PlayerPrefs.SetInt("_TimePlayed", 2 * 3600);
        LogIn(run, "ahmad", "secret1");
        run.Game.Click("Canvas/RateUSConfirmationPopup/content/YesButton");
        run.Game.Click("Canvas/StoreRatingPopup/content/AskMeLaterButton");
        Assert.Equal((int)RatingStatus.AskedAfter4Times, PlayerPrefs.GetInt("_RatingStatus"));
        // A reminder time 2 days old does not bring the prompt back, but one 3 days old does.
        // Printed comes after the last restart so the opened store address is captured.
        PlayerPrefs.SetString("DateSince_RatingReminder", DateTime.Now.AddDays(-2).ToString("G"));
        Again(run);
        run.Hides("Do you enjoy Kammelna?");
        PlayerPrefs.SetString("DateSince_RatingReminder", DateTime.Now.AddDays(-3).ToString("G"));
        Again(run);
        run.Shows("Do you enjoy Kammelna?");
        StringWriter output = Printed();
        run.Game.Click("Canvas/RateUSConfirmationPopup/content/YesButton");
        run.Game.Click("Canvas/StoreRatingPopup/content/YesButton");
        Assert.Contains("open URL: market://details?id=com.norsatra.kammelna", output.ToString());
        Again(run);
        // Once the user has gone to the store rating, the prompt does not show after a restart.
        run.Hides("Do you enjoy Kammelna?");
    }

    [Fact]
    public void StartUpRegistersTheProductsAndLoginSetsThePushTags()
    {
        if (Fresh.Run(this)) return;
        using Run run = Run.AtLogin();
        // Purchases are set up at startup, before any login. The push tags are set after login
        // from the account's subscription state, its points and the device's carrier.
        Assert.True(IAPController.Instance.IsInitialized());
        LogIn(run, "ahmad", "secret1");
        Dictionary<string, object> tags = OneSignalInit.Instance.getTags();
        Assert.Equal("0", tags["Subscriped"]);
        Assert.Equal("No Carrier", tags["Carrier Name"]);
        Assert.Equal("500", tags["ACES"]);
    }
}
