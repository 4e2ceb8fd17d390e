// The states of a GameCard in its player's hand.
public enum CardStatus
{
    InHand,
    Prepared,
    PreparedForClick,
    Played,
    Disabled,
    Preplay
}
