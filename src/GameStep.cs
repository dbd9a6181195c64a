/// <summary>
/// Stages of a round, from tap-to-start through revive to end.
/// </summary>
public enum GameStep
{
    TapToStart,
    PreStart,
    Start,
    Revive,
    End
}
