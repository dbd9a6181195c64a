/// <summary>
/// Fixed game tunables: the diamond bonus for passing a level, limits on popups and levels, and two
/// weighted tables of {min, max, percent} rows with their overall bounds, where each table's
/// weights add up to 100.
/// </summary>
public static class Constant
{
    public const int ContinuousFlipLevel = 3;
    public const int PopupLevelLimit = 2;
    public const int PopupResetLimit = 10;
    public const int MaxPopCount = 2;
    public const int PassDiamonds = 20;
    // Rows of {min, max, weight in percent}.
    public static int[,] MultiClaimPossibility = { { 2, 2, 50 }, { 3, 3, 30 }, { 4, 5, 20 } };
    public static int[] MultiClaimRange = { 2, 6 };
    public static int[,] MultiDiamondsPossibility = { { 50, 100, 60 }, { 100, 200, 30 }, { 200, 300, 10 } };
    public static int[] MultiDiamondsRange = { 50, 300 };
}
