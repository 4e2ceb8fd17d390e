/// <summary>
/// Six card states, running from InHand through to Preplay.
/// </summary>
public enum CardStatus
{
    InHand,
    Prepared,
    PreparedForClick,
    Played,
    Disabled,
    Preplay
}
