/// <summary>
/// Three subscription states, with ordinals 0 Trial, 1 Expired and 2 Subscribed.
/// </summary>
public enum SubscriptionStatus
{
    Trial,
    Expired,
    Subscribed
}
