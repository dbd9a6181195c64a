/// <summary>
/// Kinds of reward item: diamonds or a skin.
/// </summary>
public enum ItemType
{
    DIAMOND,
    SKIN
}
