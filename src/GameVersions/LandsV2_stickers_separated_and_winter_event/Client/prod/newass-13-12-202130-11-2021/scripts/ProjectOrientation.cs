// The direction in which ProjectCards lays out a player's project cards.
public enum ProjectOrientation
{
    Horizontal,
    Vertical
}
