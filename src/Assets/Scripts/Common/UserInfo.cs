/*
 * Keeps the signed-in user's session data in static members. Name, email, password, points and
 * rank strings live in PlayerPrefs and so survive restarts, while the inventory, Facebook info,
 * subscription and moderator state live only in memory. SetSubscribeParameters derives the
 * subscription type from day counts, which Inventory reads through IsSubscribed, and GetAvatarUrl
 * builds avatar links from the current server's web URL.
 */
using System;
using System.Linq;
using UnityEngine;
using LitJson;

public class UserInfo
{
    private static Inventory    inventory       = new Inventory();

    private static UserFBInfo   userFBInfo      = new UserFBInfo();

    private static bool         isModerator     = false;
    private static bool         isGhostModerator= false;
    private static bool         isAdvancedModerator= false;
    
    public static string UserName
    {
        // Returns null when the key was never saved.
        get { return PlayerPrefs.GetString("CurrentUserName", null); }
        set { PlayerPrefs.SetString("CurrentUserName", value); }
    }


    public static string Email
    {
        get { return PlayerPrefs.GetString("CurrentUserEmail", null); }
        set { PlayerPrefs.SetString("CurrentUserEmail", value); }
    }

    public static string Password
    {
        get { return PlayerPrefs.GetString("Password", null); }
        set { PlayerPrefs.SetString("Password", value); }
    }


    public static int Points
    {
        get { return PlayerPrefs.GetInt("CurrentUserPoints", 0); }
        set { PlayerPrefs.SetInt("CurrentUserPoints", value); }
    }

    public static PlayerRank PlayerRank{ get; set; }

    public static string Rank
    {
        get { return PlayerPrefs.GetString("CurrentUserRank", null); }
        set { PlayerPrefs.SetString("CurrentUserRank", value); }
    }


    public static int NumaricRank
    {
        get{return PlayerPrefs.GetInt("CurrentUserNumericRank", 0);}
        set { PlayerPrefs.SetInt("CurrentUserNumericRank", value); }
    }
    
    public static int DBId { get; set; }

    /// <summary>
    /// The days left come from the "rtd" value read in SetSubscribeParameters.
    /// </summary>
    public static bool HasARoomTheme { get { return roomsThemesDaysLeft > 0; } }  

    public static Inventory Invenotry
    {
        get{ return inventory;}
    }
    
    public static UserFBInfo UserFBInfo
    {
        get{ return userFBInfo;}
    }


    public static SubscriptionStatus SubscriptionStatus { get; set; }
    public static SubscriptionType SubscriptionType { get; set; }

    public static int FreeSubscriptionDays { get; set; }
    public static int DailySubscriptionDays { get; set; }
    public static int WeeklySubscriptionDays { get; set; }

    private static int roomsThemesDaysLeft;

    public static void SetSubscriptionStatus( string status )
    {
        // An unknown or empty status leaves SubscriptionStatus unchanged.
        if( status == "trial" )
        {
            SubscriptionStatus = global::SubscriptionStatus.Trial;
        }
        else if( status == "expired" )
        {
            SubscriptionStatus = global::SubscriptionStatus.Expired;
        }
        else if( status == "subscribed" )
        {
            SubscriptionStatus = global::SubscriptionStatus.Subscribed;
        }
    }

    public override string ToString()
    {
        // Although this is an instance method, it reads only the static values.
        return string.Format("name: {0}, email: {1}, rank: {2}, numericRank: {3}, points: {4}.", UserName, Email, Rank, NumaricRank, Points);
    }

