/// <summary>
/// Outcomes of verifying a mobile purchase, with helpers that map an int code to a value and a
/// value to its language-constant key.
/// </summary>
public enum MOBILE_PAYMENT_ERROR
{
    NO_ERROR,
    INVALID_RECEIPT,
    ALREADY_PROCESSED,
    UNKNOWN_ERROR
}

public static class MOBILE_PAYMENT_ERRORMethods
{
    /// <summary>
    /// Codes 0 to 2 map directly, and any other code becomes UNKNOWN_ERROR.
    /// </summary>
    public static MOBILE_PAYMENT_ERROR fromIntRepresentation(int errorCode)
    {
        switch (errorCode) {
            case 0:
                return MOBILE_PAYMENT_ERROR.NO_ERROR;
            case 1:
                return MOBILE_PAYMENT_ERROR.INVALID_RECEIPT;
            case 2:
                return MOBILE_PAYMENT_ERROR.ALREADY_PROCESSED;
            default:
                return MOBILE_PAYMENT_ERROR.UNKNOWN_ERROR;
        }
    }

    /// <summary>
    /// NO_ERROR gives an empty string, while UNKNOWN_ERROR and any value outside the enum give the
    /// generic failure text.
    /// </summary>
    public static string GetErrorLanguageConstant(MOBILE_PAYMENT_ERROR error)
    {
        switch (error) {
            case MOBILE_PAYMENT_ERROR.NO_ERROR:
                return string.Empty;
            case MOBILE_PAYMENT_ERROR.INVALID_RECEIPT:
                return "The purchase could not be verified";
            case MOBILE_PAYMENT_ERROR.ALREADY_PROCESSED:
                return "This purchase was already processed";
            default:
                return "The purchase failed";
        }
    }
}
