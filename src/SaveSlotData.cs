/*
 * Serializable save slot with current game data, a start-of-level snapshot and game-clear stats;
 * the constructor makes all three non-null.
 */
using System.Collections.Generic;

[System.Serializable]
public class SaveSlotData
{
    public GameData GameData;
    public GameData StartOfLevelData;
    public List<GameClearStatsData> GameClearStatsList;

    public SaveSlotData()
    {
        GameData = new GameData();
        StartOfLevelData = new GameData();
        GameClearStatsList = new List<GameClearStatsData>();
    }
}
