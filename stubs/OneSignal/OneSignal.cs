// Stand-in for the OneSignal Unity SDK 2.x (push notifications): tags are kept in memory (GetTags hands the live set, so
// tags sent later are seen too) and no notification arrives.
using System.Collections.Generic;
using UnityEngine;

public class OSNotificationOpenedResult
{
}

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);
    public delegate void TagsReceived(Dictionary<string, object> tags);

    private static readonly Dictionary<string, object> tags = new Dictionary<string, object>();

    public class UnityBuilder
    {
        public string appID;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            return this;
        }

        public void EndInit()
        {
            Engine.Log("[OneSignal] init " + appID);
        }
    }

    public static UnityBuilder StartInit(string appID, string googleProjectNumber)
    {
        return new UnityBuilder { appID = appID };
    }

    public static void SendTag(string tagName, string tagValue)
    {
        tags[tagName] = tagValue;
        Engine.Log("[OneSignal] tag " + tagName + " = " + tagValue);
    }

    public static void GetTags(TagsReceived inTagsReceivedDelegate)
    {
        inTagsReceivedDelegate(tags);
    }
}
