/*
 * Serializable game clear stats: new game count, difficulty, one-hit mode, weapon and module
 * totals, kills, deaths, resources, secrets, weapon pieces and time in seconds.
 */
using UnityEngine;

[System.Serializable]
public struct GameClearStatsData
{
    public int NewGameCurrent; 
    public DifficultyType DifficultyLevel;
    public bool IsOneHitMode;
    public int WeaponTotal;
    public int ModuleTotal;
    public int KillCount;
    public int ChampionsSlain;
    public int DeathCount;
    public int BloodMetal;
    public int BloodOfValfaris;
    public int SecretsDiscovered;
    public int WeaponPiecesFound;
    public float TimeSeconds;
}
