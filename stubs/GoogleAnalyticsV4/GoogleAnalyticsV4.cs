// Stand-in for the Google Analytics Plugin for Unity (GoogleAnalyticsV4): each hit prints what it would send.
using UnityEngine;

public class GoogleAnalyticsV4
{
    private static GoogleAnalyticsV4 instance;

    public static GoogleAnalyticsV4 getInstance()
    {
        if (instance == null)
            instance = new GoogleAnalyticsV4();
        return instance;
    }

    public void LogScreen(string title)
    {
        Engine.Log("[GA] screen: " + title);
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Engine.Log("[GA] event: " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Engine.Log("[GA] transaction: " + transID + " / " + affiliation + " / " + revenue + " " + currencyCode + " (tax " + tax + ", shipping " + shipping + ")");
    }

    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Engine.Log("[GA] item: " + transID + " / " + name + " / " + sku + " / " + category + " / " + quantity + " x " + price + " " + currencyCode);
    }

    public void LogException(string exceptionDescription, bool isFatal)
    {
        // isFatal is ignored: every exception prints as fatal, while the plugin sends the flag
        // with its hit.
        Engine.Log("[GA] exception (fatal): " + exceptionDescription);
    }
}
