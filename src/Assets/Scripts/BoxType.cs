// What a CheatingBox shows: a player's hand or an eaten trick.
public enum BoxType
{
    PlayerHand,
    Eating
}
