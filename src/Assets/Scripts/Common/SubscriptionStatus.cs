// The account's subscription state (server field "st": trial, expired, subscribed).
public enum SubscriptionStatus
{
    Trial,
    Expired,
    Subscribed
}
