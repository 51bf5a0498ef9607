/// <summary>
/// Describes how a stage is being entered, which decides what is kept and what is reset.
/// </summary>
public enum StageStartType 
{
    FirstTimeFromEditor,
    EnteringNewStage,
    RestartFromCheckpoint,
    RestartStage,
    JumpToCheckpoint,
    ContinueFromTitleScreen //hack to allow battle rooms to spawn in, but not keep them when you restart
}
