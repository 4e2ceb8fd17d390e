using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ArabicSupport;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

// Utilities: localization and Arabic display, card and room codes, ranks, the user's avatar, JSON and time helpers, analytics.
public static class KUtil
{
    private static readonly Regex ArabicCharacters = new Regex("[\u0600-\u06FF\u0750-\u077F\u08A0-\u08FF\uFB50-\uFDFF\uFE70-\uFEFF]");
    private static readonly System.Random random = new System.Random();
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    #region Localization

    // The displayed text of a language constant; fixRTL false keeps it as is (e.g. a string.Format template).
    public static string Localize(this string key, bool fixRTL = true)
    {
        string text = LocalizationText.GetText(key);
        return fixRTL ? FixRTL(text) : text;
    }

    public static string LocalizeWithNoRTL(string key)
    {
        return FixArabicWithNoRTL(LocalizationText.GetText(key));
    }

    // Arabic text shaped for a label that is laid out left to right.
    public static string FixRTL(this string text)
    {
        if (!HasArabicCharacters(text))
        {
            return text;
        }
        return ArabicFixer.Fix(text);
    }

    // Arabic letters shaped, for a label that lays itself out right to left.
    public static string FixArabicWithNoRTL(string text)
    {
        if (!HasArabicCharacters(text))
        {
            return text;
        }
        return ArabicFixer.Fix(text, false, false);
    }

    public static bool HasArabicCharacters(string text)
    {
        return !string.IsNullOrEmpty(text) && ArabicCharacters.IsMatch(text);
    }

    public static string GetWebUrlLanguageCode()
    {
        return LocalizationText.GetLanguage().ToLowerInvariant();
    }

    #endregion

    #region UI

    // Sets the local position on one axis ("x" or "y") at once.
    public static void MoveTo(this Transform transform, string axis, float value)
    {
        Vector3 position = transform.localPosition;
        if (axis == "x")
        {
            position.x = value;
        }
        else if (axis == "y")
        {
            position.y = value;
        }
        transform.localPosition = position;
    }

    // There is no touch screen here, so the pointer is never held over the UI.
    public static bool IsTouchingUI()
    {
        return false;
    }

    public static T Random<T>(this List<T> list)
    {
        if (list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[random.Next(list.Count)];
    }

    #endregion

    #region Cards and rooms

    // Server card codes (suit * 13 + rank + 20) to cards; a code that is no card (e.g. 0) is a hidden card.
    public static List<Card> decodeCards(List<int> codes)
    {
        List<Card> cards = new List<Card>();
        foreach (int code in codes)
        {
            if (code >= 20 && code < 20 + 4 * 13)
            {
                cards.Add(Card.fromIntRepresentation(code));
            }
            else
            {
                Card hidden = new Card(RANK.SEVEN, SUIT.NONE);
                hidden.hideFromAll();
                cards.Add(hidden);
            }
        }
        return cards;
    }

    // Bit i (lowest first) is seat i + 1.
    public static List<bool> intToBinArray(int value)
    {
        List<bool> flags = new List<bool>();
        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            flags.Add(((value >> i) & 1) == 1);
        }
        return flags;
    }

    // Decimal digit i (lowest first) is seat i + 1.
    public static List<int> intToDecArray(int value)
    {
        List<int> digits = new List<int>();
        for (int i = 0; i < KConstants.NUM_OF_PLAYERS; i++)
        {
            digits.Add(value % 10);
            value /= 10;
        }
        return digits;
    }

    #endregion

    #region Ranks

    // new = 0, beginner = 1 ... king = 8 (PlayerRank.Ranks); an unknown name is 0.
    public static int GetRankInt(string rankName)
    {
        if (string.IsNullOrEmpty(rankName))
        {
            return 0;
        }
        foreach (PlayerRank.Ranks rank in Enum.GetValues(typeof(PlayerRank.Ranks)))
        {
            if (string.Equals(rank.ToString(), rankName, StringComparison.OrdinalIgnoreCase))
            {
                return (int)rank;
            }
        }
        return 0;
    }

    public static string EnumerationToRank(int rankLimit)
    {
        return ((PlayerRank.Ranks)rankLimit).ToString().ToLowerInvariant();
    }

    // The rank that a score reaches (PlayerRank's ranges).
    public static string pointsToRank(int score)
    {
        if (score < 100000) return "beginner";
        if (score < 400000) return "intermediate";
        if (score < 1000000) return "advanced";
        if (score < 2000000) return "professional";
        if (score < 4000000) return "expert";
        return "master";
    }

    // As RankUI.SetRank, on bare images.
    public static void ShowRankBadge(string rank, int score, Image rankImage, Image[] subranks)
    {
        if (string.IsNullOrEmpty(rank))
        {
            rank = pointsToRank(score);
        }
        PlayerRank playerRank = new PlayerRank(rank, score);
        rankImage.sprite = playerRank.GetRankSprite(RankUI.RankUISize.Large);
        foreach (Image image in subranks)
        {
            image.gameObject.SetActive(false);
        }
        for (int i = 0; i < playerRank.SubRanksCount && i < subranks.Length; i++)
        {
            subranks[i].gameObject.SetActive(true);
        }
    }

    #endregion

    #region User

    public static string GetAvatarUrl(bool forcedRefresh = false)
    {
        return UserInfo.GetAvatarUrl(forcedRefresh);
    }

    // Loads the user's avatar into the image; a forced URL is fetched again instead of taken from the cache.
    public static void SetPersonalAvatarSprite(MonoBehaviour owner, string avatarUrl, Image target, string forceAvatarUrl = null)
    {
        bool forced = !string.IsNullOrEmpty(forceAvatarUrl);
        string url = forced ? forceAvatarUrl : avatarUrl;
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        Singleton<ImageCacher>.Instance.LoadAvatar(url, delegate (Sprite sprite)
        {
            if (owner != null && target != null && sprite != null)
            {
                target.sprite = sprite;
            }
        }, true, forced);
    }

    public static string GetUserEmail()
    {
        return UserInfo.Email;
    }

    public static bool CheckUserSubscribed()
    {
        return UserInfo.IsSubscribed();
    }

    #endregion

    #region JSON and time

    public static bool JsonDataContainsKey(JsonData data, string key)
    {
        return data != null && data.IsObject && data.Keys.Contains(key);
    }

    // Unix seconds to local time.
    public static DateTime TimeStampToDateTime(double unixSeconds)
    {
        return UnixEpoch.AddSeconds(unixSeconds).ToLocalTime();
    }

    public static long GetCurrentTimestampInMilliseconds()
    {
        return (long)(DateTime.UtcNow - UnixEpoch).TotalMilliseconds;
    }

    private static readonly DateTime Launched = DateTime.Now - TimeSpan.FromSeconds(Time.realtimeSinceStartup);

    // The wall clock as the game's clock runs: the launch time plus the time since startup.
    public static DateTime Now
    {
        get { return Launched.AddSeconds(Time.realtimeSinceStartup); }
    }

    #endregion

    #region Analytics

    public static void TrackEvent(string category, string action, string label = "", long value = 0)
    {
        GoogleAnalyticsV4.getInstance().LogEvent(category, action, label, value);
    }

    public static void TrackItem(string transactionId, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        GoogleAnalyticsV4.getInstance().LogItem(transactionId, name, sku, category, price, quantity, currencyCode);
    }

    public static void TrackPurchase(string transactionId, string affiliation, double revenue, string currencyCode, double tax, double shipping)
    {
        GoogleAnalyticsV4.getInstance().LogTransaction(transactionId, affiliation, revenue, tax, shipping, currencyCode);
    }

    #endregion
}