    public static void SetSubscribeParameters(JsonData responseData)
    {
        SubscriptionType = (SubscriptionType) JSONUtil.Get(responseData, "subt", 0);
        FreeSubscriptionDays = JSONUtil.Get(responseData, "fsd", 0);
        DailySubscriptionDays = JSONUtil.Get(responseData, "dsd", 0);
        WeeklySubscriptionDays = JSONUtil.Get(responseData, "wsd", 0);

        // The SubscriptionType read from "subt" above is overwritten by the day-count checks
        // below.
        SetSubscriptionStatus(JSONUtil.Get(responseData, "st", string.Empty));

        roomsThemesDaysLeft = JSONUtil.Get(responseData, "rtd", 0);

        // Precedence is weekly, then free, then daily; for example, fsd 3, dsd 7 and wsd 0 gives
        // FREE.
        if (WeeklySubscriptionDays > 0)
        {
            SubscriptionType = global::SubscriptionType.WEEKLY;
        }
        else if (FreeSubscriptionDays > 0)
        {
            SubscriptionType = global::SubscriptionType.FREE;
        }
        else if (DailySubscriptionDays > 0)
        {
            SubscriptionType = global::SubscriptionType.DAILY;
        }
        else
        {
            SubscriptionType = global::SubscriptionType.NONE;
        }
    }

    public static bool IsSubscribed()
    {
        return SubscriptionType != global::SubscriptionType.NONE;
    }


    public static bool HasAvatar { get; set; }

    public static string GetAvatarUrl(bool forcedRefresh=false)
    {
        // Returns null when there is no avatar, and otherwise uses this user's DBId.
        if( !HasAvatar ) return null;

        return GetAvatarUrl( DBId.ToString(), forcedRefresh );
    }

    public static string GetAvatarUrl(string id, bool forcedRefresh = false)
    {
        // Pads the id to at least four characters and takes the first four as folder names: "57"
        // gives 0/0/5/7 and "123456" gives 1/2/3/4.
        string[] idArray = id.PadLeft(4, '0').Substring(0, 4).ToCharArray().Select(c => c.ToString()).ToArray();
        string avatarStoredUrl = PlayerPrefs.GetString( "AvatarURL", string.Empty );
        string optionToRefreshAvatar = string.Empty;
        string avatarUrl = string.Empty;

        // Reuses the query part of the stored "AvatarURL" only when it contains a '?' followed by
        // at least one character and no refresh is forced.
        if (avatarStoredUrl != string.Empty && avatarStoredUrl.IndexOf("?") != -1 && avatarStoredUrl.IndexOf("?") < avatarStoredUrl.Length - 1 && !forcedRefresh)
        {
            // to force refresh to current avatar

            optionToRefreshAvatar = avatarStoredUrl.Substring(avatarStoredUrl.IndexOf("?"));
            avatarUrl = Config.GetCurrentSFS().webUrl + "/avatars/" + string.Join("/", idArray) + "/" + id + ".jpg" + optionToRefreshAvatar;
        }
        else
        {
            // When no stored query is reused, the current user's own avatar always gets a fresh
            // cache-busting query.
            if (id == DBId.ToString())
            {
                forcedRefresh = true;
            }

            avatarUrl = Config.GetCurrentSFS().webUrl + "/avatars/" + string.Join("/", idArray) + "/" + id + ".jpg";
        }
        
        if (forcedRefresh )
        {
            // Appends seconds since the Unix epoch, so each forced URL differs.
            avatarUrl += "?t=" + (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }
        return avatarUrl;
    }

    public static void SetModerator( int moderator )
    {
        // Codes 1, 2 and 3 select ordinary, ghost and advanced moderator, and any other code
        // clears all three.
        isModerator         = (moderator == 1);
        isGhostModerator    = (moderator == 2);
        isAdvancedModerator = (moderator == 3);
    }

    public static bool IsModerator()
    {
        // This counts ghost moderators, while IsUserModerator below does not.
        return isModerator || isAdvancedModerator || isGhostModerator;
    }

    public static bool IsUserModerator()
    {
        return isModerator || isAdvancedModerator;
    }

    public static bool IsAdvancedModerator()
    {
        return isAdvancedModerator;
    }

    public static bool IsGhostModerator()
    {
        return isGhostModerator;
    }
}
