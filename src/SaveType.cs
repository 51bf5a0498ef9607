/// <summary>
/// Members are numbered by position, so adding a save kind anywhere but the end remaps existing
/// serialized values.
/// </summary>
public enum SaveType
{
    Game, //All Data relating to the current game
    StartOfLevel, //Equipment and Customisation, Player Position set to the start of the level, all else same as current save
    GameAndStartOfLevel, //All Data relating to the current game. Except when the player loads the save, every time the player leaves the current scene it loads the start of the level instead (the current game save is not overwritten)
    EquipmentOnly,
    /// <summary>
    /// Boss progress is left out of overall progress so that a new game still has to play the first
    /// fight.
    /// </summary>
    OverallProgress, //Overall Progress for the game when starting a new game. NOTE - this does not include anvin otherwise player would be skipped through first fight
    CompletionStats,  //overall gameplay progression, restarts count, item pickup count, run times, rewired controller type, last scene used, boss rush state
    Settings,
    Controls
}
