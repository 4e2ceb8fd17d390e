/// <summary>
/// Subscription kinds, where NONE is the default value with ordinal 0.
/// </summary>
public enum SubscriptionType
{
    NONE,
    DAILY,
    WEEKLY,
    FREE
}
