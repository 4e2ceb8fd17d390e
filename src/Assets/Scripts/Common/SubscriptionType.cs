// The account's kind of subscription (server field "subt"; NONE when not subscribed).
public enum SubscriptionType
{
    NONE,
    DAILY,
    WEEKLY,
    FREE
}
