/// <summary>
/// The game's states; Host treats PlayerTurn, TitleScreen, Pause and DemoBlast as idle.
/// </summary>
public enum GameState
{
    Initializing,
    TitleScreen,
    Pause,
    PlayerTurn,
    Processing,
    Merging,
    WaitingBeforeMergingNext,
    Trashing,
    CheckMoreSteps,
    FigureReturningBack,
    GameOver,
    DemoBlast
}
