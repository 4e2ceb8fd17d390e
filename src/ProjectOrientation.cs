/// <summary>
/// Two layout orientations, where Horizontal is the default with ordinal 0.
/// </summary>
public enum ProjectOrientation
{
    Horizontal,
    Vertical
}
