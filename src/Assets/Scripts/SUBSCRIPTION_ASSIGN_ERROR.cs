/// <summary>
/// Outcomes of assigning a subscription, with helpers that map an int error code to a value and a
/// value to its language-constant key.
/// </summary>
public enum SUBSCRIPTION_ASSIGN_ERROR
{
    NONE,
    INVALID_CODE,
    UNKNOWN_ERROR
}

public static class SUBSCRIPTION_ASSIGN_ERRORMethods
{
    /// <summary>
    /// Codes 0 and 1 map directly, and every other code, negative ones included, becomes
    /// UNKNOWN_ERROR.
    /// </summary>
    public static SUBSCRIPTION_ASSIGN_ERROR fromIntRepresentation(int errorCode)
    {
        switch (errorCode) {
            case 0:
                return SUBSCRIPTION_ASSIGN_ERROR.NONE;
            case 1:
                return SUBSCRIPTION_ASSIGN_ERROR.INVALID_CODE;
            default:
                return SUBSCRIPTION_ASSIGN_ERROR.UNKNOWN_ERROR;
        }
    }

    /// <summary>
    /// NONE yields an empty string, while UNKNOWN_ERROR and any value outside the enum fall to the
    /// generic failure text.
    /// </summary>
    public static string GetErrorLanguageConstant(SUBSCRIPTION_ASSIGN_ERROR error)
    {
        switch (error) {
            case SUBSCRIPTION_ASSIGN_ERROR.NONE:
                return string.Empty;
            case SUBSCRIPTION_ASSIGN_ERROR.INVALID_CODE:
                return "Invalid subscription code";
            default:
                return "The subscription failed";
        }
    }
}
