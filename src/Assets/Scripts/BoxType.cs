/// <summary>
/// Two kinds of card box: PlayerHand and Eating.
/// </summary>
public enum BoxType
{
    PlayerHand,
    Eating
}
