/// <summary>
/// An ad placement; Pass is its only value.
/// </summary>
public enum AdsPlace
{
    Pass
}
